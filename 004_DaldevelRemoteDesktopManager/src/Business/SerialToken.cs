using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class SerialToken
    {
        public string Serial { get; set; }

        public string SerialJwt { get; set; }

        public Guid DataSourceID { get; set; }
    }
}
