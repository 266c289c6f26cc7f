using System;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes a session type: its name, default port, what it supports and where an entry of the type keeps its
    /// host, port, credentials and private key. A type sets what differs in its constructor.
    /// </summary>
    public abstract class ConnectionTypeDescriptor : BaseConnectionTypeDescriptor
    {
        protected ConnectionTypeDescriptor(ConnectionType connectionType, string name, int defaultPort = 0, string urlScheme = null)
            : base(name)
        {
            ConnectionType = connectionType;
            DefaultPort = defaultPort;
            UrlScheme = urlScheme;
            SupportOpen = true;
            SupportPing = defaultPort > 0;
            SupportCredentials = defaultPort > 0;
            SupportCredentialRepository = defaultPort > 0;
            SupportHostRepository = defaultPort > 0;
            SupportBatchEdit = true;
        }

        public ConnectionType ConnectionType { get; }

        public int DefaultPort { get; protected set; }

        public string UrlScheme { get; protected set; }

        public ConnectionCategory ConnectionCategory { get; protected set; }

        public string DefaultOS { get; protected set; } = string.Empty;

        public bool IsAddOn { get; set; }

        /// <summary>
        /// Entries of the type keep a private key (in their terminal settings).
        /// </summary>
        public bool UsePrivateKey { get; protected set; }

        public bool SupportAfterDisconnectEvent { get; protected set; }

        public bool SupportBatchEdit { get; protected set; }

        public bool SupportConnectionOverrides { get; protected set; }

        public bool SupportConnectionString { get; protected set; }

        public bool SupportConsole { get; protected set; }

        public bool SupportCredentialRepository { get; protected set; }

        public bool SupportCredentials { get; protected set; }

        public bool SupportCustomOpen { get; protected set; }

        public bool SupportEmbedded { get; protected set; }

        public bool SupportExternal { get; protected set; }

        public bool SupportFullscreen { get; protected set; }

        public bool SupportHostRepository { get; protected set; }

        public bool SupportKeepTabOpenedOnDisconnect { get; protected set; }

        public ConnectionLogCloseMode SupportLogCloseEmbedded { get; protected set; } = ConnectionLogCloseMode.ClosedLog;

        public ConnectionLogCloseMode SupportLogCloseExternal { get; protected set; } = ConnectionLogCloseMode.NoClosedLog;

        public bool SupportLogoff { get; protected set; }

        public bool SupportNavigateTo { get; protected set; }

        public bool SupportNetworkScan { get; protected set; }

        public bool SupportNoConsole { get; protected set; }

        public bool SupportNoCredentialLogon { get; protected set; }

        public bool SupportOpen { get; protected set; }

        public bool SupportParentHypervisorHost { get; protected set; }

        public bool SupportPing { get; protected set; }

        public bool SupportPreConnect { get; protected set; }

        public bool SupportReconnectEmbedded { get; protected set; }

        public bool SupportSessionRecording { get; protected set; }

        /// <summary>
        /// The connection type and, when set, the sub type (case-insensitive) name this descriptor.
        /// </summary>
        public virtual bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            if (connectionType != ConnectionType)
            {
                return false;
            }
            return string.IsNullOrEmpty(ConnectionSubType)
                ? string.IsNullOrEmpty(connectionSubType)
                : string.Equals(ConnectionSubType, connectionSubType, StringComparison.OrdinalIgnoreCase);
        }

        public virtual ConnectionTypeDescriptor NewInstance()
        {
            return (ConnectionTypeDescriptor)Activator.CreateInstance(GetType());
        }

        public virtual bool CanCloseWithKillProcess(Connection connection) => SupportExternal;

        public virtual BaseConnectionOverride CreateConnectionOverride() => new BaseConnectionOverride();

        public virtual bool SupportEmbeddedInSubMode(int subMode) => SupportEmbedded;

        public virtual bool SupportExternalInSubMode(int subMode) => SupportExternal;

        public virtual bool SupportForceLogOff(Connection connection) => SupportLogoff;

        public virtual bool SupportLinkableVPN(Connection connection, VPNApplication? application) => SupportHostRepository;

        public virtual bool PrepareCustomOpen(Connection connection) => true;

        public virtual int GetDefaultPort(Connection connection) => DefaultPort;

        public virtual string GetParameter(Connection connection) => connection.Parameter;

        #region Host

        public virtual string GetHost(Connection connection)
        {
            SplitHost(connection.Url, out string host, out _);
            return host;
        }

        public virtual int GetHostPort(Connection connection)
        {
            if (connection.HostPort > 0)
            {
                return connection.HostPort;
            }
            SplitHost(connection.Url, out _, out int port);
            return port > 0 ? port : GetDefaultPort(connection);
        }

        /// <summary>
        /// The host, with the port when it is not the type's default one.
        /// </summary>
        public virtual string GetHostWithPort(Connection connection)
        {
            string host = GetHost(connection);
            int port = GetHostPort(connection);
            if (string.IsNullOrEmpty(host) || port <= 0 || port == GetDefaultPort(connection))
            {
                return host;
            }
            return (host.Contains(':') ? "[" + host + "]" : host) + ":" + port;
        }

        public virtual string GetHostFull(Connection connection) => connection.Url ?? string.Empty;

        public virtual string GetHostExtended(Connection connection) => GetHostWithPort(connection);

        public virtual string GetHostUrl(Connection connection)
        {
            string host = GetHost(connection);
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(UrlScheme))
            {
                return host;
            }
            return new UriBuilder(UrlScheme, host, GetHostPort(connection)).Uri.ToString().TrimEnd('/');
        }

        public virtual string GetHostUrlMain(Connection connection) => GetHostUrl(connection);

        public virtual string GetUrl(Connection connection) => GetHostUrl(connection);

        public virtual void SetHost(Connection connection, string host)
        {
            connection.Url = host;
        }

        public virtual void SetHostPort(Connection connection, int port)
        {
            connection.HostPort = port;
        }

        public virtual void SetHostWithPort(Connection connection, string hostWithPort)
        {
            SplitHost(hostWithPort, out string host, out int port);
            SetHost(connection, host);
            SetHostPort(connection, port);
        }

        public virtual void SetHostFull(Connection connection, string host)
        {
            SetHostWithPort(connection, host);
        }

        public virtual void SetHostUrl(Connection connection, string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && !string.IsNullOrEmpty(uri.Host))
            {
                SetHost(connection, uri.Host);
                SetHostPort(connection, uri.IsDefaultPort ? 0 : uri.Port);
            }
            else
            {
                SetHostWithPort(connection, url);
            }
        }

        /// <summary>
        /// Splits "host", "host:port", "[v6]:port" or "v6" into host and port (0 when none).
        /// </summary>
        public static void SplitHost(string value, out string host, out int port)
        {
            host = value?.Trim() ?? string.Empty;
            port = 0;
            if (host.StartsWith('['))
            {
                int end = host.IndexOf(']');
                if (end > 0)
                {
                    string rest = host.Substring(end + 1);
                    host = host.Substring(1, end - 1);
                    if (rest.StartsWith(':') && int.TryParse(rest.Substring(1), out int v6Port))
                    {
                        port = v6Port;
                    }
                }
                return;
            }
            int colon = host.LastIndexOf(':');
            if (colon > 0 && host.IndexOf(':') == colon && int.TryParse(host.Substring(colon + 1), out int parsed))
            {
                port = parsed;
                host = host.Substring(0, colon);
            }
        }

        #endregion

        #region Credentials

        public virtual string GetHostUserName(Connection connection) => connection.Credentials.UserName ?? string.Empty;

        public virtual string GetHostDomain(Connection connection) => connection.Credentials.Domain ?? string.Empty;

        public virtual string GetHostPassword(Connection connection, CredentialResolveMode resolveMode) => connection.Credentials.Password ?? string.Empty;

        public virtual void SetHostUserName(Connection connection, string userName)
        {
            connection.Credentials.UserName = userName;
        }

        public virtual void SetHostDomain(Connection connection, string domain)
        {
            connection.Credentials.Domain = domain;
        }

        public virtual bool SetHostPassword(Connection connection, string password)
        {
            if (!SupportCredentials)
            {
                return false;
            }
            connection.Credentials.Password = password;
            return true;
        }

        public virtual OTPInfo GetHostOTP(Connection connection)
        {
            CredentialsConnection credentials = connection.Credentials;
            if (string.IsNullOrEmpty(credentials.OTPKey))
            {
                return null;
            }
            return new OTPInfo
            {
                Key = credentials.OTPKey,
                TimeStep = credentials.OTPTimeStep,
                CodeSize = credentials.OTPCodeSize,
                HashAlgorithm = credentials.OTPHashAlgorithm,
                AccountName = credentials.OTPQRCodeAccountName,
                ApplicationName = credentials.OTPQRCodeApplicationName
            };
        }

        public virtual void SetHostOTP(Connection connection, OTPInfo otpInfo)
        {
            CredentialsConnection credentials = connection.Credentials;
            credentials.OTPKey = otpInfo?.Key;
            credentials.OTPTimeStep = otpInfo?.TimeStep ?? 0;
            credentials.OTPCodeSize = otpInfo?.CodeSize ?? OTPCodeSize.Six;
            credentials.OTPHashAlgorithm = otpInfo?.HashAlgorithm ?? OTPHashAlgorithm.Sha1;
            credentials.OTPQRCodeAccountName = otpInfo?.AccountName;
            credentials.OTPQRCodeApplicationName = otpInfo?.ApplicationName;
        }

        public virtual DataPrivateKey GetPrivateKey(Connection connection)
        {
            TerminalConnection terminal = connection.Terminal;
            if (!UsePrivateKey || terminal.PrivateKeyType == PrivateKeyType.NoKey)
            {
                return null;
            }
            return new DataPrivateKey
            {
                PrivateKeyType = terminal.PrivateKeyType,
                PrivateKeyFileName = terminal.PrivateKeyPath,
                PrivateKeyData = terminal.PrivateKeyData,
                PrivateKeyPassPhrase = terminal.PrivateKeyPassPhrase
            };
        }

        public virtual void SetPrivateKey(Connection connection, DataPrivateKey privateKey)
        {
            if (!UsePrivateKey)
            {
                return;
            }
            TerminalConnection terminal = connection.Terminal;
            terminal.PrivateKeyType = privateKey?.PrivateKeyType ?? PrivateKeyType.NoKey;
            terminal.PrivateKeyPath = privateKey?.PrivateKeyFileName;
            terminal.PrivateKeyData = privateKey?.PrivateKeyData;
            terminal.PrivateKeyPassPhrase = privateKey?.PrivateKeyPassPhrase;
        }

        public virtual DataConnectionString GetConnectionString(Connection connection)
        {
            return SupportConnectionString ? connection.DataConnectionString : null;
        }

        public virtual void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (SupportConnectionString)
            {
                connection.DataConnectionString = connectionString ?? new DataConnectionString();
            }
        }

        #endregion
    }

    /// <summary>
    /// A descriptor that keeps state per engine: each engine gets its own instance.
    /// </summary>
    public abstract class ConnectionTypeCoreDescriptor : ConnectionTypeDescriptor
    {
        protected ConnectionTypeCoreDescriptor(ConnectionType connectionType, string name, int defaultPort = 0, string urlScheme = null)
            : base(connectionType, name, defaultPort, urlScheme)
        {
        }

        public ConnectionEngine Engine { get; private set; }

        public virtual void LoadEngine(ConnectionEngine engine)
        {
            Engine = engine;
        }
    }

    /// <summary>
    /// Opens and closes the entries of the descriptor's type.
    /// </summary>
    public abstract class ConnectionConnectorDescriptor
    {
        public ConnectionTypeDescriptor Descriptor { get; set; }

        public virtual void AfterConnect(Connection connection)
        {
            Managers.LogManager.LogDebug($"{Descriptor?.Name} connected: {connection.Name}");
        }

        public virtual void AfterClose(ConnectionResult connectionResult)
        {
            Managers.LogManager.LogDebug($"{Descriptor?.Name} closed: {connectionResult.Connection?.Name}");
        }
    }

    public class BaseConnectionOverride
    {
    }

    public class OTPInfo
    {
        public string Key { get; set; }

        public int TimeStep { get; set; }

        public OTPCodeSize CodeSize { get; set; }

        public OTPHashAlgorithm HashAlgorithm { get; set; }

        public string AccountName { get; set; }

        public string ApplicationName { get; set; }
    }
}
