using System.Text;
using System.Text.Json;

namespace TlsWorkbench;

/// <summary>
/// Entry point. With no arguments it opens the window; otherwise it runs one command-line action
/// and returns 0 on success or 1 on any failure.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment for dialogs, clipboard and drag-and-drop.
    /// </summary>
    [STAThread]
    private static int Main(string[] args)
    {
        // This is set before any form or thread exists, so every later thread formats and shows
        // text in es-BO.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("es-BO");
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo("es-BO");
        try
        {
            if (args.Length == 0)
            {
                ApplicationConfiguration.Initialize();
                Application.Run(new MainForm());
                return 0;
            }
            // A command given too few arguments throws on the missing index, and that exception is
            // reported through the catch below.
            switch (args[0])
            {
                // Every command that loads or builds a profile uses the "Windows2016" target.
                case "--preset": Profile.Preset(args[1], "Windows2016").Save(args[2]); break;
                case "--validate":
                    var loaded = Profile.Load(args[1], "Windows2016");
                    File.WriteAllText(args[2], JsonSerializer.Serialize(loaded, new JsonSerializerOptions { WriteIndented = true }));
                    break;
                case "--export":
                    // Encoding.Unicode writes UTF-16 little-endian with a byte-order mark, the
                    // encoding registry import expects for version 5 .reg files.
                    File.WriteAllText(args[2], RegFile.Render(Machine.Plan(Profile.Load(args[1], "Windows2016"))), Encoding.Unicode);
                    break;
                case "--read": Machine.Read().Save(args[1]); break;
                case "--backup": Machine.Backup(args[1]); break;
                case "--apply": Machine.Apply(Profile.Load(args[1], "Windows2016"), args[2]); break;
                case "--restore": Machine.Restore(args[1]); break;
                default: throw new ArgumentException("Comandos: --preset nombre salida.ictpl; --validate entrada.ictpl salida.json; --export entrada.ictpl salida.reg; --read salida.ictpl; --backup nuevo.json; --apply entrada.ictpl respaldo-nuevo.json; --restore respaldo.json");
            }
            return 0;
        }
        catch (Exception e)
        {
            // The full exception is written beside the executable, replacing any earlier report.
            // If that folder cannot be written, this call throws and the exception leaves Main.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "last-error.txt"), e.ToString());
            return 1;
        }
    }
}
