using System.Buffers;

namespace Daldevel.Protocols.Core;

// Data structure which implements the pattern where there is a base class which offers read-only access ...
// ... and a derived class that offers read-write access. This class implements the methods and data both classes.
// Lists of all elements of the larger structure are stored in 64Kb blocks, as 16-bit shift and mask is faster
// with architectures we are likely to use than is a 32-bit divide and mod. Blocks are rented from the static-shared
// ArrayPool, which manages longer-term pools to prevent object fragmentation.
internal class LargeArray<T>
{
    protected const int BLOCK_SIZE = 65536;
    protected const int SAFEGUARD = 8;
    protected readonly List<T[]> blocks = new();
    protected int startOffset;

    public int Count { get; protected set; }

    protected LargeArray()
    {
    }

    public Span<T> At(int index)
    {
        index += startOffset;
        return new Span<T>(blocks[index >> 16], index & 65535, 1);
    }

    /// <summary>
    /// Get ReadOnlyMemory which can represent a number of bytes in the array starting at an offset. Because the
    /// split in the array might require data from multiple blocks which are not consecutive, the caller may receive
    /// a transitory alias to concatenation of the data as a temporary. It is important for the caller to understand
    /// and respect the following rules:
    /// 1. Do not write to this data, as it is read-only.
    /// 2. Not guaranteed to point to the actual array data at any future time, as it could have been modified by
    /// by the user or may not respect changes. This is most false if the data value is a copy, hence the response
    /// being transitory (and not safe to be used at T+1s for example.)
    /// </summary>
    /// <param name="index">A valid array offset index at which to start the data window.</param>
    /// <param name="size">Number of bytes for which to receive access</param>
    /// <returns></returns>
    public ReadOnlyMemory<T> GetData(int index, int size)
    {
        if (index >= Count)
        {
            return ReadOnlyMemory<T>.Empty;
        }

        int blockIndex = index + startOffset;

        if (Count > 0 && size <= BLOCK_SIZE - (blockIndex & 65535))
        {
            return new ReadOnlyMemory<T>(blocks[blockIndex >> 16], blockIndex & 65535, size);
        }

        // Data crosses block boundary or fragment has written length < requested length, rent
        // temporary space for that purpose and fill it with fragment data.
        return GetTemp(blockIndex, size);
    }

    private ReadOnlyMemory<T> GetTemp(int index, int size)
    {
        var temp = ArrayPool<T>.Shared.Rent(size);
        int blockIndex = index >> 16;
        int blockOffset = index & 65535;
        int blockFragment = BLOCK_SIZE - blockOffset;
        int copySize = size < blockFragment ? size : blockFragment;
        Array.Copy(blocks[blockIndex], blockOffset, temp, 0, copySize);
        size -= copySize;

        // Check and deal with any remainder
        int tempWrite = copySize;

        while (size > 0)
        {
            ++blockIndex;
            copySize = size < BLOCK_SIZE ? size : BLOCK_SIZE;
            Array.Copy(blocks[blockIndex], 0, temp, tempWrite, copySize);
            size -= copySize;
            tempWrite += copySize;
        }

        return new ReadOnlyMemory<T>(temp, 0, tempWrite);
    }
}
