/*
 * Drives the main window's AI controls and the dialogue settings dialog through their own
 * controls. It then checks what reaches the DialogueDetector, the advanced panel and the saved
 * last.json. Fields, handlers and buttons are looked up by their names as strings, so renaming any
 * of them breaks these tests. DialogueSettingsFormTests scripts the dialog from its Shown event
 * and queues answers for the confirmation boxes before the click that opens them.
 */
using System.Text.Json;
using SmartMixDirector;
using SmartMixDirector.Forms;
using Xunit;

namespace Director.Tests;

public class AiSettingsTests : FormTestBase
{
    [Fact]
    public void SensitivityAdvancedAutoLearningAndResetDriveTheDetector()
    {
        var form = NewMainForm();
        var detector = Get<DialogueDetector>(form, "dialogueDetector");
        var panel = Get<AdvancedLearningPanel>(form, "advancedLearningPanel");

        // A sensitivity of 100 gives a 2.0 s window, and the label shows the active window with
        // one decimal place.
        Get<TrackBar>(form, "dialogueDetectorTrackBar").Value = 100;
        Assert.Equal(2.0, detector.GetCurrentBasicThresholds().windowSize.TotalSeconds);
        Assert.StartsWith("Active AI Thresholds: Win=2.0s", Get<Label>(form, "dialogueThresholdsLabel").Text);

        // With advanced settings on, the sliders override the trackbar. WindowSizeSlider counts
        // tenths of a second, so 60 gives 6.0 s. MultiSpeakerSlider counts percent, so 20 gives
        // 0.20.
        panel.AdvancedSettingsCheckbox.Checked = true;
        panel.WindowSizeSlider.Value = 60;
        panel.MultiSpeakerSlider.Value = 20;
        Assert.Equal((6.0, 0.20), (detector.GetCurrentBasicThresholds().windowSize.TotalSeconds, detector.GetCurrentBasicThresholds().multiSpeakerPercent));

        // Auto-learning and advanced settings exclude each other: checking either one unchecks the
        // other.
        panel.EnableAutoLearningCheckbox.Checked = true;
        Assert.False(panel.AdvancedSettingsCheckbox.Checked);
        panel.AdvancedSettingsCheckbox.Checked = true;
        Assert.False(panel.EnableAutoLearningCheckbox.Checked);

        // The expected values are the AppConfig defaults on the sliders' scales: 3.5 s as 35, 0.30
        // as 30, 0.10 as 10 and 0.05 as 5, then 10, 15, 20, 750, 60 and an influence of 0.
        Call(Get<Button>(panel, "resetButton"), "OnClick", EventArgs.Empty);
        Assert.Equal(new[] { 35, 30, 10, 5, 10, 15, 20, 750, 60, 0 }, new[] { panel.WindowSizeSlider, panel.TotalActivitySlider, panel.IndividualContributionSlider,
            panel.MultiSpeakerSlider, panel.DbVarianceSlider, panel.OverlapToleranceSlider, panel.ReactionSensitivitySlider, panel.ReactionTimeWindowSlider,
            panel.ReactionMinOnAirFactorSlider, panel.LearningInfluenceSlider }.Select(s => s.Value));
    }

    [Fact]
    public void ShowIntroSplashToggleIsWrittenToLastConfig()
    {
        var form = NewMainForm();
        var item = Get<ToolStripMenuItem>(form, "showSplashMenuItem");

        // The handler is invoked directly, so the test sets Checked itself first. It then expects
        // last.json to hold false straight afterwards.
        item.Checked = false;
        Click(form, "showSplashMenuItem_Click");

        using var last = JsonDocument.Parse(File.ReadAllText(Path.Combine(ConfigFolder, "last.json")));
        Assert.Equal(JsonValueKind.False, last.RootElement.GetProperty("ShowIntroSplash").ValueKind);
    }
}

public class DialogueSettingsFormTests : FormTestBase
{
    [Fact]
    public void RestoreDefaultsAsksFirstAndSaveOrCancelCloseTheDialog()
    {
        var seen = new List<decimal[]>();
        Assert.Equal(DialogResult.OK, ShowAndClick("saveButton", dialog =>
        {
            Get<CheckBox>(dialog, "enableManualSettingsCheckbox").Checked = true;
            // Zip pairs each up-down with its value in order: window 6.5, total 50, speaker 20,
            // multi-speaker 15.
            foreach (var (name, value) in UpDowns.Zip(new[] { 6.5m, 50m, 20m, 15m }, (n, v) => (n, v)))
                Get<NumericUpDown>(dialog, name).Value = value;
            // Answering No must leave the entered values and the checked manual box unchanged.
            // Answering Yes restores 3.5, 30, 10 and 5 and unchecks manual settings.
            foreach (var answer in new[] { DialogResult.No, DialogResult.Yes })
            {
                // The answers are queued before PerformClick because the boxes open modally inside
                // the click.
                Answer(f => f.Text == "Confirm Restore", answer);
                Answer(f => f.Text == "Restore Complete", DialogResult.OK);
                Get<Button>(dialog, "restoreDefaultsButton").PerformClick();
                seen.Add(Values(dialog));
            }
        }));
        Assert.Equal(new[] { 1, 6.5m, 50, 20, 15 }, seen[0]);
        Assert.Equal(new[] { 0, 3.5m, 30, 10, 5 }, seen[1]);

        // Cancel closes the dialog with DialogResult.Cancel even when nothing was changed.
        Assert.Equal(DialogResult.Cancel, ShowAndClick("cancelButton", dialog => { }));
    }

    private static readonly string[] UpDowns = { "windowSizeUpDown", "minTotalActivityUpDown", "minSpeakerActivityUpDown", "minMultiSpeakerActivityUpDown" };

    /// <summary>
    /// The manual settings checkbox as 1 or 0, then the four values.
    /// </summary>
    private static decimal[] Values(DialogueSettingsForm dialog) =>
        new[] { Get<CheckBox>(dialog, "enableManualSettingsCheckbox").Checked ? 1m : 0m }
            .Concat(UpDowns.Select(name => Get<NumericUpDown>(dialog, name).Value)).ToArray();

    private static DialogResult ShowAndClick(string button, Action<DialogueSettingsForm> script)
    {
        using var dialog = new DialogueSettingsForm();
        // Shown fires once the modal loop is running, so the script and the button click run
        // inside ShowDialog. ShowDialog then returns the result of the clicked button.
        dialog.Shown += (s, e) => { script(dialog); Get<Button>(dialog, button).PerformClick(); };
        return dialog.ShowDialog();
    }
}
