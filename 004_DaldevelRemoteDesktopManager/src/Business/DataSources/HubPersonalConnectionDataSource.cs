using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class HubPersonalConnectionDataSource : BaseConnectionDataSource
    {
    }
}
