using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class SFTPConnectionDataSource : UnavailableConnectionDataSource
    {
        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.Sftp;
    }
}
