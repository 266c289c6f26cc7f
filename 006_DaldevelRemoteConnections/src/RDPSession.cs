/*
 * Wraps a native RDP client object for one remote desktop session. Connect copies the stored
 * RDPSettings, drive redirections and named property values onto a newly created NativeRdp,
 * allocates the frame buffer the native side draws into, wires native callbacks to this class's
 * public delegates and opens the connection. StartUpdateProcess then runs a dedicated thread that
 * waits on the native session and pumps its events into the current buffer until Disconnect clears
 * the running flag or event processing fails. Desktop resizes replace the buffers under
 * desktopSizeLock, the same lock the pump holds while passing the buffer handle to native code.
 * Teardown goes through Cleanup, run by the pump thread when it ends or by Dispose when no pump is
 * active.
 */
using System;

using Foundation;
using Daldevel.Rdp;
using Daldevel.Rdp.Native;
using static Daldevel.Rdp.Native.NativeRdp;
using Daldevel.RemoteConnections;

using Daldevel.Posix;
using System.Collections.Generic;
using Daldevel.RemoteConnections.IPC;
using System.Threading;
using System.Runtime.InteropServices;

namespace Daldevel.RemoteConnections
{
    [Preserve(AllMembers = true)]
    public class RDPSession : NSObject, IRDPSession
    {
        /// <summary>
        /// Log tag passed to WLog_ERR when a managed clipboard operation fails.
        /// </summary>
        private const string Tag = "Remote Desktop Manager";

        /// <summary>
        /// Maps drive name to local path, filled by AddRedirectedDrive and replayed onto the native
        /// session in Connect; a name already present keeps its first path.
        /// </summary>
        private readonly Dictionary<string, string> redirectedDrives = new Dictionary<string, string>();
        /// <summary>
        /// Maps property name to value, filled by SetValue; a repeated name overwrites the earlier
        /// value, and Connect applies every entry after all other settings.
        /// </summary>
        private readonly Dictionary<string, string> rdpPropertyValues = new Dictionary<string, string>();

        /// <summary>
        /// Returned by Connect when setup fails before any connection attempt, that is, on native
        /// creation or buffer allocation failure.
        /// </summary>
        private const int PreConnectFailed = 131073;

        private int height;
        /// <summary>
        /// Only allocated when UseUnifiedMemory is on; it stays null otherwise.
        /// </summary>
        private UnifiedMemoryBuffer gpuBuffer;
        private IMemoryBuffer memoryBuffer;
        private RDPSettings settings = new RDPSettings();

        private bool ipcContainer;
        private bool running;
        private bool updateProcessActive;
        private int width;

        /// <summary>
        /// Assigning disposes the previous buffer first, so each replacement or null assignment
        /// releases the old one.
        /// </summary>
        private UnifiedMemoryBuffer GPUBuffer
        {
            get => gpuBuffer;
            set
            {
                gpuBuffer?.Dispose();
                gpuBuffer = value;
            }
        }

        private IMemoryBuffer MemoryBuffer
        {
            get => memoryBuffer;
            set
            {
                memoryBuffer?.Dispose();
                memoryBuffer = value;
            }
        }

        /// <summary>
        /// Held while buffers are swapped on resize and while the pump passes the buffer handle to
        /// CheckEventHandles.
        /// </summary>
        private object desktopSizeLock = new object();

        /// <summary>
        /// True from StartUpdateProcess until Disconnect; the pump loop polls this flag.
        /// </summary>
        public bool Connected
        {
            get { return running; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public bool Launched
        {
            get { return true; }
        }

        /// <summary>
        /// Identifier used to create the shared memory buffer when IPCContainer is set and unified
        /// memory is off.
        /// </summary>
        public string IPCContainderID { get; set; }

        public bool IPCContainer
        {
            get { return ipcContainer; }
            set { ipcContainer = value; }
        }

        public OnAuthentication OnAuthentication { set; get; }
        public OnConnectionLost OnConnectionLost { set; get; }
        public OnJumpMessageReceived OnJumpMessageReceived { set; get; }
        public OnSurfaceCreated OnSurfaceCreated { set; get; }
        public OnDesktopSizeChanged OnDesktopSizeChanged { set; get; }
        public OnDisconnectionCompleted OnDisconnectionCompleted { set; get; }
        public OnError OnError { set; get; }
        public OnAuthentication OnGatewayAuthentication { set; get; }
        public OnGatewayMessage OnGatewayMessage { set; get; }
        public OnRegionUpdated OnRegionUpdated { set; get; }
        public OnServerClipboard OnServerClipboard { set; get; }
        public OnVerifyCertificate OnVerifyCertificate { set; get; }
        public OnVerifyX509Certificate OnVerifyX509Certificate { set; get; }
        /// <summary>
        /// Odd widths are rounded down to even: 1367 becomes 1366, while 1366 stays as it is.
        /// </summary>
        public int Width
        {
            get { return width; }
            set { width = value - value % 2; } // Odd width not supported in FreeRDP
        }
        /// <summary>
        /// Null until Connect has finished setup, and null again after a failed connect or after
        /// Cleanup.
        /// </summary>
        private NativeRdp Rdp { set; get; }
        public OnNewCursor OnNewCursor { get; set; }
        public OnFreeCursor OnFreeCursor {get; set; }
        public OnSetCursor OnSetCursor { get; set; }
        public OnDefaultCursor OnDefaultCursor { get; set; }

        /// <summary>
        /// Takes effect only if called before Connect, which is the only place the dictionary is
        /// read.
        /// </summary>
        public void AddRedirectedDrive(string name, string path)
        {
            if (!redirectedDrives.ContainsKey(name))
            {
                redirectedDrives.Add(name, path);
            }
        }

        /// <summary>
        /// Returns 0 on success, PreConnectFailed when creation or buffer allocation fails, or the
        /// native last error code when the connection attempt itself fails.
        /// </summary>
        public int Connect()
        {
            // With Retina optimization the pixel size is the logical size times ScaleFactor, so
            // 800 at 2.0 gives 1600; the Width setter then evens out odd results.
            Height = settings.OptimizeForRetinaDisplays ? (int)((nfloat)settings.Height * settings.ScaleFactor) : settings.Height;
            Width = settings.OptimizeForRetinaDisplays ? (int)((nfloat)settings.Width * settings.ScaleFactor) : settings.Width;
            
            // Debug-level native logging is configured only when both the path and the file name
            // are given.
            if (!string.IsNullOrEmpty(settings.LogFilePath) && !string.IsNullOrEmpty(settings.LogFileName))
            {
                NativeRdp.ConfigureLogFile(NativeRdp.WLOG_DEBUG, settings.LogFilePath, settings.LogFileName);
            }

            // Nothing has been allocated yet, so this failure needs no cleanup.
            if (!NativeRdp.TryCreate(out var rdp))
            {
                return PreConnectFailed;
            }

            // Unified mode keeps a plain unmanaged buffer plus a GPU surface; GetBuffer hands out
            // the GPU one, and region updates copy from it into the plain one.
            if (settings.UseUnifiedMemory)
            {
                // Four bytes per pixel: 1366 x 768 needs 4,196,352 bytes.
                MemoryBuffer = UnmanagedMemoryBuffer.NewInstance(Width * Height * 4);
                GPUBuffer = UnifiedMemoryBuffer.Create(Width, Height, 4, ipcContainer);
                if (GPUBuffer == null)
                {
                    // The native object is not yet stored in Rdp, so it has to be disposed here.
                    rdp.Dispose();
                    return PreConnectFailed;
                }
            }
            else
            {
                // Inside an IPC container the frame lives in shared memory created under
                // IPCContainderID; otherwise it is a plain unmanaged buffer.
                MemoryBuffer = ipcContainer ? SharedMemoryBuffer.NewInstanceCreate(IPCContainderID, Width * Height * 4)
                                            : UnmanagedMemoryBuffer.NewInstance(Width * Height * 4);
            }

            if (MemoryBuffer == null)
            {
                rdp.Dispose();
                return PreConnectFailed;
            }

            // The native side returns the size it accepted, and that value is written back to both
            // this session and the settings. The buffers above were sized before this call.
            settings.Height = Height = (int)rdp.SetDesktopHeight((uint)Height);
            settings.Width = Width = (int)rdp.SetDesktopWidth((uint)Width);

            Rdp = rdp;
            // Native drawing starts in MemoryBuffer's handle; later resizes supply a new handle
            // through OnDesktopSizeChangedCallback.
            Rdp.InitialBuffer = MemoryBuffer.Handle;
            Rdp.HomePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            Rdp.SetConsoleMode(settings.ConsoleMode, settings.RestrictedAdminMode);
            if (!string.IsNullOrEmpty(settings.LoadBalanceInfo))
            {
                NativeRdp.SetLoadBalanceInfo(Rdp, settings.LoadBalanceInfo);
            }
            Rdp.RedirectClipboard = settings.RedirectClipboard;
            if (settings.RedirectClipboard)
            {
                // Only set when clipboard redirection is on; after connecting,
                // EnableManagedClipboard from these settings decides which clipboard handlers are
                // attached.
                Rdp.ClipboardSettings = new CliprdrSettings() 
                                                   { 
                                                        EnableManagedClipboard = true, 
                                                        SupportRichText = true,
                                                        SupportUnicodeText = true,
                                                        SupportBitmap = true,
                                                        RenderTimeout = TimeSpan.FromSeconds(30)
                                                   };
            }

            // Null strings become empty before crossing to native code; the credential parsing
            // mode follows EnableMstscCredentialParsing.
            Rdp.SetConnectionInfo(settings.Host ?? string.Empty, settings.Username ?? string.Empty, settings.Password ?? string.Empty, settings.Domain ?? string.Empty,
                                      (uint)settings.ColorDepth, settings.Port, settings.CodecLevel, settings.EnableMstscCredentialParsing ? CredentialParsingBehaviour.Simulate : CredentialParsingBehaviour.AsIs);
            Rdp.SetSecurityInfo(settings.UseTLS, settings.UseNLA, settings.UseRDP);

            // Each optional value below is passed only when non-empty, leaving the native object's
            // value untouched otherwise.
            if (!string.IsNullOrEmpty(settings.SSPIModule))
            {
                Rdp.SSPIModule = settings.SSPIModule;
            }
            if (!string.IsNullOrEmpty(settings.KerberosKdcUrl))
            {
                Rdp.KerberosKdcUrl = settings.KerberosKdcUrl;
            }

            if (!string.IsNullOrEmpty(settings.AuthenticationPackageList))
            {
                Rdp.AuthenticationPackageList = settings.AuthenticationPackageList;
            }

            if (!string.IsNullOrEmpty(settings.UserSpecifiedServerName))
            {
                Rdp.UserSpecifiedServerName = settings.UserSpecifiedServerName;
            }

            if (!string.IsNullOrEmpty(settings.PreConnectionBlob))
            {
                Rdp.HyperVInfo = settings.PreConnectionBlob;
            }

            if (!string.IsNullOrEmpty(settings.ClientHostname))
            {
                Rdp.ClientHostname = settings.ClientHostname;
            }

            // Auto scaling with Retina converts ScaleFactor to a percentage, so 2.0 becomes 200;
            // otherwise DesktopScaleFactor is used as given.
            Rdp.SetScaleFactor(settings.OptimizeForRetinaDisplays && settings.AutoScaleWithScreen ? (uint)(settings.ScaleFactor * 100) : settings.DesktopScaleFactor, settings.DeviceScaleFactor);

            // Autodetect skips both the manual connection type and the performance flags; in
            // manual mode a zero connection type is not sent.
            if (settings.NetworkAutoDetect)
            {
                Rdp.NetworkConnectionType = NativeRdp.CONNECTION_TYPE_AUTODETECT;
            }
            else 
            {
                if (settings.NetworkConnectionType != 0)
                {
                    Rdp.NetworkConnectionType = settings.NetworkConnectionType;
                }
                Rdp.PerformanceFlags = settings.PerformanceFlags;
            }

            if (!string.IsNullOrEmpty(settings.OpenH264LibraryPath))
            {
                // An overwrite flag of 0 keeps any value already present in the process
                // environment.
                Daldevel.Posix.SystemCall.setenv($"FREERDP_OPENH264_LIBRARY_PATH", settings.OpenH264LibraryPath, 0);
            }

            Rdp.BitmapCacheEnabled = settings.BitmapPersistence;
            Rdp.CompressionEnabled = settings.CompressionEnabled;
            if (settings.CompressionEnabled)
            {
                Rdp.CompressionLevel = settings.CompressionLevel;
            }

            // Smart sizing wins when both options are set; dynamic resolution also turns on
            // display control.
            if (settings.SmartSizing)
            {
                Rdp.SmartSizing = true;
            }
            else if (settings.DynamicResolution)
            {
                Rdp.DynamicResolutionUpdate = true;
                Rdp.SupportDisplayControl = true;
            }

            Rdp.KeyboardLayout = settings.KeyboardLayout;
            Rdp.RedirectAllDrives = settings.RedirectAllDrives;
            Rdp.RedirectHomeDrive = settings.RedirectHomeDrive;
            Rdp.RedirectPrinters = settings.RedirectPrinters;
            Rdp.RedirectSmartCards = settings.RedirectSmartcards;
            Rdp.AlternateShell = settings.AlternateShell;
            Rdp.ShellWorkingDirectory = settings.ShellWorkingDirectory;

            foreach (KeyValuePair<string, string> redirection in redirectedDrives)
            {
                Rdp.RedirectDrive(redirection.Key, redirection.Value);
            }

            Rdp.SetRedirectAudio(settings.RedirectAudio, settings.RedirectCapture);

            // Each subscription here is removed again in the failure branch below or in Cleanup,
            // so any new one needs a matching removal in both places.
            Rdp.OnAuthenticate += OnAuthenticateCallback;
            Rdp.OnGatewayAuthenticate += OnGatewayAuthenticateCallback;
            Rdp.OnRegionUpdated += OnRegionUpdatedCallback;
            Rdp.OnDesktopSizeChanged += OnDesktopSizeChangedCallback;
            Rdp.OnChannelReceivedData += OnChannelReceivedDataCallback;
            Rdp.OnVerifyCertificate += OnVerifyCertificateCallback;
            Rdp.OnVerifyX509CertificateEx += OnVerifyX509CertificateCallback;
            Rdp.OnError += OnErrorCallback;
            Rdp.OnNewCursor += OnNewCursorCallback;
            Rdp.OnFreeCursor += OnFreeCursorCallback;
            Rdp.OnSetCursor += OnSetCursorCallback;
            Rdp.OnDefaultCursor += OnDefaultCursorCallback;
            Rdp.OnGatewayMessage += OnGatewayMessageCallback;

            // Gateway settings are sent only when a gateway host is set.
            if (!string.IsNullOrEmpty(settings.GatewayHostname))
            {
                Rdp.SetGatewaySettings(settings.GatewayHostname ?? string.Empty, settings.GatewayPort, settings.GatewayUsername ?? string.Empty, settings.GatewayPassword ?? string.Empty, settings.GatewayDomain ?? string.Empty, 
                                       settings.GatewayBypassLocal, settings.GatewayHttpTransport, settings.GatewayRPCTransport, settings.EnableMstscCredentialParsing ? CredentialParsingBehaviour.Simulate : CredentialParsingBehaviour.AsIs);
            }

            if (settings.IsJumpHost)
            {
                // Data arriving on these channels comes back through
                // OnChannelReceivedDataCallback; SendOnVirtualChannel writes to them.
                Rdp.CreateVirtualChannels("RDMJump,RDMCmd,RDMLog");
            }

            if (!string.IsNullOrEmpty(settings.NowAgentDvcPipeName))
            {
                Rdp.NowProtoSettings = new NowProtoSettings(true, settings.NowAgentDvcPipeName);
            }

            // Raw name and value pairs from SetValue are applied last.
            foreach (var entry in rdpPropertyValues)
            {
                Rdp.SetValueForName(entry.Key, entry.Value);
            }

            if (!Rdp.Connect())
            {
                // The error is read before disposal because GetLastError goes through Rdp.
                var error = GetLastError();
                Rdp.OnAuthenticate -= OnAuthenticateCallback;
                Rdp.OnGatewayAuthenticate -= OnGatewayAuthenticateCallback;
                Rdp.OnRegionUpdated -= OnRegionUpdatedCallback;
                Rdp.OnDesktopSizeChanged -= OnDesktopSizeChangedCallback;
                Rdp.OnChannelReceivedData -= OnChannelReceivedDataCallback;
                Rdp.OnVerifyCertificate -= OnVerifyCertificateCallback;
                Rdp.OnVerifyX509CertificateEx -= OnVerifyX509CertificateCallback;
                Rdp.OnError -= OnErrorCallback;
                Rdp.OnNewCursor -= OnNewCursorCallback;
                Rdp.OnFreeCursor -= OnFreeCursorCallback;
                Rdp.OnSetCursor -= OnSetCursorCallback;
                Rdp.OnDefaultCursor -= OnDefaultCursorCallback;
                Rdp.Dispose();
                Rdp = null;
                return error;
            }
            else
            {
                // One of two clipboard handler sets is attached: managed clipboard events or plain
                // text change notifications. When redirection is off, ClipboardSettings was not
                // assigned here, so its flag comes from the native object.
                if (Rdp.ClipboardSettings.EnableManagedClipboard)
                {
                    Rdp.OnClipboardOperationFailed += OnClipboardOperationFailed;
                    Rdp.OnBeforeClientCopy += OnBeforeClientCopy;
                    Rdp.OnBeforeServerCopy += OnBeforeServerCopy;
                }
                else
                {
                    Rdp.OnClipboardChanged += OnClipboardChanged;
                }

                return 0;
            }
        }

        public void Close()
        {

        }

        /// <summary>
        /// Only signals the pump, which exits after its current wait returns and then disconnects
        /// natively and cleans up. Clearing OnRegionUpdated stops frame notifications right away.
        /// </summary>
        public void Disconnect()
        {
            OnRegionUpdated = null;
            running = false;
        }

        public string GetErrorInfoString(int code)
        {
            return NativeRdp.GetLastErrorString((uint)code);
        }

        /// <summary>
        /// In unified mode consumers read the GPU surface buffer; otherwise they read the plain
        /// buffer.
        /// </summary>
        public IMemoryBuffer GetBuffer()
        {
            return settings.UseUnifiedMemory ? GPUBuffer :
                                               MemoryBuffer;
        }

        /// <summary>
        /// This and the following senders use Rdp directly, so they require a successful Connect
        /// first.
        /// </summary>
        public void SendClipboard(string text)
        {
            Rdp.SendClipboard(text);
        }

        public bool SendFocusInEvent(short toggleStates)
        {
            return Rdp.SendFocusInEvent(toggleStates);
        }

        public void SendKeyboardInput(int keyFlags, uint scancode)
        {
            Rdp.SendScanCode(keyFlags, scancode);
        }

        /// <summary>
        /// Unlike the other senders, this returns false when there is no native session, before
        /// Connect or after Cleanup.
        /// </summary>
        public bool SendMonitorLayout(uint width, uint height, uint desktopScaleFactor, uint deviceScaleFactor)
        {
            if (Rdp == null) return false;
            return Rdp.SendMonitorLayout(width, height, desktopScaleFactor, deviceScaleFactor);
        }

        public void SendMouseInput(int flags, int x, int y)
        {
            Rdp.SendCursorEvent(x, y, flags);
        }

        public void SendOnVirtualChannel(string channelName, string data)
        {
            // The length is the UTF-16 byte count, so "abc" gives 6.
            var length = System.Text.Encoding.Unicode.GetByteCount(data);
            Rdp.VirtualChannelWrite(channelName, data, length);
        }

        public bool SendSynchronizeEvent(uint flags)
        {
            return Rdp.SendSynchronizeEvent(flags);
        }

        public void SendUnicodeKeyboardInput(int unicode)
        {
            // Sends the same code twice, first with true and then with false.
            Rdp.SendUnicode((ushort)unicode, true);
            Rdp.SendUnicode((ushort)unicode, false);
        }

        /// <summary>
        /// Replaces the whole settings object; call it before Connect, though callbacks also read
        /// it during the session.
        /// </summary>
        public void SetSettings(RDPSettings settings)
        {
            this.settings = settings;
        }

        public void SetValue(string value, string name)
        {
            rdpPropertyValues[name] = value;
        }

        /// <summary>
        /// Call only after Connect returned 0, because the thread uses Rdp and MemoryBuffer without
        /// checks. The flag is set here as well as in the thread, so from the moment this returns
        /// Dispose leaves cleanup to the thread.
        /// </summary>
        public void StartUpdateProcess()
        {
            running = true;
            updateProcessActive = true;
            var thread = new Thread(UpdateProcess);
            thread.Priority = ThreadPriority.Highest;
            thread.Start();
        }

        private int GetLastError()
        {
            return (int)Rdp.GetLastError();
        }

        /// <summary>
        /// Forces simulated credential parsing. When settings hold both username and password and
        /// the reason is TLS or NLA, returns true without asking the handler; otherwise asks
        /// OnAuthentication and returns false if no handler is set.
        /// </summary>
        private bool OnAuthenticateCallback(ref string username, ref string password, ref string domain, ref CredentialParsingBehaviour parsingBehaviour, AuthReason reason)
        {
            parsingBehaviour = CredentialParsingBehaviour.Simulate;
            if (!string.IsNullOrEmpty(settings.Username) && !string.IsNullOrEmpty(settings.Password))
            {
                if (reason == AuthReason.AUTH_TLS || reason == AuthReason.AUTH_NLA)
                {
                    return true;
                }
            }   

            return OnAuthentication?.Invoke(ref username, ref password, ref domain) ?? false;
        }

        private void OnChannelReceivedDataCallback(string channelName, IntPtr buffer, uint size)
        {
            // The size is in bytes, and halving it gives the UTF-16 character count, so 6 bytes
            // give 3 characters.
            var data = System.Runtime.InteropServices.Marshal.PtrToStringUni(buffer, (int)size / sizeof(Char));
            
            // callback from FreeRDP native code can fall outside of main thread context, should always dispatch data back to the main thread
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() => 
                {
                    OnJumpMessageReceived.Invoke(channelName, data);
                });
            }
            else
            {
                OnJumpMessageReceived.Invoke(channelName, data);
            };
        }
            

        private void OnDefaultCursorCallback()
        {
            OnDefaultCursor?.Invoke();
        }

        /// <summary>
        /// Receives the new size from the native side and returns the handle of the newly allocated
        /// buffer for drawing. Width passes through its evening setter, but the
        /// OnDesktopSizeChanged handler receives the raw arguments.
        /// </summary>
        private IntPtr OnDesktopSizeChangedCallback(int width, int height)
        {
            Width = width;
            Height = height;

            // Taken so the pump never passes a handle to CheckEventHandles while the buffers are
            // being replaced.
            lock (desktopSizeLock)
            {
                if (settings.UseUnifiedMemory)
                {
                    // Both buffers are replaced through their setters, which dispose the old ones.
                    MemoryBuffer = UnmanagedMemoryBuffer.NewInstance(Width * Height * 4);
                    GPUBuffer = UnifiedMemoryBuffer.Create(Width, Height, 4, ipcContainer);
                }
                else
                {
                    memoryBuffer?.Dispose();
                    memoryBuffer = null; // We need the buffer to be null until we recreate it, as objects might get the buffer

                    MemoryBuffer = ipcContainer ? SharedMemoryBuffer.NewInstanceCreate(IPCContainderID, Width * Height * 4)
                                                : UnmanagedMemoryBuffer.NewInstance(Width * Height * 4);
                }

                // Listeners hear of the new surface before they hear of the size change.
                if (GPUBuffer != null)
                {
                    OnSurfaceCreated?.Invoke(GPUBuffer.SurfaceId);
                }

                OnDesktopSizeChanged?.Invoke(width, height);

                return MemoryBuffer.Handle;
            }
        }

        private void OnErrorCallback(int code)
        {
            OnError?.Invoke(code);
        }

        /// <summary>
        /// Returns whatever the handler returns, cast to IntPtr, or zero when there is no handler.
        /// </summary>
        private IntPtr OnFreeCursorCallback(IntPtr id)
        {
            if (OnFreeCursor != null)
            {
                return (IntPtr)OnFreeCursor(id);
            }

            return IntPtr.Zero; 
        }

        /// <summary>
        /// Same checks as the desktop callback, but stored gateway credentials with TLS or NLA
        /// yield false without calling OnGatewayAuthentication.
        /// </summary>
        private bool OnGatewayAuthenticateCallback(ref string username, ref string password, ref string domain, ref CredentialParsingBehaviour parsingBehaviour, AuthReason reason)
        {
            parsingBehaviour = CredentialParsingBehaviour.Simulate;
            if (!string.IsNullOrEmpty(settings.GatewayUsername) && !string.IsNullOrEmpty(settings.GatewayPassword))
            {
                if (reason == AuthReason.AUTH_TLS || reason == AuthReason.AUTH_NLA)
                {
                    return false;
                }
            }   

            return OnGatewayAuthentication?.Invoke(ref username, ref password, ref domain) ?? false;
        }

        private bool OnGatewayMessageCallback(uint type, bool displayMandatory, bool consentMandatory, string message)
        {
            // With no handler the message is accepted by returning true.
            return OnGatewayMessage?.Invoke(type, displayMandatory, consentMandatory, message) ?? true;
         }

        private void OnNewCursorCallback(IntPtr id, IntPtr data, uint x, uint y, uint w, uint h, uint hotX, uint hotY)
        {
            if (OnNewCursor != null)
            {
                OnNewCursor(id, data, x, y, w, h, hotX, hotY);
            }
        }

        /// <summary>
        /// In unified mode the changed rectangle is copied from the GPU surface into the plain
        /// buffer, using the current full size and 4 bytes per pixel, before notifying; without a
        /// GPU buffer only the notification happens.
        /// </summary>
        private void OnRegionUpdatedCallback(int x, int y, int width, int height)
        {
            GPUBuffer?.CopyRegionTo(MemoryBuffer.Handle, x, y, width, height, Width, Height, 4);
            OnRegionUpdated?.Invoke(x, y, width, height);
        }

        private void OnSetCursorCallback(IntPtr id)
        {
            if (OnSetCursor != null)
            {
                OnSetCursor(id);
            }
        }

        /// <summary>
        /// Without a handler the certificate is rejected; only subject, issuer and fingerprint are
        /// passed on.
        /// </summary>
        private bool OnVerifyCertificateCallback(string host, int port, string commonName, string subject, string issuer, string fingerprint, uint flags)
        {
            if (OnVerifyCertificate == null)
            {
                return false;
            }
            return OnVerifyCertificate(subject, issuer, fingerprint);
        }

        private bool OnVerifyX509CertificateCallback(string certificate, string hostname, int port, uint flags)
        {
            if (OnVerifyX509Certificate == null)
            {
                return false;
            }
            // Only a handler result of 1 accepts the certificate; any other value rejects it.
            return OnVerifyX509Certificate(certificate, hostname, port, flags) == 1;
        }

        private void OnClipboardChanged(string text)
        {
            OnServerClipboard?.Invoke(text);
        }

        /// <summary>
        /// Both pre-copy hooks always allow the copy.
        /// </summary>
        private bool OnBeforeServerCopy()
        {
            return true;
        }

        private bool OnBeforeClientCopy()
        {
            return true;
        }

        private void OnClipboardOperationFailed(object sender, ClipboardFailureEventArgs e)
        {
            NativeRdp.WLog_ERR(Tag, $"Clipboard operation {e.Operation} failed ({e.Reason})");
        }

        /// <summary>
        /// While the pump thread runs it performs Cleanup itself when it ends, so Dispose skips
        /// Cleanup to avoid freeing the session under the thread.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!updateProcessActive)
            {
                Cleanup();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Can run more than once, since the buffer setters and the Rdp check ignore what is
        /// already gone. It removes every handler Connect may have added, including both clipboard
        /// sets, before disposing the native object.
        /// </summary>
        private void Cleanup()
        {
            MemoryBuffer = null;
            GPUBuffer = null;
            if (Rdp != null)
            {
                Rdp.OnAuthenticate -= OnAuthenticateCallback;
                Rdp.OnGatewayAuthenticate -= OnGatewayAuthenticateCallback;
                Rdp.OnRegionUpdated -= OnRegionUpdatedCallback;
                Rdp.OnDesktopSizeChanged -= OnDesktopSizeChangedCallback;
                Rdp.OnChannelReceivedData -= OnChannelReceivedDataCallback;
                Rdp.OnVerifyCertificate -= OnVerifyCertificateCallback;
                Rdp.OnVerifyX509CertificateEx -= OnVerifyX509CertificateCallback;
                Rdp.OnError -= OnErrorCallback;
                Rdp.OnNewCursor -= OnNewCursorCallback;
                Rdp.OnFreeCursor -= OnFreeCursorCallback;
                Rdp.OnSetCursor -= OnSetCursorCallback;
                Rdp.OnDefaultCursor -= OnDefaultCursorCallback;
                Rdp.OnClipboardOperationFailed -= OnClipboardOperationFailed;
                Rdp.OnBeforeClientCopy -= OnBeforeClientCopy;
                Rdp.OnBeforeServerCopy -= OnBeforeServerCopy;
                Rdp.OnClipboardChanged -= OnClipboardChanged;
                Rdp.OnGatewayMessage -= OnGatewayMessageCallback;
                Rdp.Dispose();
                Rdp = null;
            }
        }

        private void UpdateProcess()
        {
            updateProcessActive = true;

            // Added "updateprocessactive" to do RDPSession cleanup even if "Disconnect()" is not called first,
            // So that users don't forget to do so, ( this is the case for "RDPRemoteConnection" )
            try
            {
                while (running)
                {
                    // Blocks until the native session has events to process.
                    Rdp.WaitForSingleObject();
                    var res = false;
                    lock (desktopSizeLock)
                    {
                        var bufferHandle = MemoryBuffer.Handle;
                        res = Rdp.CheckEventHandles(bufferHandle);
                    }
                
                    // A false result from event processing means the connection is gone, so the
                    // loss is reported and the loop ends.
                    if (!res)
                    {
                        OnConnectionLost?.Invoke();
                        break;
                    }
                }

                // Still true only when the loop broke on a lost connection; Disconnect then clears
                // the flag and the region callback.
                if (running)
                {
                    Disconnect();
                }
                // Errors from the native disconnect are ignored, so completion is still reported
                // and Cleanup still runs.
                try { Rdp.Disconnect(); } catch { };
                OnDisconnectionCompleted?.Invoke();
                Cleanup();
            }
            finally
            {
                // Cleared even when an exception escapes, so a later Dispose runs Cleanup itself.
                updateProcessActive = false;
            }
        }
    }
}
