/*
 * Holds the application's persisted preferences as an XML-serializable object. Simple settings
 * carry DefaultValue attributes. Collection settings are array properties over backing lists: each
 * getter returns a new array, and each setter clears the list and then refills it. ShouldSerialize
 * methods, found by XmlSerializer through their naming pattern, keep empty collections and
 * settings still at their defaults out of the written XML. Timeouts and legacy data sources are
 * turned into a cached dictionary and a cached, name-sorted array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Xml.Serialization;
using AppKit;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Options;

[Serializable]
public partial class Option : IOption
{
    /// <summary>
    /// Lazily built cache for Timeouts. Once it is built, later changes to TimeoutsXml are not
    /// reflected, because the non-null dictionary is returned as is.
    /// </summary>
    private Dictionary<string, int> timeouts;

    private int autoLockTimeOut;

    private bool excludeDataSources;

    private OfflineEngineType offlineEngineType;

    private string rdmoUrl;

    private BaseConnectionDataSource[] dataSourceArray;


    [XmlIgnore]
    public Dictionary<string, int> Timeouts => timeouts ?? (timeouts = (TimeoutsXml ?? new List<TimeoutEntry>()).ToDictionary(t => t.MethodName, g => g.Timeout));

    /// <summary>
    /// Written as a Timeouts element holding one Timeout element per entry; this list is the
    /// serialized form behind the Timeouts dictionary.
    /// </summary>
    [XmlArray("Timeouts")]
    [XmlArrayItem("Timeout")]
    public List<TimeoutEntry> TimeoutsXml { get; set; }

    /// <summary>
    /// Leaves the Timeouts element out of the XML when there are no entries.
    /// </summary>
    public bool ShouldSerializeTimeoutsXml()
    {
        return !TimeoutsXml.IsNullOrEmpty();
    }


    #region Interface Implementattion

    /// <summary>
    /// DefaultValue attributes only tell XmlSerializer to omit a property whose value equals them.
    /// They do not assign the value themselves.
    /// </summary>
    [DefaultValue(true)] public bool AllowSpotlightIndexing { get; set; }

    public bool AllowTabArrangement { get; set; }

    public bool AllowTabUndocking { get; set; }

    public ApplicationShortcut[] ApplicationShortcuts
    {
        // Returns a copy, so editing the returned array does not change the stored shortcuts; the
        // list is changed only through the setter.
        get => applicationShortcuts.ToArray();
        set
        {
            // Clearing first makes the setter a full replacement: a null or empty value leaves no
            // shortcuts rather than keeping the old ones.
            applicationShortcuts.Clear();
            if (!value.IsNullOrEmpty())
            {
                applicationShortcuts.AddRange(value);
            }
        }
    }

    public ConnectionSettingsCategoryEntity[] ConnectionSettingsCategories
    {
        // Reading merges in the categories from ConnectionSettingsSectionManager, so the getter
        // changes the stored list. Example: stored [A], defaults [A, B] gives [A with the default
        // IsCustomizable, B]. Stored categories that have no default are kept.
        get
        {
            var defaultCategories = ConnectionSettingsSectionManager.ConnectionSettingsCategories;
            foreach (var defaultCategory in defaultCategories)
            {
                var existingCategory = connectionSettingsCategories.FirstOrDefault(c => c.Section == defaultCategory.Section);
                if (existingCategory != null)
                {
                    // update attribute IsCustomizable
                    existingCategory.IsCustomizable = defaultCategory.IsCustomizable;
                }
                else
                {
                    // add the missing category
                    connectionSettingsCategories.Add(defaultCategory);
                }
            }
            return connectionSettingsCategories.ToArray();
        }
        set
        {
            // A null value leaves the list empty. No merge happens here; defaults are added on the
            // next read.
            connectionSettingsCategories.Clear();
            if (value == null)
            {
                return;
            }
            
            connectionSettingsCategories.AddRange(value);
        }
    }
    
    [DefaultValue(true)] public bool ARDEnableProcessorSpecificOptimizations { get; set; }

    [DefaultValue(RenderingEngine.Native)]
    public RenderingEngine ARDRenderingEngine { get; set; }

    [DefaultValue(true)] public bool AutoFocusTabContentOnSelect { get; set; }

    [DefaultValue(false)] public bool AutoGoOfflineOnNetworkChange { get; set; }

    [DefaultValue(true)] public bool AvoidCroppingTabsTitle { get; set; }

    [DefaultValue(false)] public bool BoldSelectedTab { get; set; }

    [DefaultValue(320)] public int DashboardOverviewSecureNoteWidth { get; set; }

    /// <summary>
    /// The XmlArrayItem entries list the concrete data source types the serializer accepts in the
    /// DataSources array. A subclass not listed here cannot be written or read through this
    /// property.
    /// </summary>
    [XmlArrayItem(typeof(DaldevelOnlineDriveConnectionDataSource))]
    [XmlArrayItem(typeof(DropBoxConnectionDataSource))]
    [XmlArrayItem(typeof(FtpConnectionDataSource))]
    [XmlArrayItem(typeof(GoogleDriveConnectionDataSource))]
    [XmlArrayItem(typeof(HubConnectionDataSource))]
    [XmlArrayItem(typeof(HubPersonalConnectionDataSource))]
    [XmlArrayItem(typeof(MariaDBConnectionDataSource))]
    [XmlArrayItem(typeof(MySQLConnectionDataSource))]
    [XmlArrayItem(typeof(RDMOConnectionDataSource))]
    [XmlArrayItem(typeof(RDMSConnectionDataSource))]
    [XmlArrayItem(typeof(S3ConnectionDataSource))]
    [XmlArrayItem(typeof(SFTPConnectionDataSource))]
    [XmlArrayItem(typeof(SQLServerConnectionDataSource))]
    [XmlArrayItem(typeof(SQLiteConnectionDataSource))]
    [XmlArrayItem(typeof(WebConnectionDataSource))]
    [XmlArrayItem(typeof(WebDavConnectionDataSource))]
    [XmlArrayItem(typeof(XmlConnectionDataSource))]
    [XmlArray("DataSources")]
    public BaseConnectionDataSource[] DataSourcesLegacy
    {
        get
        {
            // Prefers the sorted array cached by the setter. After DataSourceListClear resets the
            // cache, a fresh copy of the list is returned instead.
            if (dataSourceArray != null)
            {
                return dataSourceArray;
            }
            else
            {
                return dataSourceList.ToArray();
            }
        }
        set
        {
            // Resets both the list and the cache before refilling them. The value is enumerated
            // directly, so it must not be null.
            DataSourceListClear();
            foreach (var d in value)
            {
                dataSourceList.Add(d);
            }

            // Ordinal comparison is case-sensitive and culture-independent. For example, "Zeta"
            // sorts before "alpha" because 'Z' (90) is below 'a' (97).
            dataSourceList.Sort((aDataSourceA, aDataSourceB) => string.CompareOrdinal(aDataSourceA.Name, aDataSourceB.Name));

            // Caches a snapshot. Items added to dataSourceList afterwards are not seen by the
            // getter until the cache is cleared.
            dataSourceArray = dataSourceList.ToArray();
        }
    }

    /// <summary>
    /// Clears the list and drops the cached array together, so the getter does not return an array
    /// that no longer matches the list.
    /// </summary>
    private void DataSourceListClear()
    {
        dataSourceList.Clear();
        dataSourceArray = null;
    }

    /// <summary>
    /// The initializer and DefaultValue match, so a new instance starts at the default and that
    /// value is omitted from the XML.
    /// </summary>
    [DefaultValue(QuickFindAction.DefaultShortcutEnabled)]
    public QuickFindAction DefaultQuickFindAction { get; set; } = QuickFindAction.DefaultShortcutEnabled;

    [DefaultValue(false)] public bool DisableAppleScript { get; set; }

    [DefaultValue(false)] public bool DisableFooterMac { get; set; }

    [DefaultValue(false)] public bool DisableRibbonMac { get; set; }

    [DefaultValue(false)] public bool EditionMigrationDisabled { get; set; }

    [DefaultValue(false)] public bool EmbedSecureNoteInDashboard { get; set; }

    [DefaultValue(false)] public bool EnableSessionLogging { get; set; }

    [DefaultValue(false)] public bool EnableShowAllWindowsHotkey { get; set; }

    [DefaultValue(false)] public bool EnableShowQuickFindWindowsHotkey { get; set; }

    [DefaultValue(false)] public bool EnableSystemShortcutsMonitoring { get; set; }

    [DefaultValue(false)] public bool FavorLowPowerGPU { get; set; }

    [DefaultValue(false)] public bool GetFileIconsFromTheirApparentType { get; set; }

    [DefaultValue(false)] public bool HideApplicationOnCopy { get; set; }

    public IgnoredKeyCombination[] IgnoredKeyCombinations
    {
        // Same copy-on-read and replace-on-write pattern as ApplicationShortcuts.
        get => ignoredKeyCombinations.ToArray();
        set
        {
            ignoredKeyCombinations.Clear();
            if (!value.IsNullOrEmpty())
            {
                ignoredKeyCombinations.AddRange(value);
            }
        }
    }

    [DefaultValue(KeyboardType.English)]
    public KeyboardType KeyboardType  { get; set; } = KeyboardType.English;

    /// <summary>
    /// Starts with two variables, TERM and SHELL. ShouldSerializeLocalTerminalEnv treats exactly
    /// this pair as the default.
    /// </summary>
    public EnvironmentVariable[] LocalTerminalEnv { get; set; } = new[]
    {
        new EnvironmentVariable(name: "TERM", value: "xterm-256color"),
        new EnvironmentVariable(name: "SHELL", value: "/bin/zsh")
    };

    /// <summary>
    /// Omits the array only when it holds exactly two entries matching the default TERM and SHELL
    /// values, in either order. Example: [SHELL=/bin/zsh, TERM=xterm-256color] is not written;
    /// adding a third variable, or changing either value, makes it written.
    /// </summary>
    public bool ShouldSerializeLocalTerminalEnv()
    {
        if (LocalTerminalEnv.Length == 2)
        {
            return !(LocalTerminalEnv.Any(variable => variable.Name == "TERM" && variable.Value == "xterm-256color") &&
                     LocalTerminalEnv.Any(variable => variable.Name == "SHELL" && variable.Value == "/bin/zsh"));
        }

        return true;
    }

    [DefaultValue("~")] public string LocalTerminalHomeDirectory { get; set; }
    
    [DefaultValue("/bin/zsh -i")] public string LocalTerminalShell { get; set; }

    [DefaultValue(MainWindowCloseButtonBehavior.Quit)]
    public MainWindowCloseButtonBehavior MainWindowCloseButtonBehavior { get; set; }

    [DefaultValue(DataSourceLocation.Left)]
    public DataSourceLocation NavigationTabLocation { get; set; }

    [DefaultValue(NavigationToggleLocation.ToggleButtonRibbon)]
    public NavigationToggleLocation NavigationToggleLocation { get; set; }

    [DefaultValue(false)] public bool OpenUndockedSessionsInLastCreatedUndockedWindow { get; set; }

    [DefaultValue(false)] public bool PreResolveHostname { get; set; }

    [DefaultValue("")] public string RDPApplicationPathOverride { get; set; }

    [DefaultValue(false)] public bool RDPDisableExternalSessionPasswordAutoFill { get; set; }

    [DefaultValue(false)] public bool RDPEnableExternalSessionCertificateValidation { get; set; }

    [DefaultValue(false)] public bool RDPLimitMouseEventPollingRate { get; set; }

    [DefaultValue(false)] public bool DisableWindowsStartMenuOnCommandKey { get; set; }

    /// <summary>
    /// A null value leaves the list empty instead of keeping old mappings.
    /// </summary>
    public MappedShortcut[] RDPMappedShortcutsArray
    {
        get => rdpMappedShortcuts.ToArray();
        set
        {
            rdpMappedShortcuts.Clear();
            if (value == null)
            {
                return;
            }
            rdpMappedShortcuts.AddRange(value);
        }
    }

    /// <summary>
    /// Same replace-on-write pattern. Entries added through AddRememberedGatewayLogonMessage appear
    /// here as a copy.
    /// </summary>
    public GatewayLogonMessage[] RememberedGatewayLogonMessages
    {
        get => rememberedGatewayLogonMessages.ToArray();
        set
        {
            rememberedGatewayLogonMessages.Clear();
            if (value == null)
            {
                return;
            }
            rememberedGatewayLogonMessages.AddRange(value);
        }
    }

    [DefaultValue(true)] public bool RDPAutoScaleWithScreen { get; set; }

    [DefaultValue(100)] public int RDPDesktopScalingLevel { get; set; }

    [DefaultValue(DefaultBoolean.Default)]
    public DefaultBoolean RDPOptimizeForRetinaDisplays { get; set; }

    [DefaultValue(RenderingEngine.Native)]
    public RenderingEngine RDPRenderingEngine { get; set; }

    [DefaultValue(false)] public bool RDPTestReachabilityBeforeConnect { get; set; }

    [DefaultValue(false)] public bool RDPUseUnifiedMemory { get; set; }

    /// <summary>
    /// Not persisted. Picks DefaultIgnoredKeyCombinations while UseDefaultIgnoredKeyCombinations is
    /// true; otherwise it picks the user's stored list.
    /// </summary>
    [XmlIgnore]
    public IgnoredKeyCombination[] ResolvedIgnoredKeyCombinations => UseDefaultIgnoredKeyCombinations
        ? DefaultIgnoredKeyCombinations
        : IgnoredKeyCombinations;

    [DefaultValue(SearchFieldLocation.Manual)]
    public SearchFieldLocation SearchFieldLocation { get; set; } = SearchFieldLocation.Manual;

    [DefaultValue(1000)] public int ServicesSearchTimeout { get; set; }

    [DefaultValue(2)] public int SessionLoggingSSHVerboseLevel { get; set; }

    public int ShowAllWindowsHotkeyKeyCode { get; set; }

    public NSEventModifierMask ShowAllWindowsHotkeyModifiers { get; set; }

    [DefaultValue(false)] public bool ShowHeaderTreeView { get; set; }

    public int ShowQuickFindWindowHotkeyKeyCode { get; set; }

    public NSEventModifierMask ShowQuickFindWindowHotkeyModifiers { get; set; }

    [DefaultValue(true)] public bool ShowTabsOnUndockedWindows { get; set; }

    [DefaultValue(false)] public bool SupportsAutomaticGraphicsSwitching { get; set; }

    [DefaultValue(280)] public int TabMaxWidth { get; set; }

    [DefaultValue(TerminalApplication.Default)]
    public TerminalApplication TerminalApplication { get; set; }

    [DefaultValue(false)] public bool TerminalAutoCopySelection { get; set; }

    [DefaultValue(TerminalCopyMode.PlainText)]
    public TerminalCopyMode TerminalCopyMode { get; set; }

    [DefaultValue(false)] public bool TerminalPasteOnRightClick { get; set; }

    [DefaultValue(false)] public bool TerminalPreserveFormatingOnCopy { get; set; }

    [DefaultValue(TerminalSelectionType.Linear)]
    public TerminalSelectionType TerminalSelectionType { get; set; }

    /// <summary>
    /// The getter always returns System, which equals the DefaultValue, so Theme is never written.
    /// Reading an older Theme value sets CommonUITheme instead: Dark and Light map directly, and
    /// anything else maps to System.
    /// </summary>
    [DefaultValue(MacUITheme.System)]
    public MacUITheme Theme
    {
        get => MacUITheme.System;
        set => CommonUITheme = value switch
        {
            MacUITheme.Dark => CommonUITheme.Dark,
            MacUITheme.Light => CommonUITheme.Light,
            _ => CommonUITheme.System
        };
    }

    [DefaultValue(true)] public bool UseDefaultIgnoredKeyCombinations { get; set; }

    [DefaultValue(false)] public bool UseOverlappingNavigation { get; set; }

    [DefaultValue(DefaultBoolean.Default)]
    public DefaultBoolean UseLegacyRDPEngine { get; set; }

    [DefaultValue(DefaultBoolean.Default)]
    public DefaultBoolean UseLegacyWebViewEngine { get; set; }

    [DefaultValue(RenderingEngine.Native)]
    public RenderingEngine VNCRenderingEngine { get; set; }

    /// <summary>
    /// Null is ignored, and a message whose EntryID is already stored is dropped, so the first
    /// message per entry is kept.
    /// </summary>
    public void AddRememberedGatewayLogonMessage(GatewayLogonMessage logonMessage)
    {
        if (logonMessage == null)
        {
            return;
        }

        if (rememberedGatewayLogonMessages.FirstOrDefault(message => message.EntryID == logonMessage.EntryID) != null)
        {
            return;
        }
        rememberedGatewayLogonMessages.Add(logonMessage);
    }

    public void RemoveRememberedGatewayLogonMessage(string entryID)
    {
        // Removes by the same EntryID key that AddRememberedGatewayLogonMessage uses to detect
        // duplicates.
        ArrayUtils.Remove(rememberedGatewayLogonMessages, message => message.EntryID == entryID);
    }

    /// <summary>
    /// Assigns a fixed palette as #RRGGBB strings, overwriting any customized SSH terminal colors.
    /// The selection and cursor pairs use black and white, the eight normal colors come first and
    /// the eight bright ones follow.
    /// </summary>
    public void SetDefaultSSHTerminalColor()
    {
        SSHTerminalColorDefaultBackground = "#000000";
        SSHTerminalColorDefaultForeground = "#FFFFFF";

        SSHTerminalColorSelectionForeground = "#000000";
        SSHTerminalColorSelectionBackground = "#FFFFFF";
        SSHTerminalColorCursorBackground = "#FFFFFF";
        SSHTerminalColorCursorForeground = "#000000";
        SSHTerminalColorNormalBlack = "#000000";
        SSHTerminalColorNormalRed = "#FF0000";
        SSHTerminalColorNormalGreen = "#00FF00";
        SSHTerminalColorNormalYellow = "#ADB006";
        SSHTerminalColorNormalBlue = "#2828FF";
        SSHTerminalColorNormalMagenta = "#AA00AD";
        SSHTerminalColorNormalCyan = "#16AFAD";
        SSHTerminalColorNormalWhite = "#ADADAD";

        SSHTerminalColorBrightBlack = "#555555";
        SSHTerminalColorBrightRed = "#FC3B44";
        SSHTerminalColorBrightGreen = "#4DFF44";
        SSHTerminalColorBrightYellow = "#FFFFAD";
        SSHTerminalColorBrightBlue = "#ADAAFF";
        SSHTerminalColorBrightMagenta = "#FC2BFF";
        SSHTerminalColorBrightCyan = "#AFFFFF";
        SSHTerminalColorBrightWhite = "#FFFFFF";
    }

    #endregion Interface Impelmentation

    #region Should Serialize

    /// <summary>
    /// These checks call the public getters, which build new arrays. For
    /// ConnectionSettingsCategories the check also runs the default-category merge, so serializing
    /// can add categories to the stored list.
    /// </summary>
    public bool ShouldSerializeApplicationShortcuts()
    {
        return !ApplicationShortcuts.IsNullOrEmpty();
    }
        
    public bool ShouldSerializeConnectionSettingsCategories()
    {
        return !ConnectionSettingsCategories.IsNullOrEmpty();
    }

    public bool ShouldSerializeIgnoredKeyCombinations()
    {
        // The custom list is written only while the defaults flag is off, since
        // ResolvedIgnoredKeyCombinations ignores it otherwise.
        return !UseDefaultIgnoredKeyCombinations && !IgnoredKeyCombinations.IsNullOrEmpty();
    }

    public bool ShouldSerializeRDPMappedShortcutsArray()
    {
        return !RDPMappedShortcutsArray.IsNullOrEmpty();
    }

    public bool ShouldSerializeRememberedGatewayLogonMessages()
    {
        return !RememberedGatewayLogonMessages.IsNullOrEmpty();
    }

    /// <summary>
    /// Written only when the hotkey is enabled and the key code is non-negative and not 42.
    /// Otherwise the element is omitted.
    /// </summary>
    public bool ShouldSerializeShowAllWindowsHotkeyKeyCode()
    {
        return EnableShowAllWindowsHotkey &&
               ShowAllWindowsHotkeyKeyCode >= 0 &&
               ShowAllWindowsHotkeyKeyCode != 42;
    }

    /// <summary>
    /// Same rule as for the show-all-windows key code, applied to the quick-find hotkey.
    /// </summary>
    public bool ShouldSerializeQuickFindWindowsHotkeyKeyCode()
    {
        return EnableShowQuickFindWindowsHotkey &&
               ShowQuickFindWindowHotkeyKeyCode >= 0 &&
               ShowQuickFindWindowHotkeyKeyCode != 42;
    }

    /// <summary>
    /// Written only when the hotkey is enabled and at least one modifier is set, other than exactly
    /// Command plus Option. For example, Command alone is written, while Command with Option is
    /// not.
    /// </summary>
    public bool ShouldSerializeShowAllWindowsHotkeyKeyModifier()
    {
        return EnableShowAllWindowsHotkey &&
               ShowAllWindowsHotkeyModifiers > 0 &&
               ShowAllWindowsHotkeyModifiers != (NSEventModifierMask.CommandKeyMask | NSEventModifierMask.AlternateKeyMask);
    }

    /// <summary>
    /// Same modifier rule, applied to the quick-find hotkey.
    /// </summary>
    public bool ShouldSerializeQuickFindWindowHotkeyKeyModifier()
    {
        return EnableShowQuickFindWindowsHotkey &&
               ShowQuickFindWindowHotkeyModifiers > 0 &&
               ShowQuickFindWindowHotkeyModifiers != (NSEventModifierMask.CommandKeyMask | NSEventModifierMask.AlternateKeyMask);
    }

    #endregion Should Serialize
}
