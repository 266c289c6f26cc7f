using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// The options that hold secrets: the data sources (with their passwords), kept in the options file.
    /// </summary>
    public class OptionSensitive
    {
        public BaseConnectionDataSource[] DataSources => OptionManager.Options.DataSourcesLegacy ?? Array.Empty<BaseConnectionDataSource>();

        public bool HasDataSources => DataSources.Length > 0;

        public BaseConnectionDataSource FirstDataSource => DataSources.FirstOrDefault();

        public void AddDataSource(BaseConnectionDataSource dataSource)
        {
            OptionManager.Options.DataSourcesLegacy = DataSources.Append(dataSource).ToArray();
        }

        public bool RemoveDataSource(BaseConnectionDataSource dataSource)
        {
            BaseConnectionDataSource[] dataSources = DataSources;
            if (!dataSources.Contains(dataSource))
            {
                return false;
            }
            OptionManager.Options.DataSourcesLegacy = dataSources.Where(d => d != dataSource).ToArray();
            dataSource.IsRemoved = true;
            return true;
        }
    }

    /// <summary>
    /// Options kept apart from the main file: the system messages that the user chose not to see again.
    /// </summary>
    [Serializable]
    public class OptionExtension
    {
        public List<IgnoredSystemMessageInfo> IgnoredSystemMessageList { get; set; } = new List<IgnoredSystemMessageInfo>();
    }
}
