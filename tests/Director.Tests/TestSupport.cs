using System.Diagnostics;
using System.Reflection;
using SmartMixDirector;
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

    protected static void PumpFor(int milliseconds)
    {
        var watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < milliseconds) { Application.DoEvents(); Thread.Sleep(10); }
    }

    protected static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.GetValue(target);

    protected static object? Call(object target, string method, params object?[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(target, args);

    /// <summary>
    /// Calls a handler the way its button or menu item does.
    /// </summary>
    protected static void Click(MainForm form, string handler) => Call(form, handler, form, EventArgs.Empty);

    protected static string Status(MainForm form) => Get<Label>(form, "statusLabel").Text;

    public virtual void Dispose()
    {
        foreach (var form in forms) form.Dispose();
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}
