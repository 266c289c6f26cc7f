namespace Daldevel.RemoteDesktopManager.Business
{
    public enum CredentialResolverConnectionType
    {
        None,
        ConnectionString,
        SQLServer = ConnectionString,
        PrivateKey,
        Document,
        BeyondTrust_PasswordSafe,
        KeePass,
        OnePassword,
        ZohoVault
    }

    public enum DataEntryConnectionType
    {
        Login,
        Password,
        Web,
        Email,
        SecureNote,
        CreditCard,
        BankInformation,
        Software,
        Passport,
        Wifi
    }

    public enum GroupConnectionType
    {
        Folder,
        Database,
        DataBase = Database,
        Company,
        Customer,
        Device,
        Domain,
        Server,
        Site,
        Software,
        Workstation
    }

    public enum ContactConnectionType
    {
        Contact,
        Company,
        Customer,
        Employee
    }

    public enum DocumentConnectionType
    {
        Unknown,
        Pdf,
        Text,
        Image,
        Word,
        Excel,
        Html,
        Markdown
    }

    public enum SessionToolConnectionType
    {
        MacroScript,
        PowerShell,
        CommandLine
    }

    public enum SyncConnectionType
    {
        ActiveDirectory,
        Csv,
        Spiceworks
    }

    public enum VPNApplication
    {
        None,
        OpenVPN,
        WireGuard,
        Cisco,
        SonicWall,
        Custom
    }

    public enum PamConnectionType
    {
        Account,
        Folder,
        Provider,
        ScriptConfiguration
    }

    public enum PrivateKeyType
    {
        NoKey,
        OpenSSH,
        Putty,
        Data
    }

    public enum HostSourceMode
    {
        NoHostSource,
        MacroHostSource,
        VariableHostSource
    }

    public enum AllowOffline
    {
        Default,
        Disabled,
        ReadOnly,
        Cache
    }

    public enum OTPCodeSize
    {
        Six,
        Seven,
        Eight
    }

    public enum OTPHashAlgorithm
    {
        Sha1,
        Sha256,
        Sha512
    }

    public enum ConnectionStringDataProviderType
    {
        SqlDataProvider,
        OracleDataProvider,
        OleDBDataProvider,
        OdbcDataProvider
    }

    public enum ConnectionStringDataSourceType
    {
        SqlDataSource,
        SqlFileDataSource,
        OracleDataSource,
        AccessDataSource,
        OdbcDataSource
    }

    public enum CredentialResolveMode
    {
        UseDefaultRule,
        Macro,
        CurrentMachineOnly
    }

    public enum CredentialRepositoryDestination
    {
        Unknown,
        Session,
        Clipboard
    }

    public enum ConnectionRootType
    {
        None,
        Credentials,
        SessionTool
    }

    public enum ConnectionLogCloseMode
    {
        NoClosedLog,
        ClosedLog,
        ClosedLogWithDuration
    }

    [System.Flags]
    public enum ConnectionLogMessage
    {
        None = 0,
        Info = 1,
        Details = 2,
        Security = 4
    }

    public enum DataSourceType
    {
        Xml,
        SQLite,
        MySQL,
        MariaDB,
        SQLServer,
        DvlsSQLServer,
        HubSqlServer,
        HubSqlServerPersonal,
        HubPersonalFile,
        Web,
        Online,
        Ftp,
        Sftp,
        WebDav,
        S3,
        DropBox,
        GoogleDrive
    }

    public enum MajorVersionMismatchMode
    {
        Warning,
        ReadOnly
    }

    public enum ExpirationNotificationDelay
    {
        Default,
        NoExpiration,
        Expired,
        Expires,
        Expires30,
        Expires60,
        Expires90
    }

    public enum SecurityManagementOpenMode
    {
        Users,
        Roles,
        Permissions
    }
}
