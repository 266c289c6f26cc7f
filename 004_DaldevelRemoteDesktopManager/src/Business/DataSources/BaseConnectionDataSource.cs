using System;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public abstract class BaseConnectionDataSource
    {
        protected BaseConnectionDataSource()
        {
            ID = Guid.NewGuid();
            Name = string.Empty;
        }

        public Guid ID { get; set; }

        [DefaultValue("")]
        public string Name { get; set; }
    }
}
