/*
 * Maps readable C# names to the string keys that name individual RDP session settings, so callers
 * refer to a setting through a compile-checked identifier instead of a raw string. Each value is
 * the text "FreeRDP_" followed by the member's own name, except for one member that borrows
 * another member's key. The members sit in several alphabetical runs, separated by a blank line or
 * by a member that falls outside the order. Nothing here checks that a key exists on the receiving
 * side, and nothing here keeps the strings unique or in order. There is no state and there are no
 * methods, so there is no call order to respect.
 */
namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// Static with only const members, so it is never instantiated and every member is a
    /// compile-time constant. C# copies a const value into each assembly that uses it. A changed
    /// string therefore reaches other assemblies only after they are rebuilt, while a renamed
    /// member breaks their compile at once. Const strings can also serve as switch case labels and
    /// attribute arguments, which static readonly fields could not.
    /// </summary>
    public static class FreeRDPSettings
    {
        /// <summary>
        /// First alphabetical run, from AllowCacheWaitingList down to Workarea. Adding a key at its
        /// alphabetical place puts any accidental twin right beside it. The compiler rejects a
        /// repeated member name but accepts a repeated string value, so only the layout makes
        /// duplicates easy to see.
        /// </summary>
        public const string AllowCacheWaitingList = "FreeRDP_AllowCacheWaitingList";
        public const string AllowDesktopComposition = "FreeRDP_AllowDesktopComposition";
        public const string AllowFontSmoothing = "FreeRDP_AllowFontSmoothing";
        /// <summary>
        /// RelaxOrderChecks in the second run holds this same string, so the two constants compare
        /// equal. A dictionary keyed by these strings treats them as a single entry. A switch that
        /// lists both as separate case labels fails to compile as a duplicate case.
        /// </summary>
        public const string AllowUnanouncedOrdersFromServer = "FreeRDP_AllowUnanouncedOrdersFromServer";
        public const string AltSecFrameMarkerSupport = "FreeRDP_AltSecFrameMarkerSupport";
        public const string AsyncChannels = "FreeRDP_AsyncChannels";
        public const string AsyncInput = "FreeRDP_AsyncInput";
        public const string AsyncUpdate = "FreeRDP_AsyncUpdate";
        public const string AudioCapture = "FreeRDP_AudioCapture";
        public const string AudioPlayback = "FreeRDP_AudioPlayback";
        public const string Authentication = "FreeRDP_Authentication";
        public const string AuthenticationOnly = "FreeRDP_AuthenticationOnly";
        /// <summary>
        /// AutoAcceptCertificate and AutoDenyCertificate are two independent keys. The table does
        /// not relate them or make them exclusive, so any rule about setting both at once must live
        /// wherever the values are applied.
        /// </summary>
        public const string AutoAcceptCertificate = "FreeRDP_AutoAcceptCertificate";
        public const string AutoDenyCertificate = "FreeRDP_AutoDenyCertificate";
        public const string AutoLogonEnabled = "FreeRDP_AutoLogonEnabled";
        public const string AutoReconnectionEnabled = "FreeRDP_AutoReconnectionEnabled";
        public const string BitmapCacheEnabled = "FreeRDP_BitmapCacheEnabled";
        public const string BitmapCachePersistEnabled = "FreeRDP_BitmapCachePersistEnabled";
        public const string BitmapCacheV3Enabled = "FreeRDP_BitmapCacheV3Enabled";
        public const string BitmapCompressionDisabled = "FreeRDP_BitmapCompressionDisabled";
        public const string CertificateCallbackPreferPEM = "FreeRDP_CertificateCallbackPreferPEM";
        public const string CertificateUseKnownHosts = "FreeRDP_CertificateUseKnownHosts";
        public const string ColorPointerFlag = "FreeRDP_ColorPointerFlag";
        public const string CompressionEnabled = "FreeRDP_CompressionEnabled";
        public const string ConsoleSession = "FreeRDP_ConsoleSession";
        public const string CredentialsFromStdin = "FreeRDP_CredentialsFromStdin";
        public const string DeactivateClientDecoding = "FreeRDP_DeactivateClientDecoding";
        public const string Decorations = "FreeRDP_Decorations";
        public const string DesktopResize = "FreeRDP_DesktopResize";
        public const string DeviceRedirection = "FreeRDP_DeviceRedirection";
        public const string DisableCredentialsDelegation = "FreeRDP_DisableCredentialsDelegation";
        public const string DisableCtrlAltDel = "FreeRDP_DisableCtrlAltDel";
        public const string DisableCursorBlinking = "FreeRDP_DisableCursorBlinking";
        public const string DisableCursorShadow = "FreeRDP_DisableCursorShadow";
        public const string DisableFullWindowDrag = "FreeRDP_DisableFullWindowDrag";
        public const string DisableMenuAnims = "FreeRDP_DisableMenuAnims";
        public const string DisableRemoteAppCapsCheck = "FreeRDP_DisableRemoteAppCapsCheck";
        public const string DisableThemes = "FreeRDP_DisableThemes";
        public const string DisableWallpaper = "FreeRDP_DisableWallpaper";
        public const string DrawAllowColorSubsampling = "FreeRDP_DrawAllowColorSubsampling";
        public const string DrawAllowDynamicColorFidelity = "FreeRDP_DrawAllowDynamicColorFidelity";
        public const string DrawAllowSkipAlpha = "FreeRDP_DrawAllowSkipAlpha";
        public const string DrawGdiPlusCacheEnabled = "FreeRDP_DrawGdiPlusCacheEnabled";
        public const string DrawGdiPlusEnabled = "FreeRDP_DrawGdiPlusEnabled";
        public const string DrawNineGridEnabled = "FreeRDP_DrawNineGridEnabled";
        /// <summary>
        /// DumpRemoteFx and PlayRemoteFx in this run have companions named DumpRemoteFxFile and
        /// PlayRemoteFxFile in the third run. The same pattern holds for TransportDump and
        /// TransportDumpFile. Each is a separate string, and nothing here ties a key to its file
        /// key.
        /// </summary>
        public const string DumpRemoteFx = "FreeRDP_DumpRemoteFx";
        public const string DynamicDaylightTimeDisabled = "FreeRDP_DynamicDaylightTimeDisabled";
        public const string DynamicResolutionUpdate = "FreeRDP_DynamicResolutionUpdate";
        public const string EmbeddedWindow = "FreeRDP_EmbeddedWindow";
        public const string EnableWindowsKey = "FreeRDP_EnableWindowsKey";
        public const string EncomspVirtualChannel = "FreeRDP_EncomspVirtualChannel";
        /// <summary>
        /// The security-related keys are scattered by alphabetical order: ExtSecurity,
        /// NegotiateSecurityLayer, NlaSecurity, RdpSecurity, TlsSecurity and UseRdpSecurityLayer
        /// each sit under their own letter in this run. TlsSecLevel sits in the second run. Search
        /// for them by stem rather than by position.
        /// </summary>
        public const string ExtSecurity = "FreeRDP_ExtSecurity";
        public const string ExternalCertificateManagement = "FreeRDP_ExternalCertificateManagement";
        public const string FIPSMode = "FreeRDP_FIPSMode";
        public const string FastPathInput = "FreeRDP_FastPathInput";
        public const string FastPathOutput = "FreeRDP_FastPathOutput";
        public const string ForceEncryptedCsPdu = "FreeRDP_ForceEncryptedCsPdu";
        public const string ForceIPvX = "FreeRDP_ForceIPvX";
        public const string ForceMultimon = "FreeRDP_ForceMultimon";
        public const string FrameMarkerCommandEnabled = "FreeRDP_FrameMarkerCommandEnabled";
        public const string Fullscreen = "FreeRDP_Fullscreen";
        public const string GatewayBypassLocal = "FreeRDP_GatewayBypassLocal";
        public const string GatewayEnabled = "FreeRDP_GatewayEnabled";
        public const string GatewayHttpTransport = "FreeRDP_GatewayHttpTransport";
        public const string GatewayHttpUseWebsockets = "FreeRDP_GatewayHttpUseWebsockets";
        public const string GatewayRpcTransport = "FreeRDP_GatewayRpcTransport";
        public const string GatewayUdpTransport = "FreeRDP_GatewayUdpTransport";
        public const string GatewayUseSameCredentials = "FreeRDP_GatewayUseSameCredentials";
        public const string GfxAVC444 = "FreeRDP_GfxAVC444";
        public const string GfxAVC444v2 = "FreeRDP_GfxAVC444v2";
        public const string GfxH264 = "FreeRDP_GfxH264";
        public const string GfxPlanar = "FreeRDP_GfxPlanar";
        public const string GfxProgressive = "FreeRDP_GfxProgressive";
        public const string GfxProgressiveV2 = "FreeRDP_GfxProgressiveV2";
        public const string GfxSendQoeAck = "FreeRDP_GfxSendQoeAck";
        public const string GfxSmallCache = "FreeRDP_GfxSmallCache";
        public const string GfxThinClient = "FreeRDP_GfxThinClient";
        public const string GrabKeyboard = "FreeRDP_GrabKeyboard";
        public const string GrabMouse = "FreeRDP_GrabMouse";
        public const string HasExtendedMouseEvent = "FreeRDP_HasExtendedMouseEvent";
        public const string HasHorizontalWheel = "FreeRDP_HasHorizontalWheel";
        public const string HasMonitorAttributes = "FreeRDP_HasMonitorAttributes";
        public const string HiDefRemoteApp = "FreeRDP_HiDefRemoteApp";
        public const string IPv6Enabled = "FreeRDP_IPv6Enabled";
        public const string IgnoreCertificate = "FreeRDP_IgnoreCertificate";
        /// <summary>
        /// JpegCodec, NSCodec and RemoteFxCodec in this run each have a companion ending in Id in
        /// the second run: JpegCodecId, NSCodecId and RemoteFxCodecId. These are distinct keys, so
        /// using the Id name where the plain name was meant still compiles and reaches a different
        /// setting.
        /// </summary>
        public const string JpegCodec = "FreeRDP_JpegCodec";
        public const string ListMonitors = "FreeRDP_ListMonitors";
        public const string LocalConnection = "FreeRDP_LocalConnection";
        public const string LogonErrors = "FreeRDP_LogonErrors";
        public const string LogonNotify = "FreeRDP_LogonNotify";
        public const string LongCredentialsSupported = "FreeRDP_LongCredentialsSupported";
        public const string LyncRdpMode = "FreeRDP_LyncRdpMode";
        public const string MaximizeShell = "FreeRDP_MaximizeShell";
        public const string MouseAttached = "FreeRDP_MouseAttached";
        public const string MouseHasWheel = "FreeRDP_MouseHasWheel";
        public const string MouseMotion = "FreeRDP_MouseMotion";
        public const string MstscCookieMode = "FreeRDP_MstscCookieMode";
        public const string MultiTouchGestures = "FreeRDP_MultiTouchGestures";
        public const string MultiTouchInput = "FreeRDP_MultiTouchInput";
        public const string NSCodec = "FreeRDP_NSCodec";
        public const string NSCodecAllowDynamicColorFidelity = "FreeRDP_NSCodecAllowDynamicColorFidelity";
        public const string NSCodecAllowSubsampling = "FreeRDP_NSCodecAllowSubsampling";
        public const string NegotiateSecurityLayer = "FreeRDP_NegotiateSecurityLayer";
        public const string NetworkAutoDetect = "FreeRDP_NetworkAutoDetect";
        public const string NlaSecurity = "FreeRDP_NlaSecurity";
        public const string NoBitmapCompressionHeader = "FreeRDP_NoBitmapCompressionHeader";
        public const string OldLicenseBehaviour = "FreeRDP_OldLicenseBehaviour";
        public const string PasswordIsSmartcardPin = "FreeRDP_PasswordIsSmartcardPin";
        /// <summary>
        /// PercentScreenUseHeight and PercentScreenUseWidth sit in this run, while PercentScreen
        /// sits in the second. All three are separate keys, and this table does not relate them.
        /// </summary>
        public const string PercentScreenUseHeight = "FreeRDP_PercentScreenUseHeight";
        public const string PercentScreenUseWidth = "FreeRDP_PercentScreenUseWidth";
        public const string PlayRemoteFx = "FreeRDP_PlayRemoteFx";
        public const string PreferIPv6OverIPv4 = "FreeRDP_PreferIPv6OverIPv4";
        public const string PrintReconnectCookie = "FreeRDP_PrintReconnectCookie";
        public const string PromptForCredentials = "FreeRDP_PromptForCredentials";
        public const string RdpSecurity = "FreeRDP_RdpSecurity";
        public const string RedirectClipboard = "FreeRDP_RedirectClipboard";
        public const string RedirectDrives = "FreeRDP_RedirectDrives";
        public const string RedirectHomeDrive = "FreeRDP_RedirectHomeDrive";
        public const string RedirectParallelPorts = "FreeRDP_RedirectParallelPorts";
        public const string RedirectPrinters = "FreeRDP_RedirectPrinters";
        public const string RedirectSerialPorts = "FreeRDP_RedirectSerialPorts";
        public const string RedirectSmartCards = "FreeRDP_RedirectSmartCards";
        public const string RefreshRect = "FreeRDP_RefreshRect";
        public const string RemdeskVirtualChannel = "FreeRDP_RemdeskVirtualChannel";
        public const string RemoteAppLanguageBarSupported = "FreeRDP_RemoteAppLanguageBarSupported";
        public const string RemoteApplicationMode = "FreeRDP_RemoteApplicationMode";
        public const string RemoteAssistanceMode = "FreeRDP_RemoteAssistanceMode";
        public const string RemoteAssistanceRequestControl = "FreeRDP_RemoteAssistanceRequestControl";
        public const string RemoteConsoleAudio = "FreeRDP_RemoteConsoleAudio";
        public const string RemoteFxCodec = "FreeRDP_RemoteFxCodec";
        public const string RemoteFxImageCodec = "FreeRDP_RemoteFxImageCodec";
        public const string RemoteFxOnly = "FreeRDP_RemoteFxOnly";
        public const string RestrictedAdminModeRequired = "FreeRDP_RestrictedAdminModeRequired";
        public const string SaltedChecksum = "FreeRDP_SaltedChecksum";
        public const string SendPreconnectionPdu = "FreeRDP_SendPreconnectionPdu";
        public const string ServerMode = "FreeRDP_ServerMode";
        public const string SmartSizing = "FreeRDP_SmartSizing";
        public const string SmartcardLogon = "FreeRDP_SmartcardLogon";
        public const string SoftwareGdi = "FreeRDP_SoftwareGdi";
        public const string SoundBeepsEnabled = "FreeRDP_SoundBeepsEnabled";
        public const string SpanMonitors = "FreeRDP_SpanMonitors";
        public const string SupportAsymetricKeys = "FreeRDP_SupportAsymetricKeys";
        public const string SupportDisplayControl = "FreeRDP_SupportDisplayControl";
        public const string SupportDynamicChannels = "FreeRDP_SupportDynamicChannels";
        public const string SupportDynamicTimeZone = "FreeRDP_SupportDynamicTimeZone";
        public const string SupportEchoChannel = "FreeRDP_SupportEchoChannel";
        public const string SupportErrorInfoPdu = "FreeRDP_SupportErrorInfoPdu";
        public const string SupportGeometryTracking = "FreeRDP_SupportGeometryTracking";
        public const string SupportGraphicsPipeline = "FreeRDP_SupportGraphicsPipeline";
        public const string SupportHeartbeatPdu = "FreeRDP_SupportHeartbeatPdu";
        public const string SupportMonitorLayoutPdu = "FreeRDP_SupportMonitorLayoutPdu";
        public const string SupportMultitransport = "FreeRDP_SupportMultitransport";
        public const string SupportSSHAgentChannel = "FreeRDP_SupportSSHAgentChannel";
        public const string SupportStatusInfoPdu = "FreeRDP_SupportStatusInfoPdu";
        public const string SupportVideoOptimized = "FreeRDP_SupportVideoOptimized";
        public const string SuppressOutput = "FreeRDP_SuppressOutput";
        public const string SurfaceCommandsEnabled = "FreeRDP_SurfaceCommandsEnabled";
        public const string SurfaceFrameMarkerEnabled = "FreeRDP_SurfaceFrameMarkerEnabled";
        public const string SuspendInput = "FreeRDP_SuspendInput";
        public const string TcpKeepAlive = "FreeRDP_TcpKeepAlive";
        public const string TlsSecurity = "FreeRDP_TlsSecurity";
        public const string ToggleFullscreen = "FreeRDP_ToggleFullscreen";
        public const string TransportDump = "FreeRDP_TransportDump";
        public const string TransportDumpReplay = "FreeRDP_TransportDumpReplay";
        public const string UnicodeInput = "FreeRDP_UnicodeInput";
        public const string UnmapButtons = "FreeRDP_UnmapButtons";
        public const string UseMultimon = "FreeRDP_UseMultimon";
        public const string UseRdpSecurityLayer = "FreeRDP_UseRdpSecurityLayer";
        public const string UsingSavedCredentials = "FreeRDP_UsingSavedCredentials";
        public const string VideoDisable = "FreeRDP_VideoDisable";
        public const string VmConnectMode = "FreeRDP_VmConnectMode";
        public const string WaitForOutputBufferFlush = "FreeRDP_WaitForOutputBufferFlush";
        public const string Workarea = "FreeRDP_Workarea";

        /// <summary>
        /// A second group starts after the blank line. DesktopOrientation and ProxyPort come first
        /// and are outside alphabetical order. The group is alphabetical again from
        /// AcceptedCertLength through YPan. Only this layout marks where one group ends and the
        /// next begins.
        /// </summary>
        public const string DesktopOrientation = "FreeRDP_DesktopOrientation";
        public const string ProxyPort = "FreeRDP_ProxyPort";
        public const string AcceptedCertLength = "FreeRDP_AcceptedCertLength";
        public const string AuthenticationLevel = "FreeRDP_AuthenticationLevel";
        public const string AutoReconnectMaxRetries = "FreeRDP_AutoReconnectMaxRetries";
        public const string BitmapCacheV2NumCells = "FreeRDP_BitmapCacheV2NumCells";
        public const string BitmapCacheV3CodecId = "FreeRDP_BitmapCacheV3CodecId";
        public const string BitmapCacheVersion = "FreeRDP_BitmapCacheVersion";
        public const string BrushSupportLevel = "FreeRDP_BrushSupportLevel";
        /// <summary>
        /// Many counts and sizes in this run share a stem with keys in the last run. ChannelCount
        /// and ChannelDefArraySize go with ChannelDefArray, DeviceCount and DeviceArraySize with
        /// DeviceArray, MonitorCount and MonitorDefArraySize with MonitorDefArray, and
        /// StaticChannelCount and StaticChannelArraySize with StaticChannelArray. Each is its own
        /// string, and nothing here keeps a count in step with its array key.
        /// </summary>
        public const string ChannelCount = "FreeRDP_ChannelCount";
        public const string ChannelDefArraySize = "FreeRDP_ChannelDefArraySize";
        public const string ClientBuild = "FreeRDP_ClientBuild";
        public const string ClientRandomLength = "FreeRDP_ClientRandomLength";
        public const string ClusterInfoFlags = "FreeRDP_ClusterInfoFlags";
        public const string ColorDepth = "FreeRDP_ColorDepth";
        public const string CompDeskSupportLevel = "FreeRDP_CompDeskSupportLevel";
        public const string CompressionLevel = "FreeRDP_CompressionLevel";
        public const string ConnectionType = "FreeRDP_ConnectionType";
        public const string CookieMaxLength = "FreeRDP_CookieMaxLength";
        public const string DesktopHeight = "FreeRDP_DesktopHeight";
        public const string DesktopPhysicalHeight = "FreeRDP_DesktopPhysicalHeight";
        public const string DesktopPhysicalWidth = "FreeRDP_DesktopPhysicalWidth";
        public const string DesktopPosX = "FreeRDP_DesktopPosX";
        public const string DesktopPosY = "FreeRDP_DesktopPosY";
        /// <summary>
        /// DesktopScaleFactor and DeviceScaleFactor differ by one word and are separate keys, so
        /// mixing them up still compiles and reaches another setting.
        /// </summary>
        public const string DesktopScaleFactor = "FreeRDP_DesktopScaleFactor";
        public const string DesktopWidth = "FreeRDP_DesktopWidth";
        public const string DeviceArraySize = "FreeRDP_DeviceArraySize";
        public const string DeviceCount = "FreeRDP_DeviceCount";
        public const string DeviceScaleFactor = "FreeRDP_DeviceScaleFactor";
        public const string DrawNineGridCacheEntries = "FreeRDP_DrawNineGridCacheEntries";
        public const string DrawNineGridCacheSize = "FreeRDP_DrawNineGridCacheSize";
        public const string DynamicChannelArraySize = "FreeRDP_DynamicChannelArraySize";
        public const string DynamicChannelCount = "FreeRDP_DynamicChannelCount";
        public const string EarlyCapabilityFlags = "FreeRDP_EarlyCapabilityFlags";
        public const string EncryptionLevel = "FreeRDP_EncryptionLevel";
        public const string EncryptionMethods = "FreeRDP_EncryptionMethods";
        public const string ExtEncryptionMethods = "FreeRDP_ExtEncryptionMethods";
        public const string Floatbar = "FreeRDP_Floatbar";
        public const string FrameAcknowledge = "FreeRDP_FrameAcknowledge";
        public const string GatewayAcceptedCertLength = "FreeRDP_GatewayAcceptedCertLength";
        public const string GatewayCredentialsSource = "FreeRDP_GatewayCredentialsSource";
        public const string GatewayPort = "FreeRDP_GatewayPort";
        public const string GatewayUsageMethod = "FreeRDP_GatewayUsageMethod";
        public const string GfxCapsFilter = "FreeRDP_GfxCapsFilter";
        public const string GlyphSupportLevel = "FreeRDP_GlyphSupportLevel";
        /// <summary>
        /// Placed by its own name among the G to J keys, but it holds the
        /// AllowUnanouncedOrdersFromServer key string rather than one built from its own name.
        /// Reading or writing through either member reaches the same setting. Code that lists the
        /// class's fields by reflection sees that key string twice, under two different field
        /// names.
        /// </summary>
        public const string RelaxOrderChecks = "FreeRDP_AllowUnanouncedOrdersFromServer";
        public const string JpegCodecId = "FreeRDP_JpegCodecId";
        public const string JpegQuality = "FreeRDP_JpegQuality";
        public const string KeyboardCodePage = "FreeRDP_KeyboardCodePage";
        public const string KeyboardFunctionKey = "FreeRDP_KeyboardFunctionKey";
        public const string KeyboardHook = "FreeRDP_KeyboardHook";
        public const string KeyboardLayout = "FreeRDP_KeyboardLayout";
        public const string KeyboardSubType = "FreeRDP_KeyboardSubType";
        public const string KeyboardType = "FreeRDP_KeyboardType";
        public const string LargePointerFlag = "FreeRDP_LargePointerFlag";
        public const string LoadBalanceInfoLength = "FreeRDP_LoadBalanceInfoLength";
        public const string MaxTimeInCheckLoop = "FreeRDP_MaxTimeInCheckLoop";
        public const string MonitorCount = "FreeRDP_MonitorCount";
        public const string MonitorDefArraySize = "FreeRDP_MonitorDefArraySize";
        public const string MonitorLocalShiftX = "FreeRDP_MonitorLocalShiftX";
        public const string MonitorLocalShiftY = "FreeRDP_MonitorLocalShiftY";
        public const string MultifragMaxRequestSize = "FreeRDP_MultifragMaxRequestSize";
        public const string MultitransportFlags = "FreeRDP_MultitransportFlags";
        public const string NSCodecColorLossLevel = "FreeRDP_NSCodecColorLossLevel";
        public const string NSCodecId = "FreeRDP_NSCodecId";
        public const string NegotiationFlags = "FreeRDP_NegotiationFlags";
        public const string NumMonitorIds = "FreeRDP_NumMonitorIds";
        public const string OffscreenCacheEntries = "FreeRDP_OffscreenCacheEntries";
        public const string OffscreenCacheSize = "FreeRDP_OffscreenCacheSize";
        public const string OffscreenSupportLevel = "FreeRDP_OffscreenSupportLevel";
        public const string OsMajorType = "FreeRDP_OsMajorType";
        public const string OsMinorType = "FreeRDP_OsMinorType";
        public const string Password51Length = "FreeRDP_Password51Length";
        public const string PduSource = "FreeRDP_PduSource";
        /// <summary>
        /// PercentScreen belongs here, away from PercentScreenUseHeight and PercentScreenUseWidth
        /// in the first run.
        /// </summary>
        public const string PercentScreen = "FreeRDP_PercentScreen";
        public const string PerformanceFlags = "FreeRDP_PerformanceFlags";
        public const string PointerCacheSize = "FreeRDP_PointerCacheSize";
        public const string PreconnectionId = "FreeRDP_PreconnectionId";
        public const string ProxyType = "FreeRDP_ProxyType";
        public const string RdpVersion = "FreeRDP_RdpVersion";
        public const string ReceivedCapabilitiesSize = "FreeRDP_ReceivedCapabilitiesSize";
        public const string RedirectedSessionId = "FreeRDP_RedirectedSessionId";
        public const string RedirectionAcceptedCertLength = "FreeRDP_RedirectionAcceptedCertLength";
        public const string RedirectionFlags = "FreeRDP_RedirectionFlags";
        public const string RedirectionPasswordLength = "FreeRDP_RedirectionPasswordLength";
        public const string RedirectionPreferType = "FreeRDP_RedirectionPreferType";
        public const string RedirectionTsvUrlLength = "FreeRDP_RedirectionTsvUrlLength";
        public const string RemoteAppNumIconCacheEntries = "FreeRDP_RemoteAppNumIconCacheEntries";
        public const string RemoteAppNumIconCaches = "FreeRDP_RemoteAppNumIconCaches";
        public const string RemoteApplicationExpandCmdLine = "FreeRDP_RemoteApplicationExpandCmdLine";
        public const string RemoteApplicationExpandWorkingDir = "FreeRDP_RemoteApplicationExpandWorkingDir";
        public const string RemoteApplicationSupportLevel = "FreeRDP_RemoteApplicationSupportLevel";
        public const string RemoteApplicationSupportMask = "FreeRDP_RemoteApplicationSupportMask";
        public const string RemoteFxCaptureFlags = "FreeRDP_RemoteFxCaptureFlags";
        public const string RemoteFxCodecId = "FreeRDP_RemoteFxCodecId";
        public const string RemoteFxCodecMode = "FreeRDP_RemoteFxCodecMode";
        public const string RemoteWndSupportLevel = "FreeRDP_RemoteWndSupportLevel";
        public const string RequestedProtocols = "FreeRDP_RequestedProtocols";
        public const string SelectedProtocol = "FreeRDP_SelectedProtocol";
        public const string ServerCertificateLength = "FreeRDP_ServerCertificateLength";
        public const string ServerPort = "FreeRDP_ServerPort";
        public const string ServerRandomLength = "FreeRDP_ServerRandomLength";
        public const string ShareId = "FreeRDP_ShareId";
        /// <summary>
        /// SmartSizingHeight and SmartSizingWidth sit in this run, while SmartSizing sits in the
        /// first. They are three independent strings.
        /// </summary>
        public const string SmartSizingHeight = "FreeRDP_SmartSizingHeight";
        public const string SmartSizingWidth = "FreeRDP_SmartSizingWidth";
        public const string StaticChannelArraySize = "FreeRDP_StaticChannelArraySize";
        public const string StaticChannelCount = "FreeRDP_StaticChannelCount";
        /// <summary>
        /// TargetNetAddressCount has the same stem as TargetNetAddresses in the last run.
        /// TargetNetAddress, singular, in the third run is a different key again.
        /// </summary>
        public const string TargetNetAddressCount = "FreeRDP_TargetNetAddressCount";
        public const string TcpAckTimeout = "FreeRDP_TcpAckTimeout";
        public const string TcpConnectTimeout = "FreeRDP_TcpConnectTimeout";
        public const string TcpKeepAliveDelay = "FreeRDP_TcpKeepAliveDelay";
        public const string TcpKeepAliveInterval = "FreeRDP_TcpKeepAliveInterval";
        public const string TcpKeepAliveRetries = "FreeRDP_TcpKeepAliveRetries";
        public const string ThreadingFlags = "FreeRDP_ThreadingFlags";
        public const string TlsSecLevel = "FreeRDP_TlsSecLevel";
        public const string VirtualChannelChunkSize = "FreeRDP_VirtualChannelChunkSize";
        public const string VirtualChannelCompressionFlags = "FreeRDP_VirtualChannelCompressionFlags";
        public const string XPan = "FreeRDP_XPan";
        public const string YPan = "FreeRDP_YPan";
        /// <summary>
        /// ParentWindowId stands alone between the run ending at YPan and the run starting at
        /// AcceptedCert, outside either run's order.
        /// </summary>
        public const string ParentWindowId = "FreeRDP_ParentWindowId";
        /// <summary>
        /// Third alphabetical run, from AcceptedCert through WmClass. Three keys here match a
        /// Length key in the second run: AcceptedCert, GatewayAcceptedCert and
        /// RedirectionAcceptedCert, paired with AcceptedCertLength, GatewayAcceptedCertLength and
        /// RedirectionAcceptedCertLength. The strings are independent, so nothing here keeps a
        /// length in step with its content key.
        /// </summary>
        public const string AcceptedCert = "FreeRDP_AcceptedCert";
        public const string ActionScript = "FreeRDP_ActionScript";
        public const string AllowedTlsCiphers = "FreeRDP_AllowedTlsCiphers";
        public const string AlternateShell = "FreeRDP_AlternateShell";
        public const string AssistanceFile = "FreeRDP_AssistanceFile";
        public const string AuthenticationServiceClass = "FreeRDP_AuthenticationServiceClass";
        public const string CertificateAcceptedFingerprints = "FreeRDP_CertificateAcceptedFingerprints";
        public const string CertificateContent = "FreeRDP_CertificateContent";
        public const string CertificateFile = "FreeRDP_CertificateFile";
        public const string CertificateName = "FreeRDP_CertificateName";
        public const string ClientAddress = "FreeRDP_ClientAddress";
        public const string ClientDir = "FreeRDP_ClientDir";
        public const string ClientHostname = "FreeRDP_ClientHostname";
        public const string ClientProductId = "FreeRDP_ClientProductId";
        public const string ComputerName = "FreeRDP_ComputerName";
        public const string ConfigPath = "FreeRDP_ConfigPath";
        public const string ConnectionFile = "FreeRDP_ConnectionFile";
        public const string CurrentPath = "FreeRDP_CurrentPath";
        public const string Domain = "FreeRDP_Domain";
        public const string DrivesToRedirect = "FreeRDP_DrivesToRedirect";
        public const string DumpRemoteFxFile = "FreeRDP_DumpRemoteFxFile";
        public const string DynamicDSTTimeZoneKeyName = "FreeRDP_DynamicDSTTimeZoneKeyName";
        public const string GatewayAcceptedCert = "FreeRDP_GatewayAcceptedCert";
        public const string GatewayAccessToken = "FreeRDP_GatewayAccessToken";
        public const string GatewayDomain = "FreeRDP_GatewayDomain";
        public const string GatewayHostname = "FreeRDP_GatewayHostname";
        public const string GatewayPassword = "FreeRDP_GatewayPassword";
        public const string GatewayUsername = "FreeRDP_GatewayUsername";
        public const string HomePath = "FreeRDP_HomePath";
        public const string ImeFileName = "FreeRDP_ImeFileName";
        public const string KerberosKdc = "FreeRDP_KerberosKdc";
        public const string KerberosRealm = "FreeRDP_KerberosRealm";
        public const string KeyboardRemappingList = "FreeRDP_KeyboardRemappingList";
        public const string NtlmSamFile = "FreeRDP_NtlmSamFile";
        /// <summary>
        /// Password, PasswordHash, GatewayPassword, ProxyPassword and, in the last run,
        /// RedirectionPassword and Password51 are only key names. The class holds no values, so
        /// what is stored under each key is decided wherever the setting is written.
        /// </summary>
        public const string Password = "FreeRDP_Password";
        public const string PasswordHash = "FreeRDP_PasswordHash";
        public const string PlayRemoteFxFile = "FreeRDP_PlayRemoteFxFile";
        public const string PreconnectionBlob = "FreeRDP_PreconnectionBlob";
        public const string PrivateKeyContent = "FreeRDP_PrivateKeyContent";
        public const string PrivateKeyFile = "FreeRDP_PrivateKeyFile";
        public const string ProxyHostname = "FreeRDP_ProxyHostname";
        public const string ProxyPassword = "FreeRDP_ProxyPassword";
        public const string ProxyUsername = "FreeRDP_ProxyUsername";
        public const string RDP2TCPArgs = "FreeRDP_RDP2TCPArgs";
        public const string RdpKeyContent = "FreeRDP_RdpKeyContent";
        public const string RdpKeyFile = "FreeRDP_RdpKeyFile";
        public const string RedirectionAcceptedCert = "FreeRDP_RedirectionAcceptedCert";
        public const string RedirectionDomain = "FreeRDP_RedirectionDomain";
        public const string RedirectionTargetFQDN = "FreeRDP_RedirectionTargetFQDN";
        public const string RedirectionTargetNetBiosName = "FreeRDP_RedirectionTargetNetBiosName";
        public const string RedirectionUsername = "FreeRDP_RedirectionUsername";
        public const string RemoteApplicationCmdLine = "FreeRDP_RemoteApplicationCmdLine";
        public const string RemoteApplicationFile = "FreeRDP_RemoteApplicationFile";
        public const string RemoteApplicationGuid = "FreeRDP_RemoteApplicationGuid";
        public const string RemoteApplicationIcon = "FreeRDP_RemoteApplicationIcon";
        public const string RemoteApplicationName = "FreeRDP_RemoteApplicationName";
        public const string RemoteApplicationProgram = "FreeRDP_RemoteApplicationProgram";
        public const string RemoteApplicationWorkingDir = "FreeRDP_RemoteApplicationWorkingDir";
        public const string RemoteAssistancePassStub = "FreeRDP_RemoteAssistancePassStub";
        public const string RemoteAssistancePassword = "FreeRDP_RemoteAssistancePassword";
        public const string RemoteAssistanceRCTicket = "FreeRDP_RemoteAssistanceRCTicket";
        public const string RemoteAssistanceSessionId = "FreeRDP_RemoteAssistanceSessionId";
        public const string ServerHostname = "FreeRDP_ServerHostname";
        public const string ShellWorkingDirectory = "FreeRDP_ShellWorkingDirectory";
        /// <summary>
        /// Differs from TargetNetAddresses in the last run only by the trailing s. A slip between
        /// the two compiles and silently reaches another setting.
        /// </summary>
        public const string TargetNetAddress = "FreeRDP_TargetNetAddress";
        public const string TransportDumpFile = "FreeRDP_TransportDumpFile";
        public const string Username = "FreeRDP_Username";
        public const string WindowTitle = "FreeRDP_WindowTitle";
        public const string WmClass = "FreeRDP_WmClass";
        /// <summary>
        /// Fourth alphabetical run, from BitmapCacheV2CellInfo through TargetNetPorts. Many keys
        /// here pair by stem with a Length, Count, ArraySize or NumCells key in the second run.
        /// Examples are ClientRandom and ClientRandomLength, ServerRandom and ServerRandomLength,
        /// LoadBalanceInfo and LoadBalanceInfoLength, MonitorIds and NumMonitorIds, and
        /// BitmapCacheV2CellInfo and BitmapCacheV2NumCells.
        /// </summary>
        public const string BitmapCacheV2CellInfo = "FreeRDP_BitmapCacheV2CellInfo";
        public const string ChannelDefArray = "FreeRDP_ChannelDefArray";
        public const string ClientAutoReconnectCookie = "FreeRDP_ClientAutoReconnectCookie";
        public const string ClientRandom = "FreeRDP_ClientRandom";
        public const string ClientTimeZone = "FreeRDP_ClientTimeZone";
        public const string DeviceArray = "FreeRDP_DeviceArray";
        public const string DynamicChannelArray = "FreeRDP_DynamicChannelArray";
        public const string FragCache = "FreeRDP_FragCache";
        public const string GlyphCache = "FreeRDP_GlyphCache";
        public const string LoadBalanceInfo = "FreeRDP_LoadBalanceInfo";
        public const string MonitorDefArray = "FreeRDP_MonitorDefArray";
        public const string MonitorIds = "FreeRDP_MonitorIds";
        public const string OrderSupport = "FreeRDP_OrderSupport";
        public const string Password51 = "FreeRDP_Password51";
        public const string RdpServerCertificate = "FreeRDP_RdpServerCertificate";
        public const string RdpServerRsaKey = "FreeRDP_RdpServerRsaKey";
        public const string ReceivedCapabilities = "FreeRDP_ReceivedCapabilities";
        public const string RedirectionPassword = "FreeRDP_RedirectionPassword";
        public const string RedirectionTsvUrl = "FreeRDP_RedirectionTsvUrl";
        public const string ServerAutoReconnectCookie = "FreeRDP_ServerAutoReconnectCookie";
        public const string ServerCertificate = "FreeRDP_ServerCertificate";
        public const string ServerRandom = "FreeRDP_ServerRandom";
        public const string StaticChannelArray = "FreeRDP_StaticChannelArray";
        public const string TargetNetAddresses = "FreeRDP_TargetNetAddresses";
        public const string TargetNetPorts = "FreeRDP_TargetNetPorts";
    }
}
