using System.Buffers;

namespace Daldevel.Protocols.Core;

// Derived class of LargeArray<T> - includes all data and methods required to implement a mutable list of things
// where "things" in context are bytes, but could be other general types.
internal class MutableLargeArray<T> : LargeArray<T>
{
    public T this[int i]
    {
        get 
        {
            i += startOffset;
            return blocks[i >> 16][i & 65535];
        }
    }

    public void Append(ReadOnlySpan<T> data)
    {
        if (data.IsEmpty)
        {
            return;
        }

        AddBlocks(data.Length);
        AddData(startOffset + Count, data);
        Count += data.Length;
    }

    public void Clear()
    {
        for (int i = 0; i < blocks.Count; ++i)
        {
            ArrayPool<T>.Shared.Return(blocks[i]);
        }

        blocks.Clear();
        startOffset = 0;
        Count = 0;
    }

    public void Delete(int index, int size)
    {
        if (index == 0)
        {
            // Adjust starting offset
            startOffset += size;

            if (startOffset >= BLOCK_SIZE)
            {
                int shiftedBlocks = startOffset / BLOCK_SIZE;

                for (int i = 0; i < shiftedBlocks; ++i)
                {
                    ArrayPool<T>.Shared.Return(blocks[i]);
                }

                blocks.RemoveRange(0, shiftedBlocks);
                startOffset -= shiftedBlocks * BLOCK_SIZE;
            }
        }
        else
        {
            // Deletes are infrequent, so much more efficient to make single-byte updates by just moving the data
            // into chunks along the way than updating subsequent row offsets.
            int moveSize = Count - index - size;
            SegmentMove(startOffset + index + size, moveSize, -size);
        }

        Count -= size;
    }

    public void Fill(int insertIndex, int insertSize, ReadOnlySpan<T> data)
    {
        if (data.IsEmpty || insertSize <= 0)
        {
            return;
        }

        AddBlocks(insertSize);
        int filled = startOffset + insertIndex;
        SegmentMove(filled, Count - insertIndex, insertSize);
        Count += insertSize;
        int reps = insertSize / data.Length;

        for (int i = 0; i < reps; ++i)
        {
            AddData(filled, data);
            filled += data.Length;
            insertSize -= data.Length;
        }

        if (insertSize > 0)
        {
            AddData(filled, data.Slice(0, insertSize));
        }
    }

    public void Insert(int index, ReadOnlySpan<T> data)
    {
        if (data.IsEmpty)
        {
            return;
        }

        AddBlocks(data.Length);
        SegmentMove(startOffset + index, Count - index, data.Length);
        AddData(startOffset + index, data);
        Count += data.Length;
    }

    public void Replace(int replaceIndex, int replaceSize, ReadOnlySpan<T> data)
    {
        if (data.IsEmpty)
        {
            return;
        }

        int increment = data.Length - replaceSize;

        if (increment > 0)
        {
            AddBlocks(data.Length);
        }

        SegmentMove(startOffset + replaceIndex + replaceSize, Count - replaceIndex - replaceSize, increment);
        AddData(startOffset + replaceIndex, data);
        Count += increment;
    }

    private void AddBlocks(int sizeIncrement)
    {
        int remaining = blocks.Count * BLOCK_SIZE - startOffset - Count - SAFEGUARD;

        if (sizeIncrement > remaining)
        {
            // We are adding a ones-based whole number of blocks such that the total added size is large enough to
            // accommodate the size increment. So do the addition of the remainder after adding complete blocks
            int newBlocks = (sizeIncrement - remaining + BLOCK_SIZE - 1) / BLOCK_SIZE;

            for (int i = 0; i < newBlocks; ++i)
            {
                blocks.Add(ArrayPool<T>.Shared.Rent(BLOCK_SIZE));
            }
        }
    }

    private void AddData(int index, ReadOnlySpan<T> data)
    {
        int blockIndex = index >> 16;
        int blockOffset = index & 65535;
        int blockFragment = BLOCK_SIZE - blockOffset;
        int copySize = data.Length < blockFragment ? data.Length : blockFragment;

        Span<T> writePlace = new Span<T>(blocks[blockIndex], blockOffset, copySize);
        data.Slice(0, copySize).CopyTo(writePlace);
        data = data.Slice(copySize);

        // Check and deal with any remainder
        while (data.Length > 0)
        {
            ++blockIndex;
            copySize = data.Length < BLOCK_SIZE ? data.Length : BLOCK_SIZE;
            writePlace = new Span<T>(blocks[blockIndex]);
            data.Slice(0, copySize).CopyTo(writePlace);
            data = data.Slice(copySize);
        }
    }

    private void SegmentMove(int segmentIndex, int segmentSize, int moveOffset)
    {
        if (moveOffset == 0 || segmentSize == 0)
        {
            return;
        }

        if (moveOffset > 0)
        {
            // Moving to the right, crop through so as not to overlap segments
            int sourceIndex = segmentIndex;
            int sourceEnd = sourceIndex + segmentSize;
            int destinationEnd = sourceEnd + moveOffset;

            while (sourceEnd > sourceIndex)
            {
                int sourceCopySize = sourceEnd & 65535;
                if (sourceCopySize == 0)
                {
                    sourceCopySize = BLOCK_SIZE;
                }

                int destinationCopySize = destinationEnd & 65535;
                if (destinationCopySize == 0)
                {
                    destinationCopySize = BLOCK_SIZE;
                }

                if (sourceCopySize > destinationCopySize)
                {
                    sourceCopySize = destinationCopySize;
                }

                // In the last iteration this capping will not map to input values
                if (sourceCopySize > segmentSize)
                {
                    sourceCopySize = segmentSize;
                }

                int blockIndex = sourceEnd - sourceCopySize;
                int destinationIndex = destinationEnd - sourceCopySize;

                // Array.Copy is not very efficient in this form as it checks it's input parameters against raw
                // arrays. On the rare occasion data is being moved a T0[] might already be available, so a better
                // or even alloc-free way to do this, can be considered.
                Array.Copy(blocks[blockIndex >> 16], blockIndex & 65535, blocks[destinationIndex >> 16], destinationIndex & 65535, sourceCopySize);
                sourceEnd -= sourceCopySize;
                destinationEnd -= sourceCopySize;
                segmentSize -= sourceCopySize;
            }
        }
        else if (moveOffset < 0)
        {
            // Moving to the left, start at segment index and move forwards
            int sourceIndex = segmentIndex;
            int destinationIndex = sourceIndex + moveOffset;
            int segmentEnd = sourceIndex + segmentSize;

            while (sourceIndex < segmentEnd)
            {
                int copySize = BLOCK_SIZE - (sourceIndex & 65535);
                int destinationSize = BLOCK_SIZE - (destinationIndex & 65535);

                if (copySize > destinationSize)
                {
                    copySize = destinationSize;
                }

                if (copySize > segmentSize)
                {
                    copySize = segmentSize;
                }

                Array.Copy(blocks[sourceIndex >> 16], sourceIndex & 65535, blocks[destinationIndex >> 16], destinationIndex & 65535, copySize);
                sourceIndex += copySize;
                destinationIndex += copySize;
                segmentSize -= copySize;
            }
        }
    }
}
