using System.Collections.Generic;
using Daldevel.Rpc.Attributes;

namespace Daldevel.RemoteConnections.IPC
{
    /// <summary>
    /// The session that the helper process runs, as the application calls it.
    /// </summary>
    [Rpc]
    public interface IRDPProxy
    {
        bool Connected { get; }
        int Height { get; }
        int Width { get; }

        void AddRedirectedDrive(string name, string path);
        int Connect();
        void Disconnect();
        string GetErrorInfoString(int code);
        void SendClipboard(string text);
        bool SendFocusInEvent(short toggleStates);
        void SendKeyboardInput(int keyFlags, uint scancode);
        bool SendMonitorLayout(uint width, uint height, uint desktopScaleFactor, uint deviceScaleFactor);
        void SendMouseInput(int flags, int x, int y);
        void SendOnVirtualChannel(string channelName, string data);
        bool SendSynchronizeEvent(uint flags);
        void SendUnicodeKeyboardInput(int unicode);
        void SetSettings(Dictionary<string, string> settings);
        void SetValue(string value, string name);
        void StartUpdateProcess();
    }
}
