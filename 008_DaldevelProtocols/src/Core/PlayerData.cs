/*
 * Common contract for recording readers that the Player replays one chunk at a time.
 */
namespace Daldevel.Protocols.Core;

internal abstract class PlayerData
{
	public bool SizeChanged { get; protected set; }
	public ulong Time { get; protected set; }

	public abstract bool IsEnd { get; }

	protected PlayerData()
	{
	}

	public abstract Player.Info GetInfo();

	public abstract void ParseChunk(Terminal terminal);

	public abstract void Reset();
}
