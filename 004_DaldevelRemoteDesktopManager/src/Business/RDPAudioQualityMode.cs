namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RDPAudioQualityMode
    {
        Medium
    }
}
