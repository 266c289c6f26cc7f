using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Stand-in: entries kept on the web service, which can't be reached here; the data source reports itself unavailable.
    /// </summary>
    [Serializable]
    public class WebConnectionDataSource : UnavailableConnectionDataSource
    {
        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.Web;
    }
}
