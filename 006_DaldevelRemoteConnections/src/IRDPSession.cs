using System;

namespace Daldevel.RemoteConnections
{
    public interface IRDPSession : IDisposable
    {
        bool Connected { get; }
        int Height { get; }
        bool Launched { get; }
        int Width { get; }

        OnAuthentication OnAuthentication { get; set; }
        OnConnectionLost OnConnectionLost { get; set; }
        OnJumpMessageReceived OnJumpMessageReceived { get; set; }
        OnDesktopSizeChanged OnDesktopSizeChanged { get; set; }
        OnDisconnectionCompleted OnDisconnectionCompleted { get; set; }
        OnError OnError { get; set; }
        OnAuthentication OnGatewayAuthentication { get; set; }
        OnGatewayMessage OnGatewayMessage { get; set; }
        OnRegionUpdated OnRegionUpdated { get; set; }
        OnServerClipboard OnServerClipboard { get; set; }
        OnSurfaceCreated OnSurfaceCreated { get; set; }
        OnVerifyCertificate OnVerifyCertificate { get; set; }
        OnVerifyX509Certificate OnVerifyX509Certificate { get; set; }
        OnNewCursor OnNewCursor { get; set; }
        OnFreeCursor OnFreeCursor { get; set; }
        OnSetCursor OnSetCursor { get; set; }
        OnDefaultCursor OnDefaultCursor { get; set; }

        void AddRedirectedDrive(string name, string path);
        void Close();
        int Connect();
        void Disconnect();
        string GetErrorInfoString(int code);
        IMemoryBuffer GetBuffer();
        void SendClipboard(string text);
        bool SendFocusInEvent(short toggleStates);
        void SendKeyboardInput(int keyFlags, uint scancode);
        bool SendMonitorLayout(uint width, uint height, uint desktopScaleFactor, uint deviceScaleFactor);
        void SendMouseInput(int flags, int x, int y);
        void SendOnVirtualChannel(string channelName, string data);
        bool SendSynchronizeEvent(uint flags);
        void SendUnicodeKeyboardInput(int unicode);
        void SetSettings(RDPSettings settings);
        void SetValue(string value, string name);
        void StartUpdateProcess();
    }
}
