// Base of the stand-ins for the mixer and the licence server: a small HTTP server on 127.0.0.1
// for runs and tests of the director on this machine. It is not part of the director.
using System.Net;
using System.Text;

namespace Stubs;

public abstract class StandInServer : IDisposable
{
    private readonly HttpListener listener = new();

    /// <summary>
    /// Called at the end of a stand-in's constructor, once it is ready to answer.
    /// </summary>
    protected void Start(int port)
    {
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    protected abstract string ContentType { get; }

    protected abstract (int Status, string Body) Handle(HttpListenerRequest request);

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            int status; string body;
            try { (status, body) = Handle(context.Request); }
            catch (Exception ex) { (status, body) = (500, ex.Message); }
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = ContentType;
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { } // The client went away before the answer was written.
        }
    }

    public void Dispose() => listener.Close();
}
