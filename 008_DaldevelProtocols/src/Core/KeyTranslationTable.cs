using System.Text;

using static Daldevel.Protocols.Core.KeyTranslation.Tristate;

namespace Daldevel.Protocols.Core;

// The xterm key table: the first translator whose key, character and modifiers match gives the bytes. The
// modifiers a translator leaves open (X) are added to cursor and function key sequences the xterm way
// (ESC [ 1 ; 1+shift+2*alt+4*ctrl A); Alt puts ESC before the others.
internal partial class KeyTranslation
{
    private static byte[] B(string s) => Encoding.UTF8.GetBytes(s);

    private static KeyTranslator K(TerminalKeys key, string sequence, Tristate cursor = CURSOR_X, Tristate app = APP_X,
        Tristate shift = SHIFT_X, Tristate ctrl = CTRL_X)
        => new KeyTranslator(key, shift, ctrl, ALT_X, app, cursor, B(sequence));

    public static readonly KeyTranslator[] Table =
    {
        K(TerminalKeys.TERMINAL_KEY_UP, "\u001bOA", CURSOR_1),
        K(TerminalKeys.TERMINAL_KEY_UP, "\u001b[A"),
        K(TerminalKeys.TERMINAL_KEY_DOWN, "\u001bOB", CURSOR_1),
        K(TerminalKeys.TERMINAL_KEY_DOWN, "\u001b[B"),
        K(TerminalKeys.TERMINAL_KEY_RIGHT, "\u001bOC", CURSOR_1),
        K(TerminalKeys.TERMINAL_KEY_RIGHT, "\u001b[C"),
        K(TerminalKeys.TERMINAL_KEY_LEFT, "\u001bOD", CURSOR_1),
        K(TerminalKeys.TERMINAL_KEY_LEFT, "\u001b[D"),
        K(TerminalKeys.TERMINAL_KEY_HOME, "\u001bOH", CURSOR_1),
        K(TerminalKeys.TERMINAL_KEY_HOME, "\u001b[H"),
        K(TerminalKeys.TERMINAL_KEY_END, "\u001bOF", CURSOR_1),
        K(TerminalKeys.TERMINAL_KEY_END, "\u001b[F"),
        K(TerminalKeys.TERMINAL_KEY_INSERT, "\u001b[2~"),
        K(TerminalKeys.TERMINAL_KEY_DELETE, "\u001b[3~"),
        K(TerminalKeys.TERMINAL_KEY_PAGE_UP, "\u001b[5~"),
        K(TerminalKeys.TERMINAL_KEY_PAGE_DOWN, "\u001b[6~"),
        K(TerminalKeys.TERMINAL_KEY_BACKSPACE, "\b", ctrl: CTRL_1),
        K(TerminalKeys.TERMINAL_KEY_BACKSPACE, "\u007f"),
        K(TerminalKeys.TERMINAL_KEY_TAB, "\u001b[Z", shift: SHIFT_1),
        K(TerminalKeys.TERMINAL_KEY_TAB, "\t"),
        K(TerminalKeys.TERMINAL_KEY_RETURN, "\r"),
        K(TerminalKeys.TERMINAL_KEY_ESCAPE, "\u001b"),
        K(TerminalKeys.TERMINAL_KEY_F1, "\u001bOP"),
        K(TerminalKeys.TERMINAL_KEY_F2, "\u001bOQ"),
        K(TerminalKeys.TERMINAL_KEY_F3, "\u001bOR"),
        K(TerminalKeys.TERMINAL_KEY_F4, "\u001bOS"),
        K(TerminalKeys.TERMINAL_KEY_F5, "\u001b[15~"),
        K(TerminalKeys.TERMINAL_KEY_F6, "\u001b[17~"),
        K(TerminalKeys.TERMINAL_KEY_F7, "\u001b[18~"),
        K(TerminalKeys.TERMINAL_KEY_F8, "\u001b[19~"),
        K(TerminalKeys.TERMINAL_KEY_F9, "\u001b[20~"),
        K(TerminalKeys.TERMINAL_KEY_F10, "\u001b[21~"),
        K(TerminalKeys.TERMINAL_KEY_F11, "\u001b[23~"),
        K(TerminalKeys.TERMINAL_KEY_F12, "\u001b[24~"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_0, "\u001bOp", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_0, "0"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_1, "\u001bOq", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_1, "1"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_2, "\u001bOr", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_2, "2"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_3, "\u001bOs", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_3, "3"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_4, "\u001bOt", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_4, "4"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_5, "\u001bOu", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_5, "5"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_6, "\u001bOv", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_6, "6"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_7, "\u001bOw", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_7, "7"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_8, "\u001bOx", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_8, "8"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_9, "\u001bOy", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_9, "9"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_DECIMAL, "\u001bOn", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_DECIMAL, "."),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_PLUS, "\u001bOk", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_PLUS, "+"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_MINUS, "\u001bOm", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_MINUS, "-"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_MULTIPLY, "\u001bOj", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_MULTIPLY, "*"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_DIVIDE, "\u001bOo", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_DIVIDE, "/"),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_ENTER, "\u001bOM", app: APP_1),
        K(TerminalKeys.TERMINAL_KEY_KEYPAD_ENTER, "\r"),
        new KeyTranslator(' ', SHIFT_X, CTRL_1, ALT_X, APP_X, CURSOR_X, new byte[] { 0 }),
        new KeyTranslator('2', SHIFT_X, CTRL_1, ALT_X, APP_X, CURSOR_X, new byte[] { 0 }),
        new KeyTranslator('/', SHIFT_X, CTRL_1, ALT_X, APP_X, CURSOR_X, new byte[] { 0x1f }),
        new KeyTranslator('?', SHIFT_X, CTRL_1, ALT_X, APP_X, CURSOR_X, new byte[] { 0x7f }),
        new KeyTranslator()
    };

    // The bytes for a key (the user's translators first), null when it has none.
    public static byte[]? Translate(KeyTranslator[] userTable, TerminalKeys key, TerminalModifier state, char c)
    {
        foreach (var table in new[] { userTable, Table })
        {
            foreach (var translator in table)
            {
                if (translator.keyCode == TerminalKeys.TRANSLATION_END)
                {
                    break;
                }

                if (translator.keyCode == key && (key != TerminalKeys.TERMINAL_KEY_NORMAL || translator.c == c) &&
                    (state & translator.modifierMask) == translator.modifiers)
                {
                    return AddModifiers(translator.sequence, state & ~translator.modifierMask);
                }
            }
        }

        if (key != TerminalKeys.TERMINAL_KEY_NORMAL || c == '\0')
        {
            return null;
        }

        byte[] bytes = B(c.ToString());

        if (state.HasFlag(TerminalModifier.CTRL) && bytes.Length == 1)
        {
            char upper = char.ToUpperInvariant(c);

            if (upper >= '@' && upper <= '_')
            {
                bytes[0] = (byte)(upper & 0x1f);
            }
        }

        return state.HasFlag(TerminalModifier.ALT) ? [0x1b, .. bytes] : bytes;
    }

    private static byte[] AddModifiers(byte[] sequence, TerminalModifier open)
    {
        int code = 1 + (open.HasFlag(TerminalModifier.SHIFT) ? 1 : 0) + (open.HasFlag(TerminalModifier.ALT) ? 2 : 0) +
                   (open.HasFlag(TerminalModifier.CTRL) ? 4 : 0);

        if (code == 1)
        {
            return sequence;
        }

        if (sequence.Length >= 3 && sequence[0] == 0x1b && (sequence[1] == '[' || sequence[1] == 'O'))
        {
            // ESC [ A and ESC O P become ESC [ 1 ; m A, ESC [ 5 ~ becomes ESC [ 5 ; m ~
            string text = Encoding.ASCII.GetString(sequence, 2, sequence.Length - 3);
            char final = (char)sequence[^1];
            return B($"\u001b[{(text.Length == 0 ? "1" : text)};{code}{final}");
        }

        return open.HasFlag(TerminalModifier.ALT) ? [0x1b, .. sequence] : sequence;
    }
}
