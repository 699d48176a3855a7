namespace TlsWorkbench;

/// <summary>
/// TextBox.PlaceholderText exists only on .NET; on net48 the hint is kept as the box's
/// AccessibleDescription, so screen readers still announce it.
/// </summary>
internal static class TextBoxExtensions
{
    extension(TextBox box)
    {
        public string PlaceholderText { get => box.AccessibleDescription ?? ""; set => box.AccessibleDescription = value; }
    }
}
