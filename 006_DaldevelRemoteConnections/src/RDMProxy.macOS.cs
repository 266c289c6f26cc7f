/*
 * Forwards Objective-C messages from a native remote-session layer to managed delegates. Each
 * exported selector passes its arguments to a settable callback property and returns a fixed
 * default when that property is null. Both credential prompts let the callback rewrite the
 * strings, then return them to native code as an NSDictionary keyed by username, password and
 * domain, or null when refused. Cursor creation first gets a read buffer from SharedMemoryBuffer,
 * named after the cursor id, and passes its handle on. Callbacks can be assigned or replaced at
 * any time, and no call order is enforced here.
 */
using ObjCRuntime;
using Foundation;
using AppKit;
using SystemConfiguration;
using System.Dynamic;
using System.Diagnostics.CodeAnalysis;

namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// Deriving from NSObject lets the runtime register the Export selectors, so native code can
    /// message an instance of this class directly.
    /// </summary>
    public class RDMProxy : NSObject, IRDMProxy
    {
        /// <summary>
        /// These keys are shared by the user and gateway credential dictionaries, so native code
        /// reads both replies the same way. Being static, one NSString per key serves all
        /// instances.
        /// </summary>
        private static readonly NSString usernameKey = new NSString("username");
        private static readonly NSString passwordKey = new NSString("password");
        private static readonly NSString domainKey = new NSString("domain");

        /// <summary>
        /// Each property is a plain delegate slot. When one is null, its exported method either
        /// does nothing or returns its default value.
        /// </summary>
        public OnAuthentication AuthenticateCallback { set; get; }
        public OnServerClipboard ClipboardUpdatedCallback { set; get; }
        public OnConnectionLost ConnectionLostCallback { set; get; }
        public OnJumpMessageReceived JumpMessageReceivedCallback { set; get; }
        public OnDisconnectionCompleted DisconnectionCompletedCallback { set; get; }
        public OnError ErrorCallback { set; get; }
        public OnAuthentication GatewayAuthenticateCallback { set; get; }
        public OnGatewayMessage GatewayMessageCallback { set; get; }
        public OnRegionUpdated RegionUpdatedCallback { set; get; }
        public OnDesktopSizeChanged DesktopSizeChangedCallback { set; get; }
        public OnVerifyCertificate VerifyCertificateCallback { set; get; }
        public OnVerifyX509Certificate VerifyX509CertificateCallback { set; get; }
        public OnNewCursor NewCursorCallback { set; get; }
        public OnFreeCursor FreeCursorCallback { set; get; }
        public OnSetCursor SetCursorCallback { set; get; }
        public OnDefaultCursor DefaultCursorCallback { set; get; }
        public OnClientConnected ClientConnectedCallback { set; get; }
        public OnSurfaceCreated OnSurfaceCreatedCallback { set; get; }

        [Export("onAuthenticationWithUsername:withPassword:withDomain:")]
        public NSDictionary OnAuthentication(string username, string password, string domain)
        {
            // This calls the ref overload so the callback can replace any of the three strings. If
            // there is no callback, or it returns false, the native caller receives a null
            // dictionary.
            if (!OnAuthentication(ref username, ref password, ref domain))
            {
                return null;
            }

            // Objects and keys pair up by position, so the order of the two arrays must stay
            // aligned.
            return NSDictionary.FromObjectsAndKeys(
                [new NSString(username), new NSString(password), new NSString(domain)],
                [usernameKey, passwordKey, domainKey]
                );
        }

        public bool OnAuthentication(ref string username, ref string password, ref string domain)
        {
            // The short-circuit means that with no callback, authentication is refused (false) and
            // nothing throws.
            return AuthenticateCallback != null && AuthenticateCallback(ref username, ref password, ref domain);
        }

        [Export("onConnectionLost")]
        public void OnConnectionLost()
        {
            if (ConnectionLostCallback != null)
            {
                ConnectionLostCallback();
            }
        }

        [Export("onJumpMessageReceivedWithChannelName:withData:")]
        public void OnJumpMessageReceived(string channelName, string data)
        {
            if (JumpMessageReceivedCallback != null)
            {
                JumpMessageReceivedCallback(channelName, data);
            }
        }

        [Export("onDisconnectionCompleted")]
        public void OnDisconnectionCompleted()
        {
            if (DisconnectionCompletedCallback != null)
            {
                DisconnectionCompletedCallback();
            }
        }

        [Export("onErrorWithCode:")]
        public void OnError(int code)
        {
            if (ErrorCallback != null)
            {
                ErrorCallback(code);
            }
        }

        [Export("onGatewayAuthenticationWithUsername:withPassword:withDomain:")]
        public NSDictionary OnGatewayAuthentication(string username, string password, string domain)
        {
            // This follows the same flow as OnAuthentication but goes through
            // GatewayAuthenticateCallback, so gateway and session credentials can be handled
            // separately.
            if (!OnGatewayAuthentication(ref username, ref password, ref domain))
            {
                return null;
            }

            return NSDictionary.FromObjectsAndKeys(
                [new NSString(username), new NSString(password), new NSString(domain)],
                [usernameKey, passwordKey, domainKey]
                );
        }

        public bool OnGatewayAuthentication(ref string username, ref string password, ref string domain)
        {
            return GatewayAuthenticateCallback != null && GatewayAuthenticateCallback(ref username, ref password, ref domain);
        }

        [Export("onGatewayMessageWithType:displayMandatory:consentMandatory:message:")]
        public bool OnGatewayMessage(uint type, bool displayMandatory, bool consentMandatory, string message)
        {
            if (GatewayMessageCallback != null)
            {
                return GatewayMessageCallback(type, displayMandatory, consentMandatory, message);
            }
            // With no handler, a gateway message counts as accepted (true), even when consent is
            // marked mandatory.
            return true;
        }

        [Export("onRegionUpdatedWithX:withY:withWidth:withHeight:")]
        public void OnRegionUpdated(int x, int y, int width, int height)
        {
            if (RegionUpdatedCallback != null)
            {
                RegionUpdatedCallback(x, y, width, height);
            }
        }

        [Export("onDesktopSizeChangedWithWidth:withHeight:")]
        public void OnDesktopSizeChanged(int width, int height)
        {
            if (DesktopSizeChangedCallback != null)
            {
                DesktopSizeChangedCallback(width, height);
            }
        }

        [Export("onServerClipboardWithText:")]
        public void OnServerClipboard(string text)
        {
            if (ClipboardUpdatedCallback != null)
            {
                ClipboardUpdatedCallback(text);
            }
        }

        [Export("onVerifyCertificateWithSubject:withIssuer:withFingerprint:")]
        public bool OnVerifyCertificate(string subject, string issuer, string fingerprint)
        {
            // With no handler, the certificate is rejected (false). Otherwise the callback's
            // answer passes straight through.
            return VerifyCertificateCallback != null && VerifyCertificateCallback(subject, issuer, fingerprint);
        }

        [Export("onVerifyX509CertificateWithData:withHostname:withPort:withFlags:")]
        public int OnVerifyX509Certificate(string data, string hostname, int port, uint flags)
        {
            if (VerifyX509CertificateCallback != null)
            {
                return VerifyX509CertificateCallback(data, hostname, port, flags);
            }

            // This returns 0 when no handler is set. Otherwise the callback's integer result goes
            // back to native code unchanged.
            return 0;
        }

        [Export("onNewCursorWithId:withData:withX:withY:withW:withH:withHotX:withHotY:")]
        public void OnNewCursor(long id, long data, uint x, uint y, uint w, uint h, uint hotX, uint hotY)
        {
            if (NewCursorCallback != null)
            {
                // The buffer size is width times height times 4 bytes. For example, a 32x32 cursor
                // needs 4096 bytes. The buffer name is the id's decimal text, so id 7 opens "7".
                // No buffer is opened when no callback is set.
                var mem = SharedMemoryBuffer.NewInstanceRead(id.ToString(), (int)(w * h) * 4);
                // The callback receives the buffer's handle in the data position, together with
                // the original geometry and hotspot.
                NewCursorCallback(id, mem.Handle, x, y, w, h, hotX, hotY);
            }
        }

        [Export("onFreeCursorWithId:")]
        public long OnFreeCursor(long id)
        {
            if (FreeCursorCallback != null)
            {
                // This returns 0 when no handler is set. Otherwise the callback's value is
                // returned to native code.
                return FreeCursorCallback(id);
            }

            return 0;
        }

        [Export("onSetCursorWithId:")]
        public void OnSetCursor(long id)
        {
            if (SetCursorCallback != null)
            {
                SetCursorCallback(id);
            }
        }

        [Export("onDefaultCursor")]
        public void OnDefaultCursor()
        {
            if (DefaultCursorCallback != null)
            {
                DefaultCursorCallback();
            }
        }

        [Export("onClientConnected")]
        public void OnClientConnected()
        {
            if (ClientConnectedCallback != null)
            {
                ClientConnectedCallback();
            }
        }

        [Export("onSurfaceCreatedWithId:")]
        public void OnSurfaceCreated(uint csid)
        {
            // The null-conditional invoke matches the explicit null checks in the other methods:
            // with no callback, the notification is dropped.
            OnSurfaceCreatedCallback?.Invoke(csid);
        }
    }
}
