namespace Daldevel.RemoteDesktopManager.Business.Shared.Managers
{
    /// <summary>
    /// The key of this installation that encrypts the local sensitive data, handed over when the application is unlocked.
    /// </summary>
    public static class LocalEncryptionManager
    {
        public static byte[] Key { get; set; }
    }
}
