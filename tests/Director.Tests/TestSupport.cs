using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using SmartMixDirector;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Director.Tests;

/// <summary>
/// Runs each test with its own empty data folder and a Windows Forms synchronization context on
/// the test's thread, so the program's async handlers resume there while the test pumps messages.
/// </summary>
public abstract class FormTestBase : IDisposable
{
    protected readonly string DataFolder;
    protected string ConfigFolder => Path.Combine(DataFolder, "SmartMixDirector");
    private readonly List<Form> forms = new();
    private static readonly LicenceStandIn LicenceServer;

    /// <summary>
    /// Points LicenseManager at the licence server stand-in before any test touches it.
    /// </summary>
    static FormTestBase()
    {
        int port = FreePort();
        LicenceServer = new LicenceStandIn(port);
        Environment.SetEnvironmentVariable("KEYGEN_API_BASE_URL", $"http://127.0.0.1:{port}/v1/accounts/test");
    }

    protected FormTestBase()
    {
        DataFolder = Path.Combine(Path.GetTempPath(), "director-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataFolder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
    }

    /// <summary>
    /// Creates the main window the way Program.Main does, without showing it.
    /// </summary>
    protected MainForm NewMainForm()
    {
        var form = new MainForm(Path.Combine(ConfigFolder, "user_saved_options.json"));
        _ = form.Handle;
        forms.Add(form);
        return form;
    }

    protected static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    protected static void Pump(Func<bool> until, int timeoutMs = 10000)
    {
        var watch = Stopwatch.StartNew();
        while (!until())
        {
            Assert.True(watch.ElapsedMilliseconds < timeoutMs, "Timed out waiting for the expected state.");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    protected static T Await<T>(Task<T> task)
    {
        Pump(() => task.IsCompleted, 30000);
        return task.Result;
    }

    protected static void PumpFor(int milliseconds)
    {
        var watch = Stopwatch.StartNew();
        Pump(() => watch.ElapsedMilliseconds >= milliseconds, milliseconds + 1000);
    }

    protected static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.GetValue(target);

    protected static object? Call(object target, string method, params object?[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(target, args);

    /// <summary>
    /// Calls a handler the way its button or menu item does.
    /// </summary>
    protected static void Click(MainForm form, string handler) => Call(form, handler, form, EventArgs.Empty);

    /// <summary>
    /// Answers the next modal dialog that matches from a timer, since ShowDialog blocks the test's
    /// thread until it closes; inspect sees the dialog first.
    /// </summary>
    protected static void Answer(Func<Form, bool> match, DialogResult result, Action<Form>? inspect = null)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => match(f) && f.Visible);
            if (dialog == null) return;
            timer.Stop();
            inspect?.Invoke(dialog);
            dialog.DialogResult = result;
        };
        timer.Start();
    }

    /// <summary>
    /// Answers the next message box, adding its text to texts.
    /// </summary>
    protected static void AnswerMessageBox(DialogResult result, List<string> texts) =>
        Answer(f => f.GetType().Name == "MessageBoxForm", result,
            f => texts.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(f)));

    protected static string Status(MainForm form) => Get<Label>(form, "statusLabel").Text;

    public virtual void Dispose()
    {
        foreach (var form in forms) form.Dispose();
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}
