namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The editor of an add-on's settings in the entry's properties.
    /// </summary>
    public interface ISessionEditorUserControl
    {
    }
}
