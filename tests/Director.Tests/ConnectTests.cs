/*
 * Checks connecting to MixerTestBase's mixer server: the input lists it fills, a second click that
 * disconnects, the errors for an empty address and for a port with no mixer, and the level meters
 * fed by the mixer's levels.
 */
using SmartMixDirector;
using Xunit;

namespace Director.Tests;

public class ConnectTests : MixerTestBase
{
    [Fact]
    public void ConnectListsTheMixerInputsAndDisconnectSavesLastConfig()
    {
        var form = ConnectedMainForm();

        var row = Get<List<MicRow>>(form, "micRows")[0];
        // The mic and cam combos list every input title after None. The wide shot combo lists only
        // Cam1 to Cam3, Wide and Split, leaving out the mics and Cam1 - Close.
        string[] all = { "None", "Mic1", "Mic2", "Mic3", "Cam1", "Cam2", "Cam3", "Cam1 - Close", "Wide", "Split" };
        Assert.Equal(all, row.MicCombo.Items.Cast<string>());
        Assert.Equal(all, row.CamCombo.Items.Cast<string>());
        Assert.Equal(new[] { "None", "Cam1", "Cam2", "Cam3", "Wide", "Split" }, Get<ComboBox>(form, "wideShotComboBox").Items.Cast<string>());
        Assert.Equal(all, Get<ComboBox>(form, "customSplitVmixInputComboBox").Items.Cast<string>());
        Assert.Equal("Disconnect", Get<Button>(form, "connectButton").Text);

        // A second click disconnects and writes last.json with the port that was typed for the
        // mixer.
        Click(form, "connectButton_Click");
        Assert.Equal("Status: Disconnected", Status(form));
        Assert.Contains($"\"VmixApiPort\": \"{Port}\"", File.ReadAllText(Path.Combine(ConfigFolder, "last.json")));
    }

    [Fact]
    public void ConnectRefusesAnEmptyAddressAndReportsAPortWithNoMixer()
    {
        var form = NewMainForm();
        Get<TextBox>(form, "vMixApiIpTextBox").Text = "";
        Connect(form);
        Assert.Equal("Error: IP Address and Port cannot be empty.", Status(form));

        Get<TextBox>(form, "vMixApiIpTextBox").Text = "127.0.0.1";
        // The port has no mixer behind it, so the attempt fails, the form stays disconnected and
        // the button reads Connect again.
        Get<TextBox>(form, "vMixApiPortTextBox").Text = FreePort().ToString();
        Connect(form);
        Assert.StartsWith("Error: Connection Error: ", Status(form));
        Assert.False(Get<bool>(form, "isConnected"));
        Assert.Equal("Connect", Get<Button>(form, "connectButton").Text);
    }

    [Fact]
    public void MetersShowEachMappedMicLevelAndSilenceForNone()
    {
        SetMeter("Mic1", 0.5);
        SetMeter("Mic2", 0.1);
        var form = ConnectedMainForm();
        MapRow(form, 0, "Mic1", "Cam1");
        MapRow(form, 1, "Mic2", "Cam2");
        var rows = Get<List<MicRow>>(form, "micRows");

        Pump(() => rows[0].DbMeter.DbValue > -180 && rows[1].DbMeter.DbValue > -180);
        // Each meter shows 20·log10 of its input's level: 0.5 gives about -6.02 dB and 0.1 gives
        // -20 dB. The third row has no mic mapped, so it stays at -180, the silence value.
        Assert.Equal(20 * Math.Log10(0.5), rows[0].DbMeter.DbValue, 3);
        Assert.Equal(-20.0, rows[1].DbMeter.DbValue, 3);
        Assert.Equal(-180.0, rows[2].DbMeter.DbValue);
    }
}
