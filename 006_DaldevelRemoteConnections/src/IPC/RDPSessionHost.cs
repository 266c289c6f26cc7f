using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Daldevel.RemoteConnections.IPC
{
    /// <summary>
    /// The helper process's side: an in-process RDPSession that draws into shared memory named after the process id,
    /// called through IRDPProxy, its callbacks handed on to the application's IRDMProxy.
    /// </summary>
    public class RDPSessionHost : IRDPProxy, IDisposable
    {
        private readonly RDPSession session;
        private readonly IRDMProxy rdm;

        public RDPSessionHost(string id, IRDMProxy rdm)
        {
            this.rdm = rdm;
            session = new RDPSession { IPCContainer = true, IPCContainderID = id };
            session.OnAuthentication = rdm.OnAuthentication;
            session.OnConnectionLost = rdm.OnConnectionLost;
            session.OnJumpMessageReceived = rdm.OnJumpMessageReceived;
            session.OnSurfaceCreated = rdm.OnSurfaceCreated;
            session.OnDesktopSizeChanged = rdm.OnDesktopSizeChanged;
            session.OnDisconnectionCompleted = rdm.OnDisconnectionCompleted;
            session.OnError = rdm.OnError;
            session.OnGatewayAuthentication = rdm.OnGatewayAuthentication;
            session.OnGatewayMessage = rdm.OnGatewayMessage;
            session.OnRegionUpdated = rdm.OnRegionUpdated;
            session.OnServerClipboard = rdm.OnServerClipboard;
            session.OnVerifyCertificate = rdm.OnVerifyCertificate;
            session.OnVerifyX509Certificate = rdm.OnVerifyX509Certificate;
            session.OnNewCursor = NewCursor;
            session.OnFreeCursor = rdm.OnFreeCursor;
            session.OnSetCursor = rdm.OnSetCursor;
            session.OnDefaultCursor = rdm.OnDefaultCursor;
        }

        public bool Connected => session.Connected;

        public int Height => session.Height;

        public int Width => session.Width;

        public void AddRedirectedDrive(string name, string path) => session.AddRedirectedDrive(name, path);

        public int Connect() => session.Connect();

        public void Disconnect() => session.Disconnect();

        public string GetErrorInfoString(int code) => session.GetErrorInfoString(code);

        public void SendClipboard(string text) => session.SendClipboard(text);

        public bool SendFocusInEvent(short toggleStates) => session.SendFocusInEvent(toggleStates);

        public void SendKeyboardInput(int keyFlags, uint scancode) => session.SendKeyboardInput(keyFlags, scancode);

        public bool SendMonitorLayout(uint width, uint height, uint desktopScaleFactor, uint deviceScaleFactor) => session.SendMonitorLayout(width, height, desktopScaleFactor, deviceScaleFactor);

        public void SendMouseInput(int flags, int x, int y) => session.SendMouseInput(flags, x, y);

        public void SendOnVirtualChannel(string channelName, string data) => session.SendOnVirtualChannel(channelName, data);

        public bool SendSynchronizeEvent(uint flags) => session.SendSynchronizeEvent(flags);

        public void SendUnicodeKeyboardInput(int unicode) => session.SendUnicodeKeyboardInput(unicode);

        public void SetSettings(Dictionary<string, string> settings) => session.SetSettings(RDPSettings.FromDictionary(settings));

        public void SetValue(string value, string name) => session.SetValue(value, name);

        public void StartUpdateProcess() => session.StartUpdateProcess();

        // the application maps the cursor's pixels from shared memory named after the cursor id while it is called
        private void NewCursor(long id, long data, uint x, uint y, uint width, uint height, uint hotX, uint hotY)
        {
            var size = (int)(width * height) * 4;
            var memory = SharedMemoryBuffer.NewInstanceCreate(id.ToString(), size);
            try
            {
                unsafe
                {
                    Buffer.MemoryCopy((void*)data, (void*)memory.Handle, size, size);
                }
                rdm.OnNewCursor(id, data, x, y, width, height, hotX, hotY);
            }
            finally
            {
                memory.Dispose();
            }
        }

        public void Dispose()
        {
            session.Disconnect();
            session.Dispose();
        }
    }
}
