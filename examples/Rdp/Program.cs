using System.Runtime.InteropServices;
using Daldevel.Rdp;
using Daldevel.Rdp.Native;

// Connects to an RDP server, reports what arrives and sends the input given on the command line:
//   host port user password [tls|nla] [seconds] [move:X,Y] [click:X,Y] [type:TEXT] [key:SCANCODE]
// or runs a session of 006 (Sessions.cs): session|sandboxed host port user [password] ...
if (args.Length > 0 && (args[0] == "session" || args[0] == "sandboxed"))
{
    return Sessions.Run(args);
}

if (args.Length < 4)
{
    Console.WriteLine("usage: host port user password [tls|nla] [seconds] [move:X,Y] [click:X,Y] [type:TEXT] [key:SCANCODE]");
    Console.WriteLine("       session|sandboxed host port user [password] [tls|nla] [seconds] [move:X,Y] [type:TEXT] [jump:CHANNEL:TEXT]");
    return 2;
}

var security = args.Length > 4 ? args[4] : "tls";
var seconds = args.Length > 5 ? int.Parse(args[5]) : 5;
var actions = args.Skip(6).ToArray();

if (!NativeRdp.TryCreate(out var rdp))
{
    Console.WriteLine("the native RDP library could not be loaded");
    return 1;
}

using (rdp)
{
    uint width = 1024, height = 768;
    var buffer = Marshal.AllocHGlobal((int)(width * height * 4));
    int regions = 0;

    rdp.SetDesktopWidth(width);
    rdp.SetDesktopHeight(height);
    rdp.InitialBuffer = buffer;
    rdp.SetConnectionInfo(args[0], args[2], args[3], string.Empty, 32, uint.Parse(args[1]), 0, CredentialParsingBehaviour.Simulate);
    rdp.TlsSecurity = security == "tls";
    rdp.NlaSecurity = security == "nla";
    rdp.RdpSecurity = false;

    rdp.OnVerifyX509Certificate += (certificate, host, port, flags) =>
    {
        Console.WriteLine($"certificate of {host}:{port}: {certificate.Subject}, accepted");
        return true;
    };
    rdp.OnAuthenticate += (ref string user, ref string password, ref string domain, ref CredentialParsingBehaviour parsing, NativeRdp.AuthReason reason) =>
    {
        Console.WriteLine($"credentials asked ({reason}) for {user}");
        return true;
    };
    rdp.OnRegionUpdated += (x, y, w, h) => regions++;
    rdp.OnDesktopSizeChanged += (w, h) =>
    {
        Console.WriteLine($"desktop size {w}x{h}");
        Marshal.FreeHGlobal(buffer);
        buffer = Marshal.AllocHGlobal(w * h * 4);
        return buffer;
    };
    rdp.OnChannelConnected += name => Console.WriteLine($"channel {name}");

    if (!rdp.Connect())
    {
        var error = rdp.GetLastError();
        Console.WriteLine($"connect failed: {NativeRdp.GetLastErrorName(error)}: {NativeRdp.GetLastErrorString(error)}");
        return 1;
    }

    Console.WriteLine("connected");
    var end = DateTime.UtcNow.AddSeconds(seconds);
    var pending = new Queue<string>(actions);

    while (DateTime.UtcNow < end)
    {
        rdp.WaitForSingleObject();

        if (!rdp.CheckEventHandles(buffer))
        {
            Console.WriteLine($"connection lost: {NativeRdp.GetLastErrorName(rdp.GetLastError())}");
            break;
        }

        if (pending.Count > 0 && regions > 0)
        {
            var action = pending.Dequeue().Split(':', 2);
            switch (action[0])
            {
                case "move":
                case "click":
                    var xy = action[1].Split(',').Select(int.Parse).ToArray();
                    rdp.SendCursorEvent(xy[0], xy[1], NativeRdp.PTRFLAGS_MOVE);
                    if (action[0] == "click")
                    {
                        rdp.SendCursorEvent(xy[0], xy[1], NativeRdp.PTRFLAGS_DOWN | NativeRdp.PTRFLAGS_LBUTTON);
                        rdp.SendCursorEvent(xy[0], xy[1], NativeRdp.PTRFLAGS_LBUTTON);
                    }
                    break;
                case "type":
                    foreach (var c in action[1])
                    {
                        rdp.SendUnicode(c, true);
                        rdp.SendUnicode(c, false);
                    }
                    break;
                case "key":
                    var scancode = Convert.ToUInt32(action[1], 16);
                    rdp.SendScanCode(NativeRdp.KBD_FLAGS_DOWN, scancode);
                    rdp.SendScanCode(NativeRdp.KBD_FLAGS_RELEASE, scancode);
                    break;
            }
            Console.WriteLine($"sent {string.Join(':', action)}");
        }
    }

    Console.WriteLine($"{regions} regions updated; pixel at 0,0: 0x{Marshal.ReadInt32(buffer):X8}");
    rdp.Disconnect();
    Marshal.FreeHGlobal(buffer);
}

return 0;
