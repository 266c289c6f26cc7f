namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The colours in which the images of a kind of entry are drawn.
    /// </summary>
    public enum ImagePaletteType
    {
        Session,
        Group,
        Credential,
        Contact,
        DataEntry,
        Document,
        Tool,
        Sync,
        VPN,
        PowerShell
    }
}
