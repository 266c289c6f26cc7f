using System.Collections.Generic;
using AppKit;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class ShortcutManager
    {
        public static List<Shortcut> Shortcuts { get; } = new List<Shortcut>();

        public class Shortcut
        {
            public string Name { get; set; }

            public string KeyEquivalent { get; set; }

            public NSEventModifierMask ModifierMask { get; set; }
        }
    }
}
