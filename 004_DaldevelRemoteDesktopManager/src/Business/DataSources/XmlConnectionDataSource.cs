using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Entries and settings kept in one XML file.
    /// </summary>
    [Serializable]
    public class XmlConnectionDataSource : BaseConnectionDataSource
    {
        [XmlRoot("DataSource")]
        public class Content
        {
            public DataSourceSettings Settings { get; set; }

            public List<Connection> Connections { get; set; } = new List<Connection>();
        }

        private static XmlSerializer serializer;
        private readonly object sync = new object();

        [DefaultValue(null)]
        public string FileName { get; set; }

        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.Xml;

        private static XmlSerializer Serializer => serializer ??= new XmlSerializer(typeof(Content));

        public override void Open()
        {
            try
            {
                Read();
                IsReady = true;
            }
            catch (Exception ex) when (ex is IOException or InvalidOperationException or UnauthorizedAccessException or ArgumentException)
            {
                IsReady = false;
                LogManager.LogError($"Unable to read the data source {Name} ({FileName}): {ex.GetBaseException().Message}");
            }
        }

        private Content Read()
        {
            lock (sync)
            {
                if (!File.Exists(FileName))
                {
                    return new Content();
                }
                using FileStream stream = File.OpenRead(FileName);
                return (Content)Serializer.Deserialize(stream);
            }
        }

        private void Update(Action<Content> change)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException($"The data source {Name} is read only.");
            }
            lock (sync)
            {
                Content content = Read();
                change(content);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
                string tempFileName = FileName + ".tmp";
                using (FileStream stream = File.Create(tempFileName))
                {
                    Serializer.Serialize(stream, content);
                }
                File.Move(tempFileName, FileName, true);
            }
        }

        public override Connection[] LoadConnections() => Read().Connections.ToArray();

        public override void SaveConnection(Connection connection)
        {
            Update(content =>
            {
                content.Connections.RemoveAll(c => c.ID == connection.ID);
                content.Connections.Add(connection);
            });
        }

        public override void DeleteConnection(Connection connection)
        {
            Update(content => content.Connections.RemoveAll(c => c.ID == connection.ID));
        }

        public override DataSourceSettings LoadDataSourceSettings() => Read().Settings ?? new DataSourceSettings();

        protected override void StoreDataSourceSettings(DataSourceSettings settings)
        {
            Update(content => content.Settings = settings);
        }
    }
}
