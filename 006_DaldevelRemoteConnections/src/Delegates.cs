namespace Daldevel.RemoteConnections
{
    public delegate bool OnAuthentication(ref string username, ref string password, ref string domain);
    public delegate void OnConnectionLost();
    public delegate void OnDisconnectionCompleted();
    public delegate void OnJumpMessageReceived(string channelName, string data);
    public delegate void OnError(int code);
    public delegate bool OnGatewayMessage(uint type, bool displayMandatory, bool consentMandatory, string message);
    public delegate void OnRegionUpdated(int x, int y, int width, int height);
    public delegate void OnDesktopSizeChanged(int width, int height);
    public delegate void OnServerClipboard(string text);
    public delegate bool OnVerifyCertificate(string subject, string issuer, string fingerprint);
    public delegate int OnVerifyX509Certificate(string data, string hostname, int port, uint flags);
    public delegate void OnNewCursor(long id, long data, uint x, uint y, uint width, uint height, uint hotX, uint hotY);
    public delegate long OnFreeCursor(long id);
    public delegate void OnSetCursor(long id);
    public delegate void OnDefaultCursor();
    public delegate void OnClientConnected();
    public delegate void OnSurfaceCreated(uint surfaceId);
    public delegate void UnexpectedTerminationHandler();
    public delegate void OutputReceivedHandler(string output, bool isError);
}
