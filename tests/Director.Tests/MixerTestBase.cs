using System.Net.Http;
using System.Xml.Linq;
using SmartMixDirector;
using Stubs;
using Xunit;

namespace Director.Tests;

/// <summary>
/// Starts the mixer stand-in on a free loopback port with its own copy of the example inputs,
/// which the tests edit to change the levels the next poll sees.
/// </summary>
public abstract class MixerTestBase : FormTestBase
{
    protected readonly int Port = FreePort();
    protected readonly string InputsFile;
    private readonly MixerStandIn mixer;
    private readonly List<string> calls = new();

    protected MixerTestBase()
    {
        InputsFile = Path.Combine(DataFolder, "inputs.xml");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inputs.xml"), InputsFile);
        mixer = new MixerStandIn(Port, InputsFile, line => { lock (calls) calls.Add(line); });
    }

    protected List<string> Calls() { lock (calls) return new List<string>(calls); }

    protected void ClearCalls() { lock (calls) calls.Clear(); }

    protected void SetMeter(string title, double level)
    {
        var doc = XDocument.Load(InputsFile);
        doc.Descendants("input").Single(i => (string)i.Attribute("title") == title).SetAttributeValue("meterF1", level);
        doc.Save(InputsFile + ".new");
        File.Replace(InputsFile + ".new", InputsFile, null);
    }

    /// <summary>
    /// Sends a function to the mixer as an operator would.
    /// </summary>
    protected void SendToMixer(string function, string input)
    {
        using var client = new HttpClient();
        var response = client.GetAsync($"http://127.0.0.1:{Port}/api/?Function={function}&Input={Uri.EscapeDataString(input)}").Result;
        Assert.True(response.IsSuccessStatusCode);
    }

    protected MainForm ConnectedMainForm()
    {
        var form = NewMainForm();
        Get<TextBox>(form, "vMixApiIpTextBox").Text = "127.0.0.1";
        Get<TextBox>(form, "vMixApiPortTextBox").Text = Port.ToString();
        Connect(form);
        Assert.Equal("Status: Connected - Idle", Status(form));
        return form;
    }

    /// <summary>
    /// Clicks Connect and waits until the attempt has ended.
    /// </summary>
    protected static void Connect(MainForm form)
    {
        Click(form, "connectButton_Click");
        Pump(() => Status(form) != "Status: Connecting...");
    }

    protected static void MapRow(MainForm form, int row, string mic, string cam)
    {
        var micRow = Get<List<MicRow>>(form, "micRows")[row];
        micRow.MicCombo.SelectedItem = mic;
        micRow.CamCombo.SelectedItem = cam;
    }

    protected void WaitForCall(string call, int timeoutMs = 10000) => Pump(() => Calls().Contains(call), timeoutMs);

    public override void Dispose()
    {
        base.Dispose();
        mixer.Dispose();
    }
}
