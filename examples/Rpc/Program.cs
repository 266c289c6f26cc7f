// Serves a calculator over Daldevel.Rpc (server mode) or makes one call on it (client mode).
// Usage: Rpc.Example server <transport> [--multi] [--log console|<file>]
//        Rpc.Example client <transport> [--log console|<file>] <call> [arguments]
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Daldevel.Rpc.Rpc;
using Daldevel.Rpc.Example;
using Daldevel.Rpc.Utils;

if (args.Length < 3)
{
    Console.Error.WriteLine("""
        usage: Rpc.Example server pipe <name> | tcp <port> [<certificate.pfx> <password>]   [--multi] [--log console|<file>]
               Rpc.Example client pipe <name> | tcp <host> <port> [--tls <certificate host name>]   [--log console|<file>] <call> [arguments]
        calls: add <a> <b>          divide <a> <b>         greet <times> <text>   (text is passed by ref)
               name [<new name>]    reset                  ring <text>            (the server rings the client's bell)
        """);
    return 2;
}

var rest = new List<string>(args.Skip(1));
string Take() { var value = rest[0]; rest.RemoveAt(0); return value; }
bool Option(string name) => rest.Remove(name);

var logIndex = rest.IndexOf("--log");
if (logIndex >= 0)
{
    var target = rest[logIndex + 1];
    rest.RemoveRange(logIndex, 2);
    if (target == "console")
        Logger.Settings.LogToConsole = true;
    else
        Logger.Settings.LogFilePath = Path.GetFullPath(target);
}

if (args[0] == "server")
{
    var multi = Option("--multi");
    ServerSettings settings = Take() == "pipe"
        ? new PipeServerSettings(Take())
        : new TcpServerSettings(IPAddress.Loopback, int.Parse(Take()),
            rest.Count >= 2 ? X509CertificateLoader.LoadPkcs12FromFile(rest[0], rest[1]) : null);

    var server = new Server(settings, multi);
    server.RegisterCallee(new Calculator(server));
    server.OnConnection += _ => Console.WriteLine("client connected");
    server.OnDisconnection += _ => Console.WriteLine("client disconnected");
    server.OnRegister += (_, name) => Console.WriteLine($"client registered {name}");
    server.OnError += (_, message) => Console.WriteLine($"error: {message}");
    Console.WriteLine(settings is TcpServerSettings ? $"listening on 127.0.0.1:{server.Port}" : "listening");

    var stop = new ManualResetEventSlim();
    Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
    AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
    stop.Wait();
    server.Close();
    return 0;
}

var tlsIndex = rest.IndexOf("--tls");
string tlsHost = null;
if (tlsIndex >= 0)
{
    tlsHost = rest[tlsIndex + 1];
    rest.RemoveRange(tlsIndex, 2);
}

ClientSettings clientSettings = Take() == "pipe" ? new PipeClientSettings(Take()) : new TcpClientSettings(tlsHost, Take(), int.Parse(Take()));
Client client;
try
{
    client = new Client(clientSettings);
}
catch (Exception e)
{
    Console.Error.WriteLine($"failed: {e.GetBaseException().Message}");
    return 1;
}

client.OnError += (_, message) => Console.WriteLine($"error: {message}");
var calculator = client.InstanciateProxy<ICalculator>();
var a = rest.Skip(1).ToArray();

switch (rest[0])
{
    case "add": Console.WriteLine(calculator.Add(int.Parse(a[0]), int.Parse(a[1]))); break;
    case "divide": Console.WriteLine(calculator.Divide(int.Parse(a[0]), int.Parse(a[1]))); break;
    case "greet":
        var text = a[1];
        var done = calculator.Greet(int.Parse(a[0]), ref text);
        Console.WriteLine($"{done}: {text}");
        break;
    case "name":
        if (a.Length > 0)
            calculator.Name = a[0];
        Console.WriteLine(calculator.Name);
        break;
    case "reset": calculator.Reset(); break;
    case "ring":
        client.RegisterCallee(new Bell());
        calculator.Ring(a[0]);
        break;
    default: Console.Error.WriteLine($"unknown call {rest[0]}"); client.Close(); return 2;
}
client.Close();
return 0;
