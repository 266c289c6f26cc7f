/*
 * Describes one entry of a translation table that maps a character or a terminal key, under a
 * required modifier state, to the byte sequence emitted for it. Each modifier is passed as a
 * Tristate, which says both whether it matters and what value it must have. The constructors fold
 * these into two bit sets: modifiers holds the required values and modifierMask picks which bits
 * are checked.
 */
using System.Buffers.Text;

// ReSharper disable StringLiteralTypo

namespace Daldevel.Protocols.Core;

internal partial class KeyTranslation
{
    /// <summary>
    /// Each member packs a mask bit in the high byte and the required value in the low byte. The _1
    /// members set both, _0 sets only the mask, and every _X is 0, so that modifier is left out of
    /// both sets.
    /// </summary>
    public enum Tristate { SHIFT_0 = 4<<8, SHIFT_1 = 4<<8 | 4, SHIFT_X = 0,
        CTRL_0 = 1<<8, CTRL_1 = 1<<8 | 1, CTRL_X = 0,
        ALT_0 = 2<<8, ALT_1 = 2<<8 | 2, ALT_X = 0,
        APP_0 = 16<<8, APP_1 = 16<<8 | 16, APP_X = 0,
        CURSOR_0 = 32<<8, CURSOR_1 = 32<<8 | 32, CURSOR_X = 0
    }
    
    // Struct defining mapping of ASCII text to terminal keys, escape sequences
    public struct KeyTranslator
    {
        public char c;
        public TerminalKeys keyCode;
        public TerminalModifier modifiers;
        public TerminalModifier modifierMask;
        public byte[] sequence;

        public KeyTranslator(char c, TerminalKeys keyCode, Tristate shift, Tristate ctrl, Tristate alt, Tristate app,
            Tristate cursor, byte[] bytes)
        {
            this.c = c;
            this.keyCode = keyCode;
            // Example: SHIFT_1 and CTRL_0 with the rest _X OR to 0x504, so modifiers is 4 and
            // modifierMask is 5; ctrl is checked but must be clear.
            this.modifiers = (TerminalModifier)(((int)shift | (int)ctrl | (int)alt | (int)app | (int)cursor) & 255);
            this.modifierMask = (TerminalModifier)(((int)shift | (int)ctrl | (int)alt | (int)app | (int)cursor) >> 8);
            this.sequence = bytes;
        }
        
        /// <summary>
        /// Entry with no character, key code TRANSLATION_END, no modifiers and an empty sequence.
        /// </summary>
        public KeyTranslator()
        {
            this.c = '\0';
            this.modifiers = TerminalModifier.NONE;
            this.modifierMask = TerminalModifier.NONE;
            this.keyCode = TerminalKeys.TRANSLATION_END;
            this.sequence = Array.Empty<byte>();
        }
        
        /// <summary>
        /// Constructor for non-character mappings - such as cursor keys
        /// </summary>
        public KeyTranslator(TerminalKeys keyCode, Tristate shift, Tristate ctrl, Tristate alt, Tristate app,
            Tristate cursor, byte[] bytes) : this('\0', keyCode, shift, ctrl, alt, app, cursor, bytes)
        {
        }
        
        /// <summary>
        /// Constructor for character mappings - encapsulate with default key code
        /// </summary>
        public KeyTranslator(char c, Tristate shift, Tristate ctrl, Tristate alt, Tristate app,
            Tristate cursor, byte[] bytes) : this(c, TerminalKeys.TERMINAL_KEY_NORMAL, shift, ctrl, alt, app, cursor, bytes)
        {
        }
        
        public KeyTranslator(char c, TerminalKeys keyCode, TerminalModifier modifiers, TerminalModifier modifierMask, byte[] bytes)
        {
            this.c = c;
            this.keyCode = keyCode;
            this.modifiers = modifiers;
            this.modifierMask = modifierMask;
            this.sequence = bytes;
        }
    }
}
