using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Daldevel.Rdp.Native;
using Daldevel.Rdp.Tests;
using Xunit;

namespace Daldevel.RemoteConnections.Tests;

/// <summary>
/// The shadow server has neither the jump host's channels nor a clipboard: what it would send is handed to FreeRDP's
/// channel layer of the client as if it had come from the server (freerdp_channels_data), and what the client sends
/// is caught where FreeRDP hands it to the connection (the instance's SendChannelData).
/// </summary>
[Collection(RdpCollection.Name)]
public class ChannelTests
{
    private const string FreeRdp = "libfreerdp3.so.3";
    private const uint ChannelFlagFirst = 1, ChannelFlagLast = 2;
    private const int SendChannelDataOffset = 64 * 8;

    private static readonly List<(ushort, byte[])> sent = new();
    private static IntPtr sendChannelData;

    private readonly RdpServers servers;

    public ChannelTests(RdpServers servers)
    {
        this.servers = servers;
    }

    [DllImport(FreeRdp)]
    private static extern bool freerdp_channels_data(IntPtr instance, ushort channelId, byte[] data, nuint dataSize, uint flags, nuint totalSize);

    [DllImport(FreeRdp)]
    private static extern ushort freerdp_channels_get_id_by_name(IntPtr instance, string name);

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static unsafe int SendChannelData(IntPtr instance, ushort channelId, byte* data, nuint size)
    {
        lock (sent)
        {
            sent.Add((channelId, new ReadOnlySpan<byte>(data, (int)size).ToArray()));
        }
        return ((delegate* unmanaged[Cdecl]<IntPtr, ushort, byte*, nuint, int>)sendChannelData)(instance, channelId, data, size);
    }

    private static bool Wait(Func<bool> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(15);
        while (!condition())
        {
            if (DateTime.UtcNow > end)
            {
                return false;
            }
            Thread.Sleep(50);
        }
        return true;
    }

    private static void FromServer(IntPtr instance, string channel, byte[] data)
    {
        Assert.True(freerdp_channels_data(instance, freerdp_channels_get_id_by_name(instance, channel), data, (nuint)data.Length, ChannelFlagFirst | ChannelFlagLast, (nuint)data.Length));
    }

    // a clipboard PDU: type, flags, length, data
    private static byte[] Cliprdr(ushort type, ushort flags, params byte[][] data)
    {
        var body = data.SelectMany(x => x).ToArray();
        return BitConverter.GetBytes(type).Concat(BitConverter.GetBytes(flags)).Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();
    }

    [Fact]
    public unsafe void JumpHostMessagesCrossBothWaysAndServerClipboardTextArrives()
    {
        var received = new List<(string, string)>();
        string clipboard = null;

        using var session = new RDPSession();
        session.SetSettings(new RDPSettings
        {
            Host = "127.0.0.1",
            Port = (uint)servers.TlsPort,
            Username = RdpServers.User,
            Password = RdpServers.Password,
            UseNLA = false,
            Width = 1024,
            Height = 768,
            IsJumpHost = true,
        });
        // the clipboard channel without the pasteboard: server text is handed to OnServerClipboard
        session.SetValue("TRUE", FreeRDPSettings.RedirectClipboard);
        session.OnVerifyX509Certificate = (data, host, port, flags) => 1;
        session.OnJumpMessageReceived = (channel, data) => { lock (received) received.Add((channel, data)); };
        session.OnServerClipboard = text => clipboard = text;

        Assert.Equal(0, session.Connect());
        var rdp = (NativeRdp)typeof(RDPSession).GetProperty("Rdp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
        var instance = rdp.Handle;
        sendChannelData = Marshal.ReadIntPtr(instance, SendChannelDataOffset);
        Marshal.WriteIntPtr(instance, SendChannelDataOffset, (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, ushort, byte*, nuint, int>)&SendChannelData);
        session.StartUpdateProcess();

        var jump = freerdp_channels_get_id_by_name(instance, "RDMJump");
        session.SendOnVirtualChannel("RDMJump", "ping é");
        Assert.True(Wait(() => { lock (sent) return sent.Any(x => x.Item1 == jump); }));
        lock (sent)
        {
            Assert.Equal("ping é", Encoding.Unicode.GetString(sent.Single(x => x.Item1 == jump).Item2));
        }

        FromServer(instance, "RDMCmd", Encoding.Unicode.GetBytes("pong ü"));
        Assert.True(Wait(() => { lock (received) return received.Count > 0; }));
        Assert.Equal(("RDMCmd", "pong ü"), received.Single());

        // capabilities (long format names), monitor ready, a format list with unicode text, then the text asked for
        var cliprdr = "cliprdr";
        FromServer(instance, cliprdr, Cliprdr(7, 0, BitConverter.GetBytes((ushort)1), new byte[2], BitConverter.GetBytes((ushort)1), BitConverter.GetBytes((ushort)12), BitConverter.GetBytes(2u), BitConverter.GetBytes(2u)));
        FromServer(instance, cliprdr, Cliprdr(1, 0));
        FromServer(instance, cliprdr, Cliprdr(2, 0, BitConverter.GetBytes(NativeRdp.Ffi.CF_UNICODETEXT), new byte[2]));
        var request = freerdp_channels_get_id_by_name(instance, cliprdr);
        Assert.True(Wait(() => { lock (sent) return sent.Any(x => x.Item1 == request && x.Item2.Length >= 2 && x.Item2[0] == 4); }));
        FromServer(instance, cliprdr, Cliprdr(5, 1, Encoding.Unicode.GetBytes("from the server\0")));
        Assert.True(Wait(() => clipboard != null));
        Assert.Equal("from the server", clipboard);

        session.Disconnect();
    }
}
