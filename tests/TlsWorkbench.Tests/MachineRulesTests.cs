/*
 * Tests Machine's rules for applying, reading, planning and restoring registry values against a
 * Sandbox store. FailingStore wraps the sandbox store and throws on chosen changes, which forces
 * Apply's rollback to succeed in one case and to fail in another. Restore is fed backups edited
 * one fault at a time through BackupDocument and JSON, and each must be refused before any value
 * is written. Plan is checked for how DisabledByDefault follows Enabled, and Read is checked for
 * values stored with the wrong registry type.
 */
using System.Text.Json;

namespace TlsWorkbench.Tests;

public class MachineRulesTests
{
    const string Rc4 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\RC4 128/128";
    const string Tls12Server = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Server";

    /// <summary>
    /// Reads pass straight through. A write for which fails returns true throws IOException naming
    /// the value before the inner store sees it, so no part of that change is stored.
    /// </summary>
    sealed class FailingStore(IRegistryStore inner, Func<Change, bool> fails) : IRegistryStore
    {
        public SavedValue Read(string key, string name) => inner.Read(key, name);
        public void Write(Change change) { if (fails(change)) throw new IOException("Escritura rechazada: " + change.Name); inner.Write(change); }
    }

    [Fact]
    public void AFailedWriteRollsBackWhatWasWrittenAndReportsEveryError()
    {
        using var box = new Sandbox();
        // Only writes of a value under RC4 fail. Deletes, which have a null Value, still pass, so
        // the rollback can remove what Apply had already written.
        Machine.Store = new FailingStore(box.Store, c => c.Key == Rc4 && c.Value is not null);
        var error = Assert.Throws<AggregateException>(() => Machine.Apply(Profile.Preset("strict"), box.File("a.json")));
        // The second case below shows that TLS 1.2 Enabled is written before RC4 fails, so this
        // null proves the rollback deleted it.
        Assert.Null(box.Value(Tls12Server, "Enabled"));
        // UiText.Error puts the aggregate message first and one inner message on each line after
        // it; exactly one inner line means the rollback raised no error of its own.
        string[] lines = UiText.Error(error).Split([Environment.NewLine], StringSplitOptions.None);
        Assert.StartsWith("La escritura falló; se restauraron los valores anteriores y se conservó el respaldo.", lines[0]);
        Assert.Equal(["Escritura rechazada: Enabled"], lines.Skip(1));

        // When the rollback fails too, every failure is reported and the backup is the way back.
        Machine.Store = new FailingStore(box.Store, c => c.Key == Rc4 || c.Value is null);
        // Deletes now fail as well, so the rollback cannot remove TLS 1.2 Enabled; the aggregate
        // then holds the failed write together with the failed rollback, and the value stays at -1
        // with b.json as the way back.
        error = Assert.Throws<AggregateException>(() => Machine.Apply(Profile.Preset("strict"), box.File("b.json")));
        Assert.StartsWith("La escritura falló y la reversión quedó incompleta.", UiText.Error(error));
        Assert.True(error.InnerExceptions.Count > 1);
        Assert.Equal("-1", box.Value(Tls12Server, "Enabled"));
    }

    [Theory]
    [InlineData("machine", "La versión del respaldo o el nombre del equipo no coinciden.")]
    [InlineData("duplicate", "El respaldo debe contener una sola vez cada valor administrado.")]
    [InlineData("missing", "El respaldo debe contener una sola vez cada valor administrado.")]
    [InlineData("kind", "El respaldo contiene una dirección del registro o un tipo de valor no admitidos.")]
    [InlineData("address", "El respaldo contiene una dirección del registro o un tipo de valor no admitidos.")]
    [InlineData("range", "El respaldo contiene un valor DWORD no válido.")]
    public void RestoreRefusesABackupThatDoesNotFitBeforeWriting(string fault, string message)
    {
        using var box = new Sandbox();
        // The backup is taken from an empty sandbox, so every entry is null and each managed
        // address appears exactly once.
        Machine.Backup(box.File("b.json"));
        var doc = JsonSerializer.Deserialize<BackupDocument>(File.ReadAllText(box.File("b.json")))!;
        int rc4 = doc.Values.FindIndex(v => v.Key == Rc4);
        switch (fault)
        {
            case "machine": doc.MachineName += "-otro"; break;
            // Copying entry 0 over entry 1 makes one address appear twice and leaves another out.
            case "duplicate": doc.Values[1] = doc.Values[0]; break;
            case "missing": doc.Values.RemoveAt(rc4); break;
            // RC4 Enabled is a DWord address, so declaring it as String is refused even though the
            // value itself is valid.
            case "kind": doc.Values[rc4] = doc.Values[rc4] with { Kind = "String", Value = "0" }; break;
            case "address": doc.Values[rc4] = doc.Values[rc4] with { Key = @"SOFTWARE\Otro" }; break;
            // 4294967296 is 2^32, one past the largest DWORD.
            case "range": doc.Values[rc4] = doc.Values[rc4] with { Value = "4294967296" }; break;
        }
        // Entry 0 gets a value that would be written if the checks came too late; for the
        // duplicate case it stays null, so both copies of entry 0 stay equal.
        doc.Values[0] = doc.Values[0] with { Value = fault == "duplicate" ? null : "0" };
        File.WriteAllText(box.File("bad.json"), JsonSerializer.Serialize(doc));
        // The exact message identifies which check fired, and entry 0 still being absent
        // afterwards proves that the refusal came before any write.
        Assert.Equal(message, Assert.Throws<FormatException>(() => Machine.Restore(box.File("bad.json"))).Message);
        Assert.Null(box.Value(doc.Values[0].Key, doc.Values[0].Name));
    }

    [Fact]
    public void RestoreAcceptsTheWholeDwordRange()
    {
        using var box = new Sandbox();
        Machine.Backup(box.File("b.json"));
        var doc = JsonSerializer.Deserialize<BackupDocument>(File.ReadAllText(box.File("b.json")))!;
        int rc4 = doc.Values.FindIndex(v => v.Key == Rc4);
        // 4294967295, the largest DWORD, is accepted and is read back as the signed 32-bit value
        // -1.
        doc.Values[rc4] = doc.Values[rc4] with { Value = "4294967295" };
        File.WriteAllText(box.File("edge.json"), JsonSerializer.Serialize(doc));
        Machine.Restore(box.File("edge.json"));
        Assert.Equal("-1", box.Value(Rc4, "Enabled"));
    }

    [Fact]
    public void PlanMirrorsDisabledByDefaultUnlessTheProtocolIsUnchanged()
    {
        using var box = new Sandbox();
        box.Store.Write(new Change(Tls12Server, "Enabled", "DWord", "-1"));
        box.Store.Write(new Change(Tls12Server, "DisabledByDefault", "DWord", "1"));
        // Machine.Read turns the seeded registry into a profile, and Planned picks the single
        // planned change for a given key and name.
        var profile = Machine.Read();
        string? Planned(string key, string name) => Machine.Plan(profile).Single(c => c.Key == key && c.Name == name).Value;
        // With the protocol left as it was read, the existing DisabledByDefault of 1 is kept.
        Assert.Equal("1", Planned(Tls12Server, "DisabledByDefault"));
        profile.Values["serverProtocols/TLS 1.2"] = "0";
        // Setting server TLS 1.2 to 0 plans a DisabledByDefault of 1, and TLS 1.1 at -1 plans 0,
        // so the flag mirrors the new Enabled value.
        Assert.Equal("1", Planned(Tls12Server, "DisabledByDefault"));
        profile.Values["serverProtocols/TLS 1.1"] = "-1";
        Assert.Equal("0", Planned(Tls12Server.Replace("1.2", "1.1"), "DisabledByDefault"));
        profile.Values["serverProtocols/TLS 1.2"] = null;
        // A null protocol value plans null for DisabledByDefault, which deletes it.
        Assert.Null(Planned(Tls12Server, "DisabledByDefault"));
        // Override writes an enabled protocol as 1, and leaves other groups alone.
        profile.OverrideEnabled = true; profile.Values["ciphers/RC4 128/128"] = "-1";
        // TLS 1.1 was set to -1 above, so the 1 here comes from OverrideEnabled, while RC4's -1
        // passes through unchanged.
        Assert.Equal("1", Planned(Tls12Server.Replace("1.2", "1.1"), "Enabled"));
        Assert.Equal("-1", Planned(Rc4, "Enabled"));
    }

    [Fact]
    public void ReadRefusesAValueOfTheWrongType()
    {
        using var box = new Sandbox();
        box.Store.Write(new Change(Rc4, "Enabled", "String", "0"));
        // Read names the setting and the kind it found; once RC4 is fixed, a MultiString Functions
        // policy is refused too, because the suites are expected as one comma-separated String.
        Assert.Equal("Tipo de valor inesperado para RC4 128/128: String", Assert.Throws<FormatException>(() => Machine.Read()).Message);
        box.Store.Write(new Change(Rc4, "Enabled", "DWord", "0"));
        box.Store.Write(new Change(Catalog.Policy, "Functions", "MultiString", "TLS_A,TLS_B"));
        Assert.Throws<FormatException>(() => Machine.Read());
    }
}
