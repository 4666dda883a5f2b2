/*
 * Tests for the main form's mic rows, split rows, split enable checkboxes and custom split
 * builder. Each test builds a form, then drives its private handlers and reads its private fields
 * by name through the base class helpers. Handlers that open a message box are preceded by
 * AnswerMessageBox, because the box blocks the thread until the queued timer closes it and records
 * its text.
 */
using System.Text.Json;
using SmartMixDirector;
using Xunit;

namespace Director.Tests;

public class MicRowTests : FormTestBase
{
    [Fact]
    public void AddAndRemoveMicRowsKeepAtLeastOne()
    {
        var form = NewMainForm();
        // These are lambdas so that each assertion reads the form's collections as they stand
        // after the last handler ran.
        var rows = () => Get<List<MicRow>>(form, "micRows");
        var splits = () => Get<Dictionary<string, CheckBox>>(form, "splitEnableCheckboxes").Keys;

        Click(form, "addMicButton_Click");
        Assert.Equal("Mic 4", rows().Last().MicLabel.Text);
        // With four mics every pair gets a key, 4 choose 2 = 6 (Split12 to Split34), plus
        // SplitScreen.
        Assert.Equal(new[] { "Split12", "Split13", "Split14", "Split23", "Split24", "Split34", "SplitScreen" }, splits().OrderBy(k => k));
        // The SplitScreen label is reached through the parent row of its source dropdown.
        Assert.Equal("SplitScreen (4+ Mics)", Get<Dictionary<string, ComboBox>>(form, "splitSourceDropdowns")["SplitScreen"].Parent.Controls.OfType<Label>().Single().Text);

        // Starting from four rows, three removals leave 3, 2 and then 1 rows.
        for (int count = 3; count >= 1; count--)
        {
            Click(form, "removeMicButton_Click");
            Assert.Equal(count, rows().Count);
        }
        Assert.Equal("Mic 1", rows().Single().MicLabel.Text);
        var messages = new List<string>();
        AnswerMessageBox(DialogResult.OK, messages);
        Click(form, "removeMicButton_Click");
        // Removing the only row is refused, so one row remains and the warning is the only
        // message.
        Assert.Single(rows());
        Assert.Equal(new[] { "At least one mic row is required." }, messages);
    }

    [Fact]
    public void DelRemovesACustomSplitAndHidesADefaultOne()
    {
        string file = Path.Combine(DataFolder, "custom.json");
        // The config holds one custom split on mics 1, 2 and 3, which LoadConfig then adds as a
        // row.
        File.WriteAllText(file, JsonSerializer.Serialize(new AppConfig { CustomSplits = { new CustomSplitDefinition { SplitKey = "Custom_1_2_3", FriendlyName = "Trio", MicNumbers = { 1, 2, 3 } } } }));
        var form = NewMainForm();
        Call(form, "LoadConfig", file);
        var dropdowns = Get<Dictionary<string, ComboBox>>(form, "splitSourceDropdowns");

        // One custom key and one default key are deleted, and each confirmation is answered Yes.
        foreach (var key in new[] { "Custom_1_2_3", "Split12" })
        {
            AnswerMessageBox(DialogResult.Yes, new List<string>());
            Call(dropdowns[key].Parent.Controls.OfType<Button>().Single(b => b.Text == "Del"), "OnClick", EventArgs.Empty);
            Assert.False(dropdowns.ContainsKey(key));
        }

        // The custom split leaves the definitions list, while the deleted default split is kept as
        // a suppressed key in the saved config.
        Assert.Empty(Get<List<CustomSplitDefinition>>(form, "customSplitDefinitions"));
        Call(form, "SaveConfig", file);
        Assert.Equal(new[] { "Split12" }, JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(file))!.SuppressedDefaultSplitKeys);
    }

    [Fact]
    public void EnableAllAndDisableAllSetEverySplit()
    {
        var form = NewMainForm();
        var boxes = Get<Dictionary<string, CheckBox>>(form, "splitEnableCheckboxes").Values;

        // Setting deselect-all clears every box; setting select-all afterwards sets every box
        // again.
        Get<CheckBox>(form, "deselectAllSplitsCheckbox").Checked = true;
        Assert.All(boxes, b => Assert.False(b.Checked));
        Get<CheckBox>(form, "selectAllSplitsCheckbox").Checked = true;
        Assert.All(boxes, b => Assert.True(b.Checked));
    }
}

public class CustomSplitBuilderTests : MixerTestBase
{
    [Fact]
    public void BuilderSavesAUniqueMicCombinationAsACustomSplit()
    {
        var form = ConnectedMainForm();
        Click(form, "addCustomSplitButton_Click");
        var selectors = Get<List<Panel>>(form, "currentCustomSplitMicSelectorPanels")
            .Select(p => p.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<ComboBox>().Single()).ToList();
        // The builder opens with two mic selectors preset to mics 1 and 2.
        Assert.Equal(new[] { "1", "2" }, selectors.Select(c => c.SelectedItem));
        Get<ComboBox>(form, "customSplitVmixInputComboBox").SelectedItem = "Split";

        // Choosing mics 1 and 1 must be refused with a message, and nothing is saved.
        selectors[1].SelectedItem = "1";
        var messages = new List<string>();
        AnswerMessageBox(DialogResult.OK, messages);
        Click(form, "saveNewCustomSplitButton_Click");
        Assert.Equal(new[] { "Each selected microphone number in a custom split must be unique." }, messages);
        Assert.Empty(Get<List<CustomSplitDefinition>>(form, "customSplitDefinitions"));

        selectors[1].SelectedItem = "2";
        Click(form, "saveNewCustomSplitButton_Click");
        var saved = Get<List<CustomSplitDefinition>>(form, "customSplitDefinitions").Single();
        // The key joins the chosen mic numbers with underscores, so mics 1 and 2 give Custom_1_2.
        Assert.Equal(("Custom_1_2", "Custom: Mics 1, 2"), (saved.SplitKey, saved.FriendlyName));
        Assert.Equal("Split", Get<Dictionary<string, ComboBox>>(form, "splitSourceDropdowns")["Custom_1_2"].SelectedItem);
        // Saving takes the builder panel out of the split rows panel.
        Assert.False(Get<Panel>(form, "splitsRowsScrollPanel").Contains(Get<Panel>(form, "customSplitBuilderPanel")));
    }
}
