/*
 * Connects the native clipboard channel to a local Clipboard object. At monitor ready it announces
 * the local format ids. When the server sends a format list, the formats are kept and the Unicode
 * text format, if offered, is requested and remembered. The matching data response is stored in
 * the local clipboard under the server's format id, or under a locally registered id when the
 * format has a name, and OnServerClipboardData is raised. Server data requests are answered from
 * the local clipboard.
 */
using System;
using System.Linq;

namespace Daldevel.Rdp.Native;

internal class CliprdrImpl : Cliprdr
{
    internal Clipboard Clipboard { get; private set; }

    internal event ServerClipboardDataEventHandler OnServerClipboardData;
    internal delegate void ServerClipboardDataEventHandler();

    /// <summary>
    /// The base constructor registers all native callbacks before the clipboard is created. Those
    /// callbacks reach Clipboard only once native code calls them.
    /// </summary>
    internal CliprdrImpl(nint cliprdr, CliprdrSettings settings) : base(cliprdr, settings)
    {
        Clipboard = new();
    }

    public void SendFormatList()
    {
        uint[] supportedFormats = Clipboard.GetFormatIds();
        SendFormatList(supportedFormats, Clipboard.GetFormatNamePtr);
    }

    /// <summary>
    /// Assigning an empty array runs the ServerFormats setter, which disposes each format still
    /// held.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        Clipboard?.Dispose();
        ServerFormats = Array.Empty<CliprdrFormat>();
        base.Dispose(disposing);
    }

    private CliprdrFormat[] serverFormats = Array.Empty<CliprdrFormat>();

    /// <summary>
    /// The setter disposes every entry of the old array and sets it to null before replacing the
    /// array, so this class owns the formats it stores.
    /// </summary>
    private CliprdrFormat[] ServerFormats
    {
        get => serverFormats;
        set
        {
            if (serverFormats != null)
            {
                for (int i = 0; i < serverFormats.Length; i++)
                {
                    serverFormats[i]?.Dispose();
                    serverFormats[i] = null;
                }
            }

            serverFormats = value;
        }
    }

    /// <summary>
    /// Stays 0 until a Unicode text request is sent, and is only ever set to that format's id. The
    /// response handler uses it to pick the matching server format.
    /// </summary>
    private uint RequestedFormatId { get; set; }

    #region Client callbacks

    /// <summary>
    /// A channel failure while announcing formats is returned as an error code instead of being
    /// thrown into native code.
    /// </summary>
    protected override ChannelError OnMonitorReady()
    {
        var rc = ChannelError.Ok;

        try
        {
            SendFormatList();
        }
        catch (ChannelException cex)
        {
            rc = cex.Error;
        }

        return rc;
    }

    /// <summary>
    /// GetDataPtr fills formatSize by reference. A zero pointer or a zero size makes the base class
    /// send the response as ResponseFail.
    /// </summary>
    protected override ChannelError OnServerFormatDataRequest(CLIPRDR_FORMAT_DATA_REQUEST formatDataRequest)
    {
        uint formatSize = 0;
        IntPtr data = Clipboard.GetDataPtr(formatDataRequest.requestedFormatId, ref formatSize);

        var err = (ChannelError)SendFormatDataResponse(data, formatSize);
        return err;
    }


    #endregion

    #region Server Callbacks

    protected override ChannelError OnServerFormatDataResponse(CLIPRDR_FORMAT_DATA_RESPONSE formatDataResponse)
    {
        var serverFormat = ServerFormats.FirstOrDefault(x => x.FormatId == RequestedFormatId);

        // We ignore format responses in which we haven't sent a format data request for
        if (serverFormat == null)
        {
            return ChannelError.Ok;
        }

        // Failed responses are dropped and still reported to the channel as OK.
        if (formatDataResponse.common.msgFlags != (short)MessageFlags.ResponseOk)
        {
            return ChannelError.Ok;
        }

        var formatId = serverFormat.FormatId;
        // A named format is registered locally, and the data is stored under the returned local id
        // instead of the server's id.
        if (serverFormat.FormatName != IntPtr.Zero)
        {
            formatId = Clipboard.RegisterFormat(serverFormat.FormatName);
        }

        Clipboard.SetData(formatId, formatDataResponse.requestedFormatData, formatDataResponse.common.dataLen);
        OnServerClipboardData?.Invoke();

        return ChannelError.Ok;
    }

    /// <summary>
    /// Replaces and disposes the previous server formats, then asks only for Unicode text when the
    /// server lists it.
    /// </summary>
    protected override void OnServerFormatList(CLIPRDR_FORMAT_LIST formatList)
    {
        ServerFormats = formatList.ToArray();

        if (ServerFormats.Any(x => x.FormatId == (uint)KnownClipboardFormats.CF_UNICODETEXT))
        {
            SendFormatDataRequest((uint)KnownClipboardFormats.CF_UNICODETEXT);
            RequestedFormatId = (uint)KnownClipboardFormats.CF_UNICODETEXT;
        }
    }

    #endregion
}
