/*
 * Holds global settings shared by the protocol library: the SSH agent type, known-hosts paths,
 * PKCS#11 provider paths and a synchronization context captured by Initialize. The version text is
 * built once and cached. StringFromSmartCardMethod turns a smart-card method and the configured
 * provider paths into newline-separated provider entries.
 */
namespace Daldevel.Protocols;
using System.Reflection;

public static class DaldevelProtocols
{
    private static SshAgentType sshAgentType;
    private static SynchronizationContext? sync;
    private static string? version;

    public static SshAgentType SshAgentType
    {
        // Off Windows the stored value is ignored and OPENSSH is always returned.
        get => OperatingSystem.IsWindows() ? sshAgentType : SshAgentType.OPENSSH;
        set => sshAgentType = value;
    }

    public static string? SshKnownHostsPath { get; set; }

    public static string? SslCertificateKnownHostsPath { get; set; }

    /// <summary>
    /// Before Initialize, this falls back to the current thread's context, or else a new plain
    /// context on each read.
    /// </summary>
    internal static SynchronizationContext SyncContext => sync
                                                          ?? SynchronizationContext.Current
                                                          ?? new SynchronizationContext();
    public static string[]? Pkcs11ProviderPaths { get; set; }
    
    public static string Version
    {
        get
        {
            if (version != null)
                return version;

            var ver = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? string.Empty;

            var os = "Unknown OS";
            if (OperatingSystem.IsWindows())
                os = "Windows";
            else if (OperatingSystem.IsMacOS())
                os = "macOS";
            else if (OperatingSystem.IsLinux())
                os = "Linux";
            else if (OperatingSystem.IsIOS())
                os = "iOS";
            else if (OperatingSystem.IsAndroid())
                os = "Android";

            version = $"Daldevel.ProtocolsSharp: {ver} OS: {os}";

            return version;
        }
    }

    /// <summary>
    /// The first call that stores a context wins; later calls return at once.
    /// </summary>
    public static void Initialize(bool noUI = false)
    {
        if (sync != null)
            return;

        sync = SynchronizationContext.Current;

        if (sync == null)
        {
            if (noUI)
            {
                // With noUI, a plain context is installed on the calling thread and captured, so
                // SyncContext has a context to return even without a UI.
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                sync = SynchronizationContext.Current;
            }
            else
                throw new InvalidOperationException("No SynchronizationContext available. Make sure to call Initialize from a UI thread or set noUI to true.");
        }
    }

    /// <summary>
    /// For example, on Windows with AUTO and paths ["a.so"] the result is "CAPI\nPKCS11:a.so\n";
    /// with CAPI only "CAPI\n" is returned.
    /// </summary>
    public static string? StringFromSmartCardMethod(SetSmartCardCertificateMethod method)
    {
        var res = string.Empty;

        if (OperatingSystem.IsWindows())
        {
            if (method != SetSmartCardCertificateMethod.PKCS)
                res = "CAPI\n";
        }
        else
        {
            // Off Windows, CAPI is treated as AUTO so the PKCS11 entries below are still added.
            if (method == SetSmartCardCertificateMethod.CAPI)
                method = SetSmartCardCertificateMethod.AUTO;
        }

        if (Pkcs11ProviderPaths is { Length: > 0 } && method != SetSmartCardCertificateMethod.CAPI)
            foreach (var path in Pkcs11ProviderPaths)
                res += $"PKCS11:{path}\n";

        // Null rather than an empty string signals that no provider applies, such as PKCS on
        // Windows with no paths.
        return res.Length > 0 ? res : null;
    }


}
