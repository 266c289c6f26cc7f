/*
 * Looks up a font by name and falls back to the system font of the same size.
 */
using AppKit;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class FontHelper
    {
        public static NSFont GetFont(string name, float size)
        {
            return NSFont.FromFontName(name, size) ?? NSFont.SystemFontOfSize(size);
        }
    }
}
