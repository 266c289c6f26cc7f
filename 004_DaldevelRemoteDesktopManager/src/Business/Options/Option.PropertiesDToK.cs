/*
 * Holds part of the user options as public properties that XmlSerializer reads and writes. Most
 * are plain auto-properties tagged with DefaultValue, so the serializer leaves out any value equal
 * to that default. Four array properties wrap a private list: the getter hands out a fresh array
 * copy, and the setter empties the list and refills it, treating null as empty. The list views
 * ExecutableOverrideList and Filters are marked XmlIgnore, so each collection reaches the XML only
 * once, through its array form. No setter checks ranges or content; what a value means is left to
 * the code that reads these options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Resources;
using Daldevel.Utils;
// ReSharper disable InconsistentNaming

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    public partial class Option : IOption
    {
        /// <summary>
        /// DefaultValue tells the serializer and designers what to compare against; it does not
        /// assign the property. If the object starts with a different value, a saved value equal to
        /// the attribute is left out of the XML. On reload the property then keeps that starting
        /// value instead, so the two must agree for every property in this file.
        /// </summary>
        [DefaultValue(false)]
        public bool DontShowSubscriptionExpired { get; set; }

        [DefaultValue(false)]
        public bool DontShowVaultContentTypeSelection { get; set; }


        [DefaultValue(DoubleClickOnTabAction.None)]
        public DoubleClickOnTabAction DoubleClickOnTabAction { get; set; }

        [DefaultValue("")]
        public string DownloadRecordingPath { get; set; }


        [DefaultValue(DuoCapability.Push)]
        public DuoCapability DuoAutoCapability { get; set; }


        /// <summary>
        /// Uses an explicit backing field instead of an auto-property. It has no DefaultValue, so
        /// XmlSerializer writes it whenever it is not null. When its element is missing on load,
        /// the setter is not called and the field keeps what it held.
        /// </summary>
        public DuplicateEntryReportConfiguration DuplicateEntryReportConfiguration { get => this.duplicateEntryReportConfiguration; set => this.duplicateEntryReportConfiguration = value; }


        /// <summary>
        /// The two strings below and DuplicateEntrySuffixMethod are saved independently. A value
        /// such as " - Copy" is left out only when it matches exactly, including the leading space
        /// and dash.
        /// </summary>
        [DefaultValue(" - 000")]
        public string DuplicateEntryStartAtFormat { get; set; }


        [DefaultValue(" - Copy")]
        public string DuplicateEntrySuffix { get; set; }


        [DefaultValue(DuplicateEntrySuffixMethod.AddSuffix)]
        public DuplicateEntrySuffixMethod DuplicateEntrySuffixMethod { get; set; }


        /// <summary>
        /// XmlArray fixes the element name as DwlKeyArray, whatever the property is called.
        /// Renaming the property leaves the stored XML unchanged, but changing the attribute would
        /// stop files saved under that name from filling dwlKeys.
        /// </summary>
        [XmlArray("DwlKeyArray")]
        public string[] DwlKeyArrayLegacy
        {
            get
            {
                // ToArray returns a copy, so assigning into the returned array leaves dwlKeys
                // untouched. Changes must go through the setter.
                return this.dwlKeys.ToArray();
            }
            set
            {
                // Clearing first makes the setter a full replacement rather than an append, so
                // assigning the same array twice does not double the keys.
                dwlKeys.Clear();
                // A null array, for example from an explicit assignment, leaves dwlKeys empty
                // instead of reaching AddRange.
                if (value == null)
                {
                    return;
                }

                dwlKeys.AddRange(value);
            }
        }

        /// <summary>
        /// EmbeddedDelay and EmbeddedSplitterDistance are raw ints. Nothing here clamps them, so
        /// zero or negative values are stored as given.
        /// </summary>
        [DefaultValue(1200)]
        public int EmbeddedDelay { get; set; }


        [DefaultValue(310)]
        public int EmbeddedSplitterDistance { get; set; }


        [DefaultValue(EmptyUserVaultSearchPromptForCredentials.Yes)]
        public EmptyUserVaultSearchPromptForCredentials EmptyUserVaultSearchPromptForCredentials { get; set; }


        [DefaultValue(EnableMalwareScanning.AskBeforeProceed)]
        public EnableMalwareScanning EnableAntiMalwareScanning { get; set; }

        [DefaultValue(false)]
        public bool EnableDaldevelTerminalLogging { get; set; }

        [DefaultValue(false)]
        public bool EnableOfflineReadWriteLocks { get; set; }


        [DefaultValue(true)]
        public bool EnablePluginsInEmbeddedChrome { get; set; }

        [DefaultValue(false)]
        public bool EnableRebexLogging { get; set; }

        [DefaultValue("")]
        public string EncryptionInfo { get; set; }

        /// <summary>
        /// Defaults to true, so only a false value reaches the XML.
        /// </summary>
        [DefaultValue(true)]
        public bool EnsureKeePassPresent { get; set; }

        /// <summary>
        /// The Error text fields default to empty, and each is written only when it holds text.
        /// </summary>
        [DefaultValue("")]
        public string ErrorCompany { get; set; }

        [DefaultValue("")]
        public string ErrorEmail { get; set; }

        [DefaultValue(false)]
        public bool ErrorIncludeApplicationLogs { get; set; }

        [DefaultValue(true)]
        public bool ErrorIncludeDiagnostic { get; set; }

        [DefaultValue("")]
        public string ErrorName { get; set; }

        [DefaultValue(false)]
        public bool ExcludeDisabled { get; set; }

        [DefaultValue(false)]
        public bool ExcludeExpired { get; set; }

        /// <summary>
        /// Works like DwlKeyArrayLegacy but has no XmlArray, so the XML element takes the property
        /// name. The getter copies excludedTypes, and the setter replaces its contents, with null
        /// meaning empty.
        /// </summary>
        public string[] ExcludedTypes
        {
            get
            {
                return excludedTypes.ToArray();
            }
            set
            {
                excludedTypes.Clear();
                if (value == null)
                {
                    return;
                }
                excludedTypes.AddRange(value);
            }
        }

        /// <summary>
        /// Stored separately from ExcludeDisabled and ExcludeExpired above. Nothing here links the
        /// three, so setting this one does not change the other two.
        /// </summary>
        [DefaultValue(false)]
        public bool ExcludeDisabledAndExpired { get; set; }


        /// <summary>
        /// Serialized side of ExecutableOverrideList below. When saving, the serializer gets a
        /// snapshot array; when loading, it assigns a rebuilt array that refills the list.
        /// </summary>
        public CustomInstallationPath[] ExecutableOverrideArray
        {
            get
            {
                // Each read allocates a new array, so code that needs the live collection should
                // use ExecutableOverrideList.
                return this.ExecutableOverrideList.ToArray();
            }
            set
            {
                // The list object is only emptied and refilled, never replaced, so any reference
                // already held to ExecutableOverrideList sees the loaded entries.
                this.ExecutableOverrideList.Clear();
                if (value == null)
                {
                    return;
                }

                // AddRange keeps order and duplicates, so two equal entries in the array both stay
                // in the list.
                this.ExecutableOverrideList.AddRange(value);
            }
        }


        /// <summary>
        /// Get-only and marked XmlIgnore. Callers edit the returned list in place, and the
        /// serializer skips it, so the overrides are not written a second time beside
        /// ExecutableOverrideArray.
        /// </summary>
        [XmlIgnore]
        public List<CustomInstallationPath> ExecutableOverrideList
        {
            get
            {
                return this.executableOverrideList;
            }
        }

        [DefaultValue(false)]
        public bool ExpandSelectionTreeView { get; set; }

        [DefaultValue(false)]
        public bool FavoriteApplyFilter { get; set; }


        [DefaultValue(true)]
        public bool FavoriteListViewShowGroups { get; set; }


        [DefaultValue(true)]
        public bool FavoriteShowSubConnections { get; set; }

        /// <summary>
        /// Installation paths default to empty text, so an empty or null path is left out of the
        /// XML.
        /// </summary>
        [DefaultValue("")]
        public string FilezillaInstallationPath { get; set; }


        /// <summary>
        /// Unlike the other array wrappers, the getter filters and the setter does not. A round
        /// trip through the XML therefore drops blank filters.
        /// </summary>
        public string[] FilterArray
        {
            get
            {
                // A new list is built on every read, so the result is a snapshot that never shares
                // storage with filters.
                List<string> list = new List<string>();
                foreach (string s in this.Filters)
                {
                    // NullToEmpty comes before Trim so that Trim is not called on a null entry. An
                    // entry made only of spaces trims to empty and is skipped; for example {"web",
                    // "  "} gives {"web"}.
                    if (!string.IsNullOrEmpty(StringUtils.NullToEmpty(s).Trim()))
                    {
                        // The original s is added, not its trimmed form, so " web " keeps its
                        // spaces in the saved XML.
                        list.Add(s);
                    }
                }

                return list.ToArray();
            }
            set
            {
                // Writes the field directly, while the getter reads through Filters, which returns
                // that same field. The list instance stays the same, so anything bound to Filters
                // sees the new items.
                this.filters.Clear();
                if (value == null)
                {
                    return;
                }
                
                // Every value is added, including blank ones. They stay in Filters until the next
                // read of FilterArray leaves them out.
                foreach (string s in value)
                {
                    this.filters.Add(s);
                }
            }
        }

        [DefaultValue(false)]
        public bool FilterIgnoreDiacriticalMarks { get; set; }


        /// <summary>
        /// Plain int with no range check. 300 is only the value left out of the XML; zero or
        /// negative intervals are stored as given.
        /// </summary>
        [DefaultValue(300)]
        public int FilterInterval { get; set; }


        [DefaultValue(FilterLocation.ContextMenuTreeView)]
        public FilterLocation FilterLocation { get; set; }


        [DefaultValue(10)]
        public int FilterMaxItem { get; set; }


        [DefaultValue(NavigationFilterMode.And)]
        public NavigationFilterMode FilterMode { get; set; }

        [DefaultValue(false)]
        public bool FilterResolveVariables { get; set; }

        /// <summary>
        /// Returns the live list itself, not a copy, so edits made through it change what
        /// FilterArray returns next.
        /// </summary>
        [XmlIgnore]
        public SortableBindingList<string> Filters
        {
            get
            {
                return this.filters;
            }
        }

        [DefaultValue(false)]
        public bool FilterShowOnlyOpenedSessions { get; set; }

        [DefaultValue(false)]
        public bool FilterTreeListOnlyOnEnterKey { get; set; }

        [DefaultValue(false)]
        public bool FilterTreeListOnlyOnEnterKeySearchOption { get; set; }


        [DefaultValue("")]
        public string FirefoxInstallationPath { get; set; }

        [DefaultValue(false)]
        public bool FocusListByDefault { get; set; }

        [DefaultValue(true)]
        public bool ForceFullReconnectWithRDPGateway { get; set; }


        /// <summary>
        /// DefaultBoolean gives a third state besides true and false. With DefaultBoolean.Null as
        /// the attribute, only a value set away from Null is written.
        /// </summary>
        [DefaultValue(DefaultBoolean.Null)]
        public DefaultBoolean ForceLocalhostWithDynamicPort { get; set; }


        [DefaultValue(true)]
        public bool ForceRestoreWithDesktopShortcut { get; set; }


        [DefaultValue(false)]
        public bool ForceShowSessionListAtStartup { get; set; }

        [DefaultValue(false)]
        public bool ForceUpdate { get; set; }


        [DefaultValue(ConnectionLogGridDateKind.Datetime)]
        public ConnectionLogGridDateKind FreConnectionLogListGridDateKind { get; set; }


        [DefaultValue(FreeRDPCodecLevel.RemoteFX)]
        public FreeRDPCodecLevel FreeRDPCodecLevel { get; set; }


        [DefaultValue(FreeRDPGatewayTransport.Auto)]
        public FreeRDPGatewayTransport FreeRDPGatewayTransport { get; set; }

        [DefaultValue("")]
        public string GoogleAuthenticatorAccountNameOverride { get; set; }

        [DefaultValue("")]
        public string GoogleChromeInstallationPath { get; set; }

        [DefaultValue(true)]
        public bool GrabInput { get; set; }

        /// <summary>
        /// GroupDashboardDisplayMax and the mode below are saved independently, and the setter
        /// accepts any int, not only positive counts.
        /// </summary>
        [DefaultValue(250)]
        public int GroupDashboardDisplayMax { get; set; }

        [DefaultValue(GroupDashboardDisplayMode.Top)]
        public GroupDashboardDisplayMode GroupDashboardDisplayMode { get; set; }


        [DefaultValue(false)]
        public bool HDPIForceScaleToolStrip { get; set; }


        /// <summary>
        /// Each Hide...Panel flag that follows defaults to false, so a saved file lists only the
        /// panels that have been hidden. Every flag is an independent switch with no grouping logic
        /// here.
        /// </summary>
        [DefaultValue(false)]
        public bool HideConnectionAttachmentsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideConnectionConfluencePanel { get; set; }


        [DefaultValue(false)]
        public bool HideConnectionDocumentationPanel { get; set; }


        [DefaultValue(false)]
        public bool HideConnectionInformationPanel { get; set; }


        [DefaultValue(false)]
        public bool HideConnectionLogsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideConnectionMacroScriptPanel { get; set; }


        [DefaultValue(false)]
        public bool HideConnectionOverviewPanel { get; set; }


        [DefaultValue(false)]
        public bool HideConnectionPermissionsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideConnectionRecordingsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideConnectionRemoteManagementPanel { get; set; }


        [DefaultValue(false)]
        public bool HideContactConfluencePanel { get; set; }


        [DefaultValue(false)]
        public bool HideContactAttachmentsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideContactDocumentationPanel { get; set; }


        [DefaultValue(false)]
        public bool HideContactOverviewPanel { get; set; }


        [DefaultValue(false)]
        public bool HideContactPermissionsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideCredentialAttachmentsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideCredentialConfluencePanel { get; set; }


        [DefaultValue(false)]
        public bool HideCredentialDocumentationPanel { get; set; }


        [DefaultValue(false)]
        public bool HideCredentialLogsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideCredentialOverviewPanel { get; set; }


        [DefaultValue(false)]
        public bool HideCredentialPermissionsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideCredentialReferencedByPanel { get; set; }


        [DefaultValue(false)]
        public bool HideDataEntryConfluencePanel { get; set; }


        [DefaultValue(false)]
        public bool HideDataEntryAttachmentsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideDataEntryDocumentationPanel { get; set; }


        [DefaultValue(false)]
        public bool HideDataEntryInformationPanel { get; set; }


        [DefaultValue(false)]
        public bool HideDataEntryLogsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideDataEntryOverviewPanel { get; set; }


        [DefaultValue(false)]
        public bool HideDataEntryPermissionsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideDataEntrySummaryPanel { get; set; }


        [DefaultValue(false)]
        public bool HideDocumentAttachmentsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideDocumentConfluencePanel { get; set; }


        [DefaultValue(false)]
        public bool HideDocumentDocumentationPanel { get; set; }


        [DefaultValue(false)]
        public bool HideDocumentOverviewPanel { get; set; }


        [DefaultValue(false)]
        public bool HideDocumentPermissionsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideEntryCountLabel { get; set; }


        [DefaultValue(false)]
        public bool HideGroupConfluencePanel { get; set; }


        [DefaultValue(false)]
        public bool HideGroupAttachmentsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideGroupDocumentationPanel { get; set; }


        [DefaultValue(false)]
        public bool HideGroupEntriesPanel { get; set; }


        [DefaultValue(false)]
        public bool HideGroupOverviewPanel { get; set; }


        [DefaultValue(false)]
        public bool HideGroupPermissionsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideLastOpenedPlayListInPlayListManagement { get; set; }


        [DefaultValue(false)]
        public bool HideLoadingDataSourcesProgressBar { get; set; }


        [DefaultValue(false)]
        public bool HideMacroScriptToolConfluencePanel { get; set; }


        [DefaultValue(false)]
        public bool HideMacroScriptToolDocumentationPanel { get; set; }


        [DefaultValue(false)]
        public bool HideMacroScriptToolNode { get; set; }


        [DefaultValue(false)]
        public bool HideMacroScriptToolOverviewPanel { get; set; }


        [DefaultValue(false)]
        public bool HideMacroScriptToolPermissionsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideMdiOverflow { get; set; }


        [DefaultValue(false)]
        public bool HideRootAdministrationPanel { get; set; }


        [DefaultValue(false)]
        public bool HideRootRecordingsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideRootLogsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideRootAttachmentsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideRootDocumentationPanel { get; set; }


        [DefaultValue(false)]
        public bool HideRootOverviewPanel { get; set; }


        [DefaultValue(false)]
        public bool HideRootPermissionsPanel { get; set; }


        [DefaultValue(false)]
        public bool HideRootConfluencePanel { get; set; }


        [DefaultValue(false)]
        public bool HideSmartFolderEntriesPanel { get; set; }


        [DefaultValue(false)]
        public bool HideSmartFolderOverviewPanel { get; set; }


        [DefaultValue(false)]
        public bool HideTabStripPageIcons { get; set; }

        [DefaultValue(false)]
        public bool HideUsernameLabel { get; set; }

        [DefaultValue(false)]
        public bool HideVersionLabel { get; set; }

        [DefaultValue(false)]
        public bool HideVPNConfluencePanel { get; set; }

        [DefaultValue(false)]
        public bool HideVPNDocumentationPanel { get; set; }

        [DefaultValue(false)]
        public bool HideVPNLogsPanel { get; set; }

        [DefaultValue(false)]
        public bool HideVPNOverviewPanel { get; set; }

        [DefaultValue(false)]
        public bool HideVPNPermissionsPanel { get; set; }

        [DefaultValue(false)]
        public bool HideVPNReferencedByPanel { get; set; }

        [DefaultValue(false)]
        public bool HighlightActiveTab { get; set; }

        [DefaultValue("")]
        public string HpRGSInstallationPath { get; set; }

        /// <summary>
        /// Port stored as a plain int. Values outside 1 to 65535 are not rejected here, and 19443
        /// is only the value omitted when saving.
        /// </summary>
        [DefaultValue(19443)]
        public int HttpBrowserLinkerRDMPort { get; set; }

        [DefaultValue("")]
        public string HyperVInstallationPath { get; set; }

        [DefaultValue(false)]
        public bool IgnoreApplicationCertificateErrors { get; set; }

        [DefaultValue(false)]
        public bool IgnoreFilterInFavoriteTab { get; set; }

        [DefaultValue(false)]
        public bool IgnorePowerShellScriptErrorsInSessionEvents { get; set; }

        /// <summary>
        /// Defaults to true, unlike the Ignore flags around it, so the XML records this one only
        /// when it is turned off.
        /// </summary>
        [DefaultValue(true)]
        public bool CheckForServerCertificateRevocation { get; set; }

        /// <summary>
        /// The Include...InFilter flags mix defaults. Most are false, while several, such as those
        /// for contacts, credentials, sessions, keywords and VPN, default to true. Each flag is
        /// written only when it differs from its own attribute.
        /// </summary>
        [DefaultValue(false)]
        public bool IncludeAddressInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCellInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCityInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCompanyInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeContactNameInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeContactReferenceInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeContactsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCountryInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeCredentialsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCustomerNumberInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCustomInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeDataEntryInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeDescriptionInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeDocumentsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeDomainInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeEmailInFilter { get; set; }

        /// <summary>
        /// All eight Expired and Expiring report flags default to true, so a file saved with every
        /// report section on carries none of them.
        /// </summary>
        [DefaultValue(true)]
        public bool IncludeExpiredEntryInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiredPassportInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiredSoftwareRenewalInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiredWarrantyInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiringEntryInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiringPassportInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiringSoftwareRenewalInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiringWarrantyInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeFaxInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeGroupContentInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeGroupInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeHostInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationDomainInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationIPInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationNotesInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationSiteInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationSoftwareInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationVersionInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeKeywordInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeMACAddressInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeManufacturerInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeModelInformationInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeOnlyFavoriteOnlyInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludePhoneInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludePortInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeSerialInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeServiceTagInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeSessionsInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeSessionToolsInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeShortcutsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeHostFromPasswordList { get; set; }

        [DefaultValue(false)]
        public bool IncludeStateInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeUsernameInFilterAllVaults { get; set; }


        [DefaultValue(false)]
        public bool IncludeStatusMessageInFilter { get; set; }


        [DefaultValue(false)]
        public bool IncludeUrlInFilterAllVaults { get; set; }


        [DefaultValue(false)]
        public bool IncludeDescriptionInFilterAllVaults { get; set; }


        [DefaultValue(false)]
        public bool IncludeAllVaultsInFilter { get; set; }


        [DefaultValue(false)]
        public bool IncludeAlternateHostInFilter { get; set; }


        [DefaultValue(true)]
        public bool IncludeStatusMessageInReport { get; set; }


        [DefaultValue(false)]
        public bool IncludeSubConnectionsOnlyInFilter { get; set; }


        [DefaultValue(true)]
        public bool IncludeSyncInFilter { get; set; }


        [DefaultValue(false)]
        public bool IncludeTabGroupInFilter { get; set; }


        [DefaultValue(false)]
        public bool IncludeTypeInFilter { get; set; }


        [DefaultValue(false)]
        public bool IncludeUrlInFilter { get; set; }


        [DefaultValue(false)]
        public bool IncludeUserNameInFilter { get; set; }


        [DefaultValue(true)]
        public bool IncludeVPNInFilter { get; set; }


        [DefaultValue(false)]
        public bool IncludeWorkPhoneInFilter { get; set; }


        [DefaultValue(false)]
        public bool IncludeZipCodeInFilter { get; set; }

        /// <summary>
        /// Ordinary auto-property array with no DefaultValue, so the serializer writes whatever
        /// array is held. The setter stores the array itself, so a caller that later changes an
        /// element changes the stored options too.
        /// </summary>
        public string[] InstalledAddOns { get; set; }


        [DefaultValue(IntelAMTKVMRedirectionType.VNC)]
        public IntelAMTKVMRedirectionType IntelAMTKVMRedirectionType { get; set; }

        /// <summary>
        /// Nested options object without a DefaultValue. It is written whenever it is not null, and
        /// when its element is missing on load the property keeps the value it already had.
        /// </summary>
        public InventoryOption Inventory { get; set; }

        /// <summary>
        /// Count stored as given. 3 is only the value used for omission, and the setter does not
        /// reject zero or negative counts.
        /// </summary>
        [DefaultValue(3)]
        public int IsOnlineVPNPacketCount { get; set; }


        [DefaultValue(JumpDisplayClue.None)]
        public JumpDisplayClue JumpDisplayClue { get; set; }

        /// <summary>
        /// Accepts any int. A value of 60 is left out of the XML, so on load it comes from the
        /// object's starting value.
        /// </summary>
        [DefaultValue(60)]
        public int KeePassDelay { get; set; }
    }
}
