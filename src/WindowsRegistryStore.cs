/*
 * Implements IRegistryStore over a RegistryKey root, optionally placing every key under a prefix
 * subkey. Read reports each value as text together with its kind name, and Write turns that text
 * back into a typed registry value, or deletes the value when the text is null.
 */
using Microsoft.Win32;

namespace TlsWorkbench;

/// <summary>
/// Almacén que lee y escribe directamente en el registro de Windows, opcionalmente bajo un prefijo de clave.
/// </summary>
public sealed class WindowsRegistryStore : IRegistryStore
{
    private readonly RegistryKey root;
    private readonly string prefix;
    public WindowsRegistryStore(RegistryKey root, string prefix = "") { this.root = root; this.prefix = prefix; }
    /// <summary>
    /// Only the root key name is checked, so a store with a prefix on HKEY_LOCAL_MACHINE still
    /// counts as local machine.
    /// </summary>
    public bool IsLocalMachine => root.Name.Equals("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase);
    private string Path(string path) => string.IsNullOrEmpty(prefix) ? path : prefix + "\\" + path;

    public SavedValue Read(string key, string name)
    {
        using RegistryKey? k = root.OpenSubKey(Path(key));
        object? value = k?.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
        // A missing key or value is reported as DWord with a null value.
        if (value is null) return new SavedValue(key, name, "DWord", null);
        RegistryValueKind kind = k!.GetValueKind(name);
        if (kind is not RegistryValueKind.DWord and not RegistryValueKind.String and not RegistryValueKind.MultiString)
            throw new FormatException($"Tipo de valor del registro inesperado en {key}\\{name}: {kind}");
        // Multi-strings are joined with commas, and DWORDs are printed as signed integers in the
        // invariant culture.
        string text = value switch { string[] parts => string.Join(',', parts), _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)! };
        return new SavedValue(key, name, kind.ToString(), text);
    }
    public void Write(Change change)
    {
        if (change.Value is null)
        {
            using RegistryKey? key = root.OpenSubKey(Path(change.Key), true);
            // Deleting a value from a missing key, or a value that is already missing, does
            // nothing.
            if (key is null) return;
            key.DeleteValue(change.Name, false);
            return;
        }
        using RegistryKey key2 = root.CreateSubKey(Path(change.Key), true)!;
        // DWORD text is parsed as a long before the cast to int, so both signed and unsigned
        // spellings parse; the comma split reverses the join in Read.
        object value = change.Kind switch { "DWord" => (int)long.Parse(change.Value!, System.Globalization.CultureInfo.InvariantCulture), "String" => change.Value!, "MultiString" => change.Value!.Split(','), _ => throw new FormatException("El tipo de valor no está admitido.") };
        key2.SetValue(change.Name, value, Enum.Parse<RegistryValueKind>(change.Kind));
    }
}
