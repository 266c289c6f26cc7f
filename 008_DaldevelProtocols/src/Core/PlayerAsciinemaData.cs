/*
 * Reads an asciinema-style recording: a JSON header object on the first line, then one JSON array
 * per line holding a timestamp in seconds, an event code and its data. index is the byte offset of
 * the next unread line. ParseChunk consumes one line, applying the header's size, an "o" output or
 * an "r" resize to the Terminal. It then peeks the following line, so Time holds the next event's
 * timestamp in milliseconds. GetInfo scans the whole buffer with its own offset and leaves index
 * alone, and Reset rewinds to the header for a fresh replay.
 */
using System;
using System.Buffers.Text;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;

namespace Daldevel.Protocols.Core;

internal class PlayerAsciinemaData : PlayerData
{
	public override bool IsEnd
	{
		get
		{
			// With a trailing line break, IsEnd turns true only after one more ParseChunk call,
			// which finds the empty line and returns.
			return index >= recording.Length;
		}
	}

	private int index;
	private byte[] recording;
	/// <summary>
	/// Output bytes the terminal has not yet consumed stay here between events, so a sequence split
	/// across two events is parsed whole.
	/// </summary>
	private readonly WorkBuffer playBuffer = new WorkBuffer(100);

	public PlayerAsciinemaData(byte[] data)
	{
		recording = data;
	}

	/// <summary>
	/// Advances Time to the timestamp of the next event, without parsing its data.
	/// </summary>
	private void AdvanceTime()
	{
		// Works on a copy of index, so the next line is only peeked and remains for the following
		// ParseChunk.
		int cIndex = index;

		ReadOnlyMemory<byte> jsonLine = GetLine(ref cIndex);

		if (jsonLine.IsEmpty)
		{
			return;
		}

		Utf8JsonReader reader = new Utf8JsonReader(jsonLine.Span);

		reader.Read();

		if (reader.TokenType != JsonTokenType.StartArray)
		{
			throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
		}

		reader.Read();

		// Timestamps are seconds with a fraction: 1.234 becomes 1234 ms, and decimal avoids binary
		// rounding before the truncation.
		ulong count = (ulong)(reader.GetDecimal() * 1000);

		// Time never moves backwards, even if a later line carries a smaller timestamp.
		if (count > Time)
		{
			Time = count;
		}
	}

	public override Player.Info GetInfo()
	{
		Player.Info info = new Player.Info();
		int columnCount = 0;
		int rowCount = 0;
		int i = 0;

		while (i < recording.Length)
		{
			// Offset 0 is the header; its width and height seed the initial, minimum and maximum
			// sizes, and a missing or zero value rejects the file.
			if (i == 0)
			{
				// Header

				ReadOnlyMemory<byte> jsonLine = GetLine(ref i);

				Utf8JsonReader reader = new Utf8JsonReader(jsonLine.Span);

				reader.Read();

				if (reader.TokenType != JsonTokenType.StartObject)
				{
					throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
				}

				while (true)
				{
					reader.Read();

					if (reader.TokenType == JsonTokenType.EndObject)
					{
						break;
					}

					if (reader.TokenType != JsonTokenType.PropertyName)
					{
						throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
					}

					string propertyName = reader.GetString()!;

					reader.Read();

					if (propertyName == "width")
					{
						columnCount = reader.GetInt32();
					}
					else if (propertyName == "height")
					{
						rowCount = reader.GetInt32();
					}

					reader.Skip();
				}

				if (columnCount == 0 || rowCount == 0)
				{
					throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
				}

				info.initialColumnCount = columnCount;
				info.initialRowCount = rowCount;
				info.maxColumnCount = columnCount;
				info.maxRowCount = rowCount;
				info.minColumnCount = columnCount;
				info.minRowCount = rowCount;
			}
			else
			{
				// Events

				ReadOnlyMemory<byte> jsonLine = GetLine(ref i);

				if (jsonLine.IsEmpty)
				{
					break;
				}

				Utf8JsonReader reader = new Utf8JsonReader(jsonLine.Span);

				reader.Read();

				if (reader.TokenType != JsonTokenType.StartArray)
				{
					throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
				}

				reader.Read();

				ulong count = (ulong)(reader.GetDecimal() * 1000);

				// The duration is the largest timestamp seen, not necessarily the last one.
				if (count > info.totalTime)
				{
					info.totalTime = count;
				}

				reader.Read();

				string eventCode = reader.GetString()!;

				reader.Read();

				// ValueSpan is the raw string contents, JSON escapes still in place.
				ReadOnlySpan<byte> rawData = reader.ValueSpan;

				if (eventCode == "r")
				{
					// The resize text is split on 'x': "120x40" gives 120 columns and 40 rows, and
					// a non-number makes int.Parse throw.
					string[]? pieces = Encoding.UTF8.GetString(rawData)?.Split('x');

					if (pieces is null || pieces.Length < 2)
					{
						throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
					}

					columnCount = int.Parse(pieces[0]);
					rowCount = int.Parse(pieces[1]);

					if (columnCount <= 0 || rowCount <= 0)
					{
						throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
					}

					if (columnCount > info.maxColumnCount)
					{
						info.maxColumnCount = columnCount;
					}

					if (rowCount > info.maxRowCount)
					{
						info.maxRowCount = rowCount;
					}

					if (columnCount < info.minColumnCount)
					{
						info.minColumnCount = columnCount;
					}

					if (rowCount < info.minRowCount)
					{
						info.minRowCount = rowCount;
					}
				}
			}
		}

		return info;
	}

	// Skips line breaks at i and returns the line that follows, empty at EOF
	// Leaves i at the end of the returned line
	private ReadOnlyMemory<byte> GetLine(ref int i)
	{
		// Both CR and LF count as breaks, so CRLF and LF files read alike and blank lines are
		// skipped.
		while (i < recording.Length)
		{
			byte c = recording[i];

			if (c is not (byte)'\r' and not (byte)'\n')
			{
				break;
			}

			i++;
		}

		int j = i;

		while (i < recording.Length)
		{
			byte c = recording[i];

			if (c is (byte)'\r' or (byte)'\n')
			{
				break;
			}

			i++;
		}

		return recording.AsMemory(j, i - j);
	}

	public override void ParseChunk(Terminal terminal)
	{
		SizeChanged = false;

		// Offset 0 is also where Reset leaves the reader, so each replay from the start resizes
		// the terminal and reruns AsciinemaSetup.
		if (index == 0)
		{
			// Header

			ReadOnlyMemory<byte> jsonLine = GetLine(ref index);

			Utf8JsonReader reader = new Utf8JsonReader(jsonLine.Span);

			reader.Read();

			if (reader.TokenType != JsonTokenType.StartObject)
			{
				throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
			}

			int columnCount = 0;
			int rowCount = 0;

			while (true)
			{
				reader.Read();

				if (reader.TokenType == JsonTokenType.EndObject)
				{
					break;
				}

				if (reader.TokenType != JsonTokenType.PropertyName)
				{
					throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
				}

				string propertyName = reader.GetString()!;

				reader.Read();

				if (propertyName == "width")
				{
					columnCount = reader.GetInt32();
				}
				else if (propertyName == "height")
				{
					rowCount = reader.GetInt32();
				}

				reader.Skip();
			}

			if (columnCount == 0 || rowCount == 0)
			{
				throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
			}

			terminal.SetSize(columnCount, rowCount);

			// The buffer is resized while holding a lock on the buffer object, the same object any
			// other code locking terminal.Buffer uses.
			lock (terminal.Buffer)
			{
				terminal.Buffer.SetSize(columnCount, rowCount);
			}

			SizeChanged = true;

			// Additional setup

			terminal.AsciinemaSetup();
		}
		else
		{
			// Event

			ReadOnlyMemory<byte> jsonLine = GetLine(ref index);

			if (jsonLine.IsEmpty)
			{
				// An empty line means the data is exhausted; Time is left unchanged.
				return;
			}

			Utf8JsonReader reader = new Utf8JsonReader(jsonLine.Span);

			reader.Read();

			if (reader.TokenType != JsonTokenType.StartArray)
			{
				throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
			}

			// The second Read steps over the timestamp, which AdvanceTime already stored in Time.
			reader.Read();
			reader.Read();

			string eventCode = reader.GetString()!;

			reader.Read();

			ReadOnlySpan<byte> rawData = reader.ValueSpan;

			// Event codes other than "o" and "r" are ignored, though Time still advances past
			// them.
			if (eventCode == "o")
			{
				UnescapeData(rawData);

				int parsedLength = terminal.ParseData(playBuffer);

				// Only the prefix the terminal consumed is removed; the rest waits for the next
				// output event.
				playBuffer.Delete(0, parsedLength);
			}
			else if (eventCode == "r")
			{
				string[]? pieces = Encoding.UTF8.GetString(rawData)?.Split('x');

				if (pieces is null || pieces.Length < 2)
				{
					throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
				}

				int columnCount = int.Parse(pieces[0]);
				int rowCount = int.Parse(pieces[1]);

				if (columnCount <= 0 || rowCount <= 0)
				{
					throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
				}

				terminal.SetSize(columnCount, rowCount);

				lock (terminal.Buffer)
				{
					terminal.Buffer.SetSize(columnCount, rowCount);
				}

				SizeChanged = true;
			}
		}

		// Peeks the next line so Time becomes the timestamp of the event the next call will apply.
		AdvanceTime();
	}

	public override void Reset()
	{
		index = 0;
		Time = 0;
		// Pending partial output is dropped so stale bytes are not replayed after seeking back.
		playBuffer.Clear();
	}

	/// <summary>
	/// Decodes JSON string escapes from the raw span into playBuffer, copying each unescaped run in
	/// one piece; a trailing backslash or an unknown escape throws.
	/// </summary>
	private void UnescapeData(ReadOnlySpan<byte> data)
	{
		int readCount = 0;
		int start = 0;

		while (readCount < data.Length)
		{
			while (readCount < data.Length && data[readCount] != '\\')
			{
				readCount++;
			}

			if (readCount > start)
			{
				playBuffer.Append(data.Slice(start, readCount - start));
			}

			if (readCount >= data.Length)
			{
				break;
			}

			readCount++;

			if (readCount >= data.Length)
			{
				throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
			}

			byte rawB = data[readCount];

			readCount++;

			switch ((char)rawB)
			{
				// These escapes stand for the character itself, so rawB is appended unchanged.
				case '"':
				case '/':
				case '\\':
					break;

				case 'u':
					if (data.Length - readCount < 4 ||
						!Utf8Parser.TryParse(data.Slice(readCount, 4), out int u32, out _, 'X'))
					{
						throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
					}

					readCount += 4;

					if (u32 >= 128)
					{
						int codePoint = u32;

						if (char.IsHighSurrogate((char)u32) &&
							data.Length - readCount >= 6 &&
							data[readCount] == '\\' && data[readCount + 1] == 'u' &&
							Utf8Parser.TryParse(data.Slice(readCount + 2, 4), out int low, out _, 'X') &&
							char.IsLowSurrogate((char)low))
						{
							codePoint = char.ConvertToUtf32((char)u32, (char)low);
							readCount += 6;
						}

						// An unpaired surrogate is not a valid scalar value and becomes U+FFFD.
						Rune rune = Rune.TryCreate(codePoint, out Rune parsed) ? parsed : Rune.ReplacementChar;
						byte[] utf8 = new byte[4];
						int utf8Length = rune.EncodeToUtf8(utf8);

						playBuffer.Append(utf8.AsSpan(0, utf8Length));

						// start moves past the consumed escape so the next literal run is copied
						// from there.
						start = readCount;
						continue;
					}

					rawB = (byte)u32;
					break;

				case 'b':
					rawB = (byte)'\b';
					break;

				case 'f':
					rawB = (byte)'\f';
					break;

				case 'n':
					rawB = (byte)'\n';
					break;

				case 'r':
					rawB = (byte)'\r';
					break;

				case 't':
					rawB = (byte)'\t';
					break;

				default:
					throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
			}

			playBuffer.AppendByte(rawB);

			start = readCount;
		}
	}

	private void UpdateTime()
	{
		int cIndex = index;

		Utf8JsonReader reader = new Utf8JsonReader(GetLine(ref cIndex).Span);

		reader.Read();

		Time = (ulong)(reader.GetDecimal() * 1000);
	}
}
