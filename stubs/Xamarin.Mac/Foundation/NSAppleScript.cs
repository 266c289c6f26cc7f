// Stand-in for Xamarin.Mac's Foundation.NSAppleScript: no AppleScript runs here. The script is read line by line and
// the statements that raise a window and activate an application ("tell application "System Events" to tell process
// "P" to perform action "AXRaise" of window "W"", "tell application "P" to activate") act on the windows on screen
// (AppKit.NSWindow) of this process, the only application known. Anything else is an error, as is an unknown
// application or window.
using System.Linq;
using System.Text.RegularExpressions;
using AppKit;

namespace Foundation
{
    public class NSAppleScript : NSObject
    {
        private const string Text = "\"((?:[^\"\\\\]|\\\\.)*)\"";
        private static readonly Regex Raise = new Regex($"^tell application \"System Events\" to tell process {Text} to perform action \"AXRaise\" of window {Text}$");
        private static readonly Regex Activate = new Regex($"^tell application {Text} to activate$");

        private readonly string source;

        public NSAppleScript(string source)
        {
            this.source = source ?? string.Empty;
        }

        public NSObject ExecuteAndReturnError(out NSDictionary errorInfo)
        {
            errorInfo = null;
            NSRunningApplication application = NSRunningApplication.CurrentApplication;
            foreach (string line in source.Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                Match match;
                string error = null;
                if ((match = Raise.Match(line)).Success)
                {
                    string process = Unescape(match.Groups[1].Value), title = Unescape(match.Groups[2].Value);
                    NSWindow window = process == application.LocalizedName ? NSWindow.OnScreen.FirstOrDefault(x => x.Title == title) : null;
                    if (window == null)
                    {
                        error = $"System Events got an error: Can’t get window \"{title}\" of process \"{process}\".";
                    }
                    else
                    {
                        window.MakeKeyAndOrderFront(null);
                    }
                }
                else if ((match = Activate.Match(line)).Success)
                {
                    string name = Unescape(match.Groups[1].Value);
                    if (name != application.LocalizedName)
                    {
                        error = $"Can’t get application \"{name}\".";
                    }
                    else
                    {
                        application.Activate();
                    }
                }
                else
                {
                    error = "Syntax error: the statement is not understood here: " + line;
                }

                if (error != null)
                {
                    errorInfo = NSDictionary.FromObjectAndKey(new NSString(error), new NSString("NSAppleScriptErrorBriefMessage"));
                    return null;
                }
            }
            return new NSString(string.Empty);
        }

        private static string Unescape(string value) => Regex.Replace(value, "\\\\(.)", "$1");
    }
}
