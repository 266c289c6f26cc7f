/*
 * Runs a WebDAV client session in which public request methods wrap their arguments in transfer
 * objects, place them on one of three queues and return them at once so the caller can follow
 * them. Connect starts DoSessionAsync, which resolves the host, fills a Context and runs three
 * consumer loops. The quick loop handles listings, renames, new directories and connection checks.
 * The detect loop marks items whose destination already exists, and the operation loop performs
 * deletes, downloads, uploads, copies and moves. Each loop handles one transfer at a time, records
 * per-item results and reports each transfer it dispatches to upper. Disconnect ends the loops by
 * queueing a bare Transfer on each queue, and progress reports are throttled through one timestamp
 * shared by all transfers.
 */
using Microsoft.Win32.SafeHandles;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using static Daldevel.Protocols.Core.Helper;
using static Daldevel.Protocols.Core.StringExtensions;

namespace Daldevel.Protocols.Core;

class WebDav
{
    /// <summary>
    /// Minimum gap in milliseconds between two non-final progress reports; SignalProgress drops
    /// intermediate reports that come sooner.
    /// </summary>
    private const int PROGRESS_INTERVAL = 250; // ms
    /// <summary>
    /// Capacity of the work buffer that PutItemAsync fills per read, so an upload is written to the
    /// channel in pieces of at most this many bytes.
    /// </summary>
    private const int TRANSFER_SIZE = 8000; // bytes

    /// <summary>
    /// Connection settings filled once by DoSessionAsync and then handed to every WebDavChannel the
    /// session creates, so all channels use the same host, port and authorization.
    /// </summary>
    internal class Context
    {
        public string host = string.Empty;
        /// <summary>
        /// Holds IPAddress.None until DoSessionAsync resolves the host name; a failed resolution
        /// ends the session before any channel is built.
        /// </summary>
        public IPAddress hostAddress = IPAddress.None;
        public int port;
        /// <summary>
        /// Complete header line including the trailing CRLF, with the port left out when it is 80.
        /// </summary>
        public string hostHeader = string.Empty;
        public string rootUrl = string.Empty;

        public HttpAuthorization authorizationLevel;
        public byte[]? basicAuthData = null;

        public bool isNoCommandReplyLog;

        public Context()
        {
        }
    }

    /// <summary>
    /// Receives copies, moves, puts and gets in conflict-detection mode; transfers here are only
    /// checked against existing destinations, not performed.
    /// </summary>
    private readonly AsyncFifo<Transfer> detectQueue = new AsyncFifo<Transfer>();
    /// <summary>
    /// Receives the transfers that change or move data: deletes, gets, puts, copies, moves,
    /// in-memory gets and puts, and resumed transfers other than renames.
    /// </summary>
    private readonly AsyncFifo<Transfer> operationQueue = new AsyncFifo<Transfer>();
    /// <summary>
    /// Receives short requests (listings, renames, new directories, connection checks) on a
    /// separate loop, so they do not wait behind long uploads or downloads on the operation queue.
    /// </summary>
    private readonly AsyncFifo<Transfer> quickQueue = new AsyncFifo<Transfer>();
    /// <summary>
    /// Environment.TickCount64 value of the last progress report sent. It is shared across all
    /// transfers, so the interval applies to the stream of reports as a whole rather than per
    /// transfer.
    /// </summary>
    private long lastTransferProgress;
    private Upper upper;

    public WebDav(Upper upper)
    {
        this.upper = upper;
    }

    /// <summary>
    /// A null transfer cancels the session-wide token that every queue loop waits on, which ends
    /// the session. Otherwise only that transfer's token is cancelled, and PutItemAsync links it
    /// with the session token.
    /// </summary>
    public void Abort(Transfer? transfer)
    {
        if (transfer == null)
        {
            upper.Cancel.Cancel();
        }
        else
        {
            transfer.cancel.Cancel();
        }
    }

    public void Connect()
    {
        // Returning a task instead of void gives exceptions a place to be stored.
        _ = Task.Run(DoSessionAsync);
    }

    /// <summary>
    /// Detect mode sends the copy to the detect loop, which only marks items whose destination
    /// exists; any other mode performs it on the operation queue.
    /// </summary>
    public TransferCopy Copy(string[] sourcePaths, string destinationDir, TransferMode mode)
    {
        TransferCopy transfer = new TransferCopy(sourcePaths, destinationDir, mode);

        if (mode == TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
        {
            detectQueue.Enqueue(transfer);
        }
        else
        {
            operationQueue.Enqueue(transfer);
        }

        return transfer;
    }

    /// <summary>
    /// Performs a server-side copy or move. Sizes and directory contents are evaluated first, then
    /// each item is created or copied at its destination. For a move, the emptied source
    /// directories are deleted afterwards. Item failures are recorded on the item and the loop goes
    /// on to the next one.
    /// </summary>
    private async Task CopyMoveAsync(TransferResumable transfer, WebDavChannel channel)
    {
        await EvaluateRemoteTransferSizeAsync(transfer, channel);

        for (int itemIndex = 0; itemIndex < transfer.sourceItems.Count; itemIndex++)
        {
            Transfer.Item item = transfer.sourceItems[itemIndex];
            try
            {
                string destPath = transfer.DestinationPath(item, true);

                if (item.isDirectory)
                {
                    await channel.RequestMakeDirAsync(destPath);
                }
                else
                {
                    // BUG: Seemingly a nc bug. Do not preemptively detect conflict as it will return 404 even
                    // if resource exists. DetectConflicts must be reported by the RequestCopyMove command
                    // using the HTTP return code 412.

                    string replyCode = await channel.RequestCopyMoveAsync(transfer is TransferCopy, item.path, destPath, transfer.isOverwrite && item.result == CompletionCode.SUCCESS);

                    // The first request asks for overwrite only when the transfer allows it and
                    // the item has no earlier failure. An item flagged by conflict detection or by
                    // a previous run is therefore not overwritten silently; it falls into this 412
                    // path and RemoteFileExist decides what happens.
                    if (replyCode == "412") // precondition failed
                    {
                        if (await RemoteFileExist(transfer, item, destPath))
                        {
                            // Returning here leaves the remaining items untouched and also skips
                            // the source-directory cleanup below. Otherwise a skipped item stays
                            // uncompleted with the result RemoteFileExist gave it.
                            if (transfer.result == CompletionCode.FAIL_ABORTED) return;
                            continue;
                        }

                        // The user chose to overwrite, so the request is repeated with overwrite
                        // forced on.
                        replyCode = await channel.RequestCopyMoveAsync(transfer is TransferCopy, item.path, destPath, true);
                    }                    

                    item.result = FailCodeFromReply(replyCode);
                }

                item.isCompleted = true;
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode)ex.HResult;
                if (ex is OutOfMemoryException) throw; // Unrecoverable exception
            }
        }

        // For a folder move src and dest are empty leaving the source folders
        // behind in nc (neon) code. We remove them manually afterwards, but not one that holds an item not moved.
        if (transfer is TransferMove)
        {
            // Runs backwards because directory contents are appended after their parent during
            // evaluation, so deeper directories are removed before the ones that contain them.
            for (int itemIndex = transfer.sourceItems.Count - 1; itemIndex >= 0; itemIndex--)
            {
                Transfer.Item item = transfer.sourceItems[itemIndex];
                // A directory is kept when any item under it did not succeed. The added slash
                // stops a sibling such as /ab/x from counting as inside /a, while a failed
                // /a/b.txt does keep /a in place.
                if (item.isDirectory && !transfer.sourceItems.Any(i => i.result != CompletionCode.SUCCESS && i.path.StartsWith(item.path + "/")))
                {
                    try
                    {
                        await channel.RequestDeleteAsync(item.path, true);
                    }
                    catch
                    {
                        // Delete is best effort: the server will most likely
                        // automatically delete moved directory if empty.
                    }
                }
            }

        }
    }
    
    /// <summary>
    /// Deletes always go to the operation queue; there is no conflict detection for them.
    /// </summary>
    public TransferDelete Delete(string[] paths)
    {
        TransferDelete transfer = new TransferDelete(paths);

        operationQueue.Enqueue(transfer);

        return transfer;
    }

    /// <summary>
    /// Evaluation expands directories first, so the list holds every file and subdirectory before
    /// anything is removed.
    /// </summary>
    private async Task DeleteAsync(TransferDelete transfer, WebDavChannel channel)
    {
        await EvaluateRemoteTransferSizeAsync(transfer, channel);

        // Walks backwards so that the contents of a directory, appended after it during
        // evaluation, are deleted before the directory itself.
        for (int itemIndex = transfer.sourceItems.Count - 1; itemIndex >= 0; --itemIndex)
        {
            Transfer.Item item = transfer.sourceItems[itemIndex];
            try
            {
                string replyCode = await channel.RequestDeleteAsync(item.path, item.isDirectory);

                item.result = FailCodeFromReply(replyCode);
                item.isCompleted = true;
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode)ex.HResult;
                if (ex is OutOfMemoryException) throw; // Unrecoverable exception
            }
        }
    }

    public void Disconnect()
    {
        // Ending an infinite task with an empty transfer is called "unit anchor".
        quickQueue.Enqueue(new Transfer());
        // Each loop reaches its default branch once it dequeues this bare Transfer and returns.
        // DoSessionAsync then reports any transfers still left in the queues.
        operationQueue.Enqueue(new Transfer());
        detectQueue.Enqueue(new Transfer());
    }

    /// <summary>
    /// Consumes the detect queue on its own channel built from the shared context. Gets are checked
    /// against local files, while puts, copies and moves are checked against the server.
    /// </summary>
    private async Task DoDetectAsync(Context context)
    {
        // Queue task for processing conflict detection for local and remote transfers.
        WebDavChannel channel = new WebDavChannel(upper, context);

        for (; ; )
        {
            // This wait sits outside the try, so if it throws, the exception ends the loop and
            // surfaces through Task.WhenAll in DoSessionAsync instead of being recorded on a
            // transfer.
            Transfer transfer = await detectQueue.DequeueAsync(upper.Cancel.Token);
            try
            {
                switch (transfer)
                {
                    case TransferGet:
                        await LocalDetectAsync((TransferGet)transfer, channel);
                        break;

                    case TransferPut:
                    case TransferCopy:
                    case TransferMove:
                        await RemoteDetectAsync((TransferResumable)transfer, channel);
                        break;

                    case null:
                        break;

                    // Any transfer type not listed, including the bare Transfer from Disconnect,
                    // ends the loop without being reported to upper.
                    default: // Unit anchor to end task
                        return;
                }
            }
            catch (TaskCanceledException)
            {
                // A cancellation that escapes a handler marks the whole transfer aborted, on top
                // of any item results already set.
                transfer.result = CompletionCode.FAIL_ABORTED;
            }
            catch (Exception ex)
            {
                // The exception's HResult is used directly as the transfer's completion code.
                transfer.result = (CompletionCode)ex.HResult;
            }
            // Reached after success and after a caught failure alike, so each dispatched transfer
            // is reported once.
            upper.TransferCompleted(transfer);
        }
    }

    /// <summary>
    /// Consumes the operation queue on a channel of its own, so long uploads and downloads do not
    /// share a channel with the quick or detect loops.
    /// </summary>
    private async Task DoOperationAsync(Context context)
    {
        // Queue task for processing transfer operations
        WebDavChannel channel = new WebDavChannel(upper, context);

        for (; ; )
        {
            Transfer transfer = await operationQueue.DequeueAsync(upper.Cancel.Token);
            try
            {
                switch (transfer)
                {
                    case TransferDelete:
                        await DeleteAsync((TransferDelete)transfer, channel);
                        break;

                    case TransferGet:
                        await GetAsync((TransferGet)transfer, channel);
                        break;

                    case TransferPut:
                        await PutAsync((TransferPut)transfer, channel);
                        break;

                    case TransferCopy:
                        await CopyMoveAsync((TransferCopy)transfer, channel);
                        break;

                    case TransferMove:
                        await CopyMoveAsync((TransferMove)transfer, channel);
                        break;


                    case TransferMemGet:
                        await MemGetAsync((TransferMemGet)transfer, channel);
                        break;

                    case TransferMemPut:
                        await MemPutAsync((TransferMemPut)transfer, channel);
                        break;

                    case null:
                        break;

                    default: // Unit anchor to end task
                        return;
                }
            }
            catch (TaskCanceledException)
            {
                transfer.result = CompletionCode.FAIL_ABORTED;
            }
            catch (Exception ex)
            {
                transfer.result = (CompletionCode)ex.HResult;
            }
            upper.TransferCompleted(transfer);
        }
    }

    /// <summary>
    /// Unlike the other two loops, this one uses the channel DoSessionAsync built instead of
    /// creating its own.
    /// </summary>
    private async Task DoQuickAsync(WebDavChannel channel)
    {
        for (; ; )
        {
            Transfer transfer = await quickQueue.DequeueAsync(upper.Cancel.Token);
            try
            {
                switch (transfer)
                {
                    case TransferList:
                        await ListAsync((TransferList)transfer, channel);
                        break;

                    case TransferRename:
                        await RenameAsync((TransferRename)transfer, channel);
                        break;

                    case TransferNewDir:
                        await NewDirAsync((TransferNewDir)transfer, channel);
                        break;

                    case TransferIsConnected:
                        await IsConnectedAsync((TransferIsConnected)transfer, channel);
                        break;

                    case null:
                        break;

                    default: // Unit anchor to end task
                        return;
                }
            }
            catch (TaskCanceledException)
            {
                transfer.result = CompletionCode.FAIL_ABORTED;
            }
            catch (Exception ex)
            {
                transfer.result = (CompletionCode)ex.HResult;
            }

            upper.TransferCompleted(transfer);
        }
    }

    /// <summary>
    /// Sets up the session and runs until all three loops end. Every failure during setup or from a
    /// loop is caught here and passed to upper.SendResult, and upper.Disconnected is still called.
    /// </summary>
    private async Task DoSessionAsync()
    {
        try
        {
            WebDav.Context context = new Context();

            if (upper.VerboseLevel > 0)
            {
                upper.LogVerbose($"Starting WebDAV, verbose level: {upper.VerboseLevel}");
            }

            context.isNoCommandReplyLog = upper.Value(CommonProperty.NO_COMMAND_REPLY_LOG, 0) != 0;

            // A missing host name is logged, and the session ends as aborted before Connected is
            // ever signalled.
            string? host = upper.String(CommonProperty.HOST_NAME, 0);
            if (host is null)
            {
                upper.LogMessage("No host provided");
                throw new FailException(CompletionCode.FAIL_ABORTED);
            }

            context.host = host;
            // Resolution accepts either address family; a null result ends the session with
            // FAIL_HOST_NOT_FOUND.
            context.hostAddress = await host.GetIPAddressAsync(NetworkFamilyHint.IPV_ANY) ?? throw new FailException(CompletionCode.FAIL_HOST_NOT_FOUND);
            context.port = (int)upper.Value(CommonProperty.PORT, 0);
            context.hostHeader = context.port == 80 ? $"Host: {host}\r\n" : $"Host: {host}:{context.port}\r\n";
            context.rootUrl = context.port == 80 ? $"http://{host}" : $"http://{host}:{context.port}";

            // Basic authorization is the only level set here, and the root URL always uses plain
            // http.
            context.authorizationLevel = HttpAuthorization.BASIC;

            WebDavChannel channel = new WebDavChannel(upper, context);

            // All three loops are started before Connected is signalled, so transfers that upper
            // queues in response already have consumers.
            var tasks = new Task[]
            {
            DoQuickAsync(channel),
            DoDetectAsync(context),
            DoOperationAsync(context)
            };

            upper.Connected();

            // Completes when every loop has returned on a bare Transfer. If any loop throws, the
            // exception lands in the catch below and the drain of remaining transfers is skipped.
            await Task.WhenAll(tasks);

            // Transfers left in a queue after its loop ended are reported as completed without
            // being processed, so each one still gets a completion report.
            foreach (var transfer in quickQueue.DequeAll()) upper.TransferCompleted(transfer);
            foreach (var transfer in detectQueue.DequeAll()) upper.TransferCompleted(transfer);
            foreach (var transfer in operationQueue.DequeAll()) upper.TransferCompleted(transfer);
        }
        catch (Exception ex)
        {
            upper.SendResult(ex);
        }
        // Runs after success and failure alike, since it sits outside the try.
        upper.Disconnected();
    }

    /// <summary>
    /// Expands directory items into their contents and sums file sizes into transfer.size. The loop
    /// re-reads Count, so children appended during the walk are visited too and nested directories
    /// are expanded level by level. Only items with a non-positive size are queried: directories
    /// are listed and files are stat'd. A non-2xx reply stores its code on the transfer and returns
    /// before any size is added.
    /// </summary>
    private async Task EvaluateRemoteTransferSizeAsync(TransferResumable transfer, WebDavChannel channel)
    {
        // A resumed transfer keeps the list and total from its first run; expanding again would
        // append directory children a second time.
        if (transfer.isResuming)
        {
            // Transfer size is already evaluated
            return;
        }

        for (int itemIndex = 0; itemIndex < transfer.sourceItems.Count; itemIndex++)
        {
            Transfer.Item item = transfer.sourceItems[itemIndex];

            if (item.size <= 0)
            {
                if (item.isDirectory)
                {
                    (string replyCode, ListItem[] items) = await channel.RequestEvaluateDirAsync(item.path);
                    if (replyCode[0] != '2')
                    {
                        transfer.result = FailCodeFromReply(replyCode);
                        return;
                    }

                    // Add directory content at the end of the list.
                    for (int i = 0; i < items.Length; ++i)
                    {
                        ListItem listItem = items[i];
                        // Skips ".", ".." and any name with a separator, so a listing cannot add
                        // the directory to itself or point outside it.
                        if (!IsPlainEntryName(listItem.FileName))
                        {
                            continue;
                        }

                        // Child items inherit the parent's nameIndex and take the parent path plus
                        // the entry name.
                        Transfer.Item serverItem = new Transfer.Item
                        {
                            nameIndex = item.nameIndex,
                            path = $"{item.path}/{listItem.FileName}",
                            isDirectory = listItem.IsDirectory,
                        };

                        // Files take their size from the listing, so a listed file is not stat'd
                        // again unless that size is zero. Directories get no size here, so when
                        // the walk reaches them they are listed in turn.
                        if (!listItem.IsDirectory)
                        {
                            serverItem.size = listItem.Size;
                        }

                        transfer.sourceItems.Add(serverItem);
                    }
                }
                else
                {
                    (string replyCode, ListItem listItem) = await channel.RequestEvaluateItemAsync(item.path);
                    if (replyCode[0] != '2')
                    {
                        transfer.result = FailCodeFromReply(replyCode);
                        return;
                    }
                    item.size = listItem.Size;
                }
            }
        }

        // Example: files of 100 and 50 bytes under one directory add 150 to transfer.size, on top
        // of whatever it already held.
        for (int i = 0; i < transfer.sourceItems.Count; i++)
        {
            Transfer.Item item = transfer.sourceItems[i];

            if (!item.isDirectory)
            {
                // Same as OpenSSH client, directory sizes are evaluated as zero.
                transfer.size += item.size;
            }
        }

        return;
    }

    /// <summary>
    /// Accepts only a single path segment naming a real entry. Null, empty, "." and "..", and names
    /// containing '/', the platform separator or its alternate all return false.
    /// </summary>
    static private bool IsPlainEntryName(string? name)
    {
        return !string.IsNullOrEmpty(name)
            && name != "."
            && name != ".."
            && name.IndexOf('/') < 0
            && name.IndexOf(Path.DirectorySeparatorChar) < 0
            && name.IndexOf(Path.AltDirectorySeparatorChar) < 0;
    }

    /// <summary>
    /// Maps an HTTP status string to a completion code. The first character is read before anything
    /// else, so the string must hold at least one character.
    /// </summary>
    static private CompletionCode FailCodeFromReply(string replyCode)
    {
        // Any 1xx or 2xx status counts as success: "100" and "201" both give SUCCESS.
        if (replyCode[0] == '2' || replyCode[0] == '1')
        {
            return CompletionCode.SUCCESS;
        }

        // Example: "404" gives FAIL_PATH_DOES_NOT_EXIST, "405" is reported as
        // FAIL_FILE_DOES_EXIST, and an unlisted status such as "500" falls to the generic FAIL.
        return replyCode switch
        {
            "301" => CompletionCode.WEBDAV_FAIL_MOVED,
            "302" => CompletionCode.WEBDAV_FAIL_MOVED,
            "401" => CompletionCode.FAIL_PERMISSION_DENIED,
            "403" => CompletionCode.FAIL_PERMISSION_DENIED,
            "404" => CompletionCode.FAIL_PATH_DOES_NOT_EXIST,
            "405" => CompletionCode.FAIL_FILE_DOES_EXIST,
            "423" => CompletionCode.WEBDAV_FAIL_LOCKED,
            "507" => CompletionCode.FAIL_OUT_OF_STORAGE_SPACE,
            _ => CompletionCode.FAIL,
        };
    }


    /// <summary>
    /// Get-to-file mode uses the constructor without a mode and always goes to the operation queue.
    /// Detect mode also sets isDetectingConflict before going to the detect queue.
    /// </summary>
    public TransferGet Get(string[] sourcePaths, string destinationDir, TransferMode mode)
    {
        TransferGet transfer;
        if (mode == TransferMode.TRANSFER_MODE_GET_TO_FILE)
        {
            transfer = new TransferGet(sourcePaths, destinationDir);
            operationQueue.Enqueue(transfer);
        }
        else
        {
            transfer = new TransferGet(sourcePaths, destinationDir, mode);
            if (mode == TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                transfer.isDetectingConflict = true;
                detectQueue.Enqueue(transfer);
            }
            else
            {
                operationQueue.Enqueue(transfer);
            }
        }
        return transfer;
    }

    /// <summary>
    /// Downloads each item to the local file system after evaluating the remote list. Cancellation
    /// and out-of-memory propagate to DoOperationAsync after the item is marked, while other item
    /// failures are recorded and the loop continues.
    /// </summary>
    private async Task GetAsync(TransferGet transfer, WebDavChannel channel)
    {
        await EvaluateRemoteTransferSizeAsync(transfer, channel);

        for (int itemIndex = 0; itemIndex < transfer.sourceItems.Count; itemIndex++)
        {
            Transfer.Item item = transfer.sourceItems[itemIndex];

            try
            {
                string destPath;
                // In download-to-file mode, every file item goes to the same destPath rather than
                // to a path built from the item.
                if (transfer.isDownloadToFile)
                {
                    destPath = transfer.destPath;
                }
                else
                {
                    destPath = transfer.DestinationPath(item, false);
                }

                if (item.isDirectory)
                {
                    Directory.CreateDirectory(destPath); // Create or verify folder exist
                }
                else
                {
                    // Overwrite is requested only when the transfer allows it and the item has no
                    // earlier failure. A null result is handled as an existing destination.
                    FileStream? file = FileNew(destPath, transfer.isOverwrite && item.result == CompletionCode.SUCCESS);
                    if (file is null)
                    {
                        // Asks upper how to handle the existing file; true means skip the item,
                        // leaving it uncompleted.
                        if (await transfer.LocalFileExist(item, destPath, upper))
                        {
                            // An abort answer stops the loop, but the final progress report below
                            // is still sent.
                            if (transfer.result == CompletionCode.FAIL_ABORTED) break;
                            continue;
                        }
                        // Reached only when the user chose to overwrite, so the file is opened
                        // again with overwrite forced.
                        file = FileNew(destPath, true);

                        if (file is null)
                        {
                            throw new FailException(CompletionCode.FAIL);
                        }
                    }

                    using FileStream openFile = file;
                    // The using declaration above disposes the stream even if this download
                    // throws.
                    await GetItemAsync(transfer, item, file, channel);

                    // Times come from the item's modify value and are set through the open handle
                    // before the stream is closed.
                    if (transfer.isPreserveTime)
                    {
                        SafeFileHandle handle = file.SafeFileHandle;
                        File.SetLastAccessTime(handle, item.modify.DateTime);
                        File.SetLastWriteTime(handle, item.modify.DateTime);
                    }

                    file.Close();
                }

                item.isCompleted = true;
            }
            catch (TaskCanceledException)
            {
                item.result = CompletionCode.FAIL_ABORTED;
                throw;
            }
            catch (OutOfMemoryException)
            {
                throw; // Unrecoverable exception
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode)ex.HResult;
            }
        }
        // Always sends the final report, whatever the interval since the last one.
        SignalProgress(transfer, true);
    }

    /// <summary>
    /// Fetches one remote item into the given stream and stores the mapped reply code on the item.
    /// </summary>
    private async Task GetItemAsync(TransferResumable transfer, Transfer.Item item, Stream stream, WebDavChannel channel)
    {
        string replyCode = await channel.RequestGetAsync(stream, item.path, 0, 0);
        item.result = FailCodeFromReply(replyCode);
        item.isCompleted = true;
    }

    /// <summary>
    /// The caller's array backs the stream directly, so downloaded bytes land in it. A MemoryStream
    /// over a fixed array cannot grow, so the body must fit in the array.
    /// </summary>
    public TransferMemGet GetToMem(byte[] buffer, string path)
    {
        TransferMemGet transfer = new TransferMemGet(new MemoryStream(buffer), path);
        operationQueue.Enqueue(transfer);
        return transfer;
    }

    /// <summary>
    /// Goes to the quick queue, so a connection check is not delayed behind data transfers.
    /// </summary>
    public TransferIsConnected IsConnected(string path)
    {
        TransferIsConnected transfer = new TransferIsConnected(path);
        quickQueue.Enqueue(transfer);
        return transfer;
    }

    /// <summary>
    /// Only a non-2xx reply changes the transfer's result.
    /// </summary>
    private async Task IsConnectedAsync(TransferIsConnected transfer, WebDavChannel channel)
    {
        string replyCode = await channel.RequestStatAsync(transfer.destPath, transfer.isDirectory);
        if (replyCode[0] != '2')
        {
            transfer.result = FailCodeFromReply(replyCode);
        }
    }

    /// <summary>
    /// Listings are appended to transfer.listItems; on a non-2xx reply nothing is added and only
    /// the result is set.
    /// </summary>
    private async Task ListAsync(TransferList transfer, WebDavChannel channel)
    {
        (string replyCode, ListItem[] items) = await channel.RequestListDirAsync(transfer.destPath);

        if (replyCode[0] != '2')
        {
            transfer.result = FailCodeFromReply(replyCode);
            return;
        }

        transfer.listItems.AddRange(items);
    }

    /// <summary>
    /// Checks a get against the local disk without downloading. Only files are tested, and an
    /// existing one is marked FAIL_FILE_DOES_EXIST while still being completed.
    /// </summary>
    private async Task LocalDetectAsync(TransferGet transfer, WebDavChannel channel)
    {
        await EvaluateRemoteTransferSizeAsync(transfer, channel);

        for (int i = 0; i < transfer.sourceItems.Count; ++i)
        {
            Transfer.Item item = transfer.sourceItems[i];
            try
            {
                string destPath = transfer.DestinationPath(item, false);
                if (!item.isDirectory)
                {
                    if (File.Exists(destPath))
                    {
                        item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    }
                }
                item.isCompleted = true;
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode)ex.HResult;
                if (ex is OutOfMemoryException) throw; // Unrecoverable exception
            }
        }
    }

    /// <summary>
    /// The memory get has a single item at index 0; its result comes from GetItemAsync and a final
    /// progress report follows.
    /// </summary>
    private async Task MemGetAsync(TransferMemGet transfer, WebDavChannel channel)
    {
        Transfer.Item item = transfer.sourceItems[0];
        await GetItemAsync(transfer, item, transfer.stream, channel);
        SignalProgress(transfer, true);
        transfer.sourceItems[0].isCompleted = true;
    }

    /// <summary>
    /// Uploads a caller buffer to destPath with overwrite forced on.
    /// </summary>
    private async Task MemPutAsync(TransferMemPut transfer, WebDavChannel channel)
    {
        MemoryStream stream = new MemoryStream(transfer.buffer);
        string replyCode = await channel.RequestPutAsync(transfer.destPath, transfer.buffer.Length, true);
        // The body is sent only after an interim 1xx reply. Any other reply, including a final
        // 2xx, is stored as the result and nothing is written.
        if (replyCode[0] != '1')
        {
            transfer.result = FailCodeFromReply(replyCode);
        }
        else
        {
            await PutItemAsync(transfer, transfer.sourceItems[0], transfer.destPath, stream, channel);
        }
        SignalProgress(transfer, true);
        transfer.sourceItems[0].isCompleted = true;
    }

    /// <summary>
    /// Goes to the quick queue; the result is the mapped reply to the make-directory request.
    /// </summary>
    public TransferNewDir NewDir(string path)
    {
        TransferNewDir transfer = new TransferNewDir(path);
        quickQueue.Enqueue(transfer);
        return transfer;
    }

    /// <summary>
    /// Detect mode only checks destinations on the detect loop; any other mode performs the move on
    /// the operation queue.
    /// </summary>
    public TransferMove Move(string[] sourcePaths, string destinationDir, TransferMode mode)
    {
        TransferMove transfer = new TransferMove(sourcePaths, destinationDir, mode);

        if (mode == TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
        {
            detectQueue.Enqueue(transfer);
        }
        else
        {
            operationQueue.Enqueue(transfer);
        }

        return transfer;
    }

    /// <summary>
    /// The result is the mapped reply code; there is no conflict handling here.
    /// </summary>
    private async Task NewDirAsync(TransferNewDir transfer, WebDavChannel channel)
    {
        string replyCode = await channel.RequestMakeDirAsync(transfer.destPath);
        transfer.result = FailCodeFromReply(replyCode);
    }

    /// <summary>
    /// Routed the same way as Copy and Move.
    /// </summary>
    public TransferPut Put(string[] sourcePaths, string destinationDir, TransferMode mode)
    {
        TransferPut transfer = new TransferPut(sourcePaths, destinationDir, mode);

        if (mode == TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
        {
            detectQueue.Enqueue(transfer);
        }
        else
        {
            operationQueue.Enqueue(transfer);
        }

        return transfer;
    }

    /// <summary>
    /// Uploads local files and creates remote directories. Sources are evaluated locally by
    /// transfer.Evaluate, not through the server.
    /// </summary>
    private async Task PutAsync(TransferPut transfer, WebDavChannel channel)
    {
        transfer.Evaluate();

        for (int itemIndex = 0; itemIndex < transfer.sourceItems.Count; itemIndex++)
        {
            Transfer.Item item = transfer.sourceItems[itemIndex];

            try
            {
                string destPath = transfer.DestinationPath(item, true);

                // The temporary TransferNewDir only carries the path; its result is not copied to
                // the item.
                if (item.isDirectory)
                {
                    await NewDirAsync(new TransferNewDir(destPath), channel);
                }
                else
                {
                    // Overwrite is requested only when the transfer allows it and the item has no
                    // earlier failure, so flagged items go through the 412 prompt.
                    string replyCode = await channel.RequestPutAsync(destPath, item.size, transfer.isOverwrite && item.result == CompletionCode.SUCCESS);

                    if (replyCode == "412") // precondition failed
                    {
                        if (await RemoteFileExist(transfer, item, destPath))
                        {
                            if (transfer.result == CompletionCode.FAIL_ABORTED) break;
                            continue;
                        }
                        replyCode = await channel.RequestPutAsync(destPath, item.size, true);
                    }
                    else if (replyCode[0] == '2')
                    {
                        // A final 2xx before any body means the server has already answered for
                        // this item, so it is completed without sending data.
                        item.isCompleted = true;
                        continue;
                    }
                    else if (replyCode[0] != '1')
                    {
                        // Anything other than 412, 1xx or 2xx becomes a protocol error, which is
                        // caught below and stored on the item.
                        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
                    }
                    
                    // Reached after an interim 1xx reply, or after the forced retry that followed
                    // a 412.
                    using (FileStream file = new FileStream(item.path, FileMode.Open, FileAccess.Read))
                    {
                        await PutItemAsync(transfer, item, destPath, file, channel);
                        file.Close();
                    }
                }

                item.isCompleted = true;
            }
            catch (TaskCanceledException)
            {
                item.result = CompletionCode.FAIL_ABORTED;
                throw;
            }
            catch (OutOfMemoryException)
            {
                throw; // Unrecoverable exception
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode)ex.HResult;
            }
        }
        // Sent once after all items, even when the loop broke off on an abort.
        SignalProgress(transfer, true);
    }

    /// <summary>
    /// Streams one item's body to the channel while a parallel task waits for the server's reply.
    /// The loop runs while item.progress is below item.size and item.result is still SUCCESS, so a
    /// failure reply set by the status task stops the upload at the next chunk. Example: a
    /// 20000-byte file read in full 8000-byte chunks is written as 8000, 8000 and 4000 bytes.
    /// </summary>
    private async Task PutItemAsync(TransferResumable transfer, Transfer.Item item, string targetPath, Stream stream, WebDavChannel channel)
    {
        // Linked so that aborting either the whole session or this transfer stops the reads and
        // the pause waits.
        CancellationTokenSource cancel = CancellationTokenSource.CreateLinkedTokenSource(upper.Cancel.Token, transfer.cancel.Token);

        // The reply is thrown at us as soon as WaitPutResponse() has successfully sent the
        // request closing the connection stream. Meaning the rest of the data can be dropped.
        // We must conserve the response until the file is copied to the server before
        // checking the response.
        Task statusTask = Task.Run(async () =>
        {
            try
            {
                string replyCode = await channel.WaitPutResponseAsync();
                item.result = FailCodeFromReply(replyCode);
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode)ex.HResult;
            }
        });

        try
        {
            WorkBuffer buffer = new WorkBuffer(TRANSFER_SIZE);

            while (item.progress < item.size && item.result == CompletionCode.SUCCESS)
            {
                Memory<byte> availableMemory = buffer.AvailableMemory();

                // A read may return fewer bytes than the buffer holds; only readCount is
                // committed, written and counted.
                int readCount = await stream.ReadAsync(availableMemory, cancel.Token);

                buffer.AvailableCommit(readCount);

                await channel.WriteAsync(buffer);

                buffer.Clear();

                // Both totals advance together, so the transfer-wide report and the item's own
                // position stay in step.
                transfer.progress += readCount;
                item.progress += readCount;
                SignalProgress(transfer, false);

                // Pausing takes effect between chunks, after the current one has been written.
                if (transfer.isPaused)
                {
                    await transfer.WaitUnpauseAsync(cancel.Token);
                }
            }
            // The reply is awaited only after the body is sent, so item.result then holds the
            // server's final answer.
            await statusTask;
        }
        catch (TaskCanceledException)
        {
            channel.Close();    // the cut PUT ends: its reply task fails on the closed connection
            await statusTask;
            throw;
        }
        catch (Exception ex)
        {
            // Other failures are recorded on the item without waiting for the status task.
            item.result = (CompletionCode)ex.HResult;
        }
        finally
        {
            cancel.Dispose();
        }
    }

    public TransferMemPut PutFromMem(string path, byte[] buffer)
    {
        TransferMemPut transfer = new TransferMemPut(path, buffer);
        operationQueue.Enqueue(transfer);
        return transfer;
    }

    /// <summary>
    /// The listing request is marked as a directory and goes to the quick queue.
    /// </summary>
    public TransferList QueryList(string path)
    {
        TransferList transfer = new TransferList(path, true) { isDirectory = true };
        quickQueue.Enqueue(transfer);
        return transfer;
    }

    /// <summary>
    /// Checks put, copy or move destinations on the server without transferring anything. Only
    /// files are tested, and an existing one is marked FAIL_FILE_DOES_EXIST.
    /// </summary>
    private async Task RemoteDetectAsync(TransferResumable transfer, WebDavChannel channel)
    {
        if (transfer is TransferPut)
        {
            transfer.Evaluate();
        }
        else
        {
            await EvaluateRemoteTransferSizeAsync(transfer, channel); // copy and move: the sources are remote
        }

        for (int itemIndex = 0; itemIndex < transfer.sourceItems.Count; itemIndex++)
        {
            Transfer.Item item = transfer.sourceItems[itemIndex];

            try
            {
                string destPath = transfer.DestinationPath(item, true);

                if (!item.isDirectory)
                {
                    if (await channel.RequestExistAsync(destPath, false))
                    {
                        item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    }
                }

                item.isCompleted = true;
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode)ex.HResult;
                if (ex is OutOfMemoryException) throw; // Unrecoverable exception
            }
        }
    }

    /// <summary>
    /// Decides what to do with an item whose destination exists: true tells the caller to skip the
    /// item, false to retry with overwrite. An earlier skip-all, or a resumed item with an earlier
    /// failure, is skipped without asking upper.
    /// </summary>
    private async Task<bool> RemoteFileExist(TransferResumable transfer, Transfer.Item item, string destPath)
    {
        if (transfer.isSkip || (transfer.isResuming && item.result != CompletionCode.SUCCESS))
        {
            // Skip all files that exists on the server, and those skipped when the transfer was resumed.
            return true;
        }
        switch (await upper.FileExistsAsync(destPath))
        {
            // Skip-all sets isSkip, so later conflicts in this transfer return true at the top
            // without asking.
            case FileExistsResponse.FILE_EXISTS_SKIP_ALL:
                transfer.isSkip = true;
                item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                return true;

            case FileExistsResponse.FILE_EXISTS_SKIP:
                item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                return true;

            // Abort is signalled through transfer.result; the copy, move, put and get loops check
            // for FAIL_ABORTED and stop.
            case FileExistsResponse.FILE_EXISTS_ABORT:
                item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                transfer.result = CompletionCode.FAIL_ABORTED;
                return true;

            // Overwrite-all sets isOverwrite, so later items ask for overwrite in their first
            // request and avoid the 412 round trip.
            case FileExistsResponse.FILE_EXISTS_OVERWRITE_ALL:
                transfer.isOverwrite = true;
                return false;

            case FileExistsResponse.FILE_EXISTS_OVERWRITE:
                return false;

            // An unrecognised answer skips the item and marks the transfer FAIL_INVALID_ARG.
            default:
                item.result = CompletionCode.FAIL_ABORTED;
                transfer.result = CompletionCode.FAIL_INVALID_ARG;
                return true;
        }
    }

    /// <summary>
    /// Renames always go to the quick queue, whatever the mode.
    /// </summary>
    public TransferRename Rename(string oldPath, string newName, TransferMode mode)
    {
        TransferRename transfer = new TransferRename(oldPath, newName, mode);
        quickQueue.Enqueue(transfer);
        return transfer;
    }

    /// <summary>
    /// Renames a single item; in detect mode it only tests whether destPath exists.
    /// </summary>
    private async Task RenameAsync(TransferRename transfer, WebDavChannel channel)
    {
        Transfer.Item source = transfer.sourceItems[0];
        // Detect mode completes the item and returns without sending a rename.
        if (transfer.isDetectingConflict)
        {
            if (await channel.RequestExistAsync(transfer.destPath, source.isDirectory))
            {
                transfer.result = CompletionCode.FAIL_FILE_DOES_EXIST;
            }
            transfer.sourceItems[0].isCompleted = true;
            return;
        }

        // BUG: Seemingly a nc bug. Do not pre-emptively detect conflict as it will return 404 even
        // if resource exists. DetectConflicts must be reported by the RequestRename command
        // using the HTTP return code 412.
        string replyCode = await channel.RequestRenameAsync(source.path, transfer.destPath, source.isDirectory, transfer.isOverwrite);


        // A 412 means the destination exists; RemoteFileExist decides between a skip and a forced
        // retry.
        if (replyCode == "412") // precondition failed
        {
            if (await RemoteFileExist(transfer, transfer.sourceItems[0], transfer.destPath))
            {
                // A skipped rename returns with its item left uncompleted.
                return;
            }

            replyCode = await channel.RequestRenameAsync(source.path, transfer.destPath, source.isDirectory, true);
        }

        transfer.result = FailCodeFromReply(replyCode);
        transfer.sourceItems[0].isCompleted = true;
    }

    /// <summary>
    /// Lets the transfer reset its state for another run, then requeues it. Renames go to the quick
    /// queue and everything else to the operation queue, where it is performed rather than only
    /// detected.
    /// </summary>
    public TransferResumable Resume(TransferResumable transfer, bool isOverwrite, string[] overwritePaths)
    {
        transfer.Resume(isOverwrite, overwritePaths);

        if (transfer is TransferRename)
        {
            quickQueue.Enqueue(transfer);
        }
        else
        {
            operationQueue.Enqueue(transfer);
        }

        return transfer;
    }

    /// <summary>
    /// The size is ignored; uploads always use TRANSFER_SIZE chunks.
    /// </summary>
    public void SetTransferBufferSize(int bufferSize)
    {
        // no buffer for webdav
    }

    /// <summary>
    /// Throttles progress reports. Example: with the last report at tick 1000, a call at 1200 is
    /// dropped because 200 is not over 250, while one at 1251 is sent. isLast sends regardless, and
    /// every sent report resets the timestamp.
    /// </summary>
    private void SignalProgress(TransferResumable transfer, bool isLast)
    {
        long tick = Environment.TickCount64;
        if (tick - lastTransferProgress > PROGRESS_INTERVAL || isLast)
        {
            upper.SendProgress(transfer, transfer.progress, transfer.size, isLast);
            lastTransferProgress = tick;
        }
    }
}
