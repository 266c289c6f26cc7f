/*
 * Holds part of the application options object's settings. Most members are auto-properties whose
 * DefaultValue attributes let XmlSerializer skip writing a value that equals the default.
 * Collection settings live in lists marked XmlIgnore, and the serializer uses array wrappers
 * instead: each getter returns a copy, and each setter clears the backing list and refills it, so
 * the list instance never changes. Reading Templates runs a migration pass and saves the options
 * when that pass reports a change. A few string settings pass through UnsafeEncryptionManager with
 * Key() before being stored. Token moves registration data between RegistrationManager and the
 * serialized text.
 */
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    public partial class Option : Daldevel.RemoteDesktopManager.Business.IOption
    {
        /// <summary>
        /// Every read runs MigrateLocalTemplates over a copy of the list. Contents are replaced
        /// only when it reports a change, so a plain read can trigger OptionManager.SaveOptions.
        /// TemplateArray reads through this property, so serializing the templates runs the same
        /// pass.
        /// </summary>
        [XmlIgnore]
        public Daldevel.RemoteDesktopManager.Business.SortableBindingList<Daldevel.RemoteDesktopManager.Business.Connection> Templates
        {
            get
            {
	            Daldevel.RemoteDesktopManager.Business.Connection[] localTemplates = MigrateLocalTemplates(templates.ToArray(), out bool templatesChanged);
	            
	            if (templatesChanged)
	            {
		            // Clear then AddRange keeps the same list instance, so any code already
		            // holding the reference sees the migrated entries instead of a stale list.
		            templates.Clear();
		            templates.AddRange(localTemplates);
		            
		            // The save runs only after the migrated entries are back in the list, so the
		            // saved options include them.
		            OptionManager.SaveOptions(false);
	            }

                return templates;
            }
        }

        /// <summary>
        /// Array of templates available.
        /// </summary>
        [XmlIgnore]
        public Daldevel.RemoteDesktopManager.Business.SortableBindingList<Daldevel.RemoteDesktopManager.Business.UserInfoTemplate> UserTemplates => userTemplates;

		/// <summary>
        /// Array of templates available.
        /// </summary>
		public Daldevel.RemoteDesktopManager.Business.UserInfoTemplate[] UserTemplatesArray
        {
            // The getter returns a snapshot that callers can change without touching
            // userTemplates. The setter replaces the contents of the existing list rather than the
            // list itself.
            get { return UserTemplates.ToArray(); }
            set
            {
                userTemplates.Clear();
                userTemplates.AddRange(value);
            }
        }

        /// <summary>
        /// Array of variables available.
        /// </summary>
        public OptionVariable[] VariablesArray
        {
            // The getter copies the list, so editing the returned array leaves the stored
            // variables unchanged.
            get { return variables.ToArray(); }
            set
            {
                variables.Clear();

                // A null array, such as when the element is missing from the XML, leaves the list
                // empty instead of reaching AddRange.
                if (value == null)
                {
                    return;
                }

                variables.AddRange(value);
            }
        }

        /// <summary>
        /// Configuration of the application
        /// </summary>
        public OptionUILayout UILayoutOption { get; set; }
        /// <summary>
        /// Configuration of the terminal (ssh console)
        /// </summary>
        public TerminalOption Terminal { get; set; }
        public DataSources.TodoFilterOption TodoFilterOption { get; set; }

        /// <summary>
        /// The attribute only tells the serializer which value it may skip writing; it does not set
        /// the property, which starts at the C# default unless assigned elsewhere.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowLiveSession { get; set; }

        /// <summary>
        /// Array of recorded selected filter visible in the filter window.
        /// </summary>
        public DataSources.LogFilter[] SavedLogFilterArray
        {
            // Null entries in the live list are dropped, so the written array never contains null.
            // For example, a list of [A, null, B] is written as [A, B].
            get
            {
                List<DataSources.LogFilter> retValue = new List<DataSources.LogFilter>();

                foreach (DataSources.LogFilter item in this.SavedLogFilterList)
                {
                    if (item != null)
                    {
                        retValue.Add(item);
                    }
                }

                return retValue.ToArray();
            }
            set
            {
                // The setter copies value as given, nulls included. Any null stays in
                // SavedLogFilterList until the getter filters it out on the next write.
                this.savedLogFilterList.Clear();
                if (value == null)
                {
                    return;
                }
                foreach (DataSources.LogFilter item in value)
                {
                    this.savedLogFilterList.Add(item);
                }
            }
        }

        /// <summary>
        /// Live list, shared by reference and skipped by the serializer; SavedLogFilterArray is its
        /// stored form.
        /// </summary>
        [XmlIgnore]
        public List<DataSources.LogFilter> SavedLogFilterList
        {
            get { return savedLogFilterList; }
        }

        public string[] ConsultedFeedbackIDArray
        {
            // Null and empty IDs are left out of the written array.
            get
            {
                List<string> retValue = new List<string>();

                foreach (string item in this.ConsultedFeedbackIDList)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        retValue.Add(item);
                    }
                }

                return retValue.ToArray();
            }
            set
            {
                // Only the first copy of each duplicate is kept, but empty strings are not
                // filtered here. For example, ["x", "", "x", "y"] becomes the list ["x", "", "y"],
                // which the getter then writes as ["x", "y"]. The Contains check is a linear scan,
                // so each added item costs time in proportion to the list length.
                this.consultedFeedbackIDList.Clear();
                if (value == null)
                {
                    return;
                }

                foreach (string item in value)
                {
                    if (!this.consultedFeedbackIDList.Contains(item))
                    {
                        this.consultedFeedbackIDList.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Live list returned by reference; code that adds to it directly bypasses the duplicate
        /// check in the array setter.
        /// </summary>
        [XmlIgnore]
        public List<string> ConsultedFeedbackIDList
        {
            get { return consultedFeedbackIDList; }
        }

        public SearchItemParameters[] SavedSearchItemParametersArray
        {
            // Follows the log filter pattern: nulls are removed when the array is read, but they
            // are kept when it is assigned.
            get
            {
                List<SearchItemParameters> retValue = new List<SearchItemParameters>();

                foreach (SearchItemParameters item in this.savedSearchItemParameters)
                {
                    if (item != null)
                    {
                        retValue.Add(item);
                    }
                }

                return retValue.ToArray();
            }
            set
            {
                this.savedSearchItemParameters.Clear();
                if (value == null)
                {
                    return;
                }
                foreach (SearchItemParameters item in value)
                {
                    this.savedSearchItemParameters.Add(item);
                }
            }
        }

        /// <summary>
        /// Serializer-ignored live list behind SavedSearchItemParametersArray.
        /// </summary>
        [XmlIgnore]
        public List<SearchItemParameters> SavedSearchItemParametersList
        {
            get { return savedSearchItemParameters; }
        }

		/// <summary>
		/// For each of these flags, the value in the attribute is the one that XmlSerializer leaves
		/// out of the file. A missing element therefore means the property was left at whatever
		/// value it held before loading.
		/// </summary>
		[DefaultValue(true)]
		public bool ShowSplashscreen { get; set; }
		
		[DefaultValue(false)]
		public bool TrayiconIncludeAdhocRDP { get; set; }

		[DefaultValue(true)]
		public bool TrayiconIncludeDataSources { get; set; }

		[DefaultValue(true)]
		public bool TrayiconIncludeExternalTools { get; set; }

		[DefaultValue(true)]
		public bool TrayiconIncludeFilter { get; set; }

		[DefaultValue(true)]
		public bool TrayiconIncludeMaximize { get; set; }

		[DefaultValue(true)]
		public bool TrayiconIncludeMRU { get; set; }

		[DefaultValue(true)]
		public bool TrayiconIncludeOpenedSessions { get; set; }

		[DefaultValue(true)]
		public bool TrayiconIncludePlayList { get; set; }

		[DefaultValue(true)]
		public bool TrayiconIncludeQuickConnect { get; set; }

		[DefaultValue(true)]
		public bool TrayiconIncludeRestore { get; set; }

		[DefaultValue(true)]
		public bool TrayiconIncludeSessions { get; set; }
		
        [DefaultValue(true)]
        public bool TrayiconIncludeVaults { get; set; }

        /// <summary>
        /// Gets or sets the option to show the indent or the lines in the connection tree
        /// </summary>
		[DefaultValue(0)]
		public int TreeViewItemIndent { get; set; }

		[DefaultValue("")]
		public string TeamViewerInstallationPath { get; set; }

		[DefaultValue(true)]
		public bool TeamViewerIsIDAutoFormated { get; set; }
		
		[DefaultValue(false)]
		public bool StartKeyAgentOnApplicationStart { get; set; }

		[XmlIgnore]
		public string TeamViewerManagerDatabaseInfo
		{
			get
			{
				if (string.IsNullOrEmpty(TeamViewerManagerSafeDatabaseInfo))
				{
					return string.Empty;
				}

				return UnsafeEncryptionManager.Deobfuscate(TeamViewerManagerSafeDatabaseInfo, Key());
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					TeamViewerManagerSafeDatabaseInfo = string.Empty;
					return;
				}

				TeamViewerManagerSafeDatabaseInfo = UnsafeEncryptionManager.Obfuscate(value, Key());
			}
		}

		/// <summary>
		/// This is use to save the selected entry type in the current data tree view.
		/// </summary>
		public ItemTypeEnum SelectedNewEntryNode { get; set; }

        [DefaultValue(true)]
        public bool ShareUsageData { get; set; }

        /// <summary>
        /// This is used to save the selected Entry Group in the current data tree view
        ///  </summary>

        [DefaultValue("")]
		public string SelectedNewEntryItem { get; set; }

		[DefaultValue(true)]
		public bool ShowSubTemplateInAddEntry { get; set; }

		/// <summary>
		/// default(T) is the enum member with value zero, so the serializer omits this setting when
		/// it holds that member.
		/// </summary>
		[DefaultValue(default(TeamViewerManagerDatabaseType))]
		public TeamViewerManagerDatabaseType TeamViewerManagerDatabaseType { get; set; }

		[DefaultValue("")]
		public string TightVNCInstallationPath { get; set; }

		[DefaultValue(false)]
		public bool TodoGlobalAutoRefreshChecked { get; set; }

		[DefaultValue(60)]
		public int TodoRefreshDelay { get; set; }

		[DefaultValue(0)]
		public int SplitterDistance { get; set; }

		[DefaultValue("")]
		public string SkypeInstallationPath { get; set; }

		[DefaultValue("")]
		public string SNMPInstallationPath { get; set; }

		[DefaultValue(false)]
		public bool ShowPingTimeStamps { get; set; }

		[DefaultValue(true)]
		public bool UsePuttyActiveX { get; set; }

        /// <summary>
        /// The initializer and the attribute agree, so a newly built object writes nothing for this
        /// setting.
        /// </summary>
        [DefaultValue(false)]
        public bool UseOldPuttyIntegration { get; set; } = false;

		[DefaultValue("")]
		public string SonicVPNClientInstallationPath { get; set; }

		[DefaultValue(0)]
		public int StartupDelay { get; set; }

		[DefaultValue("")]
		public string StandardRegistrationDate { get; set; }

		[DefaultValue("")]
		public string StandardRegistrationEmail { get; set; }

        [DefaultValue(false)]
        public bool TeamViewerManagerIgnoreExistingSession { get; set; }

		[DefaultValue("")]
		public string StandardRegistrationTag { get; set; }

		[DefaultValue(true)]
		public bool UseOpenGLRenderingInVNC { get; set; }

		/// <summary>
		/// The getter returns a copy. The setter passes value straight to AddRange after clearing,
		/// with no null check, unlike VariablesArray and ShortcutDefinitions.
		/// </summary>
		public OptionSessionTool[] SessionTools
        {
            get { return sessionTools.ToArray(); }
			set
			{
				sessionTools.Clear();

				sessionTools.AddRange(value);
			}
        }

		/// <summary>
		/// The getter goes through Templates, so reading this array for serialization can run the
		/// migration and save. The setter hands the loaded array to MigrateAndAssignTemplates
		/// instead of filling the list directly.
		/// </summary>
		public Daldevel.RemoteDesktopManager.Business.Connection[] TemplateArray
        {
            get { return Templates.ToArray(); }
			set
			{
				MigrateAndAssignTemplates(value);
			}
		}

		/// <summary>
		/// Serialized counterpart of TeamViewerManagerDatabaseInfo; it holds the transformed text,
		/// and the empty string means no value.
		/// </summary>
		[DefaultValue("")]
		public string TeamViewerManagerSafeDatabaseInfo { get; set; }

		[DefaultValue(false)]
		public bool ShowGroupInTabTitle { get; set; }

		/// <summary>
		/// True only when DebugLevel is exactly 10; a level of 9 or 11 returns false. With no
		/// setter, XmlSerializer does not write this property.
		/// </summary>
		public bool ShowCommandLineParams
        {
            get
            {
                return this.DebugLevel == 10;
            }
        }

        /// <summary>
        /// Not backed by a field. Each read builds a fresh SerialToken from RegistrationManager's
        /// current state, serializes it to a string and transforms it with Key(). Writing the
        /// options file therefore captures whatever registration is active at that moment.
        /// </summary>
        public string Token
        {
            get
            {
                SerialToken serial = new SerialToken();

                string pwd = RegistrationManager.Serial;
                serial.Serial = RegistrationManager.Serial;
                // The JWT is requested for the serial just read, so the token always pairs the
                // serial with its own JWT.
                serial.SerialJwt = RegistrationManager.GetJwtForSerial(pwd);
                serial.DataSourceID = RegistrationManager.LicenseDatasourceID;

                var json = SerializationUtils.SaveObjectToString(serial);
                return UnsafeEncryptionManager.Obfuscate(json, Key());
            }
            set
            {
                // A null or empty token, such as when the element is absent, leaves the current
                // registration untouched.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // Steps run in the reverse order of the getter: first undo the transform, then
                // parse the text back into a SerialToken.
                value = UnsafeEncryptionManager.Deobfuscate(value, Key());

                var regToken = SerializationUtils.LoadObjectFromString<SerialToken>(value, true);

                // Only the serial and the data source ID are copied back. The JWT is not restored
                // from the token; the getter requests a new one from the serial on each read.
                RegistrationManager.Serial = regToken.Serial;
                RegistrationManager.LicenseDatasourceID = regToken.DataSourceID;
            }
        }

        [DefaultValue("")]
        public string TrueKeyDeviceToken { get; set; }

        [DefaultValue("")]
        public string TrueKeyDeviceID { get; set; }

        [DefaultValue("")]
        public string TSXClientInstallationPath { get; set; }

        [DefaultValue("")]
        public string UltraVNCInstallationPath { get; set; }

        [DefaultValue("http://updates.example/products.htm")]
        public string UpdateRepositoryUri { get; set; }

        [DefaultValue(false)]
        public bool SearchBasedOnSelectionFilter { get; set; }

        /// <summary>
        /// Set the style of the application.
        /// </summary>
        public WindowUIStyle Style { get; set; }

        /// <summary>
        /// The typeof/string form lets the attribute convert the member name "Show" into the enum
        /// value.
        /// </summary>
        [DefaultValue(typeof(UIElementVisibility), "Show")]
        public UIElementVisibility TaskbarVisibility { get; set; }

        /// <summary>
        /// Is the synchronizer enabled.
        /// </summary>
		[DefaultValue(true)]
		public bool SynchronizerEnableExecution { get; set; }

        [DefaultValue(false)]
        public bool SynchronizerForceAutomaticRefresh { get; set; }

		/// <summary>
		/// The getter returns a copy of shortcutDefinitions.
		/// </summary>
		public ShortcutDefinition[] ShortcutDefinitions
		{
			get { return shortcutDefinitions.ToArray(); }
			set
			{
				shortcutDefinitions.Clear();
				// A null or empty array both leave the list empty, so loading a file without this
				// element clears any shortcuts already present.
				if (!ArrayUtils.IsNullOrEmpty(value))
				{
					shortcutDefinitions.AddRange(value);
				}
			}
		}

		[DefaultValue(default(SessionRecordingVisualIndicatorMode))]
		public SessionRecordingVisualIndicatorMode SessionRecordingVisualIndicatorMode { get; set; }

		[DefaultValue(default(VideoRecorderCaptureMethod))]
		public VideoRecorderCaptureMethod VideoRecorderCaptureMethod { get; set; }

        [DefaultValue(0)]
        public int VideoQuality { get; set; }

        [DefaultValue(true)]
		public bool UseBoldFontInTreeView { get; set; }

		/// <summary>
		/// Allow to renderect the HTML in plain text or not.
		/// </summary>
		[DefaultValue(false)]
		public bool SecureNoteRenderHtmlInPlaintext { get; set; }

		[DefaultValue(true)]
		public bool ShowStatusBar { get; set; }

		[DefaultValue(true)]
		public bool ShowWelcomePage { get; set; }

		/// <summary>
		/// Indicate if we should use the RDP default credentials (cached) or ask every time.
		/// </summary>
		[DefaultValue(true)]
		public bool UseRDPGenericCredential { get; set; }

		/// <summary>
		/// Indicate if we should use the RDP default Gateway credentials (cached) or ask every time.
		/// </summary>
		[DefaultValue(true)]
		public bool UseRDPGatewayGenericCredential { get; set; }

        [DefaultValue(true)]
        public bool UseConnectionColorInTabText { get; set; }

		/// <summary>
		/// Are we using the SQLConnection.
		/// </summary>
		[DefaultValue(true)]
		public bool UseSQLConnection { get; set; }

		[DefaultValue(false)]
		public bool UseTouchUI { get; set; }

		[DefaultValue(false)]
		public bool UseDefaultSort { get; set; }
		
		/// <summary>
		/// Show deprecated data sources in the Password Managers.
		/// </summary>
		[DefaultValue(false)]
		public bool ShowDeprecatedDataSource { get; set; }

		[DefaultValue(false)]
		public bool ShowDeprecatedEntry { get; set; }

		[DefaultValue(false)]
		public bool ShowTreeViewGroupLast { get; set; }

		/// <summary>
		/// Show the footer in the embedded dashboard
		/// </summary>
		[DefaultValue(false)]
		public bool ShowFooterEmbedded { get; set; }

		/// <summary>
		/// During deserialization, XML elements that match no member of this type are collected
		/// here, and they are written back on save, so the options file keeps them across a load
		/// and save.
		/// </summary>
		[XmlAnyElement]
		public System.Xml.XmlElement[] UnknownProperties { get; set; }

		[DefaultValue(default(ShortcutOverlayMode))]
		public ShortcutOverlayMode ShortcutOverlayMode { get; set; }

		[DefaultValue(false)]
        public bool ShowCredentialSubConnections { get; set; }

		[DefaultValue(true)]
		public bool ShowCredentialInTrayIcon { get; set; }

	    [DefaultValue(false)]
	    public bool ShowContactSubConnections { get; set; }
	    
	    [DefaultValue(false)]
	    public bool ShowSyncSubConnections { get; set; }

		/// <summary>
		/// Show the footer section.
		/// </summary>
		[DefaultValue(true)]
		public bool ShowFooterSectionPane { get; set; }

		[DefaultValue(false)]
		public bool UseOldEditContextMenu { get; set; }
		
		[DefaultValue(true)]
		public bool ShowTabbedSectionPane { get; set; }
		
		[DefaultValue(true)]
		public bool ShowTabbedGroupSectionPane { get; set; }
		
		[DefaultValue(true)]
		public bool ShowTabbedGroupSectionBar { get; set; }
		
		[DefaultValue(true)]
		public bool ShowTopSectionPane { get; set; }
		
		[DefaultValue(true)]
		public bool ShowHeaderSectionPane { get; set; }

		[DefaultValue(true)]
		public bool ShowSessionSectionPane { get; set; }

		[DefaultValue(false)]
		public bool UseCurrentDirectoryForFavoriteFolderList { get; set; }

        [DefaultValue(false)]
        public bool UseCurrentDirectoryForMruList { get; set; }

        [DefaultValue(false)]
        public bool UseCurrentDirectoryForOffline { get; set; }

        [DefaultValue(false)]
        public bool UseCurrentDirectoryForPlayList { get; set; }

        [DefaultValue(true)]
		public bool UseConnectionLoaderManager { get; set; }

        [DefaultValue(true)]
        public bool UseTempFolder { get; set; }

		[DefaultValue(false)]
		public bool UseClassicDashboard { get; set; }

		[DefaultValue(false)]
		public bool UseClassicTrayIcon { get; set; }
		
		[DefaultValue(false)]
		public bool UseOldRibbon { get; set; }
		
		[DefaultValue(false)]
		public bool UseOldWebBrowserEngine { get; set; }

		[DefaultValue(false)]
		public bool UseLegacyKeepAlive { get; set; }
		
		[DefaultValue(false)]
		public bool UseLegacyActiveDirectoryComputerLister { get; set; }

		/// <summary>
		/// Terminal font size; the serializer omits it when it equals 12.
		/// </summary>
		[DefaultValue(12)]
		public int TerminalFontSize { get; set; }


		[DefaultValue(false)]
		public bool UseLegacyFolderImage { get; set; }
		
		[DefaultValue(typeof(TerminalCursorType), "Block")]
		public TerminalCursorType TerminalCursorType { get; set; }
		
		[DefaultValue(typeof(TerminalCursorBlink), "BlinkingOn")]
		public TerminalCursorBlink TerminalCursorBlink { get; set; }

		/// <summary>
		/// Terminal palette entries are stored as "#RRGGBB" strings. A color is written to the file
		/// only when it differs from the default shown in its attribute.
		/// </summary>
		[DefaultValue("#555555")]
		public string SSHTerminalColorBrightBlack { get; set; }

		[DefaultValue("#ADAAFF")]
		public string SSHTerminalColorBrightBlue { get; set; }

		[DefaultValue("#AFFFFF")]
		public string SSHTerminalColorBrightCyan { get; set; }

		[DefaultValue("#4DFF44")]
		public string SSHTerminalColorBrightGreen { get; set; }

		[DefaultValue("#FC2BFF")]
		public string SSHTerminalColorBrightMagenta { get; set; }

		[DefaultValue("#FC3B44")]
		public string SSHTerminalColorBrightRed { get; set; }

		[DefaultValue("#FFFFFF")]
		public string SSHTerminalColorBrightWhite { get; set; }

		[DefaultValue("#FFFFAD")]
		public string SSHTerminalColorBrightYellow { get; set; }

		[DefaultValue("#FFFFFF")]
		public string SSHTerminalColorCursorBackground { get; set; }

		[DefaultValue("#000000")]
		public string SSHTerminalColorCursorForeground { get; set; }

		[DefaultValue("#000000")]
		public string SSHTerminalColorDefaultBackground { get; set; }

		[DefaultValue("#FFFFFF")]
		public string SSHTerminalColorDefaultForeground { get; set; }

		[DefaultValue("#000000")]
		public string SSHTerminalColorNormalBlack { get; set; }

		[DefaultValue("#2828FF")]
		public string SSHTerminalColorNormalBlue { get; set; }

		[DefaultValue("#16AFAD")]
		public string SSHTerminalColorNormalCyan { get; set; }

		[DefaultValue("#00FF00")]
		public string SSHTerminalColorNormalGreen { get; set; }

		[DefaultValue("#AA00AD")]
		public string SSHTerminalColorNormalMagenta { get; set; }

		[DefaultValue("#FF0000")]
		public string SSHTerminalColorNormalRed { get; set; }

		[DefaultValue("#ADADAD")]
		public string SSHTerminalColorNormalWhite { get; set; }

		[DefaultValue("#ADB006")]
		public string SSHTerminalColorNormalYellow { get; set; }

		[DefaultValue("#FFFFFF")]
		public string SSHTerminalColorSelectionBackground { get; set; }

		[DefaultValue("#000000")]
		public string SSHTerminalColorSelectionForeground { get; set; }

		[DefaultValue(false)]
		public bool UseLegacyFavorites { get; set; }

		[DefaultValue(20)]
		public int TreeViewItemHeight { get; set; }

		[DefaultValue(true)]
		public bool UseDirectXRenderingInVNC { get; set; }

		/// <summary>
		/// Date filter for the user access view. The start and end dates below are nullable and
		/// carry no DefaultValue attribute.
		/// </summary>
		[DefaultValue(typeof(DateFilter), "LastSixMonths")]
		public DateFilter UserAccessDateFilter { get; set; }

		public DateTime? UserAccessEndDate { get; set; }

		[DefaultValue(typeof(ConnectionLogGridDateKind), "StartDate")]
		public ConnectionLogGridDateKind UserAccessDateKind { get; set; }

		public DateTime? UserAccessStartDate { get; set; }

		[DefaultValue(false)]
		public bool ShowCloakedFolders { get; set; }

		[DefaultValue(false)]
		public bool ShowAdvancedPVMEntry { get; set; }

		[DefaultValue(false)]
		public bool TreeViewHideDisabledEntries { get; set; }
		
		[DefaultValue(false)]
		public bool TreeViewHideArchivedEntries { get; set; }
		
		[DefaultValue(false)]
		public bool TreeViewHideExpiredEntries { get; set; }

		[DefaultValue(false)]
		public bool TreeViewHideExpiredGroups { get; set; }

		[DefaultValue(false)]
		public bool ShowCopyActionsInSessionDashboard { get; set; }

		[DefaultValue(default(ConnectionCategory))]
		public ConnectionCategory SelectedNewEntryConnectionCategory { get; set; }

		[DefaultValue(default(SecretServerVersion))]
		public SecretServerVersion SecretServerVersion { get; set; }

		[DefaultValue(default(StartupFormState))]
		public StartupFormState StartupFormState { get; set; }

		/// <summary>
		/// Derived from StartupFormState rather than stored. The setter acts only on true, so
		/// setting false leaves StartupFormState unchanged and the getter can still return true.
		/// Because the serializer writes this flag only when it is true, loading it puts the state
		/// back to Minimized, whichever element appears first in the file.
		/// </summary>
		[DefaultValue(false)]
		public bool StartMinimized
		{
			get { return StartupFormState == StartupFormState.Minimized; }
			set
			{
				if (value)
				{
					StartupFormState = StartupFormState.Minimized;
				}
			}
		}

		[DefaultValue(default(StartupOnlineState))]
		public StartupOnlineState StartupOnlineState { get; set; }

		[DefaultValue(typeof(UIElementVisibility), "Show")]
		public UIElementVisibility TrayiconVisibility { get; set; }

		[DefaultValue(default(WebBrowserApplication))]
		public WebBrowserApplication ServerRemoteManagementWebBrowserApplication { get; set; }

		[DefaultValue(true)]
		public bool ServerRemoteManagementWebBrowserEmbedded { get; set; }

        [DefaultValue(false)]
        public bool TerminalSendOptionAsAlt { get; set; }

		[DefaultValue(false)]
        public bool UseSmartReconnectFullscreen { get; set; }

        [DefaultValue(true)]
        public bool UseSmartReconnectAction { get; set; }
		
		[DefaultValue(false)]
		public bool UseWebPageTitleAsMainTabText { get; set; }

		[DefaultValue(false)]
		public bool UseBasicUI { get; set; }

		[DefaultValue(true)]
		public bool UseDefaultRegistration { get; set; }
		
		[DefaultValue(false)]
		public bool ShowTreeViewLines { get; set; }
		
		[DefaultValue(true)]
		public bool TreeViewFullRowSelect { get; set; }

		[DefaultValue(true)]
		public bool ShowDashboardSectionPane { get; set; }

		[DefaultValue(true)]
		public bool ShowFavoriteInConnectionList { get; set; }

		[DefaultValue(false)]
		public bool ShowOnlyFavoriteInTrayIcon { get; set; }

		/// <summary>
		/// typeof(int) with "94" converts to the same default as DefaultValue(94), so a JPEG
		/// quality of 94 is not written.
		/// </summary>
		[DefaultValue(typeof(int), "94")]
		public int ScreenshotJpegQuality { get; set; }

		/// <summary>
		/// Automatic refresh interval for the synchronizer, omitted from the file when it is 10.
		/// The code here does not give its unit.
		/// </summary>
		[DefaultValue(typeof(int), "10")]
		public int SynchronizerAutomaticRefreshTimer { get; set; }
		
		/// <summary>
		/// Call to search item in private vault when the search in the row vault is empty.
		/// </summary>
		[DefaultValue(typeof(bool), "true")]
		public bool SearchForSimilarCredentialsOnEmptyPrivateVaultSearchResult { get; set; }
		
		[DefaultValue(typeof(bool), "true")]
		public bool ShowDataSourceNameInTreeView { get; set; }

		[DefaultValue(typeof(bool), "true")]
		public bool ShowFilterDialogOnDoubleClick { get; set; }

		[DefaultValue(typeof(bool), "true")]
		public bool ShowTabTitleInApplicationBar { get; set; }
		
		/// <summary>
		/// Defaults to false, unlike ShowTabTitleInApplicationBar above, so the group is added to
		/// the application bar title only after being turned on.
		/// </summary>
		[DefaultValue(typeof(bool), "false")]
		public bool ShowTabTitleGroupInApplicationBar { get; set; }
	}
}
