/*
 * Plays back a recorded terminal session on a background task. Recorded chunks go into a Terminal,
 * and progress and size changes are reported to Upper. DoSessionAsync loads the file named by
 * property 49. It uses the asciinema reader when the bytes parse as a JSON header with version 2
 * or more, and the chunked binary reader otherwise. It then loops until Disconnect sets isQuit.
 * Start and Stop toggle isPlaying, and the loop hands queued MoveTo targets to DoMove before any
 * timed advance.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core;

internal class Player
{
	/// <summary>
	/// Progress reports are throttled to one per this many milliseconds, and a timed step never
	/// sleeps longer than this.
	/// </summary>
	private const int PROGRESS_INTERVAL = 50;

	private PlayerData? data;
	private bool isPlaying;
	private bool isQuit;
	private long lastTimeProgressTick;
	private ulong playTime;
	private ulong totalTime;
	/// <summary>
	/// Seek targets from MoveTo; only the session task dequeues them, so several quick seeks
	/// collapse into the latest one reached.
	/// </summary>
	private readonly ConcurrentQueue<ulong> targetTimeQueue = new ConcurrentQueue<ulong>();
	private Terminal terminal;
	private Upper upper;

	public Player(Terminal terminal, Upper upper)
	{
		this.terminal = terminal;
		this.upper = upper;
	}

	public void Connect()
	{
		Task.Run(DoSessionAsync);
	}

	// worker
	private void DoMove()
	{
		if (data is null)
		{
			return;
		}

		targetTimeQueue.TryDequeue(out ulong targetTime);

		// Going backwards means replaying from the start: the reader is rewound and the screen
		// cleared and marked for a full redraw.
		if (targetTime < playTime)
		{
			data.Reset();

			terminal.ClearAll();
			terminal.Buffer.SetNeedsRedraw();
		}

		// Screen updates stay paused while chunks are replayed in bulk, and a size change is
		// reported once after the loop rather than per chunk.
		terminal.PauseUpdate();

		bool isSizeChanged = false;

		while (data.Time <= targetTime && !data.IsEnd)
		{
			data.ParseChunk(terminal);
			isSizeChanged |= data.SizeChanged;

			// A newer seek that arrives mid-replay replaces the target, so the loop runs on to the
			// latest position.
			if (targetTimeQueue.TryDequeue(out ulong newTime))
			{
				targetTime = newTime;
			}
		}

		if (isSizeChanged)
		{
			CellCount rawCellCount = terminal.Buffer.CellCount;
			upper.SizeChanged(rawCellCount.W, rawCellCount.H);
		}

		terminal.ResumeUpdate();

		playTime = targetTime;
	}

	// worker
	private async Task DoSessionAsync()
	{
		Upper u = upper;

		try
		{
			terminal.Init();

			if (u.VerboseLevel > 0)
			{
				u.LogVerbose($"Starting terminal player, verbose level: {u.VerboseLevel}");
			}

			if (u.VerboseLevel > 0)
			{
				u.LogVerbose($"Turning on session player");
			}

			string? playPath = u.String(49);

			if (playPath is not null)
			{
				byte[] data = File.ReadAllBytes(playPath);

				if (data.Length < 8)
				{
					u.LogMessage("Playback file is invalid");
					throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
				}
				else if (IsAsciinemaFormat(data))
				{
					this.data = new PlayerAsciinemaData(data);
				}
				else
				{
					this.data = new PlayerStandardData(data);
				}

				Info sessionInfo = this.data.GetInfo();
				totalTime = sessionInfo.totalTime;
			}
			else
			{
				throw new FailException(CompletionCode.FAIL_INVALID_ARG);
			}
			
			if (u.VerboseLevel > 0)
			{
				u.LogVerbose($"File is loaded and ready to play");
			}

			u.Connected();

			lastTimeProgressTick = Environment.TickCount64;

			// A zero idle limit means no silent gap is ever skipped.
			ulong maxIdle = (ulong)u.Value(30);
			if (maxIdle == 0)
			{
				maxIdle = ulong.MaxValue;
			}

			long virtualTick = Environment.TickCount64;
			ulong lastPlayTime = 0UL;

			// Linear time advance

			while (!isQuit)
			{
				ulong delayMilliseconds = 50;

				if (!targetTimeQueue.IsEmpty)
				{
					DoMove();
					lastPlayTime = playTime;
					virtualTick = Environment.TickCount64;
				}
				else
				{
					if (isPlaying)
					{
						// When the recording has been silent for longer than the idle limit since
						// the last parsed event, the clock jumps to the next event's time.
						if (playTime - lastPlayTime > maxIdle)
						{
							playTime = data.Time;
						}

						// Replays every event due at or before the current play time; each
						// ParseChunk moves data.Time on to the following event.
						while (data.Time <= playTime)
						{
							lastPlayTime = data.Time;
							data.ParseChunk(terminal); // Advances data.Time

							if (data.IsEnd)
							{
								isPlaying = false;
								// The total always gets through, because SignalCurrentTime lets
								// any time at or past the total bypass its throttle.
								SignalCurrentTime(totalTime);
								break;
							}

							if (data.SizeChanged)
							{
								CellCount rawCellCount = terminal.Buffer.CellCount;
								u.SizeChanged(rawCellCount.W, rawCellCount.H);
							}
						}

						// At the end the time reported is the total, the last event's time may be behind the play time.
						if (!isPlaying)
						{
							continue;
						}

						// Steps the clock to the next event or by at most 50 ms: with the next
						// event 20 ms away, dt is 20, so the loop waits 20 ms and playTime lands
						// on it.
						ulong dt = data.Time - playTime;

						if (dt < PROGRESS_INTERVAL)
						{
							delayMilliseconds = dt;
						}

						playTime += delayMilliseconds;

						// The total is signalled at the end, once the last events are parsed: it stops the playback.
						if (playTime < totalTime)
						{
							SignalCurrentTime(playTime);
						}
					}

					// virtualTick is an ideal schedule, not the real clock, so a late step
					// shortens the next wait and drift does not build up; after a seek it restarts
					// from now.
					virtualTick += (long)delayMilliseconds;
					long waitMilliseconds = virtualTick - Environment.TickCount64;

					if (waitMilliseconds > 0)
					{
						await Task.Delay((int)waitMilliseconds);
					}
				}
			}
		}
		catch (Exception e)
		{
			u.LogMessage($"Playback error: {e.Message}");
			u.SendResult(e);
		}

		u.Disconnected();
	}

	public void Disconnect()
	{
		isQuit = true;
	}

	// worker
	public void FrameAdvance(bool isReverse)
	{
	}

	public static Info GetSessionInfo(string playPath)
	{ 
		byte[] data = File.ReadAllBytes(playPath);

		PlayerData playerData;

		if (IsAsciinemaFormat(data))
		{
			playerData = new PlayerAsciinemaData(data);
		}
		else
		{
			playerData = new PlayerStandardData(data);
		}

		return playerData.GetInfo();
	}
	
	public ulong GetTotalTime()
	{
		return totalTime;
	}

	/// <summary>
	/// Any parse failure, including the FailException for a non-name token, is caught and yields
	/// false, so non-JSON files go to the binary reader.
	/// </summary>
	public static bool IsAsciinemaFormat(byte[] data)
	{
		try
		{
			Utf8JsonReader reader = new Utf8JsonReader(data);

			reader.Read();

			if (reader.TokenType != JsonTokenType.StartObject)
			{
				return false;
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

				// Only a version property of 2 or more counts; other values are skipped whole,
				// nested ones included.
				if (propertyName == "version" && reader.GetInt32() >= 2)
				{
					return true;
				}
				else
				{
					reader.Skip();
				}
			}
		}
		catch
		{
			// Likely not JSON at all
		}

		return false;
	}

	public void MoveTo(ulong time)
	{
		targetTimeQueue.Enqueue(time);
	}

	private void SignalCurrentTime(ulong time)
	{
		// TickCount64 counts milliseconds monotonically, so reports are at least 50 ms apart
		// except for the final total.
		if (Environment.TickCount64 - lastTimeProgressTick > PROGRESS_INTERVAL || time >= totalTime)
		{
			upper.CurrentSessionTime(time);
			lastTimeProgressTick = Environment.TickCount64;
		}
	}

	public void Start()
	{
		isPlaying = true;
	}

	public void Stop()
	{
		isPlaying = false;
	}

	public class Info
	{
		public ulong totalTime;
		public int initialColumnCount;
		public int initialRowCount;
		public int maxColumnCount;
		public int maxRowCount;
		public int minColumnCount;
		public int minRowCount;
	}
}
