using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class ConnectionCopyParameters
    {
        [DefaultValue(false)]
        public bool ChangeID { get; set; }

        [DefaultValue(false)]
        public bool IncludePasswordHistory { get; set; }

        [DefaultValue(false)]
        public bool IncludeSubConnections { get; set; }

        [DefaultValue(false)]
        public bool ResolveVariables { get; set; }

        [XmlIgnore]
        public bool IsEmpty => !ChangeID && !IncludePasswordHistory && !IncludeSubConnections && !ResolveVariables;
    }
}
