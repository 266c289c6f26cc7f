using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CredentialTypeManager
    {
        public static CredentialResolverConnectionTypeDescriptor[] Descriptors { get; } =
        {
            new CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType.None, "Username / Password", true),
            new CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType.ConnectionString, "Connection String"),
            new CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType.PrivateKey, "Private Key", true),
            new CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType.Document, "Document"),
            new CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType.BeyondTrust_PasswordSafe, "BeyondTrust Password Safe"),
            new CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType.KeePass, "KeePass"),
            new CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType.OnePassword, "1Password"),
            new CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType.ZohoVault, "Zoho Vault")
        };

        public static CredentialResolverConnectionTypeDescriptor Find(ConnectionEngine engine, Connection connection)
        {
            return connection is null ? null : Find(engine, connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
        }

        public static CredentialResolverConnectionTypeDescriptor Find(ConnectionEngine engine, CredentialResolverConnectionType credentialType, string connectionSubType)
        {
            return CredentialResolverConnectionTypeDescriptor.Find(Descriptors, credentialType, connectionSubType);
        }

        public static bool IsSupported(ConnectionEngine engine, CredentialsConnection credentials)
        {
            return credentials != null && Find(engine, credentials.CredentialType, credentials.ConnectionSubType) != null;
        }

        /// <summary>
        /// Whether the credentials are worked out (variables, linked entries) rather than read as stored on this machine.
        /// </summary>
        public static bool IsResolving(CredentialResolveMode resolveMode) => resolveMode != CredentialResolveMode.CurrentMachineOnly;

        public static bool SupportPasswordHistory(CredentialResolverConnectionType credentialType)
        {
            return Descriptors.Any(d => d.Kind == credentialType && d.SupportPasswordHistory);
        }

        public static CredentialResolver GetResolver(ConnectionEngine engine, CredentialsConnection credentials)
        {
            if (credentials is null)
            {
                return null;
            }
            return credentials.CredentialType switch
            {
                CredentialResolverConnectionType.None or CredentialResolverConnectionType.PrivateKey or CredentialResolverConnectionType.ConnectionString
                    => new CredentialDefaultResolver(engine, credentials),
                _ => new CredentialUnavailableResolver(engine, credentials)
            };
        }

        public static CredentialResolver ResolveCredentials(ConnectionEngine engine, Connection connection, Connection owner, CredentialResolveParameters parameters)
        {
            return ResolveCredentials(engine, connection, owner, parameters, true, null);
        }

        public static CredentialResolver ResolveCredentials(ConnectionEngine engine, Connection connection, Connection owner, CredentialResolveParameters parameters, bool resolveVariables, OpenConnectionParameter openConnectionParameters)
        {
            CredentialResolver resolver = GetResolver(engine, connection?.Credentials);
            resolver?.Resolve(connection, owner ?? parameters?.Owner, resolveVariables);
            return resolver;
        }

        public static DataConnectionString GetConnectionString(Connection connection) => connection.Credentials.ConnectionString;

        public static void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            connection.Credentials.ConnectionString = connectionString;
        }

        public static DataPrivateKey GetPrivateKey(Connection connection) => connection.Credentials.PrivateKey;

        public static void SetPrivateKey(Connection connection, DataPrivateKey privateKey)
        {
            connection.Credentials.PrivateKey = privateKey;
        }
    }
}
