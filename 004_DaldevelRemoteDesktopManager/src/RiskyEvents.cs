namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the data source lets entries do at their events that run commands or scripts.
    /// </summary>
    public enum RiskyEvents
    {
        Unspecified,
        Inherited,
        Allow,
        Prompt,
        Ignore
    }
}
