/*
 * Packs a character's display attribute into 16 bytes: a flags word followed by colour bytes. Two
 * private 64-bit words overlay the same memory, so clearing, merging and comparing work on the
 * whole value in two operations each.
 */
using System.Runtime.InteropServices;

namespace Daldevel.Protocols.Core
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct Attribute
    {
        public const uint BOLD = 1;
        public const uint UNDERLINE = 2;
        public const uint BLINK = 4;
        public const uint INVERSE = 8;
        public const uint SYNTAX_UNDERLINE = 16;
        public const uint USE_TEXT_COLOR = 32;
        public const uint USE_BACK_COLOR = 64;
        public const uint SYNTAX_BOLD = 128;
        public const uint TRUE_TEXT_COLOR = 256;
        public const uint TRUE_BACK_COLOR = 512;
        public const uint USE_TEXT_HIGHLIGHT = 1024;
        public const uint USE_BACK_HIGHLIGHT = 2048;
        public const uint TRUE_TEXT_HIGHLIGHT = 4096;
        public const uint TRUE_BACK_HIGHLIGHT = 8192;
        public const uint SYNTAX_HIGHLIGHT_DONE = 16384;

        /// <summary>
        /// l1 covers bytes 0 to 7: Flags, the text colour bytes and BackColor/BackR. l2 covers
        /// bytes 8 to 15, which hold the rest of the back colour and both highlight colours.
        /// </summary>
        [FieldOffset(0)]
        private ulong l1;

        [FieldOffset(8)]
        private ulong l2;

        [FieldOffset(0)]
        public uint Flags;

        /// <summary>
        /// A colour index and the R byte of the matching RGB triple share one offset, so only one
        /// of the two can be stored at a time; the same holds for each of the four colour groups.
        /// </summary>
        [FieldOffset(4)]
        public byte TextColor;

        [FieldOffset(4)]
        public byte TextR;

        [FieldOffset(5)]
        public byte TextG;

        [FieldOffset(6)]
        public byte TextB;

        [FieldOffset(7)]
        public byte BackColor;

        [FieldOffset(7)]
        public byte BackR;

        [FieldOffset(8)]
        public byte BackG;

        [FieldOffset(9)]
        public byte BackB;

        [FieldOffset(10)]
        public byte TextHighlightColor;

        [FieldOffset(10)]
        public byte TextHighlightR;

        [FieldOffset(11)]
        public byte TextHighlightG;

        [FieldOffset(12)]
        public byte TextHighlightB;

        [FieldOffset(13)]
        public byte BackHighlightColor;

        [FieldOffset(13)]
        public byte BackHighlightR;

        [FieldOffset(14)]
        public byte BackHighlightG;

        [FieldOffset(15)]
        public byte BackHighlightB;

        public void Clear()
        {
            this.l1 = 0;
            this.l2 = 0;
        }

        /// <summary>
        /// Clears every bit that is set in other, including colour bytes. With Flags 9 (BOLD and
        /// INVERSE) and other holding only BOLD, Flags becomes 8.
        /// </summary>
        public void Clear(Attribute other)
        {
            this.l1 &= ~other.l1;
            this.l2 &= ~other.l2;
        }

        public readonly bool Equals(Attribute other)
            => this.l1 == other.l1 && this.l2 == other.l2;

        public readonly bool IsEmpty()
            => this.l1 == 0 && this.l2 == 0;

        /// <summary>
        /// ORs other into this value, so colour bytes come through exactly only where the target's
        /// bytes are already zero.
        /// </summary>
        public void Set(Attribute other)
        {
            this.l1 |= other.l1;
            this.l2 |= other.l2;
        }
    }
}
