/*
 * Holds the default values for the application options object. Properties declared here get their
 * defaults from initializers, and their `[DefaultValue]` attributes repeat those defaults so
 * `XmlSerializer` can tell when a value is unchanged. Private collection fields start out empty,
 * and the password generator starts with a preset configuration. The constructor then assigns
 * starting values to many other settings and calls `Initialize()` partway through. Field and
 * property initializers run before the constructor body, the constructor body runs before any
 * stored values are applied, and deserialization overwrites whatever the stored options contain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    public partial class Option : IOption
    {
        #region Properties
        /// <summary>
        /// Starts with a single preset `GitHubSource`. The property has no `[DefaultValue]`, so the
        /// array is written on every save. Because the property has a setter, a loaded array takes
        /// the place of this preset instead of being added to it.
        /// </summary>
        public Daldevel.RemoteDesktopManager.Business.GitHubSource[] ScriptDashboardGitHubSources { get; set; } = new GitHubSource[]
        {
            new GitHubSource("Daldevel", "ScriptLibrary", "main")
        };

        /// <summary>
        /// `[XmlIgnore]` keeps these preset combinations out of stored options, so each `Option`
        /// instance builds them fresh from this initializer. The property has no setter, so callers
        /// cannot replace the array, but its elements can still be assigned. The first two entries
        /// are built from a single string argument. The third is built from a number plus the
        /// Command modifier mask from `AppKit`, cast to `uint` to fit the constructor.
        /// </summary>
        [XmlIgnore]
        public IgnoredKeyCombination[] DefaultIgnoredKeyCombinations { get; } = new IgnoredKeyCombination[] {
            new("MnuSelectNextTab"),
            new("MnuSelectPreviousTab"),
            new(50, (uint)AppKit.NSEventModifierMask.CommandKeyMask)
        };

        /// <summary>
        /// `XmlSerializer` skips writing a member whose value equals its `DefaultValueAttribute`.
        /// On load, a missing element leaves the initializer value in place. That only works when
        /// the attribute and the initializer hold the same value, as they do for every property in
        /// this list. Changing one without the other makes an unchanged value reload as something
        /// different.
        /// </summary>
        [DefaultValue("/usr/local/bin/cytenia-macos")]
        public string CyteniaCLIPath { get; set; } = "/usr/local/bin/cytenia-macos";

        [DefaultValue(true)]
        public bool TerminalEnableScrollWheelZoom { get; set; } = true;

        [DefaultValue(VPNReconnectMode.Auto)]
        public VPNReconnectMode VPNReconnectMode { get; set; } = VPNReconnectMode.Auto;


        /// <summary>
        /// Worked case of that rule. With both set to 3, a saved value of 3 is not written and
        /// reloads as 3 from the initializer. If the initializer became 5 while the attribute
        /// stayed 3, a user's choice of 3 would be omitted on save and come back as 5.
        /// </summary>
        [DefaultValue(3)]
        public int ClearPasswordGeneratorAfter { get; set; } = 3;

        [DefaultValue(DefaultBoolean.False)]
        public DefaultBoolean ConnectUsingDashboardOnDoubleClick { get; set; } = DefaultBoolean.False;

        [DefaultValue(true)]
        public bool ContextMenuIncludeMacrosScriptsTools { get; set; } = true;

        /// <summary>
        /// Empty string is both the attribute and the initializer, so a blank value is never
        /// written and reloads as empty, not as `null`.
        /// </summary>
        [DefaultValue("")]
        public string DashlaneDeviceUKI { get; set; } = string.Empty;

        [DefaultValue(RibbonStyle.OfficeWhite)]
        public RibbonStyle RibbonStyle { get; set; } = RibbonStyle.OfficeWhite;

        [DefaultValue(DefaultEntryAction.Edit)]
        public DefaultEntryAction DefaultGroupEntryAction { get; set; } = DefaultEntryAction.Edit;

        [DefaultValue(DisconnectAction.KeepOpen)]
        public DisconnectAction DefaultPinEmbeddedMode { get; set; } = DisconnectAction.KeepOpen;

        [DefaultValue(DefaultBoolean.True)]
        public DefaultBoolean DefaultRDPNetworkLevelAuthentication { get; set; } = DefaultBoolean.True;

        [DefaultValue(DefaultEntryAction.Edit)]
        public DefaultEntryAction DefaultSynchronizerAction { get; set; } = DefaultEntryAction.Edit;

        [DefaultValue(10)]
        public int DaldevelAccountConnectionTimeout { get; set; } = 10;

        [DefaultValue(true)]
        public bool EnableParentUnparentDragAndDrop { get; set; } = true;

        [DefaultValue(true)]
        public bool EnableBalloonNotifications { get; set; } = true;

        [DefaultValue(DefaultBoolean.True)]
        public DefaultBoolean EnableMouseJiggler { get; set; } = DefaultBoolean.True;

        [DefaultValue(true)]
        public bool ErrorIncludeProfilerLogs { get; set; } = true;

        [DefaultValue(true)]
        public bool ExcludeArchived { get; set; } = true;

        /// <summary>
        /// Integer defaults such as this one are stored as plain numbers. The unit and the allowed
        /// range are left to the code that reads them.
        /// </summary>
        [DefaultValue(1)]
        public int FrameRate { get; set; } = 1;

        [DefaultValue(true)]
        public bool IncludeEmptyFolders { get; set; } = true;

        [DefaultValue(true)]
        public bool IncludeSubConnectionsInFilter { get; set; } = true;

        [DefaultValue(true)]
        public bool CyberArkKeepAuthenticatedSessionsAlive { get; set; } = true;

        [DefaultValue(true)]
        public bool LastPassForceResetPasswordOnAlwaysAsk { get; set; } = true;

        [DefaultValue(true)]
        public bool SearchEverywhereInAdd { get; set; } = true;

        [DefaultValue(LocalLogRecordType.Complete)]
        public LocalLogRecordType LocalLogRecord { get; set; } = LocalLogRecordType.Complete;

        [DefaultValue("")]
        public string OpenH264LibraryPath { get; set; } = string.Empty;

        [DefaultValue(true)]
        public bool QuickSearchSearchEmbeddedTabs { get; set; } = true;


        [DefaultValue(true)]
        public bool QuickSearchSearchInGlobalVault { get; set; } = true;

        [DefaultValue(true)]
        public bool QuickSearchSearchInUserVault { get; set; } = true;

        [DefaultValue(true)]
        public bool QuickSearchSearchVaultNames { get; set; } = true;

        [DefaultValue(true)]
        public bool QuickSearchShowDetails { get; set; } = true;

        [DefaultValue(RDPAuthenticationPackage.KerberosNTLM)]
        public RDPAuthenticationPackage RDPAuthenticationPackage { get; set; } = RDPAuthenticationPackage.KerberosNTLM;

        [DefaultValue(SspiModuleType.RemoteDesktopServices)]
        public SspiModuleType RDPSspiModuleType { get; set; } = SspiModuleType.RemoteDesktopServices;

        [DefaultValue(true)]
        public bool SaveViewPasswordMaskPasswordState { get; set; } = true;

        [DefaultValue(true)]
        public bool ScriptDashboardIncludeGitHubScriptLibrary { get; set; } = true;

        [DefaultValue(ScreenSize.Original)]
        public ScreenSize SessionRecordingResolution { get; set; } = ScreenSize.Original;

        [DefaultValue(DefaultBoolean.False)]
        public DefaultBoolean SFTPPreserveTimestamps { get; set; } = DefaultBoolean.False;

        [DefaultValue(true)]
        public bool ShowRepositoryImageInTreeView { get; set; } = true;

        [DefaultValue(DefaultBoolean.True)]
        public DefaultBoolean TerminalCommandPaletteAvailability { get; set; } = DefaultBoolean.True;

        [DefaultValue("")]
        public string TreeViewCloakedFolders { get; set; } = string.Empty;

        [DefaultValue("")]
        public string TreeViewCultureInfo { get; set; } = string.Empty;

        [DefaultValue(UsageProfile.None)]
        public UsageProfile UsageProfile { get; set; } = UsageProfile.None;

        [DefaultValue(true)]
        public bool UseLucidAuthCodeFlow { get; set; } = true;

        [DefaultValue(WebPrivateSessionMode.Memory)]
        public WebPrivateSessionMode WebPrivateSessionMode { get; set; } = WebPrivateSessionMode.Memory;

        [DefaultValue(true)]
        public bool ZohoVaultKeepSessionActive { get; set; } = true;

        [DefaultValue(VMWareRemoteConnectionType.WebRemoteConnectionURI)]
        public VMWareRemoteConnectionType DefaultVMWareRemoteConnectionType { get; set; } = VMWareRemoteConnectionType.WebRemoteConnectionURI;

        [DefaultValue(8)]
        public int RDPMaximumMouseEventPollingFrequency { get; set; } = 8;

        /// <summary>
        /// Together with `RDPMaximumMouseEventPollingFrequency` above, this is an integer default
        /// that follows the same attribute and initializer pairing. The value 30000 is written only
        /// when a user changes it.
        /// </summary>
        [DefaultValue(30000)]
        public int RefreshOpenedConnectionInterval { get; set; } = 30000;

        /// <summary>
        /// Carries `NoUIOption` besides `DefaultValue`. Its default of `true` still follows the
        /// same serialize-only-when-changed rule.
        /// </summary>
        [DefaultValue(true)]
        [NoUIOption]
        public bool ResolveUnixEnvironmentVariables { get; set; } = true;

        /// <summary>
        /// Like the string settings below it, this password-related value defaults to empty and is
        /// therefore left out of the saved options until it is set.
        /// </summary>
        [DefaultValue("")]
        public string OfflineSafePassword { get; set; } = string.Empty;

        [DefaultValue("")]
        public string SafeDaldevelAccountApplicationPassword { get; set; } = string.Empty;

        [DefaultValue("")]
        public string SshAlgorithmCipherString { get; set; } = string.Empty;

        [DefaultValue("")]
        public string SshAlgorithmHostKeyString { get; set; } = string.Empty;

        [DefaultValue("")]
        public string SshAlgorithmKexString { get; set; } = string.Empty;

        [DefaultValue("")]
        public string SshAlgorithmMacString { get; set; } = string.Empty;
        
        /// <summary>
        /// The three two-factor strings default to empty. An empty value is omitted on save and
        /// restored as empty on load.
        /// </summary>
        [DefaultValue("")]
        public string TwoFactorDuo { get; set; } = string.Empty;

        [DefaultValue("")]
        public string TwoFactorGoogleAuthenticator { get; set; } = string.Empty;

        [DefaultValue("")]
        public string TwoFactorYubiKey { get; set; } = string.Empty;

        #endregion
        #region Fields
        /// <summary>
        /// Each collection field is `readonly` and created at declaration, so it exists before the
        /// constructor body or `Initialize()` runs. The list reference never changes for the life
        /// of the object. Code that keeps a reference to one of these lists sees later additions
        /// and removals, because only the contents change.
        /// </summary>
        private readonly List<ApplicationShortcut> applicationShortcuts = new List<ApplicationShortcut>();
        private readonly List<ConnectionSettingsCategoryEntity> connectionSettingsCategories = new List<ConnectionSettingsCategoryEntity>();
        private readonly List<IgnoredKeyCombination> ignoredKeyCombinations = new List<IgnoredKeyCombination>();
        private readonly List<MappedShortcut> rdpMappedShortcuts = new List<MappedShortcut>();
        private readonly List<GatewayLogonMessage> rememberedGatewayLogonMessages = new List<GatewayLogonMessage>();
        private readonly List<OptionGlobalAddOnSettings> addOnGlobalSettings = new List<OptionGlobalAddOnSettings>();
        private readonly List<CustomInstallationPath> customInstallationPathList = new List<CustomInstallationPath>();
        private readonly List<string> connectionStatusReportSelectedStatusIDs = new List<string>();
        /// <summary>
        /// Several collections use `SortableBindingList&lt;T&gt;` rather than `List&lt;T&gt;`. They
        /// are still created empty and never reassigned, just like the plain lists.
        /// </summary>
        private readonly SortableBindingList<ApplicationToolCustom> customToolList = new SortableBindingList<ApplicationToolCustom>();
        private readonly List<string> consultedFeedbackIDList = new List<string>();
        private readonly List<string> deleteOnStartUp = new List<string>();
        private readonly List<string> dwlKeys = new List<string>();
        private readonly List<string> excludedTypes = new List<string>();
        private readonly List<CustomInstallationPath> executableOverrideList = new List<CustomInstallationPath>();
        private readonly SortableBindingList<string> filters = new SortableBindingList<string>();
        private readonly SortableBindingList<string> logMessageFilters = new SortableBindingList<string>();
        private readonly SortableBindingList<string> logOnCloseCommentsFilters = new SortableBindingList<string>();
        private readonly SortableBindingList<string> logOnOpenCommentsFilters = new SortableBindingList<string>();
        private readonly SortableBindingList<string> quickConnect = new SortableBindingList<string>();
        private readonly List<OptionReport> reports = new List<OptionReport>();
        private readonly List<LogFilter> savedLogFilterList = new List<LogFilter>();
        private readonly List<SearchItemParameters> savedSearchItemParameters = new List<SearchItemParameters>();
        private readonly List<OptionSessionTool> sessionTools = new List<OptionSessionTool>();
        private readonly List<ShortcutDefinition> shortcutDefinitions = new List<ShortcutDefinition>();
        private readonly SortableBindingList<Connection> templates = new SortableBindingList<Connection>();
        private readonly SortableBindingList<UserInfoTemplate> userTemplates = new SortableBindingList<UserInfoTemplate>();
        private readonly List<OptionVariable> variables = new List<OptionVariable>();
        /// <summary>
        /// Unlike the collections above, these four fields are not `readonly`, so the whole object
        /// or list can be replaced after construction. `customRegex` starts as an empty string, not
        /// `null`.
        /// </summary>
        private string customRegex = string.Empty;
        private DuplicateEntryReportConfiguration duplicateEntryReportConfiguration = new DuplicateEntryReportConfiguration();
        private List<PasswordConfiguration> passwordConfigurationTemplates = new List<PasswordConfiguration>();
        /// <summary>
        /// Sets the minimum of each of nine character groups to 1. Those minimums add up to 9, so
        /// any configured length below nine cannot satisfy all of them at once. All other
        /// `PasswordConfiguration` members keep whatever that type gives them by default.
        /// </summary>
        private PasswordConfiguration passwordGenerator = new PasswordConfiguration
        {
            BracketsMin = 1,
            UpperCaseMin = 1,
            LowerCaseMin = 1,
            DigitsMin = 1,
            MinusMin = 1,
            UnderlineMin = 1,
            SpaceMin = 1,
            SpecialCharMin = 1,
            HighAnsiMin = 1
        };
        /// <summary>
        /// Data sources and refresh tokens start empty, like the other `readonly` collections. The
        /// token list is kept as plain strings.
        /// </summary>
        private readonly SortableBindingList<BaseConnectionDataSource> dataSourceList = new SortableBindingList<BaseConnectionDataSource>();
        private readonly List<string> lucidRefreshTokens = new List<string>();
        #endregion
        #region Methods
        /// <summary>
        /// Runs after all field and property initializers, so any property it assigns ends up with
        /// the constructor's value. `XmlSerializer` needs this public parameterless constructor,
        /// and every setting absent from a stored file keeps the value given here. The body assigns
        /// defaults in groups, calls `Initialize()`, and then continues with more defaults. Whether
        /// a setting is assigned before or after that call decides which value wins.
        /// </summary>
        public Option()
        {
            ForceRestoreWithDesktopShortcut = true;
            this.UILayoutOption = new OptionUILayout();
            // Every `IncludeXInFilter` flag starts `true`, so a fresh filter covers all of these
            // item kinds until the user turns some off.
            this.IncludeDocumentsInFilter = true;
            this.IncludeContactsInFilter = true;
            this.IncludeCredentialsInFilter = true;
            this.IncludeSessionToolsInFilter = true;
            this.IncludeSessionsInFilter = true;
            this.IncludeShortcutsInFilter = true;
            this.IncludeVPNInFilter = true;
            this.IncludeDataEntryInFilter = true;
            this.IncludeSyncInFilter = true;

            // All nine report flags start `true`, so a new report includes both expired and
            // expiring entries for each tracked category.
            this.IncludeExpiredEntryInReport = true;
            this.IncludeExpiredWarrantyInReport = true;
            this.IncludeExpiredSoftwareRenewalInReport = true;
            this.IncludeStatusMessageInReport = true;
            this.IncludeExpiredPassportInReport = true;
            this.IncludeExpiringEntryInReport = true;
            this.IncludeExpiringWarrantyInReport = true;
            this.IncludeExpiringSoftwareRenewalInReport = true;
            this.IncludeExpiringPassportInReport = true;



            // A plain count default. How it is checked against VPN traffic is left to the code
            // that reads it.
            IsOnlineVPNPacketCount = 3;

            this.AppActivateAutoFocus = true;
            this.AutoFocusDashboard = true;
            this.AutoFocusTabOnItemSelect = true;
            this.AutoFocusItemOnTabSelect = true;
            ForceFullReconnectWithRDPGateway = true;

            this.ClipboardSecureCopyDelay = 100;
            this.ClipboardCopy = ClipboardCopyMethod.SendKeys;

            this.CredentialCopyOption = CredentialCopyOptionMode.Both;

            this.DefaultConnectionTabVisibility = DefaultBoolean.True;

            // The local log starts unfiltered, with `AllDates` as its date filter, and its version
            // and message filters set to empty strings.
            this.LocalLogDateFilter = DateFilter.AllDates;
            this.LocalLogDateUsed = true;
            this.LocalLogVersion = String.Empty;
            this.LocalLogMessage = String.Empty;


            this.LogConnectionDateFilter = DateFilter.AllDates;
            this.LogGlobalDateFilter = DateFilter.AllDates;

            this.ReOpenLastDatasource = true;

            this.UseDefaultRegistration = true;

            this.ServerRemoteManagementWebBrowserEmbedded = true;

            // The language starts as the culture name `en-US`. This string is in the standard
            // language-region tag format.
            this.CurrentLanguage = "en-US";

            // The application password is set to `null`, unlike the empty strings used for the
            // other text settings in this constructor, and encryption of it is off by default.
            this.ApplicationPassword = null;
            this.ApplicationPasswordEncrypt = false;

            this.EncryptionInfo = String.Empty;

            this.ApplicationLogPath = String.Empty;

            this.AutoUpdateSuffix = String.Empty;
            this.DefaultScreenShotFolder = String.Empty;
            this.DefaultSaveAsDocumentPath = String.Empty;
            this.DownloadRecordingPath = String.Empty;
            this.DefaultImagePath = String.Empty;
            this.DefaultTemplatePath = String.Empty;
            this.LastOpenedPlayList = String.Empty;

            this.RDMOUserName = String.Empty;
            this.SelectedNewEntryItem = String.Empty;

            this.CheckForUpdateVersionToSkip = String.Empty;

            this.AutoRefreshStateInterval = 60;
            this.LoadSessionToolInSessions = true;
            this.UseConnectionLoaderManager = true;

            this.ProfilerLevel = 1;
            this.ProfilerShowByThread = true;

            this.TodoFilterOption = new TodoFilterOption();

            this.CheckForUpdateAtStartup = true;
            this.PingConnectionMode = PingConnectionMode.Auto;
            this.RDClientAdditionalParameters = String.Empty;
            this.RDClientInstallationPath = String.Empty;


            this.ErrorName = String.Empty;
            this.ErrorCompany = String.Empty;
            this.ErrorEmail = String.Empty;

            this.UseTempFolder = true;
            this.ConfirmExit = true;

            this.ShowSplashscreen = true;
            this.ShowFavoriteInConnectionList = true;

            this.LogConnection = LogConnectionType.Complete;
            this.PingTimeout = 100;
            this.PingContinuousWaitTime = 500;
            PingConnectionMethod = PingConnectionMethod.Ping;

            // The default port range runs from 1024 to 65535. That covers the top of the 16-bit
            // port space and leaves out the well-known ports 0 to 1023. For the range to mean
            // anything, the start value should stay at or below the end value.
            this.PortGeneratorBoundaries = true;
            this.PortGeneratorFromValue = 1024;
            this.PortGeneratorToValue = 65535;
            this.ShowSubTemplateInAddEntry = true;

            this.BatchOpenWaitInterval = 1;

            // Every maximum-item limit for filter, recently used, quick-connect and
            // comment-history lists starts at 10.
            this.FilterMaxItem = 10;
            this.MRUMaxItem = 10;
            this.MRUPasswordPatternMaxItem = 10;
            this.QuickConnectMaxItem = 10;
            this.LogMessageFilterMaxItem = 10;
            this.LogOnOpenCommentsFilterMaxItem = 10;
            this.LogOnCloseCommentsFilterMaxItem = 10;
            // The trailing space in this prefix keeps the prefix from running into whatever text
            // is placed after it.
            this.QuickConnectPrefix = "Quick connect - ";
            // This is a JPEG quality on the usual 0 to 100 scale. 94 favors image quality over
            // file size.
            this.ScreenshotJpegQuality = 94;

            this.OpenedConnectionAutoRefreshInterval = 10000;
            this.RefreshBeforeEdit = false;

            this.UpdateRepositoryUri = "https://updates.example/products.htm";

            this.DefaultMD5Hash = String.Empty;

            this.EnsureKeePassPresent = true;

            this.RDMOUrl = "https://cloud.example";

            this.KeePassDelay = 60;
            this.KeePassNameFilteringMode = KeePassNameFilteringMode.SubMatches;
            this.KeePassNameFilteringCaseSensitive = DefaultBoolean.False;
            this.KeePassFileChecking = TriStateBoolean.True;
            this.KeepDaldevelAccountLoggedIn = true;

            this.TreeViewFullRowSelect = true;

            this.CommandLineCodePage = 850;

            this.KeepOpenedOnDisconnectPingWait = 2000;

            this.PlayListConfirmationAtStartup = true;

            // Integer layout and timing defaults in this block have no units given here, so keep
            // their meaning consistent with the code that reads them.
            this.EmbeddedSplitterDistance = 310;

            // Every tray icon menu section starts enabled, so a new options object shows the full
            // tray menu.
            this.TrayiconIncludeDataSources = true;
            this.TrayiconIncludeVaults = true;
            this.TrayiconIncludeFilter = true;
            this.TrayiconIncludeMaximize = true;
            this.TrayiconIncludeMRU = true;
            this.TrayiconIncludeOpenedSessions = true;
            this.TrayiconIncludePlayList = true;
            this.TrayiconIncludeRestore = true;
            this.TrayiconIncludeSessions = true;
            this.TrayiconIncludeQuickConnect = true;
            this.TrayiconIncludeExternalTools = true;


            this.GrabInput = true;

            this.QuickConnectSorted = true;
            this.QuickConnectType = "RDP";
            this.AutoCloseTabOnDisconnect = true;

            this.UseRDPGenericCredential = true;
            this.UseRDPGatewayGenericCredential = true;

            // All six reset flags start `true`, and all `ShowXSectionPane` flags below start
            // `true`, so a fresh layout begins fully reset with every section pane visible.
            this.ResetNavigationPaneLayout = true;
            this.ResetFilterSettings = true;
            this.ResetQuickAccessToolBarLayout = true;
            this.ResetWindowsLayout = true;
            this.ResetTreeColumns = true;
            this.ResetFormsPlacement = true;

            this.ShowHeaderSectionPane = true;
            this.ShowFooterSectionPane = true;
            this.ShowSessionSectionPane = true;
            this.ShowTabbedSectionPane = true;
            this.ShowTabbedGroupSectionPane = true;
            this.ShowTabbedGroupSectionBar = true;
            this.ShowDashboardSectionPane = true;
            this.ShowTopSectionPane = true;
            this.ShowStatusBar = true;
            SearchEverywhereInAdd = true;
            FavoriteShowSubConnections = true;
            this.AutoLockTimeOut = 5;

            this.UseSQLConnection = true;

            this.ShowTabTitleInApplicationBar = true;

            this.ApplicationNameOverride = String.Empty;

            this.EmbeddedDelay = 1200;

            this.UseBoldFontInTreeView = true;

            this.CheckOpenedConnectionOnClose = true;
            this.CheckCheckedOutConnectionOnClose = true;

            // RDP defaults include best-fit scaling, version `v10_1`, and logging off through a
            // keyboard macro. `RDPLogOffMacroType` only chooses a macro, and that choice applies
            // because the log-off method is set to a keyboard macro.
            this.RDPScreenSizingMode = RDPScreenSizingMode.ScaleBestFit;
            this.RDPVersion = RDPVersion.v10_1;
            this.RDPLogOffMethod = RDPLogOffMethod.KeyboardMacro;
            this.RDPLogOffMacroType = RDPLogOffMacroType.KeyboardMacro3;
            RDPKeyboardLayout = String.Empty;
            UseSmartReconnectAction = true;

            this.VPNExistingSessionWaitTime = 5;

            this.DetailsRefreshDelay = 300;

            this.DefaultProxy = new ProxySettings();
            // A 320 by 240 thumbnail has a 4:3 aspect ratio. Changing only one of the two values
            // would distort that shape.
            this.VirtualMachineThumbnailHeight = 240;
            this.VirtualMachineThumbnailWidth = 320;

            this.DefaultMailToSubject = String.Empty;
            this.DefaultMailToBody = String.Empty;

            this.DefaultPlayList = String.Empty;

            this.TaskbarVisibility = UIElementVisibility.Visible;
            this.TrayiconVisibility = UIElementVisibility.Visible;

            // `DateTime.Today` gives the local date at midnight at the moment of construction. A
            // loaded file that contains a creation date replaces it with the stored value.
            this.CreationDate = DateTime.Today;

            this.MultiOpenConnectionWarning = true;
            // The warning is enabled, and its count threshold starts at 1.
            this.MultiOpenConnectionWarningCount = 1;



            this.TeamViewerManagerDatabaseInfo = String.Empty;
            this.TeamViewerIsIDAutoFormated = true;
            this.LoadSubConnectionInTreeView = true;
            this.ClearRDPPasswordOnDisconnect = true;

            this.GoogleAuthenticatorAccountNameOverride = string.Empty;

            this.RoboFormDevideId = String.Empty;

            this.AMTKVMDisplayMode = ConnectionDisplayMode.FullScreen;
            this.AMTKVMVNCType = VNCType.RealVNC;
            this.AMTKVMRedirectionType = IntelAMTKVMRedirectionType.RFB;

            this.DefaultVNCSelectDisplayMode = VNCSelectDisplayMode.Integrated;
            this.UseDirectXRenderingInVNC = true;

            this.AMTDisplayMode = ConnectionDisplayMode.FullScreen;
            this.AMTWebSecurityType = IntelAMTWebSecurityType.Default;
            this.AMTWebAuthMethodType = IntelAMTAuthMethodType.Auto;

            this.ShareUsageData = true;

            this.DefaultAWSConsoleRegion = AmazonRegionEndpoint.US_WEST_2;
            // These device values start as empty strings, so they are defined but blank until they
            // are set.
            TrueKeyDeviceToken = "";
            TrueKeyDeviceID = "";

            // Both refresh timers default to 10, in whatever unit their readers use.
            SynchronizerAutomaticRefreshTimer = 10;
            CheckForServerAvailabilityRefreshTimer = 10;

            SynchronizerEnableExecution = true;

            HttpBrowserLinkerRDMPort = 19443;

            this.WebBrowserExtensionMode = WebBrowserExtensionMode.DontAskAgain;

            this.ConfirmOnDragAndDropMove = true;

            // These Wake-on-LAN defaults are the port, an auto-close for its message, and the
            // number of seconds before that message closes. The seconds value applies only while
            // auto-close is on.
            WakeOnLanPort = 7;
            WakeOnLanAutoCloseMessageSeconds = 10;
            WakeOnLanAutoCloseMessage = true;

            PortScanTimeout = 5;

            this.IntelAMTKVMRedirectionType = IntelAMTKVMRedirectionType.RFB;

            this.OpenSessionShortcutSilent = true;

            this.FilterInterval = 300;

            ClearClipboardDelay = 10;

            NotificationDelay = 7;
            NotificationDontShowExpiredAfterCount = 60;

            RibbonExpanded = true;

            this.DefaultOpenEmbedded = true;
            ShowCredentialInTrayIcon = true;

            this.SelectedNewEntryNode = ItemTypeEnum.Group;

            this.DefaultDataEntryDisplayMode = ConnectionDisplayMode.ModalWindow;

            // A new options object points at a SQL data source location and has no repository
            // location.
            this.DataSourceLocation = DataSourceLocation.Sql;
            this.RepositoryLocation = RepositoryLocation.None;

            this.TreeViewItemHeight = 20;
            this.UseConnectionColorInTabText = true;

            this.ShowWelcomePage = true;

            this.ShowDataSourceNameInTreeView = true;

            this.LogGlobalDateUsed = true;
            this.LogGlobalGroupName = string.Empty;
            this.LogGlobalMachineName = string.Empty;
            this.LogGlobalMessage = string.Empty;
            this.LogGlobalOnOpenComments = string.Empty;
            this.LogGlobalOnCloseComments = string.Empty;
            this.LogGlobalUserName = string.Empty;

            this.ShowFilterDialogOnDoubleClick = true;
            this.IncludeKeywordInFilter = true;

            this.ClearFilterWhenOpeningPrivateVault = true;

            KeepSelectionOnClearFilter = true;

            LogMeInProcessTime = 400;

            DefaultCertificateCommonName = "localhost";
            DefaultCertificateKeySize = CertificateKeySize.RSA2048_256;

            TodoRefreshDelay = 2;

            AllowEmptyRDPPassword = true;

            DefaultRDPClientSpec = RDPClientSpec.Auto;

            RDPDisplayMode = ConnectionDisplayMode.ModalWindow;
            RDPDisplayMonitor = DisplayMonitor.Default;

            RDPApplicationIntegrationMode = ApplicationIntegrationMode.Application;

            RDPLoadAddOnsMode = DefaultBoolean.False;

            RDPReconnectOnWorkAreaMonitorChange = true;

            FreeRDPGatewayTransport = FreeRDPGatewayTransport.Auto;
            FreeRDPCodecLevel = FreeRDPCodecLevel.H264Avc420;

            RDPSendInputAsUnicode = DefaultBoolean.False;

            // Custom RDP width and height both start at 0, and no custom size is set here.
            RDPCustomWidth = 0;
            RDPCustomHeight = 0;

            AudioQualityMode = RDPAudioQualityMode.Medium;

            RDPTcpAcknowledgementTimeout = 9000;

            
            AzureBastionVPNMode = AzureBastionVPNMode.ForceDisconnect;

            // Three kinds of expiring item, plus passports, each warn 30 days ahead by default,
            // while to-do items use 7.
            NotificationExpiringDays = 30;
            NotificationExpiringPassportDays = 30;
            NotificationExpiringWarrantyDays = 30;
            NotificationExpiringSoftwareRenewalDays = 30;
            NotificationTodoDueDays = 7;
            EnablePluginsInEmbeddedChrome = true;

            GroupDashboardDisplayMode = GroupDashboardDisplayMode.GroupSubConnections;
            // Sets a display limit of 250 items, used together with the `GroupSubConnections` mode
            // above.
            GroupDashboardDisplayMax = 250;

            // A console screen buffer cannot be smaller than its window. These defaults keep the
            // buffer at 4000 rows by 192 columns and the window at 84 rows by 192 columns. The
            // buffer's row and column counts must stay at least as large as the window's if either
            // is changed.
            PowerShellBufferSizeRows = 4000;
            PowerShellBufferSizeCols = 192;
            PowerShellWindowSizeRows = 84;
            PowerShellWindowSizeCols = 192;
            PowerShellExecutionMode = PowerShellExecutionMode.Bypass;

            TerminalFontSize = 12;

            UsePuttyActiveX = true;
            AgentConnectionTimeOut = 15;

            // Duplicate entries get the suffix " - Copy". The `StartAt` method is paired with a
            // separate " - 000" format string, so both must be kept in step if the suffix method
            // changes.
            DuplicateEntrySuffix = " - Copy";
            DuplicateEntrySuffixMethod = DuplicateEntrySuffixMethod.StartAt;
            DuplicateEntryStartAtFormat = " - 000";

            WakeOnLANBroadcastIPAddress = string.Empty;

            NavBarDefaultOpenConnectionMode = OpenConnectionMode.InTabs;

            CapitalizeRibbonTitles = true;

            this.WebBrowserExtensionMode = WebBrowserExtensionMode.DontAskAgain;

            // Remote event log reading starts disabled, with all event types and a filter for
            // today ready for when it is turned on.
            this.RemoteEventLog = RemoteEventLog.Disabled;
            this.RemoteEventType = RemoteEventType.AllEvents;
            RemoteEventDateFilter = DateFilter.Today;

            CheckForUpdateType = AutoUpdateType.Errors;

            // `Initialize()` runs after all the assignments above and before those below. Anything
            // it sets for an earlier property replaces the earlier value. Anything assigned below
            // replaces what it set. Moving a default across this call can change the resulting
            // value.
            this.Initialize();

            // Assigned after `Initialize()`, so this date filter and the other settings below keep
            // these values no matter what that call set.
            LoginAttemptDateFilter = DateFilter.Today;

            // Each new `Option` gets its own terminal and inventory option objects, so two
            // instances never share them.
            Terminal = new TerminalOption();
            Inventory = new InventoryOption();

            // Video recording defaults are the default frame size, a frame rate of 5, a visible
            // cursor, opening the file location afterward, and the terminal as the source.
            VideoRecorderFrameSize = VideoRecorderFrameSize.Default;
            VideoRecorderFrameRate = 5;
            VideoRecorderShowCursor = true;
            VideoRecorderOpenFileLocation = true;
            VideoRecorderSource = VideoRecorderSource.Terminal;

            // These context menu flags start `true`, together with
            // `ContextMenuIncludeMacrosScriptsTools` declared above.
            ContextMenuIncludeFavorite = true;
            ContextMenuIncludePlayList = true;
            ContextMenuIncludeImportExport = true;
            ContextMenuIncludeTreeView = true;
            ContextMenuIncludeProperties = true;

            CopyOptionParameters = new ConnectionCopyParameters();

            PasswordManagerProFilterMode = PasswordManagerProFilterMode.Both;

            LastPassIsDesktopMode = true;

            PromptForCredentialsOnEmptyPrivateVaultSearchResult = true;
            SearchForSimilarCredentialsOnEmptyPrivateVaultSearchResult = true;

            CloseAllConnectionAction = CloseAllConnectionAction.NoPromptAll;

            FavoriteListViewShowGroups = true;

            // Error reports leave out application logs but include diagnostics by default.
            // Profiler logs are controlled by `ErrorIncludeProfilerLogs` declared above.
            ErrorIncludeApplicationLogs = false;
            ErrorIncludeDiagnostic = true;

            ForceLocalhostWithDynamicPort = DefaultBoolean.False;

            NewTwoFactorUpgrade = false;

            DisableUserGravatar = true;

            // This is the last default set. No later statement in the constructor changes it, so
            // only a loaded value can replace it.
            this.WaitProgressMode = WaitProgressMode.ShowAll;

        }

        #endregion

    }
}
