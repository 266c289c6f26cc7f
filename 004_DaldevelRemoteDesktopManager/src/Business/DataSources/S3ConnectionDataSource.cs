using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class S3ConnectionDataSource : BaseConnectionDataSource
    {
    }
}
