using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The private key of a session entry: its own (a file or the key's text kept in the entry).
    /// </summary>
    public static class PrivateKeyManager
    {
        public static (ConnectionEngine Engine, Connection Connection) Find(ConnectionEngine engine, Connection connection, PrivateKeyType privateKeyType)
        {
            return privateKeyType == PrivateKeyType.NoKey ? (engine, null) : (engine, connection);
        }

        public static DataPrivateKey ResolvePrivateKey(ConnectionEngine engine, Connection privateKeyConnection, Connection connectionWithVariable)
        {
            TerminalConnection terminal = connectionWithVariable?.Terminal;
            if (privateKeyConnection is null || terminal is null || terminal.PrivateKeyType == PrivateKeyType.NoKey)
            {
                return null;
            }

            return new DataPrivateKey
            {
                PrivateKeyType = terminal.PrivateKeyType == PrivateKeyType.Data ? PrivateKeyType.OpenSSH : terminal.PrivateKeyType,
                PrivateKeyFileName = terminal.PrivateKeyType == PrivateKeyType.Data ? null : terminal.PrivateKeyPath,
                PrivateKeyData = terminal.PrivateKeyData,
                PrivateKeyPassPhrase = terminal.PrivateKeyPassPhrase
            };
        }
    }

    /// <summary>
    /// The entries that the user's personal vault makes for the user: a personal vault needs an advanced data source,
    /// which can't be reached here, so there are none.
    /// </summary>
    public static class TemplateManager
    {
        public static Connection CreateMyPersonalPrivateKey(ConnectionEngine engine, bool prompt)
        {
            return null;
        }

        public static Connection CreateMyPersonalCredentials(ConnectionEngine engine, bool prompt)
        {
            return null;
        }
    }
}
