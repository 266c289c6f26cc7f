using Daldevel.Protocols.Core;
using System;
using System.IO;

namespace Daldevel.Protocols;

// TFTP (RFC 1350 with the blksize, timeout and tsize options) through Core.Tftp: files and memory, to and from a server.
public class TftpClient : TransferClient<TftpResult>
{
    private Core.Tftp? tftp;

    public TftpClient()
        : base(69)
    {
    }

    // Seconds to wait for each answer of the server.
    public int Timeout { get; set; }

    private protected override bool HasSession => this.tftp is not null;

    public IntPtr Download(string remotePath, byte[] data)
        => this.Queue(() => this.tftp!.GetToMem(new MemoryStream(data), remotePath));

    public IntPtr Download(string[] remotePaths, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Queue(() => this.tftp!.Get(remotePaths, destinationDirectoryPath, transferMode));

    public IntPtr Upload(byte[] data, string remotePath)
        => this.Queue(() => this.tftp!.PutFromMem(remotePath, data));

    public IntPtr Upload(string[] paths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Queue(() => this.tftp!.Put(paths, remoteDestinationDirectoryPath, transferMode));

    private protected override void AbortSession(Core.Transfer? transfer)
        => this.tftp?.Abort(transfer);

    private protected override void ClearSession()
        => this.tftp = null;

    private protected override TftpResult NewResult(Core.Transfer transfer)
        => new(transfer);

    private protected override Core.Transfer? ResumeSession(TransferResumable transfer, bool isOverwrite, string[]? overwritePaths)
        => null;

    private protected override void Start()
    {
        this.tftp = new Core.Tftp(this.upper);
        this.Setup(this.upper);
        this.tftp.Connect();
    }

    private protected override void StopSession()
        => this.tftp?.Disconnect();

    private protected override void Setup(Core.Upper upper)
    {
        base.Setup(upper);

        upper.SetValue(CommonProperty.TIMEOUT, this.Timeout);
    }
}
