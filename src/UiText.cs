namespace TlsWorkbench;

/// <summary>
/// Spanish display texts for catalog names, groups, historical presets and errors. An unknown name
/// or id is returned as it is.
/// </summary>
public static class UiText
{
    /// <summary>Protocol, cipher, hash and key-exchange names are shown as they are.</summary>
    public static string SettingName(string name) => name switch
    {
        "DHE Minimum Key Length" => "Longitud mínima de clave DHE",
        "FIPS Algorithm Policy" => "Política de algoritmos FIPS",
        _ => name
    };

    public static string Group(string group) => group switch
    {
        "clientProtocols" => "Protocolos de cliente",
        "serverProtocols" => "Protocolos de servidor",
        "ciphers" => "Cifrados",
        "hashes" => "Hashes",
        "keyExchanges" => "Intercambio de claves",
        "advanced" => "Opciones avanzadas",
        _ => group
    };

    public static string Preset(string id) => id switch
    {
        "default" => "Predeterminado",
        "best" => "Buenas prácticas",
        "strict" => "Estricto",
        "pci32" => "PCI 3.2",
        "fips140" => "FIPS 140-2",
        _ => id
    };

    /// <summary>
    /// On .NET Framework an AggregateException's Message leaves out its inner exceptions, so each
    /// one's message follows on its own line.
    /// </summary>
    public static string Error(Exception error) => error is AggregateException aggregate
        ? string.Join(Environment.NewLine, new[] { aggregate.Message }.Concat(aggregate.InnerExceptions.Select(inner => inner.Message)))
        : error.Message;
}
