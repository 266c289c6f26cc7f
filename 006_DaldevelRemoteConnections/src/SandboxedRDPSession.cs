/*
 * Runs an RDP session in a separately launched RDPProcess, which is created and launched as soon
 * as the object is constructed. Commands go to process.RDPProxy, and event callbacks are stored on
 * process.RDMProxy. The desktop-size and surface-created callbacks pass through local proxy
 * methods first, so the frame buffer can be replaced before the caller is notified. SetSettings
 * decides the buffer kind. When unified memory is off, a shared buffer is opened by process ID on
 * connect and on each resize. When it is on, the buffer is looked up by surface id as each surface
 * is created.
 */
using System;

namespace Daldevel.RemoteConnections
{
    public class SandboxedRDPSession : IRDPSession
    {
        /// <summary>
        /// Set only after Connect succeeds and never cleared here; the Connected property also
        /// requires the process and its proxy to report connected.
        /// </summary>
        bool connected;
        /// <summary>
        /// Set by Disconnect so that ConnectionStatusChanged stops treating a process drop as
        /// unexpected.
        /// </summary>
        bool disconnecting;
        /// <summary>
        /// Result of process.Launch in Initialize; desktop-size notifications are ignored while
        /// this is false.
        /// </summary>
        bool launched;
        RDPProcess? process;
        /// <summary>
        /// Copied from the settings in SetSettings; chooses between the shared buffer opened by
        /// process ID and the buffer looked up by surface id.
        /// </summary>
        bool unifiedMemory;

        /// <summary>
        /// The caller's delegates are kept here rather than on the proxy, because the proxy is
        /// given a local method that updates MemoryBuffer first.
        /// </summary>
        OnDesktopSizeChanged? localDesktopSizeChangedCallback;
        OnSurfaceCreated? LocalSurfaceCreatedCallback;

        public SandboxedRDPSession(string? overridePath, bool disableLogging, UnexpectedTerminationHandler onUnexpectedTermination, OutputReceivedHandler onOutputReceived)
        {
            Initialize(overridePath, disableLogging, onUnexpectedTermination, onOutputReceived);
        }

        /// <summary>
        /// True only if this session connected successfully and both the process and the RDP proxy
        /// still report connected.
        /// </summary>
        public bool Connected => connected && process.Connected && process.RDPProxy.Connected;

        public int Height => process.RDPProxy.Height;

        public bool Launched => launched;

        /// <summary>
        /// Replaced on connect, on resize or on surface creation; the previous buffer is disposed
        /// before replacement in the latter two.
        /// </summary>
        IMemoryBuffer MemoryBuffer { get; set; }

        /// <summary>
        /// Like the other callback properties below, this reads and writes the RDM proxy directly,
        /// so it works only once Initialize has created the process.
        /// </summary>
        public OnAuthentication OnAuthentication
        {
            get => process.RDMProxy.AuthenticateCallback;
            set => process.RDMProxy.AuthenticateCallback = value;
        }

        public OnConnectionLost OnConnectionLost
        {
            get => process.RDMProxy.ConnectionLostCallback;
            set => process.RDMProxy.ConnectionLostCallback = value;
        }

        public OnJumpMessageReceived OnJumpMessageReceived
        {
            get => process.RDMProxy.JumpMessageReceivedCallback;
            set => process.RDMProxy.JumpMessageReceivedCallback = value;
        }

        /// <summary>
        /// Kept on this object, not on the process, and raised from ConnectionStatusChanged.
        /// </summary>
        public UnexpectedTerminationHandler OnUnexpectedTermination { get; set; }

        public OutputReceivedHandler OnOutputReceived { get; set; }

        public OnDisconnectionCompleted OnDisconnectionCompleted
        {
            get => process.RDMProxy.DisconnectionCompletedCallback;
            set => process.RDMProxy.DisconnectionCompletedCallback = value;
        }

        public OnError OnError
        {
            get => process.RDMProxy.ErrorCallback;
            set => process.RDMProxy.ErrorCallback = value;
        }

        public OnAuthentication OnGatewayAuthentication
        {
            get => process.RDMProxy.GatewayAuthenticateCallback;
            set => process.RDMProxy.GatewayAuthenticateCallback = value;
        }

        public OnGatewayMessage OnGatewayMessage
        {
            get => process.RDMProxy.GatewayMessageCallback;
            set => process.RDMProxy.GatewayMessageCallback = value;
        }

        public OnRegionUpdated OnRegionUpdated
        {
            get => process.RDMProxy.RegionUpdatedCallback;
            set => process.RDMProxy.RegionUpdatedCallback = value;
        }

        public OnServerClipboard OnServerClipboard
        {
            get => process.RDMProxy.ClipboardUpdatedCallback;
            set => process.RDMProxy.ClipboardUpdatedCallback = value;
        }

        public OnVerifyCertificate OnVerifyCertificate
        {
            get => process.RDMProxy.VerifyCertificateCallback;
            set => process.RDMProxy.VerifyCertificateCallback = value;
        }

        public OnVerifyX509Certificate OnVerifyX509Certificate
        {
            get => process.RDMProxy.VerifyX509CertificateCallback;
            set => process.RDMProxy.VerifyX509CertificateCallback = value;
        }

        public int Width => process.RDPProxy.Width;

        public OnNewCursor OnNewCursor
        {
            get => process.RDMProxy.NewCursorCallback;
            set => process.RDMProxy.NewCursorCallback = value;
        }

        public OnFreeCursor OnFreeCursor
        {
            get => process.RDMProxy.FreeCursorCallback;
            set => process.RDMProxy.FreeCursorCallback = value;
        }

        public OnSetCursor OnSetCursor
        {
            get => process.RDMProxy.SetCursorCallback;
            set => process.RDMProxy.SetCursorCallback = value;
        }

        public OnDefaultCursor OnDefaultCursor
        {
            get => process.RDMProxy.DefaultCursorCallback;
            set => process.RDMProxy.DefaultCursorCallback = value;
        }

        /// <summary>
        /// The getter returns the caller's delegate, while the proxy always receives
        /// OnDesktopSizeChangedProxy, which rebuilds the buffer before calling it.
        /// </summary>
        public OnDesktopSizeChanged OnDesktopSizeChanged
        {
            get => localDesktopSizeChangedCallback;
            set
            {
                localDesktopSizeChangedCallback = value;
                process.RDMProxy.DesktopSizeChangedCallback = OnDesktopSizeChangedProxy;
            }
        }

        public OnSurfaceCreated OnSurfaceCreated
        {
            get => LocalSurfaceCreatedCallback;
            set
            {
                LocalSurfaceCreatedCallback = value;
                process.RDMProxy.OnSurfaceCreatedCallback = OnSurfaceCreatedProxy;
            }
        }

        public void AddRedirectedDrive(string name, string path)
        {
            process.RDPProxy.AddRedirectedDrive(name, path);
        }

        public void Close()
        {
            // Nothing happens unless the process is still connected; Shutdown runs before Stop.
            if (process != null && process.Connected)
            {
                process.Shutdown();
                process.Stop();
            }
        }

        public int Connect()
        {
            // A result of 0 counts as success; any other code is returned unchanged and leaves
            // connected false.
            var error = process.RDPProxy.Connect();

            if (error == 0)
            {
                // The shared buffer is sized from the proxy's Width and Height times 4, e.g. 1024
                // × 768 × 4 = 3,145,728.
                if (!unifiedMemory)
                {
                    MemoryBuffer = SharedMemoryBuffer.NewInstanceRead(process.ID, Width * Height * 4);
                }

                connected = true;
            }

            return error;
        }

        public void Disconnect()
        {
            // The flag is set before the disconnect call, so a status change raised while
            // disconnecting is not reported as unexpected termination.
            disconnecting = true;

            if (process.Connected)
            {
                process.RDPProxy.Disconnect();
            }
        }

        public void Dispose()
        {
            if (MemoryBuffer != null)
            {
                // The buffer is disposed and the handlers and process callbacks are detached
                // before the process itself is disposed, so the process no longer holds this
                // object's methods.
                MemoryBuffer?.Dispose();
                MemoryBuffer = null;
            }

            OnUnexpectedTermination = null;
            OnOutputReceived = null;

            if (process != null)
            {
                process.OnConnectionStatusChangeCallback = null;
                process.OnOutputReceivedCallback = null;
            }

            process?.Dispose();
        }

        public string GetErrorInfoString(int code)
        {
            return process.RDPProxy.GetErrorInfoString(code);
        }

        public IMemoryBuffer GetBuffer()
        {
            return MemoryBuffer;
        }

        public void SendClipboard(string text)
        {
            process.RDPProxy.SendClipboard(text);
        }

        public bool SendFocusInEvent(short toggleStates)
        {
            // The one forwarding method that accepts a missing process or proxy, returning false
            // in that case.
            return process?.RDPProxy?.SendFocusInEvent(toggleStates) ?? false;
        }

        public void SendKeyboardInput(int keyFlags, uint scancode)
        {
            process.RDPProxy.SendKeyboardInput(keyFlags, scancode);
        }

        public bool SendMonitorLayout(uint width, uint height, uint desktopScaleFactor, uint deviceScaleFactor)
        {
            return process.RDPProxy.SendMonitorLayout(width, height, desktopScaleFactor, deviceScaleFactor);
        }

        public void SendMouseInput(int flags, int x, int y)
        {
            process.RDPProxy.SendMouseInput(flags, x, y);
        }

        public void SendOnVirtualChannel(string channelName, string data)
        {
            process.RDPProxy.SendOnVirtualChannel(channelName, data);
        }

        public bool SendSynchronizeEvent(uint flags)
        {
            return process.RDPProxy.SendSynchronizeEvent(flags);
        }

        public void SendUnicodeKeyboardInput(int unicode)
        {
            process.RDPProxy.SendUnicodeKeyboardInput(unicode);
        }

        public void SetSettings(RDPSettings settings)
        {
            // Must run before Connect, resizes and surface creation to affect which buffer path
            // they take.
            unifiedMemory = settings.UseUnifiedMemory;

            process.RDPProxy.SetSettings(settings.ToDictionary());
        }

        public void SetValue(string value, string name)
        {
            process.RDPProxy.SetValue(value, name);
        }

        public void StartUpdateProcess()
        {
            process.RDPProxy.StartUpdateProcess();
        }

        /// <summary>
        /// Ignored while the process is connected or a Disconnect has been requested; any other
        /// status change is reported as unexpected termination.
        /// </summary>
        void ConnectionStatusChanged(object sender, EventArgs e)
        {
            if (process.Connected)
            {
                return;
            }

            if (disconnecting)
            {
                return;
            }

            OnUnexpectedTermination?.Invoke();
        }

        void OutputReceived(string output, bool isError)
        {
            OnOutputReceived?.Invoke(output, isError);
        }

        void Initialize(string overridePath, bool disableLogging, UnexpectedTerminationHandler onUnexpectedTermination, OutputReceivedHandler onOutputReceived)
        {
            process = new RDPProcess(overridePath);

            OnUnexpectedTermination = onUnexpectedTermination;
            OnOutputReceived = onOutputReceived;

            // Wired before Launch, so status changes and output produced while launching already
            // reach these handlers.
            process.OnConnectionStatusChangeCallback = ConnectionStatusChanged;
            process.OnOutputReceivedCallback = OutputReceived;

            launched = process.Launch(disableLogging);
        }

        void OnDesktopSizeChangedProxy(int width, int height)
        {
            // Before a successful launch, resize events neither touch the buffer nor reach the
            // caller.
            if (!launched)
            {
                return;
            }

            if (!unifiedMemory)
            {
                MemoryBuffer?.Dispose();
                // The new size comes from the proxy's Width and Height properties, not from the
                // width and height arguments.
                MemoryBuffer = SharedMemoryBuffer.NewInstanceRead(process.ID, Width * Height * 4);
            }

            localDesktopSizeChangedCallback?.Invoke(width, height);
        }

        void OnSurfaceCreatedProxy(uint csid)
        {
            // With unified memory the buffer follows the newest surface id; otherwise the buffer
            // is left alone and only the caller's callback runs.
            if (unifiedMemory)
            {
                MemoryBuffer?.Dispose();
                MemoryBuffer = UnifiedMemoryBuffer.Lookup(csid);
            }

            LocalSurfaceCreatedCallback?.Invoke(csid);
        }
    }
}
