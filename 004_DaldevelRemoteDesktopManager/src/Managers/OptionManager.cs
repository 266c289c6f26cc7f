using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Options;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class OptionManager
    {
        private static readonly object sync = new object();
        private static XmlSerializer serializer;
        private static Option options;
        private static OptionExtension optionExtension;

        public static Option Options
        {
            get
            {
                lock (sync)
                {
                    return options ??= LoadOptions();
                }
            }
        }

        public static bool OptionsFileExists => File.Exists(FileManager.OptionsFileName);

        public static bool OptionsLoaded
        {
            get
            {
                lock (sync)
                {
                    return options != null;
                }
            }
        }

        public static OptionSensitive OptionSensitive { get; } = new OptionSensitive();

        public static OptionExtension OptionExtension => optionExtension ??= LoadOptionExtension();

        private static XmlSerializer Serializer => serializer ??= new XmlSerializer(typeof(Option));

        public static Option LoadOptions()
        {
            string fileName = FileManager.OptionsFileName;
            Option result = null;
            if (File.Exists(fileName))
            {
                try
                {
                    using (var reader = XmlReader.Create(fileName))
                    {
                        result = (Option)Serializer.Deserialize(reader);
                    }
                    LogManager.LogDebug("Options loaded from " + fileName);
                }
                catch (InvalidOperationException ex)
                {
                    LogManager.LogError("Unable to read the options in " + fileName + ", the default options are used: " + ex.GetBaseException().Message);
                }
            }

            if (result == null)
            {
                result = new Option();
            }

            lock (sync)
            {
                options = result;
            }
            return result;
        }

        public static void SaveOptions(bool refresh)
        {
            Option current = Options;
            string fileName = FileManager.OptionsFileName;
            lock (sync)
            {
                current.BeforeSave();
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                string tempFileName = fileName + ".tmp";
                using (var writer = XmlWriter.Create(tempFileName, new XmlWriterSettings { Indent = true }))
                {
                    Serializer.Serialize(writer, current);
                }
                File.Move(tempFileName, fileName, true);
            }
            LogManager.LogDebug("Options saved to " + fileName);
        }

        public static void SaveOptionsSensitive()
        {
            SaveOptions(false);
        }

        private static OptionExtension LoadOptionExtension()
        {
            string fileName = FileManager.OptionExtensionFileName;
            if (File.Exists(fileName))
            {
                try
                {
                    using (var reader = XmlReader.Create(fileName))
                    {
                        return (OptionExtension)new XmlSerializer(typeof(OptionExtension)).Deserialize(reader);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    LogManager.LogError("Unable to read " + fileName + ": " + ex.GetBaseException().Message);
                }
            }
            return new OptionExtension();
        }

        public static void SaveOptionExtension()
        {
            string fileName = FileManager.OptionExtensionFileName;
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                using (var writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true }))
                {
                    new XmlSerializer(typeof(OptionExtension)).Serialize(writer, OptionExtension);
                }
            }
        }
    }
}
