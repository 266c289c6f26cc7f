namespace Daldevel.Protocols;

// Where an SSH client goes: HostName is the name the server is known by (host keys, logs), HostAddress the one to
// connect to. Through a gateway the server name is the one the user gives.
internal class SshDestination
{
    public string? User { get; private init; }
    public string? HostName { get; private init; }
    public string? HostAddress { get; private init; }
    public int Port { get; private init; }

    public static SshDestination FromSshCreds(string? user, string? host, int port)
        => new SshDestination { User = user, HostName = host, HostAddress = host, Port = port };

    public static SshDestination FromSshGatewayCreds(string? user, string? host, int port, string serverName)
        => new SshDestination { User = user, HostName = serverName, HostAddress = host, Port = port };
}
