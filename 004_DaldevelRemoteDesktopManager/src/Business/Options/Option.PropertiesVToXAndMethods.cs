/*
 * Holds part of the application's settings object: more XML-serialized options, helpers over its
 * session tool, add-on setting, template and excluded-type collections, and the starting values
 * set in code. Saving goes through XmlSerializer, which calls each ShouldSerialize method to
 * decide whether to write the matching property, and skips a property whose value equals its
 * DefaultValue. BeforeSave should run before a save so that session tool entries repeating their
 * default visibility are dropped first. The application password is kept only in the
 * SafeDaldevelAccountApplicationPassword form, Base64 or encrypted with the master key depending
 * on the current global options. Loaded templates are migrated, and the options are saved again
 * when any template changed.
 */
using Daldevel.Cryptography;
using Daldevel.NativeHelper;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Managers.Migrate;
using Daldevel.Resources;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    public partial class Option : IOption
    {
        #region Additional Properties

        [DefaultValue(false)]
        public bool ShowNetwrixPasswordSecureMyAccountSetting { get; set; }

        /// <summary>
        /// The address of the GoToAssist API, its sign-in and the address it sends the sign-in back to.
        /// </summary>
        [DefaultValue("https://api.getgo.com")]
        public string GoToAssistApiUrl { get; set; } = "https://api.getgo.com";

        #endregion

        #region PropertyValue

        /// <summary>
        /// Each DefaultValue in this region tells XmlSerializer to leave the element out when the
        /// property equals that value; the attribute does not give a new instance that value.
        /// </summary>
        [DefaultValue(false)]
        public bool AlwaysEmbedAssetsInHtml { get; set; }

        [DefaultValue(false)]
        public bool DebugRegistration { get; set; }

        [DefaultValue(false)]
        public bool DisableDnsCachingForAuthentication { get; set; }

        [Daldevel.RemoteDesktopManager.Business.NoUIOptionAttribute]
        [DefaultValue(false)]
        public bool DisablePortableLicenses { get; set; }

        [DefaultValue(false)]
        public bool DisableReadOnlyModeFromMajorVersionMismatch { get; set; }

        [Daldevel.RemoteDesktopManager.Business.NoUIOptionAttribute]
        [DefaultValue(false)]
        public bool GlobalVaultMoveProtectionDisabler { get; set; }

        [Daldevel.RemoteDesktopManager.Business.NoUIOptionAttribute]
        [DefaultValue(false)]
        public bool InspectableWebViews { get; set; }

        /// <summary>
        /// This property has no DefaultValue, so the serializer writes it on every save, false
        /// included.
        /// </summary>
        [Daldevel.RemoteDesktopManager.Business.NoUIOptionAttribute]
        public bool StartBringToFront { get; set; }

        [Daldevel.RemoteDesktopManager.Business.NoUIOptionAttribute]
        [DefaultValue(false)]
        public bool UseMsalEmbeddedWebView { get; set; }

        [Daldevel.RemoteDesktopManager.Business.NoUIOptionAttribute]
        [DefaultValue(false)]
        public bool UseQuotingDaldevelNetForLicenseValidation { get; set; }

        [Daldevel.RemoteDesktopManager.Business.NoUIOptionAttribute]
        [DefaultValue(false)]
        public bool UserVaultMoveProtectionDisabler { get; set; }
        #endregion


        /// <summary>
        /// The element is left out only when the rate equals 5; the attribute alone does not make a
        /// new instance hold 5.
        /// </summary>
        [DefaultValue(5)]
        public Int32 VideoRecorderFrameRate { get; set; }

        [DefaultValue(VideoRecorderFrameSize.MonitorSize)]
        public VideoRecorderFrameSize VideoRecorderFrameSize { get; set; }

        [DefaultValue(DisplayMonitor.Current)]
        public DisplayMonitor VideoRecorderMonitor { get; set; }

        [DefaultValue(true)]
        public bool VideoRecorderOpenFileLocation { get; set; }

        [DefaultValue(true)]
        public bool VideoRecorderShowCursor { get; set; }

        [DefaultValue(VideoRecorderSource.AllMonitors)]
        public VideoRecorderSource VideoRecorderSource { get; set; }

        /// <summary>
        /// Returns the backing list itself, not a copy, so adding or removing items through it
        /// changes these options; XmlIgnore keeps it out of the saved XML.
        /// </summary>
        [XmlIgnore()]
        public Business.SortableBindingList<BaseConnectionDataSource> DataSourceList
        {
            get { return dataSourceList; }
        }

        [DefaultValue("")]
        public string VirtualBoxInstallationPath { get; set; }

        /// <summary>
        /// Together with the width below, the default thumbnail is 320 by 240, a 4:3 ratio.
        /// </summary>
        [DefaultValue(240)]
        public int VirtualMachineThumbnailHeight { get; set; }

        [DefaultValue(320)]
        public int VirtualMachineThumbnailWidth { get; set; }

        [DefaultValue("")]
        public string VirtualPCInstallationPath { get; set; }

        [DefaultValue("")]
        public string VMRCInstallationPath { get; set; }

        [DefaultValue("")]
        public string VMwareInfrastructureInstallationPath { get; set; }

        [DefaultValue("")]
        public string VMwarePlayerInstallationPath { get; set; }

        [DefaultValue(VMWareConsoleType.vmrc)]
        public VMWareConsoleType VMWareRemoteConsoleMode { get; set; }

        [DefaultValue(false)]
        public bool VmWareUseLegacyPowerCli { get; set; }

        [DefaultValue("")]
        public string VMwareWorkstationInstallationPath { get; set; }

        [DefaultValue("")]
        public string VNCInstallationPath { get; set; }

        [DefaultValue("")]
        public string VNCPlusInstallationPath { get; set; }

        [DefaultValue(5)]
        public int VPNExistingSessionWaitTime { get; set; }

        [DefaultValue(WaitProgressMode.Window)]
        public WaitProgressMode WaitProgressMode { get; set; }

        [DefaultValue(true)]
        public bool WakeOnLanAutoCloseMessage { get; set; }

        [DefaultValue(10)]
        public int WakeOnLanAutoCloseMessageSeconds { get; set; }

        [DefaultValue("")]
        public string WakeOnLANBroadcastIPAddress { get; set; }

        [DefaultValue(7)]
        public int WakeOnLanPort { get; set; }

        [DefaultValue(WebBrowserExtensionMode.Legacy)]
        public WebBrowserExtensionMode WebBrowserExtensionMode { get; set; }

        [DefaultValue(false)]
        public bool WebBrowserScriptErrorsSuppressed { get; set; }

        [DefaultValue("")]
        public string WindowsVirtualPCInstallationPath { get; set; }

        [DefaultValue("")]
        public string WinSCPInstallationPath { get; set; }

        [DefaultValue("")]
        public string XenCenterInstallationPath { get; set; }

        [DefaultValue("")]
        public string XLaunchInstallationPath { get; set; }

        /// <summary>
        /// A null tool is ignored without error. IDs are not checked, so two tools with the same ID
        /// can both be stored and FindSessionTool returns the earlier one.
        /// </summary>
        public void AddSessionTool(OptionSessionTool sessionTool)
        {
            if (sessionTool == null)
                return;

            sessionTools.Add(sessionTool);
        }

        /// <summary>
        /// Call this before the options are serialized; it rewrites the session tool list in place,
        /// so entries that only restate the default visibility are not saved.
        /// </summary>
        public void BeforeSave()
        {
            CleanDefaultSessionToolVisibility();
        }

        /// <summary>
        /// Linear search that returns the first entry whose AddOnId equals the given Guid, or null
        /// when there is none.
        /// </summary>
        public OptionGlobalAddOnSettings FindGlobalAddOnSettings(Guid addOnId)
        {
            foreach (var settings in addOnGlobalSettings)
            {
                if (settings.AddOnId == addOnId)
                    return settings;
            }

            return null;
        }

        /// <summary>
        /// Compares IDs with string ==, which is ordinal and case-sensitive, so "Ping" does not
        /// find a tool stored as "ping"; returns null when no ID matches.
        /// </summary>
        public OptionSessionTool FindSessionTool(string id)
        {
            foreach (var sessionTool in SessionTools)
            {
                if (sessionTool.ID == id)
                    return sessionTool;
            }

            return null;
        }

        /// <summary>
        /// Returns null both when the add-on has no entry and when its entry holds null data.
        /// </summary>
        public string GetGlobalAddOnSettings(Guid addOnId)
        {
            var setting = FindGlobalAddOnSettings(addOnId);

            return setting?.Data;
        }

        public object GetProperty(String containerName, String propertyName)
        {
            return BusinessHelper.GetProperty(this, containerName, propertyName);
        }

        /// <summary>
        /// Builds a new list on each call from the SSH color properties: Normal colors go to the
        /// plain ANSI slots, Bright colors to the Bold slots, and the cursor foreground and
        /// background to cursor text and cursor color. Setting properties on the result does not
        /// change these options.
        /// </summary>
        public TerminalColorList GetSSHTerminalColorList()
        {
            return new TerminalColorList()
            {
                ColorDefaultForeground = this.SSHTerminalColorDefaultForeground,
                ColorDefaultBackground = this.SSHTerminalColorDefaultBackground,
                ColorSelectionForeground = this.SSHTerminalColorSelectionForeground,
                ColorSelectionBackground = this.SSHTerminalColorSelectionBackground,
                ColorCursorText = this.SSHTerminalColorCursorForeground,
                ColorCursorColor = this.SSHTerminalColorCursorBackground,
                ColorANSIBlack = this.SSHTerminalColorNormalBlack,
                ColorANSIBlackBold = this.SSHTerminalColorBrightBlack,
                ColorANSIRed = this.SSHTerminalColorNormalRed,
                ColorANSIRedBold = this.SSHTerminalColorBrightRed,
                ColorANSIGreen = this.SSHTerminalColorNormalGreen,
                ColorANSIGreenBold = this.SSHTerminalColorBrightGreen,
                ColorANSIYellow = this.SSHTerminalColorNormalYellow,
                ColorANSIYellowBold = this.SSHTerminalColorBrightYellow,
                ColorANSIBlue = this.SSHTerminalColorNormalBlue,
                ColorANSIBlueBold = this.SSHTerminalColorBrightBlue,
                ColorANSIMagenta = this.SSHTerminalColorNormalMagenta,
                ColorANSIMagentaBold = this.SSHTerminalColorBrightMagenta,
                ColorANSICyan = this.SSHTerminalColorNormalCyan,
                ColorANSICyanBold = this.SSHTerminalColorBrightCyan,
                ColorANSIWhite = this.SSHTerminalColorNormalWhite,
                ColorANSIWhiteBold = this.SSHTerminalColorBrightWhite
            };
        }

        /// <summary>
        /// When the excluded list property is null, the manager's system list is used, so an unset
        /// list and one equal to the system list give the same answer.
        /// </summary>
        public bool IsCyberArkExcludedSafe(string safe)
        {
            return (this.CyberArkExcludedSafes ?? CyberArkManager.SystemSafes).Contains(safe);
        }

        /// <summary>
        /// DebugLevel is a bit mask and the check is true only when every bit of the requested
        /// level is set. With DebugLevel 6 (binary 110), level 2 gives 6 &amp; 2 = 2, so true;
        /// level 1 gives 0, so false; a level of 3 gives 2, which is not 3, so false.
        /// </summary>
        public bool IsDebugLevel(DebugLevel level)
        {
            // A mask of 0 answers false for every level; without this, a level of 0 would match,
            // since 0 & 0 equals 0.
            if (this.DebugLevel == 0)
                return false;

            try
            {
                return (this.DebugLevel & (Int32)level) == (int)level;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Exact match through IndexOf on the stored type IDs; an unlisted ID gives -1 and so
        /// false.
        /// </summary>
        public bool IsExludedType(String id)
        {
            return excludedTypes.IndexOf(id) >= 0;
        }

        /// <summary>
        /// Same bit test as IsDebugLevel, applied to ProfilerLevel: true only when all bits of the
        /// requested level are set, and always false when the mask is 0.
        /// </summary>
        public bool IsProfilerLevel(ProfilerLevel level)
        {
            if (this.ProfilerLevel == 0)
                return false;

            try
            {
                return (this.ProfilerLevel & (Int32)level) == (Int32)level;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the custom path list and the executable overrides, then sets each named tool path
        /// to an empty string. The paths declared above carry DefaultValue(""), so after a reset
        /// they are left out of the next saved XML.
        /// </summary>
        public void ResetInstallationPaths()
        {
            CustomInstallationPathList.Clear();
            ExecutableOverrideList.Clear();
            AutoHotKeyInstallationPath = string.Empty;
            AutoIt3InstallationPath = string.Empty;
            ChocolateyInstallationPath = string.Empty;
            CiscoVPNClientInstallationPath = string.Empty;
            CitrixInstallationPath = string.Empty;
            DamewareInstallationPath = string.Empty;
            FilezillaInstallationPath = string.Empty;
            FirefoxInstallationPath = string.Empty;
            GoogleChromeInstallationPath = string.Empty;
            HpRGSInstallationPath = string.Empty;
            HyperVInstallationPath = string.Empty;
            KeePassInstallationPath = string.Empty;
            PCAnywhereInstallationPath = string.Empty;
            PCAnywherePath = string.Empty;
            PSExecInstallationPath = string.Empty;
            PasswordVaultManagerInstallationPath = string.Empty;
            PowerShellInstallationPath = string.Empty;
            PuttyInstallationPath = string.Empty;
            RDClientInstallationPath = string.Empty;
            RadminInstallationPath = string.Empty;
            RemoteAssistanceInstallationPath = string.Empty;
            SNMPInstallationPath = string.Empty;
            SafariInstallationPath = string.Empty;
            SkypeInstallationPath = string.Empty;
            SonicVPNClientInstallationPath = string.Empty;
            TSXClientInstallationPath = string.Empty;
            TeamViewerInstallationPath = string.Empty;
            TightVNCInstallationPath = string.Empty;
            UltraVNCInstallationPath = string.Empty;
            VMRCInstallationPath = string.Empty;
            VMwareInfrastructureInstallationPath = string.Empty;
            VMwarePlayerInstallationPath = string.Empty;
            VMwareWorkstationInstallationPath = string.Empty;
            VNCInstallationPath = string.Empty;
            VNCPlusInstallationPath = string.Empty;
            VirtualBoxInstallationPath = string.Empty;
            VirtualPCInstallationPath = string.Empty;
            WinSCPInstallationPath = string.Empty;
            WindowsVirtualPCInstallationPath = string.Empty;
            XLaunchInstallationPath = string.Empty;
            XenCenterInstallationPath = string.Empty;
        }

        /// <summary>
        /// Inserts a new entry when the add-on has none, or else overwrites the data of the
        /// existing entry, so each add-on keeps at most one entry through this method. Both
        /// branches return true.
        /// </summary>
        public bool SaveGlobalAddOnSettings(Guid addOnId, string data)
        {
            var setting = FindGlobalAddOnSettings(addOnId);

            if (setting == null)
            {
                setting = new OptionGlobalAddOnSettings(addOnId, data);
                addOnGlobalSettings.Add(setting);
                return true;
            }

            setting.Data = data;
            return true;
        }

        #region ShouldSerialize

        /// <summary>
        /// XmlSerializer calls ShouldSerializeX before writing property X and omits the element
        /// when it returns false; most methods here drop null or empty collections.
        /// </summary>
        public bool ShouldSerializeAddOnGlobalSettings()
        {
            return !AddOnGlobalSettings.IsNullOrEmpty();
        }

        public bool ShouldSerializeConnectionStatusReportSelectedStatusIDs()
        {
            return connectionStatusReportSelectedStatusIDs.Count > 0;
        }

        public bool ShouldSerializeCopyOptionParameters()
        {
            // The null-conditional makes a null value compare as null == false, which is false, so
            // both a null value and an empty one are omitted.
            return CopyOptionParameters?.IsEmpty == false;
        }

        public bool ShouldSerializeCustomInstallationPathArray()
        {
            return !CustomInstallationPathArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Written only when the set differs from the system list in either direction. With system
        /// safes {A, B}: {B, A} is omitted, {A} is written because B is missing, and {A, B, C} is
        /// written because C is extra. An omitted list gives the same IsCyberArkExcludedSafe
        /// answers as a null one.
        /// </summary>
        public bool ShouldSerializeCyberArkExcludedSafes()
        {
            if (CyberArkExcludedSafes == null)
                return false;

            return CyberArkExcludedSafes.Any(x => !CyberArkManager.SystemSafes.Contains(x))
                || CyberArkManager.SystemSafes.Any(x => !CyberArkExcludedSafes.Contains(x));
        }

        /// <summary>
        /// Always false, so this property is never written; ShouldSerialize affects writing only,
        /// so XML that already holds it can still be read.
        /// </summary>
        public bool ShouldSerializeDataSourcesLegacy()
        {
            return false;
        }

        /// <summary>
        /// The proxy is written only when its setting type is something other than
        /// ProxySettingType.Default.
        /// </summary>
        public bool ShouldSerializeDefaultProxy()
        {
            return DefaultProxy.ProxySettingType != ProxySettingType.Default;
        }

        public bool ShouldSerializeDeleteOnStartUp()
        {
            return DeleteOnStartUp.Count > 0;
        }

        /// <summary>
        /// Always false, so this value is never written on save.
        /// </summary>
        public bool ShouldSerializeDisableAnalytics()
        {
            return false;
        }

        public bool ShouldSerializeDuplicateEntryReportConfiguration()
        {
            return !this.DuplicateEntryReportConfiguration.IsEmpty;
        }

        public bool ShouldSerializeExcludedTypes()
        {
            return !ExcludedTypes.IsNullOrEmpty();
        }

        public bool ShouldSerializeExecutableOverrideArray()
        {
            return !ExecutableOverrideArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeFilterArray()
        {
            return !FilterArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeInventory()
        {
            return !Inventory.isEmpty();
        }

        public bool ShouldSerializeLogMessageFiltersArray()
        {
            return !LogMessageFiltersArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeLogOnCloseCommentsFiltersArray()
        {
            return !LogOnCloseCommentsFiltersArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeLogOnOpenCommentsFiltersArray()
        {
            return !LogOnOpenCommentsFiltersArray.IsNullOrEmpty();
        }

        public bool ShouldSerializePasswordConfigurationTemplates()
        {
            return PasswordConfigurationTemplates.Count > 0;
        }

        public bool ShouldSerializeQuickConnectArray()
        {
            return !QuickConnectArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeReportsArray()
        {
            return reports.Count > 0;
        }

        public bool ShouldSerializeSavedLogFilterArray()
        {
            return !SavedLogFilterArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeSavedSearchItemParametersArray()
        {
            return savedSearchItemParameters.Count > 0;
        }

        /// <summary>
        /// Acts like a default value: Session is left out, and any other node type is written.
        /// </summary>
        public bool ShouldSerializeSelectedNewEntryNode()
        {
            return SelectedNewEntryNode != ItemTypeEnum.Session;
        }

        public bool ShouldSerializeSessionTools()
        {
            return sessionTools.Count > 0;
        }

        public bool ShouldSerializeShortcutDefinitions()
        {
            return !ShortcutDefinitions.IsNullOrEmpty();
        }

        public bool ShouldSerializeTemplateArray()
        {
            return !TemplateArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeTerminal()
        {
            return !Terminal.IsEmpty;
        }

        /// <summary>
        /// The token is written only when the registration manager holds a license data source ID
        /// other than Guid.Empty and the token has text.
        /// </summary>
        public bool ShouldSerializeToken()
        {
            return RegistrationManager.LicenseDatasourceID != Guid.Empty && !string.IsNullOrEmpty(Token);
        }

        /// <summary>
        /// The three two-factor settings below always return false, so none of them is written on
        /// save.
        /// </summary>
        public bool ShouldSerializeTwoFactorDuo()
        {
            return false;
        }

        public bool ShouldSerializeTwoFactorGoogleAuthenticator()
        {
            return false;
        }

        public bool ShouldSerializeTwoFactorYubiKey()
        {
            return false;
        }

        /// <summary>
        /// The layout is written only when it differs from its defaults, as judged by IsDefault.
        /// </summary>
        public bool ShouldSerializeUILayoutOption()
        {
            return !UILayoutOption.IsDefault();
        }

        public bool ShouldSerializeUserTemplatesArray()
        {
            return !UserTemplatesArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeVariablesArray()
        {
            return !VariablesArray.IsNullOrEmpty();
        }

        #endregion

        #region applicationPassword

        /// <summary>
        /// XmlIgnore keeps the plain text out of the XML; only
        /// SafeDaldevelAccountApplicationPassword is stored. Both accessors read the mode from the
        /// global OptionManager.Options, not from this instance, so the stored form has to match
        /// the global mode at read time.
        /// </summary>
        [XmlIgnore()]
        public string DaldevelAccountApplicationPassword
        {
            get
            {
                // Whitespace-only stored text counts as no password and reads back as an empty
                // string.
                if (string.IsNullOrWhiteSpace(SafeDaldevelAccountApplicationPassword))
                {
                    return string.Empty;
                }
                else
                {
                    var result = string.Empty;
                    // Encrypted mode needs both the encrypt flag and encryption info; if either is
                    // missing, the stored text is read as Base64 UTF-8.
                    if (OptionManager.Options.ApplicationPasswordEncrypt && OptionManager.Options.EncryptionInfo != null)
                    {
                        try
                        {
							// If decryption throws, the exception is logged and the getter returns
							// an empty string, the same result as having no password.
							result = Managed.DecryptWithKeyAsUtf8String(SafeDaldevelAccountApplicationPassword, UnsafeAdvancedEncryptionManager.Masterkey);
                        }
#pragma warning disable CS0168
                        catch (Exception e)
#pragma warning restore CS0168
                        {
                            // So there is no pass, no need to warn the user
                            LogManager.LogDebug(e);
                        }
                    }
                    else
                    {
                        result = Encoding.UTF8.GetString(StringUtils.DecodeBase64(SafeDaldevelAccountApplicationPassword));
                    }
                    return result;
                }
            }

            set
            {
                // Null and empty both clear the stored value; whitespace is not treated as empty
                // here and is encoded like any other text.
                if (string.IsNullOrEmpty(value))
                {
                    SafeDaldevelAccountApplicationPassword = string.Empty;
                }
                else
                {
                    // The mode test mirrors the getter, so a value set and then read back under
                    // the same global options returns the original text.
                    if (OptionManager.Options.ApplicationPasswordEncrypt && OptionManager.Options.EncryptionInfo != null)
                    {
                        try
                        {
                            SafeDaldevelAccountApplicationPassword = Managed.EncryptWithKeyAsBase64String(value, UnsafeAdvancedEncryptionManager.Masterkey);
                        }
#pragma warning disable CS0168
                        catch (Exception e)
#pragma warning restore CS0168
                        {
                            // The password could not be stored, so the caller must know
                            LogManager.LogDebug(e);
                            // Rethrowing leaves the previously stored value unchanged, since the
                            // assignment above never ran.
                            throw;
                        }
                    }
                    else
                    {
                        // Without encryption the password is only Base64 of its UTF-8 bytes, so
                        // anyone who can read the saved options can recover it.
                        SafeDaldevelAccountApplicationPassword = StringUtils.EncodeBase64(Encoding.UTF8.GetBytes(value));
                    }
                }
            }
        }

        #endregion

        #region Methods

        private static string Key()
        {
            return "{00000000-0000-0000-0000-000000000000}";
        }

        /// <summary>
        /// Assigns starting values in code; unlike the DefaultValue attributes, these assignments
        /// actually set the properties. Terminal colors come from SetDefaultSSHTerminalColor.
        /// </summary>
        private void Initialize()
        {
            this.SetDefaultSSHTerminalColor();
            NavigationTabLocation = DataSourceLocation.Bottom;

            this.NavigationToggleLocation = NavigationToggleLocation.LeftTop;
            AllowTabArrangement = true;
            AllowSpotlightIndexing = true;
            AllowTabUndocking = true;
            DisableRibbonMac = false;
            ShowTabsOnUndockedWindows = true;
            EnableSystemShortcutsMonitoring = false;
            DashboardOverviewSecureNoteWidth = 320;
            AutoFocusTabContentOnSelect = true;
            AvoidCroppingTabsTitle = true;
            ARDEnableProcessorSpecificOptimizations = true;
            ARDRenderingEngine = RenderingEngine.NativeControl;
            RDPRenderingEngine = RenderingEngine.NativeControl;
            VNCRenderingEngine = RenderingEngine.NativeControl;
            ServicesSearchTimeout = 1000;
            this.KeyboardType = KeyboardType.Smart;

            this.LocalTerminalShell = "/bin/zsh -i";
            this.LocalTerminalHomeDirectory = "~";
            // A new array is built on each call; SHELL matches the shell program named in
            // LocalTerminalShell just above.
            this.LocalTerminalEnv = new EnvironmentVariable[]
            {
                new EnvironmentVariable{Name="TERM", Value="xterm-256color"},
                new EnvironmentVariable{Name="SHELL", Value="/bin/zsh"}
            };

            this.MainWindowCloseButtonBehavior = MainWindowCloseButtonBehavior.HideApplication;

            this.TerminalApplication = TerminalApplication.BuiltIn;
            this.TerminalCopyMode = TerminalCopyMode.VisibleBuffer;
            TabMaxWidth = 280;
            RDPOptimizeForRetinaDisplays = DefaultBoolean.Unset;
            RDPAutoScaleWithScreen = true;
            RDPDesktopScalingLevel = 100;
            UseDefaultIgnoredKeyCombinations = true;
            UseLegacyWebViewEngine = DefaultBoolean.Unset;
            SessionLoggingSSHVerboseLevel = 2;
            this.Theme = MacUITheme.UseSystemPreference;
            ShowAllWindowsHotkeyKeyCode = 42; // 42 = Backslash
            // The AppKit modifier flags are combined with bitwise OR, so the hotkey needs Command
            // and Option held together.
            ShowAllWindowsHotkeyModifiers = AppKit.NSEventModifierMask.CommandKeyMask | AppKit.NSEventModifierMask.AlternateKeyMask;
            ShowHeaderTreeView = false;
            ShowQuickFindWindowHotkeyKeyCode = 50; // 50 = Grave accent
            ShowQuickFindWindowHotkeyModifiers = AppKit.NSEventModifierMask.CommandKeyMask | AppKit.NSEventModifierMask.AlternateKeyMask;
            LocalLogRecord = LocalLogRecordType.ExceptionOnly;
        }

        /// <summary>
        /// Keeps a tool only when it has an ID and either is hidden or has a default visibility
        /// other than Visible. A visible tool whose default is Visible adds nothing, so it is
        /// dropped, and any tool with a null or empty ID is always dropped. The kept tools stay in
        /// their original order.
        /// </summary>
        private void CleanDefaultSessionToolVisibility()
        {
            // The snapshot lets the list be cleared and refilled while the loop reads the old
            // entries.
            OptionSessionTool[] tools = sessionTools.ToArray();
            sessionTools.Clear();

            foreach (OptionSessionTool tool in tools)
            {
                if (!string.IsNullOrEmpty(tool.ID))
                {
                    var keep = !tool.Visible || Managers.SessionToolManager.GetDefaultVisibility(tool.ID) != ToolVisibilityType.Visible;

                    if (keep)
                    {
                        sessionTools.Add(tool);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the whole template list with the migrated array and saves the options right
        /// away when any template changed, so the migration does not run again on the next load.
        /// </summary>
        private void MigrateAndAssignTemplates(Connection[] value)
        {
            templates.Clear();

            var migrated = MigrateLocalTemplates(value, out bool needSave);
            templates.AddRange(migrated);
            if (needSave)
            {
                OptionManager.SaveOptions(false);
            }
        }

        /// <summary>
        /// Null or empty input is returned as it is, with needSave false. Each template is marked
        /// as a local template before migration, which changes the caller's objects. A null result
        /// from MigrateTemplate counts as no change and keeps the original. For three templates
        /// where only the second is migrated, the result is the first original, the migrated second
        /// and the third original, with needSave true.
        /// </summary>
        private Connection[] MigrateLocalTemplates(Connection[] value, out bool needSave)
        {
            needSave = false;

            if (value.IsNullOrEmpty())
            {
                return value;
            }

            List<Connection> result = new List<Connection>();
            needSave = false;
            foreach (var connection in value)
            {
                connection.LocalTemplate = true;
                Connection changed = MigrateSubConnectionsAction.MigrateTemplate(null, connection);
                result.Add(changed ?? connection);
                // The OR-assignment keeps needSave true once any template has changed, even if
                // later ones do not.
                needSave |= changed != null;
            }

            return result.ToArray();
        }
        #endregion
    }
}
