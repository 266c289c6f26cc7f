/*
 * Describes a key combination to ignore, either as a raw key code with a modifier mask or as the
 * name of a shortcut in ShortcutManager. Mode decides which of those fields the ShouldSerialize
 * methods let XmlSerializer write. The XmlIgnore shortcut fields stay null and 0 until
 * ResolveShortcut copies them from the matching shortcut, so call it after loading or after
 * changing Mode or ShortcutName.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class IgnoredKeyCombination
    {
        public IgnoredKeyCombination()
        {
            Mode = IgnoredKeyCombinationMode.KeyAndModifier;
            // -1 matches DefaultValue(-1), so an unset key code is left out of the XML.
            KeyCode = -1;
            ModifierMask = 0;
            ShortcutName = string.Empty;
        }

        public IgnoredKeyCombination(string shortcutName)
        {
            Mode = IgnoredKeyCombinationMode.Shortcut;
            KeyCode = -1;
            ModifierMask = 0;
            ShortcutName = shortcutName;
        }

        public IgnoredKeyCombination(int keyCode, uint modifierMask)
        {
            Mode = IgnoredKeyCombinationMode.KeyAndModifier;
            KeyCode = keyCode;
            ModifierMask = modifierMask;
            ShortcutName = string.Empty;
        }

        [DefaultValue(-1)]
        public int KeyCode { get; set; }

        [DefaultValue(IgnoredKeyCombinationMode.KeyAndModifier)]
        public IgnoredKeyCombinationMode Mode { get; set; }

        [DefaultValue(0u)]
        public uint ModifierMask { get; set; }

        [XmlIgnore]
        public string ShortcutKeyEquivalent { get; private set; }

        [XmlIgnore]
        public uint ShortcutModifierMask { get; private set; }

        [DefaultValue("")]
        public string ShortcutName { get; set; }

        [XmlAnyElement()]
        public XmlElement[] UnknownProperties { get; set; }

        /// <summary>
        /// Clears earlier results first, so a mode other than Shortcut, or a name with no match,
        /// leaves null and 0. Names are compared with exact, case-sensitive equality and the first
        /// match wins.
        /// </summary>
        public void ResolveShortcut()
        {
            ShortcutKeyEquivalent = null;
            ShortcutModifierMask = 0;

            if (Mode != IgnoredKeyCombinationMode.Shortcut)
                return;

            ShortcutManager.Shortcut shortcut = ShortcutManager.Shortcuts.FirstOrDefault(shortcut =>
            {
                return shortcut.Name == ShortcutName;
            });

            if (shortcut != null)
            {
                ShortcutKeyEquivalent = shortcut.KeyEquivalent;
                ShortcutModifierMask = (uint)shortcut.ModifierMask;
            }
        }

        /// <summary>
        /// Each mode writes only its own fields; the other mode's values stay in memory but are
        /// dropped from the XML.
        /// </summary>
        public bool ShouldSerializeKeyCode() { return Mode == IgnoredKeyCombinationMode.KeyAndModifier; }

        public bool ShouldSerializeModifierMask() { return Mode == IgnoredKeyCombinationMode.KeyAndModifier; }

        public bool ShouldSerializeShortcutName() { return Mode == IgnoredKeyCombinationMode.Shortcut; }
    }
}
