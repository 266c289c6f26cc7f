/*
 * Holds one application shortcut setting for XML serialization: a name, a mode, a key equivalent
 * and a modifier mask. The ShouldSerialize methods make XmlSerializer write the key and mask only
 * in CustomShortcut mode. UnknownProperties keeps child elements the class does not map.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class ApplicationShortcut
    {
        /// <summary>
        /// Starting values equal each DefaultValue attribute, so a shortcut left unchanged writes
        /// none of them to XML.
        /// </summary>
        public ApplicationShortcut()
        {
            Mode = ApplicationShortcutMode.DefaultAction;
            Name = String.Empty;
            KeyEquivalent = String.Empty;
            ModifierMask = 0;
        }

        [DefaultValue("")]
        public string KeyEquivalent { get; set; }

        [DefaultValue(ApplicationShortcutMode.DefaultAction)]
        public ApplicationShortcutMode Mode { get; set; }

        [DefaultValue(0u)]
        public uint ModifierMask { get; set; }

        [DefaultValue("")]
        public string Name { get; set; }

        [XmlAnyElement()]
        public XmlElement[] UnknownProperties { get; set; }

        public bool ShouldSerializeKeyEquivalent() { return Mode == ApplicationShortcutMode.CustomShortcut; }
        public bool ShouldSerializeModifierMask() { return Mode == ApplicationShortcutMode.CustomShortcut; }
    }
}
