using System.Buffers.Binary;
using System.Text;

namespace Daldevel.Protocols.Core;

// A growable byte buffer: Size bytes of data at the start of a larger array. Messages are built by appending, and
// replies are read into a region allocated at an offset. As a Stream it reads and writes at Position.
internal class WorkBuffer : Stream
{
    private byte[] data;
    private long position;

    public WorkBuffer(int capacity)
    {
        data = new byte[Math.Max(capacity, 16)];
    }

    public int Size { get; private set; }

    public Span<byte> Span => data.AsSpan(0, Size);

    public byte[] ByteArray => data;

    public Memory<byte> Memory => data.AsMemory(0, Size);

    public byte this[int index]
    {
        get => Span[index];
        set => Span[index] = value;
    }

    public static implicit operator ReadOnlyMemory<byte>(WorkBuffer buffer) => buffer.Memory;

    public static implicit operator Span<byte>(WorkBuffer buffer) => buffer.Span;

    public static implicit operator ReadOnlySpan<byte>(WorkBuffer buffer) => buffer.Span;

    private void Reserve(int size)
    {
        if (size > data.Length)
        {
            Array.Resize(ref data, Math.Max(size, data.Length * 2));
        }
    }

    // The region [offset, offset + count), the buffer then ends there.
    public Memory<byte> AllocMemory(int offset, int count)
    {
        Reserve(offset + count);
        Size = offset + count;
        return data.AsMemory(offset, count);
    }

    public Span<byte> AllocSpan(int offset, int count) => AllocMemory(offset, count).Span;

    public void Append(ReadOnlySpan<byte> bytes)
    {
        var size = Size;
        bytes.CopyTo(AllocSpan(size, bytes.Length));
    }

    public void AppendByte(byte value)
    {
        Reserve(Size + 1);
        data[Size++] = value;
    }

    public void AppendShortNetworkOrder(short value)
    {
        BinaryPrimitives.WriteInt16BigEndian(AllocSpan(Size, 2), value);
    }

    public void AppendUtf8(string text)
    {
        var count = Encoding.UTF8.GetByteCount(text);
        Encoding.UTF8.GetBytes(text, AllocSpan(Size, count));
    }

    public Span<byte> AsSpan(int start) => Span[start..];

    public Span<byte> AsSpan(int start, int length) => Span.Slice(start, length);

    // The free space after the data, to read into; AvailableCommit adds what was read to the data.
    public Memory<byte> AvailableMemory(int minimum = 4096)
    {
        Reserve(Size + minimum);
        return data.AsMemory(Size);
    }

    public void AvailableCommit(int count)
    {
        Size += count;
    }

    public void Clear()
    {
        Size = 0;
        position = 0;
    }

    // The data ends at index.
    public void Delete(int index)
    {
        Size = index;
    }

    // Exchanges the contents of the two buffers.
    public void Swap(WorkBuffer other)
    {
        (data, other.data) = (other.data, data);
        (position, other.position) = (other.position, position);
        int size = Size;
        Size = other.Size;
        other.Size = size;
    }

    // Remove count bytes at index, the rest moves down.
    public void Delete(int index, int count)
    {
        data.AsSpan(index + count, Size - index - count).CopyTo(data.AsSpan(index));
        Size -= count;
    }

    #region SSH

    // Reserves the length of a string to be written after; CompleteString(mark) fills it in.
    public int StartString()
    {
        var mark = Size;
        AllocSpan(mark, 4);
        return mark;
    }

    public void CompleteString(int mark)
    {
        BinaryPrimitives.WriteInt32BigEndian(data.AsSpan(mark), Size - mark - 4);
    }

    public void WriteSshInt8(byte value) => AppendByte(value);

    public void WriteSshInt16(short value) => AppendShortNetworkOrder(value);

    public void WriteSshInt32(int value) => BinaryPrimitives.WriteInt32BigEndian(AllocSpan(Size, 4), value);

    public void WriteSshInt64(long value) => BinaryPrimitives.WriteInt64BigEndian(AllocSpan(Size, 8), value);

    public void WriteSshString() => WriteSshInt32(0);

    public void WriteSshString(string text)
    {
        var mark = StartString();
        AppendUtf8(text);
        CompleteString(mark);
    }

    public void WriteSshString(ReadOnlySpan<byte> bytes)
    {
        WriteSshInt32(bytes.Length);
        Append(bytes);
    }

    public void WriteSshMpint(Org.BouncyCastle.Math.BigInteger value) =>
        WriteSshString(value.SignValue == 0 ? [] : value.ToByteArray());

    public void WriteSshEcpoint(Org.BouncyCastle.Math.EC.ECPoint point) => WriteSshString(point.Normalize().GetEncoded());

    #endregion

    #region Stream

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => true;
    public override long Length => Size;

    public override long Position
    {
        get => position;
        set => position = value;
    }

    public override void Flush()
    {
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        var n = (int)Math.Max(0, Math.Min(count, Size - position));
        data.AsSpan((int)position, n).CopyTo(buffer.AsSpan(offset));
        position += n;
        return n;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        position = origin switch
        {
            SeekOrigin.Current => position + offset,
            SeekOrigin.End => Size + offset,
            _ => offset
        };
        return position;
    }

    public override void SetLength(long value)
    {
        AllocMemory(0, (int)value);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        var end = (int)position + count;
        Reserve(end);
        buffer.AsSpan(offset, count).CopyTo(data.AsSpan((int)position));
        position = end;
        Size = Math.Max(Size, end);
    }

    #endregion
}

internal class WorkBufferPool
{
    private readonly System.Collections.Concurrent.ConcurrentBag<WorkBuffer> buffers = new();

    public WorkBuffer Get()
    {
        if (buffers.TryTake(out var buffer))
        {
            buffer.Clear();
            return buffer;
        }

        return new WorkBuffer(4096);
    }

    public void Return(WorkBuffer buffer)
    {
        buffers.Add(buffer);
    }
}
