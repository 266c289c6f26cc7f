namespace Daldevel.RemoteDesktopManager.Business
{
    public enum CertificateKeySize
    {
        RSA2048,
        RSA2048_256
    }
}
