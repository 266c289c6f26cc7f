using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class S3ConnectionDataSource : UnavailableConnectionDataSource
    {
        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.S3;
    }
}
