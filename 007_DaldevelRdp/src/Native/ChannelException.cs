/*
 * Wraps a nonzero return code from a native clipboard-channel call so callers can read it raw or
 * as a ChannelError.
 */
using System;

namespace Daldevel.Rdp.Native;

[Serializable]
public class ChannelException : Exception
{
    public ChannelException(uint rc)
    {
        Rc = rc;
    }

    public ChannelError Error => (ChannelError)Rc;

    public uint Rc { get; }

    public override string ToString()
    {
        return $"Channel error: {Rc}";
    }
}
