using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class RDMOConnectionDataSource : UnavailableConnectionDataSource
    {
        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.Online;
    }
}
