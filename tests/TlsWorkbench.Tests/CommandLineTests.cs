/*
 * Drives the program's command-line entry point through Cli.Run inside a Sandbox, so registry
 * reads and writes land under a throwaway HKEY_CURRENT_USER key and files go to a scratch folder.
 * Each test checks the exit code, 0 on success and 1 on failure, and after a failure reads the
 * message back through Cli.LastError. Fixtures are built with Profile.Preset and Save, or written
 * straight to box.Store, before the command runs. Results are then read from the files written,
 * from Profile.Load or the BackupDocument JSON, or from the sandboxed registry through box.Value.
 */
using System.Text;
using System.Text.Json;

namespace TlsWorkbench.Tests;

public class CommandLineTests
{
    /// <summary>
    /// Key paths are relative to the store's root, so in the sandbox they sit under the test
    /// prefix; the exported .reg file still puts HKEY_LOCAL_MACHINE in front of them.
    /// </summary>
    const string Tls12Server = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Server";
    const string Rc4 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\RC4 128/128";

    [Fact]
    public void PresetWritesTheHistoricalTemplateAndRefusesAnUnknownName()
    {
        using var box = new Sandbox();
        // --preset takes a preset id and an output path, and the name written into the template is
        // the Spanish display text, so strict becomes Estricto.
        Assert.Equal(0, Cli.Run("--preset", "strict", box.File("s.ictpl")));
        string text = File.ReadAllText(box.File("s.ictpl"));
        Assert.Contains("<name>Estricto</name>", text);
        Assert.Contains("<templateItem name=\"DHE Minimum Key Length\" value=\"2048\" />", text);
        // An unknown id does not reach the test as an exception: it gives exit code 1 and leaves
        // its message in the last-error file.
        Assert.Equal(1, Cli.Run("--preset", "modern", box.File("m.ictpl")));
        Assert.Contains("El perfil predefinido no existe.", Cli.LastError);
    }

    [Fact]
    public void ValidateWritesTheProfileAsIndentedJson()
    {
        using var box = new Sandbox();
        Profile.Preset("pci32").Save(box.File("p.ictpl"));
        // --validate reads a template and writes its profile as JSON indented by two spaces, which
        // the newline-plus-two-spaces check detects; Values keys have the form group/setting, and
        // the PCI 3.2 preset turns server TLS 1.0 off with "0".
        Assert.Equal(0, Cli.Run("--validate", box.File("p.ictpl"), box.File("p.json")));
        string json = File.ReadAllText(box.File("p.json"));
        Assert.Contains("\n  \"Name\": \"PCI 3.2\"", json);
        Assert.Equal("0", JsonDocument.Parse(json).RootElement.GetProperty("Values").GetProperty("serverProtocols/TLS 1.0").GetString());
    }

    [Fact]
    public void ExportWritesTheRegFileInUtf16()
    {
        using var box = new Sandbox();
        Profile.Preset("best").Save(box.File("b.ictpl"));
        Assert.Equal(0, Cli.Run("--export", box.File("b.ictpl"), box.File("b.reg")));
        byte[] bytes = File.ReadAllBytes(box.File("b.reg"));
        // The file must begin with the UTF-16 little-endian byte-order mark FF FE, and the rest is
        // decoded from byte 2 onwards.
        Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
        string reg = Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2);
        Assert.StartsWith("Windows Registry Editor Version 5.00\r\n", reg);
        // An Enabled value of -1 is written as dword:ffffffff, its 32-bit two's-complement form,
        // and lines end in CRLF.
        Assert.Contains("[HKEY_LOCAL_MACHINE\\" + Tls12Server + "]\r\n\"Enabled\"=dword:ffffffff\r\n\"DisabledByDefault\"=dword:00000000\r\n", reg);
        Assert.Contains("\"Functions\"=\"TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384,", reg);
    }

    [Fact]
    public void ReadTurnsTheMachineSettingsIntoATemplate()
    {
        using var box = new Sandbox();
        // The seeded values go straight into the sandboxed store, which is the same key that
        // Machine.Store points at during --read.
        box.Store.Write(new Change(Rc4, "Enabled", "DWord", "0"));
        box.Store.Write(new Change(Catalog.Policy, "Functions", "String", "TLS_AES_256_GCM_SHA384,TLS_AES_128_GCM_SHA256"));
        Assert.Equal(0, Cli.Run("--read", box.File("r.ictpl")));
        var read = Profile.Load(box.File("r.ictpl"));
        Assert.Equal("0", read.Values["ciphers/RC4 128/128"]);
        // A setting absent from the registry is read as null, which means left to Windows, and not
        // as some default number.
        Assert.Null(read.Values["ciphers/NULL"]);
        // The policy's comma-separated Functions string becomes the Suites list, in the same
        // order.
        Assert.Equal(["TLS_AES_256_GCM_SHA384", "TLS_AES_128_GCM_SHA256"], read.Suites);
    }

    [Fact]
    public void BackupSavesEveryManagedValueAndNeverOverwrites()
    {
        using var box = new Sandbox();
        box.Store.Write(new Change(Rc4, "Enabled", "DWord", "0"));
        Assert.Equal(0, Cli.Run("--backup", box.File("b.json")));
        var doc = JsonSerializer.Deserialize<BackupDocument>(File.ReadAllText(box.File("b.json")))!;
        // The backup holds one entry for each address in Catalog.Addresses, whether or not the
        // value exists, so that a restore can also delete values that were absent.
        Assert.Equal(Catalog.Addresses().Count(), doc.Values.Count);
        Assert.Contains(new SavedValue(Rc4, "Enabled", "DWord", "0"), doc.Values);
        // A second run to the same path fails with 1 and does not overwrite the first backup.
        Assert.Equal(1, Cli.Run("--backup", box.File("b.json")));
    }

    [Fact]
    public void ApplyBacksUpThePriorValuesThenWrites()
    {
        using var box = new Sandbox();
        box.Store.Write(new Change(Rc4, "Enabled", "DWord", "1"));
        Profile.Preset("strict").Save(box.File("s.ictpl"));
        // --apply takes the template and the path where the prior values are saved before anything
        // is written.
        Assert.Equal(0, Cli.Run("--apply", box.File("s.ictpl"), box.File("before.json")));
        Assert.Equal("0", box.Value(Rc4, "Enabled"));
        Assert.Equal("-1", box.Value(Tls12Server, "Enabled"));
        // Strict turns server TLS 1.0 off, and its DisabledByDefault is written as 1 at the same
        // time.
        Assert.Equal("1", box.Value(Tls12Server.Replace("1.2", "1.0"), "DisabledByDefault"));
        var backup = JsonSerializer.Deserialize<BackupDocument>(File.ReadAllText(box.File("before.json")))!;
        Assert.Contains(new SavedValue(Rc4, "Enabled", "DWord", "1"), backup.Values);
        // An existing backup file stops the apply before any write.
        box.Store.Write(new Change(Rc4, "Enabled", "DWord", "1"));
        // RC4 is set back to 1 first, so that an unchanged 1 after the refused run proves no write
        // took place.
        Assert.Equal(1, Cli.Run("--apply", box.File("s.ictpl"), box.File("before.json")));
        Assert.Equal("1", box.Value(Rc4, "Enabled"));
    }

    [Fact]
    public void RestoreWritesTheBackupBack()
    {
        using var box = new Sandbox();
        box.Store.Write(new Change(Rc4, "Enabled", "DWord", "1"));
        Machine.Backup(box.File("b.json"));
        // The backup is taken before Apply, so the restore puts RC4 back to 1 and deletes TLS 1.2
        // Enabled, which the apply wrote and the backup recorded as absent.
        Machine.Apply(Profile.Preset("strict"), box.File("a.json"));
        Assert.Equal(0, Cli.Run("--restore", box.File("b.json")));
        Assert.Equal("1", box.Value(Rc4, "Enabled"));
        Assert.Null(box.Value(Tls12Server, "Enabled"));
    }

    [Theory]
    [InlineData("--bogus", "Comandos: --preset nombre salida.ictpl")]
    [InlineData("--export", "IndexOutOfRangeException")]
    public void AWrongCommandOrMissingArgumentsFail(string command, string report)
    {
        // An unknown command reports the usage text, and --export without paths fails on the
        // missing argument, with the exception's type name in the error text.
        Assert.Equal(1, Cli.Run(command));
        Assert.Contains(report, Cli.LastError);
    }
}
