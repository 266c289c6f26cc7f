using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Stand-in: entries kept on Amazon S3, which can't be reached here; the data source reports itself unavailable.
    /// </summary>
    [Serializable]
    public class S3ConnectionDataSource : UnavailableConnectionDataSource
    {
        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.S3;
    }
}
