/*
 * Exposes a native remote desktop library to .NET as static methods that forward to the Ffi
 * bindings. Every per-session call takes the nint handle returned by CreateInstance as its first
 * argument, and the handle is released with FreeInstance; none of these methods checks the handle
 * for zero. Text arguments are turned into CString values in using declarations, so each one lives
 * only until its wrapper returns. The class also keeps the protocol's error class and code
 * constants, and copies certificate bytes out of native memory into a managed array.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Daldevel.Rdp.Native
{
    public partial class NativeRdp : IDisposable
    {
        #region Audio Modes

        /// <summary>
        /// Play sounds on the client. Default value.
        /// </summary>
        public const int AUDIO_MODE_REDIRECT = 0;

        /// <summary>
        /// Play sounds on the server.
        /// </summary>
        public const int AUDIO_MODE_PLAY_ON_SERVER = 1;

        /// <summary>
        /// No sounds.
        /// </summary>
        public const int AUDIO_MODE_NONE = 2;

        #endregion

        #region Audio Quality Modes

        /// <summary>
        /// Dynamic audio quality: The server adjusts the encoded audio quality.
        /// </summary>
        public const ushort DYNAMIC_QUALITY = 0;

        /// <summary>
        /// Medium quality.
        /// </summary>
        public const ushort MEDIUM_QUALITY = 1;

        /// <summary>
        /// High quality.
        /// </summary>
        public const ushort HIGH_QUALITY = 2;

        #endregion

        //
        // FreeRDP error classes and codes
        //

        //
        // FREERDP_ERROR_BASE
        //

        const uint FREERDP_ERROR_BASE = 0x00000;

        /// <summary>
        /// The base class uses 0 for success and all bits set for "no error". The set bits keep
        /// "nothing recorded" apart from a real success value.
        /// </summary>
        const uint FREERDP_ERROR_ERRBASE_CLASS = 0;
        const uint ERRBASE_SUCCESS = 0;
        /// <summary>
        /// 0xFFFFFFFF is uint.MaxValue, so it cannot collide with any code defined below; each
        /// class has its own NONE with the same value.
        /// </summary>
        const uint ERRBASE_NONE = 0xFFFFFFFF;

        /// <summary>
        /// These are the class-free forms of success and none, with the same numbers as
        /// ERRBASE_SUCCESS and ERRBASE_NONE.
        /// </summary>
        const uint FREERDP_ERROR_SUCCESS = 0;
        const uint FREERDP_ERROR_NONE = 0xFFFFFFFF;

        /// <summary>
        /// In FreeRDP a full error value carries the class in the high 16 bits and the code in the
        /// low 16 bits. For example, class 2 with ERRCONNECT_LOGON_FAILURE 0x14 gives (2 &lt;&lt;
        /// 16) | 0x14 = 0x00020014.
        /// </summary>
        const uint FREERDP_ERROR_ERRINFO_CLASS = 1;
        const uint FREERDP_ERROR_ERRCONNECT_CLASS = 2;

        /// <summary>
        /// Connect-class success and none follow the same 0 / 0xFFFFFFFF pattern as the base class.
        /// </summary>
        const uint ERRCONNECT_SUCCESS = 0;
        const uint ERRCONNECT_NONE = 0xFFFFFFFF;

        /// <summary>
        /// Info-class success and none also use 0 and 0xFFFFFFFF. A zero code therefore never names
        /// a disconnect reason.
        /// </summary>
        const uint ERRINFO_SUCCESS = 0;
        const uint ERRINFO_NONE = 0xFFFFFFFF;

        /// <summary>
        /// Session-level disconnect reasons run from 0x01 to 0x0C. 0x08 has no constant here, so a
        /// code of 8 has no named match.
        /// </summary>
        const uint ERRINFO_RPC_INITIATED_DISCONNECT = 0x00000001;
        const uint ERRINFO_RPC_INITIATED_LOGOFF = 0x00000002;
        const uint ERRINFO_IDLE_TIMEOUT = 0x00000003;
        const uint ERRINFO_LOGON_TIMEOUT = 0x00000004;
        const uint ERRINFO_DISCONNECTED_BY_OTHER_CONNECTION = 0x00000005;
        const uint ERRINFO_OUT_OF_MEMORY = 0x00000006;
        const uint ERRINFO_SERVER_DENIED_CONNECTION = 0x00000007;
        const uint ERRINFO_SERVER_INSUFFICIENT_PRIVILEGES = 0x00000009;
        const uint ERRINFO_SERVER_FRESH_CREDENTIALS_REQUIRED = 0x0000000A;
        const uint ERRINFO_RPC_INITIATED_DISCONNECT_BY_USER = 0x0000000B;
        const uint ERRINFO_LOGOFF_BY_USER = 0x0000000C;

        /// <summary>
        /// Server and driver failure reasons skip several values (0x0D, 0x0E and 0x13 to 0x16).
        /// Only the listed numbers have names.
        /// </summary>
        const uint ERRINFO_CLOSE_STACK_ON_DRIVER_NOT_READY = 0x0000000F;
        const uint ERRINFO_SERVER_DWM_CRASH = 0x00000010;
        const uint ERRINFO_CLOSE_STACK_ON_DRIVER_FAILURE = 0x00000011;
        const uint ERRINFO_CLOSE_STACK_ON_DRIVER_IFACE_FAILURE = 0x00000012;
        const uint ERRINFO_SERVER_WINLOGON_CRASH = 0x00000017;
        const uint ERRINFO_SERVER_CSRSS_CRASH = 0x00000018;

        /// <summary>
        /// Licensing reasons form one unbroken run from 0x100 to 0x10A.
        /// </summary>
        const uint ERRINFO_LICENSE_INTERNAL = 0x00000100;
        const uint ERRINFO_LICENSE_NO_LICENSE_SERVER = 0x00000101;
        const uint ERRINFO_LICENSE_NO_LICENSE = 0x00000102;
        const uint ERRINFO_LICENSE_BAD_CLIENT_MSG = 0x00000103;
        const uint ERRINFO_LICENSE_HWID_DOESNT_MATCH_LICENSE = 0x00000104;
        const uint ERRINFO_LICENSE_BAD_CLIENT_LICENSE = 0x00000105;
        const uint ERRINFO_LICENSE_CANT_FINISH_PROTOCOL = 0x00000106;
        const uint ERRINFO_LICENSE_CLIENT_ENDED_PROTOCOL = 0x00000107;
        const uint ERRINFO_LICENSE_BAD_CLIENT_ENCRYPTION = 0x00000108;
        const uint ERRINFO_LICENSE_CANT_UPGRADE_LICENSE = 0x00000109;
        const uint ERRINFO_LICENSE_NO_REMOTE_CONNECTIONS = 0x0000010A;

        /// <summary>
        /// Connection broker reasons start at 0x400 with gaps at 0x401 and 0x403. After 0x409 they
        /// jump to 0x410, because the values are hexadecimal and not decimal 400 to 412.
        /// </summary>
        const uint ERRINFO_CB_DESTINATION_NOT_FOUND = 0x00000400;
        const uint ERRINFO_CB_LOADING_DESTINATION = 0x00000402;
        const uint ERRINFO_CB_REDIRECTING_TO_DESTINATION = 0x00000404;
        const uint ERRINFO_CB_SESSION_ONLINE_VM_WAKE = 0x00000405;
        const uint ERRINFO_CB_SESSION_ONLINE_VM_BOOT = 0x00000406;
        const uint ERRINFO_CB_SESSION_ONLINE_VM_NO_DNS = 0x00000407;
        const uint ERRINFO_CB_DESTINATION_POOL_NOT_FREE = 0x00000408;
        const uint ERRINFO_CB_CONNECTION_CANCELLED = 0x00000409;
        const uint ERRINFO_CB_CONNECTION_ERROR_INVALID_SETTINGS = 0x00000410;
        const uint ERRINFO_CB_SESSION_ONLINE_VM_BOOT_TIMEOUT = 0x00000411;
        const uint ERRINFO_CB_SESSION_ONLINE_VM_SESSMON_FAILED = 0x00000412;

        /// <summary>
        /// Protocol and PDU reasons begin at 0x10C9. The gaps in this run (for example 0x10CC) are
        /// values with no constant here.
        /// </summary>
        const uint ERRINFO_UNKNOWN_DATA_PDU_TYPE = 0x000010C9;
        const uint ERRINFO_UNKNOWN_PDU_TYPE = 0x000010CA;
        const uint ERRINFO_DATA_PDU_SEQUENCE = 0x000010CB;
        const uint ERRINFO_CONTROL_PDU_SEQUENCE = 0x000010CD;
        const uint ERRINFO_INVALID_CONTROL_PDU_ACTION = 0x000010CE;
        const uint ERRINFO_INVALID_INPUT_PDU_TYPE = 0x000010CF;
        const uint ERRINFO_INVALID_INPUT_PDU_MOUSE = 0x000010D0;
        const uint ERRINFO_INVALID_REFRESH_RECT_PDU = 0x000010D1;
        const uint ERRINFO_CREATE_USER_DATA_FAILED = 0x000010D2;
        const uint ERRINFO_CONNECT_FAILED = 0x000010D3;
        const uint ERRINFO_CONFIRM_ACTIVE_HAS_WRONG_SHAREID = 0x000010D4;
        const uint ERRINFO_CONFIRM_ACTIVE_HAS_WRONG_ORIGINATOR = 0x000010D5;

        /// <summary>
        /// Cache and input length reasons continue from 0x10DA to 0x10E3.
        /// </summary>
        const uint ERRINFO_PERSISTENT_KEY_PDU_BAD_LENGTH = 0x000010DA;
        const uint ERRINFO_PERSISTENT_KEY_PDU_ILLEGAL_FIRST = 0x000010DB;
        const uint ERRINFO_PERSISTENT_KEY_PDU_TOO_MANY_TOTAL_KEYS = 0x000010DC;
        const uint ERRINFO_PERSISTENT_KEY_PDU_TOO_MANY_CACHE_KEYS = 0x000010DD;
        const uint ERRINFO_INPUT_PDU_BAD_LENGTH = 0x000010DE;
        const uint ERRINFO_BITMAP_CACHE_ERROR_PDU_BAD_LENGTH = 0x000010DF;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT = 0x000010E0;
        const uint ERRINFO_VCHANNEL_DATA_TOO_SHORT = 0x000010E1;
        const uint ERRINFO_SHARE_DATA_TOO_SHORT = 0x000010E2;
        const uint ERRINFO_BAD_SUPPRESS_OUTPUT_PDU = 0x000010E3;

        /// <summary>
        /// Capability reasons skip 0x10E4 and 0x10E6.
        /// </summary>
        const uint ERRINFO_CONFIRM_ACTIVE_PDU_TOO_SHORT = 0x000010E5;
        const uint ERRINFO_CAPABILITY_SET_TOO_SMALL = 0x000010E7;
        const uint ERRINFO_CAPABILITY_SET_TOO_LARGE = 0x000010E8;
        const uint ERRINFO_NO_CURSOR_CACHE = 0x000010E9;
        const uint ERRINFO_BAD_CAPABILITIES = 0x000010EA;

        /// <summary>
        /// Channel and cache reasons range from 0x10EC to 0x10F8.
        /// </summary>
        const uint ERRINFO_VIRTUAL_CHANNEL_DECOMPRESSION = 0x000010EC;
        const uint ERRINFO_INVALID_VC_COMPRESSION_TYPE = 0x000010ED;
        const uint ERRINFO_INVALID_CHANNEL_ID = 0x000010EF;
        const uint ERRINFO_VCHANNELS_TOO_MANY = 0x000010F0;
        const uint ERRINFO_REMOTEAPP_NOT_ENABLED = 0x000010F3;
        const uint ERRINFO_CACHE_CAP_NOT_SET = 0x000010F4;
        const uint ERRINFO_BITMAP_CACHE_ERROR_PDU_BAD_LENGTH2 = 0x000010F5;
        const uint ERRINFO_OFFSCREEN_CACHE_ERROR_PDU_BAD_LENGTH = 0x000010F6;
        const uint ERRINFO_DRAWNINEGRID_CACHE_ERROR_PDU_BAD_LENGTH = 0x000010F7;
        const uint ERRINFO_GDIPLUS_PDU_BAD_LENGTH = 0x000010F8;
        /// <summary>
        /// Each numbered variant maps to 0x110F plus its suffix. For example, suffix 2 gives 0x1111
        /// and suffix 23 gives 0x110F + 0x17 = 0x1126, so the run is contiguous.
        /// </summary>
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT2 = 0x00001111;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT3 = 0x00001112;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT4 = 0x00001113;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT5 = 0x00001114;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT6 = 0x00001115;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT7 = 0x00001116;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT8 = 0x00001117;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT9 = 0x00001118;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT10 = 0x00001119;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT11 = 0x0000111A;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT12 = 0x0000111B;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT13 = 0x0000111C;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT14 = 0x0000111D;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT15 = 0x0000111E;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT16 = 0x0000111F;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT17 = 0x00001120;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT18 = 0x00001121;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT19 = 0x00001122;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT20 = 0x00001123;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT21 = 0x00001124;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT22 = 0x00001125;
        const uint ERRINFO_SECURITY_DATA_TOO_SHORT23 = 0x00001126;

        /// <summary>
        /// Monitor, graphics, time zone and channel decoding reasons run without gaps from 0x1129
        /// to 0x1136.
        /// </summary>
        const uint ERRINFO_BAD_MONITOR_DATA = 0x00001129;
        const uint ERRINFO_VC_DECOMPRESSED_REASSEMBLE_FAILED = 0x0000112A;
        const uint ERRINFO_VC_DATA_TOO_LONG = 0x0000112B;
        const uint ERRINFO_BAD_FRAME_ACK_DATA = 0x0000112C;
        const uint ERRINFO_GRAPHICS_MODE_NOT_SUPPORTED = 0x0000112D;
        const uint ERRINFO_GRAPHICS_SUBSYSTEM_RESET_FAILED = 0x0000112E;
        const uint ERRINFO_GRAPHICS_SUBSYSTEM_FAILED = 0x0000112F;
        const uint ERRINFO_TIMEZONE_KEY_NAME_LENGTH_TOO_SHORT = 0x00001130;
        const uint ERRINFO_TIMEZONE_KEY_NAME_LENGTH_TOO_LONG = 0x00001131;
        const uint ERRINFO_DYNAMIC_DST_DISABLED_FIELD_MISSING = 0x00001132;
        const uint ERRINFO_VC_DECODING_ERROR = 0x00001133;
        const uint ERRINFO_VIRTUALDESKTOPTOOLARGE = 0x00001134;
        const uint ERRINFO_MONITORGEOMETRYVALIDATIONFAILED = 0x00001135;
        const uint ERRINFO_INVALIDMONITORCOUNT = 0x00001136;

        /// <summary>
        /// Encryption reasons occupy 0x1191 to 0x1195.
        /// </summary>
        const uint ERRINFO_UPDATE_SESSION_KEY_FAILED = 0x00001191;
        const uint ERRINFO_DECRYPT_FAILED = 0x00001192;
        const uint ERRINFO_ENCRYPT_FAILED = 0x00001193;
        const uint ERRINFO_ENCRYPTION_PACKAGE_MISMATCH = 0x00001194;
        const uint ERRINFO_DECRYPT_FAILED2 = 0x00001195;

        /// <summary>
        /// Numerically this value falls between the licensing and broker ranges, not after the
        /// encryption codes. Search these constants by value, not by where they appear.
        /// </summary>
        const uint ERRINFO_PEER_DISCONNECTED = 0x00000119;

        //
        // FREERDP_ERROR_CONNECT
        //

        const uint ERRCONNECT_PRE_CONNECT_FAILED = 0x00000001;
        /// <summary>
        /// Connect-class codes run contiguously from 0x01 to 0x1C. They reuse small numbers from
        /// the info class: 0x0B is ERRCONNECT_CONNECT_CANCELLED here but
        /// ERRINFO_RPC_INITIATED_DISCONNECT_BY_USER there. A bare code is only meaningful once its
        /// class is known.
        /// </summary>
        const uint ERRCONNECT_CONNECT_UNDEFINED = 0x00000002;
        const uint ERRCONNECT_POST_CONNECT_FAILED = 0x00000003;
        const uint ERRCONNECT_DNS_ERROR = 0x00000004;
        const uint ERRCONNECT_DNS_NAME_NOT_FOUND = 0x00000005;
        const uint ERRCONNECT_CONNECT_FAILED = 0x00000006;
        const uint ERRCONNECT_MCS_CONNECT_INITIAL_ERROR = 0x00000007;
        const uint ERRCONNECT_TLS_CONNECT_FAILED = 0x00000008;
        const uint ERRCONNECT_AUTHENTICATION_FAILED = 0x00000009;
        const uint ERRCONNECT_INSUFFICIENT_PRIVILEGES = 0x0000000A;
        const uint ERRCONNECT_CONNECT_CANCELLED = 0x0000000B;
        const uint ERRCONNECT_SECURITY_NEGO_CONNECT_FAILED = 0x0000000C;
        const uint ERRCONNECT_CONNECT_TRANSPORT_FAILED = 0x0000000D;
        /// <summary>
        /// Codes 0x0E to 0x1B describe credential and account outcomes from authentication, as
        /// opposed to transport or negotiation failures.
        /// </summary>
        const uint ERRCONNECT_PASSWORD_EXPIRED = 0x0000000E;
        const uint ERRCONNECT_PASSWORD_CERTAINLY_EXPIRED = 0x0000000F;
        const uint ERRCONNECT_CLIENT_REVOKED = 0x00000010;
        const uint ERRCONNECT_KDC_UNREACHABLE = 0x00000011;
        const uint ERRCONNECT_ACCOUNT_DISABLED = 0x00000012;
        const uint ERRCONNECT_PASSWORD_MUST_CHANGE = 0x00000013;
        const uint ERRCONNECT_LOGON_FAILURE = 0x00000014;
        const uint ERRCONNECT_WRONG_PASSWORD = 0x00000015;
        const uint ERRCONNECT_ACCESS_DENIED = 0x00000016;
        const uint ERRCONNECT_ACCOUNT_RESTRICTION = 0x00000017;
        const uint ERRCONNECT_ACCOUNT_LOCKED_OUT = 0x00000018;
        const uint ERRCONNECT_ACCOUNT_EXPIRED = 0x00000019;
        const uint ERRCONNECT_LOGON_TYPE_NOT_GRANTED = 0x0000001A;
        const uint ERRCONNECT_NO_OR_MISSING_CREDENTIALS = 0x0000001B;
        /// <summary>
        /// This is the last connect code defined here; any higher connect code has no named
        /// constant.
        /// </summary>
        const uint ERRCONNECT_ACTIVATION_TIMEOUT = 0x0000001C;

        /// <summary>
        /// Being public and const, the library name can be used wherever a compile-time constant is
        /// required, such as attribute arguments.
        /// </summary>
        public const string LibName = "DaldevelRdp";

        const string Tag = "Daldevel.Rdp";

        private Cliprdr? clipboardChannel = null;

        private NowProto? nowProtoChannel = null;

        private DvcPipeProxy? nowProtoProxy = null;

        /// <summary>
        /// A delegate handed to native code must stay reachable for as long as native code may
        /// invoke it. The static SetOn methods below pass the delegate through without storing it,
        /// so the caller has to keep its own reference.
        /// </summary>
        private AuthenticateCallback? authenticateCallback;
        private AuthenticateCallback? gatewayAuthenticateCallback;
        private ChannelConnectedCallback? channelConnectedCallback;
        private ChannelDisconnectedCallback? channelDisconnectedCallback;
        private ChannelReceivedDataCallback? channelReceivedDataCallback;
        private DefaultCursorCallback? defaultCursorCallback;
        private DesktopSizeChangedCallback? desktopSizeChangedCallback;
        private ErrorCallback? errorCallback;
        private FreeCursorCallback? freeCursorCallback;
        private LogonErrorInfoCallback? logonErrorInfoCallback;
        private NewCursorCallback? newCursorCallback;
        private PreConnectCallback? preConnectCallback;
        private PresentGatewayMessageCallback? presentGatewayMessageCallback;
        private RegionUpdatedCallback? regionUpdatedCallback;
        private SetCursorCallback? setCursorCallback;
        private VerifyCertificateCallback? verifyCertificateCallback;
        private VerifyX509CertificateCallback? verifyX509CertificateCallback;

        #region Internal API

        /// <summary>
        /// Copies the DER bytes of the certificate at cert into a new managed array. An empty array
        /// means native code returned no pointer or a zero length.
        /// </summary>
        internal static byte[] GetCertificateDer(nint cert)
        {
            // The native call returns a buffer pointer and reports its byte count through len.
            var ptr = Ffi.freerdp_certificate_get_der(cert, out nuint len);

            // A null pointer or a zero length both give an empty array and skip the copy and free
            // steps below.
            if (ptr == IntPtr.Zero || len == UIntPtr.Zero)
            {
                return Array.Empty<byte>();
            }

            try
            {
                // checked turns a length above int.MaxValue into an OverflowException instead of a
                // negative or wrapped size. Because this happens inside try, the finally block
                // still frees ptr.
                int byteLength = checked((int)len.ToUInt64());
                var buffer = new byte[byteLength];
                // Marshal.Copy reads exactly byteLength bytes from ptr, so the managed array is
                // complete before the native buffer is released.
                Marshal.Copy(ptr, buffer, 0, byteLength);
                return buffer;
            }
            finally
            {
                // The native buffer is freed on both the return path and the exception path. The
                // returned array is a separate managed copy that stays valid afterwards.
                Ffi.free(ptr);
            }
        }

        #endregion Internal API

        #region Public API

        /// <summary>
        /// Logging is set up process-wide, with no instance handle. wlogLevel and the delegate go
        /// to native code unchanged, and the delegate must stay referenced while logging may call
        /// it.
        /// </summary>
        public static bool ConfigureLogCallback(int wlogLevel, LogCallback fn)
        {
            return Ffi.ConfigureLogCallback(wlogLevel, fn);
        }

        /// <summary>
        /// Both paths are converted to CString and disposed when this method returns, after the
        /// native call has finished.
        /// </summary>
        public static bool ConfigureLogFile(int wlogLevel, string logPath, string logName)
        {
            using CString stringLogPath = (CString)logPath;
            using CString stringLogName = (CString)logName;

            return Ffi.ConfigureLogFile(wlogLevel, stringLogPath, stringLogName);
        }

        /// <summary>
        /// Converts the native result to a managed string with FromCString; no instance is needed.
        /// </summary>
        public static string GetBuildConfig()
        {
            return Ffi.GetBuildConfig().FromCString();
        }

        /// <summary>
        /// Returns the raw handle that every per-session method here takes. Nothing in this class
        /// checks it for zero.
        /// </summary>
        public static nint CreateInstance()
        {
            return Ffi.CreateInstance();
        }

        /// <summary>
        /// After this call the handle must not be passed to any other method here.
        /// </summary>
        public static void FreeInstance(nint instance)
        {
            Ffi.FreeInstance(instance);
        }

        /// <summary>
        /// The caller-supplied buffer pointer goes to native code unchanged alongside the instance.
        /// </summary>
        public static bool CheckEventHandles(nint instance, nint buffer)
        {
            return Ffi.CheckEventHandles(instance, buffer);
        }

        public static bool Connect(nint instance)
        {
            return Ffi.Connect(instance);
        }

        public static bool Disconnect(nint instance)
        {
            return Ffi.Disconnect(instance);
        }

        public static bool AbortConnect(nint instance)
        {
            return Ffi.AbortConnect(instance);
        }

        /// <summary>
        /// Returns the raw uint error. Its class and code can be separated with the layout
        /// described at the error class constants.
        /// </summary>
        public static uint GetLastError(nint instance)
        {
            return Ffi.GetLastError(instance);
        }

        /// <summary>
        /// Reports a separate error value from the NLA/SSPI layer, distinct from GetLastError.
        /// </summary>
        public static uint GetLastNlaSspiError(nint instance)
        {
            return Ffi.GetLastNlaSspiError(instance);
        }

        /// <summary>
        /// The share name and local path are both converted to CString and live only for the
        /// duration of the native call.
        /// </summary>
        public static void RedirectDrive(nint instance, string name, string path)
        {
            using CString stringName = (CString)name;
            using CString stringPath = (CString)path;

            Ffi.RedirectDrive(
                instance,
                stringName,
                stringPath
            );
        }

        /// <summary>
        /// The text becomes a CString that is disposed as soon as the call returns.
        /// </summary>
        public static void SendClipboard(nint instance, string text)
        {
            using CString stringText = (CString)text;

            Ffi.SendClipboard(instance, stringText);
        }

        /// <summary>
        /// x, y and flags go to native code as plain ints, with no range check or scaling here.
        /// </summary>
        public static void SendCursorEvent(nint instance, int x, int y, int flags)
        {
            Ffi.SendCursorEvent(
                instance,
                x,
                y,
                flags
            );
        }

        /// <summary>
        /// Takes the same arguments as SendCursorEvent but routes to the separate native
        /// SendCursorEventEx entry point.
        /// </summary>
        public static void SendCursorEventEx(nint instance, int x, int y, int flags)
        {
            Ffi.SendCursorEventEx(
                instance,
                x,
                y,
                flags
            );
        }

        /// <summary>
        /// The toggle states arrive as a short and are passed through unchanged; the native result
        /// is returned to the caller.
        /// </summary>
        public static bool SendFocusInEvent(nint instance, short toggleStates)
        {
            return Ffi.SendFocusInEvent(
                instance,
                toggleStates
            );
        }

        /// <summary>
        /// Flags and scancode are forwarded unchanged; no key-up or key-down logic is applied here.
        /// </summary>
        public static void SendScanCode(nint instance, int flags, uint scancode)
        {
            Ffi.SendScanCode(
                instance,
                flags,
                scancode
            );
        }

        /// <summary>
        /// Synchronize flags are passed through as a uint, and the native success value is
        /// returned.
        /// </summary>
        public static bool SendSynchronizeEvent(nint instance, uint flags)
        {
            return Ffi.SendSynchronizeEvent(
                instance,
                flags
            );
        }

        /// <summary>
        /// This overload sends a single int code with no up or down state.
        /// </summary>
        public static void SendUnicode(nint instance, int unicode)
        {
            Ffi.SendUnicode(
                instance,
                unicode
            );
        }

        /// <summary>
        /// This overload takes a ushort, so it can carry only one UTF-16 code unit (at most 0xFFFF)
        /// plus an explicit down flag. It calls SendUnicodeEx rather than SendUnicode.
        /// </summary>
        public static void SendUnicode(nint instance, ushort unicode, bool down)
        {
            Ffi.SendUnicodeEx(
                instance,
                unicode,
                down
            );
        }

        /// <summary>
        /// The key code and down state go to native code unchanged.
        /// </summary>
        public static void SendVirtualKeyCode(nint instance, int keycode, bool down)
        {
            Ffi.SendVirtualKeyCode(
                instance,
                keycode,
                down
            );
        }

        /// <summary>
        /// Only the pointer is passed, so whatever memory it refers to remains the caller's to
        /// manage.
        /// </summary>
        public static void SetInitialBuffer(nint instance, nint buffer)
        {
            Ffi.SetInitialBuffer(instance, buffer);
        }

        /// <summary>
        /// Returns the native result unchanged; its meaning is defined by the native side.
        /// </summary>
        public static uint SetDesktopWidth(nint instance, uint desktopWidth)
        {
            return Ffi.SetDesktopWidth(instance, desktopWidth);
        }

        public static uint SetDesktopHeight(nint instance, uint desktopHeight)
        {
            return Ffi.SetDesktopHeight(instance, desktopHeight);
        }

        /// <summary>
        /// This overload sets host, credentials, color depth, port and codec level without a
        /// desktop width or height.
        /// </summary>
        public static bool SetConnectionInfo(nint instance, string hostname, string username, string password, string domain, uint colorDepth, uint port, int codecLevel, CredentialParsingBehaviour parsingBehaviour = CredentialParsingBehaviour.None)
        {
            // Username and domain are split according to parsingBehaviour. Credentials.Username
            // and Credentials.Domain, not the raw arguments, are what native code receives. The
            // password is never parsed.
            var credentials = Credentials.Parse(username, domain, parsingBehaviour);

            using CString stringHostname = (CString)hostname.Trim();
            using CString stringUsername = (CString)credentials.Username;
            using CString stringPassword = (CString)password;
            using CString stringDomain = (CString)credentials.Domain;

            return Ffi.SetConnectionInfo(
                instance,
                stringHostname,
                stringUsername,
                stringPassword,
                stringDomain,
                colorDepth,
                port,
                codecLevel
            );
        }

        /// <summary>
        /// Same as the overload above, but also forwards width and height between the domain and
        /// the color depth.
        /// </summary>
        public static bool SetConnectionInfo(nint instance, string hostname, string username, string password, string domain, uint width, uint height, uint colorDepth, uint port, int codecLevel, CredentialParsingBehaviour parsingBehaviour = CredentialParsingBehaviour.None)
        {
            // Credential parsing happens exactly as in the other overload, before any CString is
            // created.
            var credentials = Credentials.Parse(username, domain, parsingBehaviour);

            using CString stringHostname = (CString)hostname.Trim();
            using CString stringUsername = (CString)credentials.Username;
            using CString stringPassword = (CString)password;
            using CString stringDomain = (CString)credentials.Domain;

            return Ffi.SetConnectionInfo(
                instance,
                stringHostname,
                stringUsername,
                stringPassword,
                stringDomain,
                width,
                height,
                colorDepth,
                port,
                codecLevel
            );
        }

        /// <summary>
        /// useRDP defaults to true, so a two-flag call still passes RDP security as enabled.
        /// </summary>
        public static void SetSecurityInfo(nint instance, bool useTLS, bool useNLA, bool useRDP = true)
        {
            Ffi.SetSecurityInfo(
                instance,
                useTLS,
                useNLA,
                useRDP
            );
        }

        /// <summary>
        /// The client hostname is passed untrimmed, unlike the hostname in SetConnectionInfo.
        /// </summary>
        public static bool SetClientHostname(nint instance, string clientHostname)
        {
            using CString stringClientHostname = (CString)clientHostname;

            return Ffi.SetClientHostname(instance, stringClientHostname);
        }

        /// <summary>
        /// Console mode and restricted admin mode are sent together in one native call.
        /// </summary>
        public static void SetConsoleMode(nint instance, bool useConsoleMode, bool useRestrictedAdminMode)
        {
            Ffi.SetConsoleMode(
                instance,
                useConsoleMode,
                useRestrictedAdminMode
            );
        }

        /// <summary>
        /// The gateway hostname is converted as given, without the Trim applied in
        /// SetConnectionInfo. Gateway credentials go through the same Credentials.Parse step.
        /// </summary>
        public static bool SetGatewaySettings(nint instance, string hostname, uint port, string username, string password, string domain, bool bypassLocal, bool httpTransport, bool rpcTransport, CredentialParsingBehaviour parsingBehaviour = CredentialParsingBehaviour.None)
        {
            var credentials = Credentials.Parse(username, domain, parsingBehaviour);

            using CString stringHostname = (CString)hostname;
            using CString stringUsername = (CString)credentials.Username;
            using CString stringPassword = (CString)password;
            using CString stringDomain = (CString)credentials.Domain;

            return Ffi.SetGatewaySettings(
                instance,
                stringHostname,
                port,
                stringUsername,
                stringPassword,
                stringDomain,
                bypassLocal,
                httpTransport,
                rpcTransport
            );
        }

        /// <summary>
        /// The pcb string is converted to a CString and forwarded; its content is not checked here.
        /// </summary>
        public static void SetHyperVInfo(nint instance, string pcb)
        {
            using CString stringPcb = (CString)pcb;

            Ffi.SetHyperVInfo(
                instance,
                stringPcb
            );
        }

        /// <summary>
        /// The layout ID is forwarded as an int with no validation.
        /// </summary>
        public static void SetKeyboardLayout(nint instance, int layoutID)
        {
            Ffi.SetKeyboardLayout(
                instance,
                layoutID
            );
        }

        /// <summary>
        /// The load balance text is converted to a CString that is freed after the call.
        /// </summary>
        public static void SetLoadBalanceInfo(nint instance, string info)
        {
            using CString stringInfo = (CString)info;

            Ffi.SetLoadBalanceInfo(
                instance,
                stringInfo
            );
        }

        /// <summary>
        /// redirectSound is an int, matching the AUDIO_MODE_* constants above; capture redirection
        /// is a separate flag.
        /// </summary>
        public static void SetRedirectAudio(nint instance, int redirectSound, bool redirectCapture)
        {
            Ffi.SetRedirectAudio(
                instance,
                redirectSound,
                redirectCapture
            );
        }

        /// <summary>
        /// Like every SetOn method below, this registers the delegate for the given instance. The
        /// caller must keep the delegate alive for the life of the session.
        /// </summary>
        public static void SetOnChannelConnected(nint instance, ChannelConnectedCallback fn)
        {
            Ffi.SetOnChannelConnected(
                instance,
                fn
            );
        }

        public static void SetOnChannelDisconnected(nint instance, ChannelDisconnectedCallback fn)
        {
            Ffi.SetOnChannelDisconnected(
                instance,
                fn
            );
        }

        /// <summary>
        /// Authentication for the target host uses this callback, while SetOnGatewayAuthenticate
        /// registers a separate one of the same delegate type for the gateway.
        /// </summary>
        public static void SetOnAuthenticate(nint instance, AuthenticateCallback fn)
        {
            Ffi.SetOnAuthenticate(
                instance,
                fn
            );
        }

        public static void SetOnClipboardUpdate(nint instance, ClipboardUpdateCallback fn)
        {
            Ffi.SetOnClipboardUpdate(
                instance,
                fn
            );
        }

        /// <summary>
        /// Four cursor callbacks are registered in a single native call. Setting only some of them
        /// requires passing the others again.
        /// </summary>
        public static void SetOnCursorNotifications(
            nint instance,
            NewCursorCallback fnNewCursor,
            FreeCursorCallback fnFreeCursor,
            SetCursorCallback fnSetCursor,
            DefaultCursorCallback fnDefaultCursor
        )
        {
            Ffi.SetOnCursorNotifications(
                instance,
                fnNewCursor,
                fnFreeCursor,
                fnSetCursor,
                fnDefaultCursor
            );
        }

        public static void SetOnError(nint instance, ErrorCallback fn)
        {
            Ffi.SetOnError(
                instance,
                fn
            );
        }

        public static void SetOnGatewayAuthenticate(nint instance, AuthenticateCallback fn)
        {
            Ffi.SetOnGatewayAuthenticate(
                instance,
                fn
            );
        }

        public static void SetOnRegionUpdated(nint instance, RegionUpdatedCallback fn)
        {
            Ffi.SetOnRegionUpdated(
                instance,
                fn
            );
        }

        public static void SetOnDesktopSizeChanged(nint instance, DesktopSizeChangedCallback fn)
        {
            Ffi.SetOnDesktopSizeChanged(
                instance,
                fn
            );
        }

        /// <summary>
        /// VerifyCertificate and VerifyX509Certificate have separate setters with different
        /// delegate types, and each registers only its own callback.
        /// </summary>
        public static void SetOnVerifyCertificate(nint instance, VerifyCertificateCallback fn)
        {
            Ffi.SetOnVerifyCertificate(
                instance,
                fn
            );
        }

        public static void SetOnVerifyX509Certificate(nint instance, VerifyX509CertificateCallback fn)
        {
            Ffi.SetOnVerifyX509Certificate(
                instance,
                fn
            );
        }

        public static void SetOnLogonErrorInfo(nint instance, LogonErrorInfoCallback fn)
        {
            Ffi.SetOnLogonErrorInfo(
                instance,
                fn
            );
        }

        public static void SetOnGatewayMessage(nint instance, PresentGatewayMessageCallback fn)
        {
            Ffi.SetOnGatewayMessage(
                instance,
                fn
            );
        }

        public static void SetOnPreConnect(nint instance, PreConnectCallback fn)
        {
            Ffi.SetOnPreConnect(
                instance,
                fn
            );
        }

        /// <summary>
        /// The home path is converted to a CString for the duration of the call.
        /// </summary>
        public static void SetPaths(nint instance, string home)
        {
            using CString stringHome = (CString)home;

            Ffi.SetPaths(
                instance,
                stringHome
            );
        }

        /// <summary>
        /// Only a boolean is forwarded here; no resize request is sent.
        /// </summary>
        public static void SetSupportDisplayControl(nint instance, bool supportDisplayControl)
        {
            Ffi.SetSupportDisplayControl(
                instance,
                supportDisplayControl
            );
        }

        /// <summary>
        /// Unlike SetSupportDisplayControl, this setter returns the native success value.
        /// </summary>
        public static bool SetDynamicResolutionUpdate(nint instance, bool dynamicResolutionUpdate)
        {
            return Ffi.SetDynamicResolutionUpdate(
                instance,
                dynamicResolutionUpdate
            );
        }

        /// <summary>
        /// The connection type is passed as a raw uint with no range check here.
        /// </summary>
        public static void SetNetworkConnectionType(nint instance, uint connectionType)
        {
            Ffi.SetNetworkConnectionType(
                instance,
                connectionType
            );
        }

        /// <summary>
        /// Sets performance-related connection flags from individual options.
        /// </summary>
        [Obsolete("Please use SetPerformanceFlags(IntPtr, uint) instead", false)]
        public static void SetPerformanceFlags(
            nint instance,
            bool disableWallpaper,
            bool allowFontSmoothing,
            bool allowDesktopComposition,
            bool bitmapCacheEnabled,
            bool disableFullWindowDrag,
            bool disableMenuAnims,
            bool disableThemes
        )
        {
            // Because Obsolete is marked with false, callers get a warning rather than an error.
            // The seven booleans are forwarded in the same order they are declared.
            Ffi.SetPerformanceFlags(
                instance,
                disableWallpaper,
                allowFontSmoothing,
                allowDesktopComposition,
                bitmapCacheEnabled,
                disableFullWindowDrag,
                disableMenuAnims,
                disableThemes
            );
        }

        /// <summary>
        /// qualityMode is a ushort, matching the DYNAMIC_QUALITY, MEDIUM_QUALITY and HIGH_QUALITY
        /// constants above.
        /// </summary>
        public static void SetAudioQualityMode(nint instance, ushort qualityMode)
        {
            Ffi.SetAudioQualityMode(
                instance,
                qualityMode
            );
        }

        /// <summary>
        /// The format tag goes to native code unchanged as a ushort.
        /// </summary>
        public static void SetAudioFormat(nint instance, ushort formatTag)
        {
            Ffi.SetAudioFormat(
                instance,
                formatTag
            );
        }

        /// <summary>
        /// The subsystem name is converted to a CString for the duration of the native call.
        /// </summary>
        public static void SetAudioSubSystem(nint instance, string subsystem)
        {
            using CString stringSubsystem = (CString)subsystem;

            Ffi.SetAudioSubSystem(
                instance,
                stringSubsystem
            );
        }

        /// <summary>
        /// Each redirection setter in this group forwards one boolean for a single kind of
        /// redirection.
        /// </summary>
        public static void SetRedirectAllDrives(nint instance, bool redirect)
        {
            Ffi.SetRedirectAllDrives(
                instance,
                redirect
            );
        }

        public static void SetRedirectClipboard(nint instance, bool redirect)
        {
            Ffi.SetRedirectClipboard(
                instance,
                redirect
            );
        }

        public static void SetRedirectHomeDrive(nint instance, bool redirect)
        {
            Ffi.SetRedirectHomeDrive(
                instance,
                redirect
            );
        }

        public static void SetRedirectSmartCards(nint instance, bool redirect)
        {
            Ffi.SetRedirectSmartCards(
                instance,
                redirect
            );
        }

        /// <summary>
        /// Both scale factors are uints passed in order, desktop first and device second. No range
        /// is enforced here.
        /// </summary>
        public static void SetScaleFactor(nint instance, uint desktopScaleFactor, uint deviceScaleFactor)
        {
            Ffi.SetScaleFactor(
                instance,
                desktopScaleFactor,
                deviceScaleFactor
            );
        }

        public static void SetSmartSizing(nint instance, bool smartSizing)
        {
            Ffi.SetSmartSizing(
                instance,
                smartSizing
            );
        }

        /// <summary>
        /// The timeout value goes to native code unchanged; its unit is defined by the native side.
        /// </summary>
        public static void SetTcpAckTimeout(nint instance, uint value)
        {
            Ffi.SetTcpAckTimeout(
                instance,
                value
            );
        }

        /// <summary>
        /// Sets an arbitrary named setting from two strings. Both CStrings are released after the
        /// call, and the native success value is returned.
        /// </summary>
        public static bool SetValueForName(nint instance, string name, string value)
        {
            using CString stringName = (CString)name;
            using CString stringValue = (CString)value;

            return Ffi.SetValueForName(
                instance,
                stringName,
                stringValue
            );
        }

        /// <summary>
        /// Returns the native decision on whether the session should end; nothing here acts on it.
        /// </summary>
        public static bool ShallDisconnect(nint instance)
        {
            return Ffi.ShallDisconnect(instance);
        }

        /// <summary>
        /// Returns the native wait result as an int without interpreting it.
        /// </summary>
        public static int WaitForSingleObject(nint instance)
        {
            return Ffi.WaitForSingleObject(instance);
        }

        /// <summary>
        /// Converts every parameter to a CString, passes the count and an array of their pointers
        /// to native code, and releases them all afterwards. For example, {"a", "b"} becomes a
        /// count of 2 and two pointers.
        /// </summary>
        public static bool AddDynamicChannel(nint instance, string[] parameters)
        {
            // The array starts filled with nulls and is populated inside try, so the finally block
            // can reach every string already created.
            CString[] stringParams = new CString[parameters.Length];

            bool result;

            try
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    stringParams[i] = new CString(parameters[i]);
                }

                // The count is cast to nuint and each CString is cast to nint. The pointers stay
                // valid because disposal happens only after this call returns.
                result = Ffi.AddDynamicChannel(
                    instance,
                    (nuint) stringParams.Length,
                    stringParams.Select(param => (nint) param).ToArray()
                );
            }
            finally
            {
                // Disposal runs even when the native call throws, so no converted parameter
                // outlives the method.
                foreach (CString param in stringParams)
                    param.Dispose();
            }

            return result;
        }

        /// <summary>
        /// All channel names travel in one string, converted once and freed after the call.
        /// </summary>
        public static void CreateVirtualChannels(nint instance, string channelNames)
        {
            using CString stringChannelNames = (CString)channelNames;

            Ffi.CreateVirtualChannels(instance, stringChannelNames);
        }

        /// <summary>
        /// Only the channel name is converted to a CString. The message goes to Ffi as a .NET
        /// string, and size is passed as given rather than derived from message.
        /// </summary>
        public static uint VirtualChannelWrite(nint instance, string channelName, string message, int size)
        {
            using CString stringChannelName = (CString)channelName;

            return Ffi.VirtualChannelWrite(instance, stringChannelName, message, size);
        }

        /// <summary>
        /// The data callback is registered for the whole instance, not per channel. The caller must
        /// keep the delegate referenced.
        /// </summary>
        public static void SetOnChannelReceivedData(nint instance, ChannelReceivedDataCallback fn)
        {
            Ffi.SetOnChannelReceivedData(instance, fn);
        }

        #endregion Public API
    }
}
