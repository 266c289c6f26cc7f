namespace Daldevel.RemoteDesktopManager.Business
{
    public enum CredentialCopyOptionMode
    {
        Both,
        Credential
    }
}
