using System.Text;

namespace Daldevel.Protocols.Core;

// The keyboard side of the terminal: keys become the bytes the server expects (KeyTranslation, with the user's
// key map first), or the answer to a prompt that the session asks on the terminal.
internal partial class Terminal
{
    private readonly object promptLock = new object();
    private TaskCompletionSource<string?>? prompt;
    private readonly StringBuilder promptText = new StringBuilder();
    private bool isPromptEcho;
    private KeyTranslation.KeyTranslator[] keyMap = Array.Empty<KeyTranslation.KeyTranslator>();

    public void SetKeyMap(IEnumerable<TerminalKeyMap>? maps)
    {
        keyMap = maps == null
            ? Array.Empty<KeyTranslation.KeyTranslator>()
            : maps.Select(map => new KeyTranslation.KeyTranslator('\0', map.Key, map.Modifier,
                TerminalModifier.CTRL | TerminalModifier.ALT | TerminalModifier.SHIFT,
                Encoding.UTF8.GetBytes(DaldevelProtocolsHelper.SequenceFromString(map.Sequence)))).ToArray();
    }

    // A key of the keyboard: one that types the character c (TERMINAL_KEY_NORMAL), or one of the other keys.
    public void SendKey(TerminalKeys key, TerminalModifier modifiers, char c = '\0')
    {
        if (HandlePromptKey(key, modifiers, c.ToString()))
        {
            return;
        }

        TerminalModifier state = modifiers & (TerminalModifier.CTRL | TerminalModifier.ALT | TerminalModifier.SHIFT);

        if (!IsCursorKeyAnsi)
        {
            state |= TerminalModifier.CURSOR;
        }

        if (!IsKeypadNormal && !IsApplicationKeypadDisabled)
        {
            state |= TerminalModifier.APP;
        }

        byte[]? sequence = KeyTranslation.Translate(keyMap, key, state, c);

        if (sequence == null)
        {
            return;
        }

        if (key == TerminalKeys.TERMINAL_KEY_RETURN && IsNewLineOnReturn && sequence.Length == 1 && sequence[0] == '\r')
        {
            sequence = "\r\n"u8.ToArray();
        }

        if (key == TerminalKeys.TERMINAL_KEY_BACKSPACE && IsBackspaceNotDestructive && state == TerminalModifier.NONE)
        {
            sequence = "\b"u8.ToArray();
        }

        Send(sequence);
    }

    // Text typed or pasted; a paste is bracketed when the program asked for it.
    public void SendText(string text, bool isPaste = false)
    {
        if (HandlePromptKey(TerminalKeys.TERMINAL_KEY_NORMAL, TerminalModifier.NONE, text))
        {
            return;
        }

        if (isPaste && isBracketedPaste)
        {
            Send("\u001b[200~" + text + "\u001b[201~");
        }
        else
        {
            Send(text);
        }
    }

    // Shows the prompt and returns what is typed up to Return (null when Escape or Ctrl-C is typed, or the session
    // ends); without echo, the answer is not shown.
    public Task<string?> DoPromptAsync(string prompt, bool echo)
    {
        var completion = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);

        lock (promptLock)
        {
            this.prompt?.TrySetResult(null);
            this.prompt = completion;
            promptText.Clear();
            isPromptEcho = echo;
        }

        ParseData(Encoding.UTF8.GetBytes(prompt));

        return completion.Task;
    }

    private void EndPrompt(string? answer)
    {
        TaskCompletionSource<string?>? completion;

        lock (promptLock)
        {
            completion = prompt;
            prompt = null;
            promptText.Clear();
        }

        completion?.TrySetResult(answer);
    }

    private bool HandlePromptKey(TerminalKeys key, TerminalModifier modifiers, string text)
    {
        string? echo = null;
        bool isEnd = false;
        string? answer = null;

        lock (promptLock)
        {
            if (prompt == null)
            {
                return false;
            }

            switch (key)
            {
                case TerminalKeys.TERMINAL_KEY_RETURN:
                case TerminalKeys.TERMINAL_KEY_KEYPAD_ENTER:
                    isEnd = true;
                    answer = promptText.ToString();
                    break;
                case TerminalKeys.TERMINAL_KEY_ESCAPE:
                    isEnd = true;
                    break;
                case TerminalKeys.TERMINAL_KEY_BACKSPACE:
                    if (promptText.Length > 0)
                    {
                        int length = char.IsLowSurrogate(promptText[^1]) && promptText.Length > 1 ? 2 : 1;
                        promptText.Length -= length;
                        echo = isPromptEcho ? "\b \b" : null;
                    }

                    break;
                case TerminalKeys.TERMINAL_KEY_NORMAL:
                    if (modifiers.HasFlag(TerminalModifier.CTRL) && (text == "c" || text == "C"))
                    {
                        isEnd = true;
                        break;
                    }

                    foreach (char c in text)
                    {
                        if (c == '\r' || c == '\n')
                        {
                            isEnd = true;
                            answer = promptText.ToString();
                            break;
                        }

                        if (c == '\b' || c == '\x7f')
                        {
                            if (promptText.Length > 0)
                            {
                                promptText.Length -= 1;
                                echo += isPromptEcho ? "\b \b" : null;
                            }
                        }
                        else if (c >= ' ')
                        {
                            promptText.Append(c);
                            echo += isPromptEcho ? c.ToString() : null;
                        }
                    }

                    break;
            }
        }

        if (echo != null)
        {
            ParseData(Encoding.UTF8.GetBytes(echo));
        }

        if (isEnd)
        {
            ParseData("\r\n"u8);
            EndPrompt(answer);
        }

        return true;
    }
}
