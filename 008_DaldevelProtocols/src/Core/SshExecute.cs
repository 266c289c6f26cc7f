using System.Text;

namespace Daldevel.Protocols.Core;

// Runs commands on an SSH connection, each on its own exec channel. With a shell, the shell is run and the
// command is written to its input.
internal class SshExecute
{
    private readonly Ssh ssh;
    private readonly Upper upper;
    private readonly string? shell;
    private readonly WorkBuffer output = new WorkBuffer(1000);
    private Ssh.SessionChannel? channel;
    private int outputIndex;
    private bool isEof;
    private byte[] lastReply = Array.Empty<byte>();

    public SshExecute(Ssh ssh, Upper upper)
        : this(ssh, upper, null)
    {
    }

    public SshExecute(Ssh ssh, Upper upper, string? shell)
    {
        this.ssh = ssh;
        this.upper = upper;
        this.shell = shell;
    }

    public void AckCommandOutput(int count)
    {
        outputIndex += count;
        if (outputIndex >= output.Size)
        {
            output.Clear();
            outputIndex = 0;
        }
    }

    public async Task CloseAsync()
    {
        var current = channel;
        channel = null;
        if (current != null)
            await current.RequestCloseAsync().ConfigureAwait(false);
    }

    // Runs the command with its input, sends EOF and returns its whole output.
    public async Task<ReadOnlyMemory<byte>> ExecuteCommandAsync(WorkBuffer command, WorkBuffer? input = null)
    {
        var commandChannel = await OpenAsync(command, input, upper.Cancel).ConfigureAwait(false);
        var reply = new MemoryStream();
        try
        {
            await commandChannel.SendEofAsync().ConfigureAwait(false);
            await commandChannel.CopyToAsync(reply, upper.Cancel.Token).ConfigureAwait(false);
        }
        finally
        {
            await commandChannel.RequestCloseAsync().ConfigureAwait(false);
        }
        lastReply = reply.ToArray();
        if (upper.VerboseLevel > 2)
            upper.LogVerbose($"Command reply: {lastReply.Length} bytes");
        return lastReply;
    }

    // True when the last reply ends in "T" (the command's own success mark).
    public bool GetResultCharFromReply()
    {
        var reply = lastReply.AsSpan().TrimEnd("\r\n \t"u8);
        return reply.Length > 0 && reply[^1] == (byte)'T';
    }

    // The output not yet acknowledged; reads one more chunk first while less than count bytes wait. Empty at the end.
    public async Task<ReadOnlyMemory<byte>> ReadCommandOutputAsync(int count)
    {
        if (channel == null)
            throw new FailException(CompletionCode.FAIL_NOT_CONNECTED);
        if (output.Size - outputIndex < count && !isEof)
        {
            int read = await channel.ReadAsync(output.AvailableMemory(32768), upper.Cancel.Token).ConfigureAwait(false);
            output.AvailableCommit(read);
            isEof = read == 0;
        }
        return output.Memory[outputIndex..];
    }

    public async Task RunCommandAsync(WorkBuffer command, WorkBuffer? input, CancellationTokenSource cancel)
    {
        await CloseAsync().ConfigureAwait(false);
        output.Clear();
        outputIndex = 0;
        isEof = false;
        channel = await OpenAsync(command, input, cancel).ConfigureAwait(false);
    }

    public async Task WriteAsync(ReadOnlyMemory<byte> data)
    {
        if (channel == null)
            throw new FailException(CompletionCode.FAIL_NOT_CONNECTED);
        await channel.WriteAsync(data, upper.Cancel.Token).ConfigureAwait(false);
    }

    private async Task<Ssh.SessionChannel> OpenAsync(WorkBuffer command, WorkBuffer? input, CancellationTokenSource cancel)
    {
        var commandChannel = ssh.NewSessionChannel();
        await commandChannel.RequestOpenAsync().ConfigureAwait(false);
        if (await commandChannel.GetResult(cancel.Token).ConfigureAwait(false) == 0)
            throw new FailException(CompletionCode.FAIL, "Error opening channel");
        string text = Encoding.UTF8.GetString(command.Span);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Executing: {text}");
        await commandChannel.RequestCommandAsync(shell ?? text).ConfigureAwait(false);
        if (await commandChannel.GetResult(cancel.Token).ConfigureAwait(false) == 0)
        {
            await commandChannel.RequestCloseAsync().ConfigureAwait(false);
            throw new FailException(CompletionCode.FAIL, "Command refused by the server");
        }
        if (shell != null)
            await commandChannel.WriteAsync(Encoding.UTF8.GetBytes(text + "\n"), cancel.Token).ConfigureAwait(false);
        if (input != null)
            await commandChannel.WriteAsync(input.Memory, cancel.Token).ConfigureAwait(false);
        return commandChannel;
    }
}
