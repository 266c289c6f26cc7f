/*
 * Wraps a native RDP session handle. Public methods forward to native entry points with Handle as
 * the first argument. The private _On* methods are registered as native callbacks: they turn
 * pointers and C strings into managed values and raise the class's events. RegisterCallbacks must
 * run before native code can reach any managed handler, and UnregisterCallbacks clears the same
 * hooks. The channel connect and disconnect callbacks build and tear down the clipboard channel
 * and the NowProto channel with its pipe proxy, and later clipboard calls reach them through
 * shared fields. Boolean properties read and write native settings by name and raise
 * OnSettingChanged after a successful write.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using static Daldevel.Rdp.Native.NativeRdp.Ffi.NativeMethods;
namespace Daldevel.Rdp.Native
{
    /// <summary>
    /// Represents a native RDP session.
    /// </summary>
    public partial class NativeRdp : IDisposable
    {
        public uint SetDesktopHeight(uint desktopHeight)
        {
            // Each public forwarder has the same name as a native entry point brought in by the
            // static using, so this call resolves to the native overload that takes Handle first;
            // the native result is returned unchanged.
            return SetDesktopHeight(Handle, desktopHeight);
        }

        /// <summary>
        /// When parsingBehaviour is omitted it is CredentialParsingBehaviour.None, and it is passed
        /// to the native call as is; no parsing happens on the managed side here.
        /// </summary>
        public bool SetConnectionInfo(string hostname, string username, string password, string domain,
            uint colorDepth, uint port, int codecLevel, CredentialParsingBehaviour parsingBehaviour = CredentialParsingBehaviour.None)
        {
            return SetConnectionInfo(Handle, hostname, username, password, domain, colorDepth, port, codecLevel, parsingBehaviour);
        }

        public bool SetGatewaySettings(string hostname, uint port, string username, string password,
            string domain, bool bypassLocal, bool httpTransport, bool rpcTransport, CredentialParsingBehaviour parsingBehaviour = CredentialParsingBehaviour.None)
        {
            // Gateway credentials and transport flags go to the native side in one call,
            // separately from the connection credentials set by SetConnectionInfo.
            return SetGatewaySettings(Handle, hostname, port, username, password, domain, bypassLocal, httpTransport,
                rpcTransport, parsingBehaviour);
        }

        public bool SetValueForName(string name, string value)
        {
            return SetValueForName(Handle, name, value);
        }

        public bool ShallDisconnect()
        {
            return ShallDisconnect(Handle);
        }

        public int WaitForSingleObject()
        {
            // Blocks, or not, as the native wait decides; the int result is returned without
            // interpretation.
            return WaitForSingleObject(Handle);
        }

        // Virtual Channels
        public bool AddDynamicChannel(string[] parameters)
        {
            // Also used by _OnPreConnect to register the NowProto channel from
            // NowProtoSettings.Config before connecting.
            return AddDynamicChannel(Handle, parameters);
        }

        public void CreateVirtualChannels(string channelNames)
        {
            CreateVirtualChannels(Handle, channelNames);
        }

        public uint VirtualChannelWrite(string channelName, string message, int size)
        {
            // size is supplied by the caller and is not derived from message here, so the two must
            // agree.
            return VirtualChannelWrite(Handle, channelName, message, size);
        }

        // Clients must call this function whenever a keyboard event occurs.

        public void SendKeyEvent(int keycode, bool down)
        {
            // keycode and down go to the native side unchanged; no key mapping is done in managed
            // code.
            SendKeyEvent(Handle, keycode, down);
        }
        public bool SendMonitorLayout(uint targetWidth, uint targetHeight)
        {
            return SendMonitorLayout(Handle, targetWidth, targetHeight);
        }

        public bool SendMonitorLayout(uint targetWidth, uint targetHeight, uint desktopScaleFactor, uint deviceScaleFactor)
        {
            // Adds the two scale factors to the plain layout overload; both are passed through
            // without range checks.
            return SendMonitorLayout(Handle, targetWidth, targetHeight, desktopScaleFactor, deviceScaleFactor);
        }

        // Clipboard

        public void SendClipboard(string text)
        {
            // Only the CliprdrImpl fallback channel is driven from here; with a PasteboardCliprdr
            // or with no clipboard channel connected, the call does nothing.
            if (!(clipboardChannel is CliprdrImpl impl))
                return;

            // The format list is sent only after the local clipboard holds the new data, so the
            // announcement matches what can be served.
            bool setClipboard = SetClipboard(text);

            if (setClipboard)
            {
                impl.SendFormatList();
            }
        }

        public bool SetClipboard(string text)
        {
            // Returns false only when no CliprdrImpl channel is connected; that is the single
            // failure case.
            if (!(clipboardChannel is CliprdrImpl impl))
                return false;

            var clipboard = impl.Clipboard;

            // Null or empty text clears the clipboard instead of storing a zero-length entry.
            if (string.IsNullOrEmpty(text))
            {
                clipboard.Empty();
            }
            else
            {
                // The appended '\0' stores a terminating zero byte, so "hi" becomes the three
                // bytes 68 69 00.
                byte[] clipboardData = Encoding.UTF8.GetBytes(text + '\0');
                // The bytes are stored under the format id that the clipboard reports for
                // MIME_TEXT_PLAIN.
                clipboard.SetData(clipboard.GetFormatId(MIME_TEXT_PLAIN), clipboardData);
            }

            // Clearing also returns true, so SendClipboard announces a format list after an empty
            // text as well.
            return true;
        }

        public bool HandleTouch(Input.TouchEventType flags, uint finger, uint pressure, int x, int y)
        {
            return HandleTouch(Handle, flags, finger, pressure, x, y);
        }


        public bool RegisterPen(PenEventType flags, int deviceId, double maxPressure)
        {
            return RegisterPen(Handle, flags, deviceId, maxPressure);
        }

        public bool IsPen(int deviceId)
        {
            return IsPen(Handle, deviceId);
        }

        public bool PenCancelAll()
        {
            return PenCancelAll(Handle);
        }

        public bool HandlePen(PenEventBuilder builder)
        {
            // Builder fields are unpacked in the order of the native parameters; swapping any two
            // would send wrong pen data without a compile error where the types match.
            return HandlePen(
                Handle,
                builder.Flags,
                builder.DeviceId,
                builder.X,
                builder.Y,
                builder.Pressure,
                builder.Rotation,
                builder.TiltX,
                builder.TiltY
            );
        }
        /// <summary>
        /// Each delegate is stored in a field before it is handed to native code. This keeps it
        /// reachable while native code holds the function pointer; a temporary delegate could be
        /// collected and later be called after release.
        /// </summary>
        private void RegisterCallbacks()
        {
            authenticateCallback = _OnAuth;
            channelConnectedCallback = _OnChannelConnected;
            channelDisconnectedCallback = _OnChannelDisconnected;
            channelReceivedDataCallback = _OnChannelReceivedData;
            defaultCursorCallback = _OnDefaultCursor;
            desktopSizeChangedCallback = _OnDesktopSizeChanged;
            errorCallback = _OnError;
            freeCursorCallback = _OnFreeCursor;
            gatewayAuthenticateCallback = _OnGatewayAuth;
            logonErrorInfoCallback = _OnLogonErrorInfo;
            newCursorCallback = _OnNewCursor;
            presentGatewayMessageCallback = _OnGatewayMessage;
            preConnectCallback = _OnPreConnect;
            regionUpdatedCallback = _OnRegionUpdated;
            setCursorCallback = _OnSetCursor;
            verifyCertificateCallback = _OnVerifyCertificate;
            verifyX509CertificateCallback = _OnVerifyX509Certificate;



            // Registration starts only after every field is set, so no native hook receives a
            // delegate that is not kept alive.
            SetOnAuthenticate(Handle, authenticateCallback);
            SetOnChannelConnected(Handle, channelConnectedCallback);
            SetOnChannelDisconnected(Handle, channelDisconnectedCallback);
            SetOnChannelReceivedData(Handle, channelReceivedDataCallback);
            // The four cursor hooks are set in one call in the order new, free, set, default,
            // which differs from the field assignment order above.
            SetOnCursorNotifications(Handle, newCursorCallback, freeCursorCallback, setCursorCallback,
                defaultCursorCallback);
            SetOnDesktopSizeChanged(Handle, desktopSizeChangedCallback);
            SetOnError(Handle, errorCallback);
            SetOnGatewayAuthenticate(Handle, gatewayAuthenticateCallback);
            SetOnGatewayMessage(Handle, presentGatewayMessageCallback);
            SetOnLogonErrorInfo(Handle, logonErrorInfoCallback);
            SetOnPreConnect(Handle, preConnectCallback);
            SetOnRegionUpdated(Handle, regionUpdatedCallback);
            SetOnVerifyCertificate(Handle, verifyCertificateCallback);
            SetOnVerifyX509Certificate(Handle, verifyX509CertificateCallback);
        }

        /// <summary>
        /// Clears exactly the hooks that RegisterCallbacks sets, including all four cursor hooks,
        /// by passing null for each.
        /// </summary>
        private void UnregisterCallbacks()
        {
            SetOnAuthenticate(Handle, null);
            SetOnChannelConnected(Handle, null);
            SetOnChannelDisconnected(Handle, null);
            SetOnChannelReceivedData(Handle, null);
            SetOnCursorNotifications(Handle, null, null, null, null);
            SetOnDesktopSizeChanged(Handle, null);
            SetOnError(Handle, null);
            SetOnGatewayAuthenticate(Handle, null);
            SetOnGatewayMessage(Handle, null);
            SetOnLogonErrorInfo(Handle, null);
            SetOnPreConnect(Handle, null);
            SetOnRegionUpdated(Handle, null);
            SetOnVerifyCertificate(Handle, null);
            SetOnVerifyX509Certificate(Handle, null);
        }

        private static bool RegisterSession(NativeRdp nativeRdp)
        {
            return true;
        }

        private static bool UnregisterSession(NativeRdp nativeRdp)
        {
            return true;
        }

        /// <summary>
        /// Reacts to two setting names only; every other name passes through without effect.
        /// </summary>
        private void SettingChanged(object sender, string settingName)
        {
            // Do not set RedirectSmartCards, DeviceRedirection and PasswordIsSmartcardPin to false here

            if (settingName == Settings.FreeRDP_HomePath)
            {
                var homePath = HomePath;

                if (!string.IsNullOrEmpty(homePath))
                {
                    // The config path is derived from the home path, e.g. "/home/u" gives
                    // "/home/u/.freerdp"; a null or empty home path resets ConfigPath to null.
                    string configPath = Path.Combine(homePath, ".freerdp");
                    ConfigPath = configPath;
                }
                else
                {
                    ConfigPath = null;
                }
            }

            if (settingName == Settings.FreeRDP_SmartcardLogon)
            {
                // Only turning smart card logon on changes the three related settings; turning it
                // off leaves them as they are.
                if (SmartcardLogon)
                {
                    RedirectSmartCards = true;
                    DeviceRedirection = true;
                    PasswordIsSmartcardPin = true;
                }
            }
        }

        /// <summary>
        /// Shared by user and gateway authentication. It reads the three native buffers into
        /// strings and lets the handler edit them by ref and choose a parsing behaviour. It then
        /// writes the results back into the same buffers and returns 1 to proceed or 0 to stop.
        /// </summary>
        private uint InvokeAuthenticationCallback(IntPtr pszUsername, int cchUsername, IntPtr pszPassword,
            int cchPassword, IntPtr pszDomain, int cchDomain, AuthReason reason, AuthenticateEventHandler eventHandler)
        {
            var username = pszUsername.FromCString();
            var password = pszPassword.FromCString();
            var domain = pszDomain.FromCString();
            CredentialParsingBehaviour parsingBehaviour = CredentialParsingBehaviour.None;

            bool proceed = true;

            // With no handler, the native values are kept and proceed stays true.
            if (eventHandler != null)
            {
                proceed = eventHandler(ref username, ref password, ref domain, ref parsingBehaviour, reason);
            }

            // Username and domain are always re-parsed, even without a handler, using
            // CredentialParsingBehaviour.None in that case; the password skips parsing and is
            // written back as the handler left it.
            var credentials = Credentials.Parse(username, domain, parsingBehaviour);

            // The CString wrappers hold temporary native copies that the using blocks release once
            // they have been copied back.
            using (CString manageUsername = credentials.Username)
            using (CString managedPassword = password)
            using (CString managedDomain = credentials.Domain)
            {
                // The count is one more than the string length, which covers the terminating zero;
                // cchUsername is the size of the native buffer being written.
                manageUsername.Handle.CopyTo(pszUsername, cchUsername, manageUsername.Length + 1);
                managedPassword.Handle.CopyTo(pszPassword, cchPassword, managedPassword.Length + 1);
                managedDomain.Handle.CopyTo(pszDomain, cchDomain, managedDomain.Length + 1);
            }

            // Native code reads 1 as continue and 0 as cancel; credentials are written back even
            // when the result is 0.
            return proceed ? (uint)1 : 0;
        }

        private uint _OnAuth(IntPtr context, IntPtr pszUsername, int cchUsername, IntPtr pszPassword, int cchPassword,
            IntPtr pszDomain, int cchDomain, int reason)
        {
            // The int is cast straight to AuthReason, so values with no named member still reach
            // the handler unchanged.
            var authReason = (AuthReason)reason;

            return InvokeAuthenticationCallback(pszUsername, cchUsername, pszPassword, cchPassword, pszDomain, cchDomain,
                authReason,
                OnAuthenticate);
        }

        private uint _OnGatewayAuth(IntPtr context, IntPtr pszUsername, int cchUsername, IntPtr pszPassword,
            int cchPassword,
            IntPtr pszDomain, int cchDomain, int reason)
        {
            var authReason = (AuthReason)reason;

            // Same path as _OnAuth, but the handler is OnGatewayAuthenticate, so user and gateway
            // prompts can be answered differently.
            return InvokeAuthenticationCallback(pszUsername, cchUsername, pszPassword, cchPassword, pszDomain,
                cchDomain, authReason, OnGatewayAuthenticate);
        }

        /// <summary>
        /// Raised by the CliprdrImpl channel; it reads the CF_UNICODETEXT entry and decodes it as
        /// UTF-16, while SetClipboard stores UTF-8 under a MIME text format.
        /// </summary>
        private void OnServerClipboardData()
        {
            // get data from the clipboard channel
            if (clipboardChannel is CliprdrImpl impl)
            {
                var clipboard = impl.Clipboard;
                var data = clipboard.GetData(Ffi.CF_UNICODETEXT);

                // No CF_UNICODETEXT data means no OnClipboardChanged event.
                if (data != null)
                {
                    // The decoded text goes through TrimFromZero before it is handed to
                    // subscribers.
                    string text = Encoding.Unicode.GetString(data).TrimFromZero();
                    OnClipboardChanged?.Invoke(text);
                }
            }
        }

        private void OnClipboardOperationFailedEventHandler(object sender, ClipboardFailureEventArgs e)
        {
            OnClipboardOperationFailed?.Invoke(sender, e);
        }

        private bool OnBeforeClientCopyEventHandler()
        {
            // Copying the handler to a local first avoids a race in which the last subscriber
            // leaves between the null check and the call.
            var handler = OnBeforeClientCopy;

            // With no subscriber, the copy is allowed.
            if (handler == null)
                return true;

            return handler();
        }

        private bool OnBeforeServerCopyEventHandler()
        {
            var handler = OnBeforeServerCopy;

            // Same default as the client copy: no subscriber means the copy is allowed.
            if (handler == null)
                return true;

            return handler();
        }

        private void CreateClipboardChannel(ref Cliprdr channel, CliprdrSettings settings, IntPtr iface)
        {
            // The ref parameter lets the caller's local receive the new PasteboardCliprdr; the
            // caller still checks it against default.
            channel = new PasteboardCliprdr(iface, settings);
        }

        /// <summary>
        /// Returns 1 when the channel name is one this class handles and 0 for any other name;
        /// OnChannelConnected is raised in both cases.
        /// </summary>
        private uint _OnChannelConnected(IntPtr context, IntPtr channelName, IntPtr iface)
        {
            bool ok = false;

            var namePtr = channelName;
            var _name = namePtr.FromCString();

            WLog_DBG(Tag, $"OnChannelConnected ({_name})");

            // The agent name is compared ordinally, ignoring case, while "cliprdr" below uses a
            // current-culture comparison.
            if (_name.Equals("Daldevel::Now::Agent", StringComparison.OrdinalIgnoreCase))
            {
                nowProtoChannel = new NowProto(iface);

                // If the pipe proxy cannot be created, only a warning is logged; the channel still
                // counts as handled and nowProtoChannel stays set.
                if (DvcPipeProxy.TryCreate(NowProtoSettings.PipeName, nowProtoChannel, out var proxy))
                {
                    nowProtoProxy = proxy;
                    nowProtoProxy.Start();
                }
                else
                {
                    WLog_WARN(Tag, "failed to create dvc proxy");
                }

                ok = true;
            }
            else if (_name.Equals("cliprdr", StringComparison.CurrentCultureIgnoreCase))
            {
                Cliprdr cliprdr = default;

                // The managed clipboard gets the copy-permission and failure hooks. When it is
                // off, or creation leaves cliprdr at default, the CliprdrImpl fallback is used
                // instead, and it gets only the server-data hook.
                if (ClipboardSettings.EnableManagedClipboard)
                {
                    CreateClipboardChannel(ref cliprdr, ClipboardSettings, iface);

                    if (cliprdr != default)
                    {
                        cliprdr.OnBeforeClientCopy += OnBeforeClientCopyEventHandler;
                        cliprdr.OnBeforeServerCopy += OnBeforeServerCopyEventHandler;

                        cliprdr.OnClipboardOperationFailed += OnClipboardOperationFailedEventHandler;
                    }
                }

                if (cliprdr == default)
                {
                    var impl = new CliprdrImpl(iface, ClipboardSettings);
                    impl.OnServerClipboardData += OnServerClipboardData;
                    cliprdr = impl;
                }

                // This field is what SendClipboard, SetClipboard and _OnChannelDisconnected later
                // read.
                clipboardChannel = cliprdr;

                ok = true;
            }

            // Subscribers are told after the channel objects are set up, so they can already use
            // the clipboard methods.
            OnChannelConnected?.Invoke(_name);

            return (uint)(ok ? 1 : 0);
        }

        /// <summary>
        /// Undoes _OnChannelConnected: it detaches the same event handlers that were attached for
        /// the channel type in use, then disposes the channel.
        /// </summary>
        private uint _OnChannelDisconnected(IntPtr context, IntPtr channelName, IntPtr iface)
        {
            bool ok = false;

            var namePtr = channelName;
            var _name = namePtr.FromCString();

            WLog_DBG(Tag, $"OnChannelDisconnected ({_name})");

            if (_name.Equals("Daldevel::Now::Agent", StringComparison.OrdinalIgnoreCase))
            {
                // The proxy is stopped before it is disposed; when proxy creation failed at
                // connect time both calls are skipped by the null checks, and ok is still true.
                nowProtoProxy?.Stop();
                nowProtoProxy?.Dispose();
                nowProtoChannel = null;
                ok = true;
            }
            else if (_name.Equals("cliprdr", StringComparison.CurrentCultureIgnoreCase))
            {
                if (clipboardChannel is CliprdrImpl impl)
                {
                    impl.OnServerClipboardData -= OnServerClipboardData;
                }
                else if (clipboardChannel != null)
                {
                    clipboardChannel.OnBeforeClientCopy -= OnBeforeClientCopyEventHandler;
                    clipboardChannel.OnBeforeServerCopy -= OnBeforeServerCopyEventHandler;
                    clipboardChannel.OnClipboardOperationFailed -= OnClipboardOperationFailedEventHandler;
                }

                // ok reports whether a clipboard channel existed to tear down; disconnect for an
                // unknown name returns 0.
                ok = clipboardChannel != null;

                clipboardChannel?.Dispose();
                clipboardChannel = null;
            }

            return (uint)(ok ? 1 : 0);
        }

        private void _OnChannelReceivedData(IntPtr context, IntPtr channelName, IntPtr buffer, uint size)
        {
            // Only the channel name is decoded; buffer stays a raw native pointer and size is
            // passed unchanged.
            OnChannelReceivedData?.Invoke(channelName.FromCString(), buffer, size);
        }

        private void _OnDefaultCursor(IntPtr context)
        {
            OnDefaultCursor?.Invoke();
        }

        private IntPtr _OnDesktopSizeChanged(IntPtr context, int width, int height)
        {
            // Without a handler the native side receives IntPtr.Zero; otherwise it receives
            // whatever pointer the handler returns.
            var handler = OnDesktopSizeChanged;

            if (handler == null)
            {
                return IntPtr.Zero;
            }

            return handler(width, height);
        }

        private void _OnError(IntPtr context, int code)
        {
            OnError?.Invoke(code);
        }

        private IntPtr _OnFreeCursor(IntPtr context, IntPtr id)
        {
            // Same rule as the desktop size callback: no handler gives IntPtr.Zero.
            var handler = OnFreeCursor;

            if (handler == null)
            {
                return IntPtr.Zero;
            }

            return handler(id);
        }

        private unsafe bool _OnGatewayMessage(IntPtr context, uint type, bool isDisplayMandatory,
            bool isConsentMandatory, UIntPtr length, IntPtr message)
        {
            // With no subscriber the message is not decoded and the gateway flow continues.
            bool proceed = true;

            if (OnGatewayMessage != null)
            {
                var stringMessage = string.Empty;
                byte* ptrIndex = (byte*)message.ToPointer();

                // length is used as a byte count for UTF-16 decoding, so 10 bytes give 5
                // characters.
                stringMessage = Encoding.Unicode.GetString(ptrIndex, (int)length.ToUInt32());

                proceed = OnGatewayMessage?.Invoke(type, isDisplayMandatory, isConsentMandatory, stringMessage) ?? true;
            }

            return proceed;
        }

        private int _OnLogonErrorInfo(IntPtr context, uint data, uint type)
        {
            // No subscriber yields 0 to the native side.
            int result = OnLogonErrorInfo?.Invoke(data, type) ?? 0;

            return result;
        }

        private void _OnNewCursor(IntPtr context, IntPtr id, IntPtr data, uint x, uint y, uint w, uint h, uint hotX,
            uint hotY)
        {
            OnNewCursor?.Invoke(id, data, x, y, w, h, hotX, hotY);
        }

        private uint _OnPreConnect(IntPtr context)
        {
            // A null NowProtoSettings or a disabled channel skips the registration.
            if (NowProtoSettings?.EnableChannel ?? false)
            {
                // A failed registration is only logged.
                if (!AddDynamicChannel(NowProtoSettings.Config))
                {
                    WLog_ERR(Tag, $"failed to add dynamic channel {NowProtoSettings.Config}");
                }
            }

            // Always returns 1, so connecting goes on even when the NowProto channel could not be
            // added.
            return 1;
        }

        private void _OnRegionUpdated(IntPtr context, int x, int y, int width, int height)
        {
            OnRegionUpdated?.Invoke(x, y, width, height);
        }

        private void _OnSetCursor(IntPtr context, IntPtr id)
        {
            OnSetCursor?.Invoke(id);
        }

        private bool _OnVerifyCertificate(IntPtr context, IntPtr host, ushort port, IntPtr commonName, IntPtr subject,
            IntPtr issuer, IntPtr fingerprint, uint flags)
        {
            // Every native string is decoded before the handler runs; with no handler the result
            // is false, so the certificate is not accepted.
            return OnVerifyCertificate?.Invoke(host.FromCString(), port, commonName.FromCString(),
                       subject.FromCString(),
                       issuer.FromCString(), fingerprint.FromCString(), flags) ??
                   false;
        }

        private bool _OnVerifyX509Certificate(IntPtr context, IntPtr data, UIntPtr length, IntPtr hostname, ushort port,
            uint flags)
        {
            // Must convert certificate string to bytes array
            if (OnVerifyX509Certificate != null)
            {
                // The DER bytes are copied out of native memory first, so the X509Certificate does
                // not depend on the native buffer after this point.
                var rawCertificate = new byte[(int)length];
                Marshal.Copy(data, rawCertificate, 0, (int)length);

                // The certificate object is disposed when the handler returns, so handlers must
                // not keep it.
                using (var certificateRaw = new X509Certificate(rawCertificate))
                {
                    bool valid = OnVerifyX509Certificate.Invoke(certificateRaw, hostname.FromCString(), port, flags);
                    return valid;
                }
            }
            else
            {
                // This path is used only when OnVerifyX509Certificate has no subscriber; the raw
                // data is passed as a string of length characters, and with neither handler set
                // the result is false.
                return OnVerifyX509CertificateEx?.Invoke(data.FromCString((int)length), hostname.FromCString(), port, flags) ?? false;
            }
        }

        public bool AadSecurity
        {
            set
            {

                // The key is looked up by name on every access. A negative key means the name is
                // unknown to the native settings, and both accessors then throw before touching
                // the settings.
                var key = GetKeyForName("FreeRDP_AadSecurity");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AadSecurity not found");
                }

                // OnSettingChanged is raised only when the native write reports success, so a
                // rejected value produces no event.
                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AadSecurity);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AadSecurity");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AadSecurity not found");
                }

                // Reads straight from the native settings on each call, so the value reflects
                // changes made by native code as well.
                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AllowCacheWaitingList
        {
            set
            {

                // Same lookup, throw and raise-on-success pattern as AadSecurity; the event
                // carries Settings.FreeRDP_AllowCacheWaitingList.
                var key = GetKeyForName("FreeRDP_AllowCacheWaitingList");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AllowCacheWaitingList not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AllowCacheWaitingList);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AllowCacheWaitingList");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AllowCacheWaitingList not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AllowDesktopComposition
        {
            set
            {

                // Each property uses its own setting name both for the lookup and in the event, so
                // a rename must change both strings together.
                var key = GetKeyForName("FreeRDP_AllowDesktopComposition");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AllowDesktopComposition not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AllowDesktopComposition);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AllowDesktopComposition");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AllowDesktopComposition not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AllowFontSmoothing
        {
            set
            {

                var key = GetKeyForName("FreeRDP_AllowFontSmoothing");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AllowFontSmoothing not found");
                }

                // A failed write leaves the old value in place, and no event is raised.
                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AllowFontSmoothing);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AllowFontSmoothing");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AllowFontSmoothing not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AllowUnanouncedOrdersFromServer
        {
            set
            {

                // The name string keeps its spelling here; it must match the native setting name
                // exactly, or both accessors throw.
                var key = GetKeyForName("FreeRDP_AllowUnanouncedOrdersFromServer");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AllowUnanouncedOrdersFromServer not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AllowUnanouncedOrdersFromServer);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AllowUnanouncedOrdersFromServer");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AllowUnanouncedOrdersFromServer not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AltSecFrameMarkerSupport
        {
            set
            {

                var key = GetKeyForName("FreeRDP_AltSecFrameMarkerSupport");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AltSecFrameMarkerSupport not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AltSecFrameMarkerSupport);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AltSecFrameMarkerSupport");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AltSecFrameMarkerSupport not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AsyncChannels
        {
            set
            {

                // The getter and setter each repeat the key lookup, so the same "not found"
                // exception can come from a read or from a write.
                var key = GetKeyForName("FreeRDP_AsyncChannels");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AsyncChannels not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AsyncChannels);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AsyncChannels");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AsyncChannels not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AsyncUpdate
        {
            set
            {

                var key = GetKeyForName("FreeRDP_AsyncUpdate");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AsyncUpdate not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AsyncUpdate);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AsyncUpdate");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AsyncUpdate not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AudioCapture
        {
            // As with the other properties, the setter checks only the key, not the value; a value
            // the native side rejects shows up as a false return with no event.
            set
            {

                var key = GetKeyForName("FreeRDP_AudioCapture");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AudioCapture not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AudioCapture);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AudioCapture");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AudioCapture not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AudioPlayback
        {
            set
            {

                var key = GetKeyForName("FreeRDP_AudioPlayback");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AudioPlayback not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AudioPlayback);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AudioPlayback");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AudioPlayback not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool Authentication
        {
            // The setting name in the event comes from the Settings constant, while the lookup
            // uses a string literal; both need to stay equal.
            set
            {

                var key = GetKeyForName("FreeRDP_Authentication");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_Authentication not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_Authentication);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_Authentication");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_Authentication not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AuthenticationOnly
        {
            set
            {

                var key = GetKeyForName("FreeRDP_AuthenticationOnly");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AuthenticationOnly not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AuthenticationOnly);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AuthenticationOnly");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AuthenticationOnly not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AutoAcceptCertificate
        {
            // AutoAcceptCertificate and AutoDenyCertificate are written independently; nothing
            // here stops both from being true at the same time.
            set
            {

                var key = GetKeyForName("FreeRDP_AutoAcceptCertificate");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AutoAcceptCertificate not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AutoAcceptCertificate);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AutoAcceptCertificate");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AutoAcceptCertificate not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AutoDenyCertificate
        {
            set
            {

                var key = GetKeyForName("FreeRDP_AutoDenyCertificate");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AutoDenyCertificate not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AutoDenyCertificate);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AutoDenyCertificate");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AutoDenyCertificate not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }

        public bool AutoLogonEnabled
        {
            // Last property in this part; it follows the same pattern, raising OnSettingChanged
            // with Settings.FreeRDP_AutoLogonEnabled after a successful write.
            set
            {

                var key = GetKeyForName("FreeRDP_AutoLogonEnabled");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AutoLogonEnabled not found");
                }

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(this.Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_AutoLogonEnabled);
            }
            get
            {
                var key = GetKeyForName("FreeRDP_AutoLogonEnabled");

                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_AutoLogonEnabled not found");
                }

                bool value = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(this.Handle), key);

                return value;
            }
        }
    }
}
