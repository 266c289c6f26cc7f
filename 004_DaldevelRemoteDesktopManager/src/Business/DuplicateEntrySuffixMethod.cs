namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DuplicateEntrySuffixMethod
    {
        AddSuffix,
        StartAt
    }
}
