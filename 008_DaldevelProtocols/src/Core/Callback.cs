/*
 * Carries one callback kind and its arguments. Each subclass fixes a single Method value in its
 * constructor, and some also expose a settable Response for the answer. A waiting side awaits
 * WaitAsync, while the handling side fills any Response and then calls SetCompleted or
 * SetException. Only the first of those calls completes the shared task.
 */
using System;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core
{
    internal class Callback
    {
        /// <summary>
        /// Signature for a handler that receives one callback object and returns nothing; any
        /// answer travels back through the object itself.
        /// </summary>
        public delegate void Delegate(Callback args);

        /// <summary>
        /// Values are numbered from zero in declaration order, so inserting or reordering entries
        /// changes the number of every later one.
        /// </summary>
        public enum Method
        {
            DISCONNECTED = 0,
            LOG,
            NEW_DATA,
            FILE_EXISTS,
            SSH_SERVER_AUTHENTICATION,
            SSL_CERTIFICATE_VERIFY,
            CONNECTED,
            TRANSFER_COMPLETED,
            PROGRESS,
            BELL,
            GET_CLIPBOARD,
            NEW_RECORD_DATA,
            NEED_PLAY_DATA,
            CURRENT_SESSION_TIME,
            PAUSE_SUPPORTED,
            SHOW_CURSOR,
            SSH_IS_SERVER_KNOWN,
            SEQUENCE_COMPLETE,
            INTERACTIVE,
            PLAYER_SIZE_CHANGE,
            ICON_NAME,
            WINDOW_TITLE,
            SELECTION_DATA,
            TERMINAL_REMOTE_RESIZE,
            SSH_MONITORING,
            DISCONNECTING,
            RESULT,
        }

        /// <summary>
        /// RunContinuationsAsynchronously stops code awaiting WaitAsync from running inline inside
        /// the SetCompleted or SetException call, so the completing thread returns before the
        /// waiter resumes.
        /// </summary>
        private readonly TaskCompletionSource<bool> sync = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public Callback(Method method)
            => this.MethodId = method;

        public Method MethodId { get; private set; }

        /// <summary>
        /// TrySetResult does nothing if the task is already completed or faulted, so repeated or
        /// late completions are ignored.
        /// </summary>
        public void SetCompleted()
            => this.sync.TrySetResult(true);

        /// <summary>
        /// Faults the task from WaitAsync, so awaiting it throws e on the waiting side; ignored if
        /// the task already finished.
        /// </summary>
        public void SetException(Exception e)
            => this.sync.TrySetException(e);

        /// <summary>
        /// Returns the same task on every call; it stays pending until SetCompleted or SetException
        /// runs.
        /// </summary>
        public Task WaitAsync()
            => this.sync.Task;
    }

    /// <summary>
    /// Reports the end of one Transfer under TRANSFER_COMPLETED; the Transfer reference is fixed at
    /// construction.
    /// </summary>
    internal class CallbackCompleted : Callback
    {
        public Transfer Transfer { get; private set; }

        public CallbackCompleted(Transfer transfer)
            : base(Method.TRANSFER_COMPLETED)
            => this.Transfer = transfer;
    }

    /// <summary>
    /// Holds a session time as an unsigned 64-bit value under CURRENT_SESSION_TIME.
    /// </summary>
    internal class CallbackCurrectSessionTime : Callback
    {
        public ulong Time { get; private set; }

        public CallbackCurrectSessionTime(ulong time)
            : base(Method.CURRENT_SESSION_TIME)
            => this.Time = time;
    }

    /// <summary>
    /// Path is the input and fixed; the handling side sets Response before completing, so the
    /// waiter should read Response only after WaitAsync finishes.
    /// </summary>
    internal class CallbackFileExists : Callback
    {
        public string Path { get; private set; }
        public FileExistsResponse Response { get; set; }

        public CallbackFileExists(string path)
            : base(Method.FILE_EXISTS)
            => this.Path = path;
    }

    /// <summary>
    /// Takes an int Index and returns a string through Response, which stays null until the
    /// handling side sets it.
    /// </summary>
    internal class CallbackGetClipboard : Callback
    {
        public int Index { get; private set; }
        public string Response { get; set; }

        public CallbackGetClipboard(int index)
            : base(Method.GET_CLIPBOARD)
            => this.Index = index;
    }

    internal class CallbackIconName : Callback
    {
        public string Text { get; private set; }

        public CallbackIconName(string text)
            : base(Method.ICON_NAME)
            => this.Text = text;
    }

    internal class CallbackInteractive : Callback
    {
        public Interactive Interactive { get; private set; }

        public CallbackInteractive(Interactive interactive)
            : base(Method.INTERACTIVE)
            => this.Interactive = interactive;
    }

    /// <summary>
    /// Carries the key blob, host, port and IsCA flag to be checked; the verdict goes in Response
    /// before completion.
    /// </summary>
    internal class CallbackIsSshServerKnown : Callback
    {
        public string KeyBlob { get; private set; }
        public string Host { get; private set; }
        public int Port { get; private set; }
        public bool IsCA { get; private set; }
        public SshIsServerKnownResponse Response { get; set; }

        public CallbackIsSshServerKnown(string keyBlob, string host, int port, bool isCA)
            : base(Method.SSH_IS_SERVER_KNOWN)
        {
            this.KeyBlob = keyBlob;
            this.Host = host;
            this.Port = port;
            this.IsCA = isCA;
        }
    }

    internal class CallbackLog : Callback
    {
        public string Text { get; private set; }
        public LogType Type { get; private set; }

        public CallbackLog(LogType type, string text)
            : base(Method.LOG)
        {
            this.Text = text;
            this.Type = type;
        }
    }

    /// <summary>
    /// Width and Height are stored exactly as passed; nothing here checks that they are positive.
    /// </summary>
    internal class CallbackPlayerSizeChange : Callback
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        public CallbackPlayerSizeChange(int width, int height)
            : base(Method.PLAYER_SIZE_CHANGE)
        {
            this.Width = width;
            this.Height = height;
        }
    }

    /// <summary>
    /// Pairs one Transfer with Progress and Size as given; nothing here checks that Progress stays
    /// at or below Size.
    /// </summary>
    internal class CallbackProgress : Callback
    {
        public Transfer Transfer { get; private set; }
        public ulong Progress { get; private set; }
        public ulong Size { get; private set; }

        public CallbackProgress(Transfer transfer, ulong progress, ulong size)
            : base(Method.PROGRESS)
        {
            this.Transfer = transfer;
            this.Progress = progress;
            this.Size = size;
        }
    }

    /// <summary>
    /// Carries a CompletionCode under RESULT; CallbackSequenceComplete carries the same type under
    /// SEQUENCE_COMPLETE, so handlers tell the two apart by MethodId.
    /// </summary>
    internal class CallbackResult : Callback
    {
        public CompletionCode Result { get; private set; }

        public CallbackResult(CompletionCode result)
            : base(Method.RESULT)
            => this.Result = result;
    }

    internal class CallbackSelectionData : Callback
    {
        public byte[] Data { get; private set; }

        public CallbackSelectionData(byte[] data)
            : base(Method.SELECTION_DATA)
            => this.Data = data;
    }

    /// <summary>
    /// Same payload as CallbackResult but reported as SEQUENCE_COMPLETE.
    /// </summary>
    internal class CallbackSequenceComplete : Callback
    {
        public CompletionCode Result { get; private set; }

        public CallbackSequenceComplete(CompletionCode result)
            : base(Method.SEQUENCE_COMPLETE)
            => this.Result = result;
    }

    internal class CallbackShowCursor : Callback
    {
        public bool IsEnabled { get; private set; }

        public CallbackShowCursor(bool isEnabled)
            : base(Method.SHOW_CURSOR)
            => this.IsEnabled = isEnabled;
    }

    /// <summary>
    /// Copies the three load figures out of monitoring at construction, so the callback keeps the
    /// values as they were at that moment.
    /// </summary>
    internal class CallbackSshMonitoring : Callback
    {
        public float CpuLoad { get; private set; }
        public float MemLoad { get; private set; }
        public float SwapLoad { get; private set; }
        public SshIsServerKnownResponse Response { get; set; }

        public CallbackSshMonitoring(Monitoring monitoring)
            : base(Method.SSH_MONITORING)
        {
            this.CpuLoad = monitoring.CpuLoad;
            this.MemLoad = monitoring.MemLoad;
            this.SwapLoad = monitoring.SwapLoad;
        }
    }

    /// <summary>
    /// FingerPrint and Code describe the server check being asked about; the handling side answers
    /// through Response.
    /// </summary>
    internal class CallbackSshServerAuthentication : Callback
    {
        public string FingerPrint { get; private set; }
        public SshServerAuthenticationCode Code { get; private set; }
        public SshServerAuthenticationResponse Response { get; set; }

        public CallbackSshServerAuthentication(string print, SshServerAuthenticationCode code)
            : base(Method.SSH_SERVER_AUTHENTICATION)
        {
            this.FingerPrint = print;
            this.Code = code;
        }
    }

    /// <summary>
    /// Certificate and Reason are inputs; the decision on the certificate is written to Response
    /// before completion.
    /// </summary>
    internal class CallbackSslCertificateVerify : Callback
    {
        public System.Security.Cryptography.X509Certificates.X509Certificate Certificate { get; private set; }
        public SslCertificateVerifyCode Reason { get; private set; }
        public SslCertificateVerifyResponse Response { get; set; }

        public CallbackSslCertificateVerify(System.Security.Cryptography.X509Certificates.X509Certificate cert, SslCertificateVerifyCode reason)
            : base(Method.SSL_CERTIFICATE_VERIFY)
        {
            this.Certificate = cert;
            this.Reason = reason;
        }
    }

    /// <summary>
    /// Width and Height are stored as passed under TERMINAL_REMOTE_RESIZE, separately from the
    /// player size callback.
    /// </summary>
    internal class CallbackTerminalRemoteResize : Callback
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        public CallbackTerminalRemoteResize(int width, int height)
            : base(Method.TERMINAL_REMOTE_RESIZE)
        {
            this.Width = width;
            this.Height = height;
        }
    }

    internal class CallbackWindowTitle : Callback
    {
        public string Text { get; private set; }

        public CallbackWindowTitle(string text)
            : base(Method.WINDOW_TITLE)
            => this.Text = text;
    }
}
