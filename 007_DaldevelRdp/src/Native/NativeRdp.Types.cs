/*
 * Declares the nested enums and delegate types that the NativeRdp wrapper uses on each side of its
 * native boundary: error, authentication, audio and clipboard codes as fixed-width enums, managed
 * event delegates that take strings and ref parameters, and Cdecl callback delegates that take raw
 * pointers. Each native callback receives an IntPtr context as its first argument and passes text
 * and data as pointers, while the event delegates use managed strings instead.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;

namespace Daldevel.Rdp.Native
{
    public partial class NativeRdp : IDisposable
    {
        #region globals

        /// <summary>
        /// No values are written, so Base is 0, Info 1, Connect 2 and Unknown 3; reordering the
        /// members renumbers them.
        /// </summary>
        public enum ErrorClass : uint
        {
            Base,
            Info,
            Connect,
            Unknown
        }

        /// <summary>
        /// NONE is 0xFFFFFFFF, the all-ones uint, kept far from SUCCESS at 0.
        /// </summary>
        public enum BaseErrors : uint
        {
            SUCCESS = 0x00000000,
            NONE = 0xFFFFFFFF
        };

        /// <summary>
        /// Shares SUCCESS and NONE with BaseErrors; every value is explicit, so member order does
        /// not matter, and the failure codes run without gaps from 0x01 to 0x1C.
        /// </summary>
        public enum ConnectErrors : uint
        {
            SUCCESS = 0x00000000,
            NONE = 0xFFFFFFFF,
            PRE_CONNECT_FAILED = 0x00000001,
            CONNECT_UNDEFINED = 0x00000002,
            POST_CONNECT_FAILED = 0x00000003,
            DNS_ERROR = 0x00000004,
            DNS_NAME_NOT_FOUND = 0x00000005,
            CONNECT_FAILED = 0x00000006,
            MCS_CONNECT_INITIAL_ERROR = 0x00000007,
            TLS_CONNECT_FAILED = 0x00000008,
            AUTHENTICATION_FAILED = 0x00000009,
            INSUFFICIENT_PRIVILEGES = 0x0000000A,
            CONNECT_CANCELLED = 0x0000000B,
            SECURITY_NEGO_CONNECT_FAILED = 0x0000000C,
            CONNECT_TRANSPORT_FAILED = 0x0000000D,
            PASSWORD_EXPIRED = 0x0000000E,
            PASSWORD_CERTAINLY_EXPIRED = 0x0000000F,
            CLIENT_REVOKED = 0x00000010,
            KDC_UNREACHABLE = 0x00000011,
            ACCOUNT_DISABLED = 0x00000012,
            PASSWORD_MUST_CHANGE = 0x00000013,
            LOGON_FAILURE = 0x00000014,
            WRONG_PASSWORD = 0x00000015,
            ACCESS_DENIED = 0x00000016,
            ACCOUNT_RESTRICTION = 0x00000017,
            ACCOUNT_LOCKED_OUT = 0x00000018,
            ACCOUNT_EXPIRED = 0x00000019,
            LOGON_TYPE_NOT_GRANTED = 0x0000001A,
            NO_OR_MISSING_CREDENTIALS = 0x0000001B,
            ACTIVATION_TIMEOUT = 0x0000001C,
        }

        /// <summary>
        /// Members get implicit values in declaration order, AUTH_NLA as 0 through
        /// AUTH_SMARTCARD_PIN as 6; AuthenticateEventHandler receives this enum while
        /// AuthenticateCallback takes its reason as a plain int.
        /// </summary>
        public enum AuthReason
        {
            AUTH_NLA,
            AUTH_TLS,
            AUTH_RDP,
            GW_AUTH_HTTP,
            GW_AUTH_RDG,
            GW_AUTH_RPC,
            AUTH_SMARTCARD_PIN
        }

        #endregion

        #region dotnet code

        /// <summary>
        /// Credentials and parsing behaviour are passed by ref so a handler can fill in or replace
        /// them, and the bool result carries the handler's answer.
        /// </summary>
        public delegate bool AuthenticateEventHandler(ref string username, ref string password, ref string domain, ref CredentialParsingBehaviour parsingBehaviour, AuthReason reason);

        public delegate void ClipboardChangedEventHandler(string text);

        public delegate void ChannelConnectedEventHandler(string channelName);

        public delegate void ChannelReceivedDataEventHandler(string channelName, IntPtr buffer, uint size);

        /// <summary>
        /// Takes a signed int although the error enums are uint; NONE's bits, 0xFFFFFFFF, read as
        /// an int are -1.
        /// </summary>
        public delegate void ErrorEventHandler(int code);

        public delegate void CreateCliprdrEventHandler(ref Cliprdr channel, CliprdrSettings settings, IntPtr iface);

        public delegate void DefaultCursorEventHandler();

        public delegate IntPtr DesktopSizeChangedEventHandler(int width, int height);

        #endregion

        #region native callbacks

        public enum AudioMode
        {
            Redirect = 0,
            PlayOnServer = 1,
            None = 2
        }

        /// <summary>
        /// Backed by ushort, so the value takes 16 bits wherever it is stored or marshalled.
        /// </summary>
        public enum AudioQuality : ushort
        {
            Dynamic = 0,
            Medium = 1,
            High = 2
        }

        /// <summary>
        /// Values 0x01 to 0x11 follow the Windows standard clipboard format numbers, with Raw at 0;
        /// Max is 0x12, one past DibV5.
        /// </summary>
        public enum ClipboardFormat : uint
        {
            Raw = 0x00000000,
            Text = 0x00000001,
            Bitmap = 0x00000002,
            MetaFilePict = 0x00000003,
            Sylk = 0x00000004,
            Dif = 0x00000005,
            Tiff = 0x00000006,
            OemText = 0x00000007,
            Dib = 0x00000008,
            Palette = 0x00000009,
            PenData = 0x0000000A,
            Riff = 0x0000000B,
            Wave = 0x0000000C,
            UnicodeText = 0x0000000D,
            EnhMetaFile = 0x0000000E,
            HDrop = 0x0000000F,
            Locale = 0x00000010,
            DibV5 = 0x00000011,
            Max = 0x00000012
        }

        /// <summary>
        /// Cdecl sets how native code calls the function pointer made from this delegate; the
        /// delegate instance must stay referenced from managed code while native code may call it,
        /// or the garbage collector can reclaim it.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate void ErrorCallback(IntPtr context, int code);

        /// <summary>
        /// Each of the three strings arrives as a pointer followed by an int size, and a uint goes
        /// back to native code rather than the bool of AuthenticateEventHandler.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate uint AuthenticateCallback(IntPtr context, IntPtr pszUsername, int cchUsername,
            IntPtr pszPassword, int cchPassword, IntPtr pDomain, int cchDomain, int reason);

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate void ClipboardUpdateCallback(IntPtr context, IntPtr buffer, int length);

        /// <summary>
        /// Connect and disconnect callbacks both take the channel name and an interface as raw
        /// pointers and return a uint.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate uint ChannelConnectedCallback(IntPtr context, IntPtr channelName, IntPtr iface);

        /// <summary>
        /// ChannelReceivedDataEventHandler has the same buffer and size shape, differing only in
        /// taking the channel name as a string.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate void ChannelReceivedDataCallback(IntPtr context, IntPtr channelName, IntPtr buffer, uint size);

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate uint ChannelDisconnectedCallback(IntPtr context, IntPtr channelName, IntPtr iface);

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate void DefaultCursorCallback(IntPtr context);

        /// <summary>
        /// Returns an IntPtr to native code, the same type DesktopSizeChangedEventHandler returns.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate IntPtr DesktopSizeChangedCallback(IntPtr context, int width, int height);

        #endregion
    }
}
