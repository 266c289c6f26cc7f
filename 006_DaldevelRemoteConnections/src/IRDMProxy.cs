using Daldevel.Rpc.Attributes;

namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// What the RDP engine calls back on the application's side, one method a session delegate.
    /// </summary>
    [Rpc]
    public interface IRDMProxy
    {
        bool OnAuthentication(ref string username, ref string password, ref string domain);
        void OnConnectionLost();
        void OnJumpMessageReceived(string channelName, string data);
        void OnDisconnectionCompleted();
        void OnError(int code);
        bool OnGatewayAuthentication(ref string username, ref string password, ref string domain);
        bool OnGatewayMessage(uint type, bool displayMandatory, bool consentMandatory, string message);
        void OnRegionUpdated(int x, int y, int width, int height);
        void OnDesktopSizeChanged(int width, int height);
        void OnServerClipboard(string text);
        bool OnVerifyCertificate(string subject, string issuer, string fingerprint);
        int OnVerifyX509Certificate(string data, string hostname, int port, uint flags);
        void OnNewCursor(long id, long data, uint x, uint y, uint w, uint h, uint hotX, uint hotY);
        long OnFreeCursor(long id);
        void OnSetCursor(long id);
        void OnDefaultCursor();
        void OnClientConnected();
        void OnSurfaceCreated(uint csid);
    }
}
