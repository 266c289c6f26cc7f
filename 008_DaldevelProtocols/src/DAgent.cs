/*
 * Exposes a process-wide SSH agent through static methods that wrap one shared manager instance,
 * built by Create and cleared by Release. Create must run first; every other operation throws or
 * returns a failure code while the manager is null. Each async manager call is run through
 * Task.Run and blocked on, so callers get synchronous results. Keys are loaded from text, or from
 * a file plus an optional sibling "-cert.pub" file, with one password retry through
 * NeedKeyPassword. Manager log callbacks and caught errors are raised through the Log event.
 */
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols;

public static class DAgent
{
    private static AgentManager? manager;

    public delegate SecretString? NeedSecretStringHandler(string? keyPath, string? keyInfo);

    public static event LogEventHandler? Log;

    public static event NeedSecretStringHandler? NeedKeyPassword;

    public static bool IsRunning { get; private set; }

    public static int VerboseLevel { get; set; }

    public static CloseMode ActionOnClose { get; set; }

    /// <summary>
    /// Only a null path throws; all later errors, including the missing Create check, become a
    /// CompletionCode built from the exception's HResult.
    /// </summary>
    public static CompletionCode AddKeyFromFile(string path, SecretString? password = null)
    {
        ArgumentNullException.ThrowIfNull(path);

        try
        {
            if (manager == null)
                throw new Exception("Need to call Create before");

            var keyText = File.ReadAllText(path);
            var certPath = path + "-cert.pub";
            string? certText = null;

            if (File.Exists(certPath))
                certText = File.ReadAllText(certPath);

            Key? key = null;
            // Task.Run keeps the awaited load off the caller's context before blocking, so a
            // captured UI context cannot deadlock on its continuation.
            Task.Run(async () => key = await manager.LoadFromTextAsync(keyText, certText, password?.ToString())).GetAwaiter()
                .GetResult();

            // Retry with NeedKeyPassword handler
            if (key == null && NeedKeyPassword != null)
            {
                // The handler's answer replaces any password the caller passed, so the result
                // codes below judge the handler's password.
                password = NeedKeyPassword(path, null);
                Task.Run(async () => key = await manager.LoadFromTextAsync(keyText, certText, password?.ToString()))
                    .GetAwaiter().GetResult();
            }

            if (key == null)
            {
                // A null or empty password means a key that still fails is reported as needing
                // one; any other password is treated as rejected.
                if (password == null || password.Length == 0)
                    return CompletionCode.FAIL_NEED_PASSWORD;

                return CompletionCode.FAIL_PERMISSION_DENIED;
            }

            // Path is recorded only on success; AddKeyFromText sets Info instead.
            key.Path = path;
            return CompletionCode.SUCCESS;
        }
        catch (Exception ex)
        {
            return (CompletionCode)ex.HResult;
        }
    }

    public static CompletionCode AddKeyFromText(string text, string info, SecretString? password = null)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(info);

        try
        {
            if (manager == null)
                throw new Exception("Need to call Create before");

            Key? key = null;
            Task.Run(async () => key = await manager.LoadFromTextAsync(text, null, password?.ToString())).GetAwaiter()
                .GetResult();

            // Retry with NeedKeyPassword handler
            if (key == null && NeedKeyPassword != null)
            {
                // The handler gets a null path and the caller's info string, the reverse of
                // AddKeyFromFile.
                password = NeedKeyPassword(null, info);
                Task.Run(async () => key = await manager.LoadFromTextAsync(text, null, password?.ToString()))
                    .GetAwaiter().GetResult();
            }

            if (key == null)
            {
                if (password == null || password.Length == 0)
                    return CompletionCode.FAIL_NEED_PASSWORD;

                return CompletionCode.FAIL_PERMISSION_DENIED;
            }

            key.Info = info;
            return CompletionCode.SUCCESS;
        }
        catch (Exception ex)
        {
            return (CompletionCode)ex.HResult;
        }
    }

    /// <summary>
    /// Does nothing once a manager exists, so ActionOnClose and VerboseLevel must be set before the
    /// first call to take effect.
    /// </summary>
    public static void Create()
    {
        if (manager != null)
            return;

        var upper = new Upper(OnCallback);
        upper.SetValue(60, (int)ActionOnClose);
        upper.VerboseLevel = VerboseLevel;

        // PAGEANT is honoured only on Windows; any other combination uses the OpenSSH manager.
        if (DaldevelProtocols.SshAgentType == SshAgentType.PAGEANT && OperatingSystem.IsWindows())
            manager = new PageantManager(upper);
        else
            manager = new OpenSshAgentManager(upper);
    }

    /// <summary>
    /// Failures are logged and an empty array is returned, so callers cannot tell an error from an
    /// agent with no keys.
    /// </summary>
    public static Key[] GetKeyList()
    {
        if (manager == null)
            throw new Exception("Need to call Create before");

        try
        {
            var res = Task.Run(manager.GetKeysAsync).GetAwaiter().GetResult();
            return res.ToArray();
        }
        catch (Exception e)
        {
            Log?.Invoke(null, LogType.LOG_TYPE_MESSAGE, e.Message);
        }

        return Array.Empty<Key>();
    }

    public static void Release()
    {
        if (manager == null)
            return;

        // Stop runs while the manager still exists, because Stop throws once it is null.
        Stop();
        manager = null;
    }

    public static void RemoveKey(Key key)
    {
        ArgumentNullException.ThrowIfNull(key);

        if (manager == null)
            throw new Exception("Need to call Create before");

        // Passing null to RemoveKeyAsync is how RemoveAllKeys asks for every key to be removed.
        Task.Run(async () => await manager.RemoveKeyAsync(key)).GetAwaiter().GetResult();
    }

    public static void RemoveAllKeys()
    {
        if (manager == null)
            throw new Exception("Need to call Create before");

        Task.Run(async () => await manager.RemoveKeyAsync(null)).GetAwaiter().GetResult();
    }

    public static void Start()
    {
        if (manager == null)
            throw new Exception("Need to call Create before");

        if (IsRunning)
            return;

        try
        {
            Task.Run(manager.StartAsync).GetAwaiter().GetResult();
            // IsRunning becomes true only if StartAsync completes; a failure is logged, not
            // thrown, so a later Start tries again.
            IsRunning = true;
        }
        catch (Exception e)
        {
            Log?.Invoke(null, LogType.LOG_TYPE_MESSAGE, "Unable to start agent: " + e.Message);
        }
    }

    public static void Stop()
    {
        if (manager == null)
            throw new Exception("Need to call Create before");

        if (!IsRunning)
            return;

        try
        {
            Task.Run(manager.StopAsync).GetAwaiter().GetResult();
            IsRunning = false;
        }
        catch (Exception e)
        {
            Log?.Invoke(null, LogType.LOG_TYPE_MESSAGE, "Error stopping agent: " + e.Message);
        }
    }

    /// <summary>
    /// Only LOG callbacks carrying CallbackLog data are forwarded, with a null sender.
    /// </summary>
    private static void OnCallback(Callback args)
    {
        if (args.MethodId != Callback.Method.LOG)
            return;
        
        if (args is CallbackLog cb)
            Log?.Invoke(null, cb.Type, cb.Text);
    }

    public enum CloseMode
    {
        KEEP_ALL,
        KEEP_EXTERNAL,
        DELETE_ALL
    }

    public class Key
    {
        internal Guid guid;

        internal Key(PublicKey key)
        {
            var buffer = new WorkBuffer(100);
            key.AppendPublicBlob(buffer);

            var md5 = new Md5();
            // The fingerprint is the MD5 of the public blob, skipping the buffer's first four
            // bytes, shown as uppercase hex.
            var residual = md5.Compute(buffer.AsSpan(4));

            Version = "SSH2";
            Comment = key.Comment;
            this.key = key;
            Fingerprint = Convert.ToHexString(residual);
            key.GetAlgo(out var alg, out var bits, out var _);
            Algorithm = alg;
            BitCount = bits;
            Info = string.Empty;
            Path = string.Empty;
            // Each Key wrapper gets a new guid, so two wrappers for the same public key have
            // different guid values.
            guid = Guid.NewGuid();
        }

        public string Version { get; internal set; }
        public int BitCount { get; internal set; }
        public string Algorithm { get; internal set; }
        public string Comment { get; internal set; }
        public string Info { get; internal set; }
        public string Path { get; internal set; }
        public string Fingerprint { get; internal set; }

        internal PublicKey key { get; set; }
        internal bool isExternal { get; set; }
    }
}
