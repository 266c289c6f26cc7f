/*
 * Declares the managed-to-native boundary of the RDP client: constants that mirror the native
 * headers and static extern entry points into the DaldevelRdp library. Almost every call takes the
 * opaque instance handle from CreateInstance as its first argument. Session options are written
 * through the Set* calls, and managed delegates are handed over through the SetOn* calls for
 * native code to call back. Text crosses as IntPtr or byte arrays, so callers do their own string
 * marshalling and own that memory. Generic settings go through the freerdp_settings_* accessors by
 * numeric key, and numeric error codes are turned into text by the Error handling group.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Rdp.Native
{
    public unsafe partial class NativeRdp
    {
        /// <summary>
        /// Holds no state, only constants and extern signatures. Because the class is internal, its
        /// public members can still only be reached from this assembly. Renaming a C# method is
        /// harmless, but each EntryPoint string, or the method name where none is given, must match
        /// a native export exactly or the call fails at runtime with EntryPointNotFoundException.
        /// </summary>
        internal static partial class Ffi
        {
            #region Macros

            /// <summary>
            /// Single-bit touch event kinds passed as the flags of HandleTouch. DOWN, UP and MOTION
            /// occupy separate bits, so exactly one of them should be set per event.
            /// </summary>
            internal const uint FREERDP_TOUCH_DOWN = 0x00000001;
            internal const uint FREERDP_TOUCH_UP = 0x00000002;
            internal const uint FREERDP_TOUCH_MOTION = 0x00000004;

            /// <summary>
            /// An extra bit that is OR-ed onto an event kind rather than used alone. For example, a
            /// press that reports pressure passes FREERDP_TOUCH_DOWN | FREERDP_TOUCH_HAS_PRESSURE =
            /// 0x11.
            /// </summary>
            internal const uint FREERDP_TOUCH_HAS_PRESSURE = 0x00000010;

            #endregion
            #region RdpKeyboardLayout

            /// <summary>
            /// Bit mask values for the types argument of freerdp_keyboard_get_layouts. They can be
            /// combined: STANDARD | VARIANT = 0x3 asks for both kinds in one list.
            /// </summary>
            internal const uint RDP_KEYBOARD_LAYOUT_TYPE_STANDARD = 0x00000001;
            internal const uint RDP_KEYBOARD_LAYOUT_TYPE_VARIANT = 0x00000002;
            internal const uint RDP_KEYBOARD_LAYOUT_TYPE_IME = 0x00000004;

            #endregion
            #region Constants

            /// <summary>
            /// Virtual channel result codes numbered 0 through 20, where only CHANNEL_RC_OK (0)
            /// means success. Any other value should be treated as a failure.
            /// </summary>
            internal const uint CHANNEL_RC_OK = 0;
            internal const uint CHANNEL_RC_ALREADY_INITIALIZED = 1;
            internal const uint CHANNEL_RC_NOT_INITIALIZED = 2;
            internal const uint CHANNEL_RC_ALREADY_CONNECTED = 3;
            internal const uint CHANNEL_RC_NOT_CONNECTED = 4;
            internal const uint CHANNEL_RC_TOO_MANY_CHANNELS = 5;
            internal const uint CHANNEL_RC_BAD_CHANNEL = 6;
            internal const uint CHANNEL_RC_BAD_CHANNEL_HANDLE = 7;
            internal const uint CHANNEL_RC_NO_BUFFER = 8;
            internal const uint CHANNEL_RC_BAD_INIT_HANDLE = 9;
            internal const uint CHANNEL_RC_NOT_OPEN = 10;
            internal const uint CHANNEL_RC_BAD_PROC = 11;
            internal const uint CHANNEL_RC_NO_MEMORY = 12;
            internal const uint CHANNEL_RC_UNKNOWN_CHANNEL_NAME = 13;
            internal const uint CHANNEL_RC_ALREADY_OPEN = 14;
            internal const uint CHANNEL_RC_NOT_IN_VIRTUALCHANNELENTRY = 15;
            internal const uint CHANNEL_RC_NULL_DATA = 16;
            internal const uint CHANNEL_RC_ZERO_LENGTH = 17;
            internal const uint CHANNEL_RC_INVALID_INSTANCE = 18;
            internal const uint CHANNEL_RC_UNSUPPORTED_VERSION = 19;
            internal const uint CHANNEL_RC_INITIALIZATION_ERROR = 20;

            #endregion

            #region CliprdrClientFormatList

            /// <summary>
            /// Predefined clipboard format IDs as used in clipboard format lists. They sit beside
            /// the CB_* message constants below.
            /// </summary>
            public const uint CF_RAW         = 0x00000000;
            public const uint CF_TEXT        = 0x00000001;
            public const uint CF_BITMAP      = 0x00000002;
            public const uint CF_METAFILEPICT = 0x00000003;
            public const uint CF_SYLK        = 0x00000004;
            public const uint CF_DIF         = 0x00000005;
            public const uint CF_TIFF        = 0x00000006;
            public const uint CF_OEMTEXT     = 0x00000007;
            public const uint CF_DIB         = 0x00000008;
            public const uint CF_PALETTE     = 0x00000009;
            public const uint CF_PENDATA     = 0x0000000A;
            public const uint CF_RIFF        = 0x0000000B;
            public const uint CF_WAVE        = 0x0000000C;
            public const uint CF_UNICODETEXT = 0x0000000D;
            public const uint CF_ENHMETAFILE = 0x0000000E;
            public const uint CF_HDROP       = 0x0000000F;
            public const uint CF_LOCALE      = 0x00000010;
            public const uint CF_DIBV5       = 0x00000011;
            /// <summary>
            /// One above the last predefined ID (CF_DIBV5 = 0x11), so the predefined formats are
            /// exactly the IDs below CF_MAX.
            /// </summary>
            public const uint CF_MAX         = 0x00000012;

            #endregion

            #region CLIPRDR_MSG_TYPE

            /// <summary>
            /// Clipboard PDU message types, declared as short to match the 16-bit msgType header
            /// field.
            /// </summary>
            internal const short CB_MONITOR_READY = 0x0001;
            internal const short CB_FORMAT_LIST = 0x0002;
            internal const short CB_FORMAT_LIST_RESPONSE = 0x0003;
            internal const short CB_FORMAT_DATA_REQUEST = 0x0004;
            internal const short CB_FORMAT_DATA_RESPONSE = 0x0005;
            internal const short CB_TEMP_DIRECTORY = 0x0006;
            internal const short CB_CLIP_CAPS = 0x0007;
            internal const short CB_FILECONTENTS_REQUEST = 0x0008;
            internal const short CB_FILECONTENTS_RESPONSE = 0x0009;
            internal const short CB_LOCK_CLIPDATA = 0x000A;
            internal const short CB_UNLOCK_CLIPDATA = 0x000B;

            #endregion
            #region Message Status Codes

            /// <summary>
            /// Values for the 16-bit msgFlags header field. OK and FAIL mark a response's outcome,
            /// and CB_ASCII_NAMES marks format names sent as ASCII.
            /// </summary>
            internal const short CB_RESPONSE_OK = 0x0001;
            internal const short CB_RESPONSE_FAIL = 0x0002;
            internal const short CB_ASCII_NAMES = 0x0004;

            #endregion
            #region CliprdrClipCaps

            /// <summary>
            /// Capability set type and length for the general clipboard capability set.
            /// </summary>
            public const short CB_CAPSTYPE_GENERAL = 0x0001;
            /// <summary>
            /// The 12 bytes are capabilitySetType (2) + lengthCapability (2) + version (4) +
            /// generalFlags (4).
            /// </summary>
            public const short CB_CAPSTYPE_GENERAL_LEN = 0x000C;

            /// <summary>
            /// Capability version numbers. The hex literals fit in short, so the declared type is
            /// enough to hold them.
            /// </summary>
            public const short CB_CAPS_VERSION_1 = 0x00000001;
            public const short CB_CAPS_VERSION_2 = 0x00000002;

            /// <summary>
            /// Bits of the general capability flags, which are OR-ed together. Advertising long
            /// format names and file streaming, for example, gives 0x02 | 0x04 = 0x06.
            /// </summary>
            internal const short CB_USE_LONG_FORMAT_NAMES = 0x00000002;
            internal const short CB_STREAM_FILECLIP_ENABLED = 0x00000004;
            internal const short CB_FILECLIP_NO_FILE_PATHS = 0x00000008;
            internal const short CB_CAN_LOCK_CLIPDATA = 0x00000010;
            internal const short CB_HUGE_FILE_SUPPORT_ENABLED = 0x00000020;

            #endregion
            #region CliprdrServerFileContentsRequest

            /// <summary>
            /// Request kinds for a file contents request. SIZE asks for a file's size and RANGE
            /// asks for a span of its bytes.
            /// </summary>
            public const short FILECONTENTS_SIZE = 0x0001;
            public const short FILECONTENTS_RANGE = 0x0002;

            #endregion
            #region FILEDESCRIPTOR

            /// <summary>
            /// Bits saying which file descriptor fields are valid. A descriptor carrying
            /// attributes, size and write time sets 0x04 | 0x40 | 0x20 = 0x64.
            /// </summary>
            public const uint FD_ATTRIBUTES = 0x00000004;
            public const uint FD_FILESIZE = 0x00000040;
            public const uint FD_WRITESTIME = 0x00000020;
            public const uint FD_SHOWPROGRESSUI = 0x00004000;

            /// <summary>
            /// File attribute bits that can be combined, for example READONLY | HIDDEN = 0x3.
            /// </summary>
            public const uint FILE_ATTRIBUTE_READONLY = 0x00000001;
            public const uint FILE_ATTRIBUTE_HIDDEN = 0x00000002;
            public const uint FILE_ATTRIBUTE_SYSTEM = 0x00000004;
            /// <summary>
            /// Set for folders, so a descriptor with this bit describes a directory entry rather
            /// than file data.
            /// </summary>
            public const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
            public const uint FILE_ATTRIBUTE_ARCHIVE = 0x00000020;
            /// <summary>
            /// FILE_ATTRIBUTE_NORMAL only has meaning when no other attribute bit is set.
            /// </summary>
            public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

            #endregion
            #region Pointer codecs 

            /// <summary>
            /// Compression identifiers from a bitmap info header, used for pointer images. BI_RGB
            /// (0) means uncompressed.
            /// </summary>
            internal const uint BI_RGB = 0x0000;
            internal const uint BI_RLE8 = 0x0001;
            internal const uint BI_RLE4 = 0x0002;
            internal const uint BI_BITFIELDS = 0x0003;
            internal const uint BI_JPEG = 0x0004;
            internal const uint BI_PNG = 0x0005;

            #endregion


            /// <summary>
            /// Releases memory through the C runtime allocator from the system C library. It is
            /// only suitable for pointers the native side allocated with that allocator.
            /// </summary>
            [DllImport("libc")]
            internal static extern void free(IntPtr ptr);

            /// <summary>
            /// pLength receives the byte count of the DER data at the returned pointer, typed
            /// UIntPtr to match a native size_t. Without it the buffer's length cannot be known.
            /// </summary>
            [DllImport("DaldevelRdp")]
            internal static extern IntPtr freerdp_certificate_get_der(IntPtr cert, out UIntPtr pLength);

            /// <summary>
            /// MarshalAs(I1) marshals the return as one byte. Without it .NET expects a 4-byte BOOL
            /// and could read a wrong value from a one-byte native boolean. The same attribute
            /// appears on every bool return and parameter below.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_check_event_handles")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool CheckEventHandles(IntPtr instance, IntPtr buffer);

            /// <summary>
            /// The delegate is turned into a native function pointer. The managed side must keep a
            /// reference to it for as long as native code may log, or the garbage collector may
            /// reclaim it and a later callback would crash. wlogLevel is a WLog level, from TRACE =
            /// 0 up to OFF = 6.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_configure_log_callback")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ConfigureLogCallback(int wlogLevel, LogCallback fn);

            /// <summary>
            /// logPath and logName are caller-allocated native strings that must stay valid for the
            /// duration of the call.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_configure_log_file")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ConfigureLogFile(int wlogLevel, IntPtr logPath, IntPtr logName);

            /// <summary>
            /// Byte arrays are pinned for the call and passed as pointers to their first element.
            /// The caller therefore does its own text encoding, including any terminating zero the
            /// native side reads up to.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_print_message")]
            public static extern void PrintMessage(Byte[] tag, int level, uint line, Byte[] file, Byte[] function, Byte[] message);

            /// <summary>
            /// Returns a native string pointer, read with a Marshal.PtrToString* call.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "freerdp_get_build_config")]
            public static extern IntPtr GetBuildConfig();

            /// <summary>
            /// Returns false when the connection attempt fails. GetLastError can then be read on
            /// the same instance to get the numeric cause.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_connect")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool Connect(IntPtr instance);

            /// <summary>
            /// Takes the same instance as Connect and reports by its return value whether the abort
            /// request succeeded.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_abort_connect")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool AbortConnect(IntPtr instance);

            /// <summary>
            /// Produces the opaque handle that is the instance argument for every per-session call
            /// in this class.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_new")]
            public static extern IntPtr CreateInstance();

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_disconnect")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool Disconnect(IntPtr instance);

            /// <summary>
            /// Receives the handle from CreateInstance. The handle should not be passed to any
            /// other call afterwards.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_free")]
            public static extern void FreeInstance(IntPtr instance);

            /// <summary>
            /// The returned code is the input to GetLastErrorName, GetLastErrorString and
            /// GetLastErrorCategory.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_get_last_error")]
            public static extern uint GetLastError(IntPtr instance);

            /// <summary>
            /// Reports the NLA SSPI status as an unsigned 32-bit value. GetSecurityStatusString
            /// takes an Int64 status code to describe such values.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_get_nla_sspi_error")]
            public static extern uint GetLastNlaSspiError(IntPtr instance);

            /// <summary>
            /// The returned pointer is the settings argument for the freerdp_settings_* getters and
            /// setters further down.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_get_settings")]
            public static extern IntPtr GetSettings(IntPtr instance);

            /// <summary>
            /// name and path are both caller-allocated native strings.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_redirect_drive")]
            public static extern void RedirectDrive(IntPtr instance, IntPtr name, IntPtr path);

            /// <summary>
            /// This overload is chosen when a string and a length are passed. With no CharSet set,
            /// string marshalling defaults to Ansi, which on macOS means UTF-8. length travels
            /// separately from the string.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_send_clipboard_data")]
            public static extern void SendClipboard(IntPtr instance, string text, int length);

            /// <summary>
            /// Same C# name, different native export. Overload resolution picks this one when a
            /// single IntPtr to already-marshalled text is passed.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_send_clipboard_text")]
            public static extern void SendClipboard(IntPtr instance, IntPtr text);
            
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_send_cursor_event")]
            public static extern void SendCursorEvent(IntPtr instance, int x, int y, int flags);

            /// <summary>
            /// Has the same signature as SendCursorEvent but calls a different export, so the
            /// method name alone decides which native function runs.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_send_cursor_event_ex")]
            public static extern void SendCursorEventEx(IntPtr instance, int x, int y, int flags);

            /// <summary>
            /// toggleStates carries the lock-key states as bits in a 16-bit value.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_input_send_focus_in_event")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SendFocusInEvent(IntPtr instance, short toggleStates);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_send_scancode")]
            public static extern void SendScanCode(IntPtr instance, int flags, uint scancode);

            /// <summary>
            /// flags carries lock-key states as bits. The native result is returned as a one-byte
            /// bool.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_input_send_synchronize_event")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SendSynchronizeEvent(IntPtr instance, uint flags);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_send_unicode")]
            public static extern void SendUnicode(IntPtr instance, int unicode);

            /// <summary>
            /// A UInt16 holds one UTF-16 code unit, so a character above U+FFFF has to be sent as
            /// two units, each with its own down and up call.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_send_unicode_ex")]
            public static extern void SendUnicodeEx(IntPtr instance, UInt16 character, [MarshalAs(UnmanagedType.I1)] bool down);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_send_vkcode")]
            public static extern void SendVirtualKeyCode(IntPtr instance, int keycode, [MarshalAs(UnmanagedType.I1)] bool down);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_initial_buffer")]
            public static extern void SetInitialBuffer(IntPtr instance, IntPtr buffer);

            /// <summary>
            /// This overload takes the desktop width and height together with the credentials. All
            /// text arguments are caller-allocated native strings.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_connection_info")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetConnectionInfo(IntPtr instance, IntPtr hostname, IntPtr username, IntPtr password, IntPtr domain, uint width, uint height, uint color_depth, uint port, int codecLevel);

            /// <summary>
            /// The _ex variant drops width and height. Overload resolution tells the two apart by
            /// parameter count (8 versus 10).
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_connection_info_ex")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetConnectionInfo(IntPtr instance, IntPtr hostname, IntPtr username, IntPtr password, IntPtr domain, uint color_depth, uint port, int codecLevel);

            /// <summary>
            /// Sets the width alone and returns a uint from the native side. SetDesktopHeight does
            /// the same for the height.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_desktop_width")]
            public static extern uint SetDesktopWidth(IntPtr instance, uint desktopWidth);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_desktop_height")]
            public static extern uint SetDesktopHeight(IntPtr instance, uint desktopHeight);

            /// <summary>
            /// Three independent switches, one each for TLS, NLA and standard RDP security. They
            /// are passed as single bytes.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_security_info")]
            public static extern void SetSecurityInfo(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool useTLS, [MarshalAs(UnmanagedType.I1)] bool useNLA, [MarshalAs(UnmanagedType.I1)] bool useRDP);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_client_hostname")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetClientHostname(IntPtr instance, IntPtr clientHostname);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_console_mode")]
            public static extern void SetConsoleMode(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool useConsoleMode, [MarshalAs(UnmanagedType.I1)] bool useRestrictedAdminMode);

            /// <summary>
            /// The bool arguments are positional, so swapping bypassLocal, httpTransport and
            /// rpcTransport would silently change the gateway behavior.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_gateway_settings")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetGatewaySettings(IntPtr instance, IntPtr hostname, uint port, IntPtr username, IntPtr password, IntPtr domain, [MarshalAs(UnmanagedType.I1)] bool bypassLocal, [MarshalAs(UnmanagedType.I1)] bool httpTransport, [MarshalAs(UnmanagedType.I1)] bool rpcTransport);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_hyperv_info")]
            public static extern void SetHyperVInfo(IntPtr instance, IntPtr pcb);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_keyboard_layout")]
            public static extern void SetKeyboardLayout(IntPtr instance, int layoutID);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_load_balance_info")]
            public static extern void SetLoadBalanceInfo(IntPtr instance, IntPtr info);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_redirect_audio")]
            public static extern void SetRedirectAudio(IntPtr instance, int redirectSound, [MarshalAs(UnmanagedType.I1)] bool redirectCapture);

            /// <summary>
            /// Each SetOn* registration below converts a managed delegate into a native function
            /// pointer. The caller must keep every registered delegate reachable for the whole life
            /// of the instance, or a later callback can land on collected memory.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_on_channel_connected")]
            public static extern void SetOnChannelConnected(IntPtr instance, ChannelConnectedCallback fn);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_on_channel_disconnected")]
            public static extern void SetOnChannelDisconnected(IntPtr instance, ChannelDisconnectedCallback fn);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_set_on_authenticate")]
            public static extern void SetOnAuthenticate(IntPtr instance, AuthenticateCallback fn);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_set_on_clipboard_update")]
            public static extern void SetOnClipboardUpdate(IntPtr instance, ClipboardUpdateCallback fn);

            /// <summary>
            /// Registers four cursor callbacks in one call, covering the creation, release,
            /// selection and reset of a pointer.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_set_on_cursor_notifications")]
            public static extern void SetOnCursorNotifications(IntPtr instance, NewCursorCallback newCursor, FreeCursorCallback freeCursor, SetCursorCallback setCursor, DefaultCursorCallback defaultCursor);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_set_on_error")]
            public static extern void SetOnError(IntPtr instance, ErrorCallback fn);

            /// <summary>
            /// Uses the same AuthenticateCallback type as SetOnAuthenticate but registers it
            /// through a separate export for the gateway.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_set_on_gateway_authenticate")]
            public static extern void SetOnGatewayAuthenticate(IntPtr instance, AuthenticateCallback fn);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_on_region_updated")]
            public static extern void SetOnRegionUpdated(IntPtr instance, RegionUpdatedCallback callback);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_on_desktop_size_changed")]
            public static extern void SetOnDesktopSizeChanged(IntPtr instance, DesktopSizeChangedCallback callback);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_set_on_verify_certificate")]
            public static extern void SetOnVerifyCertificate(IntPtr instance, VerifyCertificateCallback fn);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_set_on_verify_x509_certificate")]
            public static extern void SetOnVerifyX509Certificate(IntPtr instance, VerifyX509CertificateCallback fn);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_set_on_logon_error_info")]
            public static extern void SetOnLogonErrorInfo(IntPtr instance, LogonErrorInfoCallback fn);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_set_on_gateway_message")]
            public static extern void SetOnGatewayMessage(IntPtr instance, PresentGatewayMessageCallback fn);

            /// <summary>
            /// Registers the callback for the pre-connect stage. Like the other callbacks, it needs
            /// to be registered before Connect runs in order to take effect for that connection.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_on_pre_connect")]
            public static extern void SetOnPreConnect(IntPtr instance, PreConnectCallback fn);

            /// <summary>
            /// The C# name differs from the exported symbol (set_data_directory). home is a
            /// caller-allocated native string.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_data_directory")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetPaths(IntPtr instance, IntPtr home);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_support_display_control")]
            public static extern void SetSupportDisplayControl(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool supportDisplayControl);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_dynamic_resolution_update")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetDynamicResolutionUpdate(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool dynamicResolutionUpdate);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_network_connection_type")]
            public static extern void SetNetworkConnectionType(IntPtr instance, uint connectionType);

            /// <summary>
            /// Seven positional bools whose order must match the native signature exactly. A
            /// misordered argument compiles fine but toggles the wrong visual option.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_performance_flags")]
            public static extern void SetPerformanceFlags(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool disableWallpaper, [MarshalAs(UnmanagedType.I1)] bool allowFontSmoothing, [MarshalAs(UnmanagedType.I1)] bool allowDesktopComposition, [MarshalAs(UnmanagedType.I1)] bool bitmapCacheEnabled, [MarshalAs(UnmanagedType.I1)] bool disableFullWindowDrag, [MarshalAs(UnmanagedType.I1)] bool disableMenuAnims, [MarshalAs(UnmanagedType.I1)] bool disableThemes);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_audio_quality_mode")]
            public static extern void SetAudioQualityMode(IntPtr instance, UInt16 qualityMode);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_audio_format")]
            public static extern void SetAudioFormat(IntPtr instance, UInt16 formatTag);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_audio_subsystem")]
            public static extern void SetAudioSubSystem(IntPtr instance, IntPtr subsystem);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_redirect_all_drives")]
            public static extern void SetRedirectAllDrives(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool redirect);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_redirect_clipboard")]
            public static extern void SetRedirectClipboard(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool redirectClipboard);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_redirect_home_drive")]
            public static extern void SetRedirectHomeDrive(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool redirect);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_redirect_smartcards")]
            public static extern void SetRedirectSmartCards(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool redirect);

            /// <summary>
            /// Both factors are whole numbers, so fractional scales must be expressed in integer
            /// units before the call.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_scale_factor")]
            public static extern void SetScaleFactor(IntPtr instance, uint desktopScaleFactor, uint deviceScaleFactor);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_smart_sizing")]
            public static extern void SetSmartSizing(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool smartSizing);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_tcpacktimeout")]
            public static extern void SetTcpAckTimeout(IntPtr instance, uint value);

            /// <summary>
            /// A generic by-name setter where both name and value are caller-allocated native
            /// strings. It returns false when the native side rejects the pair.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_value_for_name")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetValueForName(IntPtr instance, IntPtr name, IntPtr value);

            /// <summary>
            /// Reports through a one-byte bool whether the native side wants the session to end.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_shall_disconnect")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ShallDisconnect(IntPtr instance);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_sync_toggle_keys")]
            public static extern void SyncToggleKeys(IntPtr instance);

            /// <summary>
            /// Returns a raw int wait result for the instance, which the caller interprets.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_waitforsingleobject")]
            public static extern int WaitForSingleObject(IntPtr instance);

            /// <summary>
            /// count is passed as a native size_t and should equal p.Length. The native side
            /// receives only the array pointer, so it relies on count to know where the array ends.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_add_dynamic_channel")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool AddDynamicChannel(IntPtr instance, UIntPtr count, IntPtr[] p);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_create_virtual_channels")]
            public static extern int CreateVirtualChannels(IntPtr instance, IntPtr channelNames);

            /// <summary>
            /// message is marshalled as a BSTR, a length-prefixed UTF-16 string that the marshaller
            /// allocates and frees around the call. size is passed separately.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_channel_write")]
            public static extern UInt32 VirtualChannelWrite(IntPtr instance, IntPtr channelName, [MarshalAs(UnmanagedType.BStr)] String message, int size);

            /// <summary>
            /// Returns a UInt32 result. The delegate must stay referenced like the other registered
            /// callbacks.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_channel_set_on_received_data")]
            public static extern UInt32 SetOnChannelReceivedData(IntPtr instance, ChannelReceivedDataCallback callback);

            /// <summary>
            /// Converts between key code spaces. Both functions take and return plain UInt32
            /// values.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_get_scancode_from_vk")]
            public static extern UInt32 GetScanCodeFromVK(UInt32 keycode, UInt32 keyboardType);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_get_vk_from_keycode")]
            public static extern UInt32 GetVKFromKeyCode(UInt32 keycode, UInt32 flags);

            /// <summary>
            /// Despite its C# name, this binds to the csharp_freerdp_send_input export.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_send_input")]
            public static extern void SendKeyEvent(IntPtr instance, int keycode, [MarshalAs(UnmanagedType.I1)] bool down);

            /// <summary>
            /// Returns a one-byte bool for the request carrying the target width and height.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_send_monitor_layout")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SendMonitorLayout(IntPtr instance, UInt32 targetWidth, UInt32 targetHeight);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_alternate_shell")]
            public static extern void SetAlternateShell(IntPtr instance, IntPtr shell);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_shell_working_directory")]
            public static extern void SetShellWorkingDirectory(IntPtr instance, IntPtr directory);

            /// <summary>
            /// Buffers are identified by name, so DestroySharedBuffer must be given the same name
            /// text that was used with CreateSharedBuffer.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_create_shared_buffer")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool CreateSharedBuffer(IntPtr name, int size);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_destroy_shared_buffer")]
            public static extern void DestroySharedBuffer(IntPtr name);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_set_redirect_printers")]
            public static extern void SetRedirectPrinters(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool redirect);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_deallocate")]
            public static extern void Deallocate(IntPtr instance);

            #region Native wrappers

            /// <summary>
            /// Takes only the instance and returns nothing, so any effect shows up only in the
            /// instance's settings.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_performance_flags_split")]
            internal static extern void SplitPerformanceFlags(IntPtr instance);

            /// <summary>
            /// flags is built from the FREERDP_TOUCH_* constants above and finger identifies the
            /// contact point. For example, a moving contact with pressure passes MOTION |
            /// HAS_PRESSURE = 0x14.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_client_handle_touch")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool HandleTouch(IntPtr handle, uint flags, uint finger, uint pressure, int x, int y);

            /// <summary>
            /// Registers deviceId with its maximum pressure. IsPen reports whether an id is
            /// registered, and the HandlePen* calls take the same deviceId.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_register_pen")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool RegisterPen(IntPtr instance, uint flags, int deviceId, double maxPressure);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_is_pen")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool IsPen(IntPtr instance, int deviceId);

            /// <summary>
            /// Acts on all pens of the instance at once, since it takes no deviceId.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_pen_cancel_all")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool PenCancelAll(IntPtr instance);

            /// <summary>
            /// One export exists for every combination of the four optional axes (pressure,
            /// rotation, tilt X, tilt Y): 2^4 = 16 functions, with this one carrying none of them.
            /// Optional arguments always follow x and y in the order pressure, rotation, tiltx,
            /// tilty.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePen(IntPtr instance, uint flags, int deviceId, int x, int y);

            /// <summary>
            /// Pressure is a double, rotation is a uint and tilts are signed ints. These types are
            /// the same in every variant.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_pressure")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenPressure(IntPtr instance, uint flags, int deviceId, int x, int y, double pressure);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_rotation")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenRotation(IntPtr instance, uint flags, int deviceId, int x, int y, uint rotation);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_tiltx")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenTiltX(IntPtr instance, uint flags, int deviceId, int x, int y, int tiltx);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_tilty")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenTiltY(IntPtr instance, uint flags, int deviceId, int x, int y, int tilty);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_pressure_rotation")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenPressureRotation(IntPtr instance, uint flags, int deviceId, int x, int y, double pressure, uint rotation);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_pressure_tiltx")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenPressureTiltX(IntPtr instance, uint flags, int deviceId, int x, int y, double pressure, int tiltx);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_pressure_tilty")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenPressureTiltY(IntPtr instance, uint flags, int deviceId, int x, int y, double pressure, int tilty);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_rotation_tiltx")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenRotationTiltX(IntPtr instance, uint flags, int deviceId, int x, int y, uint rotation, int tiltx);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_rotation_tilty")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenRotationTiltY(IntPtr instance, uint flags, int deviceId, int x, int y, uint rotation, int tilty);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_tiltx_tilty")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenTiltXTiltY(IntPtr instance, uint flags, int deviceId, int x, int y, int tiltx, int tilty);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_pressure_rotation_tiltx")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenPressureRotationTiltX(IntPtr instance, uint flags, int deviceId, int x, int y, double pressure, uint rotation, int tiltx);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_pressure_rotation_tilty")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenPressureRotationTiltY(IntPtr instance, uint flags, int deviceId, int x, int y, double pressure, uint rotation, int tilty);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_pressure_tiltx_tilty")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenPressureTiltXTiltY(IntPtr instance, uint flags, int deviceId, int x, int y, double pressure, int tiltx, int tilty);

            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_rotation_tiltx_tilty")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenRotationTiltXTiltY(IntPtr instance, uint flags, int deviceId, int x, int y, uint rotation, int tiltx, int tilty);

            /// <summary>
            /// The variant that carries all four optional axes.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_freerdp_handle_pen_pressure_rotation_tiltx_tilty")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool HandlePenPressureRotationTiltXTiltY(IntPtr instance, uint flags, int deviceId, int x, int y, double pressure, uint rotation, int tiltx, int tilty);

            /// <summary>
            /// Releases the layout array returned by freerdp_keyboard_get_layouts. It needs the
            /// same count that call reported.
            /// </summary>
            [DllImport("DaldevelRdp")]
            internal static extern void freerdp_keyboard_layouts_free(IntPtr layouts, UIntPtr count);

            /// <summary>
            /// types is a mask of the RDP_KEYBOARD_LAYOUT_TYPE_* bits. count is passed by ref and
            /// receives the number of entries in the returned array.
            /// </summary>
            [DllImport("DaldevelRdp")]
            internal static extern IntPtr freerdp_keyboard_get_layouts(UInt32 types, ref UIntPtr count);

            /// <summary>
            /// Maps a layout id to a native name string. freerdp_keyboard_get_layout_id_from_name
            /// goes in the other direction.
            /// </summary>
            [DllImport("DaldevelRdp")]
            internal static extern IntPtr freerdp_keyboard_get_layout_name_from_id(uint keyboardLayoutId);

            [DllImport("DaldevelRdp")]
            internal static extern UInt32 freerdp_keyboard_get_layout_id_from_name(IntPtr name);

            [DllImport("DaldevelRdp")]
            internal static extern IntPtr freerdp_keyboard_scancode_name(uint scancode);

            /// <summary>
            /// On success, scCertsArray and retCount describe the enumerated certificates. Both are
            /// needed later for smartcardCertList_Free.
            /// </summary>
            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool smartcard_enumerateCerts(IntPtr settings, out IntPtr scCertsArray, out UIntPtr retCount, [MarshalAs(UnmanagedType.I1)] bool gateway);

            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern void smartcardCertList_Free(IntPtr pscCert, UIntPtr count);

            /// <summary>
            /// Converts a security status code to a native string pointer.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "csharp_get_security_status_string")]
            internal static extern IntPtr GetSecurityStatusString(Int64 status);

            /// <summary>
            /// Converts a setting name (a native string) into the numeric key. That key is passed
            /// as IntPtr to every getter and setter below.
            /// </summary>
            [DllImport("DaldevelRdp")]
            public static extern IntPtr freerdp_settings_get_key_for_name(IntPtr value);

            /// <summary>
            /// The getters take the pointer from GetSettings plus a key. The matching setters
            /// return false when the value is not stored.
            /// </summary>
            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool freerdp_settings_get_bool(IntPtr settings, IntPtr key);

            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool freerdp_settings_set_bool(IntPtr settings, IntPtr key, [MarshalAs(UnmanagedType.I1)] bool param);

            [DllImport("DaldevelRdp")]
            public static extern short freerdp_settings_get_int16(IntPtr settings, IntPtr key);

            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool freerdp_settings_set_int16(IntPtr settings, IntPtr key, short param);

            [DllImport("DaldevelRdp")]
            public static extern ushort freerdp_settings_get_uint16(IntPtr settings, IntPtr key);

            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool freerdp_settings_set_uint16(IntPtr settings, IntPtr key, ushort param);

            [DllImport("DaldevelRdp")]
            public static extern int freerdp_settings_get_int32(IntPtr settings, IntPtr key);

            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool freerdp_settings_set_int32(IntPtr settings, IntPtr key, int param);

            [DllImport("DaldevelRdp")]
            public static extern uint freerdp_settings_get_uint32(IntPtr settings, IntPtr key);

            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool freerdp_settings_set_uint32(IntPtr settings, IntPtr key, uint param);

            [DllImport("DaldevelRdp")]
            public static extern long freerdp_settings_get_int64(IntPtr settings, IntPtr key);

            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool freerdp_settings_set_int64(IntPtr settings, IntPtr key, long param);

            [DllImport("DaldevelRdp")]
            public static extern ulong freerdp_settings_get_uint64(IntPtr settings, IntPtr key);

            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool freerdp_settings_set_uint64(IntPtr settings, IntPtr key, ulong param);

            /// <summary>
            /// Returns a native C string pointer for the key, read with a Marshal.PtrToString*
            /// call.
            /// </summary>
            [DllImport("DaldevelRdp")]
            public static extern IntPtr freerdp_settings_get_string(IntPtr settings, IntPtr key);

            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool freerdp_settings_set_string(IntPtr settings, IntPtr key, IntPtr param);

            [DllImport("DaldevelRdp")]
            public static extern IntPtr freerdp_settings_get_pointer(IntPtr settings, IntPtr key);

            /// <summary>
            /// len is a native size_t that describes the data at the data pointer.
            /// </summary>
            [DllImport("DaldevelRdp")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool freerdp_settings_set_pointer_len(IntPtr settings, IntPtr key, IntPtr data, UIntPtr len);

            #endregion

            #region Error handling

            /// <summary>
            /// Each of these maps the numeric code from GetLastError to a native string pointer: a
            /// symbolic name, a description and a category.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "freerdp_get_last_error_name")]
            internal static extern IntPtr GetLastErrorName(uint code);

            [DllImport("DaldevelRdp", EntryPoint = "freerdp_get_last_error_string")]
            internal static extern IntPtr GetLastErrorString(uint code);

            [DllImport("DaldevelRdp", EntryPoint = "freerdp_get_last_error_category")]
            internal static extern IntPtr GetLastErrorCategory(uint code);

            /// <summary>
            /// These convert the type and data values of a logon error report into native string
            /// pointers.
            /// </summary>
            [DllImport("DaldevelRdp", EntryPoint = "freerdp_get_logon_error_info_type")]
            internal static extern IntPtr GetLogonErrorInfoType(uint type);
            
            [DllImport("DaldevelRdp", EntryPoint = "freerdp_get_logon_error_info_data")]
            internal static extern IntPtr GetLogonErrorInfoData(uint data);

            #endregion
        }
    }
}
