using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class WebConnectionDataSource : BaseConnectionDataSource
    {
    }
}
