using System.Text;

namespace Daldevel.Protocols.Core;

// The terminal emulator: parses what the server sends (UTF-8 text, control characters, escape sequences) into
// the buffer, and sends the keys typed and the size of the screen back to the server.
internal partial class Terminal : ITerminalLink
{
    private readonly Upper? upper;
    private readonly object sendLock = new object();
    private Stream? server;
    private Action<int, int>? resize;
    private Task sendTask = Task.CompletedTask;
    private CellCount serverSize;
    private int pauseCount;
    private TerminalRecorder? recorder;

    public Terminal(TerminalBuffer buffer, Upper? upper)
    {
        Buffer = buffer;
        this.upper = upper;
        serverSize = buffer.CellCount;
        Reset();
    }

    public TerminalBuffer Buffer { get; }

    // The size the session opens with; SetServer sends the size again when the screen has changed since.
    public CellCount InitialSize
    {
        get
        {
            lock (sendLock)
            {
                serverSize = Buffer.CellCount;
                return serverSize;
            }
        }
    }

    public bool IsParser => true;

    // The recording of the latest session, kept after it ends for the data recorded in memory.
    public TerminalRecorder? Recorder { get; private set; }

    public int LineCountMax
    {
        get => Buffer.LineCountMax;
        set => Buffer.LineCountMax = value;
    }

    public bool IsApplicationKeypadDisabled { get; set; }

    public bool IsBackspaceNotDestructive { get; set; }

    public bool IsNewLineOnReturn { get; set; }

    public bool IsReturnOnNewLine { get; set; }

    public bool IsSubstituteCharacterPrinted { get; set; }

    public bool IsCursorKeyAnsi { get; set; } = true;

    public bool IsKeypadNormal { get; set; } = true;

    public bool IsAutoWrap { get; set; } = true;

    // Prepares for a new session: the modes and the parser start over, the screen stays. A record format in the
    // settings records the session, into the file that they name, else into memory.
    public void Init()
    {
        lock (Buffer)
        {
            Reset();

            recorder?.Stop();
            string? path = upper?.String(CommonProperty.RECORD_PATH);
            recorder = (RecordFormat)(upper?.Value(CommonProperty.RECORD_FORMAT) ?? 0) switch
            {
                RecordFormat.STANDARD => new TerminalRecorderStandard(path!, upper!),
                RecordFormat.ASCIINEMA => new TerminalRecorderAsciinema(path!, upper!),
                _ => null
            };
            Recorder = recorder;
            recorder?.RecordSetup(this);
        }
    }

    // Parses the data and returns the bytes used; an incomplete UTF-8 character at the end is left for the next
    // call.
    public int ParseData(ReadOnlySpan<byte> data)
    {
        int used;

        lock (Buffer)
        {
            used = Parse(data);
            recorder?.RecordChunk(Record.ChunkType.TERMINAL_OUTPUT, data.Slice(0, used));
        }

        if (used > 0 && pauseCount == 0)
        {
            upper?.NewData();
        }

        return used;
    }

    public void SetServer(Stream? server, Action<int, int>? resize)
    {
        CellCount size = Buffer.CellCount;
        bool isResized;

        lock (sendLock)
        {
            this.server = server;
            this.resize = resize;
            isResized = size.W != serverSize.W || size.H != serverSize.H;
            serverSize = size;
        }

        if (server == null)
        {
            EndPrompt(null);

            lock (Buffer)
            {
                recorder?.Stop();
                recorder = null;
            }
        }
        else if (isResized)
        {
            resize?.Invoke(size.W, size.H);
        }
    }

    // The screen takes a new size, which goes to the server.
    public void SetSize(int width, int height)
    {
        lock (Buffer)
        {
            Buffer.SetSize(width, height);
            Resized();
            recorder?.RecordSizeChange(width, height);
        }

        Action<int, int>? resize;
        CellCount size = Buffer.CellCount;

        lock (sendLock)
        {
            resize = size.W != serverSize.W || size.H != serverSize.H ? this.resize : null;

            if (resize != null)
            {
                serverSize = size;
            }
        }

        resize?.Invoke(size.W, size.H);
    }

    public void ClearAll()
    {
        lock (Buffer)
        {
            Reset();
            Buffer.ClearHistory();
            EraseInDisplay(2);
            Buffer.Cursor = default;
            Buffer.SetNeedsRedraw();
        }
    }

    public void PauseUpdate()
    {
        Interlocked.Increment(ref pauseCount);
    }

    public void ResumeUpdate()
    {
        if (Interlocked.Decrement(ref pauseCount) == 0)
        {
            upper?.NewData();
        }
    }

    // An asciicast is played with the settings of the terminal that recorded it, the xterm defaults.
    public void AsciinemaSetup()
    {
        IsApplicationKeypadDisabled = false;
        IsBackspaceNotDestructive = false;
        IsNewLineOnReturn = false;
        IsReturnOnNewLine = false;
        IsSubstituteCharacterPrinted = false;
        IsCursorKeyAnsi = true;
        IsKeypadNormal = true;
        IsAutoWrap = true;
    }

    // The settings of the terminal that made a recording: pairs of a 16-bit tag (Record.Tag) and a 32-bit value.
    public void ParseSetup(ReadOnlySpan<byte> data)
    {
        for (int i = 0; i + 6 <= data.Length; i += 6)
        {
            int tag = BitConverter.ToUInt16(data.Slice(i, 2));
            int value = BitConverter.ToInt32(data.Slice(i + 2, 4));

            switch (tag)
            {
                case 19:
                    LineCountMax = value;
                    break;
                case 34:
                    IsCursorKeyAnsi = value != 0;
                    break;
                case 35:
                    IsKeypadNormal = value != 0;
                    break;
                case 36:
                    IsAutoWrap = value != 0;
                    break;
                case 37:
                    IsApplicationKeypadDisabled = value != 0;
                    break;
                case 38:
                    IsBackspaceNotDestructive = value != 0;
                    break;
                case 39:
                    IsNewLineOnReturn = value != 0;
                    break;
                case 40:
                    IsReturnOnNewLine = value != 0;
                    break;
                case 46:
                    IsSubstituteCharacterPrinted = value != 0;
                    break;
            }
        }
    }

    // Sends the bytes to the server, in order.
    public void Send(ReadOnlySpan<byte> data)
    {
        if (data.IsEmpty)
        {
            return;
        }

        byte[] bytes = data.ToArray();

        lock (sendLock)
        {
            Stream? stream = server;

            if (stream == null)
            {
                return;
            }

            sendTask = sendTask.ContinueWith(async _ =>
            {
                try
                {
                    await stream.WriteAsync(bytes).ConfigureAwait(false);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is OperationCanceledException)
                {
                }
            }, TaskScheduler.Default).Unwrap();
        }
    }

    public void Send(string text)
    {
        Send(Encoding.UTF8.GetBytes(text));
    }
}
