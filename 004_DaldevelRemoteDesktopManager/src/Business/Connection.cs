using System;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class Connection
    {
        public Connection()
        {
            ID = Guid.NewGuid();
            Name = string.Empty;
        }

        public Guid ID { get; set; }

        [DefaultValue("")]
        public string Name { get; set; }

        [DefaultValue(false)]
        public bool LocalTemplate { get; set; }
    }
}
