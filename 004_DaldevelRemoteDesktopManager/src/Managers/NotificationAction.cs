namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// What the action button of a user notification does (kept in the notification's user info under "action").
    /// </summary>
    public enum NotificationAction
    {
        None,
        Buy
    }
}
