namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RDPAuthenticationPackage
    {
        KerberosNTLM
    }
}
