/*
 * Runs an FTP session on a background task with two loops fed by asynchronous queues. Listing,
 * new-directory, rename and connectivity requests go to a main loop that shares one control
 * connection, while get, put, delete and move go to an operation loop on a second channel. Each
 * public request method builds a transfer, enqueues it and returns it at once so the caller can
 * track or abort it, and every processed item is reported through Upper.TransferCompleted. Connect
 * starts the session, and Disconnect queues a plain Transfer on each queue to end both loops.
 * Settings read at session start are kept in public fields of this instance, which is passed to
 * both channels.
 */
using System.Collections.Concurrent;
using System.Security;
using System.Security.Cryptography.X509Certificates;


namespace Daldevel.Protocols.Core
{
    class Ftp
    {
        readonly Upper upper;
        /// <summary>
        /// The main queue feeds DoMainAsync and the operation queue feeds DoOperationAsync; each
        /// loop awaits one item to completion before dequeuing the next.
        /// </summary>
        readonly AsyncFifo<Transfer> mainQueue = new(), operationQueue = new();

        /// <summary>
        /// Returned as-is by GetHomeDir; it starts empty.
        /// </summary>
        public string homeDir = "";
        public string host = "";
        public bool isControlSecure;
        public bool isEprtDisabled;
        public bool isEpsvDisabled;
        public bool isExplicitSsl;
        /// <summary>
        /// Fixed at construction; DoSessionAsync rejects a proxy unless this is true.
        /// </summary>
        public readonly bool isPassive;
        public bool isSecureData;
        public bool isSizeSupport;
        public bool isUtf8Support;
        public bool logCommandReply;
        public int port;
        public ProxySsh? proxySsh;
        public ProxyType proxyType;
        /// <summary>
        /// Defaults to 64 KiB and is replaced without checks by SetTransferBufferSize.
        /// </summary>
        public int transferBufferSize = 65536;
        public bool useSsl;

        public Ftp(Upper upper, bool isPassive)
        {
            this.isPassive = isPassive;
            this.upper = upper;
        }

        /// <summary>
        /// With null, the session-wide token is cancelled, which both channels and both queue waits
        /// use, so the whole session stops; otherwise only that transfer's own token is cancelled.
        /// </summary>
        public void Abort(Transfer? transfer)
        {
            if (transfer == null)
                upper.Cancel.Cancel();
            else
                transfer.cancel.Cancel();
        }

        /// <summary>
        /// Dispatches main-queue items by type on the already open main connection, turns any
        /// failure into a result code, and returns when it meets a plain Transfer.
        /// </summary>
        async Task DoMainAsync(FtpChannel channel, Connection connection)
        {
            while (true)
            {
                var transfer = await mainQueue.DequeueAsync(upper.Cancel.Token);

                try
                {
                    switch (transfer)
                    {
                        case TransferList list:
                            await channel.ListAsync(list, connection);
                            break;

                        case TransferNewDir newDir:
                            await channel.NewDirAsync(newDir, connection);
                            break;

                        case TransferRename rename:
                            await channel.RenameAsync(rename, connection);
                            break;

                        case TransferIsConnected isConnected:
                            await channel.IsConnectedAsync(isConnected, connection);
                            break;

                        // Matches any other non-null type, so a plain Transfer ends the loop
                        // without being reported as completed.
                        case not null:
                            // A plain transfer signals the main component to stop
                            return;
                    }
                }
                catch (TaskCanceledException)
                {
                    // A cancelled operation marks the transfer aborted, and the loop goes on to
                    // the next item.
                    transfer.result = CompletionCode.FAIL_ABORTED;
                }
                catch (Exception e)
                {
                    // The exception's HResult is used directly as the completion code.
                    transfer.result = (CompletionCode)e.HResult;
                }

                // Reached after success and after either failure path, so each processed item is
                // reported once.
                upper.TransferCompleted(transfer);
            }
        }

        async Task DoOperationAsync(FtpChannel channel)
        {
            // The connection object is obtained once and passed to every operation transfer.
            var control = channel.GetConnection(false);

            while (true)
            {
                var transfer = await operationQueue.DequeueAsync(upper.Cancel.Token);

                try
                {
                    switch (transfer)
                    {
                        case TransferGet get:
                            await channel.GetAsync(get, control);
                            break;

                        case TransferMemGet memGet:
                            await channel.MemGetAsync(memGet, control);
                            break;

                        case TransferPut put:
                            await channel.PutAsync(put, control);
                            break;

                        case TransferMemPut memPut:
                            await channel.MemPutAsync(memPut, control);
                            break;

                        case TransferDelete delete:
                            await channel.DeleteAsync(delete, control);
                            break;

                        case TransferMove move:
                            await channel.MoveAsync(move, control);
                            break;

                        // Matches any other non-null type, so a plain Transfer ends the loop
                        // without being reported as completed.
                        case not null:
                            // A plain transfer signals the operation component to stop
                            return;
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
                finally
                {
                    // Runs after every item, including failures and the stop signal, so Close is
                    // called on the shared object before the next transfer reuses it.
                    control.Close();
                }

                upper.TransferCompleted(transfer);
            }
        }

        /// <summary>
        /// Reads settings, connects the main channel, starts both loops, then waits for both to
        /// end; any exception, including a failed connect, goes to SendResult, and Disconnected is
        /// always signalled afterwards.
        /// </summary>
        async Task DoSessionAsync()
        {
            try
            {
                if (upper.VerboseLevel > 0)
                    upper.LogVerbose($"Starting FTP, verbose level: {upper.VerboseLevel}");

                // Without a host this throws FAIL_INVALID_ARG before any connection is tried.
                host = upper.String(CommonProperty.HOST_NAME) ?? throw new FailException(CompletionCode.FAIL_INVALID_ARG, "No host provided");
                port = (int)upper.Value(CommonProperty.PORT);
                useSsl = upper.Value(CommonProperty.FTP_USE_SSL) != 0;

                if (useSsl)
                {
                    // A zero FTP_IMPLICIT_SSL selects explicit SSL; any nonzero value selects
                    // implicit.
                    isExplicitSsl = upper.Value(CommonProperty.FTP_IMPLICIT_SSL) == 0; // Default to explicit SSL
                    isSecureData = upper.Value(CommonProperty.FTP_SECURE_DATA) != 0; // Default to not SSL protecting data connections
                    isControlSecure = upper.Value(CommonProperty.FTP_SECURE_CONTROL) != 0; // Default to not SSL protecting the control connection

                    if (upper.VerboseLevel > 0)
                        upper.LogVerbose($"Using SSL: {(isExplicitSsl ? "explicit" : "implicit")}, control {(isControlSecure ? "secure" : "clear")}, data {(isSecureData ? "secure" : "clear")}");
                }
                else
                {
                    // Without SSL all three flags are forced off whatever the other properties
                    // say.
                    isExplicitSsl = false;
                    isSecureData = false;
                    isControlSecure = false;
                }

                proxyType = DaldevelProtocolsHelper.GetProxyType(upper);

                if (upper.VerboseLevel > 0)
                    upper.LogVerbose($"Using proxy type: {proxyType}");

                // A proxy needs passive mode; with active mode the session fails before
                // connecting.
                if (proxyType != ProxyType.PROXY_NONE && !isPassive)
                    throw new FailException(CompletionCode.FTP_FAIL_ACTIVE_MODE_CONFLICT);

                // The property is inverted: NO_COMMAND_REPLY_LOG of 0 turns command/reply logging
                // on.
                logCommandReply = upper.Value(CommonProperty.NO_COMMAND_REPLY_LOG) == 0;

                if (upper.VerboseLevel > 0)
                    upper.LogVerbose($"Initiating FTP control connection");

                // Both channels share the session token, so Abort(null) reaches work on either
                // one.
                var mainChannel = new FtpChannel(this, 0, upper) { CancellationToken = upper.Cancel.Token };
                var operationChannel = new FtpChannel(this, 1, upper) { CancellationToken = upper.Cancel.Token };

                // If this throws, neither loop starts and Connected is never signalled.
                var connection = await mainChannel.ConnectMainAsync();
                var mainTask = DoMainAsync(mainChannel, connection);
                var operationTask = DoOperationAsync(operationChannel);
                // Signalled only after the main connection is up and both loops have been started.
                upper.Connected();

                try
                {
                    // If one loop ends early, this still waits for the other to stop.
                    await Task.WhenAll([mainTask, operationTask]);
                }
                finally
                {
                    // The main connection is closed however the loops end.
                    connection.Close();
                }
            }
            catch (Exception e)
            {
                upper.SendResult(e);
            }

            upper.Disconnected();
        }

        public bool IsPauseSupported => false;

        public void Connect()
        {
            // Returns immediately; the outcome arrives later through Connected, SendResult and
            // Disconnected.
            Task.Run(DoSessionAsync);
        }

        public Transfer Delete(string[] paths)
        {
            var transfer = new TransferDelete(paths);
            operationQueue.Enqueue(transfer);
            return transfer;
        }

        public void Disconnect()
        {
            // The plain Transfer instances are queued behind pending items, so queued work runs
            // before each loop stops.
            mainQueue.Enqueue(new());
            operationQueue.Enqueue(new());
        }

        public Transfer QueryList(string path)
        {
            var transfer = new TransferList(path);
            mainQueue.Enqueue(transfer);
            return transfer;
        }

        public Transfer Get(string destinationDir, string[] sourcePaths, TransferMode mode, bool isAscii)
        {
            var transfer = new TransferGet(sourcePaths, destinationDir, mode);
            operationQueue.Enqueue(transfer);
            return transfer;
        }

        public Transfer GetToMem(byte[] buffer, string sourcePath)
        {
            // The stream wraps the caller's array, so downloaded bytes land in that array, which
            // cannot grow beyond its length.
            var transfer = new TransferMemGet(new MemoryStream(buffer), sourcePath);
            operationQueue.Enqueue(transfer);
            return transfer;
        }

        public string GetHomeDir()
        {
            return homeDir;
        }

        public Transfer IsConnected(string path)
        {
            var transfer = new TransferIsConnected(path);
            mainQueue.Enqueue(transfer);
            return transfer;
        }

        public Transfer NewDir(string path)
        {
            var transfer = new TransferNewDir(path);
            mainQueue.Enqueue(transfer);
            return transfer;
        }

        public Transfer Move(string destinationDir, string[] sourcePaths, TransferMode mode)
        {
            var transfer = new TransferMove(sourcePaths, destinationDir, mode);
            operationQueue.Enqueue(transfer);
            return transfer;
        }

        public Transfer Put(string destinationDir, string[] sourcePaths, TransferMode mode, bool isAscii)
        {
            var transfer = new TransferPut(sourcePaths, destinationDir, mode);
            operationQueue.Enqueue(transfer);
            return transfer;
        }

        public Transfer PutFromMem(byte[] buffer, string destPath)
        {
            var transfer = new TransferMemPut(destPath, buffer);
            operationQueue.Enqueue(transfer);
            return transfer;
        }

        public Transfer Rename(string oldPath, string newName, TransferMode mode)
        {
            var transfer = new TransferRename(oldPath, newName, mode);
            mainQueue.Enqueue(transfer);
            return transfer;
        }

        /// <summary>
        /// The transfer's state is updated before it is requeued, so a loop never dequeues it
        /// half-resumed; renames go back to the main queue and all other resumables to the
        /// operation queue.
        /// </summary>
        public TransferResumable Resume(TransferResumable transfer, bool isOverwrite, string[]? overwritePaths)
        {
            transfer.Resume(isOverwrite, overwritePaths);
            if (transfer is TransferRename)
                mainQueue.Enqueue(transfer);
            else
                operationQueue.Enqueue(transfer);
            return transfer;
        }

        public void SetTransferBufferSize(int size)
        {
            transferBufferSize = size;
        }
    }
}
