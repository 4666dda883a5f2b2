// Stand-in for the licence server, for runs and tests of the director on this machine. It is not
// part of the director, and it refuses every request: no key is ever accepted.
using System.Net;
using System.Text;

namespace Stubs;

public class LicenceStandIn : IDisposable
{
    private const string Refusal = "{\"errors\":[{\"title\":\"Forbidden\",\"detail\":\"This licence server stand-in refuses every request.\",\"code\":\"FORBIDDEN\"}]}";
    private readonly HttpListener listener = new();

    public LicenceStandIn(int port)
    {
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            context.Response.StatusCode = 403;
            context.Response.ContentType = "application/vnd.api+json";
            byte[] body = Encoding.UTF8.GetBytes(Refusal);
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}
