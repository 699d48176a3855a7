namespace TlsWorkbench;

/// <summary>Tema de ayuda con título y contenido; se muestra por su título.</summary>
public sealed record HelpTopic(string Title, string Body)
{
    /// <summary>
    /// Lists show only the title; the body is left out of the displayed text.
    /// </summary>
    public override string ToString() => Title;
}
