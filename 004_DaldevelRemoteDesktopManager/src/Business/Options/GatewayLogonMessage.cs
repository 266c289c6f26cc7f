/*
 * Holds a gateway logon message as an XML-serializable record with its entry ID, text,
 * mandatory-display and mandatory-consent flags, and numeric Type, whose initializers match each
 * DefaultValue.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class GatewayLogonMessage
    {
        [DefaultValue(false)]
        public bool ConsentMandatory { get; set; }

        [DefaultValue("")]
        public string EntryID { get; set; } = String.Empty;

        [DefaultValue(false)]
        public bool DisplayMandatory { get; set; }

        [DefaultValue("")]
        public string Message { get; set; } = String.Empty;

        [DefaultValue(1u)]
        public uint Type { get; set; } = 1;
    }
}
