/*
 * Connects managed handlers to the native RDP clipboard channel through a table of function
 * pointers reached via a handle. The constructor writes a pointer into the table for each server
 * message and keeps the delegates in fields. Outgoing messages read the client slots of the same
 * table and call them with structures copied into unmanaged buffers. The handshake runs in order:
 * optional server capabilities are recorded, then monitor ready sends the client capabilities
 * trimmed to what the server announced and hands off to the subclass. The first format list
 * response marks the channel ready, and from then on outgoing format lists consult the
 * OnBeforeClientCopy hook. Subclasses supply the monitor ready, format list and format data
 * handlers, and may override the file contents handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using static Daldevel.Rdp.Native.NativeRdp;
using static Daldevel.Rdp.Native.NativeRdp.Ffi;

namespace Daldevel.Rdp.Native;

public abstract class Cliprdr : IDisposable
{
    internal const string CLIPRDR_SVC_CHANNEL_NAME = "cliprdr";

    protected const string Tag = "Daldevel.Rdp.Cliprdr";

    // Large file transfers must be explicitly enabled by setting CliprdrSettings.SupportLargeFiles.
    protected const uint MAX_FILE_SIZE = 2147483648;

    /// <summary>
    /// Takes the native channel pointer and the settings, and builds the starting client capability
    /// set from those settings. The starting set is UseLongFormatNames from the field initializer,
    /// plus the file flags the settings enable.
    /// </summary>
    protected Cliprdr(IntPtr cliprdr, CliprdrSettings settings)
    {
        // Interlocked increment of the shared static counter gives each instance its own id,
        // starting at 1, even when instances are created on several threads.
        SessionId = Interlocked.Increment(ref sessionId);

        // Stays zero until the server sends its capabilities. Until then SupportFileTransfer and
        // SupportLargeFiles report false.
        ServerCapabilities = 0;

        // Must be set before any AssignCallback call below, because AssignCallback writes through
        // Handle.
        handle = cliprdr;

        // Both file-transfer flags are only requested here. SendClientCapabilities later clears
        // each flag the server did not announce.
        if (settings.SupportFileTransfer)
        {
            ClientCapabilities |= GeneralCapabilities.StreamFileclipEnabled;

            // Always force file transfers to not use paths because this works with more apps and sounds less error prone.
            ClientCapabilities |= GeneralCapabilities.FileclipNoFilePaths;
        }

        if (settings.SupportLargeFiles)
        {
            ClientCapabilities |= GeneralCapabilities.HugeFileSupportEnabled;
        }

        // Each delegate is stored in a field before its pointer is handed to native code. The
        // field keeps the delegate reachable for as long as this instance lives, so the garbage
        // collector cannot collect a callback that native code may still invoke.
        serverCapabilities = OnServerCapabilities;
        AssignCallback(CliprdrFunctions.ServerCapabilities, serverCapabilities);

        monitorReady = OnMonitorReady;
        AssignCallback(CliprdrFunctions.MonitorReady, monitorReady);

        serverFormatList = OnServerFormatList;
        AssignCallback(CliprdrFunctions.ServerFormatList, serverFormatList);

        serverFormatListResponse = OnServerFormatListResponse;
        AssignCallback(CliprdrFunctions.ServerFormatListResponse, serverFormatListResponse);

        serverLockClipboardData = OnServerLockClipboardData;
        AssignCallback(CliprdrFunctions.ServerLockClipboardData, serverLockClipboardData);

        serverUnlockClipboardData = OnServerUnlockClipboardData;
        AssignCallback(CliprdrFunctions.ServerUnlockClipboardData, serverUnlockClipboardData);

        serverFormatDataRequest = OnServerFormatDataRequest;
        AssignCallback(CliprdrFunctions.ServerFormatDataRequest, serverFormatDataRequest);

        serverFormatDataResponse = OnServerFormatDataResponse;
        AssignCallback(CliprdrFunctions.ServerFormatDataResponse, serverFormatDataResponse);

        serverFileContentsRequest = OnServerFileContentsRequest;
        AssignCallback(CliprdrFunctions.ServerFileContentsRequest, serverFileContentsRequest);

        serverFileContentsResponse = OnServerFileContentsResponse;
        AssignCallback(CliprdrFunctions.ServerFileContentsResponse, serverFileContentsResponse);
    }

    /// <summary>
    /// Standard dispose pattern: the virtual Dispose(bool) lets subclasses release their own
    /// resources, and finalization is suppressed afterwards.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The Conditional attribute removes every call to this overload at compile time unless DEBUG
    /// is defined. The two overloads below are removed unless DEBUG_CLIPRDR is defined.
    /// </summary>
    [Conditional("DEBUG")]
    protected void DebugWriteLine(string message)
    {
    }

    [Conditional("DEBUG_CLIPRDR")]
    protected unsafe void DebugWriteLine(nint data, uint length, string message)
    {
        Span<byte> bytes = new Span<byte>((void*)data, (int)length);
    }

    [Conditional("DEBUG_CLIPRDR")]
    protected void DebugWriteLine(byte[] bytes, string message)
    {
        for (int i = 0; i < bytes.Length - 20; i += 20)
        {
        }
    }

    /// <summary>
    /// Does nothing here. CliprdrImpl overrides it to release its clipboard and its stored server
    /// formats.
    /// </summary>
    protected virtual void Dispose(bool disposing) { }

    internal event ClipboardOperationFailedEventHandler OnClipboardOperationFailed;

    /// <summary>
    /// Gives subclasses a way to report a failed clipboard operation to subscribers of
    /// OnClipboardOperationFailed. Nothing happens when there are no subscribers.
    /// </summary>
    protected void RaiseOnClipboardOperationFailed(ClipboardOperation op, ClipboardFailureEventArgs.FailureReason reason)
    {
        OnClipboardOperationFailed?.Invoke(this, new ClipboardFailureEventArgs(op, reason));
    }

    internal event BeforeClientCopyEventHandler OnBeforeClientCopy;
    internal event BeforeServerCopyEventHandler OnBeforeServerCopy;

    protected abstract ChannelError OnMonitorReady();

    protected abstract void OnServerFormatList(CLIPRDR_FORMAT_LIST formatList);

    // Request the server to send a clipboard format data response.
    protected internal virtual void SendFormatDataRequest(uint formatId)
    {
        // Builds a format data request header with no flags, asking the server for the data of one
        // format id.
        CLIPRDR_FORMAT_DATA_REQUEST formatDataRequest = new()
        {
            common = new CLIPRDR_HEADER
            {
                msgType = (short)MessageType.CB_FORMAT_DATA_REQUEST,
                msgFlags = 0,
            },
            requestedFormatId = formatId
        };

        // The request is copied into unmanaged memory because the native function takes a pointer.
        // The finally block frees that memory whether the call succeeds or throws.
        IntPtr formatDataRequestPtr = Marshal.AllocHGlobal(Marshal.SizeOf<CLIPRDR_FORMAT_DATA_REQUEST>());
        Marshal.StructureToPtr(formatDataRequest, formatDataRequestPtr, false);
        FormatDataRequest formatDataRequestFunc = GetFunction<FormatDataRequest>(CliprdrFunctions.ClientFormatDataRequest);

        try
        {
            // Any nonzero return code from native code becomes a ChannelException, so callers must
            // catch it.
            uint rc = formatDataRequestFunc(Handle, formatDataRequestPtr);
            if (rc != 0)
            {
                throw new ChannelException(rc);
            }
        }
        finally
        {
            Marshal.FreeHGlobal(formatDataRequestPtr);
        }
    }

    protected abstract ChannelError OnServerFormatDataRequest(CLIPRDR_FORMAT_DATA_REQUEST formatDataRequest);

    protected abstract ChannelError OnServerFormatDataResponse(CLIPRDR_FORMAT_DATA_RESPONSE formatDataResponse);

    #region File Contents

    /// <summary>
    /// Both sides must announce the stream flag. Because ServerCapabilities starts at zero, this
    /// reports false until the server sends its capabilities.
    /// </summary>
    protected bool SupportFileTransfer => ClientCapabilities.HasFlag(GeneralCapabilities.StreamFileclipEnabled) && ServerCapabilities.HasFlag(GeneralCapabilities.StreamFileclipEnabled);

    /// <summary>
    /// Like SupportFileTransfer, this needs the huge-file flag on both the client and the server.
    /// </summary>
    protected bool SupportLargeFiles => ClientCapabilities.HasFlag(GeneralCapabilities.HugeFileSupportEnabled) && ServerCapabilities.HasFlag(GeneralCapabilities.HugeFileSupportEnabled);

    /// <summary>
    /// Copies the response into unmanaged memory, calls the client file-contents-response slot and
    /// frees the buffer. Unlike the other senders it returns the native code instead of throwing.
    /// </summary>
    protected uint SendFileContentsResponse(CLIPRDR_FILE_CONTENTS_RESPONSE fileContentsResponse)
    {
        IntPtr fileContentsResponsePtr = Marshal.AllocHGlobal(Marshal.SizeOf<CLIPRDR_FILE_CONTENTS_RESPONSE>());
        Marshal.StructureToPtr(fileContentsResponse, fileContentsResponsePtr, false);

        FileContentsResponse fileContentsResponseFunc = GetFunction<FileContentsResponse>(CliprdrFunctions.ClientFileContentsResponse);
        uint rc = fileContentsResponseFunc(Handle, fileContentsResponsePtr);
            
        Marshal.FreeHGlobal(fileContentsResponsePtr);

        return rc;
    }

    /// <summary>
    /// Sends a ResponseFail reply that carries only the stream id of the rejected request, so the
    /// server can match the reply to that request.
    /// </summary>
    protected uint SendFileContentsResponseError(uint streamId)
    {
        CLIPRDR_FILE_CONTENTS_RESPONSE fileContentsResponse = new CLIPRDR_FILE_CONTENTS_RESPONSE
        {
            common = new CLIPRDR_HEADER
            {
                msgType = (short)MessageType.CB_FILECONTENTS_RESPONSE,
                msgFlags = (short)MessageFlags.ResponseFail,
            },
            streamId = streamId,
        };
        return SendFileContentsResponse(fileContentsResponse);
    }
    /// <summary>
    /// Sends a file contents request to the server the same way and returns the native code
    /// unchanged. Nonzero means failure.
    /// </summary>
    internal uint SendFileContentsRequest(CLIPRDR_FILE_CONTENTS_REQUEST fileContentsRequest)
    {
        IntPtr fileContentsRequestPtr = Marshal.AllocHGlobal(Marshal.SizeOf<CLIPRDR_FILE_CONTENTS_REQUEST>());
        Marshal.StructureToPtr(fileContentsRequest, fileContentsRequestPtr, false);

        FileContentsRequest fileContentsRequestFunc = GetFunction<FileContentsRequest>(CliprdrFunctions.ClientFileContentsRequest);
        uint rc = fileContentsRequestFunc(Handle, fileContentsRequestPtr);

        Marshal.FreeHGlobal(fileContentsRequestPtr);

        return rc;
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Stores a delegate's function pointer in the native table. The slot index times the pointer
    /// size gives the byte offset; for example, index 3 on a 64-bit process writes at byte 24.
    /// </summary>
    private void AssignCallback<T>(CliprdrFunctions offset, T d)
    {
        IntPtr funcPtr = Marshal.GetFunctionPointerForDelegate(d);
        Marshal.WriteIntPtr(Handle, (int)offset * IntPtr.Size, funcPtr);
    }

    /// <summary>
    /// Reads a function pointer from the same table layout AssignCallback writes to, and wraps it
    /// as a delegate of type T for calling native code.
    /// </summary>
    private T GetFunction<T>(CliprdrFunctions offset)
    {
        IntPtr funcPtr = Marshal.ReadIntPtr(Handle, (int)offset * IntPtr.Size);
        return Marshal.GetDelegateForFunctionPointer<T>(funcPtr);
    }

    /// <summary>
    /// Shared by all instances and only changed through Interlocked.Increment in the constructor.
    /// </summary>
    static int sessionId;

    /// <summary>
    /// Set only when a general capability set is found in the server capabilities. OnMonitorReady
    /// uses it to decide whether to clear all client capabilities.
    /// </summary>
    bool capabilitiesReceived;

    /// <summary>
    /// Becomes true on the first server format list response. SendFormatList skips the
    /// OnBeforeClientCopy check until then, so the first format list sent after monitor ready
    /// always goes out.
    /// </summary>
    bool ready;

    protected int SessionId { get; private set; }

    #endregion

    #region Client callbacks

    private MonitorReady monitorReady;

    /// <summary>
    /// Keeps only those of the five client flags that the server also announced, then sends one
    /// general capability set. For example, if the client holds 0x000E and the server sent 0x0002,
    /// only 0x0002 is sent.
    /// </summary>
    private void SendClientCapabilities()
    {
        if (!ServerCapabilities.HasFlag(GeneralCapabilities.UseLongFormatNames))
        {
            ClientCapabilities &= ~GeneralCapabilities.UseLongFormatNames;
        }

        if (!ServerCapabilities.HasFlag(GeneralCapabilities.StreamFileclipEnabled))
        {
            ClientCapabilities &= ~GeneralCapabilities.StreamFileclipEnabled;
        }

        if (!ServerCapabilities.HasFlag(GeneralCapabilities.FileclipNoFilePaths))
        {
            ClientCapabilities &= ~GeneralCapabilities.FileclipNoFilePaths;
        }

        if (!ServerCapabilities.HasFlag(GeneralCapabilities.CanLockClipData))
        {
            ClientCapabilities &= ~GeneralCapabilities.CanLockClipData;
        }

        if (!ServerCapabilities.HasFlag(GeneralCapabilities.HugeFileSupportEnabled))
        {
            ClientCapabilities &= ~GeneralCapabilities.HugeFileSupportEnabled;
        }

        // The length 12 counts the 2-byte type, 2-byte length, 4-byte version and 4-byte flags
        // fields of one general capability set.
        CLIPRDR_GENERAL_CAPABILITY_SET generalCapabilitySet = new CLIPRDR_GENERAL_CAPABILITY_SET
        {
            capabilitySetType = (short)CapabilitySetType.CB_CAPSTYPE_GENERAL,
            capabilitySetLength = 12,
            version = (uint)CliprdrCapVersion.CB_CAPS_VERSION_2,
            generalFlags = (uint)(short)ClientCapabilities,
        };

        IntPtr generalCapabilitySetPtr = Marshal.AllocHGlobal(Marshal.SizeOf<CLIPRDR_GENERAL_CAPABILITY_SET>());
        Marshal.StructureToPtr(generalCapabilitySet, generalCapabilitySetPtr, false);

        // The capability list points at the set buffer allocated just above. Both buffers must
        // stay allocated until the native call returns, which is why both are freed in the same
        // finally block.
        CLIPRDR_CAPABILITIES capabilities = new CLIPRDR_CAPABILITIES
        {
            cCapabilitiesSets = 1,
            capabilitySets = generalCapabilitySetPtr
        };

        IntPtr capabilitiesPtr = Marshal.AllocHGlobal(Marshal.SizeOf<CLIPRDR_CAPABILITIES>());
        Marshal.StructureToPtr(capabilities, capabilitiesPtr, false);
        Ffi.Capabilities clientCapabilitiesFunc = GetFunction<Ffi.Capabilities>(CliprdrFunctions.ClientCapabilities);

        try
        {
            uint rc = clientCapabilitiesFunc(Handle, capabilitiesPtr);
            if (rc != 0)
            {
                throw new ChannelException(rc);
            }
        }
        finally
        {
            // Runs on both success and exception, so neither unmanaged buffer leaks when the
            // native call fails.
            Marshal.FreeHGlobal(capabilitiesPtr);
            Marshal.FreeHGlobal(generalCapabilitySetPtr);
        }
    }

    /// <summary>
    /// Native handler for monitor ready. It must send the client capabilities before the subclass
    /// handler runs, because CliprdrImpl sends its format list there.
    /// </summary>
    private uint OnMonitorReady(IntPtr cliprdr, IntPtr pMonitorReady)
    {
        if (!capabilitiesReceived)
        {
            // Disable all capabilities if server does not announce any to be compatible with
            // older versions of Microsoft RDP.
            ClientCapabilities = 0;
        }

        // A failure to send capabilities is logged and its native code is returned to the channel.
        // In that case the subclass handler is not called.
        try
        {
            SendClientCapabilities();
        }
        catch (ChannelException cex)
        {
            WLog_ERR(Tag, $"OnMonitorReady: ({cex})");
            return cex.Rc;
        }

        // The subclass result is passed back to native code as its numeric channel error.
        return (uint)OnMonitorReady();
    }

    #endregion

    #region Server callbacks

    /// <summary>
    /// These fields hold the server-side delegates registered in the constructor. They are never
    /// reassigned, so the pointers in the native table stay valid for the life of the instance.
    /// </summary>
    private Ffi.Capabilities serverCapabilities;

    private Ffi.FormatList serverFormatList;

    private Ffi.FormatListResponse serverFormatListResponse;

    private Ffi.LockClipboardData serverLockClipboardData;

    private Ffi.UnlockClipboardData serverUnlockClipboardData;

    private Ffi.FormatDataRequest serverFormatDataRequest;

    private Ffi.FormatDataResponse serverFormatDataResponse;

    private Ffi.FileContentsRequest serverFileContentsRequest;

    private Ffi.FileContentsResponse serverFileContentsResponse;

    /// <summary>
    /// Set only by OnServerCapabilities. Only the low 16 bits of the server flags are kept, because
    /// the enum is short-based.
    /// </summary>
    protected GeneralCapabilities ServerCapabilities { get; private set; }

    /// <summary>
    /// Walks the packed capability sets. Each set starts with a 2-byte type and a 2-byte length,
    /// and sets that are not general are skipped by adding their length to the read position.
    /// </summary>
    private uint OnServerCapabilities(IntPtr cliprdr, IntPtr pCapabilities)
    {
        CLIPRDR_CAPABILITIES capabilities = Marshal.PtrToStructure<CLIPRDR_CAPABILITIES>(pCapabilities);

        int capabilitySetPos = 0;
        // If the server sends zero sets, the loop does not run, capabilitiesReceived stays false
        // and OnMonitorReady later clears all client capabilities.
        for (int i = 0; i < capabilities.cCapabilitiesSets; i++)
        {
            int currentPos = capabilitySetPos;

            // currentPos restarts from capabilitySetPos for each set, so a general set is read
            // from its own start whatever the sets before it contained.
            short capabilitySetType = Marshal.ReadInt16(capabilities.capabilitySets, currentPos);
            currentPos += Marshal.SizeOf<short>();

            short capabilitySetLength = Marshal.ReadInt16(capabilities.capabilitySets, currentPos);
            currentPos += Marshal.SizeOf<short>();

            // The version field is read only to move past it. Only generalFlags affects state.
            if (capabilitySetType == (short)CapabilitySetType.CB_CAPSTYPE_GENERAL)
            {
                int version = Marshal.ReadInt32(capabilities.capabilitySets, currentPos);
                currentPos += Marshal.SizeOf<int>();

                uint generalFlags = (uint)Marshal.ReadInt32(capabilities.capabilitySets, currentPos);
                currentPos += Marshal.SizeOf<int>();

                // The cast keeps the low 16 bits. For example, generalFlags 0x0000001E becomes
                // UseLongFormatNames, StreamFileclipEnabled, FileclipNoFilePaths and
                // CanLockClipData.
                ServerCapabilities = (GeneralCapabilities)(short)generalFlags;
                capabilitiesReceived = true;

                // There can only be one CB_CAPSTYPE_GENERAL.
                break;
            }

            // Only sets that are not general reach this line, because the general branch leaves
            // the loop with break.
            capabilitySetPos += capabilitySetLength;
        }

        return 0; // CHANNEL_RC_OK;
    }

    /// <summary>
    /// By default a file contents request is accepted without sending a response. Subclasses that
    /// support file transfer override this handler.
    /// </summary>
    protected virtual ChannelError OnServerFileContentsRequest(CLIPRDR_FILE_CONTENTS_REQUEST fileContentsRequest)
    {
        return ChannelError.Ok;
    }

    protected virtual ChannelError OnServerFileContentsResponse(CLIPRDR_FILE_CONTENTS_RESPONSE fileContentsResponse)
    {
        return ChannelError.Ok;
    }

    /// <summary>
    /// Native handler for a server format list. The OnBeforeServerCopy hook can veto it, and
    /// otherwise the marshalled list goes to the subclass.
    /// </summary>
    private uint OnServerFormatList(IntPtr cliprdr, IntPtr pFormatList)
    {
        // With no subscriber the whole expression is false and the list is processed. If a handler
        // returns false the list is ignored while OK is still returned. With several handlers,
        // only the last handler's return value counts.
        if (!OnBeforeServerCopy?.Invoke() ?? false)
        {
            return 0; // CHANNEL_RC_OK;
        }

        CLIPRDR_FORMAT_LIST formatList = Marshal.PtrToStructure<CLIPRDR_FORMAT_LIST>(pFormatList);

        OnServerFormatList(formatList);

        return 0; // CHANNEL_RC_OK;
    }

    protected virtual void OnServerFormatListResponse(MessageFlags flags) { }

    /// <summary>
    /// Passes the server's OK or FAIL flags to the overridable hook, then marks the channel ready
    /// on the first response of either kind.
    /// </summary>
    private uint OnServerFormatListResponse(IntPtr cliprdr, IntPtr pFormatListResponse)
    {
        CLIPRDR_FORMAT_LIST_RESPONSE formatListResponse = Marshal.PtrToStructure<CLIPRDR_FORMAT_LIST_RESPONSE>(pFormatListResponse);

        OnServerFormatListResponse((MessageFlags)formatListResponse.common.msgFlags);

        if (!ready)
        {
            ready = true;
        }

        return 0; // CHANNEL_RC_OK;
    }

    /// <summary>
    /// Replies to a server format list with ResponseOk or ResponseFail, and throws ChannelException
    /// on a nonzero native code.
    /// </summary>
    protected internal void SendFormatListResponse(bool ok)
    {
        CLIPRDR_FORMAT_LIST_RESPONSE formatListResponse = new CLIPRDR_FORMAT_LIST_RESPONSE
        {
            common = new CLIPRDR_HEADER
            {
                msgType = (short)MessageType.CB_FORMAT_LIST_RESPONSE,
                msgFlags = (short)(ok ? MessageFlags.ResponseOk : MessageFlags.ResponseFail),
            },
        };

        // Convert structure to IntPtr.
        IntPtr formatListResponsePtr = Marshal.AllocHGlobal(Marshal.SizeOf<CLIPRDR_FORMAT_LIST_RESPONSE>());
        Marshal.StructureToPtr(formatListResponse, formatListResponsePtr, false);
        FormatListResponse formatListResponseFunc = GetFunction<FormatListResponse>(CliprdrFunctions.ClientFormatListResponse);

        try
        {
            uint rc = formatListResponseFunc(Handle, formatListResponsePtr);
            if (rc != 0)
            {
                throw new ChannelException(rc);
            }
        }
        finally
        {
            Marshal.FreeHGlobal(formatListResponsePtr);
        }
    }

    /// <summary>
    /// Builds the native format list from the ids and sends it. The name lookup supplies name
    /// pointers for registered formats.
    /// </summary>
    protected void SendFormatList(IEnumerable<uint> formats, Func<uint, nint> formatNameLookup)
    {
        // Before the first format list response the copy hook is not asked, so the initial
        // announcement during the handshake cannot be vetoed.
        if (ready)
        {
            if (!OnBeforeClientCopy?.Invoke() ?? false)
            {
                return;
            }
        }

        // formats is enumerated twice, once here to size the buffer and once in the loop. It must
        // yield the same items both times, or the loop can write past the buffer.
        var count = formats.Count();
        var formatsNative = new CLIPRDR_FORMAT[count];

        // Allocates a buffer with sufficient size for CLIPRDR_FORMAT[]
        IntPtr pFormats = Marshal.AllocHGlobal(Marshal.SizeOf<CLIPRDR_FORMAT>() * count);

        // Each entry is filled in the managed array and also copied into its place in the
        // unmanaged block, so the name copies can be found again in the finally block.
        int i = 0;
        foreach (var format in formats)
        {
            formatsNative[i].formatId = format;
            var formatNamePtr = formatNameLookup(format);

            // Only ids above CF_MAX that have a nonzero name pointer carry a name copy. Predefined
            // formats are sent by id alone.
            if (format > (uint)KnownClipboardFormats.CF_MAX && formatNamePtr != IntPtr.Zero)
            {
                formatsNative[i].formatName = formatNamePtr.Strdup();
            }

            // Offset of entry i, for example 2 × the size of CLIPRDR_FORMAT for the third format.
            var pFormat = IntPtr.Add(pFormats, i * Marshal.SizeOf<CLIPRDR_FORMAT>());
            Marshal.StructureToPtr(formatsNative[i], pFormat, false);
            i += 1;
        }

        // An empty formats sequence gives numFormats 0 and a zero-size formats buffer.
        var formatList = new CLIPRDR_FORMAT_LIST
        {
            common = new CLIPRDR_HEADER
            {
                msgType = (short)MessageType.CB_FORMAT_LIST,
                msgFlags = 0,
            },
            numFormats = (uint)count,
            formats = pFormats,
        };

        IntPtr pFormatList = Marshal.AllocHGlobal(Marshal.SizeOf(formatList));
        Marshal.StructureToPtr(formatList, pFormatList, false);

        FormatList formatListFunc = GetFunction<Ffi.FormatList>(CliprdrFunctions.ClientFormatList);

        try
        {
            uint rc = formatListFunc(Handle, pFormatList);
            if (rc != 0)
            {
                throw new ChannelException(rc);
            }
        }
        finally
        {
            // Releases the entry block, the list header and every duplicated name even when the
            // native call throws, and sets freed names to zero.
            Marshal.FreeHGlobal(pFormats);
            Marshal.FreeHGlobal(pFormatList);
            for (int j = 0; j < formatsNative.Length; j++)
            {
                if (formatsNative[j].formatName != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(formatsNative[j].formatName);
                    formatsNative[j].formatName = IntPtr.Zero;
                }
            }
        }
    }

    /// <summary>
    /// Lock and unlock messages are acknowledged with OK and otherwise ignored.
    /// </summary>
    private uint OnServerLockClipboardData(IntPtr cliprdr, IntPtr pLockClipboardData)
    {
        return 0; // CHANNEL_RC_OK;
    }

    private uint OnServerUnlockClipboardData(IntPtr cliprdr, IntPtr pUnlockClipboardData)
    {
        return 0; // CHANNEL_RC_OK;
    }

    /// <summary>
    /// A null channel or request pointer is logged and answered with a failure response, because
    /// SendFormatDataResponse flags a zero pointer as ResponseFail. The subclass is not called in
    /// that case.
    /// </summary>
    private uint OnServerFormatDataRequest(IntPtr cliprdr, IntPtr pFormatDataRequest)
    {
        if (cliprdr == IntPtr.Zero || pFormatDataRequest == IntPtr.Zero)
        {
            WLog_ERR(Tag, $"Invalid handle");
            return SendFormatDataResponse(IntPtr.Zero, 0);
        }

        CLIPRDR_FORMAT_DATA_REQUEST formatDataRequest = Marshal.PtrToStructure<CLIPRDR_FORMAT_DATA_REQUEST>(pFormatDataRequest);
        return (uint)OnServerFormatDataRequest(formatDataRequest);
    }

    /// <summary>
    /// Sends clipboard data back to the server and returns the native code. It does not throw.
    /// </summary>
    protected uint SendFormatDataResponse(IntPtr pData, uint size)
    {
        // Data counts as present only when the pointer is nonzero and size is above zero. For
        // example, size 0 with a valid pointer is still sent as ResponseFail.
        uint msgFlags = pData != IntPtr.Zero && size > 0 ? (uint)MessageFlags.ResponseOk : (uint)MessageFlags.ResponseFail;

        CLIPRDR_FORMAT_DATA_RESPONSE formatDataResponse = new CLIPRDR_FORMAT_DATA_RESPONSE
        {
            common = new CLIPRDR_HEADER
            {
                msgFlags = (short)msgFlags,
                dataLen = size,
            },
            requestedFormatData = pData,
        };
        IntPtr formatDataResponsePtr = Marshal.AllocHGlobal(Marshal.SizeOf<CLIPRDR_FORMAT_DATA_RESPONSE>());
        Marshal.StructureToPtr(formatDataResponse, formatDataResponsePtr, false);

        var formatDataResponseFunc = GetFunction<Ffi.FormatDataResponse>(CliprdrFunctions.ClientFormatDataResponse);
        var rc = formatDataResponseFunc(Handle, formatDataResponsePtr);
        Marshal.FreeHGlobal(formatDataResponsePtr);

        return rc;
    }

    /// <summary>
    /// Copies the native response into a managed struct and passes the subclass result back as the
    /// return code.
    /// </summary>
    private uint OnServerFormatDataResponse(IntPtr cliprdr, IntPtr pFormatDataResponse)
    {
        CLIPRDR_FORMAT_DATA_RESPONSE formatDataResponse = Marshal.PtrToStructure<CLIPRDR_FORMAT_DATA_RESPONSE>(pFormatDataResponse);
        return (uint)OnServerFormatDataResponse(formatDataResponse);
    }

    /// <summary>
    /// Rejects requests that set both the Size and Range flags with an error response for that
    /// stream, and passes every other request to the overridable handler.
    /// </summary>
    private uint OnServerFileContentsRequest(IntPtr cliprdr, IntPtr pFileContentsRequest)
    {
        CLIPRDR_FILE_CONTENTS_REQUEST fileContentsRequest = Marshal.PtrToStructure<CLIPRDR_FILE_CONTENTS_REQUEST>(pFileContentsRequest);
        // Masking with both flags and comparing with both catches only the case where both are
        // set. Either flag alone passes.
        if ((fileContentsRequest.dwFlags & (uint)(FileContentFlags.Size | FileContentFlags.Range)) == (uint)(FileContentFlags.Size | FileContentFlags.Range))
        {
            WLog_DBG(Tag, "Invalid CLIPRDR_FILE_CONTENTS_REQUEST.dwFlags");
            return SendFileContentsResponseError(fileContentsRequest.streamId);
        }

        return (uint)OnServerFileContentsRequest(fileContentsRequest);
    }

    /// <summary>
    /// Marshals the server's file contents reply and returns the code from the overridable handler,
    /// which accepts it by default.
    /// </summary>
    private uint OnServerFileContentsResponse(IntPtr cliprdr, IntPtr pFileContentsResponse)
    {
        CLIPRDR_FILE_CONTENTS_RESPONSE fileContentsResponse = Marshal.PtrToStructure<CLIPRDR_FILE_CONTENTS_RESPONSE>(pFileContentsResponse);
        return (uint)OnServerFileContentsResponse(fileContentsResponse);
    }

    #endregion

    #region Flags

    /// <summary>
    /// Header flag bits. They are compared and assigned as shorts in the message headers.
    /// </summary>
    [Flags]
    protected enum MessageFlags : short
    {
        ResponseOk = 0x0001,
        ResponseFail = 0x0002,
        AsciiNames = 0x0004,
    }

    /// <summary>
    /// General capability bits. The short base type is why server flags are cast through short when
    /// they are parsed and sent.
    /// </summary>
    [Flags]
    protected enum GeneralCapabilities : short
    {
        UseLongFormatNames = 0x0002,
        StreamFileclipEnabled = 0x0004,
        FileclipNoFilePaths = 0x0008,
        CanLockClipData = 0x0010,
        HugeFileSupportEnabled = 0x0020,
    }

    /// <summary>
    /// Starts with only long format names. The constructor adds file-transfer flags from the
    /// settings, and the handshake may later clear any of them.
    /// </summary>
    GeneralCapabilities clientCapabilities = GeneralCapabilities.UseLongFormatNames;

    /// <summary>
    /// Virtual so that a subclass can supply its own storage. SendClientCapabilities and
    /// OnMonitorReady read and write through this property.
    /// </summary>
    protected virtual GeneralCapabilities ClientCapabilities { get => clientCapabilities; set => clientCapabilities = value; }

    #endregion

    #region Handle

    /// <summary>
    /// Native channel pointer supplied to the constructor. The function table is read from and
    /// written to through it.
    /// </summary>
    IntPtr handle = IntPtr.Zero;

    protected IntPtr Handle => handle;

    #endregion
}
