/*
 * Holds one slice of the application's option settings as public properties that XmlSerializer
 * reads and writes. Most settings are plain auto-properties whose DefaultValue attribute keeps
 * them out of the saved XML while they hold that value. Each string history list is kept in an
 * XmlIgnore binding list that the UI edits directly, and is saved through a paired string array
 * property. That array's getter drops blank entries on save, and its setter clears and refills the
 * same list on load. A few setters and getters change values on the way through: OfflineEngineType
 * turns two engine kinds into Private, and RDMOUrl falls back to a fixed address when empty.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    public partial class Option : IOption
    {
        /// <summary>
        /// DefaultValue does not set this value on a new object; XmlSerializer uses it only to skip
        /// writing the property when it equals the attribute, so when loading, a missing element
        /// leaves whatever value the object already had.
        /// </summary>
        [DefaultValue(TriStateBoolean.WhenEnabled)]
        public TriStateBoolean KeePassFileChecking {get;set;}

        /// <summary>
        /// With an empty-string default, an empty path is not written, and XmlSerializer also omits
        /// a null string, so either one is absent from the saved file.
        /// </summary>
        [DefaultValue("")]
        public string KeePassInstallationPath {get;set;}

        [DefaultValue(KeePassListPromptBehavior.Always)]
        public KeePassListPromptBehavior KeePassListPromptBehavior {get;set;}

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean KeePassNameFilteringCaseSensitive {get;set;}

        [DefaultValue(KeePassNameFilteringMode.Exact)]
        public KeePassNameFilteringMode KeePassNameFilteringMode {get;set;}

        [DefaultValue(TriStateBoolean.Default)]
        public TriStateBoolean KeePassOnlyFilterOnEnter {get;set;}

        [DefaultValue(false)]
        public bool KeePassUseCustomCredentials {get;set;}

        /// <summary>
        /// The attribute only records 2000 for serialization; any int, including zero or negative,
        /// is accepted by the setter.
        /// </summary>
        [DefaultValue(2000)]
        public int KeepOpenedOnDisconnectPingWait {get;set;}

        [DefaultValue(true)]
        public bool KeepSelectionOnClearFilter {get;set;}

        [DefaultValue(true)]
        public bool KeepDaldevelAccountLoggedIn {get;set;}

        [DefaultValue(KeeperCacheMode.Default)]
        public KeeperCacheMode KeeperCacheMode {get;set;}

        [DefaultValue(false)]
        public bool LargeFont {get;set;}

        [DefaultValue(false)]
        public bool LegacyOnlineDriveApi {get;set;}

        [DefaultValue("")]
        public string LastOpenedPlayList {get;set;}

        [DefaultValue(true)]
        public bool LastPassIsDesktopMode {get;set;}

        [DefaultValue(LastPassTwoFactorAuthenticationTrustMode.Ask)]
        public LastPassTwoFactorAuthenticationTrustMode LastPassTwoFactorTrustMode {get;set;}

        [DefaultValue(0)]
        public int LastSizeOfAddOnInfos {get;set;}

        [DefaultValue(true)]
        public bool LoadSessionToolInSessions {get;set;}

        [DefaultValue(true)]
        public bool LoadSubConnectionInTreeView {get;set;}

        [DefaultValue(DateFilter.All)]
        public DateFilter LocalLogDateFilter {get;set;}

        [DefaultValue(true)]
        public bool LocalLogDateUsed {get;set;}

        [DefaultValue(false)]
        public bool LocalLogErrorSilentUsed {get;set;}

        [DefaultValue(false)]
        public bool LocalLogErrorUsed {get;set;}

        [DefaultValue(false)]
        public bool LocalLogFatalErrorUsed {get;set;}

        [DefaultValue(false)]
        public bool LocalLogInfoUsed {get;set;}

        [DefaultValue("")]
        public string LocalLogMessage {get;set;}

        [DefaultValue(false)]
        public bool LocalLogMessageUsed {get;set;}

        [DefaultValue("")]
        public string LocalLogVersion {get;set;}

        [DefaultValue(false)]
        public bool LocalLogVersionUsed {get;set;}
        
        [DefaultValue(false)]
        public bool LockIntegratedSecurityForceCurrentlyLoggedOnUser {get;set;}

        [DefaultValue(LogConnectionType.AllConnection)]
        public LogConnectionType LogConnection {get;set;}

        [DefaultValue(DateFilter.All)]
        public DateFilter LogConnectionDateFilter {get;set;}

        [DefaultValue(false)]
        public bool LogConnectionDateFilterGetAll {get;set;}

        [DefaultValue(DateFilter.All)]
        public DateFilter LogGlobalDateFilter {get;set;}

        [DefaultValue(ConnectionLogGridDateKind.OpenDate)]
        public ConnectionLogGridDateKind LogGlobalDateKind {get;set;}

        [DefaultValue(true)]
        public bool LogGlobalDateUsed {get;set;}

        [DefaultValue("")]
        public string LogGlobalGroupName {get;set;}

        [DefaultValue("")]
        public string LogGlobalMachineName {get;set;}

        [DefaultValue("")]
        public string LogGlobalMessage {get;set;}

        [DefaultValue("")]
        public string LogGlobalOnCloseComments {get;set;}

        [DefaultValue("")]
        public string LogGlobalOnOpenComments {get;set;}

        [DefaultValue("")]
        public string LogGlobalUserName {get;set;}

        [DefaultValue(DateFilter.All)]
        public DateFilter LoginAttemptDateFilter {get;set;}

        [DefaultValue(true)]
        public bool LoginAttemptDateUsed {get;set;}

        [DefaultValue("")]
        public string LoginAttemptFailType {get;set;}

        [DefaultValue("")]
        public string LoginAttemptIP {get;set;}

        [DefaultValue("")]
        public string LoginAttemptPlatform {get;set;}

        [DefaultValue("")]
        public string LoginAttemptSource {get;set;}

        [DefaultValue("")]
        public string LoginAttemptUserName {get;set;}

        [DefaultValue(400)]
        public int LogMeInProcessTime {get;set;}

        /// <summary>
        /// Stored as its own setting; LogMessageFiltersArray below neither reads it nor trims the
        /// list to this size.
        /// </summary>
        [DefaultValue(10)]
        public int LogMessageFilterMaxItem {get;set;}

        /// <summary>
        /// XmlIgnore keeps this get-only list out of the XML; it reaches the file only through
        /// LogMessageFiltersArray.
        /// </summary>
        [XmlIgnore]
        public SortableBindingList<string> LogMessageFilters
        {
            get
            {
                // Returns the live field each time, not a copy, so UI bindings, the array setter
                // and anything calling Add all change the one list that the next save reads.
                return this.logMessageFilters;
            }
        }

        /// <summary>
        /// XmlSerializer calls this getter when saving and the setter with a freshly built array
        /// when loading, which is how the ignored list above round-trips.
        /// </summary>
        public string[] LogMessageFiltersArray
        {
            get
            {
                // A new list is built per call, so the array returned is a snapshot; editing it
                // does not reach logMessageFilters.
                var items = new List<string>();
                foreach(var filter in LogMessageFilters)
                {
                    // The test uses trimmed text but the kept entry is the original; for example
                    // "ping", "   " and " db " yield ["ping", " db "].
                    if(!string.IsNullOrEmpty(StringUtils.NullToEmpty(filter).Trim()))
                    {
                        items.Add(filter);
                    }
                }
                return items.ToArray();
            }
            set
            {
                // Clearing first makes the setter a full replace rather than an append, and a null
                // array leaves the list empty.
                this.logMessageFilters.Clear();
                if (value == null) {
                    return;
                }
                // Entries are copied as given, blanks and duplicates included; blanks stay in the
                // live list until the next read of the getter leaves them out of the saved array.
                foreach (var s in value)
                {
                    this.logMessageFilters.Add(s);
                }
            }
        }

        /// <summary>
        /// Like LogMessageFilterMaxItem, not applied by the array setter below.
        /// </summary>
        [DefaultValue(10)]
        public int LogOnCloseCommentsFilterMaxItem {get;set;}

        /// <summary>
        /// Same pattern as LogMessageFilters: XmlIgnore list shared by reference, saved through the
        /// array property that follows.
        /// </summary>
        [XmlIgnore]
        public SortableBindingList<string> LogOnCloseCommentsFilters
        {
            get
            {
                return this.logOnCloseCommentsFilters;
            }
        }

        /// <summary>
        /// Blank-dropping getter and clear-then-refill setter, as in LogMessageFiltersArray, over
        /// logOnCloseCommentsFilters.
        /// </summary>
        public string[] LogOnCloseCommentsFiltersArray
        {
            get
            {
                var items = new List<string>();
                foreach(var filter in LogOnCloseCommentsFilters)
                {
                    // For example, entries "done", "" yield ["done"]; whitespace-only text counts
                    // as blank because of the Trim.
                    if(!string.IsNullOrEmpty(StringUtils.NullToEmpty(filter).Trim()))
                    {
                        items.Add(filter);
                    }
                }
                return items.ToArray();
            }
            set
            {
                this.logOnCloseCommentsFilters.Clear();
                if (value == null) {
                    return;
                }
                foreach (var s in value)
                {
                    this.logOnCloseCommentsFilters.Add(s);
                }
            }
        }

        [DefaultValue(10)]
        public int LogOnOpenCommentsFilterMaxItem {get;set;}

        /// <summary>
        /// Same pattern again, for the open-comment history.
        /// </summary>
        [XmlIgnore]
        public SortableBindingList<string> LogOnOpenCommentsFilters
        {
            get
            {
                return this.logOnOpenCommentsFilters;
            }
        }

        /// <summary>
        /// Same filter-on-read, replace-on-write rules as the two array properties above; a null
        /// assignment empties logOnOpenCommentsFilters.
        /// </summary>
        public string[] LogOnOpenCommentsFiltersArray
        {
            get
            {
                var items = new List<string>();
                foreach(var filter in LogOnOpenCommentsFilters)
                {
                    if(!string.IsNullOrEmpty(StringUtils.NullToEmpty(filter).Trim()))
                    {
                        items.Add(filter);
                    }
                }
                return items.ToArray();
            }
            set
            {
                this.logOnOpenCommentsFilters.Clear();
                if (value == null) {
                    return;
                }
                foreach (var s in value)
                {
                    this.logOnOpenCommentsFilters.Add(s);
                }
            }
        }

        [DefaultValue(0)]
        public int MainFormMinimalHeight {get;set;}

        [DefaultValue(0)]
        public int MainFormMinimalWidth {get;set;}

        [DefaultValue(false)]
        public bool MinimizeOnClose {get;set;}

        [DefaultValue(false)]
        public bool MinimizeOnOpenExternal {get;set;}

        [DefaultValue(10)]
        public int MRUMaxItem {get;set;}

        [DefaultValue(10)]
        public int MRUPasswordPatternMaxItem {get;set;}

        [DefaultValue(true)]
        public bool MultiOpenConnectionWarning {get;set;}

        [DefaultValue(1)]
        public int MultiOpenConnectionWarningCount {get;set;}

        [DefaultValue(OpenConnectionMode.Default)]
        public OpenConnectionMode NavBarDefaultOpenConnectionMode {get;set;}

        [DefaultValue(false)]
        public bool NetworkScanEditImported {get; set;}

        [DefaultValue(false)]
        public bool NewTwoFactorUpgrade {get; set;}

        [DefaultValue(false)]
        public bool NoInternetConnection { get; set; }

        [DefaultValue(7)]
        public int NotificationDelay {get; set;}

        [DefaultValue(false)]
        public bool NotificationDontShowExpiredAfter {get; set;}

        [DefaultValue(60)]
        public int NotificationDontShowExpiredAfterCount {get; set;}

        [DefaultValue(30)]
        public int NotificationExpiringDays {get; set;}

        [DefaultValue(30)]
        public int NotificationExpiringPassportDays {get; set;}

        [DefaultValue(30)]
        public int NotificationExpiringSoftwareRenewalDays {get; set;}

        [DefaultValue(30)]
        public int NotificationExpiringWarrantyDays {get; set;}

        [DefaultValue(7)]
        public int NotificationTodoDueDays {get; set;}
        
        /// <summary>
        /// Backed by a field so the setter can coerce values; the Local default is not written to
        /// the XML.
        /// </summary>
        [DefaultValue(OfflineEngineType.Local)]
        public OfflineEngineType OfflineEngineType
        {
            get {
                return this.offlineEngineType;
            }
            set {
                offlineEngineType = value;
                // Setting Software or TeamDrive stores Private instead, so assigning TeamDrive
                // then reading returns Private; other values are kept. Because XmlSerializer loads
                // through this setter, a saved file holding either value comes back as Private.
                if(value == OfflineEngineType.Software ||
                    value == OfflineEngineType.TeamDrive)
                {
                    offlineEngineType = OfflineEngineType.Private;
                }
            }
        }
        
        [DefaultValue(false)]
        public bool OfflineNtfsEncryption {get;set;}

        [DefaultValue(10000)]
        public int OpenedConnectionAutoRefreshInterval {get;set;}

        [DefaultValue(true)]
        public bool OpenSessionShortcutSilent {get;set;}

        /// <summary>
        /// A null default keeps an unset array out of the XML; XmlSerializer writes a non-null
        /// byte[] as base64 text.
        /// </summary>
        [DefaultValue(null)]
        public byte[] OptionEncryptionPacked
        {
            get; 
            set;
        }

        /// <summary>
        /// Same serialization rule as OptionEncryptionPacked.
        /// </summary>
        [DefaultValue(null)]
        public byte[] OptionSensitivePacked
        {
            get; 
            set;
        }

        public bool OptionsLoaded { get; set; }

        /// <summary>
        /// Unlike the string lists, the backing field is exposed both ways: the setter stores the
        /// caller's list reference itself, so later changes the caller makes to that list are seen
        /// here, and null is stored as is.
        /// </summary>
        public List<PasswordConfiguration> PasswordConfigurationTemplates
        {
            get
            {
                return this.passwordConfigurationTemplates;
            }
            set
            {
                this.passwordConfigurationTemplates = value;
            }
        }

        /// <summary>
        /// Stores the given object reference directly; the getter hands back that same instance, so
        /// changes through it alter this setting without calling the setter.
        /// </summary>
        public PasswordConfiguration PasswordGenerator
        {
            get
            {
                return this.passwordGenerator;
            }
            set
            {
                this.passwordGenerator = value;
            }
        }

        [DefaultValue(PasswordManagerProFilterMode.Contain)]
        public PasswordManagerProFilterMode PasswordManagerProFilterMode {get;set;}

        [DefaultValue("")]
        public string PasswordVaultManagerInstallationPath {get;set;}

        [DefaultValue("")]
        public string PCAnywhereInstallationPath {get;set;}

        [DefaultValue("")]
        public string PCAnywherePath {get;set;}

        [DefaultValue(false)]
        public bool PersonalApplyFilter {get;set;}

        [DefaultValue(false)]
        public bool PingBeforeLoadFromInventory {get;set;}

        [DefaultValue(PingConnectionMethod.SendECHOCommand)]
        public PingConnectionMethod PingConnectionMethod {get;set;}

        [DefaultValue(PingConnectionMode.Continuous)]
        public PingConnectionMode PingConnectionMode {get;set;}

        [DefaultValue(false)]
        public bool PingContinuousUndocked {get;set;}

        [DefaultValue(500)]
        public int PingContinuousWaitTime {get;set;}

        [DefaultValue(100)]
        public int PingTimeout {get;set;}

        [DefaultValue(true)]
        public bool PlayListConfirmationAtStartup {get;set;}

        [DefaultValue(false)]
        public bool PlayListDisableCountWarningOnOpen {get;set;}

        [DefaultValue(true)]
        public bool PortGeneratorBoundaries {get;set;}

        /// <summary>
        /// With PortGeneratorToValue the default range is 1024 to 65535; the setters take any int
        /// and nothing here checks that From does not exceed To.
        /// </summary>
        [DefaultValue(1024)]
        public int PortGeneratorFromValue {get;set;}

        [DefaultValue(false)]
        public bool PortGeneratorIncludePortsUsedInSessions {get;set;}

        [DefaultValue(false)]
        public bool PortGeneratorIncludeRegisteredPorts {get;set;}

        [DefaultValue(false)]
        public bool PortGeneratorIncludeWellKnownPorts {get;set;}

        [DefaultValue(65535)]
        public int PortGeneratorToValue {get;set;}

        [DefaultValue(5)]
        public int PortScanTimeout {get;set;}

        [DefaultValue(192)]
        public int PowerShellBufferSizeCols {get;set;}

        [DefaultValue(4000)]
        public int PowerShellBufferSizeRows {get;set;}

        [DefaultValue(PowerShellExecutionMode.Embedded)]
        public PowerShellExecutionMode PowerShellExecutionMode {get;set;}

        [DefaultValue("")]
        public string PowerShellInstallationPath {get;set;}

        [DefaultValue(192)]
        public int PowerShellWindowSizeCols {get;set;}

        [DefaultValue(84)]
        public int PowerShellWindowSizeRows {get;set;}

        [DefaultValue(false)]
        public bool ProfilerIncludeTimestamp {get;set;}

        [DefaultValue(1)]
        public int ProfilerLevel {get;set;}

        [DefaultValue(true)]
        public bool ProfilerShowByThread {get;set;}

        [DefaultValue(false)]
        public bool PromptDataSourceOnStartUp {get;set;}

        [DefaultValue(true)]
        public bool PromptForCredentialsOnEmptyPrivateVaultSearchResult {get;set;}

        [DefaultValue(false)]
        public bool PromptForOfflineAccess {get;set;}

        [DefaultValue(false)]
        public bool PromptOnboardingOnStartUp {get;set;}

        [DefaultValue("")]
        public string PSExecInstallationPath {get;set;}

        [DefaultValue("")]
        public string PuttyInstallationPath {get;set;}

        /// <summary>
        /// XmlIgnore list returned by reference each time; QuickConnectArray below is the
        /// serialized form.
        /// </summary>
        [XmlIgnore]
        public SortableBindingList<string> QuickConnect
        {
            get
            {
                return this.quickConnect;
            }
        }

        /// <summary>
        /// Same rules as LogMessageFiltersArray: the getter drops entries whose trimmed text is
        /// empty, and the setter clears quickConnect, then adds every element in order, or leaves
        /// it empty on null.
        /// </summary>
        public string[] QuickConnectArray
        {
            get
            {
                var items = new List<string>();
                foreach(var entry in QuickConnect)
                {
                    // For example, ["srv01", "  ", "srv02"] is saved as ["srv01", "srv02"].
                    if(!string.IsNullOrEmpty(StringUtils.NullToEmpty(entry).Trim()))
                    {
                        items.Add(entry);
                    }
                }
                return items.ToArray();
            }
            set
            {
                this.quickConnect.Clear();
                if (value == null) {
                    return;
                }
                foreach (var s in value)
                {
                    this.quickConnect.Add(s);
                }
            }
        }

        /// <summary>
        /// Not enforced by QuickConnectArray; the setter keeps every element it is given.
        /// </summary>
        [DefaultValue(10)]
        public int QuickConnectMaxItem {get;set;}

        /// <summary>
        /// The trailing space is part of the default; XmlSerializer compares the whole string, so a
        /// value without that space would be written to the file.
        /// </summary>
        [DefaultValue("Quick connect - ")]
        public string QuickConnectPrefix {get;set;}

        [DefaultValue(true)]
        public bool QuickConnectSorted {get;set;}

        /// <summary>
        /// A plain string rather than an enum, so any text is stored unchecked.
        /// </summary>
        [DefaultValue("RDP")]
        public string QuickConnectType {get;set;}

        [DefaultValue(false)]
        public bool QuickSearchLaunchOnEnter {get;set;}

        [DefaultValue(false)]
        public bool QuickSearchUseSearchOperators {get;set;}

        [DefaultValue("")]
        public string RadminInstallationPath {get;set;}

        [DefaultValue("")]
        public string RDClientAdditionalParameters {get;set;}

        [DefaultValue("")]
        public string RDClientInstallationPath {get;set;}

        [DefaultValue(false)]
        public bool RDMOAutomaticSignIn {get;set;}

        /// <summary>
        /// The attribute matches the getter's fallback, so an empty backing field reads as the
        /// default and is not written to the XML.
        /// </summary>
        [DefaultValue("https://cloud.vendor.example")]
        public string RDMOUrl
        {
            get {
                // IsNullOrEmpty covers both null and "", but a whitespace-only value is returned
                // unchanged.
                return string.IsNullOrEmpty (this.rdmoUrl) ? "https://cloud.vendor.example" : this.rdmoUrl;
            }
            set {
                // Stores the raw value; assigning "" or null makes later reads return the fixed
                // address, so clearing the field restores the default instead of leaving it blank.
                rdmoUrl = value;
            }
        }

        [DefaultValue("")]
        public string RDMOUserName {get;set;}

        [DefaultValue(ApplicationIntegrationMode.HideRDPWindow)]
        public ApplicationIntegrationMode RDPApplicationIntegrationMode {get;set;}

        [DefaultValue(AuthentificationLevel.ConnectIfServerAuthenticationFail)]
        public AuthentificationLevel RDPAuthenticationLevel {get;set;}

        [DefaultValue(0)]
        public int RDPCustomHeight {get;set;}

        [DefaultValue(0)]
        public int RDPCustomWidth {get;set;}

        [DefaultValue(false)]
        public bool RDPDisableRunDialogCheck {get;set;}

        [DefaultValue(ConnectionDisplayMode.External)]
        public ConnectionDisplayMode RDPDisplayMode {get;set;}

        [DefaultValue(DisplayMonitor.Default)]
        public DisplayMonitor RDPDisplayMonitor {get;set;}

        [DefaultValue(ScreenSize.LastKnownSize)]
        public ScreenSize RDPDisplaySize {get;set;}

        [DefaultValue("")]
        public string RDPKeyboardLayout {get;set;}

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean RDPLoadAddOnsMode {get;set;}

        [DefaultValue(false)]
        public bool RDPLogOffDisableOnMultipleSelection {get;set;}

        [DefaultValue(RDPLogOffMacroType.Logout)]
        public RDPLogOffMacroType RDPLogOffMacroType {get;set;}

        [DefaultValue(RDPLogOffMethod.SendMacroKeys)]
        public RDPLogOffMethod RDPLogOffMethod {get;set;}

        [DefaultValue(false)]
        public bool RDPLogOffWhenDisconnecting {get;set;}

        [DefaultValue(false)]
        public bool RDPOpenPromptCredentialHandleByHost {get;set;}

        [DefaultValue(ReconnectMode.KeepActiveUntilRebootOrLogOff)]
        public ReconnectMode RDPReconnectMode {get;set;}

        [DefaultValue(true)]
        public bool RDPReconnectOnWorkAreaMonitorChange {get;set;}

        [DefaultValue(RDPScreenSizingMode.Desktop)]
        public RDPScreenSizingMode RDPScreenSizingMode {get;set;}

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean RDPSendInputAsUnicode {get; set;}

        /// <summary>
        /// As with the other numeric defaults, the attribute documents 9000 for serialization only;
        /// the setter accepts any int.
        /// </summary>
        [DefaultValue(9000)]
        public int RDPTcpAcknowledgementTimeout {get;set;}

        [DefaultValue(RDPVersion.Auto)]
        public RDPVersion RDPVersion {get;set;}
        
        [DefaultValue(false)]
        public bool ReconnectOnDoubleClick {get;set;}

        [DefaultValue(false)]
        public bool RedirectLicenseToStaging {get;set;}

        [DefaultValue(false)]
        public bool RedirectCrmToStaging { get; set; }

        [DefaultValue(false)]
        public bool RedirectStoreToStaging { get; set; }

        [DefaultValue(false)]
        public bool RefreshBeforeEdit {get;set;}

        [DefaultValue(false)]
        public bool ReloadAgentOnDataSourceVaultChange {get;set;}

        [DefaultValue("")]
        public string RemoteAssistanceInstallationPath {get;set;}

        [DefaultValue(DateFilter.LastWeek)]
        public DateFilter RemoteEventDateFilter {get;set;}

        [DefaultValue(RemoteEventLog.System)]
        public RemoteEventLog RemoteEventLog {get;set;}

        [DefaultValue(RemoteEventType.Information)]
        public RemoteEventType RemoteEventType {get;set;}

        [DefaultValue(true)]
        public bool ReOpenLastDatasource {get;set;}

        /// <summary>
        /// Unlike the string arrays, this getter copies reports without filtering, so any null or
        /// duplicate entries in the list are saved.
        /// </summary>
        public OptionReport[] ReportsArray
        {
            get { 
                return this.reports.ToArray();
            }
            set { 
                // Clearing before AddRange makes loading replace the reports rather than append to
                // earlier ones; a null array leaves the list empty.
                this.reports.Clear();
                if (value == null) {
                    return;
                }
                this.reports.AddRange(value);
            }
        }

        /// <summary>
        /// The enum default is not written; only a changed location appears in the XML.
        /// </summary>
        [DefaultValue(RepositoryLocation.Appdata)]
        public RepositoryLocation RepositoryLocation {get;set;}

        [DefaultValue(true)]
        public bool ResetFilterSettings {get;set;}

        [DefaultValue(true)]
        public bool ResetFormsPlacement {get;set;}

        [DefaultValue(true)]
        public bool ResetNavigationPaneLayout {get;set;}

        [DefaultValue(true)]
        public bool ResetQuickAccessToolBarLayout {get;set;}

        [DefaultValue(true)]
        public bool ResetTreeColumns {get;set;}

        [DefaultValue(true)]
        public bool ResetWindowsLayout {get;set;}

        [DefaultValue(true)]
        public bool RibbonExpanded {get;set;}

        [DefaultValue("")]
        public string RoboFormDevideId {get;set;}

        [DefaultValue("")]
        public string SafariInstallationPath {get;set;}

    }
}
