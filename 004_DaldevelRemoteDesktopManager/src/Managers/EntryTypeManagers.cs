using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class GroupConnectionTypeManager
    {
        public static GroupConnectionTypeDescriptor[] Descriptors { get; } = Enum.GetValues<GroupConnectionType>().Distinct()
            .Select(kind => new GroupConnectionTypeDescriptor(kind, kind == GroupConnectionType.Database ? "Database" : kind.ToString())).ToArray();

        /// <summary>
        /// Makes the folders of the entries relative to the folder that holds the selection, as they are pasted elsewhere.
        /// </summary>
        public static void TrimGroupsFromSelection(Connection[] connections, Connection[] selection)
        {
            string root = selection.Select(x => x.ParentGroupName).OrderBy(x => x.Length).FirstOrDefault();
            if (string.IsNullOrEmpty(root))
            {
                return;
            }
            foreach (Connection connection in connections)
            {
                if (connection.Group.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase))
                {
                    connection.Group = connection.Group.Substring(root.Length + 1);
                }
                else if (string.Equals(connection.Group, root, StringComparison.OrdinalIgnoreCase))
                {
                    connection.Group = string.Empty;
                }
            }
        }

        public static GroupConnectionTypeDescriptor Find(GroupConnectionType groupType, string connectionSubType)
        {
            return GroupConnectionTypeDescriptor.Find(Descriptors, groupType, connectionSubType);
        }

        public static bool IsSupported(GroupConnection group) => group != null && Find(group.GroupType, group.ConnectionSubType) != null;

        public static string GetHost(Connection connection)
        {
            ConnectionTypeDescriptor.SplitHost(connection.GroupDetails.Host, out string host, out _);
            return host;
        }

        public static string GetHostWithPort(Connection connection) => connection.GroupDetails.Host ?? string.Empty;

        public static string GetHostUserName(Connection connection) => connection.GroupDetails.UserName ?? string.Empty;

        public static string GetHostDomain(Connection connection) => connection.GroupDetails.Domain ?? string.Empty;

        public static string GetHostPassword(Connection connection) => connection.GroupDetails.Password ?? string.Empty;

        public static void SetHost(Connection connection, string host)
        {
            ConnectionTypeDescriptor.SplitHost(connection.GroupDetails.Host, out _, out int port);
            connection.GroupDetails.Host = port > 0 ? host + ":" + port : host;
        }

        public static void SetHostWithPort(Connection connection, string host) => connection.GroupDetails.Host = host;

        public static void SetHostUserName(Connection connection, string userName) => connection.GroupDetails.UserName = userName;

        public static void SetHostDomain(Connection connection, string domain) => connection.GroupDetails.Domain = domain;

        public static bool SetHostPassword(Connection connection, string password)
        {
            connection.GroupDetails.Password = password;
            return true;
        }

        public static DataConnectionString GetConnectionString(ConnectionEngine engine, Connection connection)
        {
            return connection.GroupDetails.GroupType == GroupConnectionType.Database ? connection.GroupDetails.ConnectionString : null;
        }

        public static void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection.GroupDetails.GroupType == GroupConnectionType.Database)
            {
                connection.GroupDetails.ConnectionString = connectionString;
            }
        }
    }

    public static class DataEntryConnectionTypeManager
    {
        public static DataEntryConnectionTypeDescriptor[] Descriptors { get; } =
        {
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.Login, "Login"),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.Password, "Password"),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.Web, "Web", 443),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.Email, "Email Account", 993),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.SecureNote, "Secure Note"),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.CreditCard, "Credit Card"),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.BankInformation, "Bank Information"),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.Software, "Software"),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.Passport, "Passport"),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.Wifi, "Wi-Fi")
        };

        public static DataEntryConnectionTypeDescriptor Find(ConnectionEngine engine, DataEntryConnectionType connectionType, string connectionSubType)
        {
            return DataEntryConnectionTypeDescriptor.Find(Descriptors, connectionType, connectionSubType);
        }

        public static bool IsSupported(ConnectionEngine engine, DataEntryConnection dataEntry)
        {
            return dataEntry != null && dataEntry.ConnectionTypeInfos.All(info => Find(engine, info.DataEntryConnectionType, info.SubConnectionType) != null);
        }

        public static string GetHost(ConnectionEngine engine, Connection connection)
        {
            ConnectionTypeDescriptor.SplitHost(connection.DataEntry.Host, out string host, out _);
            return host;
        }

        public static int GetHostPort(Connection connection)
        {
            if (connection.DataEntry.Port > 0)
            {
                return connection.DataEntry.Port;
            }
            ConnectionTypeDescriptor.SplitHost(connection.DataEntry.Host, out _, out int port);
            if (port > 0)
            {
                return port;
            }
            DataEntryConnectionTypeInfo info = connection.DataEntry.ConnectionTypeInfos.FirstOrDefault();
            return info is null ? 0 : Find(null, info.DataEntryConnectionType, info.SubConnectionType)?.DefaultPort ?? 0;
        }

        public static string GetHostWithPort(ConnectionEngine engine, Connection connection)
        {
            string host = GetHost(engine, connection);
            int port = GetHostPort(connection);
            return port > 0 && !string.IsNullOrEmpty(host) ? host + ":" + port : host;
        }

        public static string GetHostUserName(Connection connection) => connection.DataEntry.UserName ?? string.Empty;

        public static string GetHostDomain(Connection connection) => connection.DataEntry.Domain ?? string.Empty;

        public static string GetHostPassword(Connection connection) => connection.DataEntry.Password ?? string.Empty;

        public static Connection CreateConnection(ConnectionEngine engine, DataEntryConnectionType connectionType)
        {
            var connection = new Connection { ConnectionType = ConnectionType.DataEntry, Name = Find(engine, connectionType, null)?.Name ?? connectionType.ToString() };
            connection.DataEntry.ConnectionTypeInfos = new[] { new DataEntryConnectionTypeInfo { DataEntryConnectionType = connectionType } };
            return connection;
        }

        public static string GetTypeID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return string.IsNullOrEmpty(connectionSubType) ? connectionType.ToString() : connectionType + connectionSubType;
        }

        /// <summary>
        /// Data entries have no session to embed: a tab shows them unless they open in a window of their own.
        /// </summary>
        public static ConnectionDisplayMode GetDataEntryDisplayMode(ConnectionDisplayMode displayMode)
        {
            return displayMode == ConnectionDisplayMode.External || displayMode == ConnectionDisplayMode.ModalWindow ? displayMode : ConnectionDisplayMode.EmbeddedTabbed;
        }

        /// <summary>
        /// The fields of the entry that can be copied to the clipboard, those that have a value.
        /// </summary>
        public static ConnectionCustomAction[] GetEnabledClipboardCustomAction(ConnectionEngine engine, Connection connection)
        {
            var actions = new List<ConnectionCustomAction>();
            DataEntryConnection dataEntry = connection?.DataEntry;
            if (dataEntry == null)
            {
                return actions.ToArray();
            }
            if (!string.IsNullOrEmpty(dataEntry.Host)) actions.Add(new ConnectionCustomAction("Copy host", nameof(DataEntryConnection.Host), false));
            if (!string.IsNullOrEmpty(dataEntry.Url)) actions.Add(new ConnectionCustomAction("Copy URL", nameof(DataEntryConnection.Url), false));
            if (!string.IsNullOrEmpty(dataEntry.UserName)) actions.Add(new ConnectionCustomAction("Copy user name", nameof(DataEntryConnection.UserName), false));
            if (!string.IsNullOrEmpty(dataEntry.Domain)) actions.Add(new ConnectionCustomAction("Copy domain", nameof(DataEntryConnection.Domain), false));
            if (!string.IsNullOrEmpty(dataEntry.Password)) actions.Add(new ConnectionCustomAction("Copy password", nameof(DataEntryConnection.Password), true));
            return actions.ToArray();
        }

        public static void SuppliedLoginCredentials(ConnectionEngine engine, Connection connection, OpenSessionComment comment) => Touch(connection, "Login credentials supplied", comment, null);

        public static void TouchCopyConnectionString(ConnectionEngine engine, Connection connection, OpenSessionComment prompt) => Touch(connection, "Connection string copied", prompt, null);

        public static void TouchCopyCustomData(ConnectionEngine engine, Connection connection, string customDataLabel, OpenSessionComment prompt = null, ConnectionLogMessage logMessage = ConnectionLogMessage.Details | ConnectionLogMessage.Info | ConnectionLogMessage.Security)
        {
            Touch(connection, $"{customDataLabel} copied", prompt, null);
        }

        public static void TouchCopyDomain(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description) => Touch(connection, "Domain copied", prompt, description);

        public static void TouchCopyPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description) => Touch(connection, "Password copied", prompt, description);

        public static void TouchCopyUserName(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description) => Touch(connection, "User name copied", prompt, description);

        public static void TouchCredentialUsed(ConnectionEngine engine, Connection credential, Connection connection, CredentialRepositoryDestination destination, string description = "")
        {
            Touch(credential, $"Credentials used by {connection?.Name} ({destination})", null, description);
        }

        public static void TouchExecuteTypingMacro(ConnectionEngine engine, Connection connection, OpenSessionComment prompt) => Touch(connection, "Typing macro executed", prompt, null);

        public static void TouchLoginCredentials(ConnectionEngine engine, Connection connection, OpenSessionComment prompt) => Touch(connection, "Login credentials used", prompt, null);

        public static void TouchViewPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description, string reason)
        {
            Touch(connection, "Password viewed", prompt, string.IsNullOrEmpty(reason) ? description : description + " " + reason);
        }

        /// <summary>
        /// Writes the use of an entry's data to the activity log, with the user's comment.
        /// </summary>
        private static void Touch(Connection connection, string action, OpenSessionComment comment, string description)
        {
            if (connection == null)
            {
                return;
            }
            string text = $"{connection.Name} ({connection.ID}): {action}";
            if (!string.IsNullOrEmpty(description)) text += " - " + description;
            if (!string.IsNullOrEmpty(comment?.Comment)) text += " - " + comment.Comment;
            LogManager.LogInfo(text);
        }
    }

    public static class ContactTypeManager
    {
        public static ContactTypeDescriptor[] Descriptors { get; } = Enum.GetValues<ContactConnectionType>()
            .Select(kind => new ContactTypeDescriptor(kind, kind.ToString())).ToArray();

        public static ContactTypeDescriptor Find(ContactConnectionType contactType, string connectionSubType)
        {
            return ContactTypeDescriptor.Find(Descriptors, contactType, connectionSubType);
        }

        public static bool IsSupported(ContactConnection contact) => contact != null && Find(contact.ContactType, contact.ConnectionSubType) != null;

        public static string GetHostPassword(Connection connection) => connection.MetaInformation.Password ?? string.Empty;
    }

    public static class DocumentTypeManager
    {
        public static DocumentTypeDescriptor[] Descriptors { get; } =
        {
            new DocumentTypeDescriptor(DocumentConnectionType.Unknown, "Document", false),
            new DocumentTypeDescriptor(DocumentConnectionType.Pdf, "PDF", true, ".pdf"),
            new DocumentTypeDescriptor(DocumentConnectionType.Text, "Text", true, ".txt", ".log"),
            new DocumentTypeDescriptor(DocumentConnectionType.Image, "Image", true, ".png", ".jpg", ".jpeg", ".gif", ".bmp"),
            new DocumentTypeDescriptor(DocumentConnectionType.Word, "Word", false, ".doc", ".docx"),
            new DocumentTypeDescriptor(DocumentConnectionType.Excel, "Excel", false, ".xls", ".xlsx"),
            new DocumentTypeDescriptor(DocumentConnectionType.Html, "HTML", true, ".htm", ".html"),
            new DocumentTypeDescriptor(DocumentConnectionType.Markdown, "Markdown", true, ".md")
        };

        public static DocumentTypeDescriptor Find(ConnectionEngine engine, DocumentConnectionType documentType, string connectionSubType)
        {
            return DocumentTypeDescriptor.Find(Descriptors, documentType, connectionSubType);
        }

        public static bool IsSupported(ConnectionEngine engine, DocumentConnection document)
        {
            return document != null && Find(engine, document.DocumentType, document.ConnectionSubType) != null;
        }

        public static bool SupportEmbedded(ConnectionEngine engine, Connection connection)
        {
            return Find(engine, connection.Document.DocumentType, connection.Document.ConnectionSubType)?.SupportEmbedded == true;
        }

        public static bool SupportExternal(ConnectionEngine engine, Connection connection)
        {
            return Find(engine, connection.Document.DocumentType, connection.Document.ConnectionSubType)?.SupportExternal == true;
        }

        public static DocumentTypeDescriptor Find(ConnectionEngine engine, Connection connection)
        {
            return connection is null ? null : Find(engine, connection.Document.DocumentType, connection.Document.ConnectionSubType);
        }

        public static DocumentTypeDescriptor Find(ConnectionEngine engine, string fileName)
        {
            return Find(engine, GetDocumentTypeFromExtension(fileName), null);
        }

        public static DocumentConnectionType GetDocumentTypeFromExtension(string fileName)
        {
            string extension = Path.GetExtension(fileName ?? string.Empty);
            return Descriptors.FirstOrDefault(d => d.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase))?.Kind ?? DocumentConnectionType.Unknown;
        }

        public static string GetTypeID(DocumentConnectionType documentType, string connectionSubType)
        {
            return string.IsNullOrEmpty(connectionSubType) ? documentType.ToString() : documentType + connectionSubType;
        }

        /// <summary>
        /// The file patterns of a document kind ("*.pdf"), every file for a kind without extensions.
        /// </summary>
        public static string[] GetFilter(ConnectionEngine engine, DocumentConnectionType documentType, string connectionSubType)
        {
            string[] extensions = Find(engine, documentType, connectionSubType)?.Extensions;
            return extensions.IsNullOrEmpty() ? new[] { "*" } : extensions.Select(e => "*" + e).ToArray();
        }

        public static string[] GetFilter(ConnectionEngine engine, Connection connection)
        {
            return GetFilter(engine, connection.Document.DocumentType, connection.Document.ConnectionSubType);
        }

        /// <summary>
        /// The kinds that are text and can be edited in place.
        /// </summary>
        public static bool IsEditor(Connection connection)
        {
            return connection?.Document.DocumentType is DocumentConnectionType.Text or DocumentConnectionType.Markdown or DocumentConnectionType.Html;
        }

        public static bool IsEmbeddedDataInAttachment(Connection connection) => connection?.Document.DataInAttachment == true;

        public static byte[] ExportDocumentToBytes(ConnectionEngine engine, Connection connection)
        {
            DocumentConnection document = connection.Document;
            if (document.EmbeddedData != null)
            {
                return document.EmbeddedData;
            }
            return !string.IsNullOrEmpty(document.FileName) && File.Exists(document.FileName) ? File.ReadAllBytes(document.FileName) : Array.Empty<byte>();
        }

        public static string ExportDocumentToString(ConnectionEngine engine, Connection connection)
        {
            return Convert.ToBase64String(ExportDocumentToBytes(engine, connection));
        }

        /// <summary>
        /// The document as text: the text kinds as they are, HTML without its tags when <paramref name="stripMarkup"/>.
        /// </summary>
        public static string ExportDocumentToText(ConnectionEngine engine, Connection connection, bool stripMarkup, bool keepLineBreaks)
        {
            if (!IsEditor(connection))
            {
                return string.Empty;
            }
            string text = System.Text.Encoding.UTF8.GetString(ExportDocumentToBytes(engine, connection));
            if (stripMarkup && connection.Document.DocumentType == DocumentConnectionType.Html)
            {
                text = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", string.Empty));
            }
            return keepLineBreaks ? text : text.Replace("\r", string.Empty).Replace('\n', ' ');
        }

        /// <summary>
        /// The file to open: the linked file, or the embedded content written to a temporary file (read only unless asked otherwise).
        /// </summary>
        public static string PrepareDocument(ConnectionEngine engine, Connection connection, bool tempDocumentReadOnly = true)
        {
            DocumentConnection document = connection.Document;
            if (document.EmbeddedData is null)
            {
                return document.FileName;
            }
            string folder = Path.Combine(Path.GetTempPath(), "rdm-documents", connection.IDString);
            Directory.CreateDirectory(folder);
            string fileName = Path.Combine(folder, Path.GetFileName(document.FileName ?? connection.Name));
            if (File.Exists(fileName))
            {
                File.SetAttributes(fileName, FileAttributes.Normal);
            }
            File.WriteAllBytes(fileName, document.EmbeddedData);
            SetReadOnlyStateOnOpen(engine, connection, fileName, OpenConnectionMode.Default, tempDocumentReadOnly);
            return fileName;
        }

        public static void SetReadOnlyStateOnOpen(ConnectionEngine engine, Connection connection, string fileName, OpenConnectionMode openConnectionMode, bool readOnly)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                File.SetAttributes(fileName, readOnly ? FileAttributes.ReadOnly : FileAttributes.Normal);
            }
        }
    }

    public static class SessionToolTypeManager
    {
        public static SessionToolTypeDescriptor[] Descriptors { get; } =
        {
            new SessionToolTypeDescriptor(SessionToolConnectionType.MacroScript, "Macro/Script"),
            new SessionToolTypeDescriptor(SessionToolConnectionType.PowerShell, "PowerShell"),
            new SessionToolTypeDescriptor(SessionToolConnectionType.CommandLine, "Command Line")
        };

        public static SessionToolTypeDescriptor Find(ConnectionEngine engine, SessionToolConnectionType toolType, string connectionSubType)
        {
            return SessionToolTypeDescriptor.Find(Descriptors, toolType, connectionSubType);
        }

        public static bool IsSupported(ConnectionEngine engine, SessionToolConnection tools)
        {
            return tools != null && Find(engine, tools.ConnectionType, tools.ConnectionSubType) != null;
        }
    }

    public static class SyncTypeManager
    {
        private static int resetCount;

        public static SyncTypeDescriptor[] Descriptors { get; } = Enum.GetValues<SyncConnectionType>()
            .Select(kind => new SyncTypeDescriptor(kind, kind.ToString())).ToArray();

        /// <summary>
        /// How many times the synchronizers were reset (on each data source change).
        /// </summary>
        public static int ResetCount => resetCount;

        public static SyncTypeDescriptor Find(ConnectionEngine engine, SyncConnectionType syncType, string connectionSubType)
        {
            return SyncTypeDescriptor.Find(Descriptors, syncType, connectionSubType);
        }

        public static void Reset()
        {
            System.Threading.Interlocked.Increment(ref resetCount);
        }
    }

    public static class PamTypeManager
    {
        public static PamTypeDescriptor[] Descriptors { get; } =
        {
            new PamTypeDescriptor(PamConnectionType.Account, "Privileged Account"),
            new PamTypeDescriptor(PamConnectionType.Folder, "Privileged Folder"),
            new PamTypeDescriptor(PamConnectionType.ScriptConfiguration, "Privileged Script Configuration")
        };

        public static PamTypeDescriptor Find(ConnectionEngine engine, Connection connection)
        {
            return PamTypeDescriptor.Find(Descriptors, connection.PAM.PamType, connection.PAM.ConnectionSubType);
        }

        public static PamTypeDescriptor Find(ConnectionEngine engine, PamConnectionType pamType, string connectionSubType, string templateID)
        {
            return PamTypeDescriptor.Find(Descriptors, pamType, connectionSubType);
        }

        public static PamTypeDescriptor[] GetDescriptors(ConnectionEngine engine) => Descriptors;
    }

    public static class PamProviderTypeManager
    {
        public static PamTypeDescriptor[] Descriptors { get; } =
        {
            new PamTypeDescriptor(PamConnectionType.Provider, "Local Account Provider"),
            new PamTypeDescriptor(PamConnectionType.Provider, "Domain Account Provider", "Domain")
        };

        public static PamTypeDescriptor Find(ConnectionEngine engine, Connection connection)
        {
            return Find(engine, connection.PAMProvider.PamType, connection.PAMProvider.ConnectionSubType, connection.PAMProvider.AnyIdentityTemplateID);
        }

        public static PamTypeDescriptor Find(ConnectionEngine engine, PamConnectionType pamType, string connectionSubType, string templateID)
        {
            return PamTypeDescriptor.Find(Descriptors, pamType, connectionSubType);
        }

        public static string GetHostUserName(ConnectionEngine engine, Connection connection) => connection.PAMProvider.UserName ?? string.Empty;

        public static string GetHostPassword(ConnectionEngine engine, Connection connection) => connection.PAMProvider.Password ?? string.Empty;

        public static void SetHostUserName(ConnectionEngine engine, Connection connection, string userName) => connection.PAMProvider.UserName = userName;

        public static bool SetHostPassword(ConnectionEngine engine, Connection connection, string password)
        {
            connection.PAMProvider.Password = password;
            return true;
        }
    }

    public static class VPNManager
    {
        public static VPNTypeDescriptor[] Descriptors { get; } =
        {
            new VPNTypeDescriptor(VPNApplication.OpenVPN, "OpenVPN"),
            new VPNTypeDescriptor(VPNApplication.WireGuard, "WireGuard"),
            new VPNTypeDescriptor(VPNApplication.Cisco, "Cisco AnyConnect"),
            new VPNTypeDescriptor(VPNApplication.SonicWall, "SonicWall"),
            new VPNTypeDescriptor(VPNApplication.Custom, "Custom"),
            new VPNTypeDescriptor(VPNApplication.None, "Existing VPN", true)
        };

        public static VPNTypeDescriptor Find(ConnectionEngine engine, VPNApplication application, string applicationSubType)
        {
            return Descriptors.FirstOrDefault(d => d.Application == application && string.Equals(d.ApplicationSubType ?? string.Empty, applicationSubType ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                ?? Descriptors.FirstOrDefault(d => d.Application == application);
        }

        public static bool IsSupported(ConnectionEngine engine, VPNConnection vpn)
        {
            return vpn != null && Descriptors.Any(d => d.Application == vpn.Application);
        }
    }

    public static class ConnectionDefinitionManager
    {
        private static readonly ConnectionType[] entryTypes =
        {
            ConnectionType.Undefined, ConnectionType.Group, ConnectionType.Root, ConnectionType.Credential, ConnectionType.Document,
            ConnectionType.Contact, ConnectionType.DataEntry, ConnectionType.SessionTool, ConnectionType.ConnectionSync, ConnectionType.Pam,
            ConnectionType.PamProvider, ConnectionType.RibbonTemplateGroup, ConnectionType.VPN
        };

        public static bool IsSessionType(ConnectionType connectionType) => !entryTypes.Contains(connectionType);

        public static bool IsGroupType(Connection connection, bool includeRoot) => connection?.IsGroupType(includeRoot) == true;

        public static bool IsRootType(Connection connection, bool includeVirtual) => connection?.ConnectionType == ConnectionType.Root;

        public static bool IsPamType(Connection connection, bool includeFolder) => connection?.ConnectionType == ConnectionType.Pam;

        public static bool IsPamProviderType(Connection connection, bool includeFolder) => connection?.ConnectionType == ConnectionType.PamProvider;

        public static bool IsPamScriptConfigurationType(Connection connection, bool includeFolder)
        {
            return connection?.ConnectionType == ConnectionType.Pam && connection.PAM.PamType == PamConnectionType.ScriptConfiguration;
        }
    }
}
