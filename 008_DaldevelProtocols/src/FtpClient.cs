using Daldevel.Protocols.Core;
using System;

namespace Daldevel.Protocols;

// FTP and FTPS (explicit AUTH TLS or implicit TLS) through Core.Ftp: listing, new directories and renames on the main
// control connection, transfers on a second one.
public class FtpClient : TransferClient<FtpResult>
{
    private Core.Ftp? ftp;

    public FtpClient()
        : this(true)
    {
    }

    public FtpClient(bool isPassive)
        : base(21)
    {
        this.IsPassive = isPassive;
    }

    public string? Account { get; set; }

    public bool EncryptData { get; set; } = true;

    public string? HomeDir
        => this.ftp?.GetHomeDir();

    public bool ImplicitSsl { get; set; }

    public bool IsPassive { get; }

    public bool KeepControlEncrypted { get; set; } = true;

    public bool LogCommandReply { get; set; } = true;

    public SecretString? Password { get; set; }

    public string? ProxyHost { get; set; }

    public SecretString? ProxyPassword { get; set; }

    public int ProxyPort { get; set; }

    public ProxyResolveHint ProxyResolveHint { get; set; }

    public ProxyType ProxyType { get; set; }

    public string? ProxyUser { get; set; }

    public string? User { get; set; }

    public bool UseSsl { get; set; }

    private protected override bool HasSession => this.ftp is not null;

    public IntPtr Delete(params string[] remotePaths)
        => this.Queue(() => this.ftp!.Delete(remotePaths));

    public IntPtr Download(string remotePath, byte[] data)
        => this.Queue(() => this.ftp!.GetToMem(data, remotePath));

    public IntPtr Download(string[] remotePaths, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL, bool isAscii = false)
        => this.Queue(() => this.ftp!.Get(destinationDirectoryPath, remotePaths, transferMode, isAscii));

    public IntPtr IsConnected(string path)
        => this.Queue(() => this.ftp!.IsConnected(path));

    public IntPtr List(string path)
        => this.Queue(() => this.ftp!.QueryList(path));

    public IntPtr Move(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Queue(() => this.ftp!.Move(remoteDestinationDirectoryPath, remotePaths, transferMode));

    public IntPtr NewDir(string path)
        => this.Queue(() => this.ftp!.NewDir(path));

    public IntPtr Rename(string path, string newName, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Queue(() => this.ftp!.Rename(path, newName, transferMode));

    public IntPtr Upload(byte[] data, string remotePath)
        => this.Queue(() => this.ftp!.PutFromMem(data, remotePath));

    public IntPtr Upload(string[] paths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL, bool isAscii = false)
        => this.Queue(() => this.ftp!.Put(remoteDestinationDirectoryPath, paths, transferMode, isAscii));

    private protected override void AbortSession(Core.Transfer? transfer)
        => this.ftp?.Abort(transfer);

    private protected override void ClearSession()
        => this.ftp = null;

    private protected override FtpResult NewResult(Core.Transfer transfer)
        => new(transfer);

    private protected override Core.Transfer? ResumeSession(TransferResumable transfer, bool isOverwrite, string[]? overwritePaths)
        => this.ftp!.Resume(transfer, isOverwrite, overwritePaths);

    private protected override void Start()
    {
        this.ftp = new Core.Ftp(this.upper, this.IsPassive);
        this.ftp.SetTransferBufferSize((int)this.TransferBufferSize);
        this.Setup(this.upper);
        this.ftp.Connect();
    }

    private protected override void StopSession()
        => this.ftp?.Disconnect();

    private protected override void Setup(Core.Upper upper)
    {
        base.Setup(upper);

        upper.SetString(CommonProperty.USER, this.User);
        upper.SetString(CommonProperty.PASSWORD, this.Password);
        upper.SetString(CommonProperty.FTP_ACCOUNT, this.Account);
        upper.SetString(CommonProperty.PROXY_HOST, this.ProxyHost);
        upper.SetString(CommonProperty.PROXY_PASSWORD, this.ProxyPassword);
        upper.SetString(CommonProperty.PROXY_USER, this.ProxyUser);

        upper.SetValue(CommonProperty.FTP_USE_SSL, this.UseSsl);
        upper.SetValue(CommonProperty.FTP_IMPLICIT_SSL, this.ImplicitSsl);
        upper.SetValue(CommonProperty.FTP_SECURE_CONTROL, this.KeepControlEncrypted);
        upper.SetValue(CommonProperty.FTP_SECURE_DATA, this.EncryptData);
        upper.SetValue(CommonProperty.NO_COMMAND_REPLY_LOG, !this.LogCommandReply);
        upper.SetValue(CommonProperty.PROXY_PORT, this.ProxyPort);
        upper.SetValue(CommonProperty.PROXY_RESOLVE_HINT, (long)this.ProxyResolveHint);
        upper.SetValue(CommonProperty.PROXY_TYPE, (long)this.ProxyType);
    }
}
