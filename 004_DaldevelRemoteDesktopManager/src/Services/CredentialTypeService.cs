/*
 * Adapts the credential-resolver type manager to the generic connection-type service interface.
 * Descriptor listing and both lookups go to static members of the manager, so every instance sees
 * the same data.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    public class CredentialTypeService : IBaseConnectionTypeService<CredentialResolverConnectionType, CredentialResolverConnectionTypeDescriptor>
    {
        public IConnectionTypeDescriptor[] Descriptors => CredentialTypeManager.Descriptors;

        public string ServiceName => nameof(CredentialTypeService);

        /// <summary>
        /// The cast keeps the same array object. It succeeds only when the manager's array was
        /// created with this descriptor element type or a derived one; otherwise it throws
        /// InvalidCastException.
        /// </summary>
        CredentialResolverConnectionTypeDescriptor[] IBaseConnectionTypeService<CredentialResolverConnectionType, CredentialResolverConnectionTypeDescriptor>.Descriptors => (CredentialResolverConnectionTypeDescriptor[])this.Descriptors;

        public CredentialResolverConnectionTypeDescriptor Find(ConnectionEngine engine, Connection connection)
        {
            return CredentialTypeManager.Find(engine, connection);
        }

        public CredentialResolverConnectionTypeDescriptor Find(ConnectionEngine engine, CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            return CredentialTypeManager.Find(engine, connectionType, connectionSubType);
        }
    }
}
