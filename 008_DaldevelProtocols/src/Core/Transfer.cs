/*
 * Holds one queued protocol operation: its source items, completion code, cancellation source and
 * a process-wide id. It also has helpers that turn path lists into items and map a transfer's
 * concrete type to a ResultType.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DateTimeOffset = System.DateTimeOffset;

namespace Daldevel.Protocols.Core;

internal class Transfer
{
    /// <summary>
    /// State for one path; progress, isCompleted and result are updated by the transfer code while
    /// it runs.
    /// </summary>
    public class Item
    {
        public string path = string.Empty;
        public int nameIndex;
        public bool isRemote;
        public bool isDirectory;
        public long size;
        public DateTimeOffset modify;
        public ulong temp;

        public long progress = 0;
        public bool isCompleted = false;
        public CompletionCode result = CompletionCode.SUCCESS;
    }

    public TaskCompletionSource? completion = null;
    public Exception? exception = null;

    private static int runningId = 0;
    public readonly nint id;
    public CompletionCode result = CompletionCode.SUCCESS;

    public IProgress<double>? caller = null;         //called from C++ for async operations
    public CancellationTokenSource cancel = new ();


    public Transfer()
    {
        // Interlocked.Increment gives each transfer a distinct id, starting at 1, even when
        // transfers are created on several threads.
        id = Interlocked.Increment(ref runningId);
    }

    ~Transfer() { }


    public static void AddSourceItems(string[] paths, bool isRemote, List<Item> sourceItems)
    {
        foreach (string path in paths)
        {
            var item = new Item();
            // A trailing separator is stripped, and its presence marks the item as a directory.
            item.path = path.RemoveSlashTerminator(isRemote, out item.isDirectory);
            // nameIndex is where the last path component starts; for example, /a/b.txt gives 3.
            // The clamp keeps it within the path.
            item.nameIndex = item.path.IndexOfLastSeparator(isRemote) + 1;
            if (item.nameIndex > item.path.Length)
                item.nameIndex = item.path.Length;
            item.isRemote = isRemote;
            sourceItems.Add(item);
        }
    }


    public static ResultType GetResultType(Transfer transfer)
    {
        // Both in-memory variants map to Download and Upload like their file counterparts; any
        // unmatched type gives Empty.
        return transfer switch
        {
            TransferCommand t => ResultType.Command,
            TransferCopy t => ResultType.Copy,
            TransferDelete t => ResultType.Delete,
            TransferEmptyTrash t => ResultType.EmptyTrash,
            TransferGet t => ResultType.Download,
            TransferIsConnected t => ResultType.IsConnected,
            TransferList t => ResultType.List,
            TransferMemGet t => ResultType.Download,
            TransferMemPut t => ResultType.Upload,
            TransferMove t => ResultType.Move,
            TransferNewDir t => ResultType.NewDir,
            TransferPut t => ResultType.Upload,
            TransferRename t => ResultType.Rename,
            _ => ResultType.Empty,
        };
    }
}
