namespace Daldevel.Protocols;

public class CommandSequence
{
    public CommandSequence()
    {
        cancel = default;
    }

    internal CommandSequence(CancellationToken cancel)
    {
        this.cancel = cancel;
    }


    /// <summary>
    ///     Add a command at the end of the sequences
    /// </summary>
    /// <param name="command">Command to be executed</param>
    /// <param name="preCommandDelay">Delay (in ms) applied before running the command</param>
    public void AddCommand(string command, int preCommandDelay)
    {
        if (preCommandDelay < 50)
            preCommandDelay = 50;

        if (command == null)
            command = string.Empty;

        AddCommand([new Segment.Text(command)], preCommandDelay);
    }

    /// <summary>
    ///     Add a command at the end of the sequences
    /// </summary>
    /// <param name="command">Command to be executed</param>
    /// <param name="preCommandDelay">Delay (in ms) applied before running the command</param>
    public void AddCommand(IReadOnlyList<Segment> command, int preCommandDelay)
    {
        if (preCommandDelay > 99999999)
            preCommandDelay = 99999999;

        var a = new NormalStep
        {
            Command = command.ToArray(),
            Delay = preCommandDelay
        };

        steps.Add(a);
    }

    /// <summary>
    ///     Add a command at the end of the sequences
    /// </summary>
    /// <param name="command">Command to be executed</param>
    /// <param name="expectedPrompt">Expected terminal prompt. Allows regex.</param>
    /// <param name="timeout">Timeout (in ms) to wait before abording (if AbortSequenceOnTimeout is true)</param>
    /// <param name="abortSequenceOnTimeout">Abort the command sequence if timeout</param>
    public void AddCommand(string command, string expectedPrompt, int timeout, bool abortSequenceOnTimeout)
    {
        if (command == null)
            command = string.Empty;

        AddCommand([new Segment.Text(command)], expectedPrompt, timeout, abortSequenceOnTimeout);
    }

    /// <summary>
    ///     Add a command at the end of the sequences
    /// </summary>
    /// <param name="command">Command to be executed</param>
    /// <param name="expectedPrompt">Expected terminal prompt. Allows regex.</param>
    /// <param name="timeout">Timeout (in ms) to wait before abording (if AbortSequenceOnTimeout is true)</param>
    /// <param name="abortSequenceOnTimeout">Abort the command sequence if timeout</param>
    public void AddCommand(IReadOnlyList<Segment> command, string expectedPrompt, int timeout,
        bool abortSequenceOnTimeout)
    {
        if (string.IsNullOrEmpty(expectedPrompt))
        {
            AddCommand(command, 0);
            return;
        }

        if (timeout > 99999999)
            timeout = 99999999;
        else if (timeout < 1000)
            timeout = 1000;

        var a = new PromptStep()
        {
            Command = command.ToArray(),
            ExpectedPrompt = expectedPrompt,
            Timeout = timeout,
            AbortSequenceOnTimeout = abortSequenceOnTimeout
        };

        steps.Add(a);
    }
    public abstract record Segment
    {
        public record Text(string text) : Segment;
        public record Clipboard(bool isPrimary = false) : Segment;
    }

    #region

    internal class Step
    {
        public Segment[] Command { get; set; } = Array.Empty<Segment>();
    }

    internal class NormalStep : Step
    {
        public int Delay { get; set; }
    }

    internal class PromptStep : Step
    {
        public int Timeout { get; set; }
        public bool AbortSequenceOnTimeout { get; set; }
        public string ExpectedPrompt { get; set; } = string.Empty;
    }

    #endregion

    internal CancellationToken cancel;

    private readonly List<Step> steps = new();
    internal IReadOnlyList<Step> Steps => steps;
    internal TaskCompletionSource tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
}
