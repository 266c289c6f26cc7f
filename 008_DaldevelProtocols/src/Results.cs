namespace Daldevel.Protocols;

public enum TransferMode
{
    TRANSFER_MODE_NORMAL,
    TRANSFER_MODE_DETECT_CONFLICTS,
    TRANSFER_MODE_OVERWRITE,
    TRANSFER_MODE_GET_TO_FILE
}

public enum ResultType
{
    Empty,
    Command,
    Copy,
    Delete,
    Download,
    EmptyTrash,
    IsConnected,
    List,
    Move,
    NewDir,
    Rename,
    Upload
}

public interface IDaldevelProtocolsResultListItem
{
    bool IsDirectory { get; }
    DateTime LastModified { get; }
    string Name { get; }
    long Size { get; }
}

public interface IDaldevelProtocolsResult
{
    ResultType CommandType { get; }
    ResultType DaldevelProtocolsCommandType { get; }
    nint Id { get; }
    bool IsResumable { get; }
    CompletionCode Result { get; }
    string Reply { get; }
    IDaldevelProtocolsResultListItem[] GetList();
}

public interface ITransferProgress
{
    bool Completed { get; }
    long Progress { get; }
    long Size { get; }
}

public delegate void MultiProgressEventHandler(object sender, nint id, ulong progress, ulong size);
