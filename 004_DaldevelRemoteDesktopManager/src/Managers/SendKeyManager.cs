/*
 * Turns a macro text into simulated keyboard input for a connection, or into script lines for a
 * terminal session. Send first substitutes username, domain, password and other variables. For
 * terminal-capable connections it hands the text to the terminal manager; for all others it splits
 * the text into tokens with SplitCommands, CharReader, ReadBrace and ReadParenthese, then replays
 * them on a background thread in ProcessCommand. ProcessCommand sends each token as a delay, a
 * window focus, a named key, a modifier chord, a SendKeys sequence or plain text. All simulated
 * keystrokes go through the shared keyboardSimulator and are run via ThreadManager.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SendKeyManager
    {
        /// <summary>
        /// The fixed placeholders are replaced in order ($USERNAME$, $DOMAIN$, $PASSWORD$,
        /// $MACRO_PASSWORD$), and the remaining variables are resolved after them. $PASSWORD$ is
        /// replaced only when includePassword is true, and $MACRO_PASSWORD$ only when connection is
        /// non-null. Null or empty input returns at once and sends nothing.
        /// </summary>
        public static void Send(ConnectionEngine engine, string sequence, int delay, int commandDelay, Business.Connection connection, bool includePassword)
        {
            if (string.IsNullOrEmpty(sequence))
                return;

            // Worked out before any substitution because it decides whether password text is
            // escaped for tokenizing or inserted as is.
            var isTerminal = DaldevelTerminalManager.IsTerminalScriptSupported(connection);
            if (sequence.Contains("$USERNAME$"))
            {
                var userName = ConnectionManager.ExtractUserName(engine, connection);
                sequence = sequence.Replace("$USERNAME$", userName);
            }
            if (sequence.Contains("$DOMAIN$"))
            {
                var domain = ConnectionManager.ExtractDomain(engine, connection);
                sequence = sequence.Replace("$DOMAIN$", domain);
            }

            if (includePassword && sequence.Contains("$PASSWORD$"))
            {
                var password = ConnectionManager.ExtractPassword(engine, connection, CredentialResolveMode.UseDefaultRule);
                password = Kernel.ActionService.ResolveSensitiveOrPassword(engine, password);
                // Outside a terminal the password is escaped so the tokenizer keeps it literal:
                // "a%b(" becomes "a{%}b{(}", which SplitCommands yields as "a", "{%}", "b", "{(}"
                // rather than a separate "%" token and an open parenthesis group.
                sequence = sequence.Replace("$PASSWORD$", isTerminal ? password : ReplacePasswordChars(password));
            }

            if (sequence.Contains("$MACRO_PASSWORD$") && connection != null)
            {
                var password = connection.Events.AfterConnectionTypingMacroPassword;
                password = Kernel.ActionService.ResolveSensitiveOrPassword(engine, password);
                sequence = sequence.Replace("$MACRO_PASSWORD$", isTerminal ? password : ReplacePasswordChars(password));
            }

            sequence = VariableManager.ReplaceVariables(engine, sequence, connection, 0, includePassword, !SerializationManager.IsXml(sequence));


            // Terminal connections skip tokenizing entirely and receive the whole substituted text
            // as one script line, run through the UI service, with delay passed on.
            if (isTerminal)
            {
                Kernel.UIService.Invoke(() =>
                {
                    DaldevelTerminalManager.ExecuteTerminalScript(engine, connection, new[] { sequence }, delay);
                });
                return;
            }

            // A brace with no closing brace anywhere is turned into the escaped form: "a{b"
            // becomes "a{{}b", which splits into "a", "{{}", "b".
            if (sequence.Contains("{") && !sequence.Contains("}"))
            {
                sequence = sequence.Replace("{", "{{}");
            }

            // Splitting runs on the calling thread, so a FormatException from ReadParenthese
            // reaches the caller of Send instead of the error handler in ProcessCommand.
            var commands = SplitCommands(sequence);
            // Tokens are typed in the background, so Send returns before any keystroke is sent.
            ThreadManager.ExecuteInBackground(dummyObject =>
            {
                ProcessCommand(delay, commandDelay, commands);
            });
        }

        /// <summary>
        /// Each macro is resolved and becomes one script line, in array order, and all lines are
        /// sent in one call. The resolved text is written back into each macro's Macro property, so
        /// the passed objects keep the substituted values, passwords included. Passwords are not
        /// escaped here because nothing is tokenized.
        /// </summary>
        public static void SendToTerminal(ConnectionEngine engine, Business.TerminalMacro[] terminalMacros, int delay, Business.Connection connection, bool includePassword, IBaseEmbeddedView embeddedView = null)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);
            var commands = new List<string>();

            foreach (var terminalMacro in terminalMacros)
            {
                if (terminalMacro.Macro.Contains("$USERNAME$"))
                {
                    var userName = ConnectionManager.ExtractUserName(engine, connection);
                    terminalMacro.Macro = terminalMacro.Macro.Replace("$USERNAME$", userName);
                }
                if (terminalMacro.Macro.Contains("$DOMAIN$"))
                {
                    var domain = ConnectionManager.ExtractDomain(engine, connection);
                    terminalMacro.Macro = terminalMacro.Macro.Replace("$DOMAIN$", domain);
                }
                if (includePassword && terminalMacro.Macro.Contains("$PASSWORD$"))
                {
                    var password = ConnectionManager.ExtractPassword(engine, connection, CredentialResolveMode.UseDefaultRule);
                    password = Kernel.ActionService.ResolveSensitiveOrPassword(engine, password);
                    terminalMacro.Macro = terminalMacro.Macro.Replace("$PASSWORD$", password);
                }

                if (terminalMacro.Macro.Contains("$MACRO_PASSWORD$") && connection != null)
                {
                    var password = connection.Events.AfterConnectionTypingMacroPassword;
                    password = Kernel.ActionService.ResolveSensitiveOrPassword(engine, password);
                    terminalMacro.Macro = terminalMacro.Macro.Replace("$MACRO_PASSWORD$", password);
                }

                terminalMacro.Macro = VariableManager.ReplaceVariables(engine, terminalMacro.Macro, connection, 0, includePassword);

                commands.Add(terminalMacro.Macro);
            }

            DaldevelTerminalManager.ExecuteTerminalScript(engine, connection, commands.ToArray(), delay);
        }

        /// <summary>
        /// Walks the tokens in order and picks one action per token by substring tests, checked in
        /// this precedence: {DELAY:n}, {DELAY}, previous window, Ctrl-Alt-Del, {WINDOW:...}, then
        /// key handling. Any exception stops the remaining tokens and is reported once.
        /// </summary>
        private static void ProcessCommand(int delay, int commandDelay, IEnumerable<string> commands)
        {
            // Shared across tokens: a modifier token alone, such as "{CTRL}", only records its key
            // here, and the next token is then typed as a chord with it.
            var currentModifierKeyCodes = new List<VirtualKeyCode>();
            try
            {
                foreach (var command in commands)
                {
                    string commandValue = command;

                    // DELAY with value
                    if (Regex.IsMatch(command, @"{DELAY:\d+}", RegexOptions.IgnoreCase))
                    {
                        int menuDelay;
                        // "{DELAY:250}" sleeps 250 ms; a number too large for int fails TryParse
                        // and no sleep happens.
                        if (int.TryParse(Regex.Match(command, @"(?<={DELAY:)(\d+)(?=})", RegexOptions.IgnoreCase).Value, out menuDelay))
                            Thread.Sleep(menuDelay);
                    }
                    // DELAY
                    else if (command.ToUpperInvariant().Contains("{DELAY}"))
                        Thread.Sleep(delay);
                    // PREV-WINDOW
                    else if (command.ToUpperInvariant().Contains("{PREV-WINDOW}") || command.ToUpperInvariant().Contains("{PRE-WINDOW}"))
                    {
                        ThreadManager.Invoke(() => SendFocusPreviousWindows());
                        Thread.Sleep(commandDelay);
                    }
                    // CTRL-ALT-DEL
                    else if (command.ToUpperInvariant().Contains("{CTRL-ALT-DEL}") || command.ToUpperInvariant().Contains("{CTRL-ALT-DELETE}"))
                    {
                        ThreadManager.Invoke(SendCtrlAltDelete);
                        Thread.Sleep(commandDelay);
                    }
                    // WINDOW
                    else if (command.ToUpperInvariant().Contains("{WINDOW:"))
                    {
                        ThreadManager.Invoke(() => SendFindWindow(commandValue));
                        Thread.Sleep(commandDelay);
                    }
                    else
                    {
                        // A new list for each token, so modifiers read by FillModifier for Enter
                        // or Tab never carry into later tokens.
                        var modifier = new List<VirtualKeyCode>();
                        // ENTER
                        if (command.ToUpperInvariant().Contains("{ENTER}"))
                        {
                            ThreadManager.Invoke(() => SendEnter(modifier, commandValue));
                        }
                        // TAB
                        else if (command.ToUpperInvariant().Contains("{TAB}"))
                        {
                            ThreadManager.Invoke(() => SendTab(modifier, commandValue));
                        }
                        // SHIFT-CTRL-ALT-LWIN-KEY
                        else if (ModifierKeyStrings.Any(command.ToUpperInvariant().Contains) || currentModifierKeyCodes.Count > 0)
                        {
                            foreach (string modifierKeyString in ModifierKeyStrings)
                            {
                                if (commandValue.Contains(modifierKeyString, StringComparison.OrdinalIgnoreCase))
                                {
                                    switch (modifierKeyString)
                                    {
                                        case "{SHIFT}":
                                            currentModifierKeyCodes.Add(VirtualKeyCode.LSHIFT);
                                            break;
                                        case "{RSHIFT}":
                                            currentModifierKeyCodes.Add(VirtualKeyCode.RSHIFT);
                                            break;
                                        case "{CTRL}":
                                            currentModifierKeyCodes.Add(VirtualKeyCode.LCONTROL);
                                            break;
                                        case "{RCTRL}":
                                            currentModifierKeyCodes.Add(VirtualKeyCode.RCONTROL);
                                            break;
                                        case "{ALT}":
                                            currentModifierKeyCodes.Add(VirtualKeyCode.LMENU);
                                            break;
                                        case "{LWIN}":
                                            currentModifierKeyCodes.Add(VirtualKeyCode.LWIN);
                                            break;
                                        case "{RWIN}":
                                            currentModifierKeyCodes.Add(VirtualKeyCode.RWIN);
                                            break;
                                    }

                                    // The modifier name is stripped from the token so only the
                                    // keys to press remain.
                                    commandValue = Regex.Replace(commandValue, modifierKeyString, string.Empty, RegexOptions.IgnoreCase);
                                }
                            }
                            // An empty remainder or a lone "+" sends nothing, and pending
                            // modifiers stay recorded for the next token.
                            if (!string.IsNullOrEmpty(commandValue) && commandValue != "+")
                            {
                                var commandCodes = new List<VirtualKeyCode>();

                                // Only supporting A-Z and nothing else for now.
                                // 100% of unicode is not guaranteed, at least A-z is guaranteed to work on all mac.
                                foreach (char c in commandValue)
                                {
                                    // Only letters found in macVKCodes, matched
                                    // case-insensitively, are sent; digits, punctuation and other
                                    // characters are dropped from the chord.
                                    if (macVKCodes.TryGetValue(Char.ToUpper(c), out var macVKCode))
                                    {
                                        commandCodes.Add((VirtualKeyCode)macVKCode);
                                    }
                                }

                                ThreadManager.Invoke(() =>
                                {
                                    keyboardSimulator.ModifiedKeyStroke(currentModifierKeyCodes.ToArray(), commandCodes.ToArray());
                                });
                                // Cleared after each chord so modifiers apply to exactly one
                                // stroke.
                                currentModifierKeyCodes.Clear();
                                Thread.Sleep(commandDelay);
                            }
                        }
                        else if (command == "{")
                        {
                            ThreadManager.Invoke(() => SendKeys.Send("{{}"));
                        }
                        else
                        {
                            // Brace tokens go to SendKeys first; only when it reports false does
                            // the text fall through to plain text entry.
                            if (command.Contains("{"))
                            {
                                bool sentCommand = false;
                                ThreadManager.Invoke(() =>
                                {
                                    sentCommand = SendKeys.Send(commandValue);
                                });

                                if (sentCommand)
                                    continue;
                            }

                            ThreadManager.Invoke(() => keyboardSimulator.SimulateTextEntry(commandValue));
                            // Whitespace-only text is typed without the per-command pause.
                            if (!string.IsNullOrEmpty(commandValue.Trim()))
                                Thread.Sleep(commandDelay);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged always; the dialog includes the full exception at debug level and only
                // its message otherwise.
                ThreadManager.Invoke(() =>
                {
                    LogManager.LogDebug(ex, alwaysLogToFile: true);
                    if (OptionManager.Options.IsDebugLevel(DebugLevel.Debug))
                    {
                        Kernel.UIService.ShowErrorMessage(Properties.MsgResources.UnableToExecuteTheMacroCrLfCrLf + ex, false);
                    }
                    else
                    {
                        Kernel.UIService.ShowErrorMessage(Properties.MsgResources.UnableToExecuteTheMacroCrLfCrLf + ex.Message, false);
                    }
                });
            }
        }

        /// <summary>
        /// The brace names treated as held modifiers, matched case-insensitively inside tokens.
        /// </summary>
        private static readonly string[] ModifierKeyStrings = new string[]
        {
            "{SHIFT}",
            "{RSHIFT}",
            "{CTRL}",
            "{RCTRL}",
            "{ALT}",
            "{LWIN}",
            "{RWIN}",
        };

        public static BaseKeyboardSimulator KeyboardSimulator => keyboardSimulator;

        /// <summary>
        /// Macro used in CLI for SendKeys. It uses the full SendKeys if
        /// one of the command look like a valid SendKeys sequence.
        /// </summary>
        /// <param name="sequence"></param>
        public static void Send(string sequence)
        {
            // Uses a 300 ms {DELAY}, a 50 ms pause between commands, no connection and no password
            // substitution.
            Send(EngineCurrencyManager.CurrentEngine, sequence, 300, 50, null, false);
        }

        public static void SendClipboard()
        {
            var text = ClipboardManager.GetText();
            // Text longer than 200 characters needs a Yes in the warning dialog; any other answer
            // types nothing.
            if (text.Length > 200)
            {
                if (Kernel.UIService.ShowYesNoWarningMessage(Properties.MsgResources.TheLengthOfTheTextYoureAboutToTypeMightCausePerformanceIssuesDoYouWantToContinue) != DialogResult.Yes)
                {
                    return;
                }
            }
            KeyboardSimulator.SimulateTextEntry(text);
        }


        // You should use ThreadManager.Invoke with this method, you assert that you are running on MainThread
        public static void SendCtrlAltDelete()
        {
            // The chord presses CONTROL and MENU together with DELETE in one call.
            KeyboardSimulator.ModifiedKeyStroke(
                new VirtualKeyCode[] { VirtualKeyCode.CONTROL, VirtualKeyCode.MENU },
                VirtualKeyCode.DELETE);
        }

        public static void SendEnter()
        {
            SendEnter(new List<VirtualKeyCode>(), string.Empty);
        }

        public static void SimulateTextEntry(string text)
        {
            keyboardSimulator.SimulateTextEntry(text);
        }
        /// <summary>
        /// Uppercase letters A to Z mapped to key codes that ProcessCommand casts to VirtualKeyCode
        /// for modifier chords; lookups use Char.ToUpper, so lowercase letters match too.
        /// </summary>
        private static readonly Dictionary<char, int> macVKCodes = new Dictionary<char, int>()
        {
            {'A', 0x00},
            {'B', 0x0B},
            {'C', 0x08},
            {'D', 0x02},
            {'E', 0x0E},
            {'F', 0x03},
            {'G', 0x05},
            {'H', 0x04},
            {'I', 0x22},
            {'J', 0x26},
            {'K', 0x28},
            {'L', 0x25},
            {'M', 0x2E},
            {'N', 0x2D},
            {'O', 0x1F},
            {'P', 0x23},
            {'Q', 0x0C},
            {'R', 0x0F},
            {'S', 0x01},
            {'T', 0x11},
            {'U', 0x20},
            {'V', 0x09},
            {'W', 0x0D},
            {'X', 0x07},
            {'Y', 0x10},
            {'Z', 0x06}
        };

        // Returns false if no window was found
        public static bool SendFocusPreviousWindows()
        {
            try
            {
                // Any exception is logged and reported as false, the same as no window found.
                return WindowManager.SendFocusPreviousWindow();
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, alwaysLogToFile: true);
            }

            return false;
        }

        /// <summary>
        /// Characters checked by SplitCommands before flushing pending text as its own token.
        /// </summary>
        private static readonly char[] commandChars = { '+', '^', '%', ' ', '\t' };

        /// <summary>
        /// Resolved once when the class is first used and shared by every send method.
        /// </summary>
        private static readonly BaseKeyboardSimulator keyboardSimulator = ServiceContainer.Resolve<BaseKeyboardSimulator>();

        /// <summary>
        /// Reads one character at a time and returns '\0' once the text is used up, so a literal
        /// '\0' in the input also ends the reading.
        /// </summary>
        private sealed class CharReader
        {
            private int position;
            private readonly string text = string.Empty;

            public CharReader(string str)
            {
                text = str;
            }

            public char ReadChar()
            {
                if (position < 0)
                    return '\0';

                if (position >= text.Length)
                    return '\0';

                var result = text[position];

                position++;

                return result;
            }
        }

        /// <summary>
        /// Maps '+' to LSHIFT, '%' to LMENU, '^' to LCONTROL and '|' to LWIN. Each is added at most
        /// once, always in that order, whatever the order in the command.
        /// </summary>
        private static void FillModifier(string command, IList<VirtualKeyCode> modifier)
        {
            if (command.Contains("+"))
                modifier.Add(VirtualKeyCode.LSHIFT);
            if (command.Contains("%"))
                modifier.Add(VirtualKeyCode.LMENU);
            if (command.Contains("^"))
                modifier.Add(VirtualKeyCode.LCONTROL);
            if (command.Contains("|"))
                modifier.Add(VirtualKeyCode.LWIN);
        }

        /// <summary>
        /// Copies one brace group, starting with the '{' already consumed. It first reads two
        /// characters to catch the short forms "{{}", "{}}" and single-character groups such as
        /// "{%}". Otherwise it copies until the closing '}', recursing into nested groups. End of
        /// input stops reading with what has been copied.
        /// </summary>
        private static void ReadBrace(CharReader charReader, StringBuilder stringBuilder)
        {
            stringBuilder.Append('{');

            var c1 = charReader.ReadChar();
            if (c1 == '\0') return;

            var c2 = charReader.ReadChar();
            if (c2 == '\0') return;

            // Escaped opening brace: "{{}" stands for a literal '{'.
            if (c1 == '{' && c2 == '}')
            {
                stringBuilder.Append("{}");
                return;
            }

            if (c1 == '}' && c2 == '}')
            {
                stringBuilder.Append("}}");
                return;
            }

            // One-character group such as "{(}" or "{a}", copied whole.
            if (c2 == '}')
            {
                stringBuilder.Append(c1);
                stringBuilder.Append(c2);
                return;
            }

            stringBuilder.Append(c1);
            stringBuilder.Append(c2);

            while (true)
            {
                var c = charReader.ReadChar();

                if (c == '\0') return;
                // A ')' ends the group without being copied, giving control back to an enclosing
                // ReadParenthese.
                if (c == ')') return;

                if (c == '(')
                {
                    ReadParenthese(charReader, stringBuilder);
                    continue;
                }

                if (c == '{')
                {
                    ReadBrace(charReader, stringBuilder);
                    continue;
                }

                if (c == '}')
                {
                    stringBuilder.Append(c);
                    return;
                }

                stringBuilder.Append(c);
            }
        }

        /// <summary>
        /// Copies a parenthesis group through its matching ')', recursing into nested parentheses
        /// and braces. Reaching the end of input, or a '}' before the ')', throws FormatException.
        /// </summary>
        private static void ReadParenthese(CharReader charReader, StringBuilder stringBuilder)
        {
            stringBuilder.Append('(');

            while (true)
            {
                var c = charReader.ReadChar();

                if (c == '\0') throw new FormatException();
                if (c == '}') throw new FormatException();

                if (c == ')')
                {
                    stringBuilder.Append(c);
                    return;
                }

                if (c == '(')
                {
                    ReadParenthese(charReader, stringBuilder);
                    continue;
                }

                if (c == '{')
                {
                    ReadBrace(charReader, stringBuilder);
                    continue;
                }

                stringBuilder.Append(c);
            }
        }

        /// <summary>
        /// Wraps each '%', '(' and ')' in braces so the tokenizer reads them as literal characters;
        /// null or empty is returned unchanged.
        /// </summary>
        private static string ReplacePasswordChars(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("%", "{%}").Replace("(", "{(}").Replace(")", "{)}");
        }

        /// <summary>
        /// Presses Enter alone when the command holds none of the FillModifier characters,
        /// otherwise as a chord with them.
        /// </summary>
        private static void SendEnter(List<VirtualKeyCode> modifier, string commandValue)
        {
            FillModifier(commandValue, modifier);
            if (modifier.Count == 0)
            {
                keyboardSimulator.KeyPress(VirtualKeyCode.RETURN);
            }
            else
            {
                keyboardSimulator.ModifiedKeyStroke(modifier.ToArray(), VirtualKeyCode.RETURN);
            }
        }

        /// <summary>
        /// Expects "{WINDOW:title}": Substring(8, Length - 9) drops the eight-character prefix and
        /// the last character, so "{WINDOW:Notepad}" (length 16) gives "Notepad". The first visible
        /// window whose title contains it, case-sensitively, is brought to the front.
        /// </summary>
        private static void SendFindWindow(string commandValue)
        {
            bool sucess = false;

            while (!sucess)
            {
                string windowTitle = commandValue.Trim().Substring(8, commandValue.Length - 9).Trim();

                WindowManager.Refresh();
                foreach (var window in WindowManager.List)
                {
                    if (window.Title.Contains(windowTitle) && window.IsVisible)
                    {
                        WindowManager.ForceForegroundWindow(window);
                        sucess = true;
                        break;
                    }
                }

                if (!sucess)
                {
                    // Each failed pass refreshes the window list again after the user chooses
                    // retry; declining ends the search without focusing anything.
                    if (!Kernel.UIService.ShowRetryMessage(string.Format(Properties.MsgResources.UnableToFindAWindowContainingTheTitleX, windowTitle)))
                        return;
                }
            }
        }

        /// <summary>
        /// With no modifiers it presses COMMAND alone; with modifiers it sends them as a chord with
        /// LWIN.
        /// </summary>
        private static void SendLWin(List<VirtualKeyCode> modifier, string commandValue)
        {
            FillModifier(commandValue, modifier);
            if (modifier.Count == 0)
            {
                keyboardSimulator.KeyPress(VirtualKeyCode.COMMAND);
            }
            else
            {
                keyboardSimulator.ModifiedKeyStroke(modifier.ToArray(), VirtualKeyCode.LWIN);
            }
        }

        /// <summary>
        /// Same pattern as SendEnter, with Tab as the key.
        /// </summary>
        private static void SendTab(List<VirtualKeyCode> modifier, string commandValue)
        {
            FillModifier(commandValue, modifier);
            if (modifier.Count == 0)
            {
                keyboardSimulator.KeyPress(VirtualKeyCode.TAB);
            }
            else
            {
                keyboardSimulator.ModifiedKeyStroke(modifier.ToArray(), VirtualKeyCode.TAB);
            }
        }

        /// <summary>
        /// Breaks the text into tokens: runs of plain text, whole brace groups, whole parenthesis
        /// groups, and single " ", "\t", "%", "+" and "^". Example: "abc{ENTER}" gives "abc",
        /// "{ENTER}", and "+a" gives "+", "a".
        /// </summary>
        private static IEnumerable<string> SplitCommands(string commands)
        {
            if (string.IsNullOrEmpty(commands))
                return new string[0];

            var result = new List<string>();

            var charReader = new CharReader(commands);

            var stringBuilder = new StringBuilder();

            while (true)
            {
                var c = charReader.ReadChar();

                if (c == '\0') break;

                // Closing characters outside a group are dropped: "a}b" yields the single token
                // "ab".
                if (c == ')' || c == '}')
                    continue;

                if (c == ' ' || c == '\t' || c == '(' || c == '{' || c == '%' || c == '+' || c == '^' || c == '|')
                {
                    var cmd = stringBuilder.ToString();
                    // Pending text is emitted as its own token before the separator, and an empty
                    // buffer adds nothing.
                    if (cmd.IndexOfAny(commandChars) < 0)
                    {
                        if (cmd.Length > 0)
                            result.Add(cmd);
                        stringBuilder.Remove(0, stringBuilder.Length);
                    }

                    if (c == '(')
                    {
                        ReadParenthese(charReader, stringBuilder);
                        if (stringBuilder.Length > 0)
                            result.Add(stringBuilder.ToString());
                        stringBuilder.Remove(0, stringBuilder.Length);
                        continue;
                    }

                    if (c == '{')
                    {
                        ReadBrace(charReader, stringBuilder);
                        if (stringBuilder.Length > 0)
                            result.Add(stringBuilder.ToString());
                        stringBuilder.Remove(0, stringBuilder.Length);
                        continue;
                    }

                    if (c == ' ')
                    {
                        result.Add(" ");
                        stringBuilder.Remove(0, stringBuilder.Length);
                        continue;
                    }

                    if (c == '\t')
                    {
                        result.Add("\t");
                        stringBuilder.Remove(0, stringBuilder.Length);
                        continue;
                    }

                    if (c == '%')
                    {
                        result.Add("%");
                        stringBuilder.Remove(0, stringBuilder.Length);
                        continue;
                    }

                    if (c == '+')
                    {
                        result.Add("+");
                        stringBuilder.Remove(0, stringBuilder.Length);
                        continue;
                    }

                    if (c == '^')
                    {
                        result.Add("^");
                        stringBuilder.Remove(0, stringBuilder.Length);
                        continue;
                    }
                }

                // Ordinary characters accumulate here, and so does '|', which has no branch of its
                // own: "a|b" gives "a" then "|b". Text left after the last separator is passed
                // through TrimFalseCommand before being added.
                stringBuilder.Append(c);
            }

            //last command
            if (stringBuilder.Length > 0)
                result.Add(TrimFalseCommand(stringBuilder.ToString()));

            return result.ToArray();
        }

        /// <summary>
        /// Remove false command char like { and }
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private static string TrimFalseCommand(string command)
        {
            // Null or empty becomes an empty string rather than null.
            if (string.IsNullOrEmpty(command))
                return string.Empty;

            // {}} is a false command that send the } char -> result {} -> } needed for the sequenceEntry
            if (command.Length == 3 && command.StartsWith("{") && command.EndsWith("}"))
                return command.Substring(1, 1);

            // Anything other than a three-character brace form is returned unchanged.
            return command;
        }
    }
}
