/*
 * Server settings that listen on a named pipe, wrapping a pipe listener in the ConnectionListener
 * that Server starts.
 */
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc
{
    public class PipeServerSettings : ServerSettings
    {
        public PipeServerSettings(string pipeName)
        {
            PipeName = pipeName;
        }

        public string PipeName { get; }

        internal override ConnectionListener CreateListener()
        {
            return new ConnectionListener(new PipeConnectionListener(PipeName));
        }
    }
}
