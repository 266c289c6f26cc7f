/*
 * Holds one part of the application's option set as settable properties. Most are plain
 * auto-properties tagged with DefaultValue, which XmlSerializer compares against the current value
 * so that it can leave matching values out. A few properties sit over backing collections declared
 * in another part of the class. Their setters clear and refill the collection, and their getters
 * hand out either an array or the live collection. Some getters adjust the stored value:
 * AutoLockTimeOut, CustomRegex and DisableAnalytics read differently from a plain field.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    public partial class Option :
        IOption
    {
        #region Public Properties

        /// <summary>
        /// DefaultValue only declares a default for serializers and designers and assigns nothing,
        /// so the auto-property's starting value comes from its own initialization rather than from
        /// this attribute. This holds for every attributed property in this part, including those
        /// declared true or non-zero.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool AddAttachmentWithPrompt
        {
            get;
            set;
        }
        
        /// <summary>
        /// Exposed as an array for XML serialization while the items live in the backing
        /// addOnGlobalSettings collection. The getter builds its result with ToArray on that
        /// collection. The setter replaces the stored items instead of the collection object.
        /// </summary>
        public OptionGlobalAddOnSettings[] AddOnGlobalSettings
        {
            get { return this.addOnGlobalSettings.ToArray(); }
            set
            {
                // The clear runs before the empty check, so assigning null or an empty array
                // leaves no entries rather than keeping the previous ones. Each assignment
                // replaces the old contents and never adds to them.
                this.addOnGlobalSettings.Clear();
                if (!ArrayUtils.IsNullOrEmpty(value))
                {
                    this.addOnGlobalSettings.AddRange(value);
                }
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AdvancedUIMode
        {
            get;
            set;
        }
        
        /// <summary>
        /// The stored integer is not range-checked here, so zero or negative values pass through as
        /// given, unlike AutoLockTimeOut below.
        /// </summary>
        [System.ComponentModel.DefaultValue(15)]
        public int AgentConnectionTimeOut
        {
            get;
            set;
        }

        /// <summary>
        /// This flag is declared with a default of true while the neighbouring Allow flags declare
        /// false. Serialization therefore omits it only when it is true.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool AllowEmptyRDPPassword
        {
            get;
            set;
        }

        /// <summary>
        /// XmlAttribute makes the serializer write this flag as an attribute on the option element
        /// instead of as a child element, unlike the other properties in this part.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [System.Xml.Serialization.XmlAttribute()]
        public bool AllowMultiInstance
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AllowMultipleConnectionPerSession
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AllowNonUpgradedDataSource
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AllowSpecialOpenInDashboard
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AllowSwitchDisplayOpenInDashboard
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AllowTreeViewcolumnSorting
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AlwaysOnTop
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AlwaysRestoreWhenOpeningExternal
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AlwaysRetrieveNewRegistration
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AlwaysShowGoOfflineButton
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(ConnectionDisplayMode.EmbeddedTabbed)]
        public ConnectionDisplayMode AMTDisplayMode
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(ConnectionDisplayMode.EmbeddedTabbed)]
        public ConnectionDisplayMode AMTKVMDisplayMode
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(IntelAMTKVMRedirectionType.MicrosoftRDP)]
        public IntelAMTKVMRedirectionType AMTKVMRedirectionType
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(VNCType.Ultra)]
        public VNCType AMTKVMVNCType
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(IntelAMTAuthMethodType.Digest)]
        public IntelAMTAuthMethodType AMTWebAuthMethodType
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(IntelAMTWebSecurityType.Plain)]
        public IntelAMTWebSecurityType AMTWebSecurityType
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool AppActivateAutoFocus
        {
            get;
            set;
        }

        /// <summary>
        /// An empty string matches the declared default and is left out by the serializer, and a
        /// null string also produces no element. Either way, a missing element reads back as
        /// whatever the property held before deserialization.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string ApplicationLogPath
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string ApplicationNameOverride
        {
            get;
            set;
        }

        /// <summary>
        /// XmlIgnore keeps this SecureString out of XML serialization entirely, so it never appears
        /// in the serialized options. It has to be supplied some other way after the options are
        /// loaded.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        [System.Xml.Serialization.XmlIgnore()]
        public System.Security.SecureString ApplicationPassword
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(RDPAudioQualityMode.Medium)]
        public RDPAudioQualityMode AudioQualityMode
        {
            get;
            set;
        }

        /// <summary>
        /// This is a separate flag stored independently of ApplicationPassword. Nothing in this
        /// part ties the two together.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool ApplicationPasswordEncrypt
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool AutoCloseTabOnDisconnect
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool AutoFocusDashboard
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool AutoFocusItemOnTabSelect
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool AutoFocusTabOnItemSelect
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoHideWithMouseHover
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string AutoHotKeyInstallationPath
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string AutoIt3InstallationPath
        {
            get;
            set;
        }

        /// <summary>
        /// The four AutoLockOn flags are independent booleans. AutoLockTimeOut below is the only
        /// one with value handling in its accessors.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool AutoLockOnIdle
        {
            get;
            set;
        }
        [System.ComponentModel.DefaultValue(false)]
        public bool AutoLockOnMinimize
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoLockOnStandby
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoLockOnWindowsLock
        {
            get;
            set;
        }

        /// <summary>
        /// The getter substitutes 5 for any stored value below 1, so readers always see a positive
        /// number. The declared default of 5 matches that substitution.
        /// </summary>
        [System.ComponentModel.DefaultValue(5)]
        public int AutoLockTimeOut
        {
            // Worked values: a stored 0 or -3 reads back as 5, a stored 1 reads back as 1, and a
            // stored 10 reads back as 10.
            get { return this.autoLockTimeOut < 1 ? 5 : this.autoLockTimeOut; }
            // The setter stores the raw value without clamping, so reading right after assigning 0
            // returns 5 rather than 0. The clamp only takes effect at read time.
            set { this.autoLockTimeOut = value; }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutomaticallyOpenFileLocationAfterSessionRecording
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoRefreshAwsVirtualMachines
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoRefreshHyperVVirtualMachines
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike AutoLockTimeOut, this interval has no floor in its accessors, so 0 or a negative
        /// value is returned exactly as stored.
        /// </summary>
        [System.ComponentModel.DefaultValue(60)]
        public int AutoRefreshStateInterval
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoRefreshTerminalSessions
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoRefreshTodo
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoRefreshVMwareHostSystem
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoRefreshXenServerVirtualMachines
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoRegisterSSHFingerprint
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoSelectQuickConnectText
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string AutoUpdateSuffix
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(AzureBastionVPNMode.AmazonNet)]
        public AzureBastionVPNMode AzureBastionVPNMode
        {
            get;
            set;
        }

        /// <summary>
        /// This is a plain integer with a declared default of 1. Its accessors apply no minimum.
        /// </summary>
        [System.ComponentModel.DefaultValue(1)]
        public int BatchOpenWaitInterval
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(EventMessagePromptMode.Automatic)]
        public EventMessagePromptMode BeforeConnectionEventMessagePromptMode
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool BroadcastCopyMessage
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(BrowserExtensionVaultMatchingMode.Off)]
        public BrowserExtensionVaultMatchingMode BrowserExtensionVaultMatchingMode
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool CapitalizeRibbonTitles
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CaseSensitiveFilter
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool CheckCheckedOutConnectionOnClose
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CheckForServerAvailability
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CheckForServerAvailabilityForceAutomaticRefresh
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(10)]
        public int CheckForServerAvailabilityRefreshTimer
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool CheckForUpdateAtStartup
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CheckForUpdateIncludeBeta
        {
            get;
            set;
        }

        /// <summary>
        /// This stored update channel and CheckForUpdateIncludeBeta above are kept as separate
        /// values. No accessor in this part keeps them in step.
        /// </summary>
        [System.ComponentModel.DefaultValue(AutoUpdateType.Stable)]
        public AutoUpdateType CheckForUpdateType
        {
            get;
            set;
        }

        /// <summary>
        /// This is stored as free text with no format check. An empty string matches the default
        /// and is omitted when serialized.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string CheckForUpdateVersionToSkip
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool CheckOpenedConnectionOnClose
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string ChocolateyInstallationPath
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string CiscoVPNClientInstallationPath
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string CitrixInstallationPath
        {
            get;
            set;
        }

        /// <summary>
        /// This delay and ClipboardSecureCopyDelay below are independent integers with different
        /// declared defaults, 10 and 100. Neither is validated here.
        /// </summary>
        [System.ComponentModel.DefaultValue(10)]
        public int ClearClipboardDelay
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool ClearFilterOnOpenConnection
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool ClearFilterWhenOpeningPrivateVault
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool ClearQuickConnectOnExit
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool ClearRDPPasswordOnDisconnect
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(ClipboardCopyMethod.Secure)]
        public ClipboardCopyMethod ClipboardCopy
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(100)]
        public int ClipboardSecureCopyDelay
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(CloseAllConnectionAction.Close)]
        public CloseAllConnectionAction CloseAllConnectionAction
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CollapseOnClearFilter
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CollapseOnClose
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CollapseOnOpenEmbedded
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CollapseRoot
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CollapseSubConnectionsOnFilter
        {
            get;
            set;
        }

        /// <summary>
        /// The code page is kept as a bare integer. Nothing here checks that it names an installed
        /// encoding, so a bad value is only caught by whatever code uses it.
        /// </summary>
        [System.ComponentModel.DefaultValue(850)]
        public int CommandLineCodePage
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(CommonUITheme.Default)]
        public CommonUITheme CommonUITheme
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CompatibleConsoleMode
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool ConfirmExit
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool ConfirmOnDragAndDropMove
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(ConnectionDetailMode.ConnectionDescription)]
        public ConnectionDetailMode ConnectionDetailMode
        {
            get;
            set;
        }
        /// <summary>
        /// This is array-shaped for serialization over the backing
        /// connectionStatusReportSelectedStatusIDs collection. The getter returns ToArray of that
        /// collection.
        /// </summary>
        public string[] ConnectionStatusReportSelectedStatusIDs
        {
            get { return this.connectionStatusReportSelectedStatusIDs.ToArray(); }
            set
            {
                this.connectionStatusReportSelectedStatusIDs.Clear();
                // The clear has already run, so a null assignment leaves the selection empty
                // rather than unchanged.
                if (value == null) { return; }

                // The incoming IDs are added as given, in order. This setter does no duplicate or
                // empty-string filtering.
                this.connectionStatusReportSelectedStatusIDs.AddRange(value);
            }
        }

        /// <summary>
        /// A declared default of 0 means the serializer omits the value when it is zero.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public int ConnectWhenAvailableSeconds
        {
            get;
            set;
        }
        [System.ComponentModel.DefaultValue(true)]
        public bool ContextMenuIncludeFavorite
        {
            get;
            set;
        }
        [System.ComponentModel.DefaultValue(true)]
        public bool ContextMenuIncludeImportExport
        {
            get;
            set;
        }
        [System.ComponentModel.DefaultValue(true)]
        public bool ContextMenuIncludePlayList
        {
            get;
            set;
        }
        [System.ComponentModel.DefaultValue(true)]
        public bool ContextMenuIncludeProperties
        {
            get;
            set;
        }
        [System.ComponentModel.DefaultValue(true)]
        public bool ContextMenuIncludeTreeView
        {
            get;
            set;
        }

        /// <summary>
        /// This property has no DefaultValue. A non-null instance is always serialized, and a null
        /// reference produces no element.
        /// </summary>
        public ConnectionCopyParameters CopyOptionParameters
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CopyOptionResolveVariables
        {
            get;
            set;
        }

        /// <summary>
        /// A DateTime has no DefaultValue to compare against, so the serializer writes it every
        /// time, even when it is DateTime.MinValue.
        /// </summary>
        public DateTime CreationDate
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(CredentialCopyOptionMode.Credential)]
        public CredentialCopyOptionMode CredentialCopyOption
        {
            get;
            set;
        }

        /// <summary>
        /// The language is held as a culture name string with a declared default of en-US. It is
        /// not checked against available cultures here.
        /// </summary>
        [System.ComponentModel.DefaultValue(@"en-US")]
        public string CurrentLanguage
        {
            get;
            set;
        }

        /// <summary>
        /// This is the serializable array view of customInstallationPathList, the same collection
        /// CustomInstallationPathList exposes directly. The getter returns ToArray of it.
        /// </summary>
        public CustomInstallationPath[] CustomInstallationPathArray
        {
            get { return this.customInstallationPathList.ToArray(); }
            set
            {
                // The clear comes first, so assigning null leaves the list empty rather than
                // keeping earlier paths.
                this.customInstallationPathList.Clear();

                if (value == null)
                {
                    return;
                }

                foreach (CustomInstallationPath path in value)
                {
                    // Entries whose Path is null or empty are dropped. For example, three incoming
                    // entries with paths "C:\\x", "" and "C:\\y" leave two in the list, and
                    // reading the array back returns two items.
                    if (!string.IsNullOrEmpty(path.Path))
                    {
                        this.customInstallationPathList.Add(path);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live backing list, so callers that add or remove through it change the
        /// option itself. XmlIgnore leaves serialization to CustomInstallationPathArray. Items
        /// added through this list skip the empty-Path filter the array setter applies.
        /// </summary>
        [XmlIgnore()]
        public List<CustomInstallationPath> CustomInstallationPathList
        {
            get { return this.customInstallationPathList; }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CustomInstallerUseNewConfiguration
        {
            get;
            set;
        }

        /// <summary>
        /// The declared default is an empty string, but the getter never returns an empty value.
        /// The current value therefore never equals that declared default.
        /// </summary>
        [System.ComponentModel.DefaultValue(@"")]
        public string CustomRegex
        {
            get
            {
                // The read has a side effect: when the stored pattern is null or empty, the getter
                // writes the fallback into the field before returning it.
                if (string.IsNullOrEmpty(this.customRegex))
                {
                    // The fallback pattern matches a run of digits at the end of the text. For
                    // "Server12" it matches "12", and for "Server" it finds no match.
                    this.customRegex = @"\d+$";
                }
                return this.customRegex;
            }
            set
            {
                // The setter accepts null or empty without complaint. The next read then replaces
                // it with the fallback pattern.
                this.customRegex = value;
            }
        }

        [System.ComponentModel.DefaultValue(CustomRegexMode.Auto)]
        public CustomRegexMode CustomRegexMode
        {
            get;
            set;
        }
        /// <summary>
        /// This has no setter and is ignored by XML serialization. Callers reach the live sortable
        /// list and edit it in place.
        /// </summary>
        [XmlIgnore()]
        public SortableBindingList<ApplicationToolCustom> CustomToolList
        {
            get { return this.customToolList; }
        }

        /// <summary>
        /// This is a plain array auto-property with no DefaultValue and no copying. The array
        /// reference assigned is the one returned.
        /// </summary>
        public string[] CyberArkExcludedSafes { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string DamewareInstallationPath
        {
            get;
            set;
        }
        [System.ComponentModel.DefaultValue(DataSourceLocation.User)]
        public DataSourceLocation DataSourceLocation
        {
            get;
            set;
        }

        /// <summary>
        /// The level is an unvalidated integer. A value of 0 matches the default and is omitted
        /// when serialized.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public int DebugLevel
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(AmazonRegionEndpoint.CACentral1)]
        public AmazonRegionEndpoint DefaultAWSConsoleRegion
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("localhost")]
        public string DefaultCertificateCommonName
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(CertificateKeySize.RSA2048)]
        public CertificateKeySize DefaultCertificateKeySize
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(DefaultBoolean.Visible)]
        public DefaultBoolean DefaultConnectionTabVisibility
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(DefaultEntryAction.Open)]
        public DefaultEntryAction DefaultContactAction
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(DefaultEntryAction.Open)]
        public DefaultEntryAction DefaultCredentialEntryAction
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(DefaultEntryAction.Open)]
        public DefaultEntryAction DefaultDataEntryAction
        {
            get;
            set;
        }

        /// <summary>
        /// The default display mode for data entries is declared as External, while the AMT display
        /// modes above declare EmbeddedTabbed. Each display-mode property is stored separately.
        /// </summary>
        [System.ComponentModel.DefaultValue(ConnectionDisplayMode.External)]
        public ConnectionDisplayMode DefaultDataEntryDisplayMode
        {
            get;
            set;
        }


        [System.ComponentModel.DefaultValue(DefaultEntryAction.Open)]
        public DefaultEntryAction DefaultDocumentAction
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(DisplayMonitor.AskEveryTime)]
        public DisplayMonitor DefaultDisplayMonitor
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(FtpApplication.Internal)]
        public FtpApplication DefaultFtpApplication
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string DefaultImagePath
        {
            get;
            set;
        }


        [System.ComponentModel.DefaultValue(WebBrowserApplication.Internal)]
        public WebBrowserApplication DefaultLogMeInApplication
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string DefaultMailToBody
        {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValue("")]
        public string DefaultMailToSubject
        {
            get;
            set;
        }

        /// <summary>
        /// This is stored as an arbitrary string. No hash format or length is checked here.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string DefaultMD5Hash
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool DefaultOpenEmbedded
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(DefaultEntryAction.Open)]
        public DefaultEntryAction DefaultMacroAction
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string DefaultPlayList
        {
            get;
            set;
        }

        /// <summary>
        /// This has no DefaultValue. A null proxy produces no element when serialized, and a
        /// non-null one is always written.
        /// </summary>
        public ProxySettings DefaultProxy
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(PuttyApplication.Internal)]
        public PuttyApplication DefaultPuttyApplication
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(RDPClientSpec.MSTSC)]
        public RDPClientSpec DefaultRDPClientSpec
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string DefaultSaveAsDocumentPath
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string DefaultScreenShotFolder
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(DefaultEntryAction.Open)]
        public DefaultEntryAction DefaultSessionAction
        {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValue(RibbonTabType.Home)]
        public RibbonTabType DefaultTabSelectedOnConnection
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(RibbonTabType.Home)]
        public RibbonTabType DefaultTabSelectedOnItemSelect
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string DefaultTemplatePath
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(VaultRootLabel.Root)]
        public VaultRootLabel DefaultVaultRootLabel
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(VNCType.RealVNC)]
        public VNCType DefaultVNCApplication
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(VNCSelectDisplayMode.AskEveryTime)]
        public VNCSelectDisplayMode DefaultVNCSelectDisplayMode
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(DefaultEntryAction.Open)]
        public DefaultEntryAction DefaultVPNAction
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(WebBrowserApplication.Internal)]
        public WebBrowserApplication DefaultWebBrowserApplication
        {
            get;
            set;
        }
        
        /// <summary>
        /// The getter returns the backing deleteOnStartUp list itself, so callers can add or remove
        /// entries directly without assigning the property.
        /// </summary>
        public List<string> DeleteOnStartUp
        {
            get { return this.deleteOnStartUp; }
            set
            {
                // The setter clears and then refills from the given sequence, so the list object
                // stays the same and only its contents are replaced.
                this.deleteOnStartUp.Clear();
                this.deleteOnStartUp.AddRange(value);
            }
        }

        /// <summary>
        /// A plain integer with a declared default of 300. The accessors do not clamp it.
        /// </summary>
        [System.ComponentModel.DefaultValue(300)]
        public int DetailsRefreshDelay
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue("")]
        public string DaldevelAccountUsername
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableAllEvents
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableAllGravatar
        {
            get;
            set;
        }

        /// <summary>
        /// This has no storage of its own. Reads and writes go through NoInternetConnection, so
        /// setting either property changes what both report.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool DisableAnalytics
        {
            // Assigning true here makes NoInternetConnection read true, and clearing
            // NoInternetConnection makes this property read false.
            get { return NoInternetConnection; }
            set { NoInternetConnection = value; }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableAutoFocusRDMAfterLogin
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableAutoUpdate
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableBackgroundRefresh
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableCustomImages
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableDragAndDrop
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool EnableOpenH264Decoding
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
		public bool EmbedDatasourceWebInterface
		{
			get;
			set;
		}

        [System.ComponentModel.DefaultValue(false)]
        public bool UseEmbeddedBrowserForLogin
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableEmbedded32ShellExecute
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableEmbeddedRDPErrorMessage
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableEscapeCloseHotKey
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableExecuteTypingMacroBalloon
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableHDPIScaling
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableHttpLinker
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableHttpLinkerPrivateVault
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableLicensesWarnings
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableLockFileMenu
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableLockRibbonQuickToolBar
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableLogoffConfirmationMessage
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableMultiThreadLoading
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableOAuthContextSharing
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableOfflineMultiThread
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableOpenOnEnterKey
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisablePwnedCheck
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableRDPLocalDevices
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableRDPVirtualChannel
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableRDPWinposstr
        {
             get;
             set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableResilientDatabaseConnectionHandling
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableRibbonQuickToolBar
        {
            get;
            set;
        }

        /// <summary>
        /// This is stored independently of DisableAnalytics above. It is not routed through
        /// NoInternetConnection, so the two can disagree.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool DisableSendingAnalytics
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableSmartAutoExpandFilter
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableStackTrace
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableTimedCaches
        {
            get;
            set;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableTreeListHorizontalScrollBar
        {
            get;
            set;
        }

        /// <summary>
        /// This is declared with a default of true, while DisableAllGravatar above declares false.
        /// The serializer therefore omits this one when it is true and the other when it is false.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool DisableUserGravatar
        {
            get;
            set;
        }

        /// <summary>
        /// This is the last plain boolean in this part. Like the others, a false value matches its
        /// declared default and is left out by the serializer.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool DontExpandFoldersInPromptForCredentials
        {
            get;
            set;
        }

        #endregion
    }
}
