using System;
using System.IO;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The settings of a SimpleHelp entry, kept as XML in the entry: the technician's launch link and the technician's
    /// credentials.
    /// </summary>
    [Serializable]
    public class SimpleHelpConfiguration
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(SimpleHelpConfiguration));

        public string? TechnicianLink { get; set; }

        public string? Username { get; set; }

        public string? Password { get; set; }

        /// <summary>
        /// Empty settings for an empty or unreadable text.
        /// </summary>
        public static SimpleHelpConfiguration? FromXml(string? xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return new SimpleHelpConfiguration();

            try
            {
                using (var reader = new StringReader(xml))
                {
                    return (SimpleHelpConfiguration?)serializer.Deserialize(reader) ?? new SimpleHelpConfiguration();
                }
            }
            catch (InvalidOperationException ex)
            {
                LogManager.LogSilentError(ex);
                return new SimpleHelpConfiguration();
            }
        }

        public string ToXml()
        {
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}
