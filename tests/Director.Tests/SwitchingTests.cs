/*
 * Tests of automatic and manual switching. Each test sets mic meter levels, maps mic rows to
 * inputs, starts monitoring, and then waits for the calls the mixer records. Timing bounds check
 * the hold between cuts and the delay of a camera move. Cuts made outside the form, or by hand in
 * the form, must stop monitoring.
 */
using System.Diagnostics;
using SmartMixDirector;
using Xunit;

namespace Director.Tests;

public class SwitchingTests : MixerTestBase
{
    [Fact]
    public void LoudMicIsCutToItsCameraAndTheNextCutWaitsForMinOnAirTime()
    {
        // Mic1 is loud before the form connects, so it should be the first mic picked up once
        // monitoring starts.
        SetMeter("Mic1", 0.5);
        var form = ConnectedMainForm();
        MapRow(form, 0, "Mic1", "Cam1");
        MapRow(form, 1, "Mic2", "Cam2");
        Click(form, "startButton_Click");

        WaitForCall("CutDirect Cam1");
        // Timing starts only after the first cut is seen.
        var sinceFirstCut = Stopwatch.StartNew();
        SetMeter("Mic1", 0);
        SetMeter("Mic2", 0.5);
        WaitForCall("CutDirect Cam2");

        // The second cut must have been held back instead of following Mic2 at once.
        Assert.True(sinceFirstCut.ElapsedMilliseconds >= 1900, $"Cut after {sinceFirstCut.ElapsedMilliseconds} ms");
    }

    [Fact]
    public void DialogueBetweenTwoMicsIsCutToTheirSplitSource()
    {
        // Both mics are loud from the start, so the first cut should go to the split source and
        // not to either camera.
        SetMeter("Mic1", 0.5);
        SetMeter("Mic2", 0.5);
        var form = ConnectedMainForm();
        MapRow(form, 0, "Mic1", "Cam1");
        MapRow(form, 1, "Mic2", "Cam2");
        Get<NumericUpDown>(form, "minOnAirUpDown").Value = 4000;
        Assert.True(Get<Dictionary<string, CheckBox>>(form, "splitEnableCheckboxes")["Split12"].Checked);
        Get<Dictionary<string, ComboBox>>(form, "splitSourceDropdowns")["Split12"].SelectedItem = "Split";
        Click(form, "startButton_Click");

        // This waits longer than the default 10 s, because it waits for dialogue between the two
        // mics to be seen.
        Pump(() => Calls().Any(c => c.StartsWith("CutDirect")), 15000);
        Assert.Equal("CutDirect Split", Calls().First(c => c.StartsWith("CutDirect")));
    }

    [Fact]
    public void ProgramChangedOutsideTheDirectorStopsMonitoring()
    {
        var form = ConnectedMainForm();
        Click(form, "startButton_Click");
        Pump(() => Status(form).StartsWith("Status: Monitoring"));
        // Monitoring runs for a while before the outside cut.
        PumpFor(600);

        // The cut is sent straight to the mixer, so the form sees a program change it did not
        // make.
        SendToMixer("CutDirect", "Cam3");
        Pump(() => Status(form) == "Status: Stopped (Manual vMix Switch)");
        Assert.False(Get<bool>(form, "isMonitoring"));
    }

    [Fact]
    public void PtzPresetIsReachedThroughTheWideShot()
    {
        // Program starts on Cam2, so the switch to Cam1 has to be made.
        SendToMixer("CutDirect", "Cam2");
        var form = ConnectedMainForm();
        MapRow(form, 0, "Mic1", "Cam1 - Close");
        // A row mapped to "Cam1 - Close" reports its parent camera as Cam1.
        Assert.Equal("Cam1", Get<List<MicRow>>(form, "micRows")[0].GetSelectedParentCamera());
        Get<ComboBox>(form, "wideShotComboBox").SelectedItem = "Wide";
        // Picking a wide shot input also ticks the checkbox that enables it.
        Assert.True(Get<CheckBox>(form, "useWideShotCheckbox").Checked);
        Click(form, "startButton_Click");
        // Recorded calls are cleared so that the assertions see only the switching sequence.
        ClearCalls();
        SetMeter("Mic1", 0.5);

        WaitForCall("PTZMoveToVirtualInputPosition Cam1 - Close");
        var sinceMove = Stopwatch.StartNew();
        WaitForCall("CutDirect Cam1 - Close");
        // There must be at least 900 ms between the camera move and the cut.
        Assert.True(sinceMove.ElapsedMilliseconds >= 900, $"Cut {sinceMove.ElapsedMilliseconds} ms after the move");
        // The expected order is wide shot cut, then preview, then the move to the preset, and only
        // then the cut to the close input.
        Assert.Equal(new[] { "CutDirect Wide", "PreviewInput Cam1 - Close", "PTZMoveToVirtualInputPosition Cam1 - Close", "CutDirect Cam1 - Close" }, Calls().Take(4));
    }

    [Fact]
    public void ManualCutsFromAMicRowAndASplitStopMonitoring()
    {
        var form = ConnectedMainForm();
        MapRow(form, 0, "Mic1", "Cam1");
        Click(form, "startButton_Click");
        Pump(() => Status(form).StartsWith("Status: Monitoring"));

        Call(Get<List<MicRow>>(form, "micRows")[0].ManualCutButton, "OnClick", EventArgs.Empty);
        WaitForCall("CutDirect Cam1");
        Pump(() => Status(form) == "Status: Stopped (Manual UI Cut)");
        Assert.False(Get<bool>(form, "isMonitoring"));

        // A split cut still works after monitoring has stopped.
        var splitSource = Get<Dictionary<string, ComboBox>>(form, "splitSourceDropdowns")["Split12"];
        splitSource.SelectedItem = "Split";
        Call(splitSource.Parent.Controls.OfType<Button>().Single(b => b.Text == "Cut"), "OnClick", EventArgs.Empty);
        WaitForCall("CutDirect Split");
    }
}
