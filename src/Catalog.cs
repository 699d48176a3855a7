/*
 * Builds a fixed table of Schannel-related registry settings and derives from it every registry
 * value the program can address. The table covers protocols for both sides, ciphers, hashes, key
 * exchanges and two advanced values. It is built once, when the type initializes. Addresses turns
 * each setting into a value-less Change. Protocol settings also get a DisabledByDefault value, and
 * the cipher-suite policy Functions string comes last.
 */
using System.Security;

namespace TlsWorkbench;

public record Setting(string Group, string Name, string Key, string ValueName, string Kind);

public record Change(string Key, string Name, string Kind, string? Value);

public static class Catalog
{
    public const string Schannel = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL";
    public const string Policy = @"SOFTWARE\Policies\Microsoft\Cryptography\Configuration\SSL\00010002";
    public const string OsSuites = @"SYSTEM\CurrentControlSet\Control\Cryptography\Configuration\Local\SSL\00010002";

    public static readonly string[] Protocols = ["Multi-Protocol Unified Hello", "PCT 1.0", "SSL 2.0", "SSL 3.0", "TLS 1.0", "TLS 1.1", "TLS 1.2"];
    public static readonly string[] Ciphers = ["NULL", "DES 56/56", "RC2 40/128", "RC2 56/128", "RC2 128/128", "RC4 40/128", "RC4 56/128", "RC4 64/128", "RC4 128/128", "Triple DES 168", "AES 128/128", "AES 256/256"];

    /// <summary>
    /// Adds client entries before server entries, with groups "clientProtocols" and
    /// "serverProtocols". That makes 7×2 + 12 + 5 + 3 + 2 = 36 settings in total.
    /// </summary>
    static List<Setting> Build()
    {
        var list = new List<Setting>();
        foreach (var side in new[] { "Client", "Server" })
            list.AddRange(Protocols.Select(name => new Setting(side.ToLowerInvariant() + "Protocols", name, $@"{Schannel}\Protocols\{name}\{side}", "Enabled", "DWord")));
        list.AddRange(Ciphers.Select(x => new Setting("ciphers", x, $@"{Schannel}\Ciphers\{x}", "Enabled", "DWord")));
        // Only the key drops the space, so "SHA 256" is stored under Hashes\SHA256 while its
        // display name keeps the space. Plain "SHA" is left as is, because it has no trailing
        // space to match.
        list.AddRange(new[] { "MD5", "SHA", "SHA 256", "SHA 384", "SHA 512" }.Select(x => new Setting("hashes", x, $@"{Schannel}\Hashes\{x.Replace("SHA ", "SHA")}", "Enabled", "DWord")));
        list.AddRange(new[] { "Diffie-Hellman", "PKCS", "ECDH" }.Select(x => new Setting("keyExchanges", x, $@"{Schannel}\KeyExchangeAlgorithms\{x}", "Enabled", "DWord")));
        // Shares the Diffie-Hellman key with the key-exchange entry but reads a different value
        // name.
        list.Add(new("advanced", "DHE Minimum Key Length", @$"{Schannel}\KeyExchangeAlgorithms\Diffie-Hellman", "ServerMinKeyBitLength", "DWord"));
        list.Add(new("advanced", "FIPS Algorithm Policy", @"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy", "Enabled", "DWord"));
        return list;
    }
    /// <summary>
    /// Must stay below Protocols and Ciphers, because static fields initialize in declaration order
    /// and Build would otherwise read null arrays.
    /// </summary>
    public static readonly List<Setting> Settings = Build();

    public static IEnumerable<Change> Addresses()
    {
        foreach (var setting in Settings)
        {
            yield return new(Key: setting.Key, Name: setting.ValueName, Kind: setting.Kind, Value: null);
            // Both protocol groups end in "Protocols", so 14 extra entries appear and Addresses
            // yields 36 + 14 + 1 = 51 items.
            if (setting.Group.EndsWith("Protocols")) yield return new(Key: setting.Key, Name: "DisabledByDefault", Kind: "DWord", Value: null);
        }
        yield return new(Key: Policy, Name: "Functions", Kind: "String", Value: null);
    }
}
