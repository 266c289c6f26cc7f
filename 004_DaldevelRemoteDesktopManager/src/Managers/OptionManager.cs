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
        private static OptionSensitive optionSensitive;
        private static OptionEncryption optionEncryption;
        [ThreadStatic]
        private static bool loading;
        private static bool saveAfterLoad;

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

        public static OptionSensitive OptionSensitive
        {
            get
            {
                Option current = Options;
                lock (sync)
                {
                    return optionSensitive ??= UnpackOptionSensitive(current);
                }
            }
        }

        public static OptionExtension OptionExtension => optionExtension ??= LoadOptionExtension();

        public static OptionEncryption OptionEncryption => optionEncryption ??= LoadFile<OptionEncryption>(FileManager.OptionEncryptionFileName);

        private static XmlSerializer Serializer => serializer ??= new XmlSerializer(typeof(Option));

        public static Option LoadOptions()
        {
            string fileName = FileManager.OptionsFileName;
            Option result = null;
            if (File.Exists(fileName))
            {
                try
                {
                    loading = true;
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
                finally
                {
                    loading = false;
                }
            }

            if (result == null)
            {
                result = new Option();
            }

            lock (sync)
            {
                options = result;
                optionSensitive = null;
                optionExtension = null;
                optionEncryption = null;
            }
            if (saveAfterLoad)
            {
                saveAfterLoad = false;
                SaveOptions(false);
            }
            return result;
        }

        public static void SaveOptions(bool refresh)
        {
            // Options read from an older version ask to be saved while they are read: saved once they are.
            if (loading)
            {
                saveAfterLoad = true;
                return;
            }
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
            if (optionExtension != null)
            {
                SaveOptionExtension();
            }
            LogManager.LogDebug("Options saved to " + fileName);
        }

        /// <summary>
        /// Packs the sensitive options, obfuscated with this installation's id, into the options and saves them.
        /// </summary>
        public static void SaveOptionsSensitive()
        {
            Options.OptionSensitivePacked = Pack(OptionSensitive);
            SaveOptions(false);
        }

        private static byte[] Pack(OptionSensitive sensitive)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(OptionSensitive)).Serialize(writer, sensitive);
                return System.Text.Encoding.ASCII.GetBytes(UnsafeEncryptionManager.Obfuscate(writer.ToString(), SensitiveKey));
            }
        }

        private static string SensitiveKey => UserDefaultsManager.ApplicationInstallUniqueID.ToString();

        /// <summary>
        /// The sensitive options packed in the options; options of older versions keep the data sources in plain.
        /// </summary>
        private static OptionSensitive UnpackOptionSensitive(Option option)
        {
            if (option.OptionSensitivePacked is { Length: > 0 } packed)
            {
                try
                {
                    string xml = UnsafeEncryptionManager.Deobfuscate(System.Text.Encoding.ASCII.GetString(packed), SensitiveKey);
                    using (var reader = new StringReader(xml))
                    {
                        return (OptionSensitive)new XmlSerializer(typeof(OptionSensitive)).Deserialize(reader);
                    }
                }
                catch (Exception ex) when (ex is InvalidOperationException or FormatException or System.Security.Cryptography.CryptographicException)
                {
                    LogManager.LogError("Unable to read the data sources of the options: " + ex.GetBaseException().Message);
                }
            }
            var legacy = new OptionSensitive { DataSources = option.DataSourcesLegacy };
            if (legacy.HasDataSources)
            {
                // The plain list is not written back: the next save keeps the data sources packed.
                option.OptionSensitivePacked = Pack(legacy);
            }
            return legacy;
        }

        private static OptionExtension LoadOptionExtension() => LoadFile<OptionExtension>(FileManager.OptionExtensionFileName);

        private static T LoadFile<T>(string fileName) where T : new()
        {
            if (File.Exists(fileName))
            {
                try
                {
                    using (var reader = XmlReader.Create(fileName))
                    {
                        return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    LogManager.LogError("Unable to read " + fileName + ": " + ex.GetBaseException().Message);
                }
            }
            return new T();
        }

        public static void SaveOptionsEncryption()
        {
            SaveFile(FileManager.OptionEncryptionFileName, OptionEncryption, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }

        /// <summary>
        /// Reads the sensitive options again, once the application is unlocked.
        /// </summary>
        public static void LoadSensitiveOptions()
        {
            Option current = Options;
            lock (sync)
            {
                optionSensitive = UnpackOptionSensitive(current);
            }
        }

        /// <summary>
        /// Moves the data sources that older versions kept in plain in the options into the sensitive options.
        /// </summary>
        public static void MigrateOptionsToSensitive()
        {
            if (Options.OptionSensitivePacked is not { Length: > 0 } && OptionSensitive.HasDataSources)
            {
                SaveOptionsSensitive();
            }
        }

        public static void SaveOptionExtension()
        {
            SaveFile(FileManager.OptionExtensionFileName, OptionExtension);
        }

        private static void SaveFile<T>(string fileName, T value, UnixFileMode? mode = null)
        {
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                using (var writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true }))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, value);
                }
                if (mode.HasValue)
                {
                    File.SetUnixFileMode(fileName, mode.Value);
                }
            }
        }
    }
}
