/*
 * Reads, plans, backs up, applies and restores the registry values listed in Catalog, all through
 * the replaceable Store. Read builds a Profile from the current values, and Plan turns a Profile
 * into an ordered list of Change entries. Apply checks permission, reads the prior value for each
 * planned change, writes those values to a new backup file, and only then commits. Commit writes
 * the changes in order and, if a write fails, rolls back using the prior values it was given.
 * Restore checks a backup file against the catalog before committing it, and Sites and Reboot are
 * separate helpers.
 */
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Xml;
using System.Xml.Linq;

using Microsoft.Win32;
namespace TlsWorkbench;
/// <summary>
/// Lectura y escritura local del registro. El respaldo precede a todos los cambios y la operación es atómica dentro de lo que permite el registro.
/// </summary>
public static class Machine
{
    /// <summary>
    /// Defaults to the 64-bit HKEY_LOCAL_MACHINE view; a store that is not a WindowsRegistryStore
    /// rooted there skips the administrator check in EnsureWritePermission.
    /// </summary>
    public static IRegistryStore Store { get; set; } = new WindowsRegistryStore(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64));

    public static Profile Read()
    {
        var profile = Profile.Empty();
        profile.Name = "Equipo " + Environment.MachineName;
        foreach (var s in Catalog.Settings)
        {
            var saved = Store.Read(s.Key, s.ValueName);
            string id = s.Group + "/" + s.Name;
            // A missing value is accepted whatever kind is reported for it; only an existing value
            // whose kind differs from the catalog entry is rejected.
            if (saved.Value is not null && saved.Kind != s.Kind)
                throw new FormatException("Tipo de valor inesperado para " + UiText.SettingName(s.Name) + ": " + saved.Kind);
            profile.Values[id] = saved.Value;
            // Protocol settings also keep the value as first read and its DisabledByDefault
            // companion, so that Plan can leave the companion of an unchanged protocol as it was.
            if (s.Group.EndsWith("Protocols"))
            {
                profile.OriginalProtocols[id] = saved.Value;
                profile.ProtocolDefaults[id] = Store.Read(s.Key, "DisabledByDefault").Value;
            }
        }
        var functionPolicy = Store.Read("SOFTWARE\\Policies\\Microsoft\\Cryptography\\Configuration\\SSL\\00010002", "Functions");
        // SuitesDefault is true only when no policy Functions value exists.
        profile.SuitesDefault = functionPolicy.Value is null;
        if (functionPolicy.Value is not null && functionPolicy.Kind != "String")
            throw new FormatException("El valor Functions de la política debe ser de tipo REG_SZ.");
        // The policy value takes precedence over the local configuration list; a multi-string
        // stored there comes back from Read joined with commas.
        string? suites = functionPolicy.Value ?? Store.Read("SYSTEM\\CurrentControlSet\\Control\\Cryptography\\Configuration\\Local\\SSL\\00010002", "Functions").Value;
        // For example, "A,,B" gives [A, B], and a missing value gives an empty list.
        profile.Suites = suites?.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>();
        return profile;
    }

    /// <summary>Calcula exactamente qué se escribirá, incluido DisabledByDefault, sin tocar el sistema.</summary>
    public static List<Change> Plan(Profile p)
    {
        p.Validate();
        List<Change> changes = new();
        foreach (var s in Catalog.Settings)
        {
            string id = s.Group + "/" + s.Name;
            var desired = p.Values.GetValueOrDefault(id);
            // With OverrideEnabled, a protocol value of -1 or 1 is written as 1.
            bool defaultServer = p.OverrideEnabled && s.Group.EndsWith("Protocols") && (desired == "-1" || desired == "1");
            if (defaultServer) desired = "1";
            changes.Add(new Change(s.Key, s.ValueName, s.Kind, desired));
            if (s.Group.EndsWith("Protocols"))
            {
                // DisabledByDefault is written as the inverse of the protocol value: 0 gives 1,
                // any other value gives 0, and null deletes both values.
                var mirrored = desired == null ? null : desired == "0" ? "1" : "0";
                // If the protocol value equals what Read saw, the DisabledByDefault read then is
                // kept; for example, original 1 and desired 1 with no stored companion keeps it
                // deleted instead of writing 0.
                if (p.OriginalProtocols.TryGetValue(id, out var original)
                    && original == desired && p.ProtocolDefaults.TryGetValue(id, out var defaultByDefault))
                    mirrored = defaultByDefault;
                changes.Add(new Change(s.Key, "DisabledByDefault", "DWord", mirrored));
            }
        }
        // With default suites the policy value is deleted instead of being written as an empty
        // list.
        changes.Add(new Change("SOFTWARE\\Policies\\Microsoft\\Cryptography\\Configuration\\SSL\\00010002", "Functions", "String",
            p.SuitesDefault ? null : string.Join(',', p.Suites)));
        return changes;
    }

    public static void Backup(string path)
    {
        WriteBackup(path, Catalog.Addresses().Select(c => Store.Read(c.Key, c.Name)).ToList());
    }

    private static void WriteBackup(string path, List<SavedValue> values)
    {
        string text = JsonSerializer.Serialize(new BackupDocument { Values = values }, new JsonSerializerOptions { WriteIndented = true });
        // CreateNew throws if the file exists, so an earlier backup is never overwritten, and
        // Flush(true) pushes the data to disk before returning.
        using var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None);
        using var writer = new StreamWriter(stream);
        writer.Write(text); writer.Flush(); stream.Flush(true);
    }

    public static void EnsureWritePermission()
    {
        if (Store is WindowsRegistryStore real && real.IsLocalMachine)
        {
            using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            if (!new System.Security.Principal.WindowsPrincipal(identity)
                .IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
                throw new UnauthorizedAccessException("Para aplicar o restaurar la configuración, cierra y abre zenteTo Protege con Ejecutar como administrador. No se ha iniciado ninguna escritura.");
        }
    }

    public static void Apply(Profile p, string backupPath)
    {
        EnsureWritePermission();
        var changes = Plan(p);
        // prior lines up index by index with changes, and Commit relies on this for rollback.
        var prior = changes.Select(c => Store.Read(c.Key, c.Name)).ToList();
        // The backup is written before any registry write, so a failure here, such as an existing
        // file, leaves the registry untouched.
        WriteBackup(backupPath, prior);
        Commit(changes, prior);
    }

    /// <summary>Revierte en orden inverso si falla. La colección completa de fallos siempre se propaga.</summary>
    private static void Commit(List<Change> changes, List<SavedValue> prior)
    {
        // done counts the successful writes, so the change at index done is the one that threw.
        int done = 0;
        try { foreach (var change in changes) { Store.Write(change); done++; } }
        catch (Exception error)
        {
            var failures = new List<Exception> { error };
            // Rolls back the written changes plus the failed one, which may be partly applied,
            // starting with the last; values that already match their prior state are not
            // rewritten.
            foreach (var value in prior.Take(Math.Min(done + 1, prior.Count)).Reverse())
                try
                {
                    if (Store.Read(value.Key, value.Name) != value) Store.Write(new Change(value.Key, value.Name, value.Kind, value.Value));
                }
                catch (Exception rollbackError) { failures.Add(rollbackError); }
            // The error is always rethrown; a single inner exception means every rollback step
            // succeeded.
            throw new AggregateException(failures.Count == 1 ? "La escritura falló; se restauraron los valores anteriores y se conservó el respaldo." : "La escritura falló y la reversión quedó incompleta. Restaura los valores desde el respaldo conservado.", failures);
        }
    }

    public static void Restore(string path)
    {
        EnsureWritePermission();
        var doc = JsonSerializer.Deserialize<BackupDocument>(File.ReadAllText(path))
            ?? throw new FormatException("El respaldo no es válido.");
        if (doc.Version != 1 || doc.MachineName != Environment.MachineName)
            throw new FormatException("La versión del respaldo o el nombre del equipo no coinciden.");
        // Key and name are joined with a NUL separator and compared case-insensitively, as
        // registry names are.
        var allowed = Catalog.Addresses().ToDictionary(c => c.Key + "\0" + c.Name, c => c.Kind, StringComparer.OrdinalIgnoreCase);
        // A matching count and a matching distinct count mean each catalog address appears exactly
        // once, because a duplicate lowers the distinct count; unknown addresses are rejected in
        // the loop below.
        if (doc.Values.Count != allowed.Count || doc.Values.Select(v => v.Key + "\0" + v.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count() != allowed.Count)
            throw new FormatException("El respaldo debe contener una sola vez cada valor administrado.");
        foreach (var v in doc.Values)
        {
            if (!allowed.TryGetValue(v.Key + "\0" + v.Name, out var kind) || (v.Value is not null && v.Kind != kind))
                throw new FormatException("El respaldo contiene una dirección del registro o un tipo de valor no admitidos.");
            if (v.Value is not null && v.Kind == "DWord")
            {
                // Accepts both signed and unsigned spellings of a 32-bit value, from -2147483648
                // to 4294967295.
                if (!long.TryParse(v.Value, out long number) || number < int.MinValue || number > uint.MaxValue)
                    throw new FormatException("El respaldo contiene un valor DWORD no válido.");
            }
        }
        var changes = doc.Values.Select(v => new Change(v.Key, v.Name, v.Kind, v.Value)).ToList();
        // The prior values are read from the registry just before writing and are used only for
        // rollback.
        Commit(changes, changes.Select(c => Store.Read(c.Key, c.Name)).ToList());
    }

    public static List<string> Sites()
    {
        string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),
            "System32", "inetsrv", "config", "applicationHost.config");
        if (!File.Exists(file)) return new();
        // DTDs are refused and no resolver is used while parsing the IIS configuration.
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        using var reader = XmlReader.Create(file, settings);
        // Each https binding yields "site name | binding information", and sites without a
        // bindings element add nothing.
        return XDocument.Load(reader).Descendants("site")
            .SelectMany(s => s.Element("bindings")?.Elements("binding")
                .Where(b => (string?)b.Attribute("protocol") == "https")
                .Select(b => (string?)s.Attribute("name") + " | " + (string?)b.Attribute("bindingInformation"))
                ?? Enumerable.Empty<string>())
            .ToList();
    }

    /// <summary>
    /// The arguments /r /t 0 restart the machine at once, with no delay.
    /// </summary>
    public static void Reboot() => Process.Start(new ProcessStartInfo(
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "shutdown.exe"), "/r /t 0")
    { UseShellExecute = false, CreateNoWindow = true });
}
