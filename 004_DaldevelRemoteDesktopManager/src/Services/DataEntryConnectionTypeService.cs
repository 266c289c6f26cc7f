/*
 * Implements the data-entry connection-type service on top of the shared base class. Each override
 * and each extra method delegates to a static member of the data-entry type manager. Host lookups
 * return whatever the manager derives from the connection. The Touch methods forward copy, view,
 * macro and credential-use actions, along with their prompt and log details, for the manager to
 * handle. No instance state is kept, so any number of instances behave the same.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    public class DataEntryConnectionTypeService : BaseConnectionTypeService<DataEntryConnectionType, DataEntryConnectionTypeDescriptor>, IDataEntryConnectionTypeService
    {
        /// <summary>
        /// Replaces the base class descriptor list with the one held by the data-entry type
        /// manager.
        /// </summary>
        public override IConnectionTypeDescriptor[] Descriptors => DataEntryConnectionTypeManager.Descriptors;

        public override string ServiceName => nameof(DataEntryConnectionTypeService);

        public Connection CreateConnection(ConnectionEngine engine, DataEntryConnectionType connectionType)
        {
            return DataEntryConnectionTypeManager.CreateConnection(engine, connectionType);
        }

        public override DataEntryConnectionTypeDescriptor Find(ConnectionEngine engine, DataEntryConnectionType connectionType, string connectionSubType)
        {
            return DataEntryConnectionTypeManager.Find(engine, connectionType, connectionSubType);
        }

        public ConnectionDisplayMode GetDataEntryDisplayMode(ConnectionDisplayMode displayMode)
        {
            return DataEntryConnectionTypeManager.GetDataEntryDisplayMode(displayMode);
        }

        public ConnectionCustomAction[] GetEnabledClipboardCustomAction(ConnectionEngine engine, Connection connection)
        {
            return DataEntryConnectionTypeManager.GetEnabledClipboardCustomAction(engine, connection);
        }

        /// <summary>
        /// Only the engine and the connection reach the manager. The resolve flag is not forwarded,
        /// so passing true gives the same result as the default false.
        /// </summary>
        public override string GetHost(ConnectionEngine engine, Connection connection, bool resolve = false)
        {
            return DataEntryConnectionTypeManager.GetHost(engine, connection);
        }

        /// <summary>
        /// The manager receives only the connection. Neither the engine nor the resolving flag is
        /// passed, so the domain depends on the connection alone.
        /// </summary>
        public override string GetHostDomain(ConnectionEngine engine, Connection connection, bool resolving = true)
        {
            return DataEntryConnectionTypeManager.GetHostDomain(connection);
        }

        /// <summary>
        /// As with the domain, the password lookup does not pass the resolve mode on.
        /// CurrentMachineOnly and every other CredentialResolveMode value produce the same call.
        /// </summary>
        public override string GetHostPassword(ConnectionEngine engine, Connection connection, CredentialResolveMode resolving = CredentialResolveMode.CurrentMachineOnly)
        {
            return DataEntryConnectionTypeManager.GetHostPassword(connection);
        }

        public override int GetHostPort(ConnectionEngine engine, Connection connection)
        {
            return DataEntryConnectionTypeManager.GetHostPort(connection);
        }

        /// <summary>
        /// The engine and the resolving flag are dropped here too, matching GetHostDomain and
        /// GetHostPassword.
        /// </summary>
        public override string GetHostUserName(ConnectionEngine engine, Connection connection, bool resolving = true)
        {
            return DataEntryConnectionTypeManager.GetHostUserName(connection);
        }

        /// <summary>
        /// Unlike the single-field getters above, this one passes the engine to the manager along
        /// with the connection.
        /// </summary>
        public override string GetHostWithPort(ConnectionEngine engine, Connection connection)
        {
            return DataEntryConnectionTypeManager.GetHostWithPort(engine, connection);
        }

        public string GetTypeID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return DataEntryConnectionTypeManager.GetTypeID(connectionType, connectionSubType);
        }

        public void SuppliedLoginCredentials(ConnectionEngine engine, Connection connection, OpenSessionComment comment)
        {
            DataEntryConnectionTypeManager.SuppliedLoginCredentials(engine, connection, comment);
        }

        public void TouchCopyConnectionString(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            DataEntryConnectionTypeManager.TouchCopyConnectionString(engine, connection, prompt);
        }

        /// <summary>
        /// When callers omit the log flags, the default combines Details, Info and Security, so a
        /// plain call requests all three categories; the prompt defaults to null.
        /// </summary>
        public void TouchCopyCustomData(ConnectionEngine engine, Connection connection, string customDataLabel, OpenSessionComment prompt = null, ConnectionLogMessage logMessage = ConnectionLogMessage.Details | ConnectionLogMessage.Info | ConnectionLogMessage.Security)
        {
            DataEntryConnectionTypeManager.TouchCopyCustomData(engine, connection, customDataLabel, prompt, logMessage);
        }

        public void TouchCopyDomain(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description)
        {
            DataEntryConnectionTypeManager.TouchCopyDomain(engine, connection, prompt, description);
        }

        public void TouchCopyPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description)
        {
            DataEntryConnectionTypeManager.TouchCopyPassword(engine, connection, prompt, description);
        }

        public void TouchCopyUserName(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description)
        {
            DataEntryConnectionTypeManager.TouchCopyUserName(engine, connection, prompt, description);
        }

        /// <summary>
        /// The credential entry and the connection it was used for are passed separately, together
        /// with the destination; the description defaults to an empty string.
        /// </summary>
        public void TouchCredentialUsed(ConnectionEngine engine, Connection credential, Connection connection, CredentialRepositoryDestination destination, string description = "")
        {
            DataEntryConnectionTypeManager.TouchCredentialUsed(engine, credential, connection, destination, description);
        }

        public void TouchExecuteTypingMacro(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            DataEntryConnectionTypeManager.TouchExecuteTypingMacro(engine, connection, prompt);
        }

        public void TouchLoginCredentials(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            DataEntryConnectionTypeManager.TouchLoginCredentials(engine, connection, prompt);
        }

        /// <summary>
        /// The manager's fifth argument is always null here, so callers of the service cannot
        /// supply it; the description defaults to an empty string.
        /// </summary>
        public void TouchViewPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description = "")
        {
            DataEntryConnectionTypeManager.TouchViewPassword(engine, connection, prompt, description, null);
        }
    }
}
