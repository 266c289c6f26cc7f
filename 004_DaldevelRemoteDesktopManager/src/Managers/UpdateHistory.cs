using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The versions of the program that ran on this machine, the latest first.
    /// </summary>
    [Serializable]
    public class UpdateHistory
    {
        [XmlIgnore]
        public List<UpdateHistoryItem> ItemList { get; } = new List<UpdateHistoryItem>();

        [XmlArray("Items")]
        public UpdateHistoryItem[] Items
        {
            get => ItemList.ToArray();
            set
            {
                ItemList.Clear();
                ItemList.AddRange(value ?? Array.Empty<UpdateHistoryItem>());
            }
        }
    }

    [Serializable]
    public class UpdateHistoryItem
    {
        public UpdateHistoryItem()
        {
        }

        public UpdateHistoryItem(Version version, DateTime date)
        {
            Version = version;
            Date = date;
        }

        [XmlIgnore]
        public Version Version { get; set; }

        [XmlAttribute("Version")]
        public string VersionString
        {
            get => Version?.ToString();
            set => Version = string.IsNullOrEmpty(value) ? null : new Version(value);
        }

        [XmlAttribute]
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// The channel of a Sparkle appcast: its items, each with the version that its enclosure holds.
    /// </summary>
    [XmlRoot("channel")]
    public class UpdatePostChannel
    {
        public const string SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        [XmlIgnore]
        public static XmlSerializerNamespaces XmlSerializerNamespaces { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("item")]
        public UpdatePost[] UpdatePosts { get; set; } = Array.Empty<UpdatePost>();
    }

    public class UpdatePost
    {
        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("enclosure")]
        public UpdatePostDetail Detail { get; set; } = new UpdatePostDetail();
    }

    public class UpdatePostDetail
    {
        [XmlAttribute("url")]
        public string Url { get; set; }

        [XmlAttribute("version", Namespace = UpdatePostChannel.SparkleNamespace)]
        public string VersionString { get; set; }

        [XmlAttribute("shortVersionString", Namespace = UpdatePostChannel.SparkleNamespace)]
        public string ShortVersionString { get; set; }

        [XmlIgnore]
        public Version Version => Version.TryParse(VersionString ?? ShortVersionString, out Version version) ? version : new Version(0, 0);
    }

    public static class UpdateHistoryManager
    {
        /// <summary>
        /// Hands the update over to the updater, which asks the user.
        /// </summary>
        public static void CheckForUpdate()
        {
            UpdateManager.CheckForUpdateInternal();
        }
    }

    public static class VersionManager
    {
        /// <summary>
        /// Whether a version is of another major version than the program (an upgrade that needs a new licence).
        /// </summary>
        public static bool IsMajorVersionMismatch(Version version)
        {
            return version != null && version.Major != ApplicationManager.Version.Major;
        }
    }
}
