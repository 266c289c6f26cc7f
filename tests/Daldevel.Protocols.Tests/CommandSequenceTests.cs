using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Daldevel.Protocols;
using Daldevel.Protocols.Core;
using TcpListener = System.Net.Sockets.TcpListener;
using Xunit;

namespace Daldevel.Protocols.Tests;

public class CommandSequenceTests
{
    public CommandSequenceTests() => PumpContext.Init();

    // A loopback server that asks "login: ", then answers each line with the prompt "$ "; it notes the lines and
    // when they came.
    private sealed class ShellServer : IDisposable
    {
        private readonly TcpListener listener = new(IPAddress.Loopback, 0);
        public readonly List<(string line, long time)> Lines = new();
        public readonly Stopwatch Clock = Stopwatch.StartNew();
        public readonly Task Session;
        private readonly string firstPrompt;

        public ShellServer(string firstPrompt)
        {
            this.firstPrompt = firstPrompt;
            listener.Start();
            Session = Task.Factory.StartNew(Serve, TaskCreationOptions.LongRunning);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        // served on a thread of its own with blocking calls, so that a line's time is taken as it arrives, not when a
        // busy scheduler runs on
        private void Serve()
        {
            using var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            stream.Write(Encoding.UTF8.GetBytes(firstPrompt));
            var line = new StringBuilder();
            var one = new byte[1];

            while (stream.Read(one) == 1)
            {
                if (one[0] != '\r')
                {
                    line.Append((char)one[0]);
                    continue;
                }

                lock (Lines)
                {
                    Lines.Add((line.ToString(), Clock.ElapsedMilliseconds));
                }

                line.Clear();
                stream.Write(Encoding.UTF8.GetBytes("output\r\n$ "));
            }
        }

        public void Dispose() => listener.Stop();
    }

    // Runs the sequence in a session over TCP, as a terminal session would: what the server sends goes to the runner.
    private static async Task<CompletionCode> RunAsync(CommandSequence sequence, ShellServer server)
    {
        var result = new TaskCompletionSource<CompletionCode>(TaskCreationOptions.RunContinuationsAsynchronously);
        var upper = new Upper(args =>
        {
            if (args is CallbackGetClipboard clipboard)
            {
                clipboard.Response = clipboard.Index == 0 ? "clip" : "primary";
            }
            else if (args is CallbackSequenceComplete complete)
            {
                result.TrySetResult(complete.Result);
            }
        });

        using var client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, server.Port);
        var stream = client.GetStream();
        var runner = new CommandSequenceRunner(sequence, upper, (data, cancel) => stream.WriteAsync(data, cancel).AsTask());
        _ = Task.Run(async () =>
        {
            var buffer = new byte[1024];
            int n;
            while ((n = await stream.ReadAsync(buffer)) > 0)
            {
                runner.OnData(buffer.AsSpan(0, n));
            }
        });

        await runner.RunAsync().WaitAsync(TimeSpan.FromSeconds(20));
        await sequence.tcs.Task;
        return await result.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task Text_clipboard_delay_and_prompt_steps_run_in_order()
    {
        using var server = new ShellServer("login: ");
        var sequence = new CommandSequence();
        sequence.AddCommand("alice", "login: $", 5000, true);
        sequence.AddCommand([new CommandSequence.Segment.Text("echo "), new CommandSequence.Segment.Clipboard()], 400);
        sequence.AddCommand([new CommandSequence.Segment.Clipboard(true)], @"\$ $", 5000, true);

        Assert.Equal(CompletionCode.SUCCESS, await RunAsync(sequence, server));

        await Task.Delay(200);
        Assert.Equal(["alice", "echo clip", "primary"], server.Lines.Select(l => l.line));
        Assert.True(server.Lines[1].time - server.Lines[0].time >= 380, $"{server.Lines[1].time - server.Lines[0].time} ms");
    }

    [Fact]
    public async Task Missing_prompt_aborts_or_goes_on_as_the_step_says()
    {
        using (var server = new ShellServer("Password: "))
        {
            var sequence = new CommandSequence();
            sequence.AddCommand("alice", "login: $", 1000, false);
            sequence.AddCommand("date", "nothing like this", 1000, true);
            sequence.AddCommand("never", 50);

            Assert.Equal(CompletionCode.FAIL_TIMEOUT, await RunAsync(sequence, server));
            await Task.Delay(200);
            Assert.Equal(["alice"], server.Lines.Select(l => l.line));
        }
    }
}
