using Daldevel.Protocols.Core;
using System;

namespace Daldevel.Protocols;

// WebDAV over HTTP with Basic authentication through Core.WebDav: listing, renames and new collections on one
// connection, transfers, copies, moves and deletions on another, conflict checks on a third.
public class WebDavClient : TransferClient<WebDavResult>
{
    private Core.WebDav? webDav;

    public WebDavClient()
        : base(80)
    {
    }

    public bool LogCommandReply { get; set; } = true;

    public SecretString? Password { get; set; }

    public string? User { get; set; }

    private protected override bool HasSession => this.webDav is not null;

    public IntPtr Copy(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Queue(() => this.webDav!.Copy(remotePaths, remoteDestinationDirectoryPath, transferMode));

    public IntPtr Delete(params string[] remotePaths)
        => this.Queue(() => this.webDav!.Delete(remotePaths));

    public IntPtr Download(string remotePath, byte[] data)
        => this.Queue(() => this.webDav!.GetToMem(data, remotePath));

    public IntPtr Download(string[] remotePaths, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Queue(() => this.webDav!.Get(remotePaths, destinationDirectoryPath, transferMode));

    public IntPtr DownloadToFile(string remotePath, string destinationPath)
        => this.Queue(() => this.webDav!.Get([remotePath], destinationPath, TransferMode.TRANSFER_MODE_GET_TO_FILE));

    public IntPtr IsConnected(string path)
        => this.Queue(() => this.webDav!.IsConnected(path));

    public IntPtr List(string path)
        => this.Queue(() => this.webDav!.QueryList(path));

    public IntPtr Move(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Queue(() => this.webDav!.Move(remotePaths, remoteDestinationDirectoryPath, transferMode));

    public IntPtr NewDir(string path)
        => this.Queue(() => this.webDav!.NewDir(path));

    public IntPtr Rename(string path, string newName, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Queue(() => this.webDav!.Rename(path, newName, transferMode));

    public IntPtr Upload(byte[] data, string remotePath)
        => this.Queue(() => this.webDav!.PutFromMem(remotePath, data));

    public IntPtr Upload(string[] paths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Queue(() => this.webDav!.Put(paths, remoteDestinationDirectoryPath, transferMode));

    private protected override void AbortSession(Core.Transfer? transfer)
        => this.webDav?.Abort(transfer);

    private protected override void ClearSession()
        => this.webDav = null;

    private protected override WebDavResult NewResult(Core.Transfer transfer)
        => new(transfer);

    private protected override Core.Transfer? ResumeSession(TransferResumable transfer, bool isOverwrite, string[]? overwritePaths)
        => this.webDav!.Resume(transfer, isOverwrite, overwritePaths ?? []);

    private protected override void Start()
    {
        this.webDav = new Core.WebDav(this.upper);
        this.Setup(this.upper);
        this.webDav.Connect();
    }

    private protected override void StopSession()
        => this.webDav?.Disconnect();

    private protected override void Setup(Core.Upper upper)
    {
        base.Setup(upper);

        upper.SetString(CommonProperty.USER, this.User);
        upper.SetString(CommonProperty.PASSWORD, this.Password);
        upper.SetValue(CommonProperty.NO_COMMAND_REPLY_LOG, !this.LogCommandReply);
    }
}
