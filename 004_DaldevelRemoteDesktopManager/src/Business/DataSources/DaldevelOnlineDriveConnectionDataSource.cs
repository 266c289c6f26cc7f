using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class DaldevelOnlineDriveConnectionDataSource : BaseConnectionDataSource
    {
    }
}
