using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;

namespace System.Windows.Forms
{
    /// <summary>
    /// The keys of a SendKeys sequence that the keyboard simulator has no other way to type: a key name in braces
    /// ({BACKSPACE}, {ESC}, {SPACE}, {DEL}...), optionally repeated ({TAB 3}), and a literal character in braces ({{}, {+}).
    /// </summary>
    public static class SendKeys
    {
        private static readonly Regex KeyPattern = new Regex(@"^\{(?<key>[^\s{}]+|[{}])(?:\s+(?<count>\d+))?\}$");

        /// <summary>
        /// Types the sequence and returns true, or returns false when it is no such key.
        /// </summary>
        public static bool Send(string keys)
        {
            Match match = KeyPattern.Match(keys ?? string.Empty);
            if (!match.Success)
            {
                return false;
            }

            string key = match.Groups["key"].Value;
            int count = match.Groups["count"].Success ? int.Parse(match.Groups["count"].Value) : 1;
            BaseKeyboardSimulator simulator = SendKeyManager.KeyboardSimulator;
            VirtualKeyCode? keyCode = key.ToUpperInvariant() switch
            {
                "BACKSPACE" or "BS" or "BKSP" => VirtualKeyCode.BACK,
                "DELETE" or "DEL" => VirtualKeyCode.DELETE,
                "ESC" => VirtualKeyCode.ESCAPE,
                "SPACE" => VirtualKeyCode.SPACE,
                "TAB" => VirtualKeyCode.TAB,
                "ENTER" => VirtualKeyCode.RETURN,
                _ => null
            };
            if (keyCode is null && key.Length != 1)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                if (keyCode is null)
                {
                    simulator.SimulateTextEntry(key);
                }
                else
                {
                    simulator.KeyPress(keyCode.Value);
                }
            }
            return true;
        }
    }
}
