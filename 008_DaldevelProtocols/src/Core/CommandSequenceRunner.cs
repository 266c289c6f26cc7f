using System.Text;
using System.Text.RegularExpressions;

namespace Daldevel.Protocols.Core;

// Runs a CommandSequence in a session: each step waits for its delay, or for its prompt in what the server sent,
// then sends its text and clipboard segments and Enter. The session hands on what it receives with OnData.
internal class CommandSequenceRunner
{
    private readonly CommandSequence sequence;
    private readonly Upper upper;
    private readonly Func<ReadOnlyMemory<byte>, CancellationToken, Task> send;
    private readonly Decoder decoder = Encoding.UTF8.GetDecoder();
    private readonly StringBuilder received = new();
    private readonly SemaphoreSlim receivedSignal = new(0);

    public CommandSequenceRunner(CommandSequence sequence, Upper upper, Func<ReadOnlyMemory<byte>, CancellationToken, Task> send)
    {
        this.sequence = sequence;
        this.upper = upper;
        this.send = send;
    }

    public void OnData(ReadOnlySpan<byte> data)
    {
        var chars = new char[decoder.GetCharCount(data, false)];
        decoder.GetChars(data, chars, false);

        lock (received)
        {
            received.Append(chars);
        }

        receivedSignal.Release();
    }

    public async Task RunAsync()
    {
        var result = CompletionCode.SUCCESS;

        try
        {
            foreach (var step in sequence.Steps)
            {
                if (step is CommandSequence.NormalStep normalStep)
                {
                    await Task.Delay(normalStep.Delay, sequence.cancel);
                }
                else if (step is CommandSequence.PromptStep promptStep && !await WaitPromptAsync(promptStep))
                {
                    upper.LogMessage($"Prompt not received: {promptStep.ExpectedPrompt}");

                    if (promptStep.AbortSequenceOnTimeout)
                    {
                        throw new FailException(CompletionCode.FAIL_TIMEOUT);
                    }
                }

                await SendAsync(step.Command);
            }
        }
        catch (OperationCanceledException)
        {
            result = CompletionCode.FAIL_ABORTED;
        }
        catch (Exception e)
        {
            result = e is FailException ? (CompletionCode)e.HResult : CompletionCode.FAIL;
            upper.LogMessage($"Command sequence: {e.Message}");
        }

        upper.SequenceCompleted(result);
        sequence.tcs.TrySetResult();
    }

    private async Task SendAsync(CommandSequence.Segment[] command)
    {
        var text = new StringBuilder();

        foreach (var segment in command)
        {
            if (segment is CommandSequence.Segment.Text segmentText)
            {
                text.Append(segmentText.text);
            }
            else if (segment is CommandSequence.Segment.Clipboard clipboard)
            {
                text.Append(await upper.ClipboardContentAsync(clipboard.isPrimary ? 1 : 0));
            }
        }

        text.Append('\r');

        // A later prompt is looked for in what the server sends after this command.
        lock (received)
        {
            received.Clear();
        }

        await send(text.ToString().GetUtf8(), sequence.cancel);
    }

    private async Task<bool> WaitPromptAsync(CommandSequence.PromptStep step)
    {
        var regex = new Regex(step.ExpectedPrompt);
        var end = Environment.TickCount64 + step.Timeout;

        while (true)
        {
            lock (received)
            {
                if (regex.IsMatch(received.ToString()))
                {
                    return true;
                }
            }

            var left = end - Environment.TickCount64;

            if (left <= 0 || !await receivedSignal.WaitAsync(TimeSpan.FromMilliseconds(left), sequence.cancel))
            {
                return false;
            }
        }
    }
}
