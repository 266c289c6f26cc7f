namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The comment that the user gives when opening a session, kept in the entry's logs.
    /// </summary>
    public class OpenSessionComment
    {
        public string Comment { get; set; }
    }
}
