namespace Daldevel.Protocols.Core;

// The SSH connection that a user authentication is for: its user, password and key come from other property ids.
internal enum SshTransport
{
    Main,
    Proxy,
    Jump,
    CONFIG_PROXY = Proxy,
    CONFIG_JUMP_PROXY = Jump
}
