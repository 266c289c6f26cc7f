using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// MariaDB speaks MySQL's protocol and SQL: the same storage.
    /// </summary>
    [Serializable]
    public class MariaDBConnectionDataSource : MySQLConnectionDataSource
    {
        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.MariaDB;
    }
}
