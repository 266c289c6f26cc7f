using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class DropBoxConnectionDataSource : BaseConnectionDataSource
    {
    }
}
