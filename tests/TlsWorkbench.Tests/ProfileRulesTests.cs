/*
 * Tests how Profile builds, parses, merges, validates and saves templates, and how RegFile renders
 * changes. Template wraps templateItem elements in a minimal XML template under serverProtocols,
 * with the format version as a parameter, so each parse rule can be tried on its own. The optional
 * Windows-version argument to Preset, Parse and Load chooses which suite list and which
 * version-bounded items apply. Where a message names the rule that was broken, the checks compare
 * the exact Spanish text.
 */
namespace TlsWorkbench.Tests;

public class ProfileRulesTests
{
    /// <summary>
    /// The items land in the serverProtocols group, so a name such as TLS 1.0 maps to the key
    /// serverProtocols/TLS 1.0.
    /// </summary>
    static string Template(string items, string version = "3") =>
        $"<iisCryptoTemplate version=\"{version}\"><header><name>T</name></header><schannel><serverProtocols>{items}</serverProtocols></schannel></iisCryptoTemplate>";

    [Theory]
    [InlineData("Windows2012R2", "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384_P384", 15)]
    [InlineData("Windows2016", "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", 21)]
    [InlineData("Windows2022", "TLS_AES_256_GCM_SHA384", 23)]
    public void PresetsTakeTheSuiteListOfTheirWindowsVersion(string os, string first, int count)
    {
        // Each Windows version has its own suite list; for example Windows2012R2 has 15 suites,
        // and its ECDSA names carry a _P384 suffix.
        var best = Profile.Preset("best", os);
        Assert.False(best.SuitesDefault);
        Assert.Equal(first, best.Suites[0]);
        Assert.Equal(count, best.Suites.Count);
        // The pci32 list is one suite shorter than best's for the same version, and strict leaves
        // out TLS_RSA_WITH_3DES_EDE_CBC_SHA.
        Assert.Equal(count - 1, Profile.Preset("pci32", os).Suites.Count);
        Assert.DoesNotContain("TLS_RSA_WITH_3DES_EDE_CBC_SHA", Profile.Preset("strict", os).Suites);
    }

    [Fact]
    public void TheDefaultPresetLeavesEverythingToWindows()
    {
        // default sets SuitesDefault and leaves every value null, and it also accepts Windows2025.
        var preset = Profile.Preset("default", "Windows2025");
        Assert.Equal("Predeterminado", preset.Name);
        Assert.True(preset.SuitesDefault);
        Assert.All(preset.Values.Values, Assert.Null);
    }

    [Fact]
    public void ParseTakesTheItemThatAppliesToTheWindowsVersion()
    {
        // The two TLS 1.0 items cover Windows2012R2 and earlier, and Windows2016 and later, so
        // Windows2012 gets -1 and Windows2019 gets 0.
        string xml = Template("<templateItem name=\"TLS 1.0\" value=\"-1\" maximumOSVersion=\"Windows2012R2\" /><templateItem name=\"TLS 1.0\" value=\"0\" minimumOSVersion=\"Windows2016\" />");
        Assert.Equal("-1", Profile.Parse(xml, "Windows2012").Values["serverProtocols/TLS 1.0"]);
        Assert.Equal("0", Profile.Parse(xml, "Windows2019").Values["serverProtocols/TLS 1.0"]);
        // Moving the second item's lower bound to Windows2012R2 makes both items match that
        // version, which Parse refuses; a bound naming a version that Parse does not know is
        // refused as well.
        Assert.Equal("Hay entradas superpuestas para TLS 1.0", Assert.Throws<FormatException>(() => Profile.Parse(xml.Replace("Windows2016", "Windows2012R2"), "Windows2012R2")).Message);
        Assert.Equal("Versión de Windows desconocida: Windows95", Assert.Throws<FormatException>(() => Profile.Parse(xml.Replace("Windows2016", "Windows95"), "Windows2016")).Message);
    }

    [Theory]
    [InlineData("<templateItem name=\"TLS 1.0\" value=\"2\" />", "3", "TLS 1.0: utiliza 0, 1, -1 o una celda vacía.")]
    [InlineData("", "2", "Solo se admiten plantillas de la versión 3. La conversión de versiones anteriores no está implementada.")]
    [InlineData("<!DOCTYPE x [<!ENTITY e \"1\">]>", "3", "DTD")]
    public void ParseRefusesWhatItCannotTrust(string items, string version, string message)
    {
        // The DOCTYPE has to come before the root element; ThrowsAny accepts any exception type,
        // so only the message text is checked, here the word DTD.
        string xml = items.StartsWith("<!DOCTYPE") ? items + Template("", version) : Template(items, version);
        Assert.Contains(message, Assert.ThrowsAny<Exception>(() => Profile.Parse(xml)).Message);
    }

    [Fact]
    public void ImportKeepsWhatThePartialTemplateDoesNotCover()
    {
        var current = Profile.Preset("strict");
        string partial = Template("<templateItem name=\"TLS 1.0\" value=\"-1\" /><templateItem name=\"TLS 1.2\" />");
        // The partial template sets server TLS 1.0 to -1 and lists TLS 1.2 with no value, which
        // reads as null; Overlay keeps from strict every key the template does not name, and keeps
        // strict's suites too.
        var merged = Profile.Parse(partial).Overlay(current);
        Assert.Equal("-1", merged.Values["serverProtocols/TLS 1.0"]);
        Assert.Null(merged.Values["serverProtocols/TLS 1.2"]);
        Assert.Equal("0", merged.Values["clientProtocols/TLS 1.0"]);
        Assert.Equal("2048", merged.Values["advanced/DHE Minimum Key Length"]);
        Assert.Equal(current.Suites, merged.Suites);
    }

    [Theory]
    [InlineData("advanced/DHE Minimum Key Length", "511", "La longitud de clave DHE debe estar entre 512 y 16384 bits.")]
    [InlineData("advanced/FIPS Algorithm Policy", "-1", "FIPS debe ser 0, 1 o una celda vacía.")]
    [InlineData("suites", "TLS_A,TLS-B", "Los nombres de los conjuntos de cifrado deben empezar por TLS_ y contener letras, números o guiones bajos.")]
    [InlineData("suites", "TLS_A\n", "Los nombres de los conjuntos de cifrado deben empezar por TLS_ y contener letras, números o guiones bajos.")]
    [InlineData("suites", "TLS_A,TLS_A", "No se permiten conjuntos de cifrado duplicados.")]
    [InlineData("suites", "", "La lista personalizada de conjuntos de cifrado no puede estar vacía.")]
    public void ValidateRefusesValuesOutOfTheirRange(string id, string value, string message)
    {
        var profile = Profile.Empty();
        // Profile.Empty starts with nothing set, and one value is put out of range at a time;
        // RemoveEmptyEntries turns an empty string into an empty list, while TLS_A followed by a
        // line break keeps that break, which the name rule refuses.
        if (id == "suites") { profile.SuitesDefault = false; profile.Suites = value.Split([','], StringSplitOptions.RemoveEmptyEntries).ToList(); }
        else profile.Values[id] = value;
        // 511 is one below the DHE minimum of 512.
        Assert.Equal(message, Assert.Throws<FormatException>(profile.Validate).Message);
    }

    [Fact]
    public void SaveAndLoadKeepTheProfile()
    {
        using var box = new Sandbox();
        var profile = Profile.Preset("fips140", "Windows2022");
        // The author text contains quotes, an ampersand and angle brackets, so the round trip
        // shows that Save escapes them in the XML.
        profile.OverrideEnabled = true; profile.Author = "Equipo \"TLS\" & <redes>";
        profile.Save(box.File("f.ictpl"));
        // Loading with the same Windows version must give back equal values, suites, override flag
        // and author.
        var loaded = Profile.Load(box.File("f.ictpl"), "Windows2022");
        Assert.Equal(profile.Values, loaded.Values);
        Assert.Equal(profile.Suites, loaded.Suites);
        Assert.True(loaded.OverrideEnabled);
        Assert.Equal(profile.Author, loaded.Author);
    }

    [Fact]
    public void RegFileDeletesNullValuesAndEscapesStrings()
    {
        // A null DWord becomes "Enabled"=-, which deletes the value; in strings a backslash is
        // doubled and a quote is preceded by a backslash.
        string reg = RegFile.Render([new Change(@"A\B", "Enabled", "DWord", null), new Change(@"A\B", "Path", "String", "C:\\x \"y\"")]);
        Assert.Equal("Windows Registry Editor Version 5.00\r\n\r\n[HKEY_LOCAL_MACHINE\\A\\B]\r\n\"Enabled\"=-\r\n\"Path\"=\"C:\\\\x \\\"y\\\"\"\r\n", reg);
        // A MultiString change is refused with FormatException.
        Assert.Throws<FormatException>(() => RegFile.Render([new Change(@"A\B", "List", "MultiString", "a,b")]));
    }
}
