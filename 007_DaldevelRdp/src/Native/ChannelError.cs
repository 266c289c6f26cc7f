namespace Daldevel.Rdp.Native
{
    public enum ChannelError : uint
    {
        Ok = NativeRdp.Ffi.CHANNEL_RC_OK,
        AlreadyInitialized = NativeRdp.Ffi.CHANNEL_RC_ALREADY_INITIALIZED,
        NotInitialized = NativeRdp.Ffi.CHANNEL_RC_NOT_INITIALIZED,
        AlreadyConnected = NativeRdp.Ffi.CHANNEL_RC_ALREADY_CONNECTED,
        NotConnected = NativeRdp.Ffi.CHANNEL_RC_NOT_CONNECTED,
        TooManyChannels = NativeRdp.Ffi.CHANNEL_RC_TOO_MANY_CHANNELS,
        BadChannel = NativeRdp.Ffi.CHANNEL_RC_BAD_CHANNEL,
        BadChannelHandle = NativeRdp.Ffi.CHANNEL_RC_BAD_CHANNEL_HANDLE,
        NoBuffer = NativeRdp.Ffi.CHANNEL_RC_NO_BUFFER,
        BadInitHandle = NativeRdp.Ffi.CHANNEL_RC_BAD_INIT_HANDLE,
        NotOpen = NativeRdp.Ffi.CHANNEL_RC_NOT_OPEN,
        BadProc = NativeRdp.Ffi.CHANNEL_RC_BAD_PROC,
        NoMemory = NativeRdp.Ffi.CHANNEL_RC_NO_MEMORY,
        UnknownChannelName = NativeRdp.Ffi.CHANNEL_RC_UNKNOWN_CHANNEL_NAME,
        AlreadyOpen = NativeRdp.Ffi.CHANNEL_RC_ALREADY_OPEN,
        NotInVirtualChannelEntry = NativeRdp.Ffi.CHANNEL_RC_NOT_IN_VIRTUALCHANNELENTRY,
        NullData = NativeRdp.Ffi.CHANNEL_RC_NULL_DATA,
        ZeroLength = NativeRdp.Ffi.CHANNEL_RC_ZERO_LENGTH,
        InvalidInstance = NativeRdp.Ffi.CHANNEL_RC_INVALID_INSTANCE,
        UnsupportedVersion = NativeRdp.Ffi.CHANNEL_RC_UNSUPPORTED_VERSION,
        InitializationError = NativeRdp.Ffi.CHANNEL_RC_INITIALIZATION_ERROR,
    }
}
