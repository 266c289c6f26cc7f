using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class DuplicateEntryReportConfiguration
    {
        [XmlIgnore]
        public bool IsEmpty => true;
    }
}
