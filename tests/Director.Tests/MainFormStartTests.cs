/*
 * Checks start-up. Unactivated, the splash opens the activation dialog and, once that is
 * cancelled, does not go on to the main window. A first main window writes default.json and
 * last.json and shows three disconnected mic rows.
 */
using SmartMixDirector;
using Xunit;

namespace Director.Tests;

public class MainFormStartTests : FormTestBase
{
    [Fact]
    public void StartWithoutActivationOpensActivationAndDoesNotProceed()
    {
        bool activationOpened = false;
        Answer(f => f is ActivationForm, DialogResult.Cancel, f => activationOpened = true);
        using var splash = new SplashForm();
        Application.Run(splash);

        Assert.True(activationOpened);
        Assert.False(splash.ShouldProceedToMainForm());
    }

    [Fact]
    public void FirstStartWritesConfigsAndShowsThreeDisconnectedMicRows()
    {
        var form = NewMainForm();

        Assert.True(File.Exists(Path.Combine(ConfigFolder, "default.json")));
        Assert.True(File.Exists(Path.Combine(ConfigFolder, "last.json")));
        Assert.Equal(3, Get<List<MicRow>>(form, "micRows").Count);
        Assert.Equal("Status: Disconnected", Status(form));
        Assert.EndsWith("last.json", form.Text);
    }
}
