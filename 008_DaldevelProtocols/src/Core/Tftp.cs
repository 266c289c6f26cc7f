/*
 * A TFTP client over one unconnected UDP socket that downloads and uploads files or in-memory
 * buffers. Connect starts a session task that resolves the host, creates the socket and runs
 * DoOperationAsync. That loop takes queued transfers one at a time, so transfers never overlap,
 * and they share the peer, timeout and progress-clock fields. The public request methods only
 * enqueue a transfer and return it; completion is reported later through upper.TransferCompleted.
 * Disconnect enqueues a plain Transfer, which ends the operation loop and then the session.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Daldevel.Protocols.Core;


// Simple implementation of TFTP (Trivial File Transfer Protocol).
// See https://datatracker.ietf.org/doc/html/rfc1350.
// Only read request (get) and write request (put) are implemented.

internal class Tftp
{
    /// <summary>
    /// Opcodes as defined by TFTP; OACK is the server's answer to a request that carried options.
    /// </summary>
    const short RRQ = 1;
    const short WRQ = 2;
    const short DATA = 3;
    const short ACK = 4;
    const short ERROR = 5;
    const short OACK = 6;

    /// <summary>
    /// Milliseconds between interim progress reports.
    /// </summary>
    const int PROGRESS_INTERVAL = 250;

    /// <summary>
    /// Tick of the last interim progress report; all transfers share it, since they run one at a
    /// time.
    /// </summary>
    private long lastTransferProgress;
    /// <summary>
    /// In seconds; sent as the timeout option and used as the wait for each reply.
    /// </summary>
    private int timeout;
    private IPEndPoint server = new(IPAddress.Loopback, 0);
    /// <summary>
    /// Where DATA and ACK packets go. It is reset to server before each request and replaced by the
    /// sender of each received packet, which is the server's transfer port.
    /// </summary>
    private IPEndPoint peer = new(IPAddress.Loopback, 0);

    readonly Upper upper;
    readonly AsyncFifo<Transfer> operationQueue = new();


    public Tftp(Upper upper)
    {
        this.upper = upper;
    }


    /// <summary>
    /// A null transfer cancels the whole session token, which ends the operation loop. Otherwise
    /// only that transfer's token is cancelled, and its packet loop checks it before each receive.
    /// </summary>
    public void Abort(Transfer? transfer)
    {
        if (transfer == null)
            upper.Cancel.Cancel();
        else
            transfer.cancel.Cancel();
    }


    public void Connect()
    {
        _ = Task.Run(DoSessionAsync);
    }


    public void Disconnect()
    {
        // A bare Transfer matches none of the typed cases in DoOperationAsync and so stops the
        // loop.
        operationQueue.Enqueue(new Transfer() );
    }


    async Task DoOperationAsync(UdpClient connection)
    {
        while (true)
        {
            Transfer transfer = await operationQueue.DequeueAsync(upper.Cancel.Token);

            try
            {
                switch (transfer)
                {
                    case TransferGet t:
                        await GetAsync((TransferGet) transfer, connection);
                        break;

                    case TransferPut t:
                        await PutAsync((TransferPut) transfer, connection);
                        break;

                    case TransferMemGet t:
                        await MemGetAsync((TransferMemGet) transfer, connection);
                        break;

                    case TransferMemPut t:
                        await MemPutAsync((TransferMemPut) transfer, connection);
                        break;

                    // Copy, move and delete are accepted but do nothing, and are reported with
                    // their default SUCCESS result.
                    case TransferCopy:
                    case TransferMove:
                    case TransferDelete:
                        break;

                    // Any other non-null transfer, such as the bare one from Disconnect, ends the
                    // loop without a completion report for itself.
                    case not null:
                        return;
                }
            }
            catch (TaskCanceledException)
            {
                // A failure is stored on its own transfer and the loop moves on to the next one. A
                // cancel while waiting on the queue happens outside this try, so it ends the
                // session instead.
                transfer.result = CompletionCode.FAIL_ABORTED;
            }
            catch (Exception ex)
            {
                transfer.result = (CompletionCode) ex.HResult;
            }

            upper.TransferCompleted(transfer);
        }
    }


    private async Task DoSessionAsync()
    {
        try
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose($"Starting TFTP, verbose level: {upper.VerboseLevel}");

            timeout = (int) upper.Value(PX.OPENSSH_TIMEOUT);
            if (timeout == 0)
                timeout = 2;    //apparently this is the minimum in TFTP

            string? host = upper.String(PX.GATEWAY_HOST);
            if (host == null)
            {
                upper.LogMessage("No host provided");
                throw new FailException(CompletionCode.FAIL_ABORTED);
            }

            int port = (int) upper.Value(PX.SERVER_PORT);

            // The server answers from a new port (its transfer id), so the socket stays unconnected.
            IPAddress address = await host.GetIPAddressAsync(NetworkFamilyHint.IPV_ANY) ?? throw new FailException(CompletionCode.FAIL_HOST_NOT_FOUND);
            server = new IPEndPoint(address, port);
            UdpClient connection = new (address.AddressFamily);

            //do actual TFTP operations in separate task
            var task = DoOperationAsync(connection);

            upper.Connected();
            // When the loop returns normally, transfers still queued are reported as completed
            // without being run. If it throws, the catch sends the result instead and those
            // transfers are not reported here.
            await task;
            foreach (Transfer xfer in operationQueue.DequeAll())
                upper.TransferCompleted(xfer);
        }
        catch (Exception ex)
        {
            upper.SendResult(ex);
        }

        // Disconnected is reported after every session, whether it failed or not.
        upper.Disconnected();
    }


    public TransferGet Get(string[] sourcePaths, string destinationDir, TransferMode mode)
    {
        TransferGet transfer = new TransferGet(sourcePaths, destinationDir, mode);
        // Conflict detection is flagged on the transfer before it is queued.
        if (mode == TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            transfer.isDetectingConflict = true;
        operationQueue.Enqueue(transfer);
        return transfer;
    }


    private async Task GetAsync(TransferGet transfer, UdpClient channel)
    {
        for (int i = 0; i < transfer.sourceItems.Count; i++)
        {
            Transfer.Item item = transfer.sourceItems[i];
            try
            {
                // A download-to-file transfer writes every item to the same destPath; otherwise
                // DestinationPath computes a path for each item.
                string destPath = transfer.isDownloadToFile ? transfer.destPath : transfer.DestinationPath(item, false);

                if (item.isDirectory)
                    Directory.CreateDirectory(destPath);
                else
                {
                    // When FileNew gives no stream, LocalFileExist decides what happens. True
                    // skips the item, and if it also set FAIL_ABORTED the remaining items are
                    // abandoned. False retries with overwrite.
                    FileStream? file = Helper.FileNew(destPath, transfer.isOverwrite);
                    if (file == null)
                    {
                        if (await transfer.LocalFileExist(item, destPath, upper))
                        {
                            if (transfer.result == CompletionCode.FAIL_ABORTED) break;
                            continue;
                        }

                        file = Helper.FileNew(destPath, true);
                        if (file == null)
                            throw new FailException(CompletionCode.FAIL);
                    }

                    using FileStream openFile = file;
                    await GetItemAsync(transfer, item, file, channel);
                    file.Close();
                }
                item.isCompleted = true;
            }
            catch (TaskCanceledException)
            {
                // Cancellation and out-of-memory leave the item loop and fail the whole transfer;
                // any other error is recorded on the item and the next item is tried.
                item.result = CompletionCode.FAIL_ABORTED;
                throw;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode) ex.HResult;
            }
        }

        // Sent once after all items, whatever their individual results.
        SignalProgress(transfer, true);
    }


    private async Task GetItemAsync(TransferResumable transfer, Transfer.Item item, Stream stream, UdpClient connection)
    {
        // RRQ packet: opcode, file name and mode octet, then option name/value pairs, each string
        // NUL-terminated. A tsize of 0 asks the server to report the file size in its OACK.
        var request = new WorkBuffer(100);
        request.WriteSshInt16(RRQ);
        request.AppendUtf8(item.path);
        request.AppendByte(0);
        request.AppendUtf8("octet");
        request.AppendByte(0);
        request.AppendUtf8("blksize");
        request.AppendByte(0);
        request.AppendUtf8("1468");
        request.AppendByte(0);
        request.AppendUtf8("timeout");
        request.AppendByte(0);
        request.AppendUtf8(timeout.ToString());
        request.AppendByte(0);
        request.AppendUtf8("tsize");
        request.AppendByte(0);
        request.AppendUtf8("0");
        request.AppendByte(0);
        // Replies come from a new server port, so peer is reset here and replaced by ReceiveAsync.
        peer = server;
        await connection.SendAsync(request.Memory, server, upper.Cancel.Token);

        int blockSize = 1468;   //MTU - header size of IP+UDP+TFTP
        int expectedBlockNumber = 1;

        while (true)
        {
            if (transfer.cancel.IsCancellationRequested)
                throw new TaskCanceledException();
            var received = await ReceiveAsync(connection);
            var data = received.Buffer.AsSpan();

            // Packets with any other opcode are ignored, and the loop waits again.
            int opCode = data.Unpack16(0);
            if (opCode == OACK)
            {
                // Options come back as alternating names and values. The server may lower blksize,
                // and the new value then decides what counts as the last block. A value that is
                // not a number makes Parse throw, which fails the item.
                var ack = ParseOptionsAck(data[2..]);
                for (int i = 0; i < ack.Count - 1; i+=2)
                    switch (ack[i].ToLower())
                    {
                        case "blksize":
                            blockSize = int.Parse(ack[i + 1]);
                            break;
                        case "timeout":
                            int.Parse(ack[i + 1]);
                            break;
                       case "tsize":
                            item.size = long.Parse(ack[i + 1]);
                            transfer.size += item.size;                     //do not adjust for sparse files
                            break;
                    }

                // ACK with block 0 confirms the OACK and asks the server for block 1.
                await SendAckAsync(connection, 0);
            }
            else if (opCode == DATA)
            {
                int block = data.Unpack16(2);
                if (block == (short)expectedBlockNumber)   //the wire's 16-bit number wraps
                {
                    // A block with any other number is dropped without an ACK, and the loop waits
                    // for the next packet.
                    await SendAckAsync(connection, block);
                    expectedBlockNumber++;

                    // The payload starts after the 4-byte opcode and block number.
                    Memory<byte> mem = received.Buffer.AsMemory()[4..];
                    await stream.WriteAsync(mem);
                    transfer.progress += mem.Length;
                    item.progress += mem.Length;
                    SignalProgress(transfer, false);

                    // Example with blksize 1468: a 3000-byte file arrives as blocks of 1468, 1468
                    // and 64 bytes, and the third ends it; a 2936-byte file ends with a third
                    // block of 0 bytes.
                    if (mem.Length < blockSize)
                        break;
                }
            }
            else if (opCode == ERROR)
                throw ErrorFromPacket(data);
        }
    }


    public TransferMemGet GetToMem(Stream buffer, string path)
    {
        TransferMemGet transfer = new TransferMemGet(buffer, path);
        operationQueue.Enqueue(transfer);
        return transfer;
    }


    private async Task MemGetAsync(TransferMemGet transfer, UdpClient connection)
    {
        // A memory download has one item and writes into the caller's stream; the item is marked
        // complete only after the final progress report.
        await GetItemAsync(transfer, transfer.sourceItems[0], transfer.stream, connection);
        SignalProgress(transfer, true);
        transfer.sourceItems[0].isCompleted = true;
    }


    private async Task MemPutAsync(TransferMemPut transfer, UdpClient connection)
    {
        // The caller's array is read through a MemoryStream, so PutItemAsync reads it the same way
        // as a file stream.
        var stream = new MemoryStream(transfer.buffer);
        await PutItemAsync(transfer, transfer.sourceItems[0], transfer.destPath, stream, connection);

        SignalProgress(transfer, true);
        transfer.sourceItems[0].isCompleted = true;
    }


    /// <summary>
    /// Splits the data on NUL bytes and keeps a trailing string that has no terminator. Example:
    /// blksize NUL 1468 NUL tsize NUL 3000 NUL gives blksize, 1468, tsize, 3000. Callers read the
    /// list in pairs, so a last name without a value is ignored.
    /// </summary>
    List<string> ParseOptionsAck(ReadOnlySpan<byte> data)
    {
        var result = new List<string>();

        int i = 0;
        int end = 0;
        for (; end < data.Length; end++)
            if (data[end] == 0)
            {
                result.Add(Encoding.UTF8.GetString(data[i..end]));
                i = end + 1;
            }
        if (end > i)
            result.Add(Encoding.UTF8.GetString(data[i..]));

        return result;
    }


    public TransferPut Put(string[] sourcePaths, string destinationDir, TransferMode mode)
    {
        var transfer = new TransferPut(sourcePaths, destinationDir, mode);
        operationQueue.Enqueue(transfer);
        return transfer;
    }


    private async Task PutAsync(TransferPut transfer, UdpClient connection)
    {
        transfer.Evaluate();

        for (int i = 0; i < transfer.sourceItems.Count; i++)
        {
            Transfer.Item item = transfer.sourceItems[i];
            try
            {
                string destPath = transfer.DestinationPath(item, true);

                // Directory items send nothing and are just marked complete.
                if (!item.isDirectory)
                {
                    var file = new FileStream(item.path, FileMode.Open, FileAccess.Read);
                    await PutItemAsync(transfer, item, destPath, file, connection);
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
                throw;
            }
            catch (Exception ex)
            {
                item.result = (CompletionCode) ex.HResult;
            }
        }

        SignalProgress(transfer, true);
    }

    public TransferMemPut PutFromMem(string path, byte[] buffer)
    {
        var transfer = new TransferMemPut(path, buffer);
        operationQueue.Enqueue(transfer);
        return transfer;
    }


    private async Task PutItemAsync(TransferResumable transfer, Transfer.Item item, string targetPath, Stream stream, UdpClient connection)
    {
        // Only the last component of the destination path goes into the request, so the server
        // receives no directory part.
        string filename = targetPath.SplitLastComponent(true).Item2;

        var request = new WorkBuffer(100);
        request.WriteSshInt16(WRQ);
        request.AppendUtf8(filename);
        request.AppendByte(0);
        request.AppendUtf8("octet");
        request.AppendByte(0);
        request.AppendUtf8("blksize");
        request.AppendByte(0);
        request.AppendUtf8("1468");
        request.AppendByte(0);
        request.AppendUtf8("timeout");
        request.AppendByte(0);
        request.AppendUtf8(timeout.ToString());
        request.AppendByte(0);

        // tsize announces the item's size as held in item.size.
        request.AppendUtf8("tsize");
        request.AppendByte(0);
        request.AppendUtf8(item.size.ToString());
        request.AppendByte(0);

        peer = server;
        await connection.SendAsync(request.Memory, server, upper.Cancel.Token);

        int blockSize = 1468;   //MTU - header size of IP+UDP+TFTP
        // blockNumber is the block last sent; 0 stands for the request itself, which the server
        // confirms with either an OACK or an ACK 0.
        short blockNumber = 0;
        var buffer = new byte[blockSize + 4];  //and leave place for opCode and block number
        bool isLastSent = false;

        while (true)
        {
            if (transfer.cancel.IsCancellationRequested)
                throw new TaskCanceledException();
            var received = await ReceiveAsync(connection);
            var data = received.Buffer.AsSpan();

            int opCode = data.Unpack16(0);
            // An OACK acts as the acknowledgement of block 0: it may change blksize, and the first
            // DATA block follows.
            if (opCode == OACK)
            {
                var ack = ParseOptionsAck(data[2..]);
                for (int i = 0; i < ack.Count - 1; i+=2)
                    switch (ack[i].ToLower())
                    {
                        case "windowsize":
                            break;
                        case "blksize":
                            blockSize = int.Parse(ack[i + 1]);
                            // The buffer is resized so that each block fits the opcode, the block
                            // number and blksize bytes of data.
                            buffer = new byte[blockSize + 4];
                            break;
                        case "timeout":
                            int.Parse(ack[i + 1]);
                            break;
                    }
                blockNumber++;
            }
            else if (opCode == ACK)
            {
                // An ACK for any other block is ignored, and nothing is sent.
                if (data.Unpack16(2) != blockNumber)
                    continue;
                // The upload is done once the ACK for the short last block arrives.
                if (isLastSent)
                    break;
                blockNumber++;
            }
            else if (opCode == ERROR)
                throw ErrorFromPacket(data);

            var bufSpan = buffer.AsSpan();
            bufSpan.Pack16(0, DATA);                            //opCode
            bufSpan.Pack16(2, blockNumber);

            // With throwOnEndOfStream false, ReadAtLeastAsync fills the whole block unless the
            // stream ends, so a short read only happens at the end.
            int readCount = await stream.ReadAtLeastAsync(buffer.AsMemory(4, blockSize), blockSize, false);
            // DATA goes to peer, the server's transfer port. Example with blksize 1468 and 3000
            // bytes: blocks 1 and 2 carry 1468 bytes, block 3 carries 64 and is the last, and ACK
            // 3 ends the loop.
            await connection.SendAsync(buffer.AsMemory(0, 4 + readCount), peer);

            transfer.progress += readCount;
            item.progress += readCount;
            SignalProgress(transfer, false);

            // A block shorter than the block size, empty when the size is a multiple of it, ends the file
            isLastSent = readCount < blockSize;
        }
    }


    private async Task SendAckAsync(UdpClient connection, int blockNumber)
    {
        // ACK packet: opcode 4, then the 16-bit block number, 4 bytes in all.
        var ack = new WorkBuffer(100);
        ack.WriteSshInt16(ACK);
        ack.WriteSshInt16((short) blockNumber);
        await connection.SendAsync(ack.Memory, peer, upper.Cancel.Token);
    }

    // The server's ERROR packet: error code, then a message.
    private static FailException ErrorFromPacket(Span<byte> data)
    {
        // The message starts after the 4-byte header; its NUL terminator is trimmed, and an empty
        // message becomes null.
        string message = Encoding.UTF8.GetString(data[4..]).TrimEnd('\0');
        // TFTP codes 1, 2, 3 and 6 mean file not found, access violation, disk full and file
        // already exists; every other code maps to a protocol error.
        CompletionCode code = data.Unpack16(2) switch
        {
            1 => CompletionCode.FAIL_PATH_DOES_NOT_EXIST,
            2 => CompletionCode.FAIL_PERMISSION_DENIED,
            3 => CompletionCode.FAIL_OUT_OF_STORAGE_SPACE,
            6 => CompletionCode.FAIL_FILE_DOES_EXIST,
            _ => CompletionCode.FAIL_PROTOCOL_ERROR,
        };
        return new FailException(code, message.Length > 0 ? message : null);
    }

    // The next packet, from the peer of the transfer; the server has the negotiated timeout to answer.
    private async Task<UdpReceiveResult> ReceiveAsync(UdpClient connection)
    {
        // Linking to the session token lets an abort end the wait at once, while CancelAfter adds
        // the deadline for each reply.
        using var wait = CancellationTokenSource.CreateLinkedTokenSource(upper.Cancel.Token);
        wait.CancelAfter(TimeSpan.FromSeconds(timeout));
        try
        {
            var received = await connection.ReceiveAsync(wait.Token);
            // Every received packet sets peer, so the next DATA or ACK goes to whichever endpoint
            // answered last.
            peer = received.RemoteEndPoint;
            return received;
        }
        catch (OperationCanceledException) when (!upper.Cancel.IsCancellationRequested)
        {
            // The filter tells the two causes apart. If the session was not cancelled, the
            // deadline expired and the item fails with FAIL_TIMEOUT; a session cancel propagates
            // unchanged.
            throw new FailException(CompletionCode.FAIL_TIMEOUT);
        }
    }

    private void SignalProgress(TransferResumable transfer, bool isLast)
    {
        if (isLast)
        {
            // The final report passes progress as both the amount done and the total, so it ends
            // complete even when tsize was never learned.
            upper.SendProgress(transfer, transfer.progress, transfer.progress, isLast);
            return;
        }

        long now = Environment.TickCount64;

        // Interim reports are throttled to at most one per 250 ms, and updates in between are
        // dropped. The total reported is transfer.size, which grows as tsize values arrive.
        if (now - lastTransferProgress > PROGRESS_INTERVAL)
        {
            upper.SendProgress(transfer, transfer.progress, transfer.size, isLast);
            lastTransferProgress = now;
        }
    }
}
