/*
 * Records a terminal session as a series of byte chunks, either to a file or to memory for later
 * pickup. Subclasses format each event (output, size change, setup) into a pooled WorkBuffer and
 * put it on recordQueue. One background loop, started by the base constructor, dequeues those
 * buffers in order. With a file path the loop writes and flushes each buffer to the file. Without
 * one it collects the buffers in a list, calls upper.NewRecordData when the list stops being
 * empty, and GetData hands the collected bytes over. Stop queues a fresh buffer; a buffer of size
 * zero ends either loop, and every recorded buffer holds at least a header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core;

internal abstract class TerminalRecorder
{
    protected Upper upper;
    /// <summary>
    /// Buffers collected by the in-memory loop and waiting for GetData; the list also serves as the
    /// lock that both of them take.
    /// </summary>
    readonly List<WorkBuffer> buffers = new ();
    /// <summary>
    /// Pool that subclasses draw event buffers from; a buffer goes back to it after the file loop
    /// has written it or GetData has copied it out.
    /// </summary>
    protected readonly WorkBufferPool recordBuffers = new ();
    /// <summary>
    /// Hand-off between the recording calls and the single background loop; buffers leave it in the
    /// order they were queued.
    /// </summary>
    protected readonly AsyncFifo<WorkBuffer> recordQueue = new ();


    protected TerminalRecorder(string filePath, Upper upper)
    {
        this.upper = upper;

        // A null or empty path selects the in-memory loop; otherwise FileMode.Create makes a new
        // file, or truncates an existing one, before the loop starts writing to it.
        if (string.IsNullOrEmpty(filePath))
            _ = Task.Run(() => WriteLoopAsync());
        else
        {
            FileStream? stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            _ = Task.Run(() => WriteLoopAsync(stream));
        }
    }


    /// <summary>
    /// Joins all collected buffers in arrival order into one array, returns each buffer to the pool
    /// and empties the list, so a second call with nothing new returns an empty array. Holding the
    /// lock stops the write loop from adding a buffer partway through the copy.
    /// </summary>
    public byte[] GetData()
    {
        lock (buffers)
        {
            int count = 0;
            foreach (var buffer in buffers)
                count += buffer.Size;

            byte[] array = new byte[count];
            int i = 0;

            foreach (var buffer in buffers)
            {
                buffer.Span.CopyTo(array.AsSpan(i));
                i += buffer.Size;
                recordBuffers.Return(buffer);
            }

            buffers.Clear();
            return array;
        }
    }


    public abstract void RecordChunk(Record.ChunkType chunkType, ReadOnlySpan<byte> data);
    public abstract void RecordSizeChange(int width, int height);
    public abstract void RecordSetup(Terminal terminal);


    public void Stop()
    {
        recordQueue.Enqueue(new WorkBuffer(100));
    }


    protected async Task WriteLoopAsync()
    {
        try
        {
            while (true)
            {
                WorkBuffer buffer = await recordQueue.DequeueAsync(upper.Cancel.Token);
                if (buffer.Size == 0)
                    break;

                lock (buffers)
                {
                    buffers.Add(buffer);
                    // Only the change from an empty list to one buffer signals upper. Later
                    // buffers join silently until GetData empties the list; after that, the next
                    // buffer signals again.
                    if (buffers.Count == 1)
                        upper.NewRecordData();
                }
            }
        }
        catch(Exception ex)
        {
            // Cancelling upper.Cancel also ends this loop through this handler; the message is
            // logged only above verbose level 2.
            if (upper.VerboseLevel > 2)
                upper.LogMessage("Recorder remote write loop: " + ex.Message);
        }
    }


    protected async Task WriteLoopAsync(FileStream stream)
    {
        try
        {
            // This token source is local and never cancelled here, so the file loop runs until the
            // stop buffer arrives or a write fails.
            using var cancel = new CancellationTokenSource();

            while (true)
            {
                WorkBuffer buffer = await recordQueue.DequeueAsync(cancel.Token);
                if (buffer.Size == 0)
                    break;

                await stream.WriteAsync(buffer.Memory, cancel.Token);
                // Flushing after every buffer puts each event on disk as it arrives, rather than
                // only when the stream is disposed.
                await stream.FlushAsync();

                recordBuffers.Return(buffer);
            }
        }
        catch (Exception ex)
        {
            upper.LogMessage("Recorder direct write loop: " + ex.Message);

            // Keep draining the queue until stopped so queued chunks do not accumulate.
            while (true)
            {
                WorkBuffer buffer = await recordQueue.DequeueAsync(CancellationToken.None);
                if (buffer.Size == 0)
                    break;
                recordBuffers.Return(buffer);
            }
        }
        finally
        {
            // The stream is disposed however the loop ends, including after the drain.
            await stream.DisposeAsync();
        }
    }
}


/// <summary>
/// Writes the asciicast version 2 format: a JSON header line with width and height, then one JSON
/// array per line for each event, holding the seconds since the recorder was created, the event
/// type and the data as a JSON string.
/// </summary>
internal class TerminalRecorderAsciinema : TerminalRecorder
{
    private long startTick;

    public TerminalRecorderAsciinema(string filePath, Upper upper) : base(filePath, upper)
    {
        startTick = Environment.TickCount64;
    }

    private void AppendEvent(char type, ReadOnlySpan<byte> data, bool needsEscape)
    {
        // Example: 12345 ms after construction gives seconds 12 and milliseconds 345, written as
        // 12.345; 5 ms gives 0.005 because of the three-digit padding.
        long ticks = Environment.TickCount64 - startTick;

        // Seconds and milliseconds.
        long seconds = ticks / 1000;
        long milliseconds = ticks % 1000;

        WorkBuffer buffer = recordBuffers.Get();
        buffer.AppendUtf8($"[{seconds}.{milliseconds:D3}, \"{type}\", \"");

        // The scan copies each run of bytes that need no escaping with a single Append; j marks
        // the start of the current run and i the byte that stops it. Bytes of 128 and above pass
        // through raw, so UTF-8 sequences stay intact.
        if (needsEscape)
        {
            int i = 0;
            int j = 0;

            while (true)
            {
                while (i < data.Length)
                {
                    char c = (char) data[i];
                    if (c < 32 || c == '"' || c == '\\')
                        break;
                    i++;
                }

                if (i > j)
                    buffer.Append(data.Slice(j, i - j));

                if (i >= data.Length)
                    break;

                ReadOnlySpan<byte> escaped;
                // Only control bytes below 32, the double quote and the backslash reach this
                // switch, and each becomes its JSON escape, using the short form where JSON has
                // one. Example: the input a"b comes out as a, then backslash and quote, then b.
                switch ((char) data[i])
                {
                    case '\0': escaped = "\\u0000"u8; break;
                    case '\x01': escaped = "\\u0001"u8; break;
                    case '\x02': escaped = "\\u0002"u8; break;
                    case '\x03': escaped = "\\u0003"u8; break;
                    case '\x04': escaped = "\\u0004"u8; break;
                    case '\x05': escaped = "\\u0005"u8; break;
                    case '\x06': escaped = "\\u0006"u8; break;
                    case '\x07': escaped = "\\u0007"u8; break;
                    case '\b': escaped = "\\b"u8; break;
                    case '\t': escaped = "\\t"u8; break;
                    case '\n': escaped = "\\n"u8; break;
                    case '\x0b': escaped = "\\u000b"u8; break;
                    case '\f': escaped = "\\f"u8; break;
                    case '\r': escaped = "\\r"u8; break;
                    case '\x0e': escaped = "\\u000e"u8; break;
                    case '\x0f': escaped = "\\u000f"u8; break;
                    case '\x10': escaped = "\\u0010"u8; break;
                    case '\x11': escaped = "\\u0011"u8; break;
                    case '\x12': escaped = "\\u0012"u8; break;
                    case '\x13': escaped = "\\u0013"u8; break;
                    case '\x14': escaped = "\\u0014"u8; break;
                    case '\x15': escaped = "\\u0015"u8; break;
                    case '\x16': escaped = "\\u0016"u8; break;
                    case '\x17': escaped = "\\u0017"u8; break;
                    case '\x18': escaped = "\\u0018"u8; break;
                    case '\x19': escaped = "\\u0019"u8; break;
                    case '\x1a': escaped = "\\u001a"u8; break;
                    case '\x1b': escaped = "\\u001b"u8; break;
                    case '\x1c': escaped = "\\u001c"u8; break;
                    case '\x1d': escaped = "\\u001d"u8; break;
                    case '\x1e': escaped = "\\u001e"u8; break;
                    case '\x1f': escaped = "\\u001f"u8; break;
                    case '"': escaped = "\\\""u8; break;
                    case '\\': escaped = "\\\\"u8; break;
                    default: escaped = ""u8; break;
                }
                buffer.Append(escaped);
                i++;
                // The escaped byte is consumed, and the next run starts just after it.
                j = i;
            }
        }
        else
            buffer.Append(data);

        // Closes the string and the array; each event ends its own line.
        buffer.Append("\"]\n"u8);
        recordQueue.Enqueue(buffer);
    }


    public override void RecordChunk(Record.ChunkType chunkType, ReadOnlySpan<byte> data)
    {
        if (data.Length <= 0)
            return;
        // chunkType plays no part here: every non-empty chunk becomes an escaped 'o' output event.
        AppendEvent('o', data, true);
    }


    public override void RecordSetup(Terminal terminal)
    {
        CellCount size = terminal.Buffer.CellCount;

        // Header line, for example {"version": 2, "width": 80, "height": 24}. It is queued
        // directly, without a time stamp.
        byte[] bytes = Encoding.UTF8.GetBytes($"{{\"version\": 2, \"width\": {size.W}, \"height\": {size.H}}}\n");
        WorkBuffer buffer = recordBuffers.Get();
        buffer.Append(bytes);
        recordQueue.Enqueue(buffer);
    }


    public override void RecordSizeChange(int width, int height)
    {
        byte[] bytes = Encoding.UTF8.GetBytes($"{width}x{height}");
        // The resize event carries text such as 80x24; digits and x need no escaping, so the
        // escape scan is skipped.
        AppendEvent('r', bytes, false);
    }
}


/// <summary>
/// Writes a binary format in which each chunk is a Record.ChunkHeader copied byte for byte from
/// memory, followed by its payload.
/// </summary>
internal class TerminalRecorderStandard : TerminalRecorder
{
    private long lastTick;

    public TerminalRecorderStandard(string filePath, Upper upper) : base(filePath, upper)
    {
        lastTick = Environment.TickCount64;
    }

    public override void RecordChunk(Record.ChunkType chunkType, ReadOnlySpan<byte> data)
    {
        if (data.Length <= 0)
            return;

        long tick = Environment.TickCount64;
        // timer holds the milliseconds since the previous chunk, or since construction for the
        // first chunk, not an absolute time. size is kept in 16 bits, so a payload over 65535
        // bytes records only the low 16 bits of its length, while the whole payload is still
        // appended.
        var chunkHeader = new Record.ChunkHeader()
        {
            timer = (uint) (tick - lastTick),
            type = (ushort) chunkType,
            size = (ushort) data.Length
        };
        lastTick = tick;
        // The header's raw in-memory bytes, in host byte order and struct layout, become the chunk
        // prefix; no field-by-field encoding takes place.
        ReadOnlySpan<byte> chunkData = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(in chunkHeader, 1));

        WorkBuffer buffer = recordBuffers.Get();
        buffer.Append(chunkData);
        buffer.Append(data);
        recordQueue.Enqueue(buffer);
    }


    public override void RecordSizeChange(int width, int height)
    {
        // The payload is two 16-bit values, width then height: 4 bytes in host byte order.
        Span<byte> data = MemoryMarshal.AsBytes<ushort>(new ushort[] { (ushort) width, (ushort) height }.AsSpan());
        RecordChunk(Record.ChunkType.SIZE_CHANGE, data);
    }


    /// <summary>
    /// Emits a size-change chunk first, then one TERMINAL_SETUP chunk. Its payload is nine
    /// tag/value entries of 6 bytes each, 54 bytes in all.
    /// </summary>
    public override void RecordSetup(Terminal terminal)
    {
        CellCount size = terminal.Buffer.CellCount;
        RecordSizeChange(size.W, size.H);

        // This buffer is built locally; RecordChunk copies its bytes into a pooled buffer.
        var buffer = new WorkBuffer(100);

        // Add information about terminal configuration.
        Add(buffer, Record.Tag.TERMINAL_LINE_COUNT_MAX, terminal.LineCountMax);
        Add(buffer, Record.Tag.IS_APPLICATION_KEYPAD_DISABLED, terminal.IsApplicationKeypadDisabled ? 1 : 0);
        Add(buffer, Record.Tag.IS_BACKSPACE_NOT_DESTRUCTIVE, terminal.IsBackspaceNotDestructive ? 1 : 0);
        Add(buffer, Record.Tag.IS_NEWLINE_ON_RETURN, terminal.IsNewLineOnReturn ? 1 : 0);
        Add(buffer, Record.Tag.IS_RETURN_ON_NEWLINE, terminal.IsReturnOnNewLine ? 1 : 0);
        Add(buffer, Record.Tag.PRINT_SUBSTITUTE_CHAR, terminal.IsSubstituteCharacterPrinted ? 1 : 0);

        Add(buffer, Record.Tag.IS_CURSOR_KEY_ANSI, terminal.IsCursorKeyAnsi ? 1 : 0);
        Add(buffer, Record.Tag.IS_KEYPAD_NORMAL, terminal.IsKeypadNormal ? 1 : 0);
        Add(buffer, Record.Tag.IS_AUTO_WRAP, terminal.IsAutoWrap ? 1 : 0);

        RecordChunk(Record.ChunkType.TERMINAL_SETUP, buffer.Span);
    }

    /// <summary>
    /// Each entry is the first two bytes of the tag's in-memory value followed by the 4-byte int;
    /// booleans are stored as 1 or 0.
    /// </summary>
    static void Add(WorkBuffer buffer, Record.Tag tag, int value)
    {
        ReadOnlySpan<byte> data = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(in tag, 1));
        buffer.Append(data.Slice(0, 2));

        data = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(in value, 1));
        buffer.Append(data);
    }
}
