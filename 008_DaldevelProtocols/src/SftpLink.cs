using Daldevel.Protocols.Core;

namespace Daldevel.Protocols;

// Lets an SftpClient share the SSH connection of a terminal session: the session sets its connection, the client
// uses it, and the session waits for the client's disconnection before it closes the connection.
public class SftpLink
{
    private readonly Lock mutex = new();
    private readonly TaskCompletionSource disconnection = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private Ssh? ssh;

    internal Ssh? Get()
    {
        using Lock.Scope _ = mutex.EnterScope();
        return ssh;
    }

    internal void Set(Ssh ssh)
    {
        using Lock.Scope _ = mutex.EnterScope();
        this.ssh = ssh;
    }

    internal void SetDisconnected()
    {
        disconnection.TrySetResult();
    }

    internal Task WaitDisconnection() => disconnection.Task;
}
