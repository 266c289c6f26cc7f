using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using AppKit;
using Daldevel.Rdp.Native;
using Foundation;
using Xunit;

namespace Daldevel.Rdp.Tests;

/// <summary>
/// The shadow server has no clipboard channel: the tests drive the clipboards (CliprdrImpl, and PasteboardCliprdr on the
/// macOS stand-in's pasteboard) through a CliprdrClientContext laid out as FreeRDP's client API defines it, calling the
/// Server* slots as the channel does and catching the Client* calls.
/// </summary>
public class ClipboardTests : IDisposable
{
    private static List<(CliprdrFunctions, byte[])> sent;

    // the server's answer to a format data request, if it gives one
    private static Action<uint> answerDataRequest;

    private readonly IntPtr context = Marshal.AllocHGlobal(22 * IntPtr.Size);

    public unsafe ClipboardTests()
    {
        sent = new();
        answerDataRequest = null;

        for (int i = 0; i < 22; i++)
        {
            Marshal.WriteIntPtr(context, i * IntPtr.Size, IntPtr.Zero);
        }

        Marshal.WriteIntPtr(context, (int)CliprdrFunctions.ClientCapabilities * IntPtr.Size, (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, uint>)&ClientCapabilities);
        Marshal.WriteIntPtr(context, (int)CliprdrFunctions.ClientFormatList * IntPtr.Size, (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, uint>)&ClientFormatList);
        Marshal.WriteIntPtr(context, (int)CliprdrFunctions.ClientFormatListResponse * IntPtr.Size, (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, uint>)&ClientFormatListResponse);
        Marshal.WriteIntPtr(context, (int)CliprdrFunctions.ClientFormatDataRequest * IntPtr.Size, (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, uint>)&ClientFormatDataRequest);
        Marshal.WriteIntPtr(context, (int)CliprdrFunctions.ClientFormatDataResponse * IntPtr.Size, (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, uint>)&ClientFormatDataResponse);
    }

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
    private static uint ClientCapabilities(IntPtr context, IntPtr pdu) => Sent(CliprdrFunctions.ClientCapabilities, pdu);

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
    private static uint ClientFormatList(IntPtr context, IntPtr pdu) => Sent(CliprdrFunctions.ClientFormatList, pdu);

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
    private static uint ClientFormatListResponse(IntPtr context, IntPtr pdu) => Sent(CliprdrFunctions.ClientFormatListResponse, pdu);

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
    private static uint ClientFormatDataRequest(IntPtr context, IntPtr pdu)
    {
        var format = Marshal.PtrToStructure<CLIPRDR_FORMAT_DATA_REQUEST>(pdu).requestedFormatId;
        var answer = answerDataRequest;
        if (answer != null)
        {
            Task.Run(() => answer(format));
        }
        return Sent(CliprdrFunctions.ClientFormatDataRequest, pdu);
    }

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
    private static uint ClientFormatDataResponse(IntPtr context, IntPtr pdu) => Sent(CliprdrFunctions.ClientFormatDataResponse, pdu);

    private static uint Sent(CliprdrFunctions slot, IntPtr pdu)
    {
        sent.Add((slot, Capture(slot, pdu)));
        return 0;
    }

    // the formats of a format list, the requested format of a request, the data of a response
    private static byte[] Capture(CliprdrFunctions slot, IntPtr data)
    {
        switch (slot)
        {
            case CliprdrFunctions.ClientFormatList:
                var list = Marshal.PtrToStructure<CLIPRDR_FORMAT_LIST>(data);
                return Enumerable.Range(0, (int)list.numFormats)
                    .SelectMany(i => BitConverter.GetBytes(Marshal.PtrToStructure<CLIPRDR_FORMAT>(list.formats + i * Marshal.SizeOf<CLIPRDR_FORMAT>()).formatId)).ToArray();
            case CliprdrFunctions.ClientFormatDataRequest:
                return BitConverter.GetBytes(Marshal.PtrToStructure<CLIPRDR_FORMAT_DATA_REQUEST>(data).requestedFormatId);
            case CliprdrFunctions.ClientFormatDataResponse:
                var response = Marshal.PtrToStructure<CLIPRDR_FORMAT_DATA_RESPONSE>(data);
                var bytes = new byte[response.common.dataLen];
                if (response.requestedFormatData != IntPtr.Zero)
                {
                    Marshal.Copy(response.requestedFormatData, bytes, 0, bytes.Length);
                }
                return bytes;
            default:
                return Array.Empty<byte>();
        }
    }

    private unsafe uint Server<T>(CliprdrFunctions slot, T pdu) where T : struct
    {
        var ptr = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
        try
        {
            Marshal.StructureToPtr(pdu, ptr, false);
            var function = (delegate* unmanaged[Cdecl]<IntPtr, IntPtr, uint>)Marshal.ReadIntPtr(context, (int)slot * IntPtr.Size);
            return function(context, ptr);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    private uint ServerFormatList(uint formatId)
    {
        var format = Marshal.AllocHGlobal(Marshal.SizeOf<CLIPRDR_FORMAT>());
        try
        {
            Marshal.StructureToPtr(new CLIPRDR_FORMAT { formatId = formatId }, format, false);
            return Server(CliprdrFunctions.ServerFormatList, new CLIPRDR_FORMAT_LIST { numFormats = 1, formats = format });
        }
        finally
        {
            Marshal.FreeHGlobal(format);
        }
    }

    private uint ServerFormatDataResponse(byte[] bytes)
    {
        var data = Marshal.AllocHGlobal(bytes.Length);
        try
        {
            Marshal.Copy(bytes, 0, data, bytes.Length);
            return Server(CliprdrFunctions.ServerFormatDataResponse, new CLIPRDR_FORMAT_DATA_RESPONSE
            {
                common = new CLIPRDR_HEADER { msgFlags = (short)CliprdrMessageFlags.CB_RESPONSE_OK, dataLen = (uint)bytes.Length },
                requestedFormatData = data,
            });
        }
        finally
        {
            Marshal.FreeHGlobal(data);
        }
    }

    private static uint[] Formats(byte[] list) => Enumerable.Range(0, list.Length / 4).Select(i => BitConverter.ToUInt32(list, i * 4)).ToArray();

    [Fact]
    public void TextCrossesTheClipboardChannelBothWays()
    {
        using var impl = new CliprdrImpl(context, new CliprdrSettings());
        string received = null;
        impl.OnServerClipboardData += () => received = Encoding.Unicode.GetString(impl.Clipboard.GetData(NativeRdp.Ffi.CF_UNICODETEXT)).TrimEnd('\0');

        // monitor ready: the client answers with its capabilities and its (empty) format list
        Assert.Equal(0u, Server(CliprdrFunctions.MonitorReady, new CLIPRDR_HEADER()));
        Assert.Equal(new[] { CliprdrFunctions.ClientCapabilities, CliprdrFunctions.ClientFormatList }, sent.Select(x => x.Item1));

        // server copies: the client asks for unicode text and keeps what comes
        ServerFormatList(NativeRdp.Ffi.CF_UNICODETEXT);
        Assert.Equal(BitConverter.GetBytes(NativeRdp.Ffi.CF_UNICODETEXT), sent.Last(x => x.Item1 == CliprdrFunctions.ClientFormatDataRequest).Item2);

        ServerFormatDataResponse(Encoding.Unicode.GetBytes("from the server\0"));
        Assert.Equal("from the server", received);

        // client copies: the format list offers unicode text, which the server then reads
        impl.Clipboard.SetData(impl.Clipboard.GetFormatId(NativeRdp.MIME_TEXT_PLAIN), Encoding.UTF8.GetBytes("from the client\0"));
        impl.SendFormatList();
        Assert.Contains(NativeRdp.Ffi.CF_UNICODETEXT, Formats(sent.Last(x => x.Item1 == CliprdrFunctions.ClientFormatList).Item2));

        Server(CliprdrFunctions.ServerFormatDataRequest, new CLIPRDR_FORMAT_DATA_REQUEST { requestedFormatId = NativeRdp.Ffi.CF_UNICODETEXT });
        Assert.Equal("from the client", Encoding.Unicode.GetString(sent.Last(x => x.Item1 == CliprdrFunctions.ClientFormatDataResponse).Item2).TrimEnd('\0'));
    }

    private static Process Start(string file, params string[] args)
    {
        var info = new ProcessStartInfo(file, args) { RedirectStandardOutput = true };
        info.Environment["XAUTHORITY"] = "/home/daldevelclip/.Xauthority";
        return Process.Start(info);
    }

    /// <summary>
    /// Debian's xrdp on 127.0.0.1, with an Xorg session of a user of its own, whose clipboard xclip reads: the server
    /// pastes the text of SendClipboardText (the native path), also after SendClipboard (CliprdrImpl) sent other text.
    /// </summary>
    [Fact]
    public void ServerPastesTheTextOfSendClipboardText()
    {
        var folder = Directory.CreateTempSubdirectory("xrdp").FullName;
        var port = RdpServers.FreePort();
        // the session's startwm.sh writes its display and pid under another name, then renames it, so that the file
        // is whole once it's there
        Start("sh", "-c", "id daldevelclip || useradd -m daldevelclip; echo daldevelclip:Clip-pass1 | chpasswd; cd ~daldevelclip; rm -f display; " +
            "printf '#!/bin/sh\\necho $DISPLAY $$ > ~/display.new\\nmv ~/display.new ~/display\\nexec sleep 600\\n' > startwm.sh; chmod 755 startwm.sh; " +
            $"sed -e 's|^port=3389|port=tcp://127.0.0.1:{port}|' -e 's|^autorun=$|autorun=Xorg|' /etc/xrdp/xrdp.ini > {folder}/xrdp.ini").WaitForExit();
        var servers = new[] { Start("sh", "-c", "exec xrdp-sesman -n > /dev/null"), Start("sh", "-c", $"exec xrdp -n -c {folder}/xrdp.ini > /dev/null") };
        Assert.True(NativeRdp.TryCreate(out var rdp));
        var session = new Session(rdp, 1024, 768);
        string[] display = null;
        string Paste(Action send)
        {
            send();
            session.Pump(() => false, 500);
            using var xclip = Start("timeout", "5", "xclip", "-o", "-selection", "clipboard", "-display", display[0]);
            session.Pump(() => xclip.HasExited, 5000);
            return xclip.HasExited ? xclip.StandardOutput.ReadToEnd() : null;
        }
        try
        {
            rdp.HomePath = folder;
            rdp.SetConnectionInfo("127.0.0.1", "daldevelclip", "Clip-pass1", string.Empty, 32, (uint)port, 0);
            rdp.RdpSecurity = rdp.NlaSecurity = false;
            session.AcceptCertificate();
            Assert.True(SpinWait.SpinUntil(() => RdpServers.Listening(port), 30000) && rdp.Connect(), "xrdp: no connection");
            Assert.True(session.Pump(() => File.Exists("/home/daldevelclip/display"), 30000), "xrdp: no session");
            display = File.ReadAllText("/home/daldevelclip/display").Split();
            // once the session's clipboard (xrdp-chansrv) is there
            Assert.Contains(Enumerable.Range(0, 20), _ => Paste(() => rdp.SendClipboard("stale text")) == "stale text");
            Assert.Equal("fresh text", Paste(() => rdp.SendClipboardText("fresh text")));
            Assert.Equal("later text", Paste(() => rdp.SendClipboard("later text")));
        }
        finally
        {
            session.Dispose();
            if (display != null)
            {
                Start("kill", display[1]).WaitForExit();
            }
            // SIGTERM, so that xrdp and xrdp-sesman remove their pid files
            foreach (var server in servers)
            {
                Start("kill", server.Id.ToString()).WaitForExit();
            }
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void PasteboardTextCrossesTheClipboardChannelBothWays()
    {
        var mainThread = new Thread(() => NSRunLoop.Main.Run()) { IsBackground = true };
        mainThread.Start();
        var pasteboard = NSPasteboard.GeneralPasteboard;
        using var cliprdr = new PasteboardCliprdr(context, new CliprdrSettings { EnableManagedClipboard = true, RenderTimeout = TimeSpan.FromSeconds(10) });

        // server copies: the pasteboard offers text that is fetched from the server when read
        answerDataRequest = format => ServerFormatDataResponse(Encoding.Unicode.GetBytes("from the server\r\nline 2\0"));
        ServerFormatList(NativeRdp.Ffi.CF_UNICODETEXT);
        Assert.Contains("public.utf8-plain-text", pasteboard.Types);
        Assert.Empty(sent.Where(x => x.Item1 == CliprdrFunctions.ClientFormatDataRequest));
        Assert.Equal("from the server\nline 2", pasteboard.GetStringForType("public.utf8-plain-text"));
        Assert.Equal(BitConverter.GetBytes(NativeRdp.Ffi.CF_UNICODETEXT), sent.Single(x => x.Item1 == CliprdrFunctions.ClientFormatDataRequest).Item2);

        // client copies: the format list offers unicode text made from the pasteboard's text
        pasteboard.ClearContents();
        pasteboard.SetStringForType("from the client\nline 2", "public.utf8-plain-text");
        Server(CliprdrFunctions.MonitorReady, new CLIPRDR_HEADER());
        Assert.Contains(NativeRdp.Ffi.CF_UNICODETEXT, Formats(sent.Last(x => x.Item1 == CliprdrFunctions.ClientFormatList).Item2));

        Server(CliprdrFunctions.ServerFormatDataRequest, new CLIPRDR_FORMAT_DATA_REQUEST { requestedFormatId = NativeRdp.Ffi.CF_UNICODETEXT });
        Assert.Equal("from the client\r\nline 2", Encoding.Unicode.GetString(sent.Last(x => x.Item1 == CliprdrFunctions.ClientFormatDataResponse).Item2).TrimEnd('\0'));
    }

    public void Dispose()
    {
        Marshal.FreeHGlobal(context);
    }
}
