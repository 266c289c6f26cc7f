/*
 * Gives FreeRDP setting keys compile-checked names: the nested static class Settings holds only
 * public static readonly strings, and each value is the exact text of its own field name. Nothing
 * here reads, writes or validates a setting. A caller takes a field such as
 * NativeRdp.Settings.FreeRDP_ServerHostname and passes its text where a key is expected. Blank
 * lines split the keys into six blocks, each sorted in ordinal order except for the last few names
 * of the third. No call order is needed, since every string is set before Settings is first used.
 */
namespace Daldevel.Rdp.Native
{
    public partial class NativeRdp : System.IDisposable
    {
        /// <summary>
        /// Static, so it can never be instantiated or inherited, and nested in the partial
        /// NativeRdp class, so outside code names it NativeRdp.Settings. The fields are static
        /// readonly, not const, so the type initializer sets their values at run time. They
        /// therefore cannot appear in switch case labels, attribute arguments or default parameter
        /// values. Other assemblies read the field rather than copying the text at compile time, so
        /// a changed value reaches every caller after rebuilding this assembly alone.
        /// </summary>
        public static class Settings
        {
            /// <summary>
            /// First block. Ordinal order puts every uppercase letter ahead of every lowercase one,
            /// which is why FreeRDP_FIPSMode precedes FreeRDP_FastPathInput ('I' is 0x49, 'a' is
            /// 0x61) and FreeRDP_ExtSecurity precedes FreeRDP_ExternalCertificateManagement ('S' is
            /// 0x53, 'e' is 0x65). Nothing in this class depends on the order, because each key is
            /// reached through its field name; the sort only keeps keys easy to find.
            /// </summary>
            public static readonly string FreeRDP_AadSecurity = "FreeRDP_AadSecurity";
            /// <summary>
            /// Every field keeps one rule: its literal repeats the field name character for
            /// character, so nameof(Settings.FreeRDP_AllowCacheWaitingList) and
            /// Settings.FreeRDP_AllowCacheWaitingList give the same text. The compiler checks only
            /// the field name. A literal that drifted from its name would still build and would
            /// hand a different key to its receiver.
            /// </summary>
            public static readonly string FreeRDP_AllowCacheWaitingList = "FreeRDP_AllowCacheWaitingList";
            public static readonly string FreeRDP_AllowDesktopComposition = "FreeRDP_AllowDesktopComposition";
            public static readonly string FreeRDP_AllowFontSmoothing = "FreeRDP_AllowFontSmoothing";
            public static readonly string FreeRDP_AllowUnanouncedOrdersFromServer = "FreeRDP_AllowUnanouncedOrdersFromServer";
            public static readonly string FreeRDP_AltSecFrameMarkerSupport = "FreeRDP_AltSecFrameMarkerSupport";
            /// <summary>
            /// Names containing Channels are spread by the sort: FreeRDP_AsyncChannels here,
            /// FreeRDP_SupportDynamicChannels and the two Synchronous keys later in this block, and
            /// the Channel Count and ArraySize keys in the third. Because each value repeats its
            /// field name, a second field with the same key text would also repeat a field name,
            /// which the compiler rejects. Duplicates therefore cannot slip in.
            /// </summary>
            public static readonly string FreeRDP_AsyncChannels = "FreeRDP_AsyncChannels";
            public static readonly string FreeRDP_AsyncUpdate = "FreeRDP_AsyncUpdate";
            public static readonly string FreeRDP_AudioCapture = "FreeRDP_AudioCapture";
            public static readonly string FreeRDP_AudioPlayback = "FreeRDP_AudioPlayback";
            /// <summary>
            /// Ordinal order puts a name that is a prefix of another first, so
            /// FreeRDP_Authentication precedes FreeRDP_AuthenticationOnly. The same stem heads
            /// FreeRDP_AuthenticationLevel in the third block and FreeRDP_AuthenticationPackageList
            /// and FreeRDP_AuthenticationServiceClass in the fourth. A key's stem does not decide
            /// which block it sits in.
            /// </summary>
            public static readonly string FreeRDP_Authentication = "FreeRDP_Authentication";
            public static readonly string FreeRDP_AuthenticationOnly = "FreeRDP_AuthenticationOnly";
            /// <summary>
            /// Keys naming certificates are split across four blocks. This one has
            /// FreeRDP_AutoAcceptCertificate, FreeRDP_AutoDenyCertificate,
            /// FreeRDP_CertificateCallbackPreferPEM, FreeRDP_ExternalCertificateManagement and
            /// FreeRDP_IgnoreCertificate. The third has FreeRDP_AcceptedCertLength with its Gateway
            /// and Redirection counterparts, and the fourth has FreeRDP_AcceptedCert,
            /// FreeRDP_CertificateAcceptedFingerprints and FreeRDP_CertificateName. The fifth has
            /// FreeRDP_ServerCertificate and FreeRDP_RedirectionTargetCertificate. This class
            /// records no link between any of them.
            /// </summary>
            public static readonly string FreeRDP_AutoAcceptCertificate = "FreeRDP_AutoAcceptCertificate";
            public static readonly string FreeRDP_AutoDenyCertificate = "FreeRDP_AutoDenyCertificate";
            public static readonly string FreeRDP_AutoLogonEnabled = "FreeRDP_AutoLogonEnabled";
            /// <summary>
            /// FreeRDP_AutoReconnectionEnabled and FreeRDP_AutoReconnectionPacketSupported spell
            /// Reconnection in full, while FreeRDP_AutoReconnectMaxRetries in the third block stops
            /// at Reconnect. Each literal keeps its own spelling. Writing
            /// Settings.FreeRDP_AutoReconnectionMaxRetries by analogy matches no field and fails to
            /// compile, which is the protection these fields give over raw strings.
            /// </summary>
            public static readonly string FreeRDP_AutoReconnectionEnabled = "FreeRDP_AutoReconnectionEnabled";
            public static readonly string FreeRDP_AutoReconnectionPacketSupported = "FreeRDP_AutoReconnectionPacketSupported";
            /// <summary>
            /// The BitmapCache stem spans four blocks: the three Enabled keys here, three more in
            /// the third, FreeRDP_BitmapCachePersistFile in the fourth and
            /// FreeRDP_BitmapCacheV2CellInfo in the fifth. Digits sort before lowercase letters in
            /// ordinal order, so FreeRDP_BitmapCacheV3CodecId comes before
            /// FreeRDP_BitmapCacheVersion ('3' is 0x33, 'e' is 0x65).
            /// </summary>
            public static readonly string FreeRDP_BitmapCacheEnabled = "FreeRDP_BitmapCacheEnabled";
            public static readonly string FreeRDP_BitmapCachePersistEnabled = "FreeRDP_BitmapCachePersistEnabled";
            public static readonly string FreeRDP_BitmapCacheV3Enabled = "FreeRDP_BitmapCacheV3Enabled";
            public static readonly string FreeRDP_BitmapCompressionDisabled = "FreeRDP_BitmapCompressionDisabled";
            public static readonly string FreeRDP_CertificateCallbackPreferPEM = "FreeRDP_CertificateCallbackPreferPEM";
            public static readonly string FreeRDP_CompressionEnabled = "FreeRDP_CompressionEnabled";
            public static readonly string FreeRDP_ConnectChildSession = "FreeRDP_ConnectChildSession";
            public static readonly string FreeRDP_ConsoleSession = "FreeRDP_ConsoleSession";
            public static readonly string FreeRDP_CredentialsFromStdin = "FreeRDP_CredentialsFromStdin";
            public static readonly string FreeRDP_DeactivateClientDecoding = "FreeRDP_DeactivateClientDecoding";
            public static readonly string FreeRDP_Decorations = "FreeRDP_Decorations";
            public static readonly string FreeRDP_DesktopResize = "FreeRDP_DesktopResize";
            public static readonly string FreeRDP_DeviceRedirection = "FreeRDP_DeviceRedirection";
            /// <summary>
            /// Nine keys here start with Disable, while other switches in this block start with
            /// Allow, Enable, Support or no verb at all. Each field is only a key. This class
            /// records no type, default or range for any setting, so whether a key takes a flag, a
            /// number or text, and what an absent value means, is settled outside these fields.
            /// </summary>
            public static readonly string FreeRDP_DisableCredentialsDelegation = "FreeRDP_DisableCredentialsDelegation";
            public static readonly string FreeRDP_DisableCtrlAltDel = "FreeRDP_DisableCtrlAltDel";
            public static readonly string FreeRDP_DisableCursorBlinking = "FreeRDP_DisableCursorBlinking";
            public static readonly string FreeRDP_DisableCursorShadow = "FreeRDP_DisableCursorShadow";
            public static readonly string FreeRDP_DisableFullWindowDrag = "FreeRDP_DisableFullWindowDrag";
            public static readonly string FreeRDP_DisableMenuAnims = "FreeRDP_DisableMenuAnims";
            public static readonly string FreeRDP_DisableRemoteAppCapsCheck = "FreeRDP_DisableRemoteAppCapsCheck";
            public static readonly string FreeRDP_DisableThemes = "FreeRDP_DisableThemes";
            public static readonly string FreeRDP_DisableWallpaper = "FreeRDP_DisableWallpaper";
            public static readonly string FreeRDP_DrawAllowColorSubsampling = "FreeRDP_DrawAllowColorSubsampling";
            public static readonly string FreeRDP_DrawAllowDynamicColorFidelity = "FreeRDP_DrawAllowDynamicColorFidelity"; 
            public static readonly string FreeRDP_DrawAllowSkipAlpha = "FreeRDP_DrawAllowSkipAlpha";
            public static readonly string FreeRDP_DrawGdiPlusCacheEnabled = "FreeRDP_DrawGdiPlusCacheEnabled";
            public static readonly string FreeRDP_DrawGdiPlusEnabled = "FreeRDP_DrawGdiPlusEnabled";
            public static readonly string FreeRDP_DrawNineGridEnabled = "FreeRDP_DrawNineGridEnabled";
            public static readonly string FreeRDP_DumpRemoteFx = "FreeRDP_DumpRemoteFx";
            public static readonly string FreeRDP_DynamicDaylightTimeDisabled = "FreeRDP_DynamicDaylightTimeDisabled";
            public static readonly string FreeRDP_DynamicResolutionUpdate = "FreeRDP_DynamicResolutionUpdate";
            public static readonly string FreeRDP_EmbeddedWindow = "FreeRDP_EmbeddedWindow";
            public static readonly string FreeRDP_EnableWindowsKey = "FreeRDP_EnableWindowsKey";
            public static readonly string FreeRDP_EncomspVirtualChannel = "FreeRDP_EncomspVirtualChannel";
            public static readonly string FreeRDP_ExtSecurity = "FreeRDP_ExtSecurity";
            public static readonly string FreeRDP_ExternalCertificateManagement = "FreeRDP_ExternalCertificateManagement";
            public static readonly string FreeRDP_FIPSMode = "FreeRDP_FIPSMode";
            public static readonly string FreeRDP_FastPathInput = "FreeRDP_FastPathInput";
            public static readonly string FreeRDP_FastPathOutput = "FreeRDP_FastPathOutput";
            public static readonly string FreeRDP_ForceEncryptedCsPdu = "FreeRDP_ForceEncryptedCsPdu";
            public static readonly string FreeRDP_ForceMultimon = "FreeRDP_ForceMultimon";
            public static readonly string FreeRDP_FrameMarkerCommandEnabled = "FreeRDP_FrameMarkerCommandEnabled";
            public static readonly string FreeRDP_Fullscreen = "FreeRDP_Fullscreen";
            /// <summary>
            /// Gateway keys appear in three blocks: eleven here, four in the third
            /// (AcceptedCertLength, CredentialsSource, Port, UsageMethod) and twenty-three in the
            /// fourth, from FreeRDP_GatewayAcceptedCert to FreeRDP_GatewayUsername.
            /// FreeRDP_GatewayAvdUseTenantid ends in lowercase id, like
            /// FreeRDP_GatewayAvdAadtenantid but unlike FreeRDP_GatewayAvdClientID, and the literal
            /// must keep that casing.
            /// </summary>
            public static readonly string FreeRDP_GatewayArmTransport = "FreeRDP_GatewayArmTransport";
            public static readonly string FreeRDP_GatewayAvdUseTenantid = "FreeRDP_GatewayAvdUseTenantid";
            public static readonly string FreeRDP_GatewayBypassLocal = "FreeRDP_GatewayBypassLocal";
            public static readonly string FreeRDP_GatewayEnabled = "FreeRDP_GatewayEnabled";
            public static readonly string FreeRDP_GatewayHttpExtAuthSspiNtlm = "FreeRDP_GatewayHttpExtAuthSspiNtlm";
            public static readonly string FreeRDP_GatewayHttpTransport = "FreeRDP_GatewayHttpTransport";
            public static readonly string FreeRDP_GatewayHttpUseWebsockets = "FreeRDP_GatewayHttpUseWebsockets";
            public static readonly string FreeRDP_GatewayIgnoreRedirectionPolicy = "FreeRDP_GatewayIgnoreRedirectionPolicy";
            public static readonly string FreeRDP_GatewayRpcTransport = "FreeRDP_GatewayRpcTransport";
            public static readonly string FreeRDP_GatewayUdpTransport = "FreeRDP_GatewayUdpTransport";
            public static readonly string FreeRDP_GatewayUseSameCredentials = "FreeRDP_GatewayUseSameCredentials";
            /// <summary>
            /// Letter case inside a key is significant. FreeRDP_GfxAVC444v2 ends in lowercase v2,
            /// while FreeRDP_GfxProgressiveV2 and FreeRDP_SupportEdgeActionV2 use a capital V.
            /// Under C# ordinal comparison "FreeRDP_GfxAVC444V2" is a different string, so take
            /// keys from the fields rather than retyping them. FreeRDP_GfxCapsFilter, the only Gfx
            /// key outside this block, sits in the third.
            /// </summary>
            public static readonly string FreeRDP_GfxAVC444 = "FreeRDP_GfxAVC444";
            public static readonly string FreeRDP_GfxAVC444v2 = "FreeRDP_GfxAVC444v2";
            public static readonly string FreeRDP_GfxH264 = "FreeRDP_GfxH264";
            public static readonly string FreeRDP_GfxPlanar = "FreeRDP_GfxPlanar";
            public static readonly string FreeRDP_GfxProgressive = "FreeRDP_GfxProgressive";
            public static readonly string FreeRDP_GfxProgressiveV2 = "FreeRDP_GfxProgressiveV2";
            public static readonly string FreeRDP_GfxSendQoeAck = "FreeRDP_GfxSendQoeAck";
            public static readonly string FreeRDP_GfxSmallCache = "FreeRDP_GfxSmallCache";
            public static readonly string FreeRDP_GfxSuspendFrameAck = "FreeRDP_GfxSuspendFrameAck";
            public static readonly string FreeRDP_GfxThinClient = "FreeRDP_GfxThinClient";
            public static readonly string FreeRDP_GrabKeyboard = "FreeRDP_GrabKeyboard";
            public static readonly string FreeRDP_GrabMouse = "FreeRDP_GrabMouse";
            public static readonly string FreeRDP_HasExtendedMouseEvent = "FreeRDP_HasExtendedMouseEvent";
            public static readonly string FreeRDP_HasHorizontalWheel = "FreeRDP_HasHorizontalWheel";
            public static readonly string FreeRDP_HasMonitorAttributes = "FreeRDP_HasMonitorAttributes";
            public static readonly string FreeRDP_HasQoeEvent = "FreeRDP_HasQoeEvent";
            public static readonly string FreeRDP_HasRelativeMouseEvent = "FreeRDP_HasRelativeMouseEvent";
            public static readonly string FreeRDP_HiDefRemoteApp = "FreeRDP_HiDefRemoteApp";
            public static readonly string FreeRDP_IPv6Enabled = "FreeRDP_IPv6Enabled";
            public static readonly string FreeRDP_IgnoreCertificate = "FreeRDP_IgnoreCertificate";
            public static readonly string FreeRDP_IgnoreInvalidDevices = "FreeRDP_IgnoreInvalidDevices";
            /// <summary>
            /// Several codec names come as a key here and a same-stem Id key in the third block:
            /// FreeRDP_JpegCodec with FreeRDP_JpegCodecId, FreeRDP_NSCodec with FreeRDP_NSCodecId,
            /// and FreeRDP_RemoteFxCodec with FreeRDP_RemoteFxCodecId. FreeRDP_BitmapCacheV3CodecId
            /// has no such partner. A new codec key may therefore need an entry in both blocks.
            /// </summary>
            public static readonly string FreeRDP_JpegCodec = "FreeRDP_JpegCodec";
            public static readonly string FreeRDP_KerberosRdgIsProxy = "FreeRDP_KerberosRdgIsProxy";
            public static readonly string FreeRDP_ListMonitors = "FreeRDP_ListMonitors";
            public static readonly string FreeRDP_LocalConnection = "FreeRDP_LocalConnection";
            public static readonly string FreeRDP_LogonErrors = "FreeRDP_LogonErrors";
            public static readonly string FreeRDP_LogonNotify = "FreeRDP_LogonNotify";
            public static readonly string FreeRDP_LongCredentialsSupported = "FreeRDP_LongCredentialsSupported";
            public static readonly string FreeRDP_LyncRdpMode = "FreeRDP_LyncRdpMode";
            public static readonly string FreeRDP_MaximizeShell = "FreeRDP_MaximizeShell";
            public static readonly string FreeRDP_MouseAttached = "FreeRDP_MouseAttached";
            public static readonly string FreeRDP_MouseHasWheel = "FreeRDP_MouseHasWheel";
            public static readonly string FreeRDP_MouseMotion = "FreeRDP_MouseMotion";
            public static readonly string FreeRDP_MouseUseRelativeMove = "FreeRDP_MouseUseRelativeMove";
            public static readonly string FreeRDP_MstscCookieMode = "FreeRDP_MstscCookieMode";
            public static readonly string FreeRDP_MultiTouchGestures = "FreeRDP_MultiTouchGestures";
            public static readonly string FreeRDP_MultiTouchInput = "FreeRDP_MultiTouchInput";
            public static readonly string FreeRDP_NSCodec = "FreeRDP_NSCodec";
            public static readonly string FreeRDP_NSCodecAllowDynamicColorFidelity = "FreeRDP_NSCodecAllowDynamicColorFidelity";
            public static readonly string FreeRDP_NSCodecAllowSubsampling = "FreeRDP_NSCodecAllowSubsampling";
            /// <summary>
            /// Keys ending in Security are scattered through this block: Aad, Ext, Nla, Rdp, Rdstls
            /// and Tls, with FreeRDP_NegotiateSecurityLayer and FreeRDP_UseRdpSecurityLayer also
            /// naming a layer. The third block holds FreeRDP_RequestedProtocols,
            /// FreeRDP_SelectedProtocol, FreeRDP_NegotiationFlags and FreeRDP_TlsSecLevel. The
            /// second holds FreeRDP_TLSMaxVersion and FreeRDP_TLSMinVersion, whose capital TLS
            /// differs from the Tls of the others.
            /// </summary>
            public static readonly string FreeRDP_NegotiateSecurityLayer = "FreeRDP_NegotiateSecurityLayer";
            public static readonly string FreeRDP_NetworkAutoDetect = "FreeRDP_NetworkAutoDetect";
            public static readonly string FreeRDP_NlaSecurity = "FreeRDP_NlaSecurity";
            public static readonly string FreeRDP_NoBitmapCompressionHeader = "FreeRDP_NoBitmapCompressionHeader";
            public static readonly string FreeRDP_OldLicenseBehaviour = "FreeRDP_OldLicenseBehaviour";
            /// <summary>
            /// Five keys share the Password stem: FreeRDP_PasswordIsSmartcardPin here,
            /// FreeRDP_Password51Length in the third block, FreeRDP_Password and
            /// FreeRDP_PasswordHash in the fourth, and FreeRDP_Password51 in the fifth. Gateway,
            /// Proxy, Redirection and RemoteAssistance variants add more. Every field holds only
            /// the key text; no credential value is stored in this class.
            /// </summary>
            public static readonly string FreeRDP_PasswordIsSmartcardPin = "FreeRDP_PasswordIsSmartcardPin";
            public static readonly string FreeRDP_PercentScreenUseHeight = "FreeRDP_PercentScreenUseHeight";
            public static readonly string FreeRDP_PercentScreenUseWidth = "FreeRDP_PercentScreenUseWidth";
            public static readonly string FreeRDP_PlayRemoteFx = "FreeRDP_PlayRemoteFx";
            public static readonly string FreeRDP_PreferIPv6OverIPv4 = "FreeRDP_PreferIPv6OverIPv4";
            public static readonly string FreeRDP_PrintReconnectCookie = "FreeRDP_PrintReconnectCookie";
            public static readonly string FreeRDP_PromptForCredentials = "FreeRDP_PromptForCredentials";
            public static readonly string FreeRDP_RdpSecurity = "FreeRDP_RdpSecurity";
            public static readonly string FreeRDP_RdstlsSecurity = "FreeRDP_RdstlsSecurity";
            /// <summary>
            /// The Redirect prefix of these eight keys is distinct from Redirection, which heads
            /// keys in the third, fourth and fifth blocks, and from FreeRDP_RedirectedSessionId.
            /// FreeRDP_DeviceRedirection and FreeRDP_GatewayIgnoreRedirectionPolicy carry the word
            /// mid-name, and FreeRDP_DrivesToRedirect in the fourth block ends with it. A prefix
            /// search on Redirect finds only some of them.
            /// </summary>
            public static readonly string FreeRDP_RedirectClipboard = "FreeRDP_RedirectClipboard";
            public static readonly string FreeRDP_RedirectDrives = "FreeRDP_RedirectDrives";
            public static readonly string FreeRDP_RedirectHomeDrive = "FreeRDP_RedirectHomeDrive";
            public static readonly string FreeRDP_RedirectParallelPorts = "FreeRDP_RedirectParallelPorts"; 
            public static readonly string FreeRDP_RedirectPrinters = "FreeRDP_RedirectPrinters";
            public static readonly string FreeRDP_RedirectSerialPorts = "FreeRDP_RedirectSerialPorts";
            /// <summary>
            /// FreeRDP_RedirectSmartCards capitalises the C of Cards, while
            /// FreeRDP_SmartcardEmulation, FreeRDP_SmartcardLogon, FreeRDP_SmartcardCertificate and
            /// FreeRDP_SmartcardPrivateKey write Smartcard as one word. A key built by joining
            /// Redirect to another key's stem would not match, so keys must be taken whole from
            /// their fields.
            /// </summary>
            public static readonly string FreeRDP_RedirectSmartCards = "FreeRDP_RedirectSmartCards"; 
            public static readonly string FreeRDP_RedirectWebAuthN = "FreeRDP_RedirectWebAuthN";
            public static readonly string FreeRDP_RefreshRect = "FreeRDP_RefreshRect";
            public static readonly string FreeRDP_RemdeskVirtualChannel = "FreeRDP_RemdeskVirtualChannel";
            public static readonly string FreeRDP_RemoteAppLanguageBarSupported = "FreeRDP_RemoteAppLanguageBarSupported";
            /// <summary>
            /// FreeRDP_RemoteApplicationMode is the only RemoteApplication key in this block. The
            /// third holds four more (ExpandCmdLine, ExpandWorkingDir, SupportLevel, SupportMask),
            /// and the fourth holds seven, from CmdLine to WorkingDir.
            /// FreeRDP_RemoteAppLanguageBarSupported sorts first because capital L (0x4C) comes
            /// before lowercase l (0x6C).
            /// </summary>
            public static readonly string FreeRDP_RemoteApplicationMode = "FreeRDP_RemoteApplicationMode";
            public static readonly string FreeRDP_RemoteAssistanceMode = "FreeRDP_RemoteAssistanceMode";
            public static readonly string FreeRDP_RemoteAssistanceRequestControl = "FreeRDP_RemoteAssistanceRequestControl";
            public static readonly string FreeRDP_RemoteConsoleAudio = "FreeRDP_RemoteConsoleAudio";
            public static readonly string FreeRDP_RemoteCredentialGuard = "FreeRDP_RemoteCredentialGuard";
            /// <summary>
            /// RemoteFx names span three blocks. This one has FreeRDP_DumpRemoteFx,
            /// FreeRDP_PlayRemoteFx and these three. The third has FreeRDP_RemoteFxCaptureFlags,
            /// FreeRDP_RemoteFxCodecId, FreeRDP_RemoteFxCodecMode and FreeRDP_RemoteFxRlgrMode, and
            /// the fourth has FreeRDP_DumpRemoteFxFile and FreeRDP_PlayRemoteFxFile, which extend
            /// the Dump and Play keys of this block by File.
            /// </summary>
            public static readonly string FreeRDP_RemoteFxCodec = "FreeRDP_RemoteFxCodec";
            public static readonly string FreeRDP_RemoteFxImageCodec = "FreeRDP_RemoteFxImageCodec";
            public static readonly string FreeRDP_RemoteFxOnly = "FreeRDP_RemoteFxOnly";
            public static readonly string FreeRDP_RestrictedAdminModeRequired = "FreeRDP_RestrictedAdminModeRequired";
            public static readonly string FreeRDP_RestrictedAdminModeSupported = "FreeRDP_RestrictedAdminModeSupported";
            public static readonly string FreeRDP_SaltedChecksum = "FreeRDP_SaltedChecksum";
            public static readonly string FreeRDP_SendPreconnectionPdu = "FreeRDP_SendPreconnectionPdu";
            public static readonly string FreeRDP_ServerLicenseRequired = "FreeRDP_ServerLicenseRequired";
            public static readonly string FreeRDP_ServerMode = "FreeRDP_ServerMode";
            public static readonly string FreeRDP_SmartSizing = "FreeRDP_SmartSizing";
            public static readonly string FreeRDP_SmartcardEmulation = "FreeRDP_SmartcardEmulation";
            public static readonly string FreeRDP_SmartcardLogon = "FreeRDP_SmartcardLogon";
            public static readonly string FreeRDP_SoftwareGdi = "FreeRDP_SoftwareGdi";
            public static readonly string FreeRDP_SoundBeepsEnabled = "FreeRDP_SoundBeepsEnabled";
            /// <summary>
            /// Seventeen keys start with Support. Ordinal order puts FreeRDP_SupportSSHAgentChannel
            /// before FreeRDP_SupportSkipChannelJoin because the second capital S (0x53) sorts
            /// below k (0x6B). FreeRDP_SupportedColorDepths in the second block and
            /// FreeRDP_SurfaceCommandsSupported in the third share the word but not the prefix.
            /// </summary>
            public static readonly string FreeRDP_SpanMonitors = "FreeRDP_SpanMonitors";
            public static readonly string FreeRDP_SupportAsymetricKeys = "FreeRDP_SupportAsymetricKeys";
            public static readonly string FreeRDP_SupportDisplayControl = "FreeRDP_SupportDisplayControl";
            public static readonly string FreeRDP_SupportDynamicChannels = "FreeRDP_SupportDynamicChannels";
            public static readonly string FreeRDP_SupportDynamicTimeZone = "FreeRDP_SupportDynamicTimeZone";
            public static readonly string FreeRDP_SupportEchoChannel = "FreeRDP_SupportEchoChannel";
            public static readonly string FreeRDP_SupportEdgeActionV1 = "FreeRDP_SupportEdgeActionV1";
            public static readonly string FreeRDP_SupportEdgeActionV2 = "FreeRDP_SupportEdgeActionV2";
            public static readonly string FreeRDP_SupportErrorInfoPdu = "FreeRDP_SupportErrorInfoPdu";
            public static readonly string FreeRDP_SupportGeometryTracking = "FreeRDP_SupportGeometryTracking";
            public static readonly string FreeRDP_SupportGraphicsPipeline = "FreeRDP_SupportGraphicsPipeline";
            public static readonly string FreeRDP_SupportHeartbeatPdu = "FreeRDP_SupportHeartbeatPdu";
            public static readonly string FreeRDP_SupportMonitorLayoutPdu = "FreeRDP_SupportMonitorLayoutPdu";
            public static readonly string FreeRDP_SupportMultitransport = "FreeRDP_SupportMultitransport";
            public static readonly string FreeRDP_SupportSSHAgentChannel = "FreeRDP_SupportSSHAgentChannel";
            public static readonly string FreeRDP_SupportSkipChannelJoin = "FreeRDP_SupportSkipChannelJoin";
            public static readonly string FreeRDP_SupportStatusInfoPdu = "FreeRDP_SupportStatusInfoPdu";
            public static readonly string FreeRDP_SupportVideoOptimized = "FreeRDP_SupportVideoOptimized";
            public static readonly string FreeRDP_SuppressOutput = "FreeRDP_SuppressOutput";
            public static readonly string FreeRDP_SurfaceCommandsEnabled = "FreeRDP_SurfaceCommandsEnabled";
            public static readonly string FreeRDP_SurfaceFrameMarkerEnabled = "FreeRDP_SurfaceFrameMarkerEnabled";
            public static readonly string FreeRDP_SuspendInput = "FreeRDP_SuspendInput";
            public static readonly string FreeRDP_SynchronousDynamicChannels  = "FreeRDP_SynchronousDynamicChannels";
            public static readonly string FreeRDP_SynchronousStaticChannels = "FreeRDP_SynchronousStaticChannels";
            public static readonly string FreeRDP_TcpKeepAlive = "FreeRDP_TcpKeepAlive";
            public static readonly string FreeRDP_TlsSecurity = "FreeRDP_TlsSecurity";
            public static readonly string FreeRDP_ToggleFullscreen = "FreeRDP_ToggleFullscreen";
            /// <summary>
            /// FreeRDP_TransportDump is a prefix of FreeRDP_TransportDumpReplay, which is a prefix
            /// of FreeRDP_TransportDumpReplayNodelay, so ordinal order lists them shortest first.
            /// FreeRDP_TransportDumpFile in the fourth block extends the same stem. The lowercase d
            /// of Nodelay is part of the key.
            /// </summary>
            public static readonly string FreeRDP_TransportDump = "FreeRDP_TransportDump";
            public static readonly string FreeRDP_TransportDumpReplay = "FreeRDP_TransportDumpReplay";
            public static readonly string FreeRDP_TransportDumpReplayNodelay = "FreeRDP_TransportDumpReplayNodelay";
            public static readonly string FreeRDP_UnicodeInput = "FreeRDP_UnicodeInput";
            public static readonly string FreeRDP_UnmapButtons = "FreeRDP_UnmapButtons";
            public static readonly string FreeRDP_UseCommonStdioCallbacks = "FreeRDP_UseCommonStdioCallbacks";
            /// <summary>
            /// FreeRDP_UseMultimon and FreeRDP_ForceMultimon use the short form Multimon, while
            /// FreeRDP_ListMonitors, FreeRDP_SpanMonitors and the Monitor keys of the third and
            /// fifth blocks spell Monitor out. A text search for one spelling does not find the
            /// other.
            /// </summary>
            public static readonly string FreeRDP_UseMultimon = "FreeRDP_UseMultimon";
            public static readonly string FreeRDP_UseRdpSecurityLayer = "FreeRDP_UseRdpSecurityLayer";
            public static readonly string FreeRDP_UsingSavedCredentials = "FreeRDP_UsingSavedCredentials";
            public static readonly string FreeRDP_VideoDisable = "FreeRDP_VideoDisable";
            public static readonly string FreeRDP_VmConnectMode = "FreeRDP_VmConnectMode";
            public static readonly string FreeRDP_WaitForOutputBufferFlush = "FreeRDP_WaitForOutputBufferFlush";
            public static readonly string FreeRDP_Workarea = "FreeRDP_Workarea";

            /// <summary>
            /// Second block, thirteen keys, sorted the same way. FreeRDP_TLSMaxVersion and
            /// FreeRDP_TLSMinVersion precede FreeRDP_TextANSICodePage because, after the shared T,
            /// capital L (0x4C) is below lowercase e (0x65).
            /// </summary>
            public static readonly string FreeRDP_CapsGeneralCompressionLevel = "FreeRDP_CapsGeneralCompressionLevel";
            public static readonly string FreeRDP_CapsGeneralCompressionTypes = "FreeRDP_CapsGeneralCompressionTypes";
            public static readonly string FreeRDP_CapsProtocolVersion = "FreeRDP_CapsProtocolVersion";
            public static readonly string FreeRDP_CapsRemoteUnshareFlag = "FreeRDP_CapsRemoteUnshareFlag";
            public static readonly string FreeRDP_CapsUpdateCapabilityFlag = "FreeRDP_CapsUpdateCapabilityFlag";
            public static readonly string FreeRDP_DesktopOrientation = "FreeRDP_DesktopOrientation";
            public static readonly string FreeRDP_OrderSupportFlags = "FreeRDP_OrderSupportFlags";
            public static readonly string FreeRDP_OrderSupportFlagsEx = "FreeRDP_OrderSupportFlagsEx";
            /// <summary>
            /// FreeRDP_ProxyPort stands alone in this block. FreeRDP_ProxyType is in the third, and
            /// FreeRDP_ProxyHostname, FreeRDP_ProxyPassword and FreeRDP_ProxyUsername are in the
            /// fourth. FreeRDP_GatewayPort and FreeRDP_ServerPort, despite the shared Port ending,
            /// are in the third, so Port keys are not all kept together.
            /// </summary>
            public static readonly string FreeRDP_ProxyPort = "FreeRDP_ProxyPort";
            public static readonly string FreeRDP_SupportedColorDepths = "FreeRDP_SupportedColorDepths";
            public static readonly string FreeRDP_TLSMaxVersion = "FreeRDP_TLSMaxVersion";
            public static readonly string FreeRDP_TLSMinVersion = "FreeRDP_TLSMinVersion";
            public static readonly string FreeRDP_TextANSICodePage = "FreeRDP_TextANSICodePage";

            /// <summary>
            /// Third block, sorted up to FreeRDP_VCFlags. Many names here end in Length, Count or
            /// Size and share a stem with a key in the fourth or fifth block, as
            /// FreeRDP_AcceptedCertLength does with FreeRDP_AcceptedCert. This class does not tie
            /// such keys together, so when adding one half of a pair, look for the other by stem.
            /// </summary>
            public static readonly string FreeRDP_AcceptedCertLength = "FreeRDP_AcceptedCertLength";
            public static readonly string FreeRDP_AuthenticationLevel = "FreeRDP_AuthenticationLevel";
            public static readonly string FreeRDP_AutoReconnectMaxRetries = "FreeRDP_AutoReconnectMaxRetries";
            public static readonly string FreeRDP_BitmapCacheV2NumCells = "FreeRDP_BitmapCacheV2NumCells";
            public static readonly string FreeRDP_BitmapCacheV3CodecId = "FreeRDP_BitmapCacheV3CodecId";
            public static readonly string FreeRDP_BitmapCacheVersion = "FreeRDP_BitmapCacheVersion";
            public static readonly string FreeRDP_BrushSupportLevel = "FreeRDP_BrushSupportLevel";
            /// <summary>
            /// FreeRDP_ChannelCount and FreeRDP_ChannelDefArraySize share a stem with
            /// FreeRDP_ChannelDefArray in the fifth block. The same three-key shape recurs for
            /// Device, DynamicChannel, Monitor (as MonitorCount, MonitorDefArraySize and
            /// MonitorDefArray) and StaticChannel. FreeRDP_NumMonitorIds and FreeRDP_MonitorIds
            /// form a pair with the count word in front instead.
            /// </summary>
            public static readonly string FreeRDP_ChannelCount = "FreeRDP_ChannelCount";
            public static readonly string FreeRDP_ChannelDefArraySize = "FreeRDP_ChannelDefArraySize";
            public static readonly string FreeRDP_ClientBuild = "FreeRDP_ClientBuild";
            /// <summary>
            /// FreeRDP_ClientRandomLength and FreeRDP_ServerRandomLength share stems with
            /// FreeRDP_ClientRandom and FreeRDP_ServerRandom in the fifth block, and
            /// FreeRDP_ServerCertificateLength shares one with FreeRDP_ServerCertificate.
            /// FreeRDP_AcceptedCertLength's partner is in the fourth block instead, so the partner
            /// of a Length key may sit in either later block.
            /// </summary>
            public static readonly string FreeRDP_ClientRandomLength = "FreeRDP_ClientRandomLength";
            public static readonly string FreeRDP_ClientSessionId = "FreeRDP_ClientSessionId";
            public static readonly string FreeRDP_ClipboardFeatureMask = "FreeRDP_ClipboardFeatureMask";
            public static readonly string FreeRDP_ClusterInfoFlags = "FreeRDP_ClusterInfoFlags";
            public static readonly string FreeRDP_ColorDepth = "FreeRDP_ColorDepth";
            public static readonly string FreeRDP_ColorPointerCacheSize = "FreeRDP_ColorPointerCacheSize";
            public static readonly string FreeRDP_CompDeskSupportLevel = "FreeRDP_CompDeskSupportLevel";
            public static readonly string FreeRDP_CompressionLevel = "FreeRDP_CompressionLevel";
            public static readonly string FreeRDP_ConnectionType = "FreeRDP_ConnectionType";
            /// <summary>
            /// FreeRDP_CookieMaxLength ends in Length but has no FreeRDP_Cookie partner. The Cookie
            /// names elsewhere are FreeRDP_MstscCookieMode and FreeRDP_PrintReconnectCookie in the
            /// first block, and FreeRDP_ClientAutoReconnectCookie and
            /// FreeRDP_ServerAutoReconnectCookie in the fifth. Not every Length key has a same-stem
            /// partner.
            /// </summary>
            public static readonly string FreeRDP_CookieMaxLength = "FreeRDP_CookieMaxLength";
            /// <summary>
            /// Ordinal order splits the size keys: FreeRDP_DesktopHeight comes first and
            /// FreeRDP_DesktopWidth six names later, after the Physical, Pos and ScaleFactor keys.
            /// FreeRDP_DesktopScaleFactor and FreeRDP_DeviceScaleFactor differ only in Desktop
            /// versus Device, and picking the wrong one still compiles.
            /// </summary>
            public static readonly string FreeRDP_DesktopHeight = "FreeRDP_DesktopHeight";
            public static readonly string FreeRDP_DesktopPhysicalHeight = "FreeRDP_DesktopPhysicalHeight";
            public static readonly string FreeRDP_DesktopPhysicalWidth = "FreeRDP_DesktopPhysicalWidth";
            public static readonly string FreeRDP_DesktopPosX = "FreeRDP_DesktopPosX";
            public static readonly string FreeRDP_DesktopPosY = "FreeRDP_DesktopPosY";
            public static readonly string FreeRDP_DesktopScaleFactor = "FreeRDP_DesktopScaleFactor";
            public static readonly string FreeRDP_DesktopWidth = "FreeRDP_DesktopWidth";
            public static readonly string FreeRDP_DeviceArraySize = "FreeRDP_DeviceArraySize";
            public static readonly string FreeRDP_DeviceCount = "FreeRDP_DeviceCount";
            public static readonly string FreeRDP_DeviceScaleFactor = "FreeRDP_DeviceScaleFactor";
            public static readonly string FreeRDP_DrawNineGridCacheEntries = "FreeRDP_DrawNineGridCacheEntries";
            public static readonly string FreeRDP_DrawNineGridCacheSize = "FreeRDP_DrawNineGridCacheSize";
            public static readonly string FreeRDP_DynamicChannelArraySize = "FreeRDP_DynamicChannelArraySize";
            public static readonly string FreeRDP_DynamicChannelCount = "FreeRDP_DynamicChannelCount";
            public static readonly string FreeRDP_EarlyCapabilityFlags = "FreeRDP_EarlyCapabilityFlags";
            public static readonly string FreeRDP_EncryptionLevel = "FreeRDP_EncryptionLevel";
            public static readonly string FreeRDP_EncryptionMethods = "FreeRDP_EncryptionMethods";
            public static readonly string FreeRDP_ExtEncryptionMethods = "FreeRDP_ExtEncryptionMethods";
            public static readonly string FreeRDP_FakeMouseMotionInterval = "FreeRDP_FakeMouseMotionInterval";
            public static readonly string FreeRDP_Floatbar = "FreeRDP_Floatbar";
            public static readonly string FreeRDP_ForceIPvX = "FreeRDP_ForceIPvX";
            public static readonly string FreeRDP_FrameAcknowledge = "FreeRDP_FrameAcknowledge";
            public static readonly string FreeRDP_GatewayAcceptedCertLength = "FreeRDP_GatewayAcceptedCertLength";
            public static readonly string FreeRDP_GatewayCredentialsSource = "FreeRDP_GatewayCredentialsSource";
            public static readonly string FreeRDP_GatewayPort = "FreeRDP_GatewayPort";
            public static readonly string FreeRDP_GatewayUsageMethod = "FreeRDP_GatewayUsageMethod";
            public static readonly string FreeRDP_GfxCapsFilter = "FreeRDP_GfxCapsFilter";
            public static readonly string FreeRDP_GlyphSupportLevel = "FreeRDP_GlyphSupportLevel";
            public static readonly string FreeRDP_JpegCodecId = "FreeRDP_JpegCodecId";
            public static readonly string FreeRDP_JpegQuality = "FreeRDP_JpegQuality";
            public static readonly string FreeRDP_KeySpec = "FreeRDP_KeySpec";
            public static readonly string FreeRDP_KeyboardCodePage = "FreeRDP_KeyboardCodePage";
            public static readonly string FreeRDP_KeyboardFunctionKey = "FreeRDP_KeyboardFunctionKey";
            public static readonly string FreeRDP_KeyboardHook = "FreeRDP_KeyboardHook";
            public static readonly string FreeRDP_KeyboardLayout = "FreeRDP_KeyboardLayout";
            public static readonly string FreeRDP_KeyboardSubType = "FreeRDP_KeyboardSubType";
            public static readonly string FreeRDP_KeyboardType = "FreeRDP_KeyboardType";
            public static readonly string FreeRDP_LargePointerFlag = "FreeRDP_LargePointerFlag";
            public static readonly string FreeRDP_LoadBalanceInfoLength = "FreeRDP_LoadBalanceInfoLength";
            public static readonly string FreeRDP_MonitorAttributeFlags = "FreeRDP_MonitorAttributeFlags";
            public static readonly string FreeRDP_MonitorCount = "FreeRDP_MonitorCount";
            public static readonly string FreeRDP_MonitorDefArraySize = "FreeRDP_MonitorDefArraySize";
            public static readonly string FreeRDP_MonitorFlags = "FreeRDP_MonitorFlags";
            public static readonly string FreeRDP_MultifragMaxRequestSize = "FreeRDP_MultifragMaxRequestSize";
            public static readonly string FreeRDP_MultitransportFlags = "FreeRDP_MultitransportFlags";
            public static readonly string FreeRDP_NSCodecColorLossLevel = "FreeRDP_NSCodecColorLossLevel";
            public static readonly string FreeRDP_NSCodecId = "FreeRDP_NSCodecId";
            public static readonly string FreeRDP_NegotiationFlags = "FreeRDP_NegotiationFlags";
            public static readonly string FreeRDP_NumMonitorIds = "FreeRDP_NumMonitorIds";
            public static readonly string FreeRDP_OffscreenCacheEntries = "FreeRDP_OffscreenCacheEntries";
            public static readonly string FreeRDP_OffscreenCacheSize = "FreeRDP_OffscreenCacheSize";
            public static readonly string FreeRDP_OffscreenSupportLevel = "FreeRDP_OffscreenSupportLevel";
            public static readonly string FreeRDP_OsMajorType = "FreeRDP_OsMajorType";
            public static readonly string FreeRDP_OsMinorType = "FreeRDP_OsMinorType";
            /// <summary>
            /// FreeRDP_Password51Length shares its stem with FreeRDP_Password51 in the fifth block,
            /// not with FreeRDP_Password in the fourth. The digits are part of the key; in one
            /// sorted list FreeRDP_Password51 would precede FreeRDP_PasswordHash, since '5' (0x35)
            /// is below 'H' (0x48).
            /// </summary>
            public static readonly string FreeRDP_Password51Length = "FreeRDP_Password51Length";
            public static readonly string FreeRDP_PduSource = "FreeRDP_PduSource";
            public static readonly string FreeRDP_PercentScreen = "FreeRDP_PercentScreen";
            public static readonly string FreeRDP_PerformanceFlags = "FreeRDP_PerformanceFlags";
            public static readonly string FreeRDP_PointerCacheSize = "FreeRDP_PointerCacheSize";
            public static readonly string FreeRDP_PreconnectionId = "FreeRDP_PreconnectionId";
            public static readonly string FreeRDP_ProxyType = "FreeRDP_ProxyType";
            public static readonly string FreeRDP_RdpVersion = "FreeRDP_RdpVersion";
            /// <summary>
            /// FreeRDP_ReceivedCapabilitiesSize ends in Size rather than Length and spells
            /// Capabilities. Two of its three same-stem keys in the fifth block spell Capability
            /// instead: FreeRDP_ReceivedCapabilityData and FreeRDP_ReceivedCapabilityDataSizes,
            /// beside FreeRDP_ReceivedCapabilities. A name built by swapping suffixes would match
            /// no field.
            /// </summary>
            public static readonly string FreeRDP_ReceivedCapabilitiesSize = "FreeRDP_ReceivedCapabilitiesSize";
            public static readonly string FreeRDP_RedirectedSessionId = "FreeRDP_RedirectedSessionId";
            /// <summary>
            /// The Redirection Length keys pair by stem with keys in two later blocks.
            /// FreeRDP_RedirectionAcceptedCertLength goes with FreeRDP_RedirectionAcceptedCert in
            /// the fourth. The Guid, Password and TsvUrl Length keys go with
            /// FreeRDP_RedirectionGuid, FreeRDP_RedirectionPassword and FreeRDP_RedirectionTsvUrl
            /// in the fifth. FreeRDP_RedirectedSessionId sorts just before them because 'e' (0x65)
            /// is below 'i' (0x69).
            /// </summary>
            public static readonly string FreeRDP_RedirectionAcceptedCertLength = "FreeRDP_RedirectionAcceptedCertLength";
            public static readonly string FreeRDP_RedirectionFlags = "FreeRDP_RedirectionFlags";
            public static readonly string FreeRDP_RedirectionGuidLength = "FreeRDP_RedirectionGuidLength";
            public static readonly string FreeRDP_RedirectionPasswordLength = "FreeRDP_RedirectionPasswordLength";
            public static readonly string FreeRDP_RedirectionPreferType = "FreeRDP_RedirectionPreferType";
            public static readonly string FreeRDP_RedirectionTsvUrlLength = "FreeRDP_RedirectionTsvUrlLength";
            public static readonly string FreeRDP_RemoteAppNumIconCacheEntries = "FreeRDP_RemoteAppNumIconCacheEntries";
            public static readonly string FreeRDP_RemoteAppNumIconCaches = "FreeRDP_RemoteAppNumIconCaches";
            public static readonly string FreeRDP_RemoteApplicationExpandCmdLine = "FreeRDP_RemoteApplicationExpandCmdLine";
            public static readonly string FreeRDP_RemoteApplicationExpandWorkingDir = "FreeRDP_RemoteApplicationExpandWorkingDir";
            public static readonly string FreeRDP_RemoteApplicationSupportLevel = "FreeRDP_RemoteApplicationSupportLevel";
            public static readonly string FreeRDP_RemoteApplicationSupportMask = "FreeRDP_RemoteApplicationSupportMask";
            public static readonly string FreeRDP_RemoteFxCaptureFlags = "FreeRDP_RemoteFxCaptureFlags";
            public static readonly string FreeRDP_RemoteFxCodecId = "FreeRDP_RemoteFxCodecId";
            public static readonly string FreeRDP_RemoteFxCodecMode = "FreeRDP_RemoteFxCodecMode";
            public static readonly string FreeRDP_RemoteFxRlgrMode = "FreeRDP_RemoteFxRlgrMode";
            public static readonly string FreeRDP_RemoteWndSupportLevel = "FreeRDP_RemoteWndSupportLevel";
            public static readonly string FreeRDP_RequestedProtocols = "FreeRDP_RequestedProtocols";
            public static readonly string FreeRDP_SelectedProtocol = "FreeRDP_SelectedProtocol";
            /// <summary>
            /// FreeRDP_ServerLicenseProductIssuersCount goes with
            /// FreeRDP_ServerLicenseProductIssuers in the fifth block. The ServerLicense stem also
            /// heads FreeRDP_ServerLicenseProductVersion here, FreeRDP_ServerLicenseCompanyName and
            /// FreeRDP_ServerLicenseProductName in the fourth, and FreeRDP_ServerLicenseRequired in
            /// the first.
            /// </summary>
            public static readonly string FreeRDP_ServerCertificateLength = "FreeRDP_ServerCertificateLength";
            public static readonly string FreeRDP_ServerLicenseProductIssuersCount = "FreeRDP_ServerLicenseProductIssuersCount";
            public static readonly string FreeRDP_ServerLicenseProductVersion = "FreeRDP_ServerLicenseProductVersion";
            public static readonly string FreeRDP_ServerPort = "FreeRDP_ServerPort";
            public static readonly string FreeRDP_ServerRandomLength = "FreeRDP_ServerRandomLength";
            public static readonly string FreeRDP_ShareId = "FreeRDP_ShareId";
            public static readonly string FreeRDP_SmartSizingHeight = "FreeRDP_SmartSizingHeight";
            public static readonly string FreeRDP_SmartSizingWidth = "FreeRDP_SmartSizingWidth";
            public static readonly string FreeRDP_StaticChannelArraySize = "FreeRDP_StaticChannelArraySize";
            public static readonly string FreeRDP_StaticChannelCount = "FreeRDP_StaticChannelCount";
            public static readonly string FreeRDP_SurfaceCommandsSupported = "FreeRDP_SurfaceCommandsSupported";
            /// <summary>
            /// FreeRDP_TargetNetAddressCount goes with FreeRDP_TargetNetAddresses and
            /// FreeRDP_TargetNetPorts in the fifth block. FreeRDP_TargetNetAddress in the fourth
            /// differs from FreeRDP_TargetNetAddresses only by the final es. Either field compiles
            /// wherever a key is expected, so the choice has to be made by exact name.
            /// </summary>
            public static readonly string FreeRDP_TargetNetAddressCount = "FreeRDP_TargetNetAddressCount";
            /// <summary>
            /// The Tcp keys follow ordinal order, Ack before Connect before KeepAlive.
            /// FreeRDP_TcpKeepAliveDelay, FreeRDP_TcpKeepAliveInterval and
            /// FreeRDP_TcpKeepAliveRetries extend FreeRDP_TcpKeepAlive from the first block, so a
            /// search for that key's text returns all four.
            /// </summary>
            public static readonly string FreeRDP_TcpAckTimeout = "FreeRDP_TcpAckTimeout";
            public static readonly string FreeRDP_TcpConnectTimeout = "FreeRDP_TcpConnectTimeout";
            public static readonly string FreeRDP_TcpKeepAliveDelay = "FreeRDP_TcpKeepAliveDelay";
            public static readonly string FreeRDP_TcpKeepAliveInterval = "FreeRDP_TcpKeepAliveInterval";
            public static readonly string FreeRDP_TcpKeepAliveRetries = "FreeRDP_TcpKeepAliveRetries";
            public static readonly string FreeRDP_ThreadingFlags = "FreeRDP_ThreadingFlags";
            public static readonly string FreeRDP_TlsSecLevel = "FreeRDP_TlsSecLevel";
            public static readonly string FreeRDP_VCChunkSize = "FreeRDP_VCChunkSize";
            public static readonly string FreeRDP_VCFlags = "FreeRDP_VCFlags";
            /// <summary>
            /// From here to the end of the block the names are no longer sorted. The two
            /// MonitorLocalShift keys and FreeRDP_MonitorOverrideFlags would fall among the Monitor
            /// keys above, and FreeRDP_ParentWindowId before FreeRDP_Password51Length. Nothing in
            /// this class relies on order, so find these keys by searching their names, not by
            /// expected position.
            /// </summary>
            public static readonly string FreeRDP_MonitorLocalShiftX = "FreeRDP_MonitorLocalShiftX";
            public static readonly string FreeRDP_MonitorLocalShiftY = "FreeRDP_MonitorLocalShiftY";
            public static readonly string FreeRDP_XPan = "FreeRDP_XPan";
            public static readonly string FreeRDP_YPan = "FreeRDP_YPan";
            public static readonly string FreeRDP_MonitorOverrideFlags = "FreeRDP_MonitorOverrideFlags";
            public static readonly string FreeRDP_ParentWindowId = "FreeRDP_ParentWindowId";

            /// <summary>
            /// Fourth block, fully sorted. Five keys here end in Hostname (Aad Server, Client,
            /// Gateway, Proxy, Server), and four end in Username (plain, Gateway, Proxy,
            /// Redirection). Each is a separate key, and swapping one field for its neighbour
            /// compiles without complaint.
            /// </summary>
            public static readonly string FreeRDP_AadServerHostname = "FreeRDP_AadServerHostname";
            public static readonly string FreeRDP_AcceptedCert = "FreeRDP_AcceptedCert";
            public static readonly string FreeRDP_ActionScript = "FreeRDP_ActionScript";
            public static readonly string FreeRDP_AllowedTlsCiphers = "FreeRDP_AllowedTlsCiphers";
            public static readonly string FreeRDP_AlternateShell = "FreeRDP_AlternateShell";
            public static readonly string FreeRDP_AssistanceFile = "FreeRDP_AssistanceFile";
            public static readonly string FreeRDP_AuthenticationPackageList = "FreeRDP_AuthenticationPackageList";
            public static readonly string FreeRDP_AuthenticationServiceClass = "FreeRDP_AuthenticationServiceClass";
            public static readonly string FreeRDP_BitmapCachePersistFile = "FreeRDP_BitmapCachePersistFile";
            public static readonly string FreeRDP_CardName = "FreeRDP_CardName";
            /// <summary>
            /// FreeRDP_CertificateAcceptedFingerprints reverses the word order of
            /// FreeRDP_AcceptedCert and spells Certificate out, so a search for AcceptedCert does
            /// not find it. A search for Accepted finds both, along with the Gateway and
            /// Redirection variants.
            /// </summary>
            public static readonly string FreeRDP_CertificateAcceptedFingerprints = "FreeRDP_CertificateAcceptedFingerprints";
            public static readonly string FreeRDP_CertificateName = "FreeRDP_CertificateName";
            public static readonly string FreeRDP_ClientAddress = "FreeRDP_ClientAddress";
            public static readonly string FreeRDP_ClientDir = "FreeRDP_ClientDir";
            public static readonly string FreeRDP_ClientHostname = "FreeRDP_ClientHostname";
            public static readonly string FreeRDP_ClientProductId = "FreeRDP_ClientProductId";
            public static readonly string FreeRDP_ClipboardUseSelection = "FreeRDP_ClipboardUseSelection";
            public static readonly string FreeRDP_ComputerName = "FreeRDP_ComputerName";
            public static readonly string FreeRDP_ConfigPath = "FreeRDP_ConfigPath";
            public static readonly string FreeRDP_ConnectionFile = "FreeRDP_ConnectionFile";
            public static readonly string FreeRDP_ContainerName = "FreeRDP_ContainerName";
            public static readonly string FreeRDP_CspName = "FreeRDP_CspName";
            public static readonly string FreeRDP_CurrentPath = "FreeRDP_CurrentPath";
            public static readonly string FreeRDP_Domain = "FreeRDP_Domain";
            public static readonly string FreeRDP_DrivesToRedirect = "FreeRDP_DrivesToRedirect";
            public static readonly string FreeRDP_DumpRemoteFxFile = "FreeRDP_DumpRemoteFxFile";
            public static readonly string FreeRDP_DynamicDSTTimeZoneKeyName = "FreeRDP_DynamicDSTTimeZoneKeyName";
            public static readonly string FreeRDP_GatewayAcceptedCert = "FreeRDP_GatewayAcceptedCert";
            public static readonly string FreeRDP_GatewayAccessToken = "FreeRDP_GatewayAccessToken";
            /// <summary>
            /// The GatewayAvd keys mix capitalisation. Aadtenantid, Activityhint, Armpath,
            /// Diagnosticserviceurl and Hubdiscoverygeourl run words together in lowercase,
            /// FreeRDP_GatewayAvdClientID ends in capital ID, and FreeRDP_GatewayAvdWvdEndpointPool
            /// capitalises each word. The literals must keep these forms exactly.
            /// </summary>
            public static readonly string FreeRDP_GatewayAvdAadtenantid = "FreeRDP_GatewayAvdAadtenantid";
            public static readonly string FreeRDP_GatewayAvdAccessAadFormat = "FreeRDP_GatewayAvdAccessAadFormat";
            public static readonly string FreeRDP_GatewayAvdAccessTokenFormat = "FreeRDP_GatewayAvdAccessTokenFormat";
            public static readonly string FreeRDP_GatewayAvdActivityhint = "FreeRDP_GatewayAvdActivityhint";
            public static readonly string FreeRDP_GatewayAvdArmpath = "FreeRDP_GatewayAvdArmpath";
            public static readonly string FreeRDP_GatewayAvdClientID = "FreeRDP_GatewayAvdClientID";
            public static readonly string FreeRDP_GatewayAvdDiagnosticserviceurl = "FreeRDP_GatewayAvdDiagnosticserviceurl";
            public static readonly string FreeRDP_GatewayAvdGeo = "FreeRDP_GatewayAvdGeo";
            public static readonly string FreeRDP_GatewayAvdHubdiscoverygeourl = "FreeRDP_GatewayAvdHubdiscoverygeourl";
            public static readonly string FreeRDP_GatewayAvdScope = "FreeRDP_GatewayAvdScope";
            public static readonly string FreeRDP_GatewayAvdWvdEndpointPool = "FreeRDP_GatewayAvdWvdEndpointPool";
            public static readonly string FreeRDP_GatewayAzureActiveDirectory = "FreeRDP_GatewayAzureActiveDirectory";
            public static readonly string FreeRDP_GatewayDomain = "FreeRDP_GatewayDomain";
            public static readonly string FreeRDP_GatewayHostname = "FreeRDP_GatewayHostname";
            public static readonly string FreeRDP_GatewayHttpExtAuthBearer = "FreeRDP_GatewayHttpExtAuthBearer";
            public static readonly string FreeRDP_GatewayHttpMsUserAgent = "FreeRDP_GatewayHttpMsUserAgent";
            public static readonly string FreeRDP_GatewayHttpReferer = "FreeRDP_GatewayHttpReferer";
            public static readonly string FreeRDP_GatewayHttpUserAgent = "FreeRDP_GatewayHttpUserAgent";
            public static readonly string FreeRDP_GatewayPassword = "FreeRDP_GatewayPassword";
            public static readonly string FreeRDP_GatewayUrl = "FreeRDP_GatewayUrl";
            public static readonly string FreeRDP_GatewayUsername = "FreeRDP_GatewayUsername";
            public static readonly string FreeRDP_HomePath = "FreeRDP_HomePath";
            public static readonly string FreeRDP_ImeFileName = "FreeRDP_ImeFileName";
            /// <summary>
            /// Eight Kerberos keys sit together here in ordinal order; FreeRDP_KerberosRdgIsProxy
            /// in the first block is the ninth. FreeRDP_KerberosLifeTime,
            /// FreeRDP_KerberosRenewableLifeTime and FreeRDP_KerberosStartTime keep a capital T in
            /// Time, while FreeRDP_KerberosKeytab writes tab in lowercase.
            /// </summary>
            public static readonly string FreeRDP_KerberosArmor = "FreeRDP_KerberosArmor";
            public static readonly string FreeRDP_KerberosCache = "FreeRDP_KerberosCache";
            public static readonly string FreeRDP_KerberosKdcUrl = "FreeRDP_KerberosKdcUrl";
            public static readonly string FreeRDP_KerberosKeytab = "FreeRDP_KerberosKeytab";
            public static readonly string FreeRDP_KerberosLifeTime = "FreeRDP_KerberosLifeTime";
            public static readonly string FreeRDP_KerberosRealm = "FreeRDP_KerberosRealm";
            public static readonly string FreeRDP_KerberosRenewableLifeTime = "FreeRDP_KerberosRenewableLifeTime";
            public static readonly string FreeRDP_KerberosStartTime = "FreeRDP_KerberosStartTime";
            public static readonly string FreeRDP_KeyboardPipeName = "FreeRDP_KeyboardPipeName";
            public static readonly string FreeRDP_KeyboardRemappingList = "FreeRDP_KeyboardRemappingList";
            public static readonly string FreeRDP_NtlmSamFile = "FreeRDP_NtlmSamFile";
            public static readonly string FreeRDP_Password = "FreeRDP_Password";
            public static readonly string FreeRDP_PasswordHash = "FreeRDP_PasswordHash";
            public static readonly string FreeRDP_Pkcs11Module = "FreeRDP_Pkcs11Module";
            public static readonly string FreeRDP_PkinitAnchors = "FreeRDP_PkinitAnchors";
            public static readonly string FreeRDP_PlayRemoteFxFile = "FreeRDP_PlayRemoteFxFile";
            public static readonly string FreeRDP_PreconnectionBlob = "FreeRDP_PreconnectionBlob";
            public static readonly string FreeRDP_ProxyHostname = "FreeRDP_ProxyHostname";
            public static readonly string FreeRDP_ProxyPassword = "FreeRDP_ProxyPassword";
            public static readonly string FreeRDP_ProxyUsername = "FreeRDP_ProxyUsername";
            public static readonly string FreeRDP_RDP2TCPArgs = "FreeRDP_RDP2TCPArgs";
            public static readonly string FreeRDP_ReaderName = "FreeRDP_ReaderName";
            public static readonly string FreeRDP_RedirectionAcceptedCert = "FreeRDP_RedirectionAcceptedCert";
            public static readonly string FreeRDP_RedirectionDomain = "FreeRDP_RedirectionDomain";
            public static readonly string FreeRDP_RedirectionTargetFQDN = "FreeRDP_RedirectionTargetFQDN";
            public static readonly string FreeRDP_RedirectionTargetNetBiosName = "FreeRDP_RedirectionTargetNetBiosName";
            public static readonly string FreeRDP_RedirectionUsername = "FreeRDP_RedirectionUsername";
            public static readonly string FreeRDP_RemoteApplicationCmdLine = "FreeRDP_RemoteApplicationCmdLine";
            public static readonly string FreeRDP_RemoteApplicationFile = "FreeRDP_RemoteApplicationFile";
            public static readonly string FreeRDP_RemoteApplicationGuid = "FreeRDP_RemoteApplicationGuid";
            public static readonly string FreeRDP_RemoteApplicationIcon = "FreeRDP_RemoteApplicationIcon";
            public static readonly string FreeRDP_RemoteApplicationName = "FreeRDP_RemoteApplicationName";
            public static readonly string FreeRDP_RemoteApplicationProgram = "FreeRDP_RemoteApplicationProgram";
            public static readonly string FreeRDP_RemoteApplicationWorkingDir = "FreeRDP_RemoteApplicationWorkingDir";
            /// <summary>
            /// These four RemoteAssistance keys join FreeRDP_RemoteAssistanceMode and
            /// FreeRDP_RemoteAssistanceRequestControl in the first block. FreeRDP_AssistanceFile
            /// near the top of this block has the word without the Remote prefix.
            /// FreeRDP_RemoteAssistancePassStub precedes FreeRDP_RemoteAssistancePassword because
            /// capital S (0x53) is below lowercase w (0x77).
            /// </summary>
            public static readonly string FreeRDP_RemoteAssistancePassStub = "FreeRDP_RemoteAssistancePassStub";
            public static readonly string FreeRDP_RemoteAssistancePassword = "FreeRDP_RemoteAssistancePassword";
            public static readonly string FreeRDP_RemoteAssistanceRCTicket = "FreeRDP_RemoteAssistanceRCTicket";
            public static readonly string FreeRDP_RemoteAssistanceSessionId = "FreeRDP_RemoteAssistanceSessionId";
            public static readonly string FreeRDP_ServerHostname = "FreeRDP_ServerHostname";
            public static readonly string FreeRDP_ServerLicenseCompanyName = "FreeRDP_ServerLicenseCompanyName";
            public static readonly string FreeRDP_ServerLicenseProductName = "FreeRDP_ServerLicenseProductName";
            public static readonly string FreeRDP_ShellWorkingDirectory = "FreeRDP_ShellWorkingDirectory";
            public static readonly string FreeRDP_SmartcardCertificate = "FreeRDP_SmartcardCertificate";
            public static readonly string FreeRDP_SmartcardPrivateKey = "FreeRDP_SmartcardPrivateKey";
            public static readonly string FreeRDP_SspiModule = "FreeRDP_SspiModule";
            public static readonly string FreeRDP_TargetNetAddress = "FreeRDP_TargetNetAddress";
            public static readonly string FreeRDP_TerminalDescriptor = "FreeRDP_TerminalDescriptor";
            public static readonly string FreeRDP_TlsSecretsFile = "FreeRDP_TlsSecretsFile";
            public static readonly string FreeRDP_TransportDumpFile = "FreeRDP_TransportDumpFile";
            public static readonly string FreeRDP_UserSpecifiedServerName = "FreeRDP_UserSpecifiedServerName";
            public static readonly string FreeRDP_Username = "FreeRDP_Username";
            public static readonly string FreeRDP_WinSCardModule = "FreeRDP_WinSCardModule";
            public static readonly string FreeRDP_WindowTitle = "FreeRDP_WindowTitle";
            public static readonly string FreeRDP_WmClass = "FreeRDP_WmClass"; 

            /// <summary>
            /// Fifth block, fully sorted. Most names here are stems that Length, Count, Size or
            /// ArraySize keys in the third block extend, such as FreeRDP_ClientRandom for
            /// FreeRDP_ClientRandomLength and FreeRDP_DeviceArray for FreeRDP_DeviceArraySize.
            /// FreeRDP_FragCache, FreeRDP_ClientTimeZone and FreeRDP_RdpServerRsaKey have no such
            /// companion.
            /// </summary>
            public static readonly string FreeRDP_BitmapCacheV2CellInfo = "FreeRDP_BitmapCacheV2CellInfo";
            public static readonly string FreeRDP_ChannelDefArray = "FreeRDP_ChannelDefArray";
            public static readonly string FreeRDP_ClientAutoReconnectCookie = "FreeRDP_ClientAutoReconnectCookie";
            public static readonly string FreeRDP_ClientRandom = "FreeRDP_ClientRandom";
            public static readonly string FreeRDP_ClientTimeZone = "FreeRDP_ClientTimeZone";
            public static readonly string FreeRDP_DeviceArray = "FreeRDP_DeviceArray";
            public static readonly string FreeRDP_DynamicChannelArray = "FreeRDP_DynamicChannelArray";
            public static readonly string FreeRDP_FragCache = "FreeRDP_FragCache";
            public static readonly string FreeRDP_GlyphCache = "FreeRDP_GlyphCache";
            public static readonly string FreeRDP_LoadBalanceInfo = "FreeRDP_LoadBalanceInfo";
            public static readonly string FreeRDP_MonitorDefArray = "FreeRDP_MonitorDefArray";
            public static readonly string FreeRDP_MonitorIds = "FreeRDP_MonitorIds";
            public static readonly string FreeRDP_OrderSupport = "FreeRDP_OrderSupport";
            public static readonly string FreeRDP_Password51 = "FreeRDP_Password51";
            /// <summary>
            /// FreeRDP_RdpServerCertificate and FreeRDP_ServerCertificate are distinct keys in this
            /// block, and only FreeRDP_ServerCertificate shares a stem with
            /// FreeRDP_ServerCertificateLength in the third. FreeRDP_RedirectionTargetCertificate
            /// is a third certificate key here.
            /// </summary>
            public static readonly string FreeRDP_RdpServerCertificate = "FreeRDP_RdpServerCertificate";
            public static readonly string FreeRDP_RdpServerRsaKey = "FreeRDP_RdpServerRsaKey";
            public static readonly string FreeRDP_ReceivedCapabilities = "FreeRDP_ReceivedCapabilities";
            public static readonly string FreeRDP_ReceivedCapabilityData = "FreeRDP_ReceivedCapabilityData";
            public static readonly string FreeRDP_ReceivedCapabilityDataSizes = "FreeRDP_ReceivedCapabilityDataSizes";
            public static readonly string FreeRDP_RedirectionGuid = "FreeRDP_RedirectionGuid";
            public static readonly string FreeRDP_RedirectionPassword = "FreeRDP_RedirectionPassword";
            public static readonly string FreeRDP_RedirectionTargetCertificate = "FreeRDP_RedirectionTargetCertificate";
            public static readonly string FreeRDP_RedirectionTsvUrl = "FreeRDP_RedirectionTsvUrl";
            public static readonly string FreeRDP_ServerAutoReconnectCookie = "FreeRDP_ServerAutoReconnectCookie";
            public static readonly string FreeRDP_ServerCertificate = "FreeRDP_ServerCertificate";
            public static readonly string FreeRDP_ServerLicenseProductIssuers = "FreeRDP_ServerLicenseProductIssuers";
            public static readonly string FreeRDP_ServerRandom = "FreeRDP_ServerRandom";
            public static readonly string FreeRDP_StaticChannelArray = "FreeRDP_StaticChannelArray";
            public static readonly string FreeRDP_TargetNetAddresses = "FreeRDP_TargetNetAddresses";
            /// <summary>
            /// FreeRDP_TargetNetPorts closes the fifth block. It has no Count key of its own;
            /// FreeRDP_TargetNetAddressCount is the only TargetNet count in the class.
            /// </summary>
            public static readonly string FreeRDP_TargetNetPorts = "FreeRDP_TargetNetPorts"; 

            /// <summary>
            /// FreeRDP_instance stands alone in the last block and is the only key whose text after
            /// the FreeRDP_ prefix begins with a lowercase letter. Its literal must keep that
            /// lowercase i, because ordinal comparison treats "FreeRDP_Instance" as a different
            /// string.
            /// </summary>
            public static readonly string FreeRDP_instance = "FreeRDP_instance";
        }
    }
}
