using System.Runtime.InteropServices;
using Daldevel.Rdp.Native;
using Daldevel.RemoteConnections;

// The sessions of 006: in this process (session) or in the helper process (sandboxed).
//   session|sandboxed host port user [password] [tls|nla] [seconds] [move:X,Y] [type:TEXT] [jump:CHANNEL:TEXT]
// Without a password the session asks for one on the console.
static class Sessions
{
    public static int Run(string[] args)
    {
        if (args.Length < 4)
        {
            Console.WriteLine("usage: session|sandboxed host port user [password] [tls|nla] [seconds] [move:X,Y] [type:TEXT] [jump:CHANNEL:TEXT]");
            return 2;
        }

        var security = args.Length > 5 ? args[5] : "tls";
        var seconds = args.Length > 6 ? int.Parse(args[6]) : 5;
        var regions = 0;

        using IRDPSession session = args[0] == "sandboxed"
            ? new SandboxedRDPSession(null, false, () => Console.WriteLine("the helper ended unexpectedly"), (output, isError) => Console.WriteLine($"helper: {output}"))
            : new RDPSession();

        if (!session.Launched)
        {
            Console.WriteLine("the helper could not be started");
            return 1;
        }

        session.SetSettings(new RDPSettings
        {
            Host = args[1],
            Port = uint.Parse(args[2]),
            Username = args[3],
            Password = args.Length > 4 ? args[4] : null,
            UseTLS = security == "tls",
            UseNLA = security == "nla",
            Width = 1024,
            Height = 768,
            IsJumpHost = args.Any(x => x.StartsWith("jump:")),
        });
        // the clipboard channel without the pasteboard: the server's text goes to OnServerClipboard
        session.SetValue("TRUE", FreeRDPSettings.RedirectClipboard);
        session.OnVerifyX509Certificate = (data, host, port, flags) =>
        {
            Console.WriteLine($"certificate of {host}:{port}, accepted");
            return 1;
        };
        session.OnAuthentication = (ref string user, ref string password, ref string domain) =>
        {
            Console.Write($"password for {user}: ");
            password = Console.ReadLine();
            return true;
        };
        session.OnRegionUpdated = (x, y, w, h) => Interlocked.Increment(ref regions);
        session.OnDesktopSizeChanged = (w, h) => Console.WriteLine($"desktop size {w}x{h}");
        session.OnJumpMessageReceived = (channel, data) => Console.WriteLine($"{channel}: {data}");
        session.OnServerClipboard = text => Console.WriteLine($"server clipboard: {text}");
        session.OnConnectionLost = () => Console.WriteLine("connection lost");

        var error = session.Connect();
        if (error != 0)
        {
            Console.WriteLine($"connect failed: {NativeRdp.GetLastErrorName((uint)error)}: {session.GetErrorInfoString(error)}");
            return 1;
        }

        Console.WriteLine("connected");
        session.StartUpdateProcess();
        Thread.Sleep(1000);

        foreach (var action in args.Skip(7).Select(x => x.Split(':', 3)))
        {
            switch (action[0])
            {
                case "move":
                    var xy = action[1].Split(',').Select(int.Parse).ToArray();
                    session.SendMouseInput(NativeRdp.PTRFLAGS_MOVE, xy[0], xy[1]);
                    break;
                case "type":
                    foreach (var c in action[1])
                    {
                        session.SendUnicodeKeyboardInput(c);
                    }
                    break;
                case "jump":
                    session.SendOnVirtualChannel(action[1], action[2]);
                    break;
            }
            Console.WriteLine($"sent {string.Join(':', action)}");
        }

        Thread.Sleep(seconds * 1000);
        var buffer = session.GetBuffer();
        Console.WriteLine($"{regions} regions updated; {session.Width}x{session.Height}; pixel at 0,0: 0x{Marshal.ReadInt32(buffer.Handle):X8}");
        session.Disconnect();
        Thread.Sleep(500);
        return 0;
    }
}
