using System;
using System.Runtime.InteropServices;
using static Daldevel.Rdp.Native.NativeRdp;

namespace Daldevel.Rdp.Native
{
    /// <summary>
    /// Slots of FreeRDP's CliprdrClientContext, in pointer-size units.
    /// </summary>
    internal enum CliprdrFunctions
    {
        Handle = 0,
        Custom = 1,
        ServerCapabilities = 2,
        ClientCapabilities = 3,
        MonitorReady = 4,
        TempDirectory = 5,
        ClientFormatList = 6,
        ServerFormatList = 7,
        ClientFormatListResponse = 8,
        ServerFormatListResponse = 9,
        ClientLockClipboardData = 10,
        ServerLockClipboardData = 11,
        ClientUnlockClipboardData = 12,
        ServerUnlockClipboardData = 13,
        ClientFormatDataRequest = 14,
        ServerFormatDataRequest = 15,
        ClientFormatDataResponse = 16,
        ServerFormatDataResponse = 17,
        ClientFileContentsRequest = 18,
        ServerFileContentsRequest = 19,
        ClientFileContentsResponse = 20,
        ServerFileContentsResponse = 21,
    }

    /// <summary>
    /// Slots of the native nowproto channel context, in pointer-size units.
    /// </summary>
    internal enum NowProtoFunctions
    {
        Read = 0,
        Write = 1,
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate uint MonitorReady(IntPtr cliprdr, IntPtr monitorReady);

    #region Constants

    public enum MessageType : short
    {
        CB_MONITOR_READY = Ffi.CB_MONITOR_READY,
        CB_FORMAT_LIST = Ffi.CB_FORMAT_LIST,
        CB_FORMAT_LIST_RESPONSE = Ffi.CB_FORMAT_LIST_RESPONSE,
        CB_FORMAT_DATA_REQUEST = Ffi.CB_FORMAT_DATA_REQUEST,
        CB_FORMAT_DATA_RESPONSE = Ffi.CB_FORMAT_DATA_RESPONSE,
        CB_TEMP_DIRECTORY = Ffi.CB_TEMP_DIRECTORY,
        CB_CLIP_CAPS = Ffi.CB_CLIP_CAPS,
        CB_FILECONTENTS_REQUEST = Ffi.CB_FILECONTENTS_REQUEST,
        CB_FILECONTENTS_RESPONSE = Ffi.CB_FILECONTENTS_RESPONSE,
        CB_LOCK_CLIPDATA = Ffi.CB_LOCK_CLIPDATA,
        CB_UNLOCK_CLIPDATA = Ffi.CB_UNLOCK_CLIPDATA,
    }

    public enum CliprdrMsgType : short
    {
        CB_FILECONTENTS_RESPONSE = MessageType.CB_FILECONTENTS_RESPONSE,
    }

    public enum CliprdrMessageType : short
    {
        CB_FILECONTENTS_REQUEST = MessageType.CB_FILECONTENTS_REQUEST,
    }

    [Flags]
    public enum CliprdrMessageFlags : short
    {
        CB_RESPONSE_OK = Ffi.CB_RESPONSE_OK,
        CB_RESPONSE_FAIL = Ffi.CB_RESPONSE_FAIL,
        CB_ASCII_NAMES = Ffi.CB_ASCII_NAMES,
    }

    public enum CapabilitySetType : short
    {
        CB_CAPSTYPE_GENERAL = Ffi.CB_CAPSTYPE_GENERAL,
    }

    public enum CliprdrCapVersion : uint
    {
        CB_CAPS_VERSION_1 = (uint)Ffi.CB_CAPS_VERSION_1,
        CB_CAPS_VERSION_2 = (uint)Ffi.CB_CAPS_VERSION_2,
    }

    public enum KnownClipboardFormats : uint
    {
        CF_TEXT = Ffi.CF_TEXT,
        CF_DIB = Ffi.CF_DIB,
        CF_UNICODETEXT = Ffi.CF_UNICODETEXT,
        CF_MAX = Ffi.CF_MAX,
    }

    public enum ClipboardFormat : uint
    {
        CF_TEXT = KnownClipboardFormats.CF_TEXT,
        CF_DIB = KnownClipboardFormats.CF_DIB,
        CF_UNICODETEXT = KnownClipboardFormats.CF_UNICODETEXT,
    }

    [Flags]
    public enum FileContentFlags : uint
    {
        Size = (uint)Ffi.FILECONTENTS_SIZE,
        Range = (uint)Ffi.FILECONTENTS_RANGE,
    }

    [Flags]
    public enum FileContentsFlags : uint
    {
        SIZE = FileContentFlags.Size,
        RANGE = FileContentFlags.Range,
    }

    [Flags]
    public enum CliprdrFileContentsFlags : uint
    {
        FILECONTENTS_SIZE = FileContentFlags.Size,
        FILECONTENTS_RANGE = FileContentFlags.Range,
    }

    [Flags]
    public enum FileDescriptorFlags : uint
    {
        FILEDESCRIPTORS_ATTRIBUTES = Ffi.FD_ATTRIBUTES,
        FILEDESCRIPTORS_WRITESTIME = Ffi.FD_WRITESTIME,
        FILEDESCRIPTORS_FILESIZE = Ffi.FD_FILESIZE,
        FILEDESCRIPTORS_SHOWPROGRESSUI = Ffi.FD_SHOWPROGRESSUI,
    }

    [Flags]
    public enum FileAttributes : uint
    {
        FILE_ATTRIBUTE_READONLY = Ffi.FILE_ATTRIBUTE_READONLY,
        FILE_ATTRIBUTE_HIDDEN = Ffi.FILE_ATTRIBUTE_HIDDEN,
        FILE_ATTRIBUTE_SYSTEM = Ffi.FILE_ATTRIBUTE_SYSTEM,
        FILE_ATTRIBUTE_DIRECTORY = Ffi.FILE_ATTRIBUTE_DIRECTORY,
        FILE_ATTRIBUTE_ARCHIVE = Ffi.FILE_ATTRIBUTE_ARCHIVE,
        FILE_ATTRIBUTE_NORMAL = Ffi.FILE_ATTRIBUTE_NORMAL,
    }

    public enum BMPCompressionMode : uint
    {
        BI_RGB = Ffi.BI_RGB,
        BI_BITFIELDS = Ffi.BI_BITFIELDS,
        BI_ALPHABITFIELDS = 6,
    }

    #endregion

    #region Structures

    [StructLayout(LayoutKind.Sequential)]
    public struct CLIPRDR_HEADER
    {
        public short msgType;
        public short msgFlags;
        public uint dataLen;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CLIPRDR_CAPABILITIES
    {
        public CLIPRDR_HEADER common;
        public uint cCapabilitiesSets;
        public IntPtr capabilitySets;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CLIPRDR_GENERAL_CAPABILITY_SET
    {
        public short capabilitySetType;
        public short capabilitySetLength;
        public uint version;
        public uint generalFlags;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CLIPRDR_FORMAT
    {
        public uint formatId;
        public IntPtr formatName;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CLIPRDR_FORMAT_LIST
    {
        public CLIPRDR_HEADER common;
        public uint numFormats;
        public IntPtr formats;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CLIPRDR_FORMAT_LIST_RESPONSE
    {
        public CLIPRDR_HEADER common;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CLIPRDR_FORMAT_DATA_REQUEST
    {
        public CLIPRDR_HEADER common;
        public uint requestedFormatId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CLIPRDR_FORMAT_DATA_RESPONSE
    {
        public CLIPRDR_HEADER common;
        public IntPtr requestedFormatData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CLIPRDR_FILE_CONTENTS_REQUEST
    {
        public CLIPRDR_HEADER common;
        public uint streamId;
        public uint listIndex;
        public uint dwFlags;
        public uint nPositionLow;
        public uint nPositionHigh;
        public uint cbRequested;
        public int haveClipDataId;
        public uint clipDataId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CLIPRDR_FILE_CONTENTS_RESPONSE
    {
        public CLIPRDR_HEADER common;
        public uint streamId;
        public uint cbRequested;
        public IntPtr requestedData;
    }

    /// <summary>
    /// FILEDESCRIPTORW, 592 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CLIPRDR_FILEDESCRIPTOR
    {
        public uint flags;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] reserved1;
        public uint fileAttributes;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] reserved2;
        public ulong lastWriteTime;
        public uint fileSizeHigh;
        public uint fileSizeLow;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 520)] public byte[] fileName;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct BITMAPFILEHEADER
    {
        public ushort bfType;
        public uint bfSize;
        public ushort bfReserved1;
        public ushort bfReserved2;
        public uint bfOffBits;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RGBQUAD
    {
        public byte rgbBlue;
        public byte rgbGreen;
        public byte rgbRed;
        public byte rgbReserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

    #endregion
}
