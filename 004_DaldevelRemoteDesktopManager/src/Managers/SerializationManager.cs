using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// XML (de)serialisation of the program's objects, one serializer per type.
    /// </summary>
    public static class SerializationManager
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        public static XmlSerializer GetSerializer(Type type)
        {
            return serializers.GetOrAdd(type, t => new XmlSerializer(t));
        }

        public static bool IsXml(string value)
        {
            return !string.IsNullOrEmpty(value) && value.TrimStart().StartsWith("<", StringComparison.Ordinal);
        }

        /// <summary>
        /// The XML text declares UTF-8, the encoding that it is stored in (a string writer would declare UTF-16).
        /// </summary>
        public static string SaveObjectToString(object value)
        {
            using var writer = new Utf8StringWriter();
            GetSerializer(value.GetType()).Serialize(writer, value);
            return writer.ToString();
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;
        }

        public static object LoadObjectFromString(string value, Type type, bool silent)
        {
            try
            {
                using var reader = new StringReader(value);
                return GetSerializer(type).Deserialize(reader);
            }
            catch (InvalidOperationException ex) when (silent)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        public static void SaveObjectToFile(string fileName, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            using var writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true });
            GetSerializer(value.GetType()).Serialize(writer, value);
        }

        public static T LoadObjectFromFile<T>(string fileName)
        {
            using var reader = XmlReader.Create(fileName);
            return (T)GetSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
