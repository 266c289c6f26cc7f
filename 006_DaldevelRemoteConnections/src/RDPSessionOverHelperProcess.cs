/*
 * Runs a remote desktop session through a separate helper process. The constructor starts an
 * RDMProcess, reads an RDPContext from a native plugin handle and builds an RDMSession over both.
 * Almost every event property and input method forwards to that RDMSession. SetSettings must be
 * called before Connect for its unified-memory choice to take effect. Without unified memory, a
 * successful Connect allocates a shared read buffer of width × height × 4 bytes, and this buffer
 * is rebuilt after each desktop resize. Dispose releases the buffer, the session, the plugin
 * handle and the process, in that order.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.RemoteConnections
{
    public class RDPSession : IRDPSession
    {
        /// <summary>
        /// Set to true only by Connect, and only when Connect ends with error code 0.
        /// </summary>
        bool connected = false;
        bool disconnecting = false;
        /// <summary>
        /// Set by SetSettings and false by default, so Connect allocates the shared buffer unless
        /// settings turn this on.
        /// </summary>
        bool unifiedMemory;
        /// <summary>
        /// Owns the native plugin that rdp is read from; Dispose frees it and sets it to null.
        /// </summary>
        PluginHandle pluginC;
        /// <summary>
        /// Stays null when Initialize skips setup, so the members using ?. become no-ops and the
        /// others throw.
        /// </summary>
        RDMSession rdm;
        RDPContext rdp;
        RDMProcess rdmProcess;

        public RDPSession(OutputReceivedHandler outputReceivedHandler = null)
        {
            rdmProcess = new(outputReceivedHandler: outputReceivedHandler);
            Initialize();
        }

        public bool Connected => connected;

        /// <summary>
        /// Reads the desktop height from the settings in the context obtained in Initialize;
        /// Connect and OnInternalDesktopSizeChanged use it to size the buffer.
        /// </summary>
        public int Height => (int)rdp.freerdp.context.instance.settings.DesktopHeight;

        public bool Launched { get => true; }

        IMemoryBuffer MemoryBuffer { get; set; }

        public OnAuthentication OnAuthentication
        {
            get => rdm.OnAuthenticate;
            set => rdm.OnAuthenticate = value;
        }

        public OnConnectionLost OnConnectionLost
        {
            get => rdm.OnConnectionLost;
            set => rdm.OnConnectionLost = value;
        }

        public OnJumpMessageReceived OnJumpMessageReceived
        {
            get => rdm.OnJumpMessageReceived;
            set => rdm.OnJumpMessageReceived = value;
        }

        public UnexpectedTerminationHandler OnUnexpectedTermination
        {
            get => rdmProcess.OnUnexpectedTermination;
            set => rdmProcess.OnUnexpectedTermination = value;
        }

        public OutputReceivedHandler OnOutputReceived
        {
            get => rdmProcess.OnOutputReceived;
            set => rdmProcess.OnOutputReceived = value;
        }

        public OnDisconnectionCompleted OnDisconnectionCompleted
        {
            get => rdm.OnDisconnectionCompleted;
            set => rdm.OnDisconnectionCompleted = value;
        }

        public OnError OnError
        {
            get => rdm.OnError;
            set => rdm.OnError = value;
        }

        public OnAuthentication OnGatewayAuthentication
        {
            get => rdm.OnGatewayAuthenticate;
            set => rdm.OnGatewayAuthenticate = value;
        }

        public OnGatewayMessage OnGatewayMessage
        {
            get => rdm.OnGatewayMessage;
            set => rdm.OnGatewayMessage = value;
        }

        public OnRegionUpdated OnRegionUpdated
        {
            get => rdm.OnRegionUpdated;
            set => rdm.OnRegionUpdated = value;
        }

        public OnServerClipboard OnServerClipboard
        {
            get => rdm.OnClipboardUpdated;
            set => rdm.OnClipboardUpdated = value;
        }

        public OnVerifyCertificate OnVerifyCertificate
        {
            get => rdm.OnVerifyCertificate;
            set => rdm.OnVerifyCertificate = value;
        }

        public OnVerifyX509Certificate OnVerifyX509Certificate
        {
            get => rdm.OnVerifyX509Certificate;
            set => rdm.OnVerifyX509Certificate = value;
        }

        public int Width => (int)rdp.freerdp.context.instance.settings.DesktopWidth;

        public OnNewCursor OnNewCursor
        {
            get => rdm.OnNewCursor;
            set => rdm.OnNewCursor = value;
        }

        public OnFreeCursor OnFreeCursor
        {
            get => rdm.OnFreeCursor;
            set => rdm.OnFreeCursor = value;
        }

        public OnSetCursor OnSetCursor
        {
            get => rdm.OnSetCursor;
            set => rdm.OnSetCursor = value;
        }

        public OnDefaultCursor OnDefaultCursor
        {
            get => rdm.OnDefaultCursor;
            set => rdm.OnDefaultCursor = value;
        }

        public OnDesktopSizeChanged OnDesktopSizeChanged
        {
            get => rdm.OnDesktopSizeChanged;
            set
            {
                // Installs the internal handler in place of the given delegate. The getter
                // therefore returns OnInternalDesktopSizeChanged, while the caller's delegate is
                // kept in LocalDesktopSizeChangedCallback and runs only after the buffer is
                // resized.
                rdm.OnDesktopSizeChanged = OnInternalDesktopSizeChanged;

                LocalDesktopSizeChangedCallback = value;
            }
        }

        public OnSurfaceCreated OnSurfaceCreated
        {
            get => rdm.OnSurfaceCreated;
            set => rdm.OnSurfaceCreated = value;
        }

        public OnDesktopSizeChanged LocalDesktopSizeChangedCallback { get; set; }


        public void AddRedirectedDrive(string name, string path)
        {
            rdm?.AddRedirectedDrive(name, path);
        }

        public void Close()
        {
            // Shuts down and closes the helper process only while it is running; in any other
            // status the call does nothing.
            if (rdmProcess.ProcessStatus is ProcessStatus.Running)
            {
                rdmProcess.Shutdown();
                rdmProcess.Close();
            }
        }

        /// <summary>
        /// Returns 0 on success or an error code. A connect that succeeds but fails authentication
        /// still fails overall, with rdm.LastError() replacing the 0, and connected stays false.
        /// </summary>
        public int Connect()
        {
            int error;

            error = rdm.Connect();

            if (error == 0)
            {
                if (!unifiedMemory)
                {
                    if (rdm.AuthenticationSuccessful())
                    {
                        // Four bytes per pixel, so a 1920 × 1080 desktop gives 1920 × 1080 × 4 =
                        // 8,294,400 bytes.
                        MemoryBuffer = SharedMemoryBuffer.NewInstanceRead(Width * Height * 4);
                    }
                    else
                    {
                        error = rdm.LastError();
                    }
                }

                // With unified memory on, no buffer is allocated here and the outcome of
                // rdm.Connect alone decides success.
                if (error == 0)
                {
                    connected = true;
                }
            }

            return error;
        }

        public void Disconnect()
        {
            disconnecting = true;

            // Forwards only after a successful Connect; before that, only the disconnecting flag
            // changes.
            if (connected)
            {
                rdm.Disconnect();
            }
        }

        public void Dispose()
        {
            // Releases the buffer first, then the session, then the plugin handle, and the helper
            // process last.
            if (MemoryBuffer != null)
            {
                MemoryBuffer?.Dispose();
                MemoryBuffer = null;
            }

            disconnecting = false;

            rdm?.Dispose();

            if (pluginC != null)
            {
                pluginC.Free();
                pluginC = null;
            }

            rdmProcess?.Dispose();
        }

        public string GetErrorInfoString(int code)
        {
            return rdm.GetErrorInfoString(code);
        }

        public IMemoryBuffer GetBuffer()
        {
            return MemoryBuffer;
        }

        public void SendClipboard(string text)
        {
            rdm?.SendClipboard(text);
        }

        public bool SendFocusInEvent(short toggleStates)
        {
            return rdm?.SendFocusInEvent(toggleStates) ?? false;
        }

        public void SendKeyboardInput(int keyFlags, uint scancode)
        {
            rdm?.SendKeyboardInput(keyFlags, scancode);
        }

        public bool SendMonitorLayout(uint width, uint height, uint desktopScaleFactor, uint deviceScaleFactor)
        {
            return rdm?.SendMonitorLayout(width, height, desktopScaleFactor, deviceScaleFactor) ?? false;
        }

        public void SendMouseInput(int flags, int x, int y)
        {
            rdm?.SendMouseInput(flags, x, y);
        }

        public void SendOnVirtualChannel(string channelName, string data)
        {
            rdm?.SendOnVirtualChannel(channelName, data);
        }

        public bool SendSynchronizeEvent(uint flags)
        {
            return rdm?.SendSynchronizeEvent(flags) ?? false;
        }

        public void SendUnicodeKeyboardInput(int unicode)
        {
            rdm?.SendUnicodeKeyboardInput(unicode);
        }

        /// <summary>
        /// Records the unified-memory flag even when rdm is null; Connect reads it later.
        /// </summary>
        public void SetSettings(RDPSettings settings)
        {
            unifiedMemory = settings.UseUnifiedMemory;

            var settingsDict = settings.ToDictionary();
            rdm?.ApplySettings(settingsDict);
        }

        public void SetValue(string value, string name)
        {
            rdm?.SetValue(value, name);
        }

        public void StartUpdateProcess()
        {
            if (rdm != null)
            {
                // Marks the view active before update processing starts.
                rdm.RDPViewActive = true;
            }

            rdm.StartUpdateProcess();
        }

        void Initialize()
        {
            // Setup runs only in a 64-bit process. Otherwise rdp, rdm and pluginC stay null.
            if (IntPtr.Size == 8)
            {
                // The helper process is started before the plugin handle is created, and the
                // RDMSession is built from both.
                rdmProcess.Start();

                pluginC = new PluginHandle();
                var pluginPtr = new IntPtr(pluginC.Plugin);

                // Reads the RDPContext from the plugin's native pointer; Width and Height are read
                // through this context.
                rdp = Marshal.PtrToStructure<RDPContext>(pluginPtr);
                rdm = new RDMSession(rdp, rdmProcess);
            }
        }

        void OnInternalDesktopSizeChanged(int width, int height)
        {
            // Disposes the old buffer before allocating a new one. The new size comes from the
            // Width and Height properties, not from the handler's arguments, which are only passed
            // on to the caller's callback.
            MemoryBuffer?.Dispose();
            MemoryBuffer = SharedMemoryBuffer.NewInstanceRead(Width * Height * 4);

            LocalDesktopSizeChangedCallback?.Invoke(width, height);
        }
    }
}
