namespace Daldevel.Protocols.Core.Fido2;

// CTAPHID commands as they stand in an initialization packet (the high bit set).
public enum CtapHidCommand : byte
{
    Ping = 0x81,
    Msg = 0x83,
    Lock = 0x84,
    Init = 0x86,
    Wink = 0x88,
    Cbor = 0x90,
    Cancel = 0x91,
    Keepalive = 0xBB,
    Error = 0xBF
}
