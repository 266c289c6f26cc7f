using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The kinds of data source that can be added, one prototype each.
    /// </summary>
    public static class DataSourceTypeManager
    {
        private static readonly List<BaseConnectionDataSource> dataSourceTypes = new List<BaseConnectionDataSource>
        {
            new SQLiteConnectionDataSource(), new XmlConnectionDataSource(), new MariaDBConnectionDataSource(), new MySQLConnectionDataSource(),
            new SQLServerConnectionDataSource(), new RDMSConnectionDataSource(), new HubConnectionDataSource(), new HubPersonalConnectionDataSource(),
            new RDMOConnectionDataSource(), new DaldevelOnlineDriveConnectionDataSource(), new WebConnectionDataSource(), new FtpConnectionDataSource(),
            new SFTPConnectionDataSource(), new WebDavConnectionDataSource(), new S3ConnectionDataSource(), new DropBoxConnectionDataSource(),
            new GoogleDriveConnectionDataSource()
        };

        public static BaseConnectionDataSource[] DataSourceTypes
        {
            get
            {
                lock (dataSourceTypes)
                {
                    return dataSourceTypes.ToArray();
                }
            }
        }

        public static void RegisterDataSource(BaseConnectionDataSource dataSource)
        {
            lock (dataSourceTypes)
            {
                if (dataSource != null && dataSourceTypes.All(d => d.GetType() != dataSource.GetType()))
                {
                    dataSourceTypes.Add(dataSource);
                }
            }
        }
    }
}
