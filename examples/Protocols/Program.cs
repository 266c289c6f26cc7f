// Runs one job of the protocols library a run (dotnet run --project examples/Protocols without arguments lists them).
// Command sequences run through the internal runner over a plain TCP session, until the terminal views run them.
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using Daldevel.Protocols;
using Daldevel.Protocols.Core;

if (args.Length < 1)
{
    Console.Error.WriteLine("""
        usage: Protocols.Example <command> [arguments]
          tunnel <socks4|socks4a|socks5|http> <proxy-host> <proxy-port> <host> <port> [local-port] [proxy-user] [proxy-password]
                 a local port on 127.0.0.1 relays to host:port through the proxy, until Enter
          knock <host> <interval-ms> <tcp:port|udp:port>...
          helper error <code> | helper escape <text> | helper version
          sequence <host> <port> <step>...   steps: delay:<ms>:<text>  prompt:<regex>:<text>  (%c in a text: the clipboard)
        """);
    return 2;
}

// Callbacks come one at a time, in order, on one thread, as on a UI thread.
var pump = new BlockingCollection<(SendOrPostCallback, object?)>();
new Thread(() => { foreach (var (callback, state) in pump.GetConsumingEnumerable()) callback(state); }) { IsBackground = true }.Start();
SynchronizationContext.SetSynchronizationContext(new PumpContext(pump));
DaldevelProtocols.Initialize();
var a = args.Skip(1).ToArray();

switch (args[0])
{
    case "tunnel":
    {
        var tunnel = new ProxyTunnel
        {
            ProxyType = a[0] switch
            {
                "socks4" => ProxyType.PROXY_TYPE_SOCKS4,
                "socks4a" => ProxyType.PROXY_TYPE_SOCKS4A,
                "socks5" => ProxyType.PROXY_TYPE_SOCKS5,
                "http" => ProxyType.PROXY_TYPE_HTTP,
                _ => throw new ArgumentException($"unknown proxy type {a[0]}")
            },
            ProxyHost = a[1],
            ProxyPort = int.Parse(a[2]),
            Host = a[3],
            Port = int.Parse(a[4]),
            LocalHost = "127.0.0.1",
            LocalPort = a.Length > 5 ? int.Parse(a[5]) : 0,
            ProxyUser = a.Length > 6 ? a[6] : null!,
            ProxyPassword = a.Length > 7 ? new SecretString(a[7]) : null!
        };
        var completed = new TaskCompletionSource<CompletionCode>();
        tunnel.Completed += (_, code) => completed.TrySetResult(code);
        tunnel.Log += (_, type, text) => Console.Error.WriteLine($"{type}: {text}");
        tunnel.Interactive += (_, question) =>
        {
            Console.Error.Write($"{question.Prompt} ");
            question.Response = Console.ReadLine();
        };
        tunnel.Connect();
        var result = await completed.Task;
        Console.WriteLine(result == CompletionCode.SUCCESS
            ? $"listening on 127.0.0.1:{tunnel.LocalPort}"
            : $"failed: {DaldevelProtocolsHelper.StringFromError(result)}");
        if (result != CompletionCode.SUCCESS)
        {
            return 1;
        }

        Console.ReadLine();
        tunnel.Disconnect();
        break;
    }
    case "knock":
    {
        var client = new PortKnockClient
        {
            Host = a[0],
            Interval = int.Parse(a[1]),
            KnockSequence = a.Skip(2).Select(k => k.Split(':')).Select(k => new PortKnockClient.Knock(
                k[0] == "udp" ? PortKnockClient.PortType.UDP : PortKnockClient.PortType.TCP, int.Parse(k[1]))).ToArray(),
            VerboseLevel = 1
        };
        var completed = new TaskCompletionSource();
        client.Completed += (_, _) => completed.TrySetResult();
        client.Log += (_, _, text) => Console.WriteLine(text);
        client.BeginKnock();
        await completed.Task;
        Console.WriteLine(DaldevelProtocolsHelper.StringFromError(client.DisconnectionReason));
        return client.DisconnectionReason == CompletionCode.SUCCESS ? 0 : 1;
    }
    case "helper":
        Console.WriteLine(a[0] switch
        {
            "error" => DaldevelProtocolsHelper.StringFromError(int.Parse(a[1])),
            "escape" => Convert.ToHexString(Encoding.UTF8.GetBytes(DaldevelProtocolsHelper.SequenceFromString(a[1]))),
            _ => DaldevelProtocols.Version
        });
        break;
    case "sequence":
    {
        var sequence = new CommandSequence();
        foreach (var step in a.Skip(2))
        {
            var parts = step.Split(':', 3);
            var text = parts[2].Split("%c");
            var segments = text.SelectMany((t, i) => i == 0
                ? new CommandSequence.Segment[] { new CommandSequence.Segment.Text(t) }
                : [new CommandSequence.Segment.Clipboard(), new CommandSequence.Segment.Text(t)]).ToList();
            if (parts[0] == "delay")
            {
                sequence.AddCommand(segments, int.Parse(parts[1]));
            }
            else
            {
                sequence.AddCommand(segments, parts[1], 10000, true);
            }
        }

        var result = CompletionCode.SUCCESS;
        var upper = new Upper(callback =>
        {
            if (callback is CallbackGetClipboard clipboard)
            {
                clipboard.Response = Environment.GetEnvironmentVariable("CLIPBOARD") ?? string.Empty;
            }
            else if (callback is CallbackSequenceComplete complete)
            {
                result = complete.Result;
            }
        });
        using var client = new TcpClient(a[0], int.Parse(a[1]));
        var stream = client.GetStream();
        var runner = new CommandSequenceRunner(sequence, upper, (data, cancel) => stream.WriteAsync(data, cancel).AsTask());
        var reading = Task.Run(async () =>
        {
            var buffer = new byte[4096];
            int n;
            while ((n = await stream.ReadAsync(buffer)) > 0)
            {
                runner.OnData(buffer.AsSpan(0, n));
                Console.Write(Encoding.UTF8.GetString(buffer, 0, n));
            }
        });
        await runner.RunAsync();
        await Task.WhenAny(reading, Task.Delay(1000));
        await sequence.tcs.Task;
        await Task.Delay(100);
        Console.WriteLine();
        Console.WriteLine($"sequence: {DaldevelProtocolsHelper.StringFromError(result)}");
        return result == CompletionCode.SUCCESS ? 0 : 1;
    }
    default:
        Console.Error.WriteLine($"unknown command {args[0]}");
        return 2;
}
return 0;

sealed class PumpContext(BlockingCollection<(SendOrPostCallback, object?)> queue) : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object? state) => queue.Add((d, state));
}
