namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;

    /// <summary>
    /// A service over the descriptors of one kind of entry: finds the descriptor of an entry and reads its host and credentials.
    /// </summary>
    public abstract class BaseConnectionTypeService<TType, TDescriptor> : IBaseConnectionTypeService<TType, TDescriptor>
        where TDescriptor : IConnectionTypeDescriptor
    {
        public abstract IConnectionTypeDescriptor[] Descriptors { get; }

        public abstract string ServiceName { get; }

        TDescriptor[] IBaseConnectionTypeService<TType, TDescriptor>.Descriptors => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OfType<TDescriptor>(Descriptors));

        public abstract TDescriptor Find(ConnectionEngine engine, TType connectionType, string connectionSubType);

        public virtual TDescriptor Find(ConnectionEngine engine, Connection connection)
        {
            return connection is null ? default : Find(engine, default, connection.ConnectionSubType);
        }

        public virtual string GetHost(ConnectionEngine engine, Connection connection, bool resolve = false) => ConnectionTypeManager.GetHost(engine, connection);

        public virtual string GetHostDomain(ConnectionEngine engine, Connection connection, bool resolving = true) => ConnectionTypeManager.GetHostDomain(engine, connection);

        public virtual string GetHostPassword(ConnectionEngine engine, Connection connection, CredentialResolveMode resolving = CredentialResolveMode.CurrentMachineOnly) => ConnectionTypeManager.GetHostPassword(engine, connection, resolving);

        public virtual int GetHostPort(ConnectionEngine engine, Connection connection) => ConnectionTypeManager.GetHostPort(engine, connection);

        public virtual string GetHostUserName(ConnectionEngine engine, Connection connection, bool resolving = true) => ConnectionTypeManager.GetHostUserName(engine, connection);

        public virtual string GetHostWithPort(ConnectionEngine engine, Connection connection) => ConnectionTypeManager.GetHostWithPort(engine, connection);
    }
}
