namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An account's password as the credential provider gave it, or the provider's error.
    /// </summary>
    public class CyberArkAimPassword
    {
        public string Password { get; set; }

        public string UserName { get; set; }

        public string Address { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
