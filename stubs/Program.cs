// Starts the stand-ins for the mixer and the licence server; they are not part of the director.
//   Stubs.exe [inputs.xml] [--port 8088] [--licence-port N]
// The mixer stand-in prints each function call it receives, one line each.
namespace Stubs;

public static class Program
{
    public static void Main(string[] args)
    {
        string inputsFile = Path.Combine(AppContext.BaseDirectory, "inputs.xml");
        int port = 8088;
        int? licencePort = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--licence-port") licencePort = int.Parse(args[++i]);
            else inputsFile = args[i];
        }
        using var mixer = new MixerStandIn(port, inputsFile, line => Console.WriteLine(line));
        Console.WriteLine($"Mixer stand-in on http://127.0.0.1:{port}/api, inputs from {inputsFile}");
        using var licence = licencePort is int p ? new LicenceStandIn(p) : null;
        if (licencePort != null) Console.WriteLine($"Licence server stand-in on http://127.0.0.1:{licencePort}/ (refuses every request)");
        Thread.Sleep(Timeout.Infinite);
    }
}
