namespace Daldevel.Protocols;

public enum SerialParity
{
    None,
    Odd,
    Even,
    Mark,
    Space
}

public enum SerialFlowControl
{
    None,
    XonXoff,
    RtsCts,
    DsrDtr
}
