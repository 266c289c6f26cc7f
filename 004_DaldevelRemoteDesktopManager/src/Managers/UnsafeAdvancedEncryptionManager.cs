namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class UnsafeAdvancedEncryptionManager
    {
        public static byte[] Masterkey { get; set; }
    }
}
