namespace Daldevel.RemoteDesktopManager.Business
{
    public class AzureConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AzureConnectionTypeDescriptor()
            : base(ConnectionType.Azure, "Microsoft Azure", 443, "https")
        {
            SupportEmbedded = true;
        }
    }

    public class AwsConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AwsConsoleConnectionTypeDescriptor()
            : base(ConnectionType.AwsConsole, "AWS Console", 443, "https")
        {
            SupportEmbedded = true;
        }
    }

    public class EntraIDConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public EntraIDConsoleConnectionTypeDescriptor()
            : base(ConnectionType.EntraIDConsole, "Microsoft Entra ID Console", 443, "https")
        {
            SupportEmbedded = true;
        }
    }

    public class GoogleWorkspaceConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoogleWorkspaceConnectionTypeDescriptor()
            : base(ConnectionType.GoogleWorkspace, "Google Workspace Console", 443, "https")
        {
            SupportEmbedded = true;
        }
    }

    public class ActiveDirectoryConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ActiveDirectoryConsoleConnectionTypeDescriptor()
            : base(ConnectionType.ActiveDirectoryConsole, "Active Directory Console", 389, "ldap")
        {
            SupportEmbedded = true;
        }
    }

    public class MsSQLServerConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public MsSQLServerConsoleConnectionTypeDescriptor()
            : base(ConnectionType.SQLServer, "Microsoft SQL Server Console", 1433)
        {
            SupportEmbedded = true;
            SupportConnectionString = true;
        }
    }

    public class DatabaseConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DatabaseConnectionTypeDescriptor()
            : base(ConnectionType.Database, "Database", 1433)
        {
            SupportEmbedded = true;
            SupportConnectionString = true;
        }
    }

    public class DataSourceConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DataSourceConnectionTypeDescriptor()
            : base(ConnectionType.DataSource, "Data Source")
        {
            SupportEmbedded = true;
        }
    }

    public class DataReportConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DataReportConnectionTypeDescriptor()
            : base(ConnectionType.DataReport, "Data Report")
        {
            SupportEmbedded = true;
        }
    }

    public class InventoryReportConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public InventoryReportConnectionTypeDescriptor()
            : base(ConnectionType.InventoryReport, "Inventory Report")
        {
            SupportEmbedded = true;
        }
    }

    public class SNMPReportConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public SNMPReportConnectionTypeDescriptor()
            : base(ConnectionType.SNMPReport, "SNMP Report", 161)
        {
            SupportEmbedded = true;
        }
    }

    public class PlayListConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public PlayListConnectionTypeDescriptor()
            : base(ConnectionType.PlayList, "Play List")
        {
        }
    }

    public class ShortcutConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ShortcutConnectionTypeDescriptor()
            : base(ConnectionType.Shortcut, "Shortcut")
        {
            SupportExternal = true;
        }
    }

    public class SmartFolderConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public SmartFolderConnectionTypeDescriptor()
            : base(ConnectionType.SmartFolder, "Smart Folder")
        {
            SupportEmbedded = true;
        }
    }

    public class RepositoryConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public RepositoryConnectionTypeDescriptor()
            : base(ConnectionType.Repository, "Repository")
        {
            SupportEmbedded = true;
        }
    }

    public class ScriptDashboardConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ScriptDashboardConnectionTypeDescriptor()
            : base(ConnectionType.ScriptDashboard, "Script Dashboard")
        {
            SupportEmbedded = true;
        }
    }

    public class SpiceworksConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public SpiceworksConnectionTypeDescriptor()
            : base(ConnectionType.Spiceworks, "Spiceworks", 443, "https")
        {
            SupportEmbedded = true;
        }
    }

    public class SplunkConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public SplunkConnectionTypeDescriptor()
            : base(ConnectionType.Splunk, "Splunk", 8000, "http")
        {
            SupportEmbedded = true;
        }
    }
}
