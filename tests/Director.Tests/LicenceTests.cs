/*
 * Runs the licence code against a server that refuses every key. It checks the activation dialog's
 * messages, the calls that need a stored activation, and how an unactivated main window is
 * restricted and notified. Each modal window is handled by an answer queued before the call that
 * opens it.
 */
using SmartMixDirector;
using Xunit;

namespace Director.Tests;

public class LicenceTests : FormTestBase
{
    [Fact]
    public void ActivationDialogRefusesAnEmptyKeyAndOneTheServerRejects()
    {
        var texts = new List<string>();
        // The script runs while the activation dialog is open. The first Activate click, with an
        // empty key, must show a message. The second click sends the key, and Pump then waits for
        // the failure message and for the button to be enabled again.
        Answer(f => f is ActivationForm, DialogResult.Cancel, f =>
        {
            var activate = Get<Button>(f, "btnActivate");
            AnswerMessageBox(DialogResult.OK, texts);
            activate.PerformClick();
            Get<TextBox>(f, "txtLicenseKey").Text = "MADE-UP-KEY-1234";
            AnswerMessageBox(DialogResult.OK, texts);
            activate.PerformClick();
            Pump(() => texts.Count == 2 && activate.Enabled);
        });
        using (var dialog = new ActivationForm()) dialog.ShowDialog();

        Assert.Equal(new[] { "Please enter your license key.", "Activation failed: License key is invalid or not found." }, texts);
        // A refused key leaves the licence unactivated, and the server's Forbidden title is
        // written to the activity log.
        Assert.False(LicenseManager.IsActivated);
        Assert.Equal(LicenseStatus.Unactivated, LicenseManager.CurrentStatus);
        Assert.Contains("Status: Forbidden", File.ReadAllText(Path.Combine(ConfigFolder, "SmartMixDirector_Activity.log")));
    }

    [Fact]
    public void DeactivationAndForcedValidationNeedAStoredActivation()
    {
        // Without a stored key, both deactivation and forced validation fail with a message naming
        // what is missing.
        Assert.Equal("No active machine registration found to deactivate.", Await(LicenseManager.DeactivateLicenseAsync()).Message);
        var validation = Await(LicenseManager.ValidateLicenseWithServerAsync(true));
        Assert.False(validation.Success);
        Assert.Equal("No license key stored locally.", validation.Message);
    }

    [Fact]
    public void MainWindowShownUnactivatedNotifiesAndRestrictsFeatures()
    {
        var form = NewMainForm();
        var notice = new List<string>();
        // Every Label on the notice is collected. LinkLabel derives from Label, so the link's text
        // is captured too.
        Answer(f => f is NotificationForm, DialogResult.OK, f => notice.AddRange(f.Controls.OfType<Label>().Select(l => l.Text)));
        form.Show();
        Pump(() => notice.Count > 0 && Status(form).StartsWith("Error"));

        Assert.Contains("This copy of SmartMix Director AI is not activated.", notice);
        Assert.Contains("Click here to purchase a license.", notice);
        // Each of these controls, including the whole tab control, must be disabled while the copy
        // is unactivated.
        foreach (var name in new[] { "startButton", "stopButton", "connectButton", "addMicButton", "removeMicButton", "dialogueDetectorEnableCheckbox", "advancedLearningPanel", "tabControl" })
            Assert.False(Get<Control>(form, name).Enabled, name + " is enabled");
        Assert.Equal("Error: Not Activated. Please purchase a license.", Status(form));

        bool activationOpened = false;
        // Answering the notice with Retry must open the activation dialog.
        Answer(f => f is NotificationForm, DialogResult.Retry);
        Answer(f => f is ActivationForm, DialogResult.Cancel, f => activationOpened = true);
        form.HandleLicenseNotificationsAndRestrictions();
        Assert.True(activationOpened);
    }
}
