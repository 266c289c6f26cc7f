/*
 * Wraps a core SFTP engine in a client that runs remote operations (copy, delete, get, put, list,
 * move, make directory, rename, command execution) as transfers and reports their results. Connect
 * builds the destination, writes the connection settings into the shared Core.Upper, creates a new
 * Core.Sftp on it and starts connecting. The engine reports back through OnCallback, which updates
 * connection state, queues completed results and raises the UI events. The IntPtr-returning
 * operations record each transfer's id in two dictionaries so callers can poll progress, pause,
 * resume or collect the result later, while the async variants attach a TaskCompletionSource to
 * the transfer and await it. One lock guards the state, the engine reference and the transfer
 * collections, which caller threads and engine callbacks both use.
 */
using Daldevel.Protocols.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Callback = Daldevel.Protocols.Core.Callback;

namespace Daldevel.Protocols;

/// <summary>
/// Each operation is a Core.Transfer whose id is the handle returned to callers. IntPtr.Zero means
/// nothing was queued, because the client was disconnecting, disconnected or had no engine.
/// </summary>
public class SftpClient : IDaldevelProtocolsRemoteCopyClient
{
    /// <summary>
    /// Non-null only while ConnectAsync is running. During that time OnConnected and OnDisconnected
    /// complete or fault this task instead of raising Connected or Disconnected.
    /// </summary>
    private TaskCompletionSource? connectionCompletion;
    /// <summary>
    /// Engine for the current connection. Connect creates it, and OnDisconnected and Dispose clear
    /// it. While it is null, every operation returns IntPtr.Zero or a FAIL_NOT_CONNECTED result.
    /// </summary>
    private Core.Sftp? sftp;
    /// <summary>
    /// Results queued by OnTransferCompleted in completion order. CompletedTransfers and
    /// GetCompletedTransfer drain them.
    /// </summary>
    private readonly List<SftpResult> completedTransfers = [];
    /// <summary>
    /// Progress records for transfers started through the IntPtr-returning methods. OnProgress
    /// updates them and OnTransferCompleted marks them completed. They are kept after collection
    /// while the result is resumable.
    /// </summary>
    private readonly Dictionary<IntPtr, TransferProgress> inProgressTransfers = [];
    /// <summary>
    /// Lets Abort, PauseTransfer, UnpauseTransfer and the Resume methods find a transfer object by
    /// its id. Entries for non-resumable transfers are dropped when their result is collected.
    /// </summary>
    private readonly Dictionary<IntPtr, Core.Transfer> idTransferMap = [];
    /// <summary>
    /// The async methods hold this lock only while submitting and release it before awaiting, since
    /// OnProgress and OnTransferCompleted take it as well.
    /// </summary>
    private readonly Lock mutex = new();

    /// <summary>
    /// Counts results waiting to be collected, not every transfer that has ever finished.
    /// </summary>
    public int CompletedTransferCount
    {
        get
        {
            using Lock.Scope _ = this.mutex.EnterScope();

            return this.completedTransfers.Count;
        }
    }

    /// <summary>
    /// Reading this property drains the queue: it returns every waiting result and empties the
    /// list, so a second read right after returns an empty array. Ids of non-resumable results are
    /// removed from both dictionaries. Resumable ones stay registered so the Resume methods can
    /// still find them.
    /// </summary>
    public SftpResult[]? CompletedTransfers
    {
        get
        {
            using Lock.Scope _ = this.mutex.EnterScope();

            int len = this.completedTransfers.Count;
            SftpResult[] results = new SftpResult[len];

            for (int i = 0; i < len; i++)
            {
                SftpResult result = this.completedTransfers[i];
                results[i] = result;

                if (!result.IsResumable)
                {
                    this.inProgressTransfers.Remove(result.Id);
                    this.idTransferMap.Remove(result.Id);
                }
            }

            // Removing exactly the first len items clears what was just copied. No callback can
            // add results in between because the lock is held throughout.
            this.completedTransfers.RemoveRange(0, len);

            return results;
        }
    }

    public bool Compression { get; set; }

    /// <summary>
    /// Counts tracked ids. That includes finished transfers not yet collected and resumable ones
    /// kept after collection, so it can be higher than the number still running.
    /// </summary>
    public int CurrentTransfers
    {
        get
        {
            using Lock.Scope _ = this.mutex.EnterScope();

            return this.inProgressTransfers.Count;
        }
    }

    /// <summary>
    /// Read straight from the shared Upper rather than stored here. OnDisconnected uses the same
    /// value to fault ConnectAsync.
    /// </summary>
    public Exception? DisconnectionCause
        => this.upper.LastException;

    /// <summary>
    /// Reset to SUCCESS by each Connect and overwritten by RESULT callbacks. OnDisconnected turns a
    /// value other than SUCCESS into the FailException for ConnectAsync.
    /// </summary>
    public CompletionCode DisconnectionReason { get; private set; }

    public bool GssapiAuthentication { get; set; }

    public bool GssapiDelegation { get; set; }

    public string? GssapiServerName { get; set; }

    public string? HomeDir
    {
        // Null whenever no engine exists, that is before Connect, after disconnection or after
        // Dispose.
        get => this.sftp?.GetHomeDir();
    }

    public string? Host { get; set; }

    /// <summary>
    /// Cached so the setting outlives each engine. Connect applies it to every new engine, and List
    /// and ListAsync copy it onto each listing transfer at call time.
    /// </summary>
    private bool isShowingHiddenFiles;

    public bool IsShowingHiddenFiles
    {
        get => this.isShowingHiddenFiles;

        // Written under the lock because OnDisconnected can clear the engine at the same moment.
        // With no engine, only the cached value changes.
        set
        {
            using Lock.Scope _ = this.mutex.EnterScope();

            this.isShowingHiddenFiles = value;
            this.sftp?.SetShowHidden(value);
        }
    }

    public NetworkFamilyHint InternetProtocol { get; set; }

    public SshJump[]? Jumps { get; set; }

    public SecretString? Password { get; set; }

    public SecretString? Pin { get; set; }

    public int PingInterval { get; set; }

    public bool PingHiLevel { get; set; }

    public int Port { get; set; }

    public string? PreConnectionBlob { get; set; }

    public bool PreserveTime { get; set; }

    public string? ProxyConnectCommand { get; set; }

    public string? ProxyHost { get; set; }

    public SecretString? ProxyPassword { get; set; }

    public int ProxyPort { get; set; }

    public ProxyResolveHint ProxyResolveHint { get; set; }

    public ProxyType ProxyType { get; set; }

    public string? ProxyUser { get; set; }

    /// <summary>
    /// Pausing works by flipping isPaused on a resumable transfer, through PauseTransfer,
    /// UnpauseTransfer or a PauseSource.
    /// </summary>
    public bool IsPauseTransferSupported { get; } = true;

    public SshAlgorithms? SelectedAlgorithms { get; set; }

    public string? ServerCommand { get; set; }

    public ServerType ServerType { get; set; }

    public SetSmartCardCertificateMethod SmartcardMethod { get; set; }

    public string? SshKeyData { get; set; }

    public string? SshCertificateData { get; set; }

    public SecretString? SshKeyPassword { get; set; }

    public string? SshKeyPath { get; set; }

    public ConnectionState State { get; private set; }

    /// <summary>
    /// Cast to int and applied to each new engine in Connect, so changing it later does not affect
    /// the current connection. The constructor sets 50000.
    /// </summary>
    public uint TransferBufferSize { get; set; }

    /// <summary>
    /// Fixed at one, whatever the settings.
    /// </summary>
    public int TransferChannelCount
    {
        get
        {
            return 1;
        }
    }

    public bool TrySmartCardCertificateAuthentication { get; set; }

    public bool UseAgent { get; set; }

    public bool UseEmptyPassword { get; set; }

    public string? User { get; set; }

    public string? UserSpecifiedServerName { get; set; }

    public short VerboseLevel { get; set; }

    /// <summary>
    /// Forwarded unchanged to Upper as the TIMEOUT property in Setup.
    /// </summary>
    public int Timeout { get; set; } = 300;

    // UI facing events

    public event EventHandler? Completed;

    /// <summary>
    /// Raised only when Connect is called directly. While ConnectAsync waits, its task completes
    /// instead.
    /// </summary>
    public event EventHandler? Connected;

    /// <summary>
    /// Raised only when no ConnectAsync call is waiting. Otherwise the disconnection faults that
    /// call's task.
    /// </summary>
    public event EventHandler? Disconnected;

    /// <summary>
    /// Answers overwrite prompts. With no handler attached, OnCallback replies REFUSE.
    /// </summary>
    public event FileExistsEventHandler? FileExist;

    public event InteractiveHandler? Interactive;

    public event LogEventHandler? Log;

    /// <summary>
    /// Raised for every PROGRESS callback after the stored record is updated, including transfers
    /// started by the async methods, which have no stored record.
    /// </summary>
    public event MultiProgressEventHandler? Progress;

    /// <summary>
    /// With no handler attached, the server key check is answered with
    /// SSH_SERVER_AUTHENTICATION_ABORT.
    /// </summary>
    public event SshServerAuthenticationHandler? SshServerAuthentication;

    /// <summary>
    /// With no handler attached, the certificate check is answered with ABORT.
    /// </summary>
    public event SslCertificateVerifyHandler? SslCertificateVerify;

    /// <summary>
    /// Supplied through SetLink. Connect passes its Get() result to the engine, which receives null
    /// when no link is set, and OnDisconnected calls SetDisconnected on it.
    /// </summary>
    private SftpLink? sftpLink;

    /// <summary>
    /// Rebuilt on each Connect. Setup reads host name, host address, user and port from it rather
    /// than from the raw properties.
    /// </summary>
    private SshDestination? destination;
    /// <summary>
    /// One Upper serves the whole lifetime of the client and is shared by each engine Connect
    /// creates. Its callback is bound to OnCallback once, here.
    /// </summary>
    private readonly Core.Upper upper;

    /// <summary>
    /// Defaults are any IP family, port 22, buffer size 50000 and the Disconnected state.
    /// </summary>
    public SftpClient()
    {
        this.InternetProtocol = NetworkFamilyHint.IPV_ANY;
        this.Port = 22;
        this.TransferBufferSize = 50000;
        this.State = ConnectionState.Disconnected;
        this.upper = new Core.Upper(this.OnCallback);
    }

    /// <summary>
    /// The finalizer passes false, so Dispose(bool) does nothing on this path. The engine is
    /// aborted only through an explicit Dispose.
    /// </summary>
    ~SftpClient()
    {
        this.Dispose(false);
    }

    /// <summary>
    /// Asks the engine to abort just this transfer. Calls are ignored while disconnected or when
    /// the id is not tracked, which includes ids from the async methods.
    /// </summary>
    public void Abort(IntPtr transferId)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnected)
            return;

        if (this.idTransferMap.TryGetValue(transferId, out Core.Transfer? transfer))
            this.sftp?.Abort(transfer);
    }

    /// <summary>
    /// Passing null to the engine's Abort targets all transfers. The state moves to Disconnecting,
    /// so new operations are refused until OnDisconnected or Dispose sets Disconnected.
    /// </summary>
    public void AbortAll()
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnected)
            return;

        this.State = ConnectionState.Disconnecting;

        this.sftp?.Abort(null);
    }

    /// <summary>
    /// Only starts the connection. SUCCESS means the engine was asked to connect, and the outcome
    /// arrives later as a CONNECTED or DISCONNECTED callback. Any state other than Disconnected,
    /// including Connecting and Disconnecting, returns FAIL_ALREADY_CONNECTED.
    /// </summary>
    public CompletionCode Connect()
    {
        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is not ConnectionState.Disconnected)
                return CompletionCode.FAIL_ALREADY_CONNECTED;

            this.DisconnectionReason = CompletionCode.SUCCESS;

            // A fresh engine for each connection, bound to the shared Upper. Its buffer size is
            // set before it starts connecting.
            this.sftp = new Core.Sftp(this.upper);
            this.sftp.SetTransferBufferSize((int)this.TransferBufferSize);

            // Resolve destination host from credentials (override or default)
            if (!string.IsNullOrEmpty(UserSpecifiedServerName) && !string.IsNullOrEmpty(PreConnectionBlob))
            {
                // The gateway form is used only when both UserSpecifiedServerName and
                // PreConnectionBlob are non-empty. If either is null or empty, the plain user,
                // host and port are used.
                destination = SshDestination.FromSshGatewayCreds(User, Host, Port, UserSpecifiedServerName);
            }
            else
            {
                destination = SshDestination.FromSshCreds(User, Host, Port);
            }

            // Runs after destination is assigned, because Setup reads host, address, user and port
            // from it.
            this.Setup(this.upper);

            // Set before the engine call, so a CONNECTED callback that arrives during that call is
            // not overwritten by Connecting afterwards.
            this.State = ConnectionState.Connecting;

            this.sftp.Connect(this.sftpLink?.Get()); // mutexed

            // Applies the cached hidden-file preference to the new engine.
            this.sftp.SetShowHidden(this.isShowingHiddenFiles);
        }

        return CompletionCode.SUCCESS;
    }

    /// <summary>
    /// Turns the callback-driven Connect into an awaitable call. It installs connectionCompletion
    /// before Connect, so a quick callback cannot miss it. It throws FailException when Connect
    /// refuses, and it always clears the field in finally. RunContinuationsAsynchronously keeps the
    /// awaiting code from running inline on the thread that completes the task.
    /// </summary>
    public async Task ConnectAsync()
    {
        this.connectionCompletion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        try
        {
            CompletionCode result = this.Connect();

            if (result != CompletionCode.SUCCESS)
                throw new FailException(result);

            // Finishes on CONNECTED, or throws the exception OnDisconnected chose if the
            // connection ends first.
            await this.connectionCompletion.Task;
        }
        finally
        {
            // Once cleared, later connection and disconnection callbacks raise the Connected and
            // Disconnected events again.
            this.connectionCompletion = null;
        }
    }

    /// <summary>
    /// Wraps the single path in a one-element array.
    /// </summary>
    public IntPtr Copy(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Copy([remotePath], remoteDestinationDirectoryPath, transferMode);

    /// <summary>
    /// Submits the copy and registers its id for polling. The id is usable right away, but the
    /// result must be fetched later through GetCompletedTransfer or CompletedTransfers.
    /// </summary>
    public IntPtr Copy(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
    {
        ArgumentNullException.ThrowIfNull(remotePaths);

        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferCopy transfer = new(remotePaths, remoteDestinationDirectoryPath, transferMode);

        this.sftp.Copy(transfer);
        // Registration under the same lock lets Abort, PauseTransfer and the Resume methods find
        // the transfer by its id.
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Copy files and directories from src to dst.
    /// </summary>
    /// <param name="remotePaths">The paths to copy.</param>
    /// <param name="remoteDestinationDirectoryPath">The directory to copy to.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> CopyAsync(string[] remotePaths, string remoteDestinationDirectoryPath, CancellationTokenSource cancel)
    {
        // The async variants put the caller's cancel source and a completion source on the
        // transfer itself. They are never added to inProgressTransfers or idTransferMap, so their
        // ids do not work with PeekTransferProgress, Abort, pausing by id or the Resume methods.
        TransferCopy transfer = new(remotePaths, remoteDestinationDirectoryPath, TransferMode.TRANSFER_MODE_NORMAL)
        {
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
        };

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                // When not connected, the method returns at once with a result holding
                // FAIL_NOT_CONNECTED. No exception is thrown on this path.
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.Copy(transfer);
        }

        // The lock is already released here, so engine callbacks that take it can run while this
        // call waits.
        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    public IntPtr Delete(string remotePath)
        => this.Delete([remotePath]);

    /// <summary>
    /// Same submit-and-register pattern as Copy. It returns IntPtr.Zero when not connected.
    /// </summary>
    public IntPtr Delete(string[] remotePaths)
    {
        ArgumentNullException.ThrowIfNull(remotePaths);

        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferDelete transfer = new(remotePaths);

        this.sftp.Delete(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Delete file(s) or directory (recursively).
    /// </summary>
    /// <param name="remotePaths">The paths to delete</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> DeleteAsync(string[] remotePaths, CancellationTokenSource cancel)
    {
        // Same async pattern as CopyAsync: the transfer is untracked and the not-connected case is
        // returned as a result.
        TransferDelete transfer = new(remotePaths)
        {
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
        };

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.Delete(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    /// <summary>
    /// Only requests disconnection. State stays Disconnecting until the DISCONNECTED callback runs
    /// OnDisconnected, which sets Disconnected and drops the engine. Repeated calls while
    /// disconnecting, or with no engine, do nothing.
    /// </summary>
    public void Disconnect()
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnected or ConnectionState.Disconnecting || this.sftp is null)
            return;

        this.State = ConnectionState.Disconnecting;

        this.sftp?.Disconnect();
    }

    /// <summary>
    /// Downloads into the caller's array through a MemoryStream wrapped around it. A MemoryStream
    /// over a fixed array cannot grow, so the array length limits how much can be stored, and the
    /// data ends up in that same array.
    /// </summary>
    public IntPtr Download(string remotePath, byte[] data)
    {
        ArgumentNullException.ThrowIfNull(data);

        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferMemGet transfer = new(new MemoryStream(data), remotePath);

        this.sftp.GetToMem(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Get a single file, and optionally send the output to memory.
    /// </summary>
    /// <param name="remotePath">The path to download.</param>
    /// <param name="data">The memory.</param>
    /// <param name="progress">A progress reporter.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <param name="pause">Optional pause (not supported yet).</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> DownloadAsync(string remotePath, byte[] data, IProgress<double>? progress, CancellationTokenSource? cancel, PauseSource? pause)
    {
        // The progress reporter is stored on the transfer as caller, beside the cancel and
        // completion sources.
        TransferMemGet transfer = new(new MemoryStream(data), remotePath)
        {
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
            caller = progress,
        };

        // Bound before the connection check, so the pause source is linked even when the method
        // then returns FAIL_NOT_CONNECTED. A null pause binds nothing.
        pause?.SetTransfer(transfer);

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;
                return new SftpResult(transfer);
            }

            this.sftp.GetToMem(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    /// <summary>
    /// Unlike the string[] Download, this passes no transfer mode and does not copy PreserveTime
    /// onto the transfer.
    /// </summary>
    public IntPtr DownloadToFile(string remotePath, string destinationPath)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferGet transfer = new([remotePath], destinationPath);

        this.sftp.Get(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Get a single file to the disk.
    /// </summary>
    /// <param name="remotePath">The path to download.</param>
    /// <param name="destinationPath">The destination on the disk..</param>
    /// <param name="progress">A progress reporter.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <param name="pause">Optional pause.</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> DownloadToFileAsync(string remotePath, string destinationPath, IProgress<double>? progress, CancellationTokenSource? cancel, PauseSource? pause)
    {
        // Same fields as DownloadAsync to memory, but the data goes to destinationPath on disk.
        TransferGet transfer = new([remotePath], destinationPath)
        {
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
            caller = progress,
        };

        pause?.SetTransfer(transfer);

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.Get(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    public IntPtr Download(string remotePath, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Download([remotePath], destinationDirectoryPath, transferMode);

    /// <summary>
    /// PreserveTime is copied onto the transfer when it is submitted, so changing the property
    /// later does not affect a queued download.
    /// </summary>
    public IntPtr Download(string[] remotePaths, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
    {
        ArgumentNullException.ThrowIfNull(remotePaths);

        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferGet transfer = new(remotePaths, destinationDirectoryPath, transferMode)
        {
            isPreserveTime = this.PreserveTime,
        };

        this.sftp.Get(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    ///  Get file(s) or directory (recursively).
    /// </summary>
    /// <param name="remotePaths">The path to download.</param>
    /// <param name="destinationDirectoryPath">The destination on the disk.</param>
    /// <param name="progress">A progress reporter.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <param name="pause">Optional pause.</param>
    /// <param name="transferMode">The transfer mode.</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> DownloadAsync(string[] remotePaths, string destinationDirectoryPath, IProgress<double>? progress, CancellationTokenSource? cancel, PauseSource? pause, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
    {
        // Combines the PreserveTime copy of the IntPtr version with the cancel, completion and
        // progress fields of the async pattern. The transferMode argument is honoured here.
        TransferGet transfer = new(remotePaths, destinationDirectoryPath, transferMode)
        {
            isPreserveTime = this.PreserveTime,
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
            caller = progress,
        };

        pause?.SetTransfer(transfer);

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.Get(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    /// <summary>
    /// Runs the command as a transfer with no password. The third constructor argument is false
    /// here and true in the password overloads.
    /// </summary>
    public IntPtr Execute(string command)
    {
        ArgumentNullException.ThrowIfNull(command);

        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferCommand transfer = new(command, null, false);

        this.sftp.Execute(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Execute a command (i.e. "/usr/bin/echo Hello, world").
    /// </summary>
    /// <param name="command">The command to execute.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> ExecuteAsync(string command, CancellationTokenSource cancel)
    {
        // Async form of Execute without a password, using the same untracked-transfer pattern.
        TransferCommand transfer = new(command, null, false)
        {
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
        };

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.Execute(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    /// <summary>
    /// The password is turned into a plain string with ToString when the transfer is built. A null
    /// password still creates the transfer, with the flag set to true.
    /// </summary>
    public IntPtr Execute(string command, SecretString? password)
    {
        ArgumentNullException.ThrowIfNull(command);

        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferCommand transfer = new(command, password is null ? null : password.ToString(), true);

        this.sftp.Execute(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Execute a command (i.e. "sudo /usr/bin/echo Hello, world").
    /// </summary>
    /// <param name="command">The command to execute.</param>
    /// <param name="password">The password to supply in response to a password prompt.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> ExecuteAsync(string command, SecretString? password, CancellationTokenSource cancel)
    {
        // Null-conditional form of the same conversion. A null password gives a null string with
        // the flag still true.
        TransferCommand transfer = new(command, password?.ToString(), true)
        {
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
        };

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.Execute(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    /// <summary>
    /// Removes and returns the waiting result for one id. It returns null if the transfer has not
    /// finished or its result was already collected, including by a read of CompletedTransfers.
    /// Non-resumable results drop the id from both dictionaries, while resumable ones keep it for
    /// the Resume methods.
    /// </summary>
    public IDaldevelProtocolsResult? GetCompletedTransfer(IntPtr transferId)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        int len = this.completedTransfers.Count;

        for (int i = 0; i < len; i++)
        {
            SftpResult result = this.completedTransfers[i];

            if (result.Id == transferId)
            {
                // The method returns right after this removal, so the index shift does not matter
                // and only the first match is taken.
                this.completedTransfers.RemoveAt(i);

                if (this.idTransferMap.TryGetValue(transferId, out Core.Transfer? transfer) && !result.IsResumable)
                    this.idTransferMap.Remove(transferId);

                if (!result.IsResumable)
                    this.inProgressTransfers.Remove(transferId);

                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Goes through the draining CompletedTransfers getter, so calling it empties the queue and
    /// forgets non-resumable ids exactly as reading that property does.
    /// </summary>
    public IDaldevelProtocolsResult[] GetCompletedTransfers()
        => this.CompletedTransfers?.OfType<IDaldevelProtocolsResult>().ToArray() ?? [];

    /// <summary>
    /// The listing runs as a tracked transfer, so its outcome is collected by id like any other.
    /// The hidden-file setting is copied at call time.
    /// </summary>
    public IntPtr List(string path)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferList transfer = new(path, false)
        {
            isShowHidden = this.isShowingHiddenFiles,
        };

        this.sftp.QueryList(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Do a directory listing of specified path.
    /// </summary>
    /// <param name="path">The path to list.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> ListAsync(string path, CancellationTokenSource cancel)
    {
        // Copies the cached hidden-file preference onto the listing, as List does.
        TransferList transfer = new(path, false)
        {
            isShowHidden = this.isShowingHiddenFiles,
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
        };

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.QueryList(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    public IntPtr Move(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Move([remotePath], remoteDestinationDirectoryPath, transferMode);

    /// <summary>
    /// Same submit-and-register pattern as Copy, but on the engine's Move.
    /// </summary>
    public IntPtr Move(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
    {
        ArgumentNullException.ThrowIfNull(remotePaths);

        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferMove transfer = new(remotePaths, remoteDestinationDirectoryPath, transferMode);

        this.sftp.Move(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Move file(s) or directories (recursively).
    /// </summary>
    /// <param name="remotePaths">The paths to move.</param>
    /// <param name="remoteDestinationDirectoryPath">The directory to move to.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> MoveAsync(string[] remotePaths, string remoteDestinationDirectoryPath, CancellationTokenSource cancel)
    {
        // Always uses TRANSFER_MODE_NORMAL. Only the IntPtr overloads accept another mode.
        TransferMove transfer = new(remotePaths, remoteDestinationDirectoryPath, TransferMode.TRANSFER_MODE_NORMAL)
        {
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
        };

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.Move(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    /// <summary>
    /// Same submit-and-register pattern. It returns IntPtr.Zero when not connected.
    /// </summary>
    public IntPtr NewDir(string path)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferNewDir transfer = new(path);

        this.sftp.NewDir(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Create a directory and any parent directories as required.
    /// </summary>
    /// <param name="path">The path to create.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> NewDirAsync(string path, CancellationTokenSource cancel)
    {
        TransferNewDir transfer = new(path)
        {
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
        };

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.NewDir(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    /// <summary>
    /// Pausing only sets isPaused on the transfer object. Unknown ids, non-resumable transfers and
    /// calls while disconnecting or disconnected are ignored.
    /// </summary>
    public void PauseTransfer(IntPtr transferId)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected)
            return;

        if (this.idTransferMap.TryGetValue(transferId, out Core.Transfer? transfer)
            && transfer is TransferResumable transferResumable)
            transferResumable.isPaused = true;
    }

    /// <summary>
    /// Returns the live TransferProgress object, not a copy, so its fields keep changing as
    /// OnProgress and OnTransferCompleted update it. It is null for unknown ids, for ids dropped
    /// after collection and for transfers started by the async methods.
    /// </summary>
    public ITransferProgress? PeekTransferProgress(IntPtr transferId)
    {
        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.inProgressTransfers.TryGetValue(transferId, out TransferProgress? progress))
                return progress;
        }

        return null;
    }

    /// <summary>
    /// Same submit-and-register pattern, passing the caller's transfer mode to the engine.
    /// </summary>
    public IntPtr Rename(string path, string newName, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferRename transfer = new(path, newName, transferMode);

        this.sftp.Rename(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Rename a file or directory.
    /// </summary>
    /// <param name="path">The path to rename.</param>
    /// <param name="newName">The new name.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> RenameAsync(string path, string newName, CancellationTokenSource cancel)
    {
        // Always uses TRANSFER_MODE_NORMAL, unlike Rename.
        TransferRename transfer = new(path, newName, TransferMode.TRANSFER_MODE_NORMAL)
        {
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
        };

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.Rename(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    /// <summary>
    /// Restarts a tracked resumable transfer, passing false and the paths the caller chose to
    /// overwrite. Only Disconnected and a missing engine are rejected, so it also runs while
    /// Disconnecting. The original id is returned even though the engine hands back its own
    /// transfer object.
    /// </summary>
    public IntPtr Resume(IntPtr transferId, string[] overwritePaths)
    {
        ArgumentNullException.ThrowIfNull(overwritePaths);

        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        if (this.idTransferMap.TryGetValue(transferId, out Core.Transfer? transfer)
            && transfer is TransferResumable transferResumable)
        {
            // AddProgressTransfer replaces the old progress record with a zeroed one under the id
            // of the returned object, and ignores a null return.
            transfer = this.sftp.Resume(transferResumable, false, overwritePaths);
            this.AddProgressTransfer(transfer);

            return transferId;
        }

        return IntPtr.Zero;
    }

    /// <summary>
    /// Same as Resume, but passes true and no path list to the engine.
    /// </summary>
    public IntPtr ResumeOverwriteAll(IntPtr transferId)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        if (this.idTransferMap.TryGetValue(transferId, out Core.Transfer? transfer)
            && transfer is TransferResumable transferResumable)
        {
            transfer = this.sftp.Resume(transferResumable, true, null);
            this.AddProgressTransfer(transfer);

            return transferId;
        }

        return IntPtr.Zero;
    }

    /// <summary>
    /// Passes false and no path list, so it differs from Resume only in the missing paths.
    /// </summary>
    public IntPtr ResumeSkipAll(IntPtr transferId)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        if (this.idTransferMap.TryGetValue(transferId, out Core.Transfer? transfer)
            && transfer is TransferResumable transferResumable)
        {
            transfer = this.sftp.Resume(transferResumable, false, null);
            this.AddProgressTransfer(transfer);

            return transferId;
        }

        return IntPtr.Zero;
    }

    /// <summary>
    /// Clears isPaused. Unlike PauseTransfer, it still acts while Disconnecting.
    /// </summary>
    public void UnpauseTransfer(IntPtr transferId)
    {
        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnected)
            return;

        if (this.idTransferMap.TryGetValue(transferId, out Core.Transfer? transfer)
            && transfer is TransferResumable transferResumable)
            transferResumable.isPaused = false;
    }

    /// <summary>
    /// Uploads the array's bytes to remotePath as a tracked transfer.
    /// </summary>
    public IntPtr Upload(byte[] data, string remotePath)
    {
        ArgumentNullException.ThrowIfNull(data);

        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferMemPut transfer = new(remotePath, data);

        this.sftp.PutFromMem(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Upload a single file, and optionally send the output to memory.
    /// </summary>
    /// <param name="data">The memory.</param>
    /// <param name="remotePath">The remote path to upload to.</param>
    /// <param name="progress">A progress reporter.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <param name="pause">Optional pause (not supported yet).</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> UploadAsync(byte[] data, string remotePath, IProgress<double>? progress, CancellationTokenSource? cancel, PauseSource? pause)
    {
        // Same fields as DownloadAsync to memory, with data as the source.
        TransferMemPut transfer = new(remotePath, data)
        {
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
            caller = progress,
        };

        pause?.SetTransfer(transfer);

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.PutFromMem(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    public IntPtr Upload(string path, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        => this.Upload([path], remoteDestinationDirectoryPath, transferMode);

    /// <summary>
    /// Like the string[] Download, this copies PreserveTime onto the transfer when it is submitted.
    /// </summary>
    public IntPtr Upload(string[] paths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
    {
        ArgumentNullException.ThrowIfNull(paths);

        using Lock.Scope _ = this.mutex.EnterScope();

        if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            return IntPtr.Zero;

        TransferPut transfer = new(paths, remoteDestinationDirectoryPath, transferMode)
        {
            isPreserveTime = this.PreserveTime,
        };

        this.sftp.Put(transfer);
        this.AddProgressTransfer(transfer);

        return transfer.id;
    }

    /// <summary>
    /// Upload file(s) or directories (recursively) and optionally send the output to memory.
    /// </summary>
    /// <param name="paths">The paths to upload.</param>
    /// <param name="remoteDestinationDirectoryPath">The directory path on the server to upload to.</param>
    /// <param name="progress">A progress reporter.</param>
    /// <param name="cancel">Task cancellation.</param>
    /// <param name="pause">Optional pause (not supported yet).</param>
    /// <returns>A result.</returns>
    /// <exception cref="FailException">Raised if there's an error.</exception>
    public async Task<SftpResult> UploadAsync(string[] paths, string remoteDestinationDirectoryPath, IProgress<double>? progress, CancellationTokenSource? cancel, PauseSource? pause)
    {
        // Copies PreserveTime and always uses TRANSFER_MODE_NORMAL.
        TransferPut transfer = new(paths, remoteDestinationDirectoryPath, TransferMode.TRANSFER_MODE_NORMAL)
        {
            isPreserveTime = this.PreserveTime,
            cancel = cancel,
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
            caller = progress,
        };

        pause?.SetTransfer(transfer);

        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.State is ConnectionState.Disconnecting or ConnectionState.Disconnected || this.sftp is null)
            {
                transfer.result = CompletionCode.FAIL_NOT_CONNECTED;

                return new SftpResult(transfer);
            }

            this.sftp.Put(transfer);
        }

        await transfer.completion.Task;

        return new SftpResult(transfer);
    }

    /// <summary>
    /// Suppressing finalization makes sure the finalizer's no-op Dispose(false) never runs after an
    /// explicit dispose.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Managed cleanup only. It aborts all transfers on the engine, drops the engine and sets
    /// Disconnected directly, without raising the Disconnected event. A second call finds sftp null
    /// and does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (this.sftp is not null && disposing)
        {
            this.sftp.Abort(null);
            this.sftp = null;
            this.State = ConnectionState.Disconnected;
        }
    }

    /// <summary>
    /// Single entry point for every engine callback, chosen by MethodId. Question callbacks write
    /// their answer back into args, and with no handler attached the answer is a refusal or abort.
    /// MethodId values not listed here are ignored.
    /// </summary>
    private void OnCallback(Callback args)
    {
        switch (args.MethodId)
        {
            case Callback.Method.DISCONNECTED:
                this.OnDisconnected();
                break;

            case Callback.Method.LOG:
                // CRLF is appended to each log line before the Log event is raised.
                if (args is CallbackLog log)
                    this.Log?.Invoke(this, log.Type, log.Text + "\r\n");
                break;

            case Callback.Method.FILE_EXISTS:
                if (args is CallbackFileExists fileExists)
                    fileExists.Response = this.FileExist?.Invoke(this, fileExists.Path) ?? FileExistsResponse.REFUSE;
                break;

            case Callback.Method.SSH_SERVER_AUTHENTICATION:
                if (args is CallbackSshServerAuthentication serverAuthentication)
                    serverAuthentication.Response = this.SshServerAuthentication?.Invoke(this, serverAuthentication.Code, serverAuthentication.FingerPrint) ?? SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
                break;

            case Callback.Method.INTERACTIVE:
                // The prompt object is passed to the handler as is. Nothing is written back on
                // args here.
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
                // Type checks guard the transfer callbacks. An args object of another type is
                // skipped silently.
                if (args is CallbackCompleted transperCompleted)
                    this.OnTransferCompleted(transperCompleted.Transfer);
                break;

            case Callback.Method.PROGRESS:
                if (args is CallbackProgress progress)
                    this.OnProgress(progress.Transfer, progress.Progress, progress.Size);
                break;

            case Callback.Method.RESULT:
                // Records the engine's result code. OnDisconnected reads it when choosing the
                // ConnectAsync failure.
                this.DisconnectionReason = ((CallbackResult)args).Result;
                break;
        }
    }

    /// <summary>
    /// All callers hold the lock. Indexer assignment replaces an existing entry, which is how the
    /// Resume methods reset progress for an id that is already tracked.
    /// </summary>
    private void AddProgressTransfer(Core.Transfer? transfer)
    {
        if (transfer is null)
            return;

        nint id = transfer.id;

        this.inProgressTransfers[id] = new TransferProgress();
        this.idTransferMap[id] = transfer;
    }

    /// <summary>
    /// Either completes the waiting ConnectAsync task or raises Connected, never both.
    /// </summary>
    private void OnConnected()
    {
        this.State = ConnectionState.Connected;

        if (this.connectionCompletion is not null)
            this.connectionCompletion.SetResult();
        else
            this.Connected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Drops the engine and notifies the link under the lock, then reports outside it so handlers
    /// and continuations do not run while it is held. Tracked transfers and queued results are left
    /// in place.
    /// </summary>
    private void OnDisconnected()
    {
        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            this.State = ConnectionState.Disconnected;
            this.sftp = null;
            this.sftpLink?.SetDisconnected();
        }

        if (this.connectionCompletion is not null)
        {
            // Picks the ConnectAsync error in order: the exception recorded by Upper first, then
            // the disconnection reason, then a plain failure.
            Exception? exception = this.upper.LastException;

            if (exception is null)
            {
                // For example, if a RESULT callback stored a failure code and no exception was
                // recorded, ConnectAsync throws FailException with that code. If the reason stayed
                // SUCCESS, it throws FailException(FAIL).
                if (this.DisconnectionReason != CompletionCode.SUCCESS)
                    exception = new FailException(this.DisconnectionReason);
                else
                    exception = new FailException(CompletionCode.FAIL);
            }

            // TrySetException does nothing if OnConnected already completed the task and
            // ConnectAsync has not yet cleared the field.
            this.connectionCompletion.TrySetException(exception);
        }
        else
            this.Disconnected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The engine's ulong values are stored as long, and the event receives the original ulong
    /// values. Only tracked ids are stored, but the event fires for every transfer.
    /// </summary>
    private void OnProgress(Core.Transfer transfer, ulong progress, ulong size)
    {
        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            if (this.inProgressTransfers.TryGetValue(transfer.id, out TransferProgress? transferProgress))
            {
                transferProgress.Progress = (long)progress;
                transferProgress.Size = (long)size;
            }
        }

        // Raised after the lock is released, so the handler runs without holding it.
        this.Progress?.Invoke(this, transfer.id, progress, size);
    }

    /// <summary>
    /// Every completed transfer, tracked or not, is queued as an SftpResult. A tracked record is
    /// marked completed, and for resumable transfers its Size and Progress are overwritten with the
    /// transfer's final counters. Completed carries no id, so handlers learn which transfer
    /// finished by draining the queue or polling ids.
    /// </summary>
    private void OnTransferCompleted(Core.Transfer transfer)
    {
        using (Lock.Scope _ = this.mutex.EnterScope())
        {
            SftpResult result = new(transfer);

            this.completedTransfers.Add(result);

            if (this.inProgressTransfers.TryGetValue(transfer.id, out TransferProgress? transferProgress))
            {
                transferProgress.Completed = true;

                if (transfer is TransferResumable transferResumable)
                {
                    transferProgress.Size = transferResumable.size;
                    transferProgress.Progress = transferResumable.progress;
                }
            }
        }

        this.Completed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Takes effect at the next Connect, which reads the link when starting the engine.
    /// OnDisconnected calls SetDisconnected on whichever link is set at that time.
    /// </summary>
    public void SetLink(SftpLink sftpLink)
    {
        this.sftpLink = sftpLink;
    }

    /// <summary>
    /// Called by Connect under the lock, after destination is built. Clear runs first so each
    /// connection starts from a fresh property set on the shared Upper.
    /// </summary>
    private void Setup(Core.Upper upper)
    {
        upper.Clear();

        // A default SshAlgorithms is sent when none was selected.
        upper.SetSshAlgorithms(this.SelectedAlgorithms ?? new SshAlgorithms());

        upper.SetString(CommonProperty.GSSAPI_SERVER_NAME, this.GssapiServerName);
        upper.SetString(CommonProperty.HOST_NAME, this.destination?.HostName);
        upper.SetString(CommonProperty.HOST_ADDRESS, this.destination?.HostAddress);
        // Each jump gets its own keys, derived from the JUMP_0_* ids through Core.Helper.IndexedId
        // with its array index. With two jumps, indices 0 and 1 each receive host, secrets, key
        // data, user and port, in array order.
        if (Jumps is not null)
        {
            for (int i = 0; i < Jumps.Length; i++)
            {
                upper.SetString(Core.Helper.IndexedId(CommonProperty.JUMP_0_HOST, i), Jumps[i].Host);
                upper.SetString(Core.Helper.IndexedId(CommonProperty.JUMP_0_HOST_PASSWORD, i), Jumps[i].Password);
                upper.SetString(Core.Helper.IndexedId(CommonProperty.JUMP_0_KEY_CERT_DATA, i), Jumps[i].CertificateData);
                upper.SetString(Core.Helper.IndexedId(CommonProperty.JUMP_0_KEY_FILE_PASSWORD, i), Jumps[i].KeyFilePassword);
                upper.SetString(Core.Helper.IndexedId(CommonProperty.JUMP_0_KEY_FILE_PATH, i), Jumps[i].KeyFilePath);
                upper.SetString(Core.Helper.IndexedId(CommonProperty.JUMP_0_KEY_INLINED_DATA, i), Jumps[i].KeyData);
                upper.SetString(Core.Helper.IndexedId(CommonProperty.JUMP_0_USER, i), Jumps[i].User);
                upper.SetValue(Core.Helper.IndexedId(CommonProperty.JUMP_0_PORT, i), Jumps[i].Port);
            }
        }
        // UseEmptyPassword takes priority: when it is true, SecretString.Empty is sent even if
        // Password is set.
        upper.SetString(CommonProperty.PASSWORD, this.UseEmptyPassword ? SecretString.Empty : this.Password);
        upper.SetString(CommonProperty.PIN, this.Pin);
        upper.SetString(CommonProperty.PRE_CONNECTION_BLOB, this.PreConnectionBlob);
        upper.SetString(CommonProperty.PROXY_HOST, this.ProxyHost);
        upper.SetString(CommonProperty.PROXY_PASSWORD, this.ProxyPassword);
        upper.SetString(CommonProperty.PROXY_USER, this.ProxyUser);
        upper.SetString(CommonProperty.SERVER_COMMAND, this.ServerCommand);
        upper.SetString(CommonProperty.SMARTCARD_METHOD, DaldevelProtocols.StringFromSmartCardMethod(this.SmartcardMethod));
        upper.SetString(CommonProperty.SSH_KEY_CERT_DATA, this.SshCertificateData);
        upper.SetString(CommonProperty.SSH_KEY_FILE_PASSWORD, this.SshKeyPassword);
        upper.SetString(CommonProperty.SSH_KEY_FILE_PATH, this.SshKeyPath);
        upper.SetString(CommonProperty.SSH_KEY_INLINED_DATA, this.SshKeyData);
        upper.SetString(CommonProperty.PROXY_CONNECT_COMMAND, this.ProxyConnectCommand);
        upper.SetString(CommonProperty.USER, this.destination?.User);

        upper.SetValue(CommonProperty.COMPRESSION, this.Compression);
        upper.SetValue(CommonProperty.GSSAPI_DELEGATE_CREDS, this.GssapiDelegation);
        // Enum settings are sent as long values.
        upper.SetValue(CommonProperty.INTERNET_PROTOCOL, (long)this.InternetProtocol);
        upper.SetValue(CommonProperty.PING_HI_LEVEL, this.PingHiLevel);
        upper.SetValue(CommonProperty.PING_INTERVAL, this.PingInterval);
        // The port comes from destination, which Connect built from Port. The zero fallback
        // applies only if destination is null.
        upper.SetValue(CommonProperty.PORT, this.destination?.Port ?? 0);
        upper.SetValue(CommonProperty.PRESERVE_TIME, this.PreserveTime);
        upper.SetValue(CommonProperty.PROXY_PORT, this.ProxyPort);
        upper.SetValue(CommonProperty.PROXY_RESOLVE_HINT, (long)this.ProxyResolveHint);
        upper.SetValue(CommonProperty.PROXY_TYPE, (long)this.ProxyType);
        upper.SetValue(CommonProperty.SERVER_TYPE, (long)this.ServerType);
        upper.SetValue(CommonProperty.TIMEOUT, this.Timeout);
        upper.SetValue(CommonProperty.USE_AGENT, this.UseAgent);
        upper.SetValue(CommonProperty.GSSAPI_AUTH, this.GssapiAuthentication);
        upper.SetValue(CommonProperty.TRY_SMART_CARD_CERT_AUTH, this.TrySmartCardCertificateAuthentication);
        upper.VerboseLevel = this.VerboseLevel;
    }

    /// <summary>
    /// Mutable record handed out by PeekTransferProgress. OnProgress and OnTransferCompleted write
    /// it under the client's lock, but readers hold no lock, so its fields can change between two
    /// reads.
    /// </summary>
    public class TransferProgress : ITransferProgress
    {
        public bool Completed { get; set; }

        public long Progress { get; set; }

        public long Size { get; set; }

    }
}
