namespace Daldevel.Protocols;

// A client that copies files to and from a server (SFTP): the transfers it queues, each returning its id.
public interface IDaldevelProtocolsRemoteCopyClient : IBaseDaldevelProtocolsClient, IDisposable
{
    nint Copy(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);

    nint Delete(string[] remotePaths);

    nint Download(string remotePath, byte[] data);

    nint Download(string[] remotePaths, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);

    nint DownloadToFile(string remotePath, string destinationPath);

    nint Execute(string command);

    nint List(string path);

    nint Move(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);

    nint NewDir(string path);

    void PauseTransfer(nint transferId);

    nint Rename(string path, string newName, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);

    void UnpauseTransfer(nint transferId);

    nint Upload(byte[] data, string remotePath);

    nint Upload(string[] paths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL);
}
