namespace TlsWorkbench;

/// <summary>
/// Where Machine reads and writes registry values; a Change with a null Value deletes the value.
/// </summary>
public interface IRegistryStore
{
    SavedValue Read(string key, string name);
    void Write(Change change);
}
