/*
 * Describes one category of connection settings: a section identifier plus advanced and
 * customizable flags, serialized to and from XML. Only Section, IsAdvanced, IsCustomizable and
 * UnknownProperties take part in XML round-trips. Name is computed on each read from the localized
 * UI resources and, being read-only, is not written by XmlSerializer.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Services;

[Serializable]
public class ConnectionSettingsCategoryEntity
{
    /// <summary>
    /// XmlSerializer needs this parameterless constructor. Before deserialized values are applied,
    /// it sets Section to Advanced and leaves IsAdvanced and IsCustomizable false.
    /// </summary>
    public ConnectionSettingsCategoryEntity()
    {
        Section = SettingsSection.Advanced;
    }

    /// <summary>
    /// When isCustomizable is omitted it defaults to true, unlike the parameterless constructor,
    /// which leaves the flag false.
    /// </summary>
    public ConnectionSettingsCategoryEntity(SettingsSection section, bool isAdvanced, bool isCustomizable = true)
    {
        this.Section = section;
        this.IsAdvanced = isAdvanced;
        this.IsCustomizable = isCustomizable;
    }

    public SettingsSection Section { get; set; }
    /// <summary>
    /// Maps the section to its localized display label. Several sections reuse group-box captions
    /// from the resources rather than plain labels.
    /// </summary>
    public string Name
    {
        get
        {
            switch (Section)
            {
                case SettingsSection.General:
                    return UIResources.lblGeneral;
                case SettingsSection.Template:
                    return UIResources.gbTemplateSettings;
                case SettingsSection.Description:
                    return UIResources.lblDescription;
                case SettingsSection.UserInterface:
                    return UIResources.lblUserInterface;
                case SettingsSection.CustomFields:
                    return UIResources.gbCustomFields;
                case SettingsSection.EntryInformation:
                    return UIResources.gbEntryInformation;
                case SettingsSection.Connection:
                    return UIResources.lblSettings;
                case SettingsSection.Gateway:
                    return UIResources.gbVPNTunnelGateway;
                case SettingsSection.JumpHost:
                    return UIResources.lblJumpHost;
                case SettingsSection.Events:
                    return UIResources.lblEvents;
                case SettingsSection.Otp:
                    return UIResources.lblOneTimePassword;
                case SettingsSection.Permissions:
                    return UIResources.gbEditConnectionPermissions;
                case SettingsSection.Credentials:
                    return UIResources.gbPasswordManagement;
                case SettingsSection.Security:
                    return UIResources.lblSecuritySettings;
                case SettingsSection.Recording:
                    return UIResources.gbSessionRecording;
                case SettingsSection.Asset:
                    return UIResources.lblAsset;
                case SettingsSection.SubConnection:
                    return UIResources.lblSubConnection;
                case SettingsSection.Logs:
                    return UIResources.lblLogs;
                case SettingsSection.Documentation:
                    return UIResources.lblDocumentation;
                case SettingsSection.Variables:
                    return UIResources.gbVariables;
                case SettingsSection.Homepage:
                    return UIResources.lblHomePage;
                case SettingsSection.WakeOnLan:
                    return UIResources.lblWakeOnLAN;
                case SettingsSection.Advanced:
                    return UIResources.lblAdvanced;
                case SettingsSection.Tools:
                    return UIResources.lblTools;
                // Any section value without a case here, including an undefined numeric value,
                // gets an empty name rather than an exception.
                default:
                    return String.Empty;
            }
        }
    }

    public bool IsAdvanced { get; set; }
    public bool IsCustomizable { get; set; }

    /// <summary>
    /// XML elements that match no known property are collected here instead of being dropped, so
    /// they survive a load and save round-trip.
    /// </summary>
    [XmlAnyElement]
    public XmlElement[]? UnknownProperties { get; set; }

}
