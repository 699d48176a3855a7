namespace TlsWorkbench;

/// <summary>
/// The start-up settings that the Windows Forms SDK generates on .NET, written out for net48.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
