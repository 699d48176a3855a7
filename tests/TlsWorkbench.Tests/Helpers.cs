using System.Runtime.ExceptionServices;
using Microsoft.Win32;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TlsWorkbench.Tests;

/// <summary>Runs the program's entry point as the command line does.</summary>
static class Cli
{
    public static int Run(params string[] args) => (int)typeof(Profile).Assembly.EntryPoint!.Invoke(null, [args])!;
    public static string LastError => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "last-error.txt"));
}

/// <summary>
/// Points Machine.Store at a fresh key under HKEY_CURRENT_USER and sets it back afterwards, with a
/// scratch folder for the files a test writes.
/// </summary>
sealed class Sandbox : IDisposable
{
    private readonly IRegistryStore previous = Machine.Store;
    public readonly string Prefix = @"Software\TlsWorkbenchTests\" + Guid.NewGuid().ToString("N");
    public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tlswb-" + Guid.NewGuid().ToString("N"))).FullName;
    public Sandbox() => Machine.Store = Store;
    public WindowsRegistryStore Store => new(Registry.CurrentUser, Prefix);
    public string File(string name) => Path.Combine(Folder, name);
    public string? Value(string key, string name) => Store.Read(key, name).Value;
    /// <summary>Runs a window test with this folder as the working folder.</summary>
    public void RunInFolder(Action<MainForm> test)
    {
        string folder = Environment.CurrentDirectory;
        Environment.CurrentDirectory = Folder;
        try { Ui.Run(test); }
        finally { Environment.CurrentDirectory = folder; }
    }
    public void Dispose()
    {
        Machine.Store = previous;
        Registry.CurrentUser.DeleteSubKeyTree(Prefix, false);
        Directory.Delete(Folder, true);
    }
}

/// <summary>
/// Creates the window on the one thread that runs every window test, with a Windows Forms
/// synchronization context (Mono marshals to the thread that first made one), and answers the
/// modal dialogs it opens.
/// </summary>
static class Ui
{
    private static readonly System.Collections.Concurrent.BlockingCollection<Action> work = new();

    static Ui()
    {
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            foreach (Action action in work.GetConsumingEnumerable()) action();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public static void Run(Action<MainForm> test)
    {
        Exception? failure = null;
        using var done = new ManualResetEventSlim();
        work.Add(() =>
        {
            try
            {
                using var form = new MainForm();
                form.Show(); Application.DoEvents(); test(form);
            }
            catch (Exception e) { failure = e; }
            finally { done.Set(); }
        });
        done.Wait();
        if (failure is not null) ExceptionDispatchInfo.Capture(failure).Throw();
    }

    public static T Find<T>(this Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>Shows the button's tab first, since a hidden button does not click.</summary>
    public static void Press(this Form form, string button)
    {
        var control = form.Find<Button>(button);
        for (Control? c = control; c is not null; c = c.Parent) if (c is TabPage page) ((TabControl)page.Parent!).SelectedTab = page;
        Application.DoEvents();
        control.PerformClick();
    }

    /// <summary>The next modal dialog is shown to inspect, if given, and closed with the result.</summary>
    public static void Answer(DialogResult result, Action<Form>? inspect = null)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            Form? dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f is not MainForm && f.Visible);
            if (dialog is null) return;
            timer.Dispose();
            inspect?.Invoke(dialog);
            dialog.DialogResult = result;
        };
        timer.Start();
    }

    /// <summary>Pumps messages until the condition holds or the time is up.</summary>
    public static bool Until(Func<bool> condition, int seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < end) { Application.DoEvents(); Thread.Sleep(20); }
        return condition();
    }
}
