/*
 * Lists client lifecycle states, from connecting through handshake and connected to disconnected.
 */
namespace Daldevel.Rpc.Misc
{
    public enum ClientState : byte
    {
        Connecting,
        Handshake,
        Connected,
        Disconnecting,
        Disconnected,
    }
}
