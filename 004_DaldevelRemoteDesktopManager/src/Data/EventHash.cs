using System;

namespace Daldevel.RemoteDesktopManager.Data
{
    /// <summary>
    /// The events of an entry that the user allowed to run: a hash of them, to ask again when they change.
    /// </summary>
    [Serializable]
    public class EventHash
    {
        public Guid ConnectionGuid { get; set; }

        public string Hash { get; set; }
    }
}
