/*
 * Runs SCP-style file operations over an SSH session: it sends shell commands to the remote side
 * and uses the scp source/sink protocol to move file data. Public methods build Transfer objects
 * and put them in one of three queues. quickQueue holds listings, renames, new folders and
 * commands; detectQueue holds conflict checks; operationQueue holds copies, moves, deletes and
 * data transfers. DoSessionAsync connects and authenticates, works out whether the remote shell
 * behaves like Unix or like Windows, reads the home folder, then starts one worker loop per queue.
 * Every command quotes its paths through AppendPathToRequest, so serverType must be settled before
 * any worker runs.
 */
using System.Text;
using System.Text.RegularExpressions;
using Daldevel.Protocols.Core;
namespace Daldevel.Protocols.Core;

internal partial class Scp
{
    /// <summary>
    /// Minimum gap in milliseconds between progress reports, compared against
    /// Environment.TickCount64 in SignalProgress.
    /// </summary>
    private const int PROGRESS_INTERVAL = 250;
    /// <summary>
    /// Largest number of bytes PutItemAsync reads from the source stream and writes to the channel
    /// in one step.
    /// </summary>
    private const int PUT_PACKET_SIZE = 1500;

    /// <summary>
    /// Remote working folder found at session start, stored in slash form; on Windows it is
    /// rewritten so that C:\Users\me becomes /C/Users/me.
    /// </summary>
    private string? homeDir;
    /// <summary>
    /// Copied into each TransferList that QueryList creates, so a change only affects listings
    /// requested after it.
    /// </summary>
    private bool isShowHidenFiles;
    /// <summary>
    /// Tick time of the last progress report. It is shared by every transfer, so transfers running
    /// in different worker loops throttle one another.
    /// </summary>
    private long lastTransferProgress;
    /// <summary>
    /// Selects quoting and the command set (cp/mv/rm/ls versus copy/move/del/dir). DoSessionAsync
    /// runs detection only while this equals UNKNOWN.
    /// </summary>
    private ServerType serverType;
    /// <summary>
    /// Optional remote shell taken from REMOTE_CLIENT_SHELL. When it is set, every SshExecute
    /// channel is created with it.
    /// </summary>
    private string? shell;

    /// <summary>
    /// Each queue gets its own worker loop, so a long download on operationQueue does not hold up a
    /// listing on quickQueue.
    /// </summary>
    private readonly AsyncFifo<Transfer> detectQueue = new();
    private readonly AsyncFifo<Transfer> operationQueue = new();
    private readonly AsyncFifo<Transfer> quickQueue = new();
    private readonly Upper upper;

    public Scp(Upper upper)
    {
        this.upper = upper;
    }

    /// <summary>
    /// A null transfer cancels the session-wide token, which stops every worker loop's dequeue. A
    /// specific transfer only trips its own token, which the data loops poll between chunks.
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

    /// <summary>
    /// Unix paths are wrapped in single quotes, and each embedded quote becomes '\'' (close,
    /// escaped quote, reopen); for example, it's becomes 'it'\''s'. Windows paths must be in
    /// /X/rest form: /C/Users/a b becomes "C:\Users\a b", and double quotes inside the path are
    /// dropped because cmd has no escape for them.
    /// </summary>
    private void AppendPathToRequest(WorkBuffer request, string path)
    {
        if (serverType == ServerType.UNIX)
        {
            request.AppendByte((byte)'\'');
            request.AppendUtf8(path.Replace("'", "'\\''"));
            request.AppendByte((byte)'\'');
        }
        else
        {
            request.AppendByte((byte)'"');
            request.AppendUtf8($"{path[1]}:{path[2..].Replace('/', '\\').Replace("\"", string.Empty)}");
            request.AppendByte((byte)'"');
        }
    }

    /// <summary>
    /// Fire-and-forget: the session runs on the thread pool. Its outcome reaches the caller only
    /// through sshRequested, SendResult and the upper callbacks.
    /// </summary>
    public void Connect(AsyncFifo<object?>? sshRequested)
    {
        _ = Task.Run(() =>
        {
            _ = DoSessionAsync(sshRequested);
        });
    }

    /// <summary>
    /// Conflict-detection requests go to the detect worker, which only checks destinations. Every
    /// other mode does the real copy on the operation worker.
    /// </summary>
    public TransferCopy Copy(string[] sourcePaths, string destinationDir, TransferMode mode)
    {
        var tr = new TransferCopy(sourcePaths, destinationDir, mode);

        if (mode == TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
        {
            detectQueue.Enqueue(tr);
        }
        else
        {
            operationQueue.Enqueue(tr);
        }

        return tr;
    }

    /// <summary>
    /// Expands folders into their contents first, then handles items in list order, so a folder is
    /// created before the files added after it. Each item's failure is stored on the item and the
    /// loop carries on. Only OutOfMemoryException escapes.
    /// </summary>
    private async Task CopyMoveAsync(TransferResumable transfer, SshExecute channel)
    {
        await EvaluateRemoteTransferSizeAsync(transfer, channel);

        for (var itemIndex = 0; itemIndex < transfer.sourceItems.Count; itemIndex++)
        {
            var item = transfer.sourceItems[itemIndex];

            try
            {
                var destPath = transfer.DestinationPath(item, true);

                if (item.isDirectory)
                {
                    await NewDirAsync(new TransferNewDir(destPath), channel);
                }
                else
                {
                    // A true result means the item is skipped. If the user chose abort, the whole
                    // copy stops instead of only skipping.
                    if (await RemoteFileExistAsync(transfer, item, destPath, channel))
                    {
                        if (transfer.result == CompletionCode.FAIL_ABORTED) return;
                        continue;
                    }

                    await CopyMoveItemAsync(transfer, item, destPath, channel);
                }

                item.isCompleted = true;
            }
            catch (Exception ex)
            {
                // The exception's HResult is reused as a CompletionCode, so a FailException's code
                // is kept as it was thrown.
                item.result = (CompletionCode)ex.HResult;
                if (ex is OutOfMemoryException)
                {
                    throw;
                }
            }
        }

        // For a move, files were already moved by mv/move, leaving the source folders empty.
        // Walking backwards removes folders added later (deeper ones) before their parents. rmdir
        // failures are ignored, so a folder that still has contents just stays.
        if (transfer is TransferMove)
        {
            for (var itemIndex = transfer.sourceItems.Count - 1; itemIndex >= 0; itemIndex--)
            {
                var item = transfer.sourceItems[itemIndex];
                if (item.isDirectory)
                {
                    try
                    {
                        var request = new WorkBuffer(100);
                        request.Append("rmdir "u8);
                        AppendPathToRequest(request, item.path);
                        await channel.ExecuteCommandAsync(request);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }

    /// <summary>
    /// Both branches add a T/F echo so that GetResultCharFromReply can read success from the reply
    /// text. On Unix the quotes around T and F are removed by the shell before printing.
    /// </summary>
    private async Task CopyMoveItemAsync(TransferResumable transfer, Transfer.Item item, string destPath,
        SshExecute channel)
    {
        var request = new WorkBuffer(100);

        if (serverType == ServerType.UNIX)
        {
            request.Append(transfer is TransferCopy ? "cp "u8 : "mv "u8);
            AppendPathToRequest(request, item.path);
            request.Append(" "u8);
            AppendPathToRequest(request, destPath);
            request.Append(" && echo \"T\" || echo \"F\""u8);
        }
        else
        {
            request.Append(transfer is TransferCopy ? "copy "u8 : "move "u8);
            AppendPathToRequest(request, item.path);
            request.Append(" "u8);
            AppendPathToRequest(request, destPath);
            request.Append(" && echo T || echo F"u8);
        }

        await channel.ExecuteCommandAsync(request);

        if (!channel.GetResultCharFromReply())
        {
            item.result = CompletionCode.FAIL;
        }
    }

    /// <summary>
    /// Deletes always run on the operation worker because the paths may first need expanding into
    /// their full folder tree.
    /// </summary>
    public TransferDelete Delete(string[] paths)
    {
        var tr = new TransferDelete(paths);

        operationQueue.Enqueue(tr);

        return tr;
    }

    /// <summary>
    /// Goes from the end of the expanded list, so files and subfolders added during expansion are
    /// removed before the folder that held them, which lets rmdir succeed on a folder that has just
    /// been emptied.
    /// </summary>
    private async Task DeleteAsync(TransferDelete transfer, SshExecute channel)
    {
        await EvaluateRemoteTransferSizeAsync(transfer, channel);

        for (var itemIndex = transfer.sourceItems.Count - 1; itemIndex >= 0; itemIndex--)
        {
            var item = transfer.sourceItems[itemIndex];

            try
            {
                await DeleteItemAsync(item, channel);

                item.isCompleted = true;
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode)ex.HResult;
                if (ex is OutOfMemoryException)
                {
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Folders use rmdir on both server types, files use rm or del. Any false reply is recorded as
    /// FAIL_PATH_DOES_NOT_EXIST, whatever the real cause was.
    /// </summary>
    private async Task DeleteItemAsync(Transfer.Item item, SshExecute channel)
    {
        var request = new WorkBuffer(100);

        if (item.isDirectory)
        {
            request.Append("rmdir "u8);
        }
        else
        {
            if (serverType == ServerType.UNIX)
            {
                request.Append("rm "u8);
            }
            else
            {
                request.Append("del "u8);
            }
        }

        AppendPathToRequest(request, item.path);

        if (serverType == ServerType.UNIX)
        {
            request.Append(" && echo \"T\" || echo \"F\""u8);
        }
        else
        {
            request.Append(" && echo T || echo F"u8);
        }

        await channel.ExecuteCommandAsync(request);

        if (!channel.GetResultCharFromReply())
        {
            item.result = CompletionCode.FAIL_PATH_DOES_NOT_EXIST;
        }
    }

    /// <summary>
    /// The echo argument is written so each shell prints it differently. A POSIX shell joins the
    /// quoted parts into autodetect. cmd prints the quotes literally, giving "auto""detect". A
    /// shell that reads a doubled quote as an escaped quote prints auto"detect. The two quoted
    /// forms mean Windows; anything else is treated as Unix.
    /// </summary>
    private async Task DetectServer(Ssh ssh, SshExecute channel)
    {
        if (upper.VerboseLevel > 1)
        {
            upper.LogVerbose($"Detecting server");
        }

        var request = new WorkBuffer(100);
        request.Append("echo \"auto\"\"detect\""u8);
        var reply = await channel.ExecuteCommandAsync(request);

        if (reply.Span.IndexOf("\"auto\"\"detect\""u8) >= 0)
        {
            serverType = ServerType.WINDOWS;
        }
        else if (reply.Span.IndexOf("auto\"detect"u8) >= 0)
        {
            serverType = ServerType.WINDOWS;
        }
        else
        {
            serverType = ServerType.UNIX;
        }
    }

    /// <summary>
    /// A bare Transfer matches none of the typed cases in the worker switches, so it reaches the
    /// default branch and ends each loop. This is how the workers are told to stop.
    /// </summary>
    public void Disconnect()
    {
        quickQueue.Enqueue(new Transfer());
        operationQueue.Enqueue(new Transfer());
        detectQueue.Enqueue(new Transfer());
    }

    /// <summary>
    /// Uses its own SshExecute channel, so detect commands do not mix with the operation worker's
    /// output. Each result, success or failure, is reported through TransferCompleted.
    /// </summary>
    private async Task DoDetectAsync(Ssh ssh)
    {
        var channel = shell == null ? new SshExecute(ssh, upper) : new SshExecute(ssh, upper, shell);

        while (true)
        {
            // The dequeue is outside the try, so an exception from it, such as cancellation of the
            // session token, ends the loop instead of being reported against a transfer.
            var transfer = await detectQueue.DequeueAsync(upper.Cancel.Token);
            try
            {
                switch (transfer)
                {
                    case TransferGet d:
                        await LocalDetectAsync(d, channel);
                        break;

                    case TransferPut:
                    case TransferCopy:
                    case TransferMove:
                        // Put, copy and move all check the remote destination, so they share
                        // RemoteDetectAsync; a get checks the local disk instead.
                        await RemoteDetectAsync((TransferResumable)transfer, channel);
                        break;

                    case null:
                        break;

                    // A bare Transfer (the stop marker) returns here, skipping TransferCompleted
                    // for it.
                    default:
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
    /// Runs long operations one at a time on a dedicated channel. An exception inside an operation
    /// becomes the transfer's result, and the loop moves on to the next queued item.
    /// </summary>
    private async Task DoOperationAsync(Ssh ssh)
    {
        var channel = shell == null ? new SshExecute(ssh, upper) : new SshExecute(ssh, upper, shell);

        while (true)
        {
            var transfer = await operationQueue.DequeueAsync(upper.Cancel.Token);
            try
            {
                switch (transfer)
                {
                    case TransferDelete d:
                        await DeleteAsync(d, channel);
                        break;

                    case TransferGet d:
                        await GetAsync(d, channel);
                        break;

                    case TransferPut d:
                        await PutAsync(d, channel);
                        break;

                    case TransferCopy d:
                        await CopyMoveAsync(d, channel);
                        break;

                    case TransferMove d:
                        await CopyMoveAsync(d, channel);
                        break;

                    case TransferMemGet d:
                        await MemGetAsync(d, channel);
                        break;

                    case TransferMemPut d:
                        await MemPutAsync(d, channel);
                        break;

                    case null:
                        break;

                    default:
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
    /// Uses the channel that was already used for detection and the home folder, since quick
    /// requests are short commands that finish before the next one starts.
    /// </summary>
    private async Task DoQuickAsync(SshExecute channel)
    {
        while (true)
        {
            var transfer = await quickQueue.DequeueAsync(upper.Cancel.Token);
            try
            {
                switch (transfer)
                {
                    case TransferList d:
                        await ListAsync(d, channel);
                        break;

                    case TransferRename d:
                        await RenameAsync(d, channel);
                        break;

                    case TransferNewDir d:
                        await NewDirAsync(d, channel);
                        break;

                    case TransferCommand d:
                        // Runs the caller's raw command line with optional input, and returns the
                        // whole reply decoded as UTF-8 text.
                        var reply = await channel.ExecuteCommandAsync(d.command, d.input);
                        d.reply = Encoding.UTF8.GetString(reply.Span);
                        break;

                    case null:
                        break;

                    default:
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

#pragma warning disable S3776
    /// <summary>
    /// The order matters. Open the socket, run the SSH handshake and authentication, start the
    /// process and ping loops, pass the Ssh to a waiting caller, fix the server type, read the home
    /// folder, then start the workers. Each step depends on the ones before it. Any exception skips
    /// the rest and is reported through SendResult; the disconnect and cancel calls at the end run
    /// either way.
    /// </summary>
    protected async Task DoSessionAsync(AsyncFifo<object?>? sshRequested)
    {
        try
        {
            if (upper.VerboseLevel > 0)
            {
                upper.LogVerbose($"Starting SCP, verbose level: {upper.VerboseLevel}");
            }

            shell = upper.String(Argument.REMOTE_CLIENT_SHELL);
            var connection = Ssh.GetConnection(upper);

            var host = upper.String(Argument.HOST);
            if (host == null)
            {
                upper.LogMessage("No host provided");
                throw new FailException(CompletionCode.FAIL_ABORTED);
            }
            var port = (int)upper.Value(Argument.PORT);
            var available = (NetworkFamilyHint)(int) upper.Value(Argument.NETWORK_FAMILY_HINT);
            if (upper.VerboseLevel > 0)
            {
                upper.LogVerbose($"Connecting to: {host}:{port} ({available})");
            }

            var proxyHost = upper.String(Argument.PROXY_HOST);
            if (proxyHost == null)
            {
                upper.LogMessage("No host provided");
                throw new FailException(CompletionCode.FAIL_ABORTED);
            }

            // The TCP connection is opened to the proxy host value, while Ssh below receives the
            // host value for the protocol level.
            await connection.ConnectAsync(proxyHost, port, available, upper.Cancel.Token);

            var ssh = new Ssh(host, port, connection.Stream!, upper);
            await ssh.ConnectAsync();

            await ssh.AuthenticateUserAsync(SshTransport.Main);

            ssh.StartProcessLoop();

            ssh.StartPingLoop();

            if (sshRequested != null)
            {
                sshRequested.Enqueue(ssh);
                // Cleared so that a later failure does not enqueue an exception for a caller who
                // has already received the Ssh.
                sshRequested = null;
            }

            var channel = shell == null ? new SshExecute(ssh, upper) : new SshExecute(ssh, upper, shell);

            if (serverType == ServerType.UNKNOWN)
            {
                await DetectServer(ssh, channel);
            }

            await GetHomeDirAsync(channel);

            var quickTask = DoQuickAsync(channel);
            var detectTask = DoDetectAsync(ssh);
            var operationTask = DoOperationAsync(ssh);

            upper.Connected();

            // Waits for either all three workers to stop or the SSH process loop to end. Awaiting
            // the finished task rethrows its exception, which sends it to the catch below.
            var sftpTasks = Task.WhenAll([quickTask, detectTask, operationTask]);
            var sshTask = ssh.GetProcessLoopTask();
            var completedTask = await Task.WhenAny(sftpTasks, sshTask);
            await completedTask;
            // If the SSH link ended first, the workers are still blocked on their queues. Stop
            // markers wake them so they can exit before the leftovers are drained.
            if (completedTask == sshTask)
            {
                quickQueue.Enqueue(new Transfer());
                detectQueue.Enqueue(new Transfer());
                operationQueue.Enqueue(new Transfer());
                await sftpTasks;
            }

            // Requests still queued at shutdown are never run. Each is reported as completed with
            // whatever result it already holds, so callers waiting on them are released.
            foreach (var transfer in quickQueue.DequeAll())
            {
                upper.TransferCompleted(transfer);
            }

            foreach (var transfer in detectQueue.DequeAll())
            {
                upper.TransferCompleted(transfer);
            }

            foreach (var transfer in operationQueue.DequeAll())
            {
                upper.TransferCompleted(transfer);
            }
        }
        catch (Exception ex)
        {
            if (sshRequested != null)
            {
                sshRequested.Enqueue(ex);
            }

            upper.SendResult(ex);
        }

        // Graceful is tripped first, then the hard token fires after 500 ms, which gives shutdown
        // code that watches Graceful time to finish.
        upper.Disconnected();
        upper.Graceful.Cancel();
        upper.Cancel.CancelAfter(500);
    }
#pragma warning restore S3776

    /// <summary>
    /// A resumed transfer keeps its earlier item list and total. Otherwise, items with no known
    /// size are resolved. The while loop re-reads Count on each pass, so folder contents appended
    /// here are themselves visited later. For example, [/a] with /a holding x (10 bytes) and folder
    /// b grows to [/a, /a/x, /a/b], and /a/b is then expanded in turn.
    /// </summary>
    private async Task EvaluateRemoteTransferSizeAsync(TransferResumable transfer, SshExecute channel)
    {
        if (transfer.isResuming)
        {
            return;
        }

        // One list transfer is reused for every folder and pointed at each new path with SetPath.
        var transferList = new TransferList(string.Empty);
        var itemIndex = 0;
        while (itemIndex < transfer.sourceItems.Count)
        {
            var item = transfer.sourceItems[itemIndex];
            if (item.size <= 0)
            {
                if (await GetRemoteFileTypeAsync(item.path, channel) == FileType.DIR)
                {
                    item.isDirectory = true;
                    transferList.SetPath(item.path, item.isDirectory);
                    await ListAsync(transferList, channel);
                    for (var listIndex = 0; listIndex < transferList.listItems.Count; listIndex++)
                    {
                        var listItem = transferList.listItems[listIndex];
                        // Skips ., .. and names with separators, so each new path is exactly one
                        // level below its parent and the expansion cannot loop back up.
                        if (!IsPlainEntryName(listItem.FileName))
                        {
                            continue;
                        }

                        var newItem = new Transfer.Item
                        {
                            nameIndex = item.nameIndex,
                            path = item.path + '/' + listItem.FileName,
                            isDirectory = listItem.IsDirectory
                        };

                        // Folder entries keep size 0, so the outer loop later sees them as
                        // unresolved and lists them as well.
                        if (!listItem.IsDirectory)
                        {
                            newItem.size = listItem.Size;
                        }

                        transfer.sourceItems.Add(newItem);
                    }
                }
                else
                {
                    item.isDirectory = false;
                    item.size = await GetRemoteFileSizeAsync(item.path, channel);
                }
            }

            itemIndex++;
        }

        // Do not sum-up the folders that were detected for the express purpose of listing.
        for (var sizeIndex = 0; sizeIndex < transfer.sourceItems.Count; sizeIndex++)
        {
            var item = transfer.sourceItems[sizeIndex];
            if (!item.isDirectory)
            {
                transfer.size += item.size;
            }
        }
    }

    /// <summary>
    /// True only for a non-empty name other than . or .. that contains neither /, nor the local
    /// directory separator, nor the alternate separator.
    /// </summary>
    private static bool IsPlainEntryName(string? name)
    {
        return !string.IsNullOrEmpty(name) && name != "." && name != ".."
            && name.IndexOf('/') < 0
            && name.IndexOf(Path.DirectorySeparatorChar) < 0
            && name.IndexOf(Path.AltDirectorySeparatorChar) < 0;
    }

    /// <summary>
    /// Commands share the quick worker's single channel, so they run in order with listings and
    /// renames.
    /// </summary>
    public TransferCommand Execute(string command, string? input, bool isSensitive)
    {
        var tr = new TransferCommand(command, input, isSensitive);

        quickQueue.Enqueue(tr);

        return tr;
    }

    /// <summary>
    /// GET_TO_FILE uses the two-argument constructor, which GetAsync treats as download to one
    /// named file (isDownloadToFile). Conflict detection goes to the detect worker and flags the
    /// transfer so its later handling knows it was only a check.
    /// </summary>
    public TransferGet Get(string[] sourcePaths, string? destinationDir, TransferMode mode)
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
    /// Runs the same expansion as for remote operations, then mirrors folders locally and streams
    /// each file. The cancel check comes before each item, so a stop leaves later items not
    /// completed. A final progress report always goes out, even after a break.
    /// </summary>
    private async Task GetAsync(TransferGet transfer, SshExecute channel)
    {
        await EvaluateRemoteTransferSizeAsync(transfer, channel);

        for (var itemIndex = 0; itemIndex < transfer.sourceItems.Count; itemIndex++)
        {
            if (transfer.cancel.IsCancellationRequested)
            {
                break;
            }

            var item = transfer.sourceItems[itemIndex];;
            // When downloading to a single named file, every item is written to that same
            // destPath.
            var destPath = transfer.isDownloadToFile ? transfer.destPath! : transfer.DestinationPath(item, false);

            if (item.isDirectory)
            {
                _ = Directory.CreateDirectory(destPath);
            }
            else
            {
                // A null stream is handled as an existing file that was not overwritten. The user
                // is asked through LocalFileExist, and on overwrite the file is created again with
                // overwrite forced on.
                var file = Helper.FileNew(destPath, transfer.isOverwrite);
                if (file == null)
                {
                    if (await transfer.LocalFileExist(item, destPath, upper))
                    {
                        if (transfer.result == CompletionCode.FAIL_ABORTED) break;
                        continue;
                    }

                    file = Helper.FileNew(destPath, true);
                    if (file == null)
                    {
                        throw new FailException(CompletionCode.FAIL);
                    }
                }

                using FileStream openFile = file;
                await GetItemAsync(transfer, item, file, channel);
                file.Close();
            }

            item.isCompleted = true;
        }

        SignalProgress(transfer, true);
    }

    /// <summary>
    /// Receives one file in scp source mode (-f). It sends a zero byte to start, reads a
    /// C&lt;mode&gt; &lt;size&gt; &lt;name&gt; header line, acknowledges it, copies exactly size
    /// bytes, reads the one-byte end status and acknowledges again. Protocol failures set
    /// item.result and return without throwing. The channel is always closed in the finally block.
    /// </summary>
    private async Task GetItemAsync(TransferResumable transfer, Transfer.Item item, Stream stream, SshExecute channel)
    {
        var request = new WorkBuffer(100);
        // -f: Source mode
        request.Append("scp -f "u8);
        AppendPathToRequest(request, item.path);

        try
        {
            await channel.RunCommandAsync(request, null, upper.Cancel);

            // Send Ack
            await channel.WriteAsync(new byte[1] { 0 });

            ReadOnlyMemory<byte> message;
            int messageIndex;
            // Reads until a full header line is present. Output stays buffered until
            // AckCommandOutput, so each read presumably sees the accumulated bytes.
            do
            {
                message = await channel.ReadCommandOutputAsync(int.MaxValue);
                if (message.IsEmpty)
                {
                    item.result = CompletionCode.FAIL;
                    return;
                }

                messageIndex = message.Span.IndexOf((byte)'\n');
            }
            while (messageIndex < 0);

            var messageSpan = message.Span;
            // Any first byte other than C is handed to ProcessErrorMessage, which logs warning (1)
            // or error (2) text before the item is failed.
            if (messageSpan[0] != (byte)'C')
            {
                ProcessErrorMessage(message.Span);
                item.result = CompletionCode.FAIL;
                return;
            }
            // https://stackoverflow.com/questions/13736074/scp-with-file-mode/14788059#14788059
            var m = Regex.Match(Encoding.UTF8.GetString(message.Span[..messageIndex]), @"^C(\d{4}) (\d+) (.+)$");
            if (!m.Success)
            {
                item.result = CompletionCode.FAIL;
                return;
            }

            var incomingSize = long.Parse(m.Groups[2].Value);

            channel.AckCommandOutput(messageIndex + 1); // Discard header line

            // Send Ack
            await channel.WriteAsync(new byte[1] { 0 });

            do
            {
                if (transfer.cancel.IsCancellationRequested)
                {
                    item.result = CompletionCode.FAIL_ABORTED;
                    break;
                }

                var mem = await channel.ReadCommandOutputAsync(int.MaxValue);
                if (mem.IsEmpty)
                {
                    item.result = CompletionCode.FAIL;
                    return;
                }

                // The status byte that follows the data can arrive in the same read. Anything past
                // the advertised size is trimmed off. For example, with size 1000, progress 900
                // and a 200-byte read, the end becomes 200 - (1100 - 1000) = 100 bytes, so only
                // 100 are written and acknowledged.
                if (item.progress + mem.Length > incomingSize)
                {
                    mem = mem[..(mem.Length - (int)((item.progress + mem.Length) - incomingSize))];
                }

                await stream.WriteAsync(mem);
                // Only the written bytes are acknowledged, so a trimmed trailing status byte stays
                // buffered for the end-of-file read below.
                channel.AckCommandOutput(mem.Length);
                transfer.progress += mem.Length;
                item.progress += mem.Length;

                SignalProgress(transfer, false);
            } while (item.progress < incomingSize);

            // Wait for end
            // https://en.wikipedia.org/wiki/Secure_copy_protocol
            message = await channel.ReadCommandOutputAsync(1);
            if (message.IsEmpty)
            {
                item.result = CompletionCode.FAIL;
                return;
            }

            // Send Ack
            await channel.WriteAsync(new byte[1] { 0 });
        }
        catch (TaskCanceledException)
        {
            item.result = CompletionCode.FAIL_ABORTED;
        }
        finally
        {
            await channel.CloseAsync();
        }
    }

    /// <summary>
    /// Returns an empty string until GetHomeDirAsync has completed.
    /// </summary>
    public string GetHomeDir()
    {
        return homeDir ?? string.Empty;
    }

    /// <summary>
    /// pwd on Unix or a bare cd on Windows prints the current folder. Only the first line is kept:
    /// the scan stops at CR, LF or NUL. For example, C:\Users\me\r\n gives C:\Users\me, which is
    /// stored as /C/Users/me.
    /// </summary>
    public async Task GetHomeDirAsync(SshExecute channel)
    {
        var request = new WorkBuffer(100);
        if (serverType == ServerType.UNIX)
        {
            request.Append("pwd"u8);
        }
        else
        {
            request.Append("cd"u8);
        }

        var reply = await channel.ExecuteCommandAsync(request);
        int replyLength;
        for (replyLength = 0; replyLength < reply.Length; replyLength++)
        {
            if (reply.Span[replyLength] == '\r' || reply.Span[replyLength] == '\n' || reply.Span[replyLength] == 0)
            {
                break;
            }
        }

        var home = Encoding.UTF8.GetString(reply.Span[..replyLength]);
        if (serverType == ServerType.UNIX)
        {
            homeDir = home;
        }
        else
        {
            homeDir = $"/{home[0]}{home[2..].Replace('\\', '/')}";
        }
    }

    /// <summary>
    /// Lists the single path and takes the size of the first entry ListParser can parse. 0 is
    /// returned when nothing parses. /-c asks dir for sizes without thousands separators so they
    /// parse as plain numbers.
    /// </summary>
    private async Task<long> GetRemoteFileSizeAsync(string path, SshExecute channel)
    {
        var request = new WorkBuffer(100);
        if (serverType == ServerType.UNIX)
        {
            request.Append("ls -al "u8);
            AppendPathToRequest(request, path);
        }
        else
        {
            request.Append("dir /-c  "u8);
            AppendPathToRequest(request, path);
        }

        var reply = await channel.ExecuteCommandAsync(request);

        var item = ListParser.ParseListItem(reply.Span);
        return item?.Size ?? 0;
    }

    /// <summary>
    /// Both branches print 0 for missing, 1 for a file and 2 for a folder. Only the first byte of
    /// the reply is examined, and anything other than 1 or 2 counts as not found.
    /// </summary>
    private async Task<FileType> GetRemoteFileTypeAsync(string path, SshExecute channel)
    {
        var request = new WorkBuffer(100);
        if (serverType == ServerType.UNIX)
        {
            // The quoted path is assigned to a shell variable so that the test expressions can
            // reference it through "$path".
            request.Append("path="u8);
            AppendPathToRequest(request, path);
            request.Append("; if [ -e \"$path\" ]; then if [ -d \"$path\" ]; then echo 2; else echo 1; fi; else echo 0; fi"u8);
        }
        else
        {
            request.Append("cmd /C \""u8);
            request.Append("IF EXIST \\"u8);
            AppendPathToRequest(request, path + '\\');
            request.Append(" (IF EXIST \\"u8);
            AppendPathToRequest(request, path + @"\*\");
            request.Append(" (echo 2) ELSE (echo 1)) ELSE (echo 0)\""u8);
        }

        var reply = await channel.ExecuteCommandAsync(request);
        if (reply.Span[0] == '1')
        {
            return FileType.FILE;
        }
        if (reply.Span[0] == '2')
        {
            return FileType.DIR;
        }
        return FileType.NOT_FOUND;
    }

    /// <summary>
    /// The download goes into a MemoryStream over the caller's buffer, so its capacity is fixed at
    /// the buffer's length.
    /// </summary>
    public TransferMemGet GetToMem(byte[] buffer, string path)
    {
        var tr = new TransferMemGet(new MemoryStream(buffer), path);

        operationQueue.Enqueue(tr);

        return tr;
    }

    /// <summary>
    /// Output is parsed by ListParser into transfer.listItems. On Windows the path / has no real
    /// folder, so the drive letters from wmic are turned into the root entries instead.
    /// </summary>
    private async Task ListAsync(TransferList transfer, SshExecute channel)
    {
        var request = new WorkBuffer(100);
        if (serverType == ServerType.UNIX)
        {
            request.Append("ls -l "u8);
            if (transfer.isShowHidden)
            {
                // -a makes ls include dot-files; /a does the same for hidden entries in dir.
                request.Append("-a "u8);
            }
        }
        else
        {
            if (transfer.destPath == "/")
            {
                request.Append("wmic logicaldisk get name"u8);
                var result = await channel.ExecuteCommandAsync(request);
                GetWindowsRootItems(result.Span, transfer);
                return;
            }

            request.Append("dir /-C "u8);
            if (transfer.isShowHidden)
            {
                request.Append("/a "u8);
            }
        }

        AppendPathToRequest(request, transfer.destPath);
        var reply = await channel.ExecuteCommandAsync(request);
        ListParser.GetListItems(reply.Span, transfer.listItems);
    }

    /// <summary>
    /// Only marks files whose local destination already exists as FAIL_FILE_DOES_EXIST. Nothing is
    /// downloaded, and folders are never flagged.
    /// </summary>
    private async Task LocalDetectAsync(TransferGet transfer, SshExecute channel)
    {
        await EvaluateRemoteTransferSizeAsync(transfer, channel);

        for (var itemIndex = 0; itemIndex < transfer.sourceItems.Count; itemIndex++)
        {
            var item = transfer.sourceItems[itemIndex];
            try
            {
                var destPath = transfer.DestinationPath(item, false);
                if (!item.isDirectory && File.Exists(destPath))
                {
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                }

                item.isCompleted = true;
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode)ex.HResult;
                if (ex is OutOfMemoryException)
                {
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Builds a command that ends its output with T when the path exists and F otherwise, for
    /// ParseFileExistsReply to read.
    /// </summary>
    private WorkBuffer MakeFileExistsRequest(string remotePath)
    {
        var request = new WorkBuffer(100);

        if (serverType == ServerType.UNIX)
        {
            request.Append("ls "u8);
            AppendPathToRequest(request, remotePath);
            request.Append(" && echo \"T\" || echo \"F\""u8);
        }
        else
        {
            request.Append("if exist "u8);
            AppendPathToRequest(request, remotePath);
            request.Append(" (echo T) else (echo F)"u8);
        }

        return request;
    }

    /// <summary>
    /// Memory transfers carry exactly one item, at index 0.
    /// </summary>
    private async Task MemGetAsync(TransferMemGet transfer, SshExecute channel)
    {
        await GetItemAsync(transfer, transfer.sourceItems[0], transfer.stream, channel);
        SignalProgress(transfer, true);
        transfer.sourceItems[0].isCompleted = true;
    }

    private async Task MemPutAsync(TransferMemPut transfer, SshExecute channel)
    {
        var stream = new MemoryStream(transfer.buffer);
        await PutItemAsync(transfer, transfer.sourceItems[0], transfer.destPath, stream, channel);
        SignalProgress(transfer, true);
        transfer.sourceItems[0].isCompleted = true;
    }

    public TransferMove Move(string[] sourcePaths, string destinationDir, TransferMode mode)
    {
        var tr = new TransferMove(sourcePaths, destinationDir, mode);

        if (mode == TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
        {
            detectQueue.Enqueue(tr);
        }
        else
        {
            operationQueue.Enqueue(tr);
        }

        return tr;
    }

    public TransferNewDir NewDir(string path)
    {
        var tr = new TransferNewDir(path);

        quickQueue.Enqueue(tr);

        return tr;
    }

    /// <summary>
    /// The mkdir reply is not examined, so an existing folder or a failed mkdir does not stop the
    /// copy or put that called it.
    /// </summary>
    private async Task NewDirAsync(TransferNewDir transfer, SshExecute channel)
    {
        var request = new WorkBuffer(100);
        request.Append("mkdir "u8);
        AppendPathToRequest(request, transfer.destPath);
        await channel.ExecuteCommandAsync(request);
    }

    /// <summary>
    /// Skips trailing CR and LF, then checks whether the last remaining byte is T. For example,
    /// F\r\n gives false and T\n gives true. An empty reply gives false. The scan stops at index 0,
    /// so a reply made only of line breaks is judged on its first byte.
    /// </summary>
    private static bool ParseFileExistsReply(ReadOnlySpan<byte> p)
    {
        if (p.Length > 0)
        {
            int index;
            for (index = p.Length - 1; index > 0; index--)
            {
                if (p[index] != (byte)'\n' && p[index] != (byte)'\r')
                {
                    break;
                }
            }

            if (p[index] == (byte)'T')
            {
                return true;
            }
        }

        return false;
    }

    public void PauseTransfer(TransferResumable transfer)  // Not used for SCP
    {
    }

    /// <summary>
    /// Returns how many bytes the message uses: 0 when there is no data or an incomplete
    /// warning/error line, 1 for a zero status byte, the length up to and including the newline for
    /// a status 1 or 2 line, and the whole length for any other first byte. For example,
    /// [1,b,a,d,\n] logs SCP warning: bad and returns 5.
    /// </summary>
    private int ProcessErrorMessage(ReadOnlySpan<byte> data)
    {
        if (data.Length == 0)
        {
            return 0;
        }

        if (data[0] == 0) // HCT SCP protocol-end marker
        {
            return 1;
        }

        if (data[0] == 1 || data[0] == 2) // Warn or epic fail
        {
            for (var index = 1; index < data.Length; index++)
            {
                if (data[index] == (byte)'\n')
                {
                    upper.LogMessage(
                        $"SCP {(data[0] == 1 ? "warning" : "error")}: {Encoding.UTF8.GetString(data.Slice(1, index - 1))}");
                    return index + 1;
                }
            }

            return 0;
        }

        upper.LogMessage($"Unexpected response: {data[0]}");
        return data.Length;
    }

    /// <summary>
    /// Same routing as Copy: conflict checks go to the detect worker and real uploads to the
    /// operation worker.
    /// </summary>
    public TransferPut Put(string[] sourcePaths, string destinationDir, TransferMode mode)
    {
        var tr = new TransferPut(sourcePaths, destinationDir, mode);

        if (mode == TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
        {
            detectQueue.Enqueue(tr);
        }
        else
        {
            operationQueue.Enqueue(tr);
        }

        return tr;
    }

    /// <summary>
    /// transfer.Evaluate builds the local item list before the loop. Remote folders are created in
    /// list order before their files, and each local file is opened read-only only for the time of
    /// its upload.
    /// </summary>
    private async Task PutAsync(TransferPut transfer, SshExecute channel)
    {
        transfer.Evaluate();

        for (var itemIndex = 0; itemIndex < transfer.sourceItems.Count; itemIndex++)
        {
            if (transfer.cancel.IsCancellationRequested)
            {
                break;
            }

            var item = transfer.sourceItems[itemIndex];;
            var destPath = transfer.DestinationPath(item, true);

            if (item.isDirectory)
            {
                await NewDirAsync(new(destPath), channel);
            }
            else
            {
                if (await RemoteFileExistAsync(transfer, item, destPath, channel))
                {
                    if (transfer.result == CompletionCode.FAIL_ABORTED) break;
                    continue;
                }

                using var file = new FileStream(item.path, FileMode.Open, FileAccess.Read);
                await PutItemAsync(transfer, item, destPath, file, channel);
                file.Close();
            }

            item.isCompleted = true;
        }

        SignalProgress(transfer, true);
    }

    /// <summary>
    /// Sends one file in scp sink mode (-t). The command targets the destination folder, and the
    /// file name travels in the C header. The sequence is: read a zero ack, send C0666 &lt;size&gt;
    /// &lt;name&gt;, read a zero ack, send the data, send a zero byte, read the status, then send
    /// E. The finally block closes the channel in every case.
    /// </summary>
    private async Task PutItemAsync(TransferResumable transfer, Transfer.Item item, string targetPath, Stream stream, SshExecute channel)
    {
        var (dest, name) = targetPath.SplitLastComponent(true);

        var request = new WorkBuffer(100);

        // -t: Sink mode
        request.Append("scp -t "u8);
        AppendPathToRequest(request, dest);

        try
        {
            await channel.RunCommandAsync(request, null, upper.Cancel);

            var message = await channel.ReadCommandOutputAsync(1);
            if (message.Span[0] != 0)
            {
                item.result = CompletionCode.FAIL;
                return;
            }
            channel.AckCommandOutput(1);

            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose(@" file is " + name);
            }

            // The command buffer is reused for the header and then for each data chunk, so it is
            // cleared before each new write.
            request.Clear();
            request.AppendUtf8($"C0666 {item.size} {name}\n");

            await channel.WriteAsync(request.Memory);

            message = await channel.ReadCommandOutputAsync(1);
            if (message.Span[0] != 0)
            {
                item.result = CompletionCode.FAIL;
                return;
            }
            channel.AckCommandOutput(1);

            do
            {
                if (transfer.cancel.IsCancellationRequested)
                {
                    item.result = CompletionCode.FAIL_ABORTED;
                    break;
                }

                request.Clear();

                // Sends at most PUT_PACKET_SIZE bytes per pass. For example, with size 3200 and
                // progress 3000 the last chunk is 200 bytes. A zero-byte file still passes through
                // the loop once with a chunk of length 0.
                var len = (int)((item.size - item.progress) < PUT_PACKET_SIZE ? (item.size - item.progress) : PUT_PACKET_SIZE);

                Memory<byte> mem = request.AllocMemory(0, len);

                // ReadExactly fills the chunk completely, so a source shorter than item.size
                // throws rather than sending fewer bytes.
                stream.ReadExactly(mem.Span);

                await channel.WriteAsync(mem);

                transfer.progress += mem.Length;
                item.progress += mem.Length;

                SignalProgress(transfer, false);
            } while (item.progress < item.size);

            await channel.WriteAsync(new byte[1] { 0 });

            message = await channel.ReadCommandOutputAsync(1);

            await channel.WriteAsync("E\n"u8.ToArray());
        }
        catch (TaskCanceledException)
        {
            item.result = CompletionCode.FAIL_ABORTED;
        }
        finally
        {
            await channel.CloseAsync();
        }
    }

    public TransferMemPut PutFromMem(string path, byte[] buffer)
    {
        var tr = new TransferMemPut(path, buffer);

        operationQueue.Enqueue(tr);

        return tr;
    }

    /// <summary>
    /// Listings are always marked as folders and use the show-hidden setting in force when the
    /// request is made.
    /// </summary>
    public TransferList QueryList(string path)
    {
        var tr = new TransferList(path, true)
        {
            isShowHidden = isShowHidenFiles, isDirectory = true
        };

        quickQueue.Enqueue(tr);

        return tr;
    }

    /// <summary>
    /// Checks only whether each file's remote destination is an existing file and marks those
    /// FAIL_FILE_DOES_EXIST; folders are passed over and left not completed. Nothing is changed on
    /// the server.
    /// </summary>
    private async Task RemoteDetectAsync(TransferResumable transfer, SshExecute channel)
    {
        transfer.Evaluate();

        for (var itemIndex = 0; itemIndex < transfer.sourceItems.Count; itemIndex++)
        {
            var item = transfer.sourceItems[itemIndex];
            try
            {
                var destPath = transfer.DestinationPath(item, true);
                if (item.isDirectory)
                {
                    continue;
                }

                if (await GetRemoteFileTypeAsync(destPath, channel) == FileType.FILE)
                {
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                }

                item.isCompleted = true;
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode)ex.HResult;
                if (ex is OutOfMemoryException)
                {
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// A true result tells the caller to skip the item. Overwrite and skip choices made earlier
    /// ("all") are saved on the transfer and apply to later items without asking again. A
    /// destination that is a folder or missing counts as free.
    /// </summary>
    private async Task<bool> RemoteFileExistAsync(TransferResumable transfer, Transfer.Item item, string destPath, SshExecute channel)
    {
        if (transfer.isOverwrite)
        {
            // Overwrite by default
            return false;
        }

        if (await GetRemoteFileTypeAsync(destPath, channel) == FileType.FILE)
        {
            if (transfer.isSkip)
            {
                item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                return true;
            }

            var userResponse = await upper.FileExistsAsync(destPath);
            switch (userResponse)
            {
                case FileExistsResponse.FILE_EXISTS_SKIP_ALL:
                    transfer.isSkip = true; // Skip by default
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    return true;

                case FileExistsResponse.FILE_EXISTS_SKIP:
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    return true;

                // The item is skipped and the transfer is marked aborted; callers check
                // transfer.result to stop their loops.
                case FileExistsResponse.FILE_EXISTS_ABORT:
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    transfer.result = CompletionCode.FAIL_ABORTED;
                    return true;

                case FileExistsResponse.FILE_EXISTS_OVERWRITE_ALL:
                    transfer.isOverwrite = true; // Overwrite by default
                    return false;

                case FileExistsResponse.FILE_EXISTS_OVERWRITE:
                    return false;

                // A response outside the known values stops the item and marks the transfer as
                // having an invalid argument.
                default:
                    item.result = CompletionCode.FAIL_ABORTED;
                    transfer.result = CompletionCode.FAIL_INVALID_ARG;
                    return true;
            }
        }

        return false;
    }

    public TransferRename Rename(string oldPath, string newName, TransferMode mode)
    {
        var tr = new TransferRename(oldPath, newName, mode);

        quickQueue.Enqueue(tr);

        return tr;
    }

    /// <summary>
    /// In conflict-detection mode this only checks whether the target exists and records
    /// FAIL_FILE_DOES_EXIST. Otherwise an existing target goes through the same prompt as copies
    /// before mv or move runs. The single item is marked completed unless the prompt skips it.
    /// </summary>
    private async Task RenameAsync(TransferRename transfer, SshExecute channel)
    {
        if (transfer.isDetectingConflict)
        {
            var request = MakeFileExistsRequest(transfer.destPath);
            var reply = await channel.ExecuteCommandAsync(request);
            if (ParseFileExistsReply(reply.Span))
            {
                transfer.result = CompletionCode.FAIL_FILE_DOES_EXIST;
            }

            transfer.sourceItems[0].isCompleted = true;
            return;
        }

        if (await RemoteFileExistAsync(transfer, transfer.sourceItems[0], transfer.destPath, channel))
        {
            return;
        }

        var renameRequest = new WorkBuffer(100);

        if (serverType == ServerType.UNIX)
        {
            renameRequest.Append("mv "u8);
        }
        else
        {
            renameRequest.Append("move "u8);
        }

        AppendPathToRequest(renameRequest, transfer.sourceItems[0].path);
        renameRequest.Append(" "u8);
        AppendPathToRequest(renameRequest, transfer.destPath);

        if (serverType == ServerType.UNIX)
        {
            renameRequest.Append(" && echo \"T\" || echo \"F\""u8);
        }
        else
        {
            renameRequest.Append(" && echo T || echo F"u8);
        }

        _ = await channel.ExecuteCommandAsync(renameRequest);

        if (!channel.GetResultCharFromReply())
        {
            transfer.result = CompletionCode.FAIL;
        }

        transfer.sourceItems[0].isCompleted = true;
    }

    /// <summary>
    /// Renames are handled only by the quick worker's switch, so they must go back on quickQueue.
    /// Every other resumable transfer goes to operationQueue, even one that started on the detect
    /// queue.
    /// </summary>
    public TransferResumable Resume(TransferResumable transfer, bool isOverwrite, string[]? overwritePaths)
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

    public void SetShowHidden(bool show)
    {
        isShowHidenFiles = show;
    }

    public void SetTransferBufferSize(int bufferSize)  // Buffer size flexibility not used for SCP
    {
    }

    /// <summary>
    /// Sends at most one report per PROGRESS_INTERVAL, plus every final report. For example, with
    /// the last report at tick 1000, a call at 1250 is skipped (not greater than 250) and one at
    /// 1251 is sent.
    /// </summary>
    private void SignalProgress(TransferResumable transfer, bool isLast)
    {
        var time = Environment.TickCount64;
        if (time - lastTransferProgress > PROGRESS_INTERVAL || isLast)
        {
            upper.SendProgress(transfer, transfer.progress, transfer.size, isLast);
            lastTransferProgress = time;
        }
    }

    public void UnpauseTransfer(TransferResumable transfer)  // Not used for SCP
    {
    }
}
