using Daldevel.Protocols.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Callback = Daldevel.Protocols.Core.Callback;

namespace Daldevel.Protocols;

// What FtpClient, TftpClient and WebDavClient share: the session's state, the queued transfers by id, their progress
// and results, and the callbacks of the engine raised as events.
public abstract class TransferClient<TResult> : IDisposable where TResult : TransferResult
{
    private TaskCompletionSource? connectionCompletion;
    private readonly List<TResult> completedTransfers = [];
    private readonly Dictionary<IntPtr, SftpClient.TransferProgress> inProgressTransfers = [];
    private readonly Dictionary<IntPtr, Core.Transfer> idTransferMap = [];
    private readonly Dictionary<IntPtr, TaskCompletionSource<TResult>> waitingTransfers = [];
    private protected readonly Lock mutex = new();
    private protected readonly Core.Upper upper;

    public int CompletedTransferCount
    {
        get
        {
            using Lock.Scope _ = this.mutex.EnterScope();

            return this.completedTransfers.Count;
        }
    }

    public int CurrentTransfers
    {
        get
        {
            using Lock.Scope _ = this.mutex.EnterScope();

            return this.inProgressTransfers.Count;
        }
    }

    public Exception? DisconnectionCause
        => this.upper.LastException;

    public CompletionCode DisconnectionReason { get; private set; }

    public string? Host { get; set; }

    public int Port { get; set; }

    public ConnectionState State { get; private set; }

    public uint TransferBufferSize { get; set; } = 65536;

    public short VerboseLevel { get; set; }

    public event EventHandler? Completed;

    public event EventHandler? Connected;

    public event EventHandler? Disconnected;

    public event FileExistsEventHandler? FileExist;

    public event InteractiveHandler? Interactive;

    public event LogEventHandler? Log;

    public event MultiProgressEventHandler? Progress;

    public event SslCertificateVerifyHandler? SslCertificateVerify;

    private protected TransferClient(int port)
    {
        this.Port = port;
        this.State = ConnectionState.Disconnected;
        this.upper = new Core.Upper(this.OnCallback);
    }

    ~TransferClient()
    {
        this.Dispose(false);
    }

    // The engine of the session, made by Start.
    private protected abstract bool HasSession { get; }

    private protected abstract void Start();

    private protected abstract void StopSession();

    private protected abstract void ClearSession();

    private protected abstract void AbortSession(Core.Transfer? transfer);

    // The transfer queued again, or null where the engine resumes nothing.
    private protected abstract Core.Transfer? ResumeSession(TransferResumable transfer, bool isOverwrite, string[]? overwritePaths);

    private protected abstract TResult NewResult(Core.Transfer transfer);

    public void Abort(IntPtr transferId)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnected)
            return;

        if (this.idTransferMap.TryGetValue(transferId, out Core.Transfer? transfer))
            this.AbortSession(transfer);
    }

    public void AbortAll()
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnected || !this.HasSession)
            return;

        this.State = ConnectionState.Disconnecting;

        this.AbortSession(null);
    }

    public CompletionCode Connect()
    {
        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is not ConnectionState.Disconnected)
                return CompletionCode.FAIL_ALREADY_CONNECTED;

            this.DisconnectionReason = CompletionCode.SUCCESS;
            this.State = ConnectionState.Connecting;
            this.Start();
        }

        return CompletionCode.SUCCESS;
    }

    public async Task ConnectAsync()
    {
        this.connectionCompletion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        try
        {
            CompletionCode result = this.Connect();

            if (result != CompletionCode.SUCCESS)
                throw new FailException(result);

            await this.connectionCompletion.Task;
        }
        finally
        {
            this.connectionCompletion = null;
        }
    }

    public void Disconnect()
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnected or ConnectionState.Disconnecting || !this.HasSession)
            return;

        this.State = ConnectionState.Disconnecting;

        this.StopSession();
    }

    public TResult? GetCompletedTransfer(IntPtr transferId)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        int index = this.completedTransfers.FindIndex(result => result.Id == transferId);

        if (index < 0)
            return null;

        TResult found = this.completedTransfers[index];
        this.completedTransfers.RemoveAt(index);
        this.Forget(found);

        return found;
    }

    public TResult[] GetCompletedTransfers()
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        TResult[] results = [.. this.completedTransfers];

        foreach (TResult result in results)
            this.Forget(result);

        this.completedTransfers.Clear();

        return results;
    }

    public ITransferProgress? PeekTransferProgress(IntPtr transferId)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        return this.inProgressTransfers.TryGetValue(transferId, out SftpClient.TransferProgress? progress) ? progress : null;
    }

    public void PauseTransfer(IntPtr transferId)
        => this.SetPaused(transferId, true);

    public void UnpauseTransfer(IntPtr transferId)
        => this.SetPaused(transferId, false);

    public IntPtr Resume(IntPtr transferId, string[] overwritePaths)
    {
        ArgumentNullException.ThrowIfNull(overwritePaths);

        return this.Resume(transferId, false, overwritePaths);
    }

    public IntPtr ResumeOverwriteAll(IntPtr transferId)
        => this.Resume(transferId, true, null);

    public IntPtr ResumeSkipAll(IntPtr transferId)
        => this.Resume(transferId, false, null);

    // The result of a queued transfer when it completes (at once when it has completed), taken from the completed ones.
    public async Task<TResult> WaitTransferAsync(IntPtr transferId)
    {
        TaskCompletionSource<TResult> completion = new(TaskCreationOptions.RunContinuationsAsynchronously);

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.GetCompletedTransfer(transferId) is { } result)
                return result;

            if (!this.idTransferMap.ContainsKey(transferId))
                throw new FailException(CompletionCode.FAIL_INVALID_ARG);

            this.waitingTransfers[transferId] = completion;
        }

        return await completion.Task;
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (this.HasSession && disposing)
        {
            this.AbortSession(null);
            this.State = ConnectionState.Disconnected;
        }
    }

    // Queues a transfer that the engine makes, when connected.
    private protected IntPtr Queue(Func<Core.Transfer> start)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || !this.HasSession)
            return IntPtr.Zero;

        Core.Transfer transfer = start();
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    // The strings and values that every engine reads.
    private protected virtual void Setup(Core.Upper upper)
    {
        upper.Clear();
        upper.SetString(CommonProperty.HOST_NAME, this.Host);
        upper.SetValue(CommonProperty.PORT, this.Port);
        upper.VerboseLevel = this.VerboseLevel;
    }

    private IntPtr Resume(IntPtr transferId, bool isOverwrite, string[]? overwritePaths)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnected || !this.HasSession)
            return IntPtr.Zero;

        if (this.idTransferMap.TryGetValue(transferId, out Core.Transfer? transfer)
            && transfer is TransferResumable transferResumable)
        {
            if (this.ResumeSession(transferResumable, isOverwrite, overwritePaths) is not { } resumed)
                return IntPtr.Zero;

            this.AddProgressTransfer(resumed);

            return transferId;
        }

        return IntPtr.Zero;
    }

    private void SetPaused(IntPtr transferId, bool isPaused)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.idTransferMap.TryGetValue(transferId, out Core.Transfer? transfer)
            && transfer is TransferResumable transferResumable)
            transferResumable.isPaused = isPaused;
    }

    private void AddProgressTransfer(Core.Transfer transfer)
    {
        this.inProgressTransfers[transfer.id] = new SftpClient.TransferProgress();
        this.idTransferMap[transfer.id] = transfer;
    }

    // A resumable result keeps its transfer for Resume.
    private void Forget(TResult result)
    {
        this.inProgressTransfers.Remove(result.Id);

        if (!result.IsResumable)
            this.idTransferMap.Remove(result.Id);
    }

    private void OnCallback(Callback args)
    {
        switch (args.MethodId)
        {
            case Callback.Method.DISCONNECTED:
                this.OnDisconnected();
                break;

            case Callback.Method.LOG:
                if (args is CallbackLog log)
                    this.Log?.Invoke(this, log.Type, log.Text + "\r\n");
                break;

            case Callback.Method.FILE_EXISTS:
                if (args is CallbackFileExists fileExists)
                    fileExists.Response = this.FileExist?.Invoke(this, fileExists.Path) ?? FileExistsResponse.REFUSE;
                break;

            case Callback.Method.INTERACTIVE:
                if (args is CallbackInteractive interactive)
                    this.Interactive?.Invoke(this, interactive.Interactive);
                break;

            case Callback.Method.SSL_CERTIFICATE_VERIFY:
                if (args is CallbackSslCertificateVerify sslCertificateVerify)
                    sslCertificateVerify.Response = this.SslCertificateVerify?.Invoke(this, sslCertificateVerify.Reason, sslCertificateVerify.Certificate) ?? SslCertificateVerifyResponse.ABORT;
                break;

            case Callback.Method.CONNECTED:
                this.OnConnected();
                break;

            case Callback.Method.TRANSFER_COMPLETED:
                if (args is CallbackCompleted transferCompleted)
                    this.OnTransferCompleted(transferCompleted.Transfer);
                break;

            case Callback.Method.PROGRESS:
                if (args is CallbackProgress progress)
                    this.OnProgress(progress.Transfer, progress.Progress, progress.Size);
                break;

            case Callback.Method.RESULT:
                this.DisconnectionReason = ((CallbackResult)args).Result;
                break;
        }
    }

    private void OnConnected()
    {
        this.State = ConnectionState.Connected;

        if (this.connectionCompletion is not null)
            this.connectionCompletion.SetResult();
        else
            this.Connected?.Invoke(this, EventArgs.Empty);
    }

    private void OnDisconnected()
    {
        List<(TaskCompletionSource<TResult>, TResult)> unfinished = [];

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            this.State = ConnectionState.Disconnected;
            this.ClearSession();

            // Transfers that the session left in its queues end here.
            foreach ((IntPtr id, TaskCompletionSource<TResult> waiting) in this.waitingTransfers)
            {
                Core.Transfer transfer = this.idTransferMap[id];

                if (transfer.result == CompletionCode.SUCCESS)
                    transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                unfinished.Add((waiting, this.NewResult(transfer)));
            }

            this.waitingTransfers.Clear();
        }

        foreach ((TaskCompletionSource<TResult> waiting, TResult result) in unfinished)
            waiting.TrySetResult(result);

        if (this.connectionCompletion is not null)
        {
            Exception exception = this.upper.LastException
                ?? new FailException(this.DisconnectionReason != CompletionCode.SUCCESS ? this.DisconnectionReason : CompletionCode.FAIL);

            this.connectionCompletion.TrySetException(exception);
        }
        else
            this.Disconnected?.Invoke(this, EventArgs.Empty);
    }

    private void OnProgress(Core.Transfer transfer, ulong progress, ulong size)
    {
        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.inProgressTransfers.TryGetValue(transfer.id, out SftpClient.TransferProgress? transferProgress))
            {
                transferProgress.Progress = (long)progress;
                transferProgress.Size = (long)size;
            }
        }

        this.Progress?.Invoke(this, transfer.id, progress, size);
    }

    private void OnTransferCompleted(Core.Transfer transfer)
    {
        TaskCompletionSource<TResult>? waiting;
        TResult result = this.NewResult(transfer);

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.inProgressTransfers.TryGetValue(transfer.id, out SftpClient.TransferProgress? transferProgress))
            {
                transferProgress.Completed = true;

                if (transfer is TransferResumable transferResumable)
                {
                    transferProgress.Size = transferResumable.size;
                    transferProgress.Progress = transferResumable.progress;
                }
            }

            if (this.waitingTransfers.Remove(transfer.id, out waiting))
                this.Forget(result);
            else
                this.completedTransfers.Add(result);
        }

        if (waiting is not null)
            waiting.SetResult(result);
        else
            this.Completed?.Invoke(this, EventArgs.Empty);
    }
}
