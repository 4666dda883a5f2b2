/*
 * Round-trips a config through a file into a second window and checks that every kind of setting
 * comes back. It also checks that an unreadable file falls back to the defaults with a single
 * error box. Finally, it checks that the load items read default.json and last.json from the
 * config folder, and that closing the window writes last.json.
 */
using System.Text.Json;
using SmartMixDirector;
using Xunit;

namespace Director.Tests;

public class ConfigTests : MixerTestBase
{
    [Fact]
    public void SavedConfigLoadsBackIntoASecondWindow()
    {
        // Both windows connect to the same mixer server before anything is changed or loaded.
        var form = ConnectedMainForm();
        var panel = Get<AdvancedLearningPanel>(form, "advancedLearningPanel");
        // One mic is added to the three default rows, so the loaded window must show four.
        Click(form, "addMicButton_Click");
        Get<NumericUpDown>(form, "thresholdUpDown").Value = -32.5m;
        Get<NumericUpDown>(form, "minOnAirUpDown").Value = 3500;
        Get<TrackBar>(form, "dialogueDetectorTrackBar").Value = 70;
        panel.AdvancedSettingsCheckbox.Checked = true;
        panel.WindowSizeSlider.Value = 60;
        panel.TotalActivitySlider.Value = 45;
        panel.DbVarianceSlider.Value = 12;
        Get<NumericUpDown>(form, "ptzMoveDelayUpDown").Value = 1500;
        Get<CheckBox>(form, "useWideShotCheckbox").Checked = false;
        // Split13 is turned off and Split12 is given the Split source, which checks that both
        // split dictionaries survive the file.
        Get<Dictionary<string, CheckBox>>(form, "splitEnableCheckboxes")["Split13"].Checked = false;
        Get<Dictionary<string, ComboBox>>(form, "splitSourceDropdowns")["Split12"].SelectedItem = "Split";
        // A custom split saved in the file must come back in the loaded window as a checkbox keyed
        // by its SplitKey.
        Get<List<CustomSplitDefinition>>(form, "customSplitDefinitions").Add(new CustomSplitDefinition { SplitKey = "Custom_2_3", FriendlyName = "Pair", MicNumbers = new List<int> { 2, 3 } });
        Get<TextBox>(form, "vMixApiIpTextBox").Text = "127.0.0.2";
        Get<TextBox>(form, "vMixApiPortTextBox").Text = "9090";
        string file = Path.Combine(DataFolder, "show.json");
        // SaveConfig and LoadConfig are invoked by name with the file path. LoadConfig returns
        // true when the load succeeds.
        Call(form, "SaveConfig", file);

        var loaded = ConnectedMainForm();
        Assert.True((bool)Call(loaded, "LoadConfig", file)!);

        var loadedPanel = Get<AdvancedLearningPanel>(loaded, "advancedLearningPanel");
        Assert.Equal("127.0.0.2", Get<TextBox>(loaded, "vMixApiIpTextBox").Text);
        Assert.Equal("9090", Get<TextBox>(loaded, "vMixApiPortTextBox").Text);
        Assert.Equal(-32.5m, Get<NumericUpDown>(loaded, "thresholdUpDown").Value);
        Assert.Equal(3500, Get<NumericUpDown>(loaded, "minOnAirUpDown").Value);
        Assert.Equal(4, Get<List<MicRow>>(loaded, "micRows").Count);
        Assert.Equal(70, Get<TrackBar>(loaded, "dialogueDetectorTrackBar").Value);
        Assert.True(loadedPanel.AdvancedSettingsCheckbox.Checked);
        Assert.Equal(new[] { 60, 45, 12 }, new[] { loadedPanel.WindowSizeSlider.Value, loadedPanel.TotalActivitySlider.Value, loadedPanel.DbVarianceSlider.Value });
        Assert.Equal(1500, Get<NumericUpDown>(loaded, "ptzMoveDelayUpDown").Value);
        Assert.False(Get<CheckBox>(loaded, "useWideShotCheckbox").Checked);
        Assert.False(Get<Dictionary<string, CheckBox>>(loaded, "splitEnableCheckboxes")["Split13"].Checked);
        Assert.Equal("Split", Get<Dictionary<string, ComboBox>>(loaded, "splitSourceDropdowns")["Split12"].SelectedItem);
        Assert.True(Get<Dictionary<string, CheckBox>>(loaded, "splitEnableCheckboxes").ContainsKey("Custom_2_3"));
        // Both the title and the status must name the loaded file.
        Assert.EndsWith(" - show.json", loaded.Text);
        Assert.Equal("Loaded: show.json", Status(loaded));
    }

    [Fact]
    public void AFileThatIsNotJsonAppliesTheDefaults()
    {
        var form = NewMainForm();
        Get<NumericUpDown>(form, "thresholdUpDown").Value = -40m;
        string file = Path.Combine(DataFolder, "broken.json");
        // Any text that is not JSON makes the load fail. Exactly one message box is expected, and
        // it is answered with OK.
        File.WriteAllText(file, "this is not JSON");
        var messages = new List<string>();
        AnswerMessageBox(DialogResult.OK, messages);

        // On failure the threshold, set to -40 beforehand, returns to the default -20, and the
        // title shows New Config instead of a file name.
        Assert.False((bool)Call(form, "LoadConfig", file)!);

        Assert.StartsWith("Error: Load Error: ", Status(form));
        Assert.Single(messages);
        Assert.Equal(-20m, Get<NumericUpDown>(form, "thresholdUpDown").Value);
        Assert.EndsWith(" - New Config", form.Text);
    }

    [Fact]
    public void LoadLastAndLoadDefaultAndClosingSavesLast()
    {
        var form = NewMainForm();
        // Each load item reports the file it read in the status.
        Click(form, "loadDefaultMenuItem_Click");
        Assert.Equal("Loaded: default.json", Status(form));
        Click(form, "loadLastButton_Click");
        Assert.Equal("Loaded: last.json", Status(form));

        // Closing the window saves the current settings to last.json. The 4200 set on the control
        // must come back as MinOnAirTime.
        Get<NumericUpDown>(form, "minOnAirUpDown").Value = 4200;
        form.Close();

        var saved = JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(Path.Combine(ConfigFolder, "last.json")))!;
        Assert.Equal(4200, saved.MinOnAirTime);
    }
}
