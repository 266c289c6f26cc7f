// Stand-in for Xamarin.Mac's AppKit.NSFont: a font by name, found among the fonts that fontconfig knows on this
// machine (fc-list); the system font is always there. Nothing is drawn with it.
using System;
using System.Diagnostics;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSFont : NSObject
    {
        private NSFont()
        {
        }

        public static NSFont FromFontName(string fontName, double fontSize)
        {
            if (string.IsNullOrEmpty(fontName))
            {
                return null;
            }
            string family = FontConfig("fc-list", ":", "family").Split('\n', ',')
                .Select(x => x.Trim()).FirstOrDefault(x => string.Equals(x, fontName, StringComparison.OrdinalIgnoreCase));
            return family == null ? null : new NSFont();
        }

        public static NSFont SystemFontOfSize(double fontSize) => new NSFont();

        private static string FontConfig(string command, params string[] arguments)
        {
            try
            {
                var info = new ProcessStartInfo(command) { RedirectStandardOutput = true, UseShellExecute = false };
                foreach (string argument in arguments)
                {
                    info.ArgumentList.Add(argument);
                }
                using Process process = Process.Start(info);
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return string.Empty;
            }
        }
    }
}
