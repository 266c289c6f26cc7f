namespace Daldevel.RemoteDesktopManager.Business
{
    public class FtpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public FtpConnectionTypeDescriptor()
            : base(ConnectionType.Ftp, "FTP", 21, "ftp")
        {
            SupportExternal = true;
        }
    }

    public class NativeFtpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeFtpConnectionTypeDescriptor()
            : base(ConnectionType.NativeFtp, "FTP (native)", 21, "ftp")
        {
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class NativeTftpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeTftpConnectionTypeDescriptor()
            : base(ConnectionType.Tftp, "TFTP", 69, "tftp")
        {
            SupportEmbedded = true;
        }
    }

    public class NativeScpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeScpConnectionTypeDescriptor()
            : base(ConnectionType.Scp, "SCP", 22, "scp")
        {
            SupportEmbedded = true;
            UsePrivateKey = true;
        }
    }

    public class NativeSftpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeSftpConnectionTypeDescriptor()
            : base(ConnectionType.Sftp, "SFTP", 22, "sftp")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            UsePrivateKey = true;
        }
    }

    public class WebDavConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public WebDavConnectionTypeDescriptor()
            : base(ConnectionType.WebDav, "WebDAV", 443, "https")
        {
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class SMBConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public SMBConnectionTypeDescriptor()
            : base(ConnectionType.SMB, "SMB", 445, "smb")
        {
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class FileExplorerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public FileExplorerConnectionTypeDescriptor()
            : base(ConnectionType.FileExplorer, "File Explorer")
        {
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class DropBoxExplorerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DropBoxExplorerConnectionTypeDescriptor()
            : base(ConnectionType.DropBoxExplorer, "Dropbox")
        {
            SupportEmbedded = true;
            SupportCredentials = true;
        }
    }

    public class GoogleDriveConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoogleDriveConnectionTypeDescriptor()
            : base(ConnectionType.GoogleDrive, "Google Drive")
        {
            SupportEmbedded = true;
            SupportCredentials = true;
        }
    }

    public class OneDriveExplorerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public OneDriveExplorerConnectionTypeDescriptor()
            : base(ConnectionType.OneDriveExplorer, "OneDrive")
        {
            SupportEmbedded = true;
            SupportCredentials = true;
        }
    }

    public class S3ConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public S3ConnectionTypeDescriptor()
            : base(ConnectionType.S3, "Amazon S3", 443, "https")
        {
            SupportEmbedded = true;
        }
    }

    public class AzureBlobStorageConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AzureBlobStorageConnectionTypeDescriptor()
            : base(ConnectionType.AzureBlobStorage, "Azure Blob Storage", 443, "https")
        {
            SupportEmbedded = true;
        }
    }

    public class AzureTableStorageConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AzureTableStorageConnectionTypeDescriptor()
            : base(ConnectionType.AzureTableStorage, "Azure Table Storage", 443, "https")
        {
            SupportEmbedded = true;
        }
    }
}
