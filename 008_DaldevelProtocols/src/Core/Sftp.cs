/*
 * Runs an SFTP client session over SSH. DoSessionAsync either connects and authenticates its own
 * Ssh or reuses a given one, starts the sftp subsystem or a configured command, and performs the
 * version handshake. It then runs three worker loops until they stop or the SSH process loop ends.
 * The public methods only place transfers on one of three queues: quick (list, rename, new
 * directory, command), detect (pre-flight conflict checks) or operation (get, put, copy, move,
 * delete, memory transfers). Each loop dequeues its transfers and reports them through Upper. All
 * loops share one nested Channel, which numbers requests and matches replies by id, and a plain
 * Transfer instance is the stop signal for every loop.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core
{

    /// <summary>
    /// State kept here is shared by the three worker loops: the server type, home directory, shell
    /// override and the progress throttle timestamp. Most of it is settled in DoSessionAsync before
    /// the loops start.
    /// </summary>
    internal class Sftp
    {
        /// <summary>
        /// Smoothing weights for the moving average of reply gaps in GetItemAsync. The two add up
        /// to 1, so the average stays in milliseconds.
        /// </summary>
        const float alpha = 0.25f;
        const float invAlpha = 0.75f;
        /// <summary>
        /// SignalProgress sends an intermediate report only when more than this many milliseconds
        /// have passed since the previous one. A final report ignores the limit.
        /// </summary>
        const int PROGRESS_INTERVAL = 250; // In milliseconds
        /// <summary>
        /// Upper bound on the bytes asked for or sent by one SFTP READ or WRITE request. The last
        /// chunk of a file is shorter.
        /// </summary>
        const int TRANSFER_SIZE = 30000; // Desired size is 32768, but some servers are known to choke on exactly this value,
                                         // so we use a slightly smaller size for safety.
        // File types
        const int SFTP_TYPE_MASK         = 0xF000;
        const int SFTP_TYPE_PIPE         = 10000;
        const int SFTP_TYPE_CHAR_SPECIAL = 20000;
        /// <summary>
        /// Type values compared after masking the permissions field with SFTP_TYPE_MASK. Of these,
        /// only the directory and regular-file values are tested, by Attributes.IsDirectory and
        /// GetRemoteFileTypeAsync.
        /// </summary>
        const int SFTP_TYPE_DIR          = 0x4000;
        const int SFTP_TYPE_BLOCK_SPECIAL= 60000;
        const int SFTP_TYPE_REGULAR      = 0x8000;
        const int SFTP_TYPE_LINK         = 120000;
        const int SFTP_TYPE_SOCKET       = 140000;
        // Protocol commands
        const int SSH_FXP_INIT                = 1;
        /// <summary>
        /// Packet type codes, written as the first byte after the 4-byte length. Requests from OPEN
        /// onward put their request id right after that byte, which is how Channel pairs replies
        /// with requests.
        /// </summary>
        const int SSH_FXP_VERSION             = 2;
        const int SSH_FXP_OPEN                = 3;
        const int SSH_FXP_CLOSE               = 4;
        const int SSH_FXP_READ                = 5;
        const int SSH_FXP_WRITE               = 6;
        const int SSH_FXP_LSTAT               = 7;
        const int SSH_FXP_FSTAT               = 8;
        const int SSH_FXP_SETSTAT             = 9;
        const int SSH_FXP_FSETSTAT            = 10;
        const int SSH_FXP_OPENDIR             = 11;
        const int SSH_FXP_READDIR             = 12;
        const int SSH_FXP_REMOVE              = 13;
        const int SSH_FXP_MKDIR               = 14;
        const int SSH_FXP_RMDIR               = 15;
        const int SSH_FXP_REALPATH            = 16;
        const int SSH_FXP_STAT                = 17;
        const int SSH_FXP_RENAME              = 18;
        const int SSH_FXP_READLINK            = 19;
        const int SSH_FXP_SYMLINK             = 20;
        /// <summary>
        /// Reply types. Each reply handler switches on the first byte against these and treats any
        /// other value as a failure.
        /// </summary>
        const int SSH_FXP_STATUS              = 101;
        const int SSH_FXP_HANDLE              = 102;
        const int SSH_FXP_DATA                = 103;
        const int SSH_FXP_NAME                = 104;
        const int SSH_FXP_ATTRS               = 105;
        const int SSH_FXP_EXTENDED            = 200;
        const int SSH_FXP_EXTENDED_REPLY      = 201;

        // Status code in reply to SSH_FXP_STATUS requests
        const int SSH_FX_OK                 = 0;
        /// <summary>
        /// FailCodeFromSftpError maps these to CompletionCode, and StringFromSftpCode maps them to
        /// log text.
        /// </summary>
        const int SSH_FX_EOF                = 1;
        const int SSH_FX_NO_SUCH_FILE       = 2;
        const int SSH_FX_PERMISSION_DENIED  = 3;
        const int SSH_FX_FAILURE            = 4;
        const int SSH_FX_BAD_MESSAGE        = 5;
        const int SSH_FX_NO_CONNECTION      = 6;
        const int SSH_FX_CONNECTION_LOST    = 7;
        const int SSH_FX_OP_UNSUPPORTED     = 8;

        // Atribute flags
        const int SSH_FILEXFER_ATTR_SIZE        = 0x00000001;
        /// <summary>
        /// Bits of the attribute flag word. ReadAttributes reads the optional fields in this bit
        /// order, and requests that carry attributes set only the bits whose fields they append.
        /// </summary>
        const int SSH_FILEXFER_ATTR_UIDGID      = 0x00000002;
        const int SSH_FILEXFER_ATTR_PERMISSIONS = 0x00000004;
        const int SSH_FILEXFER_ATTR_ACMODTIME   = 0x00000008;
        /// <summary>
        /// Declared UInt32 because the value lies outside the int range.
        /// </summary>
        const UInt32 SSH_FILEXFER_ATTR_EXTENDED = 0x80000000;

        // Open flags
        const int SSH_FXF_READ    = 0x00000001;
        /// <summary>
        /// GetItemAsync opens with READ alone. PutItemAsync combines READ, WRITE, CREAT and TRUNC,
        /// so an existing target is cut to zero length before writing.
        /// </summary>
        const int SSH_FXF_WRITE   = 0x00000002;
        const int SSH_FXF_APPEND  = 0x00000004;
        const int SSH_FXF_CREAT   = 0x00000008;
        const int SSH_FXF_TRUNC   = 0x00000010;
        const int SSH_FXF_EXCL    = 0x00000020;

        /// <summary>
        /// Conflict-detection passes for get, put, copy and move; DoDetectAsync drains this queue.
        /// </summary>
        readonly AsyncFifo<Transfer>   detectQueue = new AsyncFifo<Transfer>();
        /// <summary>
        /// Long-running transfers. DoOperationAsync runs them one at a time in arrival order.
        /// </summary>
        readonly AsyncFifo<Transfer>   operationQueue = new AsyncFifo<Transfer>();
        /// <summary>
        /// Short requests run from this queue in their own loop, so they need not wait behind a
        /// large transfer on operationQueue.
        /// </summary>
        readonly AsyncFifo<Transfer>   quickQueue = new AsyncFifo<Transfer>();

        /// <summary>
        /// Set from REALPATH of "." at session start. It stays null when the server answered with a
        /// status, and GetHomeDir then returns an empty string.
        /// </summary>
        string? homeDir;
        bool isShowHidenFiles = false;
        /// <summary>
        /// TickCount64 of the last progress report. A single value is shared by every transfer and
        /// every loop that calls SignalProgress.
        /// </summary>
        long lastTransferProgress;
        /// <summary>
        /// Chooses the quoting and command syntax for shell-based copies. It is set from settings
        /// or by DetectServer before the worker loops start.
        /// </summary>
        ServerType serverType;
        /// <summary>
        /// Optional shell for the SshExecute command runner. Null selects the SshExecute
        /// constructor without a shell argument.
        /// </summary>
        string? shell;

        readonly Upper upper;

        public Sftp(Upper upper)
        {
            this.upper = upper;
        }

        /// <summary>
        /// A null transfer cancels the session-wide token, which every Channel request and queue
        /// wait observes. Otherwise only that transfer's own token is cancelled; the get and put
        /// loops poll it between items and between chunks.
        /// </summary>
        public void Abort(Transfer? transfer)
        {
            if (transfer == null)
            {
                upper.Cancel.Cancel();
           } else
            {
                transfer.cancel.Cancel();
            }
        }

        /// <summary>
        /// Wraps a path in double quotes (byte 34) so it can be placed in a shell command line. The
        /// inner text is escaped or reshaped according to serverType.
        /// </summary>
        void AppendPathToRequest(WorkBuffer request, string path)
        {
            request.AppendByte(34);

            if (serverType == ServerType.UNIX)
            {
                // Backslash is escaped first so the backslashes added for quote, dollar and
                // backtick are not doubled again. For example, a"b$c becomes "a\"b\$c".
                request.AppendUtf8(path.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`"));
            } else
            {
                // The path must start with a slash followed by a drive letter. For example,
                // /C/dir/f gives path[1] = C and path[2..] = /dir/f, producing "C:\dir\f".
                request.AppendUtf8($"{path[1]}:{path[2..].Replace('/','\\')}");
            }

            request.AppendByte(34);
        }

        /// <summary>
        /// Returns at once. The whole session, including handshake and worker loops, runs on a
        /// thread-pool task, and its outcome arrives only through Upper callbacks such as
        /// Connected, SendResult and Disconnected.
        /// </summary>
        public void Connect(Ssh? externalSsh)
        {
            Task.Run(() => {
                _ = DoSessionAsync(externalSsh);
            });
        }

        /// <summary>
        /// With isDetectingConflict set, the transfer only gets the existence check on detectQueue;
        /// otherwise the copy itself runs on operationQueue.
        /// </summary>
        public void Copy(TransferCopy transfer)
        {
            if (transfer.isDetectingConflict)
            {
                detectQueue.Enqueue(transfer);
            } else
            {
                operationQueue.Enqueue(transfer);
            }
        }

        /// <summary>
        /// Copies on the server side. Directories are created through SFTP and each file is
        /// duplicated by a shell command. After EvaluateRemoteTransferSizeAsync, list order puts
        /// every directory ahead of its contents, so a destination directory exists before files
        /// are copied into it. Errors are stored per item and the loop moves on; only
        /// OutOfMemoryException escapes.
        /// </summary>
        async Task CopyAsync(TransferResumable transfer, Channel channel, SshExecute commandChannel)
        {
            await EvaluateRemoteTransferSizeAsync(transfer, channel);

            int itemIndex = 0;

            while (itemIndex < transfer.sourceItems.Count)
            {
                Transfer.Item item = transfer.sourceItems[itemIndex];

                try
                {
                    // Every remote-destination path in this class is built with true (put, copy,
                    // move, remote detect). Local download paths use false.
                    string destPath = transfer.DestinationPath(item, true);

                    if (item.isDirectory)
                    {
                        // The MKDIR status is not checked, so an already existing destination
                        // directory does not fail the item.
                        await channel.RequestMakeDirAsync(destPath);
                    } else
                    {
                        (bool exists, bool overwrite) = await ManageRemoteConflict(transfer, item, destPath, channel);

                        // The item's result was already set by ManageRemoteConflict. An abort
                        // answer ends the whole copy at once and leaves later items unvisited.
                        if (exists && !overwrite)
                        {
                            if (transfer.result == CompletionCode.FAIL_ABORTED) return;
                            itemIndex++;
                            continue;
                        }

                        await CopyItemAsync(transfer, item, destPath, commandChannel);
                    }

                    item.isCompleted = true;
                } catch (Exception e)
                {
                    // The exception's HResult is stored directly as the CompletionCode, and the
                    // item is not marked completed.
                    item.result = (CompletionCode)e.HResult;

                    if (e is OutOfMemoryException)
                    {
                        throw;
                    }
                }

                itemIndex++;
            }

            if (transfer is TransferMove)
            {
                // Source directories are removed in reverse list order so inner ones go before
                // their parents. Removal errors are ignored.
                for (int index=transfer.sourceItems.Count-1; index>=0; index--)
                {
                    Transfer.Item item = transfer.sourceItems[index];

                    if (item.isDirectory)
                    {
                        try
                        {
                            await channel.RequestRemoveAsync(item.path, true);
                        } catch (Exception)
                        {
                            // Best effort
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one shell command: cp or mv for UNIX, copy or move otherwise, with both paths
        /// quoted by AppendPathToRequest, followed by an echo of T on success and F on failure.
        /// When GetResultCharFromReply returns false, the item is marked FAIL without throwing.
        /// </summary>
        async Task CopyItemAsync(TransferResumable transfer, Transfer.Item item, string destPath, SshExecute channel)
        {
            WorkBuffer command = new WorkBuffer(100);

            if (serverType == ServerType.UNIX)
            {
                // Any transfer that is not a TransferCopy gets mv here.
                command.Append(transfer is TransferCopy ? "cp "u8 : "mv "u8);
                AppendPathToRequest(command, item.path);
                command.Append(" "u8);
                AppendPathToRequest(command, destPath);
                command.Append(" && echo \"T\" || echo \"F\""u8);
            } else
            {
                command.Append(transfer is TransferCopy ? "copy "u8 : "move "u8);
                AppendPathToRequest(command, item.path);
                command.Append(" "u8);
                AppendPathToRequest(command, destPath);
                command.Append(" && (echo T) || (echo F)"u8);
            }

            await channel.ExecuteCommandAsync(command, null);
            if (!channel.GetResultCharFromReply()) item.result = CompletionCode.FAIL;
        }

        public void Delete(TransferDelete transfer)
        {
            operationQueue.Enqueue(transfer);
        }

        /// <summary>
        /// Removes items in reverse list order. Expansion appends a directory's entries after the
        /// directory itself, so walking backwards deletes files and subdirectories before their
        /// parent, which RMDIR needs because it only removes empty directories.
        /// </summary>
        async Task DeleteAsync(TransferDelete transfer, Channel channel)
        {
            await EvaluateRemoteTransferSizeAsync(transfer, channel);

            for (int index=transfer.sourceItems.Count-1; index>=0; index--)
            {
                Transfer.Item item = transfer.sourceItems[index];
                try
                {
                    // isDirectory selects RMDIR over REMOVE. The server status becomes the item
                    // result, so a refused remove still marks the item completed, with an error
                    // code.
                    int sftpError = await channel.RequestRemoveAsync(item.path, item.isDirectory);
                    item.result = FailCodeFromSftpError(sftpError);
                    item.isCompleted = true;
               } catch (Exception e)
                {
                    item.result = (CompletionCode)e.HResult;

                    if (e is OutOfMemoryException)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Sends echo "auto""detect" and checks how the quotes come back. A POSIX shell joins the
        /// two quoted pieces into autodetect, which matches neither check and yields UNIX. A reply
        /// that keeps the quotes literally, or collapses the inner pair to one quote, yields
        /// WINDOWS. If executing the command throws, NONE is recorded.
        /// </summary>
        private async Task DetectServer(SshExecute channel)
        {
            if (upper.VerboseLevel > 1) upper.LogVerbose("Detecting server");

            WorkBuffer command = new WorkBuffer(100);
            command.Append("echo \"auto\"\"detect\""u8);
            try
            {
                ReadOnlyMemory<byte> reply = await channel.ExecuteCommandAsync(command, null);

                if (reply.Span.IndexOf("\"auto\"\"detect\""u8) >= 0)
                {
                    serverType = ServerType.WINDOWS;
                    return;
                }
                if (reply.Span.IndexOf("auto\"detect"u8) >= 0)
                {
                    serverType = ServerType.WINDOWS;
                    return;
                }

                serverType = ServerType.UNIX;
            } catch
            {
                if (upper.VerboseLevel > 0) upper.LogVerbose("Server does not support command execution");
                serverType = ServerType.NONE;
            }
        }

        /// <summary>
        /// Puts a plain Transfer on each queue. Each loop's switch falls to default for it and
        /// exits. Transfers queued ahead of the marker are still processed first.
        /// </summary>
        public void Disconnect()
        {
            quickQueue.Enqueue(new Transfer());
            operationQueue.Enqueue(new Transfer());
            detectQueue.Enqueue(new Transfer());
        }

        /// <summary>
        /// Pre-flight loop. Each pass marks items whose target already exists with
        /// FAIL_FILE_DOES_EXIST and reports the transfer through TransferCompleted without moving
        /// any data. TransferGet checks local files; put, copy and move check the remote side.
        /// </summary>
        async Task DoDetectAsync(Channel channel)
        {
            for (;;)
            {
                // The wait sits outside the try. Cancelling the session token while waiting
                // therefore ends the loop with an exception instead of a recorded result, and the
                // task faults into DoSessionAsync's WhenAll.
                Transfer transfer = await detectQueue.DequeueAsync(upper.Cancel.Token);

                bool more = true;

                try
                {
                    switch (transfer)
                    {
                        case TransferGet channelTransfer:
                            await LocalDetectAsync(channelTransfer, channel);
                            break;

                        case TransferPut:
                        case TransferCopy:
                        case TransferMove:
                            await RemoteDetectAsync((TransferResumable)transfer, channel);
                            break;

                        default:
                            more = false;
                            break;
                    }
                }
                catch (TaskCanceledException)
                {
                    // Cancellation counts as an abort of this transfer only. The loop keeps
                    // running and still reports the transfer.
                    transfer.result = CompletionCode.FAIL_ABORTED;
                }
                catch (Exception e)
                {
                    transfer.result = (CompletionCode)e.HResult;
                }

                // The stop marker itself is never reported to Upper.
                if (!more)
                {
                    break;
                }

                upper.TransferCompleted(transfer);
            }
        }

        /// <summary>
        /// Runs heavy transfers one at a time. An exception that a handler lets escape becomes the
        /// transfer's result rather than ending the loop.
        /// </summary>
        async Task DoOperationAsync(Channel channel, SshExecute commandChannel)
        {
            for (;;)
            {
                Transfer transfer = await operationQueue.DequeueAsync(upper.Cancel.Token);

                bool more = true;

                try
                {
                    switch (transfer)
                    {
                        case TransferDelete transferDelete:
                            await DeleteAsync(transferDelete, channel);
                            break;

                        case TransferGet transferGet:
                                await GetAsync(transferGet, channel);
                            break;

                        case TransferPut transferPut:
                            await PutAsync(transferPut, channel);
                            break;

                        case TransferCopy transferCopy:
                            await CopyAsync(transferCopy, channel, commandChannel);
                            break;

                        case TransferMove transferMove:
                            await MoveAsync(transferMove, channel);
                            break;

                        case TransferMemGet transferMemGet:
                            await MemGetAsync(transferMemGet, channel);
                            break;

                        case TransferMemPut transferMemPut:
                            await MemPutAsync(transferMemPut, channel);
                            break;

                        default:
                            more = false;
                            break;
                    }
                }
                catch (TaskCanceledException)
                {
                    transfer.result = CompletionCode.FAIL_ABORTED;
                }
                catch (Exception e)
                {
                    transfer.result = (CompletionCode)e.HResult;
                }

                if (!more)
                {
                    break;
                }

                upper.TransferCompleted(transfer);
            }
        }

        /// <summary>
        /// Loop for short operations. It shares Channel with the other loops, so its requests
        /// interleave on the wire with running transfers.
        /// </summary>
        async Task DoQuickAsync(Channel channel, SshExecute commandChannel)
        {
            for (;;)
           {
                Transfer transfer = await quickQueue.DequeueAsync(upper.Cancel.Token);

                bool more = true;

                try
                {
                    switch (transfer)
                    {
                        case TransferList transferList:
                            await ListAsync(transferList, channel);
                            break;

                        case TransferRename transferRename:
                            await RenameAsync(transferRename, channel);
                            break;

                        case TransferNewDir transferNewDir:
                            await NewDirAsync(transferNewDir, channel);
                            break;

                        case TransferCommand transferCommand:
                            // The command's reply bytes are decoded as UTF-8 into
                            // transferCommand.reply, and any input is handed to the command runner
                            // along with the command.
                            var reply = await commandChannel.ExecuteCommandAsync(transferCommand.command, transferCommand.input);
                            transferCommand.reply = Encoding.UTF8.GetString(reply.Span);
                            break;

                        default:
                            more = false;
                            break;
                    }
                } 
                catch (TaskCanceledException)
                {
                    transfer.result = CompletionCode.FAIL_ABORTED;
                }
                catch (Exception e)
                {
                    transfer.result = (CompletionCode)e.HResult; 
                }

                if (!more)
                {
                    break;
                }

                upper.TransferCompleted(transfer);
            }
        }

        /// <summary>
        /// Session lifecycle. The SFTP init and version reply are read directly from the session
        /// channel before Channel is built, because Channel's constructor starts a read loop that
        /// takes every later packet. Server type and home directory are settled before the worker
        /// loops start. Any failure goes to upper.SendResult, a connection opened here is closed,
        /// and Upper is told about the disconnect.
        /// </summary>
        async Task DoSessionAsync(Ssh? externalSsh)
        {
            Connection? connection = null;

            try
            {
                if (upper.VerboseLevel > 0) upper.LogVerbose($"Starting SFTP, verbose level: {upper.VerboseLevel}");

                shell            = upper.String(Keys.SFTP_VALUE_SHELL, 0); ;

                Ssh ssh;

                if (externalSsh == null)
                {
                    // A session opens its own connection, authenticates and starts the SSH
                    // processing and ping loops only when no Ssh is supplied. The finally block
                    // closes that connection; an external Ssh is left as it is.
                    connection = Ssh.GetConnection(upper);

                    // Two host settings are read. SESSION_VALUE_HOST goes to the Ssh object and to
                    // logging, and SESSION_VALUE_HOST_CONNECT goes to the socket connect; the
                    // session aborts if either is missing.
                    string? h = upper.String(Keys.SESSION_VALUE_HOST, 0);
                    if (h == null)
                    {
                        upper.LogMessage("No host provided");
                        throw new FailException(CompletionCode.FAIL_ABORTED);
                    }

                    int port = (int)upper.Value(Keys.SESSION_VALUE_SSH_PORT, 0);
                    NetworkFamilyHint networkFamily = (NetworkFamilyHint)(int)upper.Value(Keys.SESSION_VALUE_PROXY_NETWORK_FAMILY_HINT, 0);
                    if (upper.VerboseLevel > 0) upper.LogVerbose($"Connecting to: {h}:{port} ({networkFamily})");

                    string? host = upper.String(Keys.SESSION_VALUE_HOST_CONNECT, 0);
                    if (host == null)
                    {
                        upper.LogMessage("No host provided");
                        throw new FailException(CompletionCode.FAIL_ABORTED);
                    }

                    await connection.ConnectAsync(host, port, networkFamily, upper.Cancel.Token);
                    ssh = new Ssh(h, port, connection.Stream, upper, false);
                    await ssh.ConnectAsync();
                    await ssh.AuthenticateUserAsync(SshTransport.Main);
                    ssh.StartProcessLoop();
                    ssh.StartPingLoop();
                    
                } else
                {
                    ssh = externalSsh;
                }

                // A fresh session channel is opened on either kind of Ssh. A GetResult of 0 means
                // the open was refused.
                var sftpChannel = ssh.NewSessionChannel();
                await sftpChannel.RequestOpenAsync();

                if (await sftpChannel.GetResult(upper.Cancel.Token) == 0) throw new FailException(CompletionCode.FAIL, "Error opening channel");

                // Without a configured command, the standard sftp subsystem is requested.
                // Otherwise the command is started, and the SFTP handshake below runs over its
                // data stream.
                string? command = upper.String(Keys.SFTP_VALUE_COMMAND, 0);

                if (command == null)
                {
                    await sftpChannel.RequestSubsystemAsync("sftp");
                } else
                {
                    if (upper.VerboseLevel > 1) upper.LogVerbose($"Using command: {command}");

                    await sftpChannel.RequestCommandAsync(command);
                }

                if (await sftpChannel.GetResult(upper.Cancel.Token) == 0)
                {
                    upper.LogMessage("Unable to start subsystem");
                    throw new FailException(CompletionCode.FAIL);
                }

                // Send init

                WorkBuffer buffer = new WorkBuffer(100);
                // SSH_FXP_INIT packet: a 4-byte length filled in by CompleteString, then the type
                // byte and protocol version 3.
                int start = buffer.StartString();
                buffer.WriteSshInt8(SSH_FXP_INIT);
                buffer.WriteSshInt32(3);
                buffer.CompleteString(start);

                await sftpChannel.WriteAsync(buffer, upper.Cancel.Token);
                if (upper.VerboseLevel > 1) upper.LogVerbose("Sent SFTP init");

                // Receive reply

                buffer.Clear();
                // The version reply is read in two steps: first the 4-byte length, then that many
                // bytes placed at offset 4. replySpan therefore starts at the type byte.
                var mem = buffer.AllocMemory(0, 4);
                await sftpChannel.ReadExactlyAsync(mem, upper.Cancel.Token);
                int replySize = mem.Span.Unpack32(0);

                mem = buffer.AllocMemory(4, replySize);
                await sftpChannel.ReadExactlyAsync(mem, upper.Cancel.Token);
                var replySpan = buffer.AsSpan(4, replySize);

                // Five bytes is the least that holds the type byte plus the 4-byte version. Any
                // bytes after the version are not read.
                if (replySpan.Length < 5)
                {
                    upper.LogMessage("Version reply is too short");
                    throw new FailException(CompletionCode.FAIL);
                }

                if (replySpan[0] != SSH_FXP_VERSION)
                {
                    upper.LogMessage($"Expected version reply, got: {replySpan[0]}");
                    throw new FailException(CompletionCode.FAIL);
                }

                int replyVersion = replySpan.Unpack32(1);
                // Any server version of 3 or higher is accepted. The packets built and parsed
                // below follow the version 3 layout regardless.
                if (replyVersion < 3)
                {
                    upper.LogMessage($"Server version incompatible: {replyVersion}");
                    throw new FailException(CompletionCode.FAIL);
                }

                if (upper.VerboseLevel > 1) upper.LogVerbose($"Received SFTP version: {replyVersion}");

                // The shell command runner is built on the same Ssh. A configured shell selects
                // the constructor that takes it.
                SshExecute commandCHannel = shell == null ? new SshExecute(ssh, upper) : new SshExecute(ssh, upper, shell);

                // From here on, all SFTP traffic goes through Channel, whose read loop now owns
                // the incoming data of sftpChannel.
                Channel channel = new Channel(sftpChannel, upper);

                // Only AUTO triggers DetectServer; an explicit setting is used as is.
                serverType = (ServerType)upper.Value(Keys.SERVER_VALUE_TYPE, 0);
                if (serverType == ServerType.AUTO)
                {
                    await DetectServer(commandCHannel);
                }

                if (upper.VerboseLevel > 1) upper.LogVerbose($"Server is {serverType}");

                // The home directory is resolved before any loop runs, so GetHomeDir has its value
                // by the time Connected is signalled.
                await GetHomeDirAsync(channel);

                Task quickTask   = DoQuickAsync(channel, commandCHannel);
                Task detectTask  = DoDetectAsync(channel);
                Task operationTask = DoOperationAsync(channel, commandCHannel);

                upper.Connected();

                // Completes either when all three loops have stopped (after stop markers or a loop
                // fault) or when the SSH process loop finishes.
                Task sftpTasks = Task.WhenAll(quickTask, detectTask, operationTask);
                Task sshTask = ssh.GetProcessLoopTask();

                Task completedTask = await Task.WhenAny(sftpTasks, sshTask);
                // Awaiting the finished task rethrows its exception, which sends the session to
                // the catch block.
                await completedTask;

                if (completedTask == sshTask)
                {
                    // The SFTP queues may be empty and we may be blocked in the Dequeue.
                    // Insert an empty transfer to quickly get out of there and output instead of waiting for the cancel timeout.

                    quickQueue.Enqueue(new Transfer());
                    detectQueue.Enqueue(new Transfer());
                    operationQueue.Enqueue(new Transfer());
                    // If a loop is stuck in a request that will not be answered, the session token
                    // cancels it after one second, so await sftpTasks does not wait indefinitely.
                    upper.Cancel.CancelAfter(1000);

                    await sftpTasks;
                }

                // Transfers still queued behind a stop marker are reported as completed without
                // being run, so callers still hear about them.
                foreach (Transfer transfer in quickQueue.DequeAll()) upper.TransferCompleted(transfer);
                foreach (Transfer transfer in detectQueue.DequeAll()) upper.TransferCompleted(transfer);
                foreach (Transfer transfer in operationQueue.DequeAll()) upper.TransferCompleted(transfer);

            } catch (Exception e)
            {
                // Errors from setup or from any loop end here. Disconnected is still signalled
                // below.
                upper.SendResult(e);
            }
            finally
            {
                connection?.Close();
            }

            // Graceful is cancelled at once and the main token half a second later.
            upper.Disconnected();
            upper.Graceful.Cancel();
            upper.Cancel.CancelAfter(500);
        }

        /// <summary>
        /// Expands the source list and adds to the transfer's total size, unless the transfer is
        /// resuming. Items with size 0 or less are stat'ed, and directories are listed with their
        /// entries appended to sourceItems. The while loop re-reads Count, so appended entries are
        /// visited too, walking the tree breadth-first. Example: dir a holding file b (10 bytes)
        /// and dir c holding file d (5 bytes) ends as [a, a/b, a/c, a/c/d] and adds 15 to
        /// transfer.size.
        /// </summary>
        async Task EvaluateRemoteTransferSizeAsync(TransferResumable transfer, Channel channel)
        {
            if (transfer.isResuming)
            {
                return;
            }

            // isShowHidden is set so dot files are included. FileIsVisible still drops . and ..
            // even then.
            TransferList transferList = new TransferList(string.Empty) { isShowHidden = true };

            int itemIndex = 0;
            while (itemIndex < transfer.sourceItems.Count)
            {
                Transfer.Item item = transfer.sourceItems[itemIndex];

                if (item.size <= 0)
                {
                    var (sftpError, attr) = await channel.RequestStatAsync(item.path);
                    if (attr == null)
                    {
                        // A missing source ends the whole evaluation. The exception reaches the
                        // worker loop, which stores it as the transfer result.
                        throw new FailException(FailCodeFromSftpError(sftpError));
                    }

                    if (attr.IsDirectory)
                    {
                        item.isDirectory = true;

                        transferList.SetPath(item.path, item.isDirectory);
                        await ListAsync(transferList, channel);

                        for (int index=0; index<transferList.listItems.Count; index++)
                        {
                            ListItem listItem = transferList.listItems[index];

                            // Entries containing a slash, and the self and parent entries, are
                            // skipped, so each child path lies exactly one level below the listed
                            // directory.
                            if (listItem.FileName.Contains('/') || listItem.FileName == "." || listItem.FileName == "..")
                            {
                                continue;
                            }

                            // Children inherit nameIndex from the item they were found under.
                            var newItem = new Transfer.Item()
                            {
                                nameIndex = item.nameIndex,
                                path = item.path + "/" + listItem.FileName,
                                isDirectory = listItem.IsDirectory,
                            };

                            // Directory entries keep size 0. When the outer loop reaches them they
                            // are stat'ed and listed in turn.
                            if (!listItem.IsDirectory)
                            {
                                newItem.size = listItem.Size;
                                newItem.modify = listItem.Modify;
                            }

                            transfer.sourceItems.Add(newItem);
                        }
                    } else
                    {
                        item.isDirectory = false;
                        item.size = attr.size;
                        item.modify = Helper.DateTimeFromUtcEpoch(attr.mtime);
                    }
                }

                itemIndex++;
            }

            // Only files count toward the total.
            for (int index=0; index<transfer.sourceItems.Count; index++)
            {
                Transfer.Item item = transfer.sourceItems[index];

                if (!item.isDirectory)
                {
                    transfer.size += item.size;
                }
            }
        }

        public void Execute(TransferCommand transfer)
        {
            quickQueue.Enqueue(transfer);
        }

        /// <summary>
        /// Maps SFTP status codes to CompletionCode. SSH_FX_FAILURE and any unknown value fall to
        /// the generic FAIL.
        /// </summary>
        static CompletionCode FailCodeFromSftpError(int sftpError)
        {
            switch (sftpError)
            {
                case SSH_FX_OK: return CompletionCode.SUCCESS;
                case SSH_FX_EOF: return CompletionCode.END_OF_FILE;
                case SSH_FX_NO_SUCH_FILE: return CompletionCode.FAIL_PATH_DOES_NOT_EXIST;
                case SSH_FX_PERMISSION_DENIED: return CompletionCode.FAIL_PERMISSION_DENIED;
                case SSH_FX_BAD_MESSAGE: return CompletionCode.FAIL_PROTOCOL_ERROR;
                case SSH_FX_NO_CONNECTION: return CompletionCode.FAIL_NOT_CONNECTED;
                case SSH_FX_CONNECTION_LOST: return CompletionCode.SSH_FAIL_LOST_CONNECTION;
                case SSH_FX_OP_UNSUPPORTED: return CompletionCode.SSH_FAIL_OPERATION_NOT_SUPPORTED_BY_SERVER;
                default: return CompletionCode.FAIL;
            }
        }

        /// <summary>
        /// Empty names are never shown. With hidden files on, everything except . and .. passes.
        /// With them off, any name starting with a dot is dropped, which also removes . and ..
        /// </summary>
        static bool FileIsVisible(string fileName, bool showHiddenFiles)
        {
            if (fileName.Length == 0) return false;
            else if (showHiddenFiles) return (fileName != "." && fileName != "..");
            else return fileName[0] != '.';
        }

        /// <summary>
        /// A download's conflict check runs on detectQueue through LocalDetectAsync; the download
        /// proper runs on operationQueue.
        /// </summary>
        public void Get(TransferGet transfer)
        {
            if (transfer.isDetectingConflict)
            {
                transfer.isDetectingConflict = true;
                detectQueue.Enqueue(transfer);
            } else
            {
                operationQueue.Enqueue(transfer);
            }
        }

        /// <summary>
        /// Downloads each expanded item to local disk. Expansion lists a directory before its
        /// contents, so each local folder is created before its files are written. With
        /// isDownloadToFile, every file is written to the single destPath. A final progress report
        /// goes out when the loop finishes or stops on an abort answer.
        /// </summary>
        async Task GetAsync(TransferGet transfer, Channel channel)
        {
            await EvaluateRemoteTransferSizeAsync(transfer, channel);

            int itemIndex = 0;

            while (itemIndex < transfer.sourceItems.Count)
            {
                // A cancelled transfer returns here without sending the final progress report.
                if (transfer.cancel.IsCancellationRequested)
                {
                    return;
                }

                Transfer.Item item = transfer.sourceItems[itemIndex];

                string destPath = transfer.isDownloadToFile ? transfer.destPath : transfer.DestinationPath(item, false);

                if (item.isDirectory)
                {
                    Directory.CreateDirectory(destPath);
                } else
                {
                    // Overwriting is allowed only when the transfer allows it and the item has no
                    // earlier result, such as FAIL_FILE_DOES_EXIST from a detect pass. A null from
                    // Helper.FileNew leads to LocalFileExist: true skips the item, or stops the
                    // loop if the transfer was aborted. Otherwise creation is retried with
                    // overwrite on, and a second null fails the whole transfer.
                    FileStream? file = Helper.FileNew(destPath, transfer.isOverwrite && item.result == CompletionCode.SUCCESS);
                    if (file == null)
                    {
                        if (await transfer.LocalFileExist(item, destPath, upper))
                        {
                            if (transfer.result == CompletionCode.FAIL_ABORTED) break;
                            itemIndex++;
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

                    // Access and write times are both set to the remote modification time, on the
                    // still-open handle, after the data has been written.
                    if (transfer.isPreserveTime)
                    {
                        using (SafeFileHandle fileHandle = file.SafeFileHandle)
                        {
                            System.IO.File.SetLastAccessTime(fileHandle, item.modify.DateTime);
                            System.IO.File.SetLastWriteTime(fileHandle, item.modify.DateTime);
                        }
                    }

                    file.Close();
                }

                item.isCompleted = true;

                itemIndex++;
            }

            SignalProgress(transfer, true);
        }

        /// <summary>
        /// Decoded SFTP attribute block. Fields absent from the flag word stay 0, so a missing size
        /// reads as 0 and missing permissions make IsDirectory false.
        /// </summary>
        class Attributes
        {
            public long size;
            public int uid;
            public int gid;
            public int permissions;
            public int atime;
            public int mtime;

            public bool IsDirectory => (permissions & SFTP_TYPE_MASK) == SFTP_TYPE_DIR;
        }

        /// <summary>
        /// Downloads one file with several reads in flight. The sending loop issues READs at rising
        /// offsets and queues each pending reply. receiveTask takes the replies in the same order
        /// and writes each payload to the stream, so data lands in file order even though requests
        /// overlap. Progress is counted when a request is sent, not when its data arrives.
        /// </summary>
        async Task GetItemAsync(TransferResumable transfer, Transfer.Item item, Stream stream, Channel channel)
        {
            float intervalAvg = 1f;
            int inFlightCount = 0;

            var receiveQueue = new AsyncFifo<ReadCompletionSource>();

            Stopwatch watch = new Stopwatch();
            watch.Start();

            Task receiveTask = Task.Run(async () =>
            {
                long lastTick = 0;

                // Re-checked before each dequeue, so an error recorded on the item stops further
                // writing.
                while (item.result == CompletionCode.SUCCESS)              
                {
                    var completionSource = await receiveQueue.DequeueAsync(upper.Combined.Token);
                    if (completionSource == null)
                    {
                        break;
                    }

                    // Replies are awaited in queue order, so a slow early reply holds back later
                    // ones that have already arrived.
                    var reply = await completionSource.Task;

                    long now = watch.ElapsedMilliseconds;
                    Interlocked.Decrement(ref inFlightCount);

                    // The first reply only sets lastTick. After that the average moves a quarter
                    // of the way toward each new gap: starting from 1 ms, gaps of 8 ms give 8*0.25
                    // + 1*0.75 = 2.75, then 8*0.25 + 2.75*0.75 = 4.0625.
                    if (lastTick != 0)
                    {
                        long interval = now - lastTick;
                        intervalAvg = interval * alpha + intervalAvg * invAlpha;
                    }

                    lastTick = now;

                    // CompleteReadAsync returns the buffer to the pool and throws on an error
                    // status. That ends this task, and the error surfaces at await receiveTask.
                    await channel.CompleteReadAsync(reply, stream);
                }
            });

            byte[]? handle = null;

            try
            {

                // A failed open leaves handle null, and the close in the finally block then
                // returns without sending anything.
                var (replyStatus, replyHandle) = await channel.RequestOpenAsync(item.path, SSH_FXF_READ);
                handle = replyHandle;
                if (handle == null)
                {
                    item.result = FailCodeFromSftpError(replyStatus);
                    return;
                }

                // expected is a schedule in milliseconds. Each request pushes it forward by the
                // current average reply gap.
                double expected = watch.ElapsedMilliseconds;

                while (true)
                {
                    if (transfer.cancel.IsCancellationRequested)
                    {
                        item.result = CompletionCode.FAIL_ABORTED;
                        break;
                    }

                    // The last chunk is trimmed to what remains: size 70000 at progress 60000
                    // gives 10000 instead of 30000. For an empty file, the first request asks for
                    // 0 bytes and the loop ends right after it.
                    int readSize = (item.progress + 30000 > item.size) ? (int)(item.size - item.progress) : TRANSFER_SIZE;

                    var done = await channel.RequestReadAsync(handle, item.progress, readSize);
                    receiveQueue.Enqueue(done);
                    Interlocked.Increment(ref inFlightCount);
                    
                    expected += intervalAvg;

                    // The sender sleeps only when it is ahead of schedule and more than five
                    // requests are outstanding. With five or fewer in flight it never waits.
                    var delay = expected - watch.ElapsedMilliseconds;
                    if (delay > 0 && inFlightCount > 5)
                    {
                        await Task.Delay((int)delay);
                    }

                    transfer.progress += readSize;
                    item.progress += readSize;

                    SignalProgress(transfer, false);

                    if (item.progress >= item.size)
                    {
                        break;
                    }

                    // Pausing takes effect between requests. Replies already requested keep being
                    // written by receiveTask.
                    if (transfer.isPaused)
                    {
                        await transfer.WaitUnpauseAsync(upper.Combined.Token);
                    }
                }

                // The null marker lets receiveTask finish after it has drained every queued reply.
                // Awaiting it makes write errors surface here.
                receiveQueue.Enqueue(null);
                await receiveTask;

            }
            catch (TaskCanceledException)
            {
                item.result = CompletionCode.FAIL_ABORTED;
            }
            catch (Exception e)
            {
                item.result = (CompletionCode)e.HResult;
            }
            finally
            {
                // After normal completion this second marker is left unread. On the error paths it
                // ends receiveTask if that task is still waiting for a reply.
                receiveQueue.Enqueue(null);
                await channel.RequestCloseAsync(handle);
            }
        }

        public string GetHomeDir()
        {
            return homeDir ?? string.Empty;
        }

        /// <summary>
        /// REALPATH of "." resolves the server's starting directory. A status reply leaves homeDir
        /// null and is only logged, and the session continues.
        /// </summary>
        async Task GetHomeDirAsync(Channel channel)
        {
            var (replyStatus, replyPath) = await channel.RequestRealPathAsync(".");
            homeDir = replyPath;
            if (replyStatus != SSH_FX_OK)
            {
                upper.LogMessage($"Error getting home directory: {FailCodeFromSftpError(replyStatus)}");
            }
        }

        /// <summary>
        /// A failed stat of any kind reads as NOT_FOUND, as does any type other than directory or
        /// regular file. The shown callers act only on FILE.
        /// </summary>
        async Task<FileType> GetRemoteFileTypeAsync(string path, Channel channel)
        {
            var (replyStatus, attr) = await channel.RequestStatAsync(path);

            if (attr == null)
            {
                return FileType.NOT_FOUND;
            }

            switch (attr.permissions & SFTP_TYPE_MASK)
            {
                case SFTP_TYPE_DIR: return FileType.DIR;
                case SFTP_TYPE_REGULAR: return FileType.FILE;
                default: return FileType.NOT_FOUND;
            }
        }

        public void GetToMem(TransferMemGet transfer)
        {
            operationQueue.Enqueue(transfer);
        }

        /// <summary>
        /// For a directory, opens it and repeats READDIR until a STATUS reply arrives. EOF is the
        /// normal end; any other status becomes the transfer result, and entries gathered so far
        /// are kept. The handle is closed even if a request throws. For a single path, one STAT
        /// builds a lone entry named after the last path component.
        /// </summary>
        async Task ListAsync(TransferList transfer, Channel channel)
        {
            if (transfer.isDirectory)
            {
                var (replyStatus, replyHandle) = await channel.RequestOpenDirAsync(transfer.destPath);
                var handle = replyHandle;
                if (handle == null)
                {
                    transfer.result = FailCodeFromSftpError(replyStatus);
                    return;
                }

                try
                {
                    for (;;)
                    {
                        var (status, files) = await channel.RequestReadsDirAsync(handle);
                        replyStatus = status;
                        var items = files;
                        if (items == null)
                        {
                            if (status != SSH_FX_EOF) transfer.result = FailCodeFromSftpError(status);
                            break;
                        }

                        foreach (ListItem listItem in items)
                        {
                            if (FileIsVisible(listItem.FileName, transfer.isShowHidden))
                            {
                                transfer.listItems.Add(listItem);
                            }
                        }
                    }
                } finally
                {
                    await channel.RequestCloseAsync(handle);
                }
            } else
            {
                // Only name, size and modification time are filled for the single entry; a failed
                // stat stores the mapped status and adds nothing.
                var (replyStatus, attr) = await channel.RequestStatAsync(transfer.destPath);
                if (attr == null)
                {
                    transfer.result = FailCodeFromSftpError(replyStatus);
                    return;
                }

                var listItem = new ListItem()
                {
                    FileName = transfer.destPath.LastPathComponent(true),
                    Size = attr.size,
                    Modify = Helper.DateTimeFromUtcEpoch(attr.mtime)
                };

                transfer.listItems.Add(listItem);
            }
        }

        /// <summary>
        /// Local pre-flight for downloads. Every file whose local destination already exists is
        /// flagged. Every item that gets through without an exception is marked completed, whether
        /// it exists or not.
        /// </summary>
        async Task LocalDetectAsync(TransferGet transfer, Channel channel)
        {
            await EvaluateRemoteTransferSizeAsync(transfer, channel);

            for (int itemIndex=0; itemIndex<transfer.sourceItems.Count; itemIndex++)
            {
                Transfer.Item item = transfer.sourceItems[itemIndex];
                try
                {
                    string path = transfer.DestinationPath(item, false);

                    if (!item.isDirectory && File.Exists(path))
                    {
                         item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    }

                    item.isCompleted = true;
                }
                catch (Exception e)
                {
                    item.result = (CompletionCode)e.HResult;

                    if (e is OutOfMemoryException)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the first source item into the caller's stream without any size evaluation.
        /// item.size must already hold the byte count, since GetItemAsync reads until progress
        /// reaches it.
        /// </summary>
        async Task MemGetAsync(TransferMemGet transfer, Channel channel)
        {
            await GetItemAsync(transfer, transfer.sourceItems[0], transfer.stream, channel);
            SignalProgress(transfer, true);
            transfer.sourceItems[0].isCompleted = true;
        }

        /// <summary>
        /// Wraps the byte array in a MemoryStream and uploads it as the first item to destPath. The
        /// number of bytes sent is set by item.size, not by the array length.
        /// </summary>
        async Task MemPutAsync(TransferMemPut transfer, Channel channel)
        {
            Stream memStream = new MemoryStream(transfer.buffer);
            await PutItemAsync(transfer, transfer.sourceItems[0], transfer.destPath, memStream, channel);
            SignalProgress(transfer, true);
            transfer.sourceItems[0].isCompleted = true;
        }

        public void Move(TransferMove transfer)
        {
             if (transfer.isDetectingConflict)
            {
                detectQueue.Enqueue(transfer);
            } else
            {
                operationQueue.Enqueue(transfer);
            }
        }

        /// <summary>
        /// Moves files on the server with one SFTP RENAME each, after creating destination
        /// directories in list order. Afterwards, source directories are removed in reverse order
        /// (inner before outer), with errors ignored.
        /// </summary>
        async Task MoveAsync(TransferMove transfer, Channel channel)
        {
            await EvaluateRemoteTransferSizeAsync(transfer, channel);

            int itemIndex = 0;

            while (itemIndex < transfer.sourceItems.Count)
            {
                Transfer.Item item = transfer.sourceItems[itemIndex];

                try
                {
                    string destPath = transfer.DestinationPath(item, true);

                    if (item.isDirectory)
                    {
                        await channel.RequestMakeDirAsync(destPath);
                    } else
                    {
                        (bool exists, bool overwrite) = await ManageRemoteConflict(transfer, item, destPath, channel);

                        if (exists && !overwrite)
                        {
                            if (transfer.result == CompletionCode.FAIL_ABORTED) return;
                            itemIndex++;
                            continue;
                        }

                        // A RENAME request has no overwrite option, so an existing target the user
                        // chose to replace is removed first.
                        if (overwrite)
                        {
                            await channel.RequestRemoveAsync(destPath, false);
                        }

                        await MoveItemAsync(transfer, item, destPath, channel);
                    }

                    item.isCompleted = true;
               } catch (Exception e)
                {
                    item.result = (CompletionCode)e.HResult;

                    if (e is OutOfMemoryException)
                    {
                        throw;
                    }
                }

                itemIndex++;
            }

            for (int index=transfer.sourceItems.Count-1; index>=0; index--)
            {
                Transfer.Item item = transfer.sourceItems[index];

                if (item.isDirectory)
                {
                    try
                    {
                        await channel.RequestRemoveAsync(item.path, true);
                    } catch (Exception)
                    {
                        // Best effort
                    }
                }
            }
        }

        /// <summary>
        /// The rename status becomes the item's result; a failure is recorded, not thrown.
        /// </summary>
        async Task MoveItemAsync(TransferResumable transfer, Transfer.Item item, string destPath, Channel channel)
        {
            int sftpError = await channel.RequestRenameAsync(item.path, destPath);
            item.result = FailCodeFromSftpError(sftpError);
        }

        public void NewDir(TransferNewDir transfer)
        {
            quickQueue.Enqueue(transfer);
        }

        /// <summary>
        /// The MKDIR status is stored as the transfer's result.
        /// </summary>
        async Task NewDirAsync(TransferNewDir transfer, Channel channel)
        {
             var sftpError = await channel.RequestMakeDirAsync(transfer.destPath);
             transfer.result = FailCodeFromSftpError(sftpError);
        }

        public void Put(TransferPut transfer)
        {
            if (transfer.isDetectingConflict)
            {
                detectQueue.Enqueue(transfer);
            } else
            {
                operationQueue.Enqueue(transfer);
            }
        }

        /// <summary>
        /// Uploads local items, which are opened with FileStream, so transfer.Evaluate runs here
        /// instead of the remote expansion. Directories are made with MKDIR. Files go through the
        /// remote conflict check and then PutItemAsync, and cancellation is checked between items.
        /// </summary>
        async Task PutAsync(TransferPut transfer, Channel channel)
        {
            transfer.Evaluate();

            int itemIndex = 0;

            while (itemIndex < transfer.sourceItems.Count)
            {
                if (transfer.cancel.IsCancellationRequested)
                {
                    return;
                }

                Transfer.Item item = transfer.sourceItems[itemIndex];
                string destPath = transfer.DestinationPath(item, true);

                if (item.isDirectory)
                {
                    // The temporary TransferNewDir's result is discarded, so an existing remote
                    // directory does not stop the upload.
                    await NewDirAsync(new TransferNewDir(destPath), channel);
                } else
                {
                    (bool exists, bool overwrite) = await ManageRemoteConflict(transfer, item, destPath, channel);

                    if (exists && !overwrite)
                    {
                        // An abort answer ends the loop but still lets the final progress report
                        // go out.
                        if (transfer.result == CompletionCode.FAIL_ABORTED) break;
                        itemIndex++;
                        continue;
                    }

                    using (FileStream file = new FileStream(item.path, FileMode.Open, FileAccess.Read))
                    {
                        await PutItemAsync(transfer, item, destPath, file, channel);
                        file.Close();
                    }
                }

                item.isCompleted = true;

                itemIndex++;
            }

            SignalProgress(transfer, true);
        }

        /// <summary>
        /// Uploads one stream with writes pipelined. Each RequestWriteAsync reads the next chunk
        /// and sends it under Channel's lock, while statusTask awaits the replies in order and
        /// CompleteWrite throws on any non-OK status. The target is created or truncated first.
        /// With isPreserveTime, the modification time is set on the handle after every write is
        /// acknowledged, and then the handle is closed.
        /// </summary>
        async Task PutItemAsync(TransferResumable transfer, Transfer.Item item, string targetPath, Stream stream, Channel channel)
        {
            var statusQueue = new AsyncFifo<TaskCompletionSource<WorkBuffer>>();

            Task statusTask = Task.Run(async () =>
            {
                while (true)
                {
                    var tcs = await statusQueue.DequeueAsync(upper.Combined.Token);
                    if (tcs == null)
                    {
                        break;
                    }

                    var done = await tcs.Task;
                    channel.CompleteWrite(done);
                }
            });

            byte[]? handle = null;

            try
            {
                var (replyStatus, replyHandle) = await channel.RequestOpenAsync(targetPath, SSH_FXF_READ | SSH_FXF_WRITE | SSH_FXF_CREAT | SSH_FXF_TRUNC);
                handle = replyHandle;

                if (handle == null)
                {
                    item.result = FailCodeFromSftpError(replyStatus);
                    return;
                }

                // Remote offsets come from item.progress while the stream is read sequentially, so
                // the stream's position has to correspond to item.progress on entry.
                while (item.progress < item.size)
                {
                    if (transfer.cancel.IsCancellationRequested)
                    {
                        item.result = CompletionCode.FAIL_ABORTED;
                        break;
                    }

                    // Same trimming as downloads: with 45000 bytes left, the chunks are 30000,
                    // then 15000.
                    int writeSize = ((item.size - item.progress) < 30000) ? (int)(item.size - item.progress) : TRANSFER_SIZE;

                    // There is no delay schedule here. Each iteration waits only until its request
                    // has been written.
                    var tcs = await channel.RequestWriteAsync(handle, stream, item.progress, writeSize);
                    statusQueue.Enqueue(tcs);

                    transfer.progress += writeSize;
                    item.progress += writeSize;

                    SignalProgress(transfer, false);

                    if (transfer.isPaused)
                    {
                        await transfer.WaitUnpauseAsync(upper.Combined.Token);
                    }
                }

                // Waiting for statusTask means every write has been acknowledged before the time
                // is set and the handle closed. A failed write surfaces here as an exception.
                statusQueue.Enqueue(null);
                await statusTask;

                if (transfer.isPreserveTime)
                {
                    await channel.RequestSetStatAsync(handle, item);
                }
            }
            catch (TaskCanceledException)
            {
                item.result = CompletionCode.FAIL_ABORTED;
            }
            catch (Exception e)
            {
                item.result = (CompletionCode)e.HResult;
            }
            finally
            {
                // After normal completion this marker is left unread. On the error paths it ends
                // statusTask if that task is still waiting.
                statusQueue.Enqueue(null);
                await channel.RequestCloseAsync(handle);
            }
        }

        public void PutFromMem(TransferMemPut transfer)
        {
            operationQueue.Enqueue(transfer);
        }

        /// <summary>
        /// Listing runs on quickQueue, and listItems is filled by the time TransferCompleted is
        /// called.
        /// </summary>
        public void QueryList(TransferList transfer)
        {
            quickQueue.Enqueue(transfer);
        }

        /// <summary>
        /// Remote pre-flight for put, copy and move. Each file's destination is looked up and
        /// marked FAIL_FILE_DOES_EXIST when a regular file is there. Directory items are neither
        /// checked nor marked completed.
        /// </summary>
        async Task RemoteDetectAsync(TransferResumable transfer, Channel channel)
        {
            transfer.Evaluate();

            int itemIndex = 0;

            while (itemIndex < transfer.sourceItems.Count)
            {
                Transfer.Item item = transfer.sourceItems[itemIndex];
                try
                {
                    string path = transfer.DestinationPath(item, true);

                    if (!item.isDirectory)
                    {
                        FileType fileType = await GetRemoteFileTypeAsync(path, channel);
                        if (fileType == FileType.FILE)
                        {
                            item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                        }

                        item.isCompleted = true;
                    }
                } catch (Exception e)
                {
                    item.result = (CompletionCode)e.HResult;

                    if (e is OutOfMemoryException)
                    {
                        throw;
                    }
                }

                itemIndex++;
            }
        }

        /// <summary>
        /// Returns (exists, overwrite), where a target that is not a regular file counts as absent.
        /// When it exists, a transfer set to skip, or a resumed item carrying an earlier result, is
        /// skipped at once. isOverwrite overwrites without asking; otherwise Upper is asked. The
        /// _ALL answers set transfer flags so later items skip the prompt, ABORT also sets the
        /// transfer result, and an unknown answer marks the item aborted and the transfer
        /// FAIL_INVALID_ARG.
        /// </summary>
        async Task<(bool exists, bool overwrite)> ManageRemoteConflict(TransferResumable transfer, Transfer.Item item, string destPath, Channel channel)
        {
            bool exists = false;
            bool overwrite = false;

            if (await GetRemoteFileTypeAsync(destPath, channel) == FileType.FILE)
            {
                exists = true;

                // Checked before isOverwrite, so on resume an item with any recorded result is
                // skipped even when overwriting is on.
                if (transfer.isSkip || (transfer.isResuming && item.result != CompletionCode.SUCCESS))
                {
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    return (exists, overwrite);
                }

                if (!transfer.isOverwrite)
                {
                    switch (await upper.FileExistsAsync(destPath))
                    {
                        case FileExistsResponse.FILE_EXISTS_SKIP_ALL:
                            transfer.isSkip = true;
                            item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                            break;

                        case FileExistsResponse.FILE_EXISTS_SKIP:
                            item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                            break;

                        case FileExistsResponse.FILE_EXISTS_ABORT:
                            item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                            transfer.result = CompletionCode.FAIL_ABORTED;
                            break;

                        case FileExistsResponse.FILE_EXISTS_OVERWRITE_ALL:
                            transfer.isOverwrite = true;
                            overwrite = true;
                            break;

                        case FileExistsResponse.FILE_EXISTS_OVERWRITE:
                            overwrite = true;
                            break;

                        default:
                            item.result = CompletionCode.FAIL_ABORTED;
                            transfer.result = CompletionCode.FAIL_INVALID_ARG;
                            break;
                    }
                } else
                {
                    overwrite = true;
                }
            }

            return (exists, overwrite);
        }

        public void Rename(TransferRename transfer)
        {
            quickQueue.Enqueue(transfer);
        }

        /// <summary>
        /// In detect mode, only reports through STAT whether the new name is taken, without
        /// renaming. Otherwise the conflict is settled first, an occupied target is removed when
        /// overwriting, and the RENAME status becomes the transfer result.
        /// </summary>
        async Task RenameAsync(TransferRename transfer, Channel channel)
        {
            if (transfer.isDetectingConflict)
            {
                var (replyStatus, attr) = await channel.RequestStatAsync(transfer.destPath);
                if (attr != null)
                {
                    transfer.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                }

                // The item is marked completed even though nothing was renamed.
                transfer.sourceItems[0].isCompleted = true;
                return;
            }

            (bool exists, bool overwrite) = await ManageRemoteConflict(transfer, transfer.sourceItems[0], transfer.destPath, channel);

            if (exists && !overwrite)
            {
                return; 
            }

            if (overwrite)
            {
                await channel.RequestRemoveAsync(transfer.destPath, false);
            }

            int sftpError = await channel.RequestRenameAsync(transfer.sourceItems[0].path, transfer.destPath);

            transfer.result = FailCodeFromSftpError(sftpError);
            transfer.sourceItems[0].isCompleted = true;
        }

        /// <summary>
        /// transfer.Resume applies the overwrite choices. Renames then go to quickQueue and every
        /// other type to operationQueue, whichever queue they came from.
        /// </summary>
        public TransferResumable Resume(TransferResumable transfer, bool isOverwrite, string[] overwritePaths)
        {
            transfer.Resume(isOverwrite, overwritePaths);

            if (transfer is TransferRename)
            {
                quickQueue.Enqueue(transfer);
            } else
            {
                operationQueue.Enqueue(transfer);
            }

            return transfer;
        }

        public void SetShowHidden(bool show)
        {
            isShowHidenFiles = show;
        }

        public void SetTransferBufferSize(int bufferSize)
        {
            // We cannot create a stream with a larger buffer capacity, so it not worth allocating.
        }

        /// <summary>
        /// Throttles progress callbacks to one per PROGRESS_INTERVAL across all transfers, and
        /// isLast forces a report. After a report at tick 1000, a call at 1250 is dropped and one
        /// at 1251 goes out.
        /// </summary>
        void SignalProgress(TransferResumable transfer, bool isLast)
        {
            long now = Environment.TickCount64;

            if (((now - lastTransferProgress) > PROGRESS_INTERVAL) | isLast)
            {
                upper.SendProgress(transfer, transfer.progress, transfer.size, isLast);

                lastTransferProgress = now;
            }
        }

        /// <summary>
        /// Multiplexes SFTP requests over one session channel. Each request takes the lock, gets
        /// the next id, registers a completion source under it and writes its packet before
        /// releasing the lock, so ids rise in send order and packets never interleave. The reply is
        /// awaited after release, so other loops can send meanwhile. DoReadLoopAsync completes the
        /// source with a pooled buffer that the consumer must return.
        /// </summary>
        class Channel
        {
            readonly Ssh.SessionChannel channel;

            /// <summary>
            /// Last id handed out; changed only while holding mutex.
            /// </summary>
            int                         currentId = 0;
            readonly SemaphoreSlim                mutex = new SemaphoreSlim(1);

            /// <summary>
            /// Requests awaiting replies, keyed by id. An entry is removed when its reply arrives.
            /// </summary>
            readonly ConcurrentDictionary<int, TaskCompletionSource<WorkBuffer>> pendingRequests = new ConcurrentDictionary<int, TaskCompletionSource<WorkBuffer>>();
            /// <summary>
            /// Pool for incoming packets. Each reply buffer taken here is returned by the code that
            /// parses it.
            /// </summary>
            readonly WorkBufferPool     readBuffers = new WorkBufferPool();

            readonly Upper              upper;

            public Channel(Ssh.SessionChannel channel, Upper upper)
            {
                this.channel = channel;
                this.upper = upper;

                // The read loop starts at construction, so a Channel may only be created once all
                // direct reads on the session channel are done.
                _ = Task.Run(DoReadLoopAsync);
            }

            /// <summary>
            /// Handles a READ reply. DATA writes its payload, which follows the type, id and length
            /// bytes, hence offset 9. A STATUS of EOF writes nothing, and any other status or type
            /// throws. The buffer goes back to the pool in every case.
            /// </summary>
            public async Task CompleteReadAsync(WorkBuffer reply, Stream stream)
            {
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        int status = reply.Span.Unpack32(5);

                        if (status == SSH_FX_EOF)
                        {
                            return; // EOF
                        }

                        if (status != SSH_FX_OK)
                        {
                            throw new FailException(Sftp.FailCodeFromSftpError(status));
                        }
                    } else if (reply[0] == SSH_FXP_DATA)
                    {
                        int size = reply.Span.Unpack32(5);

                        // Rejects a length that would run past the received packet.
                        if (9 + size > reply.Size)
                        {
                            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
                        }

                        await stream.WriteAsync(reply.Memory.Slice(9, size));
                    } else
                    {
                        upper.LogMessage($"Unexpected reply: {reply[0]}");
                        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
                    }
                } finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// Handles a WRITE reply. Only a STATUS with code 0 is accepted; anything else throws,
            /// and statusTask passes the exception on to PutItemAsync.
            /// </summary>
            public void CompleteWrite(WorkBuffer reply)
            {
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        int status = reply.Span.Unpack32(5);

                        if (status != 0)
                        {
                            throw new FailException(Sftp.FailCodeFromSftpError(status));
                        }
                    } else
                    {
                        upper.LogMessage($"Unexpected reply: {reply[0]}");
                        throw new FailException(CompletionCode.FAIL);
                    }
                } finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// Reads packets until reading fails. The 4-byte length is read into the buffer start
            /// and then overwritten by the body, so reply[0] is the type byte and bytes 1 to 4 are
            /// the request id.
            /// </summary>
            async Task DoReadLoopAsync()
            {
                try
                {
                    for (;;)
                    {
                        var reply = readBuffers.Get();

                        var mem = reply.AllocMemory(0, 4);
                        await channel.ReadExactlyAsync(mem, upper.Cancel.Token);
                        int replySize = mem.Span.Unpack32(0);

                        mem = reply.AllocMemory(0, replySize);
                        await channel.ReadExactlyAsync(mem, upper.Cancel.Token);

                        var replySpan = reply.AsSpan(0, replySize);
                        int recipient = replySpan.Unpack32(1);

                        // Only ids still registered are completed; other replies are ignored.
                        if (pendingRequests.TryRemove(recipient, out var tcs))
                        {
                            tcs.SetResult(reply);
                        }
                    }
                } catch (Exception e)
                {
                    // Faulting every pending source wakes all waiting callers with the read error
                    // instead of leaving them blocked.
                    foreach(var kvp in pendingRequests)
                    {
                        kvp.Value.SetException(e);
                    }
                }
            }

            /// <summary>
            /// ATTRS reply: the type byte, the id, then an attribute block.
            /// </summary>
            Attributes ParseAttrs(Span<byte> data)
            {
                int index = 1;

                int replyId = data.ReadSshInt32(ref index);
                Attributes attr = ReadAttributes(data, ref index);

                if (upper.VerboseLevel > 0) upper.LogVerbose($"{replyId}<- attrs reply");

                return attr;
            }

            /// <summary>
            /// The handle is copied out with ToArray because the pooled reply buffer is reused once
            /// the caller returns it.
            /// </summary>
            byte[] ParseHandle(Span<byte> data)
            {
                int index = 1;

                int replyId = data.ReadSshInt32(ref index);
                var handle = data.ReadSshString(ref index);

                if (upper.VerboseLevel > 0) upper.LogVerbose($"{replyId}<- handle reply: {Convert.ToBase64String(handle)}");

                return handle.ToArray();
            }

            /// <summary>
            /// NAME reply: a count followed by that many entries, each a file name, a long display
            /// name and attributes. The long name is read only to move the index past it, and
            /// directories get size 0.
            /// </summary>
            ListItem[] ParseName(Span<byte> data)
            {
                int index = 1;

                int replyId = data.ReadSshInt32(ref index);
                int count = data.ReadSshInt32(ref index);

                if (upper.VerboseLevel > 0) upper.LogVerbose($"{replyId}<- name reply");

                var list = new ListItem[count];

                for (int itemIndex = 0; itemIndex < count; itemIndex++)
                {
                    string fileName = data.ReadSshUtf8String(ref index);
                    string longName = data.ReadSshUtf8String(ref index);
                    var attr = ReadAttributes(data, ref index);

                    var item = new ListItem()
                    {
                        FileName = fileName,
                        Modify = Helper.DateTimeFromUtcEpoch(attr.mtime),
                        IsDirectory = attr.IsDirectory,
                        Size = attr.IsDirectory ? 0 : attr.size
                    };

                    list[itemIndex] = item;
                }

                return list;
            }

            /// <summary>
            /// The message and language tag are decoded only for verbose logging; the numeric
            /// status is returned either way.
            /// </summary>
            int ParseStatus(Span<byte> data)
            {
                int index = 1;

                int replyId = data.ReadSshInt32(ref index);
                int status = data.ReadSshInt32(ref index);

                if (upper.VerboseLevel > 0)
                {
                    string message = data.ReadSshUtf8String(ref index);
                    string tag = data.ReadSshUtf8String(ref index);

                    upper.LogVerbose($"{replyId}<- status reply: {StringFromSftpCode(status)} message: {message} tag: {tag}");
                }

                return status;
            }

            /// <summary>
            /// Reads a flag word, then only the flagged fields in fixed order: 64-bit size, uid and
            /// gid, permissions, then access and modify times as 32-bit seconds. Extended name/data
            /// pairs are read and discarded only to move the index past them.
            /// </summary>
            static Attributes ReadAttributes(Span<byte> data, ref int index)
            {
                Attributes attr = new Attributes();

                int flags = data.ReadSshInt32(ref index);

                if ((flags & SSH_FILEXFER_ATTR_SIZE) != 0)
                {
                    attr.size = data.ReadSshInt64(ref index);
                }
                if ((flags & SSH_FILEXFER_ATTR_UIDGID) != 0)
                {
                    attr.uid = data.ReadSshInt32(ref index);
                    attr.gid = data.ReadSshInt32(ref index);
                }
                if ((flags & SSH_FILEXFER_ATTR_PERMISSIONS) != 0)
                {
                    attr.permissions = data.ReadSshInt32(ref index);
                }
                if ((flags & SSH_FILEXFER_ATTR_ACMODTIME) != 0)
                {
                    attr.atime = data.ReadSshInt32(ref index);
                    attr.mtime = data.ReadSshInt32(ref index);
                }
                if ((flags & SSH_FILEXFER_ATTR_EXTENDED) != 0)
                {
                    int extraCount = data.ReadSshInt32(ref index);
                    for (int i = 0; i < extraCount; i++)
                    {
                        var fileType = data.ReadSshString(ref index);
                        var fileData = data.ReadSshString(ref index);
                    }
                }

                return attr;
            }

            /// <summary>
            /// Closing a null handle reports OK without sending anything, so callers can close
            /// unconditionally in finally blocks.
            /// </summary>
            public async Task<int> RequestCloseAsync(byte[]? handle)
            {
                if (handle == null)
                {
                    return SSH_FX_OK;
                }

                TaskCompletionSource<WorkBuffer>? tcs;

                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    tcs = new TaskCompletionSource<WorkBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8(SSH_FXP_CLOSE);
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(handle);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                    if (upper.VerboseLevel > 0) upper.LogVerbose($"{currentId}-> close request: {Convert.ToBase64String(handle)}");
                }
                finally
                {
                    mutex.Release();
                }

                // The wait happens outside the lock, so other requests can be sent while this one
                // is pending.
                var reply = await tcs.Task;
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        return ParseStatus(reply.Span);
                    }

                    upper.LogMessage($"Unexpected reply: {reply[0]}");
                    throw new FailException(CompletionCode.FAIL);

                } finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// MKDIR carries a permissions attribute with a fixed mode value. The raw status is
            /// returned, and each caller decides whether a failure matters.
            /// </summary>
            public async Task<int> RequestMakeDirAsync(string path)
            {
                TaskCompletionSource<WorkBuffer>? tcs;

                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    tcs = new TaskCompletionSource<WorkBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8(SSH_FXP_MKDIR);
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(path);
                    request.WriteSshInt32(SSH_FILEXFER_ATTR_PERMISSIONS);
                    request.WriteSshInt32(16895);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                    if (upper.VerboseLevel > 0) upper.LogVerbose($"{currentId}-> make dir request: {path}");
                }
                finally
                {
                    mutex.Release();
                }

                var reply = await tcs.Task;
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        return ParseStatus(reply.Span);
                    }

                    upper.LogMessage($"Unexpected reply: {reply[0]}");
                    throw new FailException(CompletionCode.FAIL);
                }
                finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// OPEN sends the caller's flags plus a permissions attribute with a fixed value for a
            /// newly created file. A STATUS reply means failure and yields a null handle; a HANDLE
            /// reply yields status OK.
            /// </summary>
            public async Task<(int Status, byte[]? Handle)> RequestOpenAsync(string path, int flags)
            {
                TaskCompletionSource<WorkBuffer>? tcs;

                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    tcs = new TaskCompletionSource<WorkBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8(SSH_FXP_OPEN);
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(path);
                    request.WriteSshInt32(flags);
                    request.WriteSshInt32(SSH_FILEXFER_ATTR_PERMISSIONS);
                    request.WriteSshInt32(438);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                    if (upper.VerboseLevel > 0) upper.LogVerbose($"{currentId}-> open request: {path}");
                }
                finally
                {
                    mutex.Release();
                }

                var reply = await tcs.Task;
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        return (ParseStatus(reply.Span), null);
                    }

                    if (reply[0] == SSH_FXP_HANDLE)
                    {
                        return (SSH_FX_OK, ParseHandle(reply.Span));
                    }

                    upper.LogMessage($"Unexpected reply: {reply[0]}");
                    throw new FailException(CompletionCode.FAIL);
                }
                finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// Same reply handling as RequestOpenAsync; the request carries only the path.
            /// </summary>
            public async Task<(int Status, byte[]? Handle)> RequestOpenDirAsync(string path)
            {
                TaskCompletionSource<WorkBuffer>? tcs;

                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    tcs = new TaskCompletionSource<WorkBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8(SSH_FXP_OPENDIR);
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(path);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                    if (upper.VerboseLevel > 0) upper.LogVerbose($"{currentId}-> open dir request: {path}");
                }
                finally
                {
                    mutex.Release();
                }

                var reply = await tcs.Task;
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        return (ParseStatus(reply.Span), null);
                    }

                    if (reply[0] == SSH_FXP_HANDLE)
                    {
                        return (SSH_FX_OK, ParseHandle(reply.Span));
                    }

                    upper.LogMessage($"Unexpected reply: {reply[0]}");
                    throw new FailException(CompletionCode.FAIL);
                }
                finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// Returns the pending completion source without awaiting the reply, so GetItemAsync
            /// can keep several reads outstanding. Whoever awaits it owns the buffer; here that is
            /// CompleteReadAsync, which returns it to the pool.
            /// </summary>
            public async Task<ReadCompletionSource> RequestReadAsync(byte[] handle, long offset, int size)
            {
                ReadCompletionSource tcs;

                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    tcs = new ReadCompletionSource();
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8(SSH_FXP_READ);
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(handle);
                    request.WriteSshInt64(offset);
                    request.WriteSshInt32(size);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                }
                finally
                {
                    mutex.Release();
                }

                return tcs;
            }
            
            /// <summary>
            /// One READDIR batch. A NAME reply yields entries; a STATUS reply, EOF at the end of
            /// the listing, yields null items.
            /// </summary>
            public async Task<(int Status, ListItem[]? Items)> RequestReadsDirAsync(byte[] handle)
            {
                TaskCompletionSource<WorkBuffer>? tcs;

                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    tcs = new TaskCompletionSource<WorkBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8(SSH_FXP_READDIR);
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(handle);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                    if (upper.VerboseLevel > 0) upper.LogVerbose($"{currentId}-> read dir request");
                }
                finally
                {
                    mutex.Release();
                }

                var reply = await tcs.Task;
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        return (ParseStatus(reply.Span), null);
                    }

                    if (reply[0] == SSH_FXP_NAME)
                    {
                        return (SSH_FX_OK, ParseName(reply.Span));
                    }

                    upper.LogMessage($"Unexpected reply: {reply[0]}");
                    throw new FailException(CompletionCode.FAIL);
                }
                finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// The server answers with a NAME reply whose first entry is the resolved path. An
            /// empty list gives an empty string.
            /// </summary>
            public async Task<(int Status, string? Path)> RequestRealPathAsync(string path)
            {
                TaskCompletionSource<WorkBuffer>? tcs;

                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    tcs = new TaskCompletionSource<WorkBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8(SSH_FXP_REALPATH);
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(path);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                    if (upper.VerboseLevel > 0) upper.LogVerbose($"{currentId}-> real path request: {path}");
                }
                finally
                {
                    mutex.Release();
                }

                var reply = await tcs.Task;
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        return (ParseStatus(reply.Span), null);
                    }

                    if (reply[0] == SSH_FXP_NAME)
                    {
                        ListItem[] items = ParseName(reply.Span);

                        if (items.Length == 0)
                        {
                            return (SSH_FX_OK, string.Empty);
                        }

                        return (SSH_FX_OK, items[0].FileName);
                    }

                    upper.LogMessage($"Unexpected reply: {reply[0]}");
                    throw new FailException(CompletionCode.FAIL);
                }
                finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// isDir chooses RMDIR instead of REMOVE, and the status is returned for the caller to
            /// interpret.
            /// </summary>
            public async Task<int> RequestRemoveAsync(string path, bool isDir)
            {
                TaskCompletionSource<WorkBuffer>? tcs;

                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    tcs = new TaskCompletionSource<WorkBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8((byte)(isDir ? SSH_FXP_RMDIR : SSH_FXP_REMOVE));
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(path);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                    if (upper.VerboseLevel > 0) upper.LogVerbose($"{currentId}-> remove request: {path}");
                }
                finally
                {
                    mutex.Release();
                }

                var reply = await tcs.Task;
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        return ParseStatus(reply.Span);
                    }

                    upper.LogMessage($"Unexpected reply: {reply[0]}");
                    throw new FailException(CompletionCode.FAIL);
                }
                finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// RENAME carries only the two paths, so callers that overwrite remove the target
            /// beforehand.
            /// </summary>
            public async Task<int> RequestRenameAsync(string oldPath, string newPath)
            {
                TaskCompletionSource<WorkBuffer>? tcs;

                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    tcs = new TaskCompletionSource<WorkBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8(SSH_FXP_RENAME);
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(oldPath);
                    request.WriteSshString(newPath);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                    if (upper.VerboseLevel > 0) upper.LogVerbose($"{currentId}-> rename request: {oldPath} -> {newPath}");
                }
                finally
                {
                    mutex.Release();
                }

                var reply = await tcs.Task;
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        return ParseStatus(reply.Span);
                    }

                    upper.LogMessage($"Unexpected reply: {reply[0]}");
                    throw new FailException(CompletionCode.FAIL);
                }
                finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// FSETSTAT on an open handle with only the time flag set, sending the item's
            /// modification time as both access and modify time. The value is whole seconds since
            /// the Unix epoch, truncated to int; 90.7 seconds past the epoch gives 90.
            /// </summary>
            public async Task<int> RequestSetStatAsync(byte[] handle, Transfer.Item item)
            {
                int epochTime = (int)(item.modify.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

                TaskCompletionSource<WorkBuffer>? tcs;

                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    tcs = new TaskCompletionSource<WorkBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8(SSH_FXP_FSETSTAT);
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(handle);
                    request.WriteSshInt32(SSH_FILEXFER_ATTR_ACMODTIME);
                    request.WriteSshInt32(epochTime);
                    request.WriteSshInt32(epochTime);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                    if (upper.VerboseLevel > 0) upper.LogVerbose($"{currentId}-> set stat request");
                }
                finally
                {
                    mutex.Release();
                }

                var reply = await tcs.Task;
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        return ParseStatus(reply.Span);
                    }

                    upper.LogMessage($"Unexpected reply: {reply[0]}");
                    throw new FailException(CompletionCode.FAIL);
                }
                finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// An ATTRS reply gives attributes with status OK; a STATUS reply gives null attributes
            /// and the server's code.
            /// </summary>
            public async Task<(int Status, Attributes? Attr)> RequestStatAsync(string path)
            {
                TaskCompletionSource<WorkBuffer>? tcs;

                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    tcs = new TaskCompletionSource<WorkBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8(SSH_FXP_STAT);
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(path);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                    if (upper.VerboseLevel > 0) upper.LogVerbose($"{currentId}-> stat request: {path}");
                }
                finally
                {
                    mutex.Release();
                }

                var reply = await tcs.Task;
                try
                {
                    if (reply[0] == SSH_FXP_STATUS)
                    {
                        return (ParseStatus(reply.Span), null);
                    }

                    if (reply[0] == SSH_FXP_ATTRS)
                    {
                        return (SSH_FX_OK, ParseAttrs(reply.Span));
                    }

                    upper.LogMessage($"Unexpected reply: {reply[0]}");
                    throw new FailException(CompletionCode.FAIL);
                }
                finally
                {
                    readBuffers.Return(reply);
                }
            }

            /// <summary>
            /// Builds the WRITE packet in place. StartString opens the data string's length prefix,
            /// writeSize bytes are read from the stream straight into the packet, and then the
            /// inner and outer lengths are completed. Reading inside the lock keeps stream order
            /// matched to the ids and offsets. ReadExactlyAsync throws if the stream ends early.
            /// The source is returned without awaiting the reply.
            /// </summary>
            public async Task<TaskCompletionSource<WorkBuffer>> RequestWriteAsync(byte[] handle, Stream stream, long offset, int writeSize)
            {
                try
                {
                    await mutex.WaitAsync(upper.Cancel.Token);

                    currentId++;

                    var tcs = new TaskCompletionSource<WorkBuffer>(TaskCreationOptions.RunContinuationsAsynchronously);
                    pendingRequests[currentId] = tcs;

                    WorkBuffer request = new WorkBuffer(100);
                    int start = request.StartString();
                    request.WriteSshInt8(SSH_FXP_WRITE);
                    request.WriteSshInt32(currentId);
                    request.WriteSshString(handle);
                    request.WriteSshInt64(offset);
                    int dataStart = request.StartString();
                    var allocation = request.AllocMemory(request.Size, writeSize);
                    await stream.ReadExactlyAsync(allocation);
                    request.CompleteString(dataStart);
                    request.CompleteString(start);

                    await channel.WriteAsync(request.Memory, upper.Cancel.Token);
                    
                    return tcs;
                }
                finally
                {
                    mutex.Release();
                }
            }

            /// <summary>
            /// Text for status codes in verbose logs; unknown values show their number.
            /// </summary>
            static string StringFromSftpCode(int code)
            {
                switch (code)
                {
                    case SSH_FX_OK: return "ok";
                    case SSH_FX_EOF: return "eof";
                    case SSH_FX_NO_SUCH_FILE: return "no such file";
                    case SSH_FX_PERMISSION_DENIED: return "permission denied";
                    case SSH_FX_FAILURE: return "failure";
                    case SSH_FX_BAD_MESSAGE: return "bad message";
                    case SSH_FX_NO_CONNECTION: return "no connection";
                    case SSH_FX_CONNECTION_LOST: return "connection lost";
                    case SSH_FX_OP_UNSUPPORTED: return "op unsupported";
                    default: return $"unknown {code}";
                }
            }
        }

        /// <summary>
        /// Completion source for READ requests that records the tick count when it is created.
        /// </summary>
        class ReadCompletionSource : TaskCompletionSource<WorkBuffer>
        {
            public readonly long sentTick = Environment.TickCount64;
        }
    }
}
