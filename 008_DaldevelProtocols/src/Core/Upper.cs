using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core;

// This class holds the strings and values used for callbacks, and forwards callbacks to the client application.

internal partial class Upper
{
    private readonly Dictionary<int, object> strings = new Dictionary<int, object>();
    private readonly Dictionary<int, long> values = new Dictionary<int, long>();
    private readonly bool isServerKnownAsWorker;
    private readonly bool interactiveAsWorker;
    private readonly bool fileExistsAsWorker;
    private readonly bool sslCertificateVerifyAsWorker;
    private readonly bool sshServerAuthenticationAsWorker;

    // The client callback.
    private Callback.Delegate upper;

    // We send some callbacks synchronously. Control resume after sending the callback.
    private readonly SynchronizationContext sync = DaldevelProtocols.SyncContext;

    public Terminal? Terminal { get; set; }
    public bool IsLogToTerminal { get; set; }
    public bool IsAuthOnTerminal { get; set; }
    public int VerboseLevel { get; set; }
    public Exception? LastException { get; private set; }

    // These are readonly so they can normally be accessed w/o locking.
    public CancellationTokenSource Cancel { get; private set; } = new CancellationTokenSource();
    public CancellationTokenSource Graceful { get; private set; } = new CancellationTokenSource();
    public CancellationTokenSource Combined { get; private set; }

    private bool hasLogged = false;

    public Upper(Callback.Delegate upper)
    {
        this.upper = upper;
        Combined = CancellationTokenSource.CreateLinkedTokenSource(Cancel.Token, Graceful.Token);

        // Mobile clients answer UI callbacks from a worker thread.
        if (OperatingSystem.IsIOS() || OperatingSystem.IsAndroid())
        {
            fileExistsAsWorker = true;
            interactiveAsWorker = true;
            isServerKnownAsWorker = true;
            sshServerAuthenticationAsWorker = true;
            sslCertificateVerifyAsWorker = true;
        }
    }

    #region Destructors to avoid memory leaks.

    ~Upper()
    {
        Combined?.Dispose();
        Cancel?.Dispose();
        Graceful?.Dispose();
    }

    #endregion

    #region Public async methods for client code use.

    // These callbacks can supply a UI for (for example) asking a login question. Put the code for dealing
    // with the response here so that clients have no extra work and get maximum code sharing.

    // Display a banner in the terminal, line by line.
    public void Banner(string banner, string host)
    {
        if (Terminal != null)
        {
            foreach (var line in banner.Split('\n'))
            {
                Terminal.ParseData(line.GetUtf8());
                Terminal.ParseData("\r\n".GetUtf8());
            }
        }
    }

    // Handle a BEL character in the terminal.
    public void Bell()
    {
        Post(new Callback(Callback.Method.BELL));
    }

    // Prepare for a new connection.
    public void Clear()
    {
        LastException = null;
        strings.Clear();
        values.Clear();

        Cancel = new CancellationTokenSource();
        Graceful = new CancellationTokenSource();
        Combined = CancellationTokenSource.CreateLinkedTokenSource(Cancel.Token, Graceful.Token);
    }

    // Request clipboard contents for session.
    public async Task<string?> ClipboardContentAsync(int clipboardIndex)
    {
        var args = new CallbackGetClipboard(clipboardIndex);

        await SendAsync(args, false);

        return args.Response;
    }

    // Inform client application of connection to host.
    public void Connected()
    {
        Post(new Callback(Callback.Method.CONNECTED));
    }

    // Send an updated current session time to client.
    public void CurrentSessionTime(ulong time)
    {
        var callback = new CallbackCurrectSessionTime(time);
        Post(callback);
    }

    // Inform client application of disconnection from host.
    public void Disconnected()
    {
        Post(new Callback(Callback.Method.DISCONNECTED));
    }

    // Inform client that disconnection is happening now.
    public void Disconnecting()
    {
        Post(new Callback(Callback.Method.DISCONNECTING));
    }

    // This is a dynamic property, which is stored an object. The boxed value might be a string, long, or a char[]
    // array, and there are many properties with integer indexes.
    public object? DynamicProperty(int id, int index = 0)
    {
        if (strings.TryGetValue(Helper.IndexedId(id, index), out var value))
        {
            return value;
        }

        return null;
    }

    // Ask user to overwrite an existing local file.
    public async Task<FileExistsResponse> FileExistsAsync(string fileName)
    {
        var args = new CallbackFileExists(fileName);

        await SendAsync(args, fileExistsAsWorker);

        return args.Response;
    }

    // Check if a string is already set.
    public bool HasString(int stringId, int index = 0)
    {
        var id = Helper.IndexedId(stringId, index);
        return strings.ContainsKey(id);
    }

    // Pass a structure for UI on client application side. Do not cache this in C# code. The client is
    // responsible for the UI and fills in the response.
    public async Task InteractiveAsync(Interactive interactive)
    {
        var args = new CallbackInteractive(interactive);

        await SendAsync(args, interactiveAsWorker);
    }

    // Ask a question. The response is either a string or a secret string.
    private async Task<string?> InteractiveObjectAsync(int stringId, int index, string prompt,
        Interactive.Type flags, string? host)
    {
        var interactiveArgs = new Interactive
        {
            Host = host,
            StringId = Helper.IndexedId(stringId, index),
            Prompt = prompt,
            IsHideResponse = !flags.HasFlag(Interactive.Type.ECHO_ON),
            IsOptional = flags.HasFlag(Interactive.Type.OPTIONAL),
            IsAuthOnTerminal = IsAuthOnTerminal
        };

        await InteractiveAsync(interactiveArgs);

        if (interactiveArgs.IsCancel)
        {
            throw new FailException(CompletionCode.FAIL_ABORTED, null);
        }

        if (interactiveArgs.Response is string response)
        {
            return response;
        }

        if (interactiveArgs.Response is SecretString secret)
        {
            return secret.ToString();
        }

        return null;
    }

    // Ask a question and store the answer. If it already exists, do not ask.
    // If string id is not set, ask but do not save.
    public async Task<string?> InteractiveStringAsync(int stringId, int index, string prompt, Interactive.Type flags,
        string? host)
    {
        var response = String(stringId, index);

        if (response != null)
        {
            return response;
        }

        response = await InteractiveObjectAsync(stringId, index, prompt, flags, host);

        // If we need an answer, and terminal is available but client supplied no UI, ask the question in the
        // terminal.
        if (response == null && IsAuthOnTerminal && Terminal != null)
        {
            response = await Terminal.DoPromptAsync(prompt ?? ": ", flags.HasFlag(Interactive.Type.ECHO_ON));
        }

        // Always save the answer to prevent repeat questions.
        if (response != null && stringId != 0)
        {
            var id = Helper.IndexedId(stringId, index);
            strings[id] = response;
        }

        return response;
    }

    // A variant to save some characters when there is no index.
    public async Task<string?> InteractiveStringAsync(int stringId, string prompt, Interactive.Type flags,
        string host)
    {
        return await InteractiveStringAsync(stringId, 0, prompt, flags, host);
    }

    // The client will show a UI and supply the answer, or the response in the args must be UNKNOWN.
    public async Task<SshIsServerKnownResponse> IsServerKnownAsync(string keyBlob, string host, int port, bool isCa)
    {
        var args = new CallbackIsSshServerKnown(keyBlob, host, port, isCa);

        await SendAsync(args, isServerKnownAsWorker);

        return args.Response;
    }

    private void Log(CallbackLog args)
    {
        // Log the version as the first message.
        if (!hasLogged)
        {
            hasLogged = true;
            var callback = new CallbackLog(LogType.LOG_TYPE_VERBOSE, DaldevelProtocols.Version);
            Log(callback);
        }

        // Echo log messages to terminal if requested and also to the client log.
        if (IsLogToTerminal && Terminal != null)
        {
            Terminal.ParseData(args.Text.GetUtf8());
            Terminal.ParseData("\r\n".GetUtf8());
        }

        Post(args);
    }

    // This command was sent to the server.
    public void LogCommand(string text)
    {
        var callback = new CallbackLog(LogType.LOG_TYPE_COMMAND, text);
        Post(callback);
    }

    // Messages for display or log file only.
    public void LogMessage(string text)
    {
        var callback = new CallbackLog(LogType.LOG_TYPE_MESSAGE, text);
        Log(callback);
    }

    // This is a FTP reply.
    public void LogReply(string text)
    {
        var callback = new CallbackLog(LogType.LOG_TYPE_REPLY, text);
        Post(callback);
    }

    // Verbose log messages.
    public void LogVerbose(string text)
    {
        var callback = new CallbackLog(LogType.LOG_TYPE_VERBOSE, text);
        Log(callback);
    }

    public void Monitoring(Monitoring monitoring)
    {
        var callback = new CallbackSshMonitoring(monitoring);
        Post(callback);
    }

    // Create a literal command string to send to an appliance, by processing format codes in a string. This is
    // what supports saved login strings.
    public string? NeedCommand(int stringId)
    {
        var format = String(stringId);

        if (string.IsNullOrEmpty(format))
        {
            return null;
        }

        var stringBuilder = new StringBuilder();
        var atPosition = 0; // Scan position
        var surrogatePosition = 0; // Start of the text not yet appended.

        while (atPosition < format.Length)
        {
            if (format[atPosition] != '%')
            {
                atPosition++;
            }
            else
            {
                var code = atPosition + 1 < format.Length ? format[atPosition + 1] : '\0';

                // Host name.
                if (code == 'h')
                {
                    stringBuilder.Append(format, surrogatePosition, atPosition - surrogatePosition);
                    atPosition += 2;
                    surrogatePosition = atPosition;
                    var host = String(2);
                    stringBuilder.Append(host);
                    continue;
                }

                // Port number.
                if (code == 'p')
                {
                    stringBuilder.Append(format, surrogatePosition, atPosition - surrogatePosition);
                    atPosition += 2;
                    surrogatePosition = atPosition;
                    var port = (int) Value(1);
                    stringBuilder.Append($"{port}");
                    continue;
                }

                // User name.
                if (code == 'u')
                {
                    stringBuilder.Append(format, surrogatePosition, atPosition - surrogatePosition);
                    atPosition += 2;
                    surrogatePosition = atPosition;
                    var task = InteractiveStringAsync(
                        1, "User:",
                        Interactive.Type.ECHO_ON | Interactive.Type.OPTIONAL, "");
                    stringBuilder.Append(task.GetAwaiter().GetResult());
                    continue;
                }

                // Percent.
                if (code == '%')
                {
                    stringBuilder.Append(format, surrogatePosition, atPosition - surrogatePosition);
                    atPosition += 2;
                    surrogatePosition = atPosition;
                    stringBuilder.Append("%");
                    continue;
                }

                atPosition++;
            }
        }

        if (atPosition > surrogatePosition)
        {
            stringBuilder.Append(format, surrogatePosition, atPosition - surrogatePosition);
        }

        return stringBuilder.ToString();
    }

    // Notify the client of new terminal data. This is very frequent during output so coding is
    // as small as possible.
    public void NewData()
    {
        Post(new Callback(Callback.Method.NEW_DATA));
    }

    // Notify the client code of new recorded data.
    public void NewRecordData()
    {
        Post(new Callback(Callback.Method.NEW_RECORD_DATA));
    }

    // Run the callback asynchronously in the synchronization context.
    private void Post(Callback args)
    {
        sync.Post(_ => { upper(args); }, null);
    }
    
    public void RemoteResize(int width, int height)
    {
        var callback = new CallbackTerminalRemoteResize(width, height);
        Post(callback);
    }

    // The session has created its own Upper instance but want to keep using most callbacks from this Upper instance.
    public void ReplaceCallback(Upper other)
    {
        upper = other.upper;
    }

    // Remove a saved string.
    public void ResetString(int stringId, int index = 0)
    {
        var id = Helper.IndexedId(stringId, index);
        strings.Remove(id);
    }

    // Execute the callback either in a worker thread, or synchronized with the application UI event processing loop.
    private async Task SendAsync(Callback args, bool asWorkerThread)
    {
        if (asWorkerThread)
        {
            await Task.Run(() =>
            {
                try
                {
                    upper(args);
                    args.SetCompleted();
                }
                catch (Exception ex)
                {
                    args.SetException(ex);
                }
            });
        }
        else
        {
            sync.Post(_ =>
            {
                try
                {
                    upper(args);
                    args.SetCompleted();
                }
                catch (Exception ex)
                {
                    args.SetException(ex);
                }
            }, null);
        }

        await args.WaitAsync();
    }

    #endregion

    #region Public Post methods, in the correct UI thread no need to set TCS.

    // Server supplied an icon name in an iTerm sequence. Client may choose a new icon.
    public void SendIconName(string name)
    {
        var callback = new CallbackIconName(name);
        Post(callback);
    }

    // Send a progress callback to the client.
    public void SendProgress(Transfer transfer, long progress, long size, bool isLast)
    {
        if (transfer.caller == null)
        {
            var callback = new CallbackProgress(transfer, (ulong) progress, (ulong) size);
            Post(callback);
        }
        else
        {
            var fraction = 0.0;

            if (isLast)
            {
                fraction = 1.0;
            }
            else if (size > 0)
            {
                fraction = (double) progress / size;
            }

            transfer.caller.Report(fraction);
        }
    }

    // This global action has finished.
    private void SendResult(CompletionCode result)
    {
        var callback = new CallbackResult(result);
        Post(callback);
    }

    // Send a known completion code, otherwise add the exception message as an error string.
    public void SendResult(Exception e)
    {
        if (Cancel.IsCancellationRequested)
        {
            return;
        }

        LastException = e;

        if (e is FailException)
        {
            var code = (CompletionCode) e.HResult;

            if (Enum.IsDefined(code) || string.IsNullOrEmpty(e.Message))
            {
                SendResult(code);
                return;
            }
        }

        var callback = new CallbackResult((CompletionCode) DaldevelProtocolsHelper.AddErrorString(e.Message));
        Post(callback);
    }

    // Clipboard sent from the terminal.
    public void SendSelectionData(byte[] data)
    {
        var callback = new CallbackSelectionData(data);
        Post(callback);
    }

    // Send window title to the client application.
    public void SendWindowTitle(string title)
    {
        var callback = new CallbackWindowTitle(title);
        Post(callback);
    }

    // The FTP sequence is finished.
    public void SequenceCompleted(CompletionCode result)
    {
        var callback = new CallbackSequenceComplete(result);
        Post(callback);
    }

    // Implement some dynamic properties.
    public void SetDynamicProperty(int id, object property)
    {
        strings[id] = property;
    }
    
    // Send file transfer pause support to the client.
    public void SetPauseSupported()
    {
        Post(new Callback(Callback.Method.PAUSE_SUPPORTED));
    }

    // Save SSH algorithms in dynamic properties.
    public void SetSshAlgorithms(SshAlgorithms algos)
    {
        strings[46] = algos.MakeSshCipherList();
        strings[45] = algos.MakeSshHostKeyList();
        strings[44] = algos.MakeSshKexList();
        strings[47] = algos.MakeSshMacList();
    }

    // A result for the most recent interactive command.
    public void SetString(int id, string? value)
    {
        if (value == null)
        {
            strings.Remove(id);
        }
        else
        {
            strings[id] = value;
        }
    }

    // A result for the most recent interactive command that is sensitive.
    public void SetString(int id, SecretString? value)
    {
        if (value == null)
        {
            strings.Remove(id);
        }
        else
        {
            strings[id] = value;
        }
    }

    // Save a value for this operation only.
    public void SetValue(int id, long value)
    {
        if (value == 0)
        {
            values.Remove(id);
        }
        else
        {
            values[id] = value;
        }
    }

    // Install a connection boolean option. False booleans are not saved in the dictionary.
    public void SetValue(int id, bool value)
    {
        if (value)
        {
            values[id] = Helper.ToByte(value);
        }
        else
        {
            values.Remove(id);
        }
    }
    
    // Informs the client application if the cursor should be shown or hidden.
    public void ShowCursor(bool isOn)
    {
        var callback = new CallbackShowCursor(isOn);
        Post(callback);
    }

    // The terminal notifies the client application about size changes.
    public void SizeChanged(int width, int height)
    {
        var callback = new CallbackPlayerSizeChange(width, height);
        Post(callback);
    }

    // Send a SSH host key to client for approval.
    public async Task<SshServerAuthenticationResponse> SshServerAuthenticationAsync(string fingerPrint,
        SshServerAuthenticationCode code)
    {
        var args = new CallbackSshServerAuthentication(fingerPrint, code);

        await SendAsync(args, sshServerAuthenticationAsWorker);

        return args.Response;
    }

    // Send an SSL certificate to client for approval.
    public async Task<SslCertificateVerifyResponse> SslCertificateVerifyAsync(X509Certificate2 certificate,
        SslCertificateVerifyCode reason)
    {
        var args = new CallbackSslCertificateVerify(certificate, reason);

        await SendAsync(args, sslCertificateVerifyAsWorker);

        return args.Response;
    }

    public async Task<SslCertificateVerifyResponse> SslCertificateVerifyAsync(X509Certificate certificate,
        SslCertificateVerifyCode reason)
    {
        var args = new CallbackSslCertificateVerify(certificate, reason);

        await SendAsync(args, sslCertificateVerifyAsWorker);

        return args.Response;
    }

    // Send a result to the client.
    public void TransferCompleted(Transfer transfer)
    {
        if (transfer is TransferResumable resumable)
        {
            resumable.Terminate();
        }

        if (transfer.completion == null)
        {
            var callback = new CallbackCompleted(transfer);
            Post(callback);
        }
        else
        {
            transfer.completion.SetResult();
        }
    }

    #endregion

    #region Public "Get" methods from cache.

    // Read a string from the settings dictionary.
    public string? String(int stringId, int index = 0)
    {
        if (strings.TryGetValue(Helper.IndexedId(stringId, index), out var value))
        {
            if (value is string result)
            {
                return result;
            }

            if (value is SecretString secretString)
            {
                return secretString.ToString();
            }
        }

        return null;
    }

    // Get the dynamic value that was either initialized in the DLL or set by the client.
    public long Value(int valueId, int index = 0)
    {
        return values.GetValueOrDefault(Helper.IndexedId(valueId, index));
    }

    // SerialClient reads its ids as uint (PropertyId.SERIAL_*).
    public string? String(uint stringId, int index = 0) => String((int)stringId, index);
    public long Value(uint valueId, int index = 0) => Value((int)valueId, index);

    // Wait until the session is cancelled.
    public async Task WaitCancelAsync()
    {
        while (true)
        {
            await Task.Delay(1000, Cancel.Token);
        }
    }

    #endregion
}
