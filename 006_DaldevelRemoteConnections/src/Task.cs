/*
 * Holds one RDPSettings, created fresh whenever a Task is constructed.
 */
namespace Daldevel.RemoteConnections {
    public class Task {
        public RDPSettings Settings { get; set; }

        public Task() {
            this.Settings = new RDPSettings();
        }
    }
}
