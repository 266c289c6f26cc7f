namespace Daldevel.RemoteDesktopManager.Business
{
    public enum LocalLogRecordType
    {
        Complete,
        ExceptionOnly
    }
}
