namespace Daldevel.RemoteDesktopManager.Business
{
    public enum FreeRDPCodecLevel
    {
        H264Avc420,
        RemoteFX
    }
}
