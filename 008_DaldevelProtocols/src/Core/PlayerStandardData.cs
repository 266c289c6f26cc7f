/*
 * Reads the chunked binary recording format: each chunk is an 8-byte Record.ChunkHeader followed
 * by its payload. Output, resize and setup chunks are applied to a Terminal. index points at the
 * next header. Time accumulates delays taken from the headers, and GetInfo walks all chunks
 * separately to total the timers and track sizes.
 */
using System;
using System.Buffers;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols.Core;

internal class PlayerStandardData : PlayerData
{
	public override bool IsEnd
	{
		get
		{
			return index >= recording.Length;
		}
	}

	private int index;
	private byte[] recording;
	private readonly WorkBuffer playBuffer = new WorkBuffer(100);

	public PlayerStandardData(byte[] data)
	{
		recording = data;

		// Anything shorter cannot hold even one chunk header.
		if (recording.Length < 8)
		{
			throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
		}
	}

	public override Player.Info GetInfo()
	{
		Player.Info info = new Player.Info();
		Span<byte> d = recording.AsSpan();
		Record.ChunkHeader chunk;
		int i = 0;
		bool first = false;

		while (i < d.Length)
		{
			if (i + 8 > d.Length)
			{
				throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
			}

			chunk = MemoryMarshal.Cast<byte, Record.ChunkHeader>(d.Slice(i, 8))[0];
			i += 8;

			// The size is checked against the bytes left after the header, so a truncated or
			// negative size rejects the file rather than reading past the end.
			if (chunk.size < 0 || chunk.size > d.Length - i)
			{
				throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
			}

			// The duration is the sum of every chunk's timer.
			info.totalTime += chunk.timer;

			if (chunk.type == (int)Record.ChunkType.SIZE_CHANGE)
			{
				if (chunk.size < 4)
				{
					throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
				}

				// A resize payload is two 16-bit values, columns then rows, in machine byte order.
				Span<ushort> size = MemoryMarshal.Cast<byte, ushort>(d.Slice(i, 4));

				// The first resize sets the initial size and seeds the minimum and maximum with
				// it.
				if (!first)
				{
					first = true;
					info.initialColumnCount = size[0];
					info.initialRowCount = size[1];
					info.maxColumnCount = size[0];
					info.maxRowCount = size[1];
					info.minColumnCount = size[0];
					info.minRowCount = size[1];
				}

				if (size[0] > info.maxColumnCount)
				{
					info.maxColumnCount = size[0];
				}
				else if (size[0] < info.minColumnCount)
				{
					info.minColumnCount = size[0];
				}

				if (size[1] > info.maxRowCount)
				{
					info.maxRowCount = size[1];
				}
				else if (size[1] < info.minRowCount)
				{
					info.minRowCount = size[1];
				}
			}

			i += chunk.size;
		}

		return info;
	}

	public override void ParseChunk(Terminal terminal)
	{
		SizeChanged = false;

		Span<byte> d = recording.AsSpan();

		if (index < 0 || d.Length - index < 8)
		{
			throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
		}

		Record.ChunkHeader chunk = MemoryMarshal.Cast<byte, Record.ChunkHeader>(d.Slice(index, 8))[0];
		index += 8;

		if (chunk.size < 0 || chunk.size > d.Length - index)
		{
			throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
		}

		// Other chunk types are skipped by their size.
		switch ((Record.ChunkType)chunk.type)
		{
			case Record.ChunkType.TERMINAL_OUTPUT:
				playBuffer.Append(recording.AsSpan(index, chunk.size));

				// Unconsumed output stays in playBuffer and is parsed together with the next
				// output chunk.
				int parsedLength = terminal.ParseData(playBuffer.Span);

				if (parsedLength > 0)
				{
					playBuffer.Delete(0, parsedLength);
				}
				break;

			case Record.ChunkType.SIZE_CHANGE:
				if (chunk.size < 4)
				{
					throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
				}

				Span<ushort> size = MemoryMarshal.Cast<byte, ushort>(d.Slice(index, 4));

				terminal.SetSize(size[0], size[1]);

				lock (terminal.Buffer)
				{
					terminal.Buffer.SetSize(size[0], size[1]);
				}

				SizeChanged = true;
				break;

			case Record.ChunkType.TERMINAL_SETUP:
				terminal.ParseSetup(d.Slice(index, chunk.size));
				break;
		}

		index += chunk.size;

		// The first four bytes of the next header are added to Time, so Time is when that chunk is
		// due; a few stray trailing bytes throw.
		if (index < d.Length)
		{
			if (d.Length - index < sizeof(UInt32))
			{
				throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
			}

			Time += BitConverter.ToUInt32(d.Slice(index, sizeof(UInt32)));
		}
	}

	public override void Reset()
	{
		index = 0;
		Time = 0;
		playBuffer.Clear();
	}
}
