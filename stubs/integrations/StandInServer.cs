/*
 * Part of the integration stand-ins: an HTTP server on 127.0.0.1 (a free port unless one is
 * given) that hands each
 * request to the stand-in's handler, one at a time.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace IntegrationStandIns;

public abstract class StandInServer : IDisposable
{
    private readonly HttpListener listener = new();
    protected readonly Lock Sync = new();

    /// <param name="port">Port on 127.0.0.1; 0 takes a free one.</param>
    protected StandInServer(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Uri = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(Uri + "/");
    }

    /// <summary>The base address, without a trailing slash.</summary>
    public string Uri { get; }

    public void Start()
    {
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
                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = await reader.ReadToEndAsync();
                    lock (Sync)
                        Handle(context.Request, body, context.Response);
                }
                catch (Exception ex)
                {
                    Send(context.Response, 500, "text/plain", ex.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        });
    }

    protected abstract void Handle(HttpListenerRequest request, string body, HttpListenerResponse response);

    protected static void Send(HttpListenerResponse response, int status, string contentType, string content)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(content);
        response.StatusCode = status;
        response.ContentType = contentType;
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
    }

    protected static void SendJson(HttpListenerResponse response, int status, JToken json) =>
        Send(response, status, "application/json", json.ToString(Newtonsoft.Json.Formatting.None));

    public void Dispose()
    {
        listener.Stop();
        listener.Close();
    }
}
