// Stand-in for the vMix mixer's HTTP API, for runs and tests of the director on this machine.
// It is not part of the director and serves only the calls the director makes.
using System.Net;
using System.Xml.Linq;

namespace Stubs;

/// <summary>
/// Serves GET /api as the mixer's state from an inputs file, read again on every request, and
/// the functions CutDirect, PreviewInput and PTZMoveToVirtualInputPosition. Active and preview
/// start from the file and then follow the functions received. Each function call is reported.
/// </summary>
public class MixerStandIn : StandInServer
{
    private readonly object stateLock = new();
    private readonly string inputsFile;
    private readonly Action<string> report;
    private string? active;
    private string? preview;

    public MixerStandIn(int port, string inputsFile, Action<string> report)
    {
        this.inputsFile = inputsFile;
        this.report = report;
        Start(port);
    }

    protected override string ContentType => "text/xml";

    protected override (int, string) Handle(HttpListenerRequest request)
    {
        if (request.Url.AbsolutePath.TrimEnd('/') != "/api") return (404, "Not found");
        lock (stateLock)
        {
            XDocument state = XDocument.Load(inputsFile);
            string? function = request.QueryString["Function"];
            if (function == null)
            {
                if (active != null) state.Root!.SetElementValue("active", active);
                if (preview != null) state.Root!.SetElementValue("preview", preview);
                return (200, state.ToString());
            }
            string? inputName = request.QueryString["Input"];
            report($"{function} {inputName}");
            XElement? input = state.Root!.Element("inputs")?.Elements("input").FirstOrDefault(i =>
                string.Equals((string?)i.Attribute("title"), inputName, StringComparison.OrdinalIgnoreCase)
                || (string?)i.Attribute("number") == inputName || (string?)i.Attribute("key") == inputName);
            if (input == null) return (404, $"Input not found: {inputName}");
            string number = (string)input.Attribute("number")!;
            switch (function)
            {
                case "CutDirect": active = number; return (200, "Function completed successfully.");
                case "PreviewInput": preview = number; return (200, "Function completed successfully.");
                case "PTZMoveToVirtualInputPosition":
                    return (string?)input.Attribute("type") == "Virtual"
                        ? (200, "Function completed successfully.")
                        : (400, $"Input is not a virtual PTZ input: {inputName}");
                default: return (400, $"Unknown function: {function}");
            }
        }
    }
}
