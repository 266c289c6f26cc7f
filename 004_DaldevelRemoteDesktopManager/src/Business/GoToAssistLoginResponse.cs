namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoToAssistLoginResponse
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }
}
