/*
 * Adapts the document type manager to both the generic connection-type service interface and the
 * document-specific one. Descriptors, lookups by file name, connection or type, filters, exports
 * and document preparation all go straight to static members of the manager. The service adds no
 * logic and keeps no state.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    public class DocumentTypeService : IBaseConnectionTypeService<DocumentConnectionType, DocumentTypeDescriptor>, IDocumentTypeService
    {
        /// <summary>
        /// The typed array is the public member, and the untyped interface form below is produced
        /// from it.
        /// </summary>
        public DocumentTypeDescriptor[] Descriptors => DocumentTypeManager.Descriptors;

        public string ServiceName => nameof(DocumentTypeService);

        /// <summary>
        /// An implicit array reference conversion returns the same array object as
        /// IConnectionTypeDescriptor[], with no copy and no cast that could fail. Storing a
        /// different descriptor type into it would throw ArrayTypeMismatchException.
        /// </summary>
        IConnectionTypeDescriptor[] IBaseConnectionTypeService.Descriptors => this.Descriptors;

        public byte[] ExportDocumentToBytes(ConnectionEngine engine, Connection connection)
        {
            return DocumentTypeManager.ExportDocumentToBytes(engine, connection);
        }

        public string ExportDocumentToString(ConnectionEngine engine, Connection connection)
        {
            return DocumentTypeManager.ExportDocumentToString(engine, connection);
        }

        /// <summary>
        /// Both extra manager arguments are fixed to true and false, so callers of the service
        /// always get that one export mode.
        /// </summary>
        public string ExportDocumentToText(ConnectionEngine engine, Connection connection)
        {
            return DocumentTypeManager.ExportDocumentToText(engine, connection, true, false);
        }

        /// <summary>
        /// This overload chooses the descriptor from a file name. The next two work from a
        /// connection, or from a type and subtype pair.
        /// </summary>
        public DocumentTypeDescriptor Find(ConnectionEngine engine, string fileName)
        {
            return DocumentTypeManager.Find(engine, fileName);
        }

        public DocumentTypeDescriptor Find(ConnectionEngine engine, Connection connection)
        {
            return DocumentTypeManager.Find(engine, connection);
        }

        public DocumentTypeDescriptor Find(ConnectionEngine engine, DocumentConnectionType connectionType, string connectionSubType)
        {
            return DocumentTypeManager.Find(engine, connectionType, connectionSubType);
        }

        public DocumentConnectionType GetDocumentTypeFromExtension(string fileName)
        {
            return DocumentTypeManager.GetDocumentTypeFromExtension(fileName);
        }

        public string[] GetFilter(ConnectionEngine engine, DocumentConnectionType documentConnectionType, string connectionSubType)
        {
            return DocumentTypeManager.GetFilter(engine, documentConnectionType, connectionSubType);
        }

        public string[] GetFilter(ConnectionEngine engine, Connection connection)
        {
            return DocumentTypeManager.GetFilter(engine, connection);
        }

        public string GetTypeID(DocumentConnectionType connectionType, string connectionSubType)
        {
            return DocumentTypeManager.GetTypeID(connectionType, connectionSubType);
        }

        public bool IsEditor(Connection connection)
        {
            return DocumentTypeManager.IsEditor(connection);
        }

        public bool IsEmbeddedDataInAttachment(Connection connection)
        {
            return DocumentTypeManager.IsEmbeddedDataInAttachment(connection);
        }

        public string PrepareDocument(ConnectionEngine engine, Connection connection, bool tempDocumentReadOnly = true)
        {
            return DocumentTypeManager.PrepareDocument(engine, connection, tempDocumentReadOnly);
        }

        /// <summary>
        /// The last manager argument is always false here, so that option cannot be reached through
        /// the service.
        /// </summary>
        public void SetReadOnlyStateOnOpen(ConnectionEngine engine, Connection connection, string filename, OpenConnectionMode openConnectionMode)
        {
            DocumentTypeManager.SetReadOnlyStateOnOpen(engine, connection, filename, openConnectionMode, false);
        }
    }
}
