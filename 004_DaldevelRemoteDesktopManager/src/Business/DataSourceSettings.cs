using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The settings and policies that a data source keeps for everyone who uses it.
    /// </summary>
    [Serializable]
    public class DataSourceSettings
    {
        private static XmlSerializer serializer;

        [DefaultValue(null)]
        public string DBID { get; set; }

        [DefaultValue(null)]
        public string SecurityProviderName { get; set; }

        [DefaultValue(null)]
        public string SystemMessage { get; set; }

        [DefaultValue(false)]
        public bool DisableAutoUpdateMac { get; set; }

        [DefaultValue(false)]
        public bool DisableDataSourcePassword { get; set; }

        [DefaultValue(false)]
        public bool DisableStackTrace { get; set; }

        [DefaultValue(false)]
        public bool ForceApplicationGoogleAuthentification { get; set; }

        [DefaultValue(false)]
        public bool ForceApplicationPasswordWindows { get; set; }

        [DefaultValue(false)]
        public bool HideRegistration { get; set; }

        [DefaultValue(false)]
        public bool LoadSessionToolInSessions { get; set; }

        public string[] InstalledAddOns { get; set; }

        /// <summary>
        /// Names of the entry types and kinds that the data source does not offer.
        /// </summary>
        public string[] ExcludedTypes { get; set; }

        [DefaultValue(RiskyEvents.Unspecified)]
        public RiskyEvents RiskyEvents { get; set; }

        [DefaultValue(MajorVersionMismatchMode.Warning)]
        public MajorVersionMismatchMode MajorVersionMismatchMode { get; set; }

        [DefaultValue(ExpirationNotificationDelay.Default)]
        public ExpirationNotificationDelay ExpirationNotificationDelay { get; set; }

        [DefaultValue(0)]
        public int ExpirationNotificationDelayValue { get; set; }

        private static XmlSerializer Serializer => serializer ??= new XmlSerializer(typeof(DataSourceSettings));

        public string ToXml()
        {
            using var writer = new StringWriter();
            Serializer.Serialize(writer, this);
            return writer.ToString();
        }

        public static DataSourceSettings FromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            using var reader = new StringReader(xml);
            return (DataSourceSettings)Serializer.Deserialize(reader);
        }
    }

    [Serializable]
    public class DataSourceUserSettings
    {
        [DefaultValue(null)]
        public string UserName { get; set; }

        public TwoFactorInfo TwoFactorInfo { get; set; }

        public string ToXml(bool offline)
        {
            using var writer = new StringWriter();
            new XmlSerializer(typeof(DataSourceUserSettings)).Serialize(writer, this);
            return writer.ToString();
        }
    }

    public class CustomSecurity
    {
        public DataSourceUserSettings UserSettings { get; private set; } = new DataSourceUserSettings();

        public string UserSettingsXml { get; private set; }

        public void SetUserSettings(string xml)
        {
            UserSettingsXml = xml;
        }
    }

    public class DataSourcePowerShellCredentials
    {
        public string DataSourceId { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    public static class DefaultSecurityProvider
    {
        public const string ProviderName = "None";
    }

    [Serializable]
    public class IgnoredSystemMessageInfo
    {
        public IgnoredSystemMessageInfo()
        {
        }

        public IgnoredSystemMessageInfo(string dbID)
        {
            DBID = dbID;
        }

        public string DBID { get; set; }

        public string Message { get; set; }
    }

    public class TwoFactorInfo
    {
        public TwoFactorAuthenticationType AuthenticationType { get; set; }

        public bool IsConfigured { get; set; }

        /// <summary>
        /// The authenticator's secret (base32), or the public id of a Yubikey.
        /// </summary>
        public string Key { get; set; }

        public string DuoApiHostname { get; set; }

        public string DuoIntegrationKey { get; set; }

        public string DuoSecretKey { get; set; }

        public string DuoUsername { get; set; }
    }

    public class AttachmentItem
    {
        public string FileName { get; set; }

        public byte[] Data { get; set; }
    }
}

namespace Daldevel.RemoteDesktopManager.DataProtection
{
    [Serializable]
    public class PasswordHistory
    {
        public string Password { get; set; }

        public DateTime ModifiedDate { get; set; }
    }
}
