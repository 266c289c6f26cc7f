using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Daldevel.Rdp.Native
{
    public partial class NativeRdp
    {
        #region dotnet code

        internal delegate void SettingChangedEventHandler(object sender, string settingName);

        public delegate bool BeforeClientCopyEventHandler();

        public delegate bool BeforeServerCopyEventHandler();

        public delegate void ClipboardOperationFailedEventHandler(object sender, ClipboardFailureEventArgs e);

        public delegate IntPtr FreeCursorEventHandler(IntPtr id);

        public delegate void SetCursorEventHandler(IntPtr id);

        public delegate void NewCursorEventHandler(IntPtr id, IntPtr data, uint x, uint y, uint width, uint height, uint hotX, uint hotY);

        public delegate bool GatewayMessageEventHandler(uint type, bool isDisplayMandatory, bool isConsentMandatory, string message);

        public delegate int LogonErrorInfoEventHandler(uint data, uint type);

        public delegate void RegionUpdatedEventHandler(int x, int y, int width, int height);

        public delegate bool VerifyCertificateEventHandler(string host, int port, string commonName, string subject, string issuer, string fingerprint, uint flags);

        public delegate bool VerifyX509CertificateEventHandler(X509Certificate certificate, string host, int port, uint flags);

        public delegate bool VerifyX509CertificateRawEventHandler(string certificate, string host, int port, uint flags);

        #endregion

        #region native callbacks

        [Flags]
        public enum PenEventType : uint
        {
            Register = 0x0001,
            EraserPressed = 0x0002,
            Press = 0x0004,
            Motion = 0x0008,
            Release = 0x0010,
            BarrelPressed = 0x0020,
            HasPressure = 0x0040,
            HasRotation = 0x0080,
            HasTiltx = 0x0100,
            HasTilty = 0x0200,
            IsInverted = 0x0400,
        }

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate void NewCursorCallback(IntPtr context, IntPtr id, IntPtr data, uint x, uint y, uint width, uint height, uint hotX, uint hotY);

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate IntPtr FreeCursorCallback(IntPtr context, IntPtr id);

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate void SetCursorCallback(IntPtr context, IntPtr id);

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate void RegionUpdatedCallback(IntPtr context, int x, int y, int width, int height);

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool VerifyCertificateCallback(IntPtr context, IntPtr host, ushort port, IntPtr commonName, IntPtr subject, IntPtr issuer, IntPtr fingerprint, uint flags);

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool VerifyX509CertificateCallback(IntPtr context, IntPtr data, UIntPtr length, IntPtr hostname, ushort port, uint flags);

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate int LogonErrorInfoCallback(IntPtr context, uint data, uint type);

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool PresentGatewayMessageCallback(IntPtr context, uint type, [MarshalAs(UnmanagedType.I1)] bool isDisplayMandatory,
            [MarshalAs(UnmanagedType.I1)] bool isConsentMandatory, UIntPtr length, IntPtr message);

        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate uint PreConnectCallback(IntPtr context);

        /// <summary>
        /// Receives each WLog message at or above the configured level, already formatted.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate void LogCallback(int level, IntPtr tag, IntPtr message);

        #endregion
    }
}
