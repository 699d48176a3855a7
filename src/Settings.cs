/*
 * Holds a registry backup: saved values with key, name, kind and optional value, plus machine and
 * time.
 */
namespace TlsWorkbench;

public record SavedValue(string Key, string Name, string Kind, string? Value);

public sealed class BackupDocument
{
  public int Version { get; set; } = 1;

  public string MachineName { get; set; } = System.Environment.MachineName;

  public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

  public List<SavedValue> Values { get; set; } = new();
}
