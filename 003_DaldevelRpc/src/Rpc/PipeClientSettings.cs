/*
 * Client settings that connect over a named pipe, opening a connection each time Connect is
 * called.
 */
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc
{
    public class PipeClientSettings : ClientSettings
    {
        public PipeClientSettings(string pipeName)
        {
            PipeName = pipeName;
        }

        public string PipeName { get; }

        internal override BaseConnection Connect()
        {
            return PipeConnection.Connect(PipeName);
        }
    }
}
