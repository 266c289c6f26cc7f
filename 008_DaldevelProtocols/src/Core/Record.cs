/*
 * Defines the raw layout of a binary chunked record format: an 8-byte chunk header packed as
 * timer, type and size, followed by the enums that give meaning to the type value and to setup
 * tags.
 */
using System;



namespace Daldevel.Protocols.Core;

/// <summary>
/// Raw data structures sometimes used when parsing and creating binary format
/// </summary>
class Record
{
    public const int ChunkHeaderSize = 8;

    /// <summary>
    /// Equals the ordinal of ChunkType.SIZE_CHANGE, which is 2 because TERMINAL_OUTPUT is 0 and
    /// USER_INPUT is 1.
    /// </summary>
    public const ushort CHUNK_SIZE_CHANGE = 2;

    /// <summary>
    /// Sequential layout with Pack = 1 keeps the struct at 4 + 2 + 2 = 8 bytes with no padding,
    /// which matches ChunkHeaderSize.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct ChunkHeader
    {
        public UInt32 timer;
        public UInt16 type;
        public UInt16 size;
    }

    public enum Tag
    {
        TERMINAL_LINE_COUNT_MAX = 19,
        IS_POORMAN_GRAPHIC = 28,
        IS_CURSOR_KEY_ANSI = 34,
        IS_KEYPAD_NORMAL = 35,
        IS_AUTO_WRAP = 36,
        IS_APPLICATION_KEYPAD_DISABLED = 37,
        IS_BACKSPACE_NOT_DESTRUCTIVE = 38,
        IS_NEWLINE_ON_RETURN = 39,
        IS_RETURN_ON_NEWLINE = 40,
        PRINT_SUBSTITUTE_CHAR = 46,
    }

    public enum ChunkType
    {
        TERMINAL_OUTPUT,
        USER_INPUT,
        SIZE_CHANGE,
        LOG,
        TERMINAL_SETUP,
    }
}
