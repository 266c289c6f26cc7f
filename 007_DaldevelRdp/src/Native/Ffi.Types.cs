using System;
using System.Runtime.InteropServices;

namespace Daldevel.Rdp.Native
{
    public unsafe partial class NativeRdp
    {
        internal static partial class Ffi
        {
            #region CliprdrClientContext functions

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate uint Capabilities(IntPtr context, IntPtr capabilities);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate uint FormatList(IntPtr context, IntPtr formatList);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate uint FormatListResponse(IntPtr context, IntPtr formatListResponse);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate uint LockClipboardData(IntPtr context, IntPtr lockClipboardData);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate uint UnlockClipboardData(IntPtr context, IntPtr unlockClipboardData);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate uint FormatDataRequest(IntPtr context, IntPtr formatDataRequest);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate uint FormatDataResponse(IntPtr context, IntPtr formatDataResponse);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate uint FileContentsRequest(IntPtr context, IntPtr fileContentsRequest);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate uint FileContentsResponse(IntPtr context, IntPtr fileContentsResponse);

            #endregion

            #region NowProto functions

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate uint Read(IntPtr agent, IntPtr data, nuint size);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate uint Write(IntPtr agent, IntPtr data, int size);

            #endregion

            #region Smartcard

            [StructLayout(LayoutKind.Sequential)]
            internal struct SmartCardKeyInfo
            {
                public IntPtr certPath;
                public IntPtr keyPath;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct SmartCardCertInfo
            {
                [MarshalAs(UnmanagedType.LPWStr)] public string csp;
                [MarshalAs(UnmanagedType.LPWStr)] public string reader;
                public IntPtr certificate;
                public IntPtr pkInitArgs;
                public uint slotId;
                public IntPtr keyName;
                [MarshalAs(UnmanagedType.LPWStr)] public string containerName;
                public IntPtr upn;
                public IntPtr userHint;
                public IntPtr domainHint;
                public IntPtr subject;
                public IntPtr issuer;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public byte[] sha1Hash;
                public IntPtr key_info;
            }

            #endregion

            internal static class NativeMethods
            {
            }
        }
    }
}
