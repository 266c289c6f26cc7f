/*
 * Holds the settings for the "nowproto" and audio features, and wraps a native channel block as a
 * dynamic virtual channel. The block at Handle is a table of function pointers whose slot is
 * picked by a NowProtoFunctions value times the pointer size. The constructor stores a managed
 * Read callback in one slot, and Write calls whatever native function sits in another. Incoming
 * data is handed to every OnRead subscriber.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Daldevel.Rdp.Native;

public class NowProtoSettings
{
	internal string[]? Config {
		get {
			// Returns a new one-element array on every call, whatever EnableChannel and PipeName
			// hold.
			return new[] { "nowproto" };
		}
	}
	
	public Boolean EnableChannel { get; }
    public String PipeName { get; }

    public NowProtoSettings(Boolean enable, String? pipeName)
    {
        EnableChannel = enable;
		PipeName = pipeName;
    }
    
    /// <summary>
    /// Leaves the channel disabled and PipeName null.
    /// </summary>
    public NowProtoSettings() : this(false, null)
    {
        
    }
}

public class AudioSettings
{
	public NativeRdp.AudioQuality AudioQuality { get; set; } = NativeRdp.AudioQuality.High;
	public UInt16 AudioFormat { get; set; } = 0;
	public String AudioSubSystem { get; set; } = String.Empty;
	public NativeRdp.AudioMode AudioMode { get; set; }
	public Boolean RedirectCapture { get; set; }
}

internal class NowProto : IDvcRxChannel
{
    internal const string NOWPROTO_DVC_CHANNEL_NAME = "Daldevel::Now::Agent";
    private const string Tag = "NowProtoChannel";

    internal NowProto(IntPtr nowProto)
    {
        Handle = nowProto;

        // keep track of managed -> native methods to keep the reference alive as long as the channel is alive
        read = Read;

        AssignCallback(NowProtoFunctions.Read, read);
    }

    public event IDvcRxChannel.ReadEventHandler? OnRead;

    private IntPtr Handle { get; }
    private readonly NativeRdp.Ffi.Read read;

    public void Write(IntPtr data, int size)
    {
        // Reads the write pointer from the table on each call, so a slot replaced on the native
        // side is picked up; a nonzero result is thrown as a ChannelException.
        var result = GetFunction<NativeRdp.Ffi.Write>(NowProtoFunctions.Write)(Handle, data, size);
        if (result != 0) {
            throw new ChannelException(result);
        }
    }

    /// <summary>
    /// Each handler returns a task, and .Result blocks the native calling thread until every
    /// handler has finished. Non-Ok results are only logged, and 0 is always returned, so the
    /// native side never sees a handler failure.
    /// </summary>
    private UInt32 Read(IntPtr agent, IntPtr data, nuint size)
    {
        if (OnRead == null) {
            return 0;
        }

        // We do this seemingly convoluted mayhem to call all event handlers

        var eventResult = Task.WhenAll(OnRead.GetInvocationList().Cast<IDvcRxChannel.ReadEventHandler>()
            .Select(handler => handler(this, data, size))).Result;
        
        // Still return ok to ignore the failed event attempts

        if (eventResult.Any(x => x != ChannelError.Ok)) {
            NativeRdp.WLog_WARN(Tag, "Read event handler returned non-zero result");
        }
        
        return 0;
    }

    private void AssignCallback<T>(NowProtoFunctions offset, T d)
    {
        var functionPointer = Marshal.GetFunctionPointerForDelegate(d);
        // The byte offset is the slot index times the pointer size; for example, slot 2 on a
        // 64-bit process is written at byte 16.
        Marshal.WriteIntPtr(Handle, (int)offset * IntPtr.Size, functionPointer);
    }

    private T GetFunction<T>(NowProtoFunctions offset)
    {
        return Marshal.GetDelegateForFunctionPointer<T>(Marshal.ReadIntPtr(Handle, (int)offset * IntPtr.Size));
    }
}
