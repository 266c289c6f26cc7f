// Stand-in servers for the second-factor services that can't be had here (Duo's Auth API, Yubico's OTP validation):
// the common part, an HTTP server on 127.0.0.1 on a free port, started and stopped by its user (the tests).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TwoFactorServers;

public abstract class LoopbackServer : IDisposable
{
    private readonly HttpListener listener = new();

    protected LoopbackServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Uri = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(Uri + "/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                var (status, contentType, body) = Answer(context.Request);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        });
    }

    /// <summary>The server's base address, http://127.0.0.1:port.</summary>
    public string Uri { get; }

    protected abstract (int Status, string ContentType, string Body) Answer(HttpListenerRequest request);

    public void Dispose() => listener.Close();
}
