namespace Daldevel.RemoteDesktopManager
{
    public static class AppleScriptExtensions
    {
        /// <summary>
        /// The text quoted for a string of AppleScript: backslashes and double quotes escaped.
        /// </summary>
        public static string Escape(this string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
