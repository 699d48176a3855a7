/*
 * Models a TLS configuration profile as a map of "group/name" setting keys to optional string
 * values, plus a cipher suite list and an override flag. Profiles are read from iisCryptoTemplate
 * version 3 XML, written back to it, or built from embedded preset rules. Parse keeps only the
 * template items that apply to a target Windows version, and records which keys the file actually
 * supplied; Overlay then fills every other key from a current profile. Each load, overlay, preset
 * and save path runs Validate. RegFile separately renders grouped registry changes as .reg text
 * under HKEY_LOCAL_MACHINE.
 */
using System.Xml; using System.Xml.Linq; using System.Text.RegularExpressions; using System.Globalization; using System.Text;
namespace TlsWorkbench;
public sealed class Profile
{
  public string Name{get;set;}="Sin título";public string Author{get;set;}="";public string Description{get;set;}="";public DateTime LastUpdated{get;set;}=DateTime.UtcNow;
  public bool OverrideEnabled{get;set;}
  /// <summary>
  /// Version filters compare positions in this array, so entries must stay in ascending order for
  /// the minimum and maximum checks to work.
  /// </summary>
  static readonly string[] OsNames={"Windows2003","Windows2008","Windows2008R2","Windows2012","Windows2012R2","Windows2016","Windows2019","Windows2022","Windows2025"};
  /// <summary>
  /// A null value means the setting is unset; Save then writes its item with no value attribute.
  /// </summary>
  public Dictionary<string,string?> Values{get;set;}=new();
  public List<string> Suites{get;set;}=new();public bool SuitesDefault{get;set;}=true;
  public Dictionary<string,string> ProtocolDefaults{get;set;}=new();public Dictionary<string,string> OriginalProtocols{get;set;}=new();
  /// <summary>
  /// Only Parse fills these. They mark what the file supplied so Overlay keeps those entries. For
  /// profiles from Empty or Preset they stay empty or false, so an overlay onto them would replace
  /// everything.
  /// </summary>
  readonly HashSet<string> included=new();bool suitesIncluded,overrideIncluded;
  /// <summary>
  /// Seeds every catalog key with null so later lookups see the full key set.
  /// </summary>
  public static Profile Empty(){var p=new Profile();foreach(var s in Catalog.Settings)p.Values[s.Group+"/"+s.Name]=null;return p;}
  public void Validate()
  {
    if(string.IsNullOrWhiteSpace(Name))throw new FormatException("Escribe un nombre para el perfil.");
    foreach(var s in Catalog.Settings){string? v=Values.GetValueOrDefault(s.Group+"/"+s.Name);if(v==null)continue;
      // The DHE minimum key length must parse as an unsigned integer from 512 to 16384. For
      // example, "2048" passes, while "-1" fails to parse and throws.
      if(s.Name=="DHE Minimum Key Length"){if(!uint.TryParse(v,out var n)||n<512||n>16384)throw new FormatException("La longitud de clave DHE debe estar entre 512 y 16384 bits.");}
      else if(s.Group=="advanced"){if(v!="0"&&v!="1")throw new FormatException("FIPS debe ser 0, 1 o una celda vacía.");}
      else if(v!="0"&&v!="1"&&v!="-1")throw new FormatException(UiText.SettingName(s.Name)+": utiliza 0, 1, -1 o una celda vacía.");}
    // Only a custom list must be non-empty; with SuitesDefault set, an empty Suites is allowed.
    if(!SuitesDefault&&Suites.Count==0)throw new FormatException("La lista personalizada de conjuntos de cifrado no puede estar vacía.");
    // The pattern uses \z rather than $, so a name with a trailing newline is rejected.
    if(Suites.Any(s=>!Regex.IsMatch(s,@"^TLS_[A-Za-z0-9_]+\z")))throw new FormatException("Los nombres de los conjuntos de cifrado deben empezar por TLS_ y contener letras, números o guiones bajos.");
    if(Suites.Distinct(StringComparer.Ordinal).Count()!=Suites.Count)throw new FormatException("No se permiten conjuntos de cifrado duplicados.");
    // The limit applies to the comma-joined form, which is exactly what Save writes.
    if(string.Join(',',Suites).Length>16384)throw new FormatException("La lista de conjuntos de cifrado supera el tamaño admitido por el perfil.");
  }
  static int OsIndex(string name){int i=Array.IndexOf(OsNames,name);if(i<0)throw new FormatException("Versión de Windows desconocida: "+name);return i;}
  public static Profile Load(string path,string os="Windows2016")=>Parse(File.ReadAllText(path),os);
  /// <summary>
  /// Values from the file win, and any keys the file did not supply keep the values from current.
  /// </summary>
  public static Profile Import(string path,Profile current,string os="Windows2016")=>Parse(File.ReadAllText(path),os).Overlay(current);
  public Profile Overlay(Profile current)
  {
    foreach(var old in current.Values)if(!included.Contains(old.Key))Values[old.Key]=old.Value;
    if(!suitesIncluded){Suites=current.Suites.ToList();SuitesDefault=current.SuitesDefault;}
    if(!overrideIncluded)OverrideEnabled=current.OverrideEnabled;
    // The protocol maps always come from current, because Parse never fills them.
    OriginalProtocols=new(current.OriginalProtocols);ProtocolDefaults=new(current.ProtocolDefaults);Validate();return this;
  }
  public static Profile Parse(string xml,string os="Windows2016")
  {
    var settings=new System.Xml.XmlReaderSettings {DtdProcessing=System.Xml.DtdProcessing.Prohibit,XmlResolver=null,MaxCharactersInDocument=2_000_000};
    // DTDs are prohibited and no resolver is set, so no entities are fetched; the document size is
    // capped. A missing version attribute is accepted as version 3.
    using var reader=System.Xml.XmlReader.Create(new StringReader(xml),settings);var root=XDocument.Load(reader).Root??throw new FormatException("Falta el elemento raíz del archivo XML.");if(root.Name!="iisCryptoTemplate")throw new FormatException("El elemento raíz debe ser iisCryptoTemplate.");var ver=(string?)root.Attribute("version");if(ver!=null&&ver!="3")throw new FormatException("Solo se admiten plantillas de la versión 3. La conversión de versiones anteriores no está implementada.");
    var p=Empty();var header=root.Element("header");p.Name=(string?)header?.Element("name")??"Importado";p.Author=(string?)header?.Element("author")??"";p.Description=(string?)header?.Element("description")??"";var last=header?.Element("lastUpdated");if(last!=null)p.LastUpdated=XmlConvert.ToDateTime(last.Value,XmlDateTimeSerializationMode.RoundtripKind);
    // An unknown os name throws here, before any items are read.
    int osIndex=OsIndex(os);
    // The bounds are inclusive. For example, with os Windows2016 at index 5, an item with minimum
    // Windows2012R2 (4) and maximum Windows2019 (6) applies. An unknown version name in an
    // attribute throws.
    bool Applies(XElement item){var min=(string?)item.Attribute("minimumOSVersion");var max=(string?)item.Attribute("maximumOSVersion");return(min==null||osIndex>=OsIndex(min))&&(max==null||osIndex<=OsIndex(max));}
    static bool IsSuites(XElement x)=>(string?)x.Attribute("name")=="Configured Cipher Suites";
    // Two applicable items for one setting throw. If no item matches, the value stays null and the
    // key is not marked included, so Overlay keeps the current value.
    foreach(var setting in Catalog.Settings){var group=setting.Group=="advanced"?root.Element("advanced"):root.Element("schannel")?.Element(setting.Group);var matches=group?.Elements("templateItem").Where(x=>(string?)x.Attribute("name")==setting.Name&&Applies(x)).ToList();if(matches?.Count>1)throw new FormatException("Hay entradas superpuestas para "+UiText.SettingName(setting.Name));p.Values[setting.Group+"/"+setting.Name]=matches?.FirstOrDefault()?.Attribute("value")?.Value;if(matches?.Count==1)p.included.Add(setting.Group+"/"+setting.Name);}
    // A missing value means the default suite list. Empty entries are dropped, so "A,,B" yields
    // two suites.
    var suiteItems=root.Element("cipherSuites")?.Elements("templateItem").Where(x=>IsSuites(x)&&Applies(x)).ToList();if(suiteItems?.Count>1)throw new FormatException("Hay entradas superpuestas en los conjuntos de cifrado.");var suiteValue=suiteItems?.FirstOrDefault()?.Attribute("value")?.Value;p.SuitesDefault=suiteValue==null;p.Suites=suiteValue?.Split(',',StringSplitOptions.RemoveEmptyEntries).ToList()??new();p.suitesIncluded=suiteItems?.Count==1;
    // overrideIncluded ignores the version filter. The flag is true only when the first such
    // item's value is exactly "1".
    p.overrideIncluded=root.Element("advanced")?.Elements("templateItem").Any(x=>(string?)x.Attribute("name")=="Override Enabled")==true;p.OverrideEnabled=(string?)root.Element("advanced")?.Elements("templateItem").FirstOrDefault(x=>(string?)x.Attribute("name")=="Override Enabled")?.Attribute("value")=="1";p.Validate();return p;
  }
  public void Save(string path)
  {
    Validate();
    // Only the date of LastUpdated is written, so the time of day is lost on a round trip.
    var root=new XElement("iisCryptoTemplate",new XAttribute("version","3"),new XElement("header",new XElement("name",Name),new XElement("author",Author),new XElement("lastUpdated",LastUpdated.ToString("yyyy-MM-dd",CultureInfo.InvariantCulture)),new XElement("description",Description),new XElement("builtIn",false)));
    var schannel=new XElement("schannel");root.Add(schannel);
    // Non-advanced settings are nested under schannel in elements named after their group.
    foreach(var g in Catalog.Settings.Where(s=>s.Group!="advanced").GroupBy(s=>s.Group))schannel.Add(new XElement(g.Key,g.Select(Item)));
    root.Add(new XElement("advanced",Catalog.Settings.Where(s=>s.Group=="advanced").Select(Item),new XElement("templateItem",new XAttribute("name","Override Enabled"),new XAttribute("value",OverrideEnabled?"1":"0"))));
    // A null value yields a name-only item, which Parse reads back as null.
    XElement Item(Setting s)=>new("templateItem",new XAttribute("name",s.Name),Values.GetValueOrDefault(s.Group+"/"+s.Name) is {} v?new XAttribute("value",v):null);
    // Omitting the value when SuitesDefault is set makes Parse restore the default state.
    root.Add(new XElement("cipherSuites",new XElement("templateItem",new XAttribute("name","Configured Cipher Suites"),SuitesDefault?null:new XAttribute("value",string.Join(',',Suites)))));
    // Writes UTF-8 without a byte order mark.
    using var writer=XmlWriter.Create(path,new XmlWriterSettings {Encoding=new UTF8Encoding(false),Indent=true});new XDocument(root).Save(writer);
  }
  /// <summary>
  /// Mirrors one entry of the embedded JSON. A null or empty Min or Max means that side is
  /// unbounded.
  /// </summary>
  sealed record PresetRule(string Group,string Name,string? Value,string? Min,string? Max);
  public static Profile Preset(string name,string os="Windows2016")
  {
    using var stream=typeof(Profile).Assembly.GetManifestResourceStream("TlsWorkbench.HistoricalPresets.json")??throw new InvalidOperationException("No se encontraron los datos de compatibilidad de los perfiles históricos.");
    var presets=System.Text.Json.JsonSerializer.Deserialize<Dictionary<string,List<PresetRule>>>(stream)!;
    if(!presets.TryGetValue(name,out var rules))throw new ArgumentException("El perfil predefinido no existe.");
    var p=Empty();p.Name=UiText.Preset(name);p.Author="zenteTo";
    p.Description="Política histórica de compatibilidad de 2020. Revisa sus valores para la versión de Windows elegida; no representa una recomendación de seguridad actual.";
    int target=OsIndex(os);
    // Rules apply in file order, so a later matching rule overwrites an earlier one for the same
    // key.
    foreach(var r in rules.Where(r=>(string.IsNullOrEmpty(r.Min)||target>=OsIndex(r.Min))&&(string.IsNullOrEmpty(r.Max)||target<=OsIndex(r.Max))))
      if(r.Group=="cipherSuites"){p.SuitesDefault=r.Value==null;p.Suites=r.Value?.Split(',',StringSplitOptions.RemoveEmptyEntries).ToList()??new();}
      else if(r.Name=="Override Enabled")p.OverrideEnabled=r.Value=="1";
      else p.Values[r.Group+"/"+r.Name]=r.Value;
    p.Validate();return p;
  }
}
public static class RegFile
{
  /// <summary>
  /// Backslashes are escaped first so the backslash added before a quote is not doubled.
  /// </summary>
  static string Escape(string s)=>s.Replace("\\","\\\\").Replace("\"","\\\"");
  public static string Render(IEnumerable<Change> changes)
  {
    var b=new StringBuilder("Windows Registry Editor Version 5.00\r\n");
    // Each distinct key gets one bracketed section. A CR, LF or ']' in the key would break the
    // section header, so such keys throw.
    foreach(var group in changes.GroupBy(c=>c.Key))
    {if(group.Key.IndexOfAny(['\r','\n',']'])>=0)throw new FormatException("La clave del registro no es válida.");
      b.Append("\r\n[HKEY_LOCAL_MACHINE\\").Append(group.Key).Append("]\r\n");
      foreach(var c in group){b.Append('"').Append(Escape(c.Name)).Append("\"=");
        // A null value writes "-", which deletes the value. A DWord is parsed as long and then
        // cast to uint, so "-1" renders as ffffffff; a non-numeric value throws.
        if(c.Value==null)b.Append('-');else if(c.Kind=="DWord")b.Append("dword:").Append(((uint)long.Parse(c.Value!,CultureInfo.InvariantCulture)).ToString("x8"));else if(c.Kind=="String")b.Append('"').Append(Escape(c.Value!)).Append('"');else throw new FormatException("Tipo de valor no admitido en la exportación del registro: "+c.Kind);
        b.Append("\r\n");}
    }
    return b.ToString();
  }
}
