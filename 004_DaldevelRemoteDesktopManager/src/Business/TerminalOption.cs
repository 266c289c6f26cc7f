using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class TerminalOption
    {
        [XmlIgnore]
        public bool IsEmpty => true;
    }
}
