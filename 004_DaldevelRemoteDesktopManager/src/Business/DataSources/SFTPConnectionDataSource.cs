using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Stand-in: entries kept on an SFTP server, which can't be reached here; the data source reports itself unavailable.
    /// </summary>
    [Serializable]
    public class SFTPConnectionDataSource : UnavailableConnectionDataSource
    {
        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.Sftp;
    }
}
