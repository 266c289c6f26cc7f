/*
 * Implements the Gssapi contract on Windows through SSPI in secur32.dll, so no separate GSSAPI
 * library is loaded. It declares P/Invoke bindings for acquiring credentials, building a context,
 * signing and querying attributes, with sequential structs mirroring the SSPI records.
 * SetupMechanisms reports only the Kerberos 5 OID, and Close is empty. credHandle, sspiContext,
 * flags, maxTokenSize and timeStamp hold per-exchange state.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;

namespace Daldevel.Protocols.Core;

[SupportedOSPlatform("windows")]
internal partial class GssapiSspi : Gssapi
{
    /// <summary>
    /// Request bits for InitializeSecurityContext; each is a distinct bit, so they combine with OR.
    /// </summary>
    private const int ISC_REQ_CONFIDENTIALITY = 0x00000010;
    private const int ISC_REQ_MUTUAL_AUTH = 0x00000002;
    private const int ISC_REQ_REPLAY_DETECT = 0x00000004;
    private const uint SECBUFFER_DATA = 0x00000001;
    private const uint SECBUFFER_TOKEN = 0x00000002;
    private const uint SECBUFFER_VERSION = 0x00000000;
    private const int SEC_E_OK = 0x00000000;
    /// <summary>
    /// Status for a context that needs further round trips, as distinct from SEC_E_OK.
    /// </summary>
    private const int SEC_I_CONTINUE_NEEDED = 0x00090312;
    private const uint SECPKG_ATTR_SIZES = 0x00000000;
    private const uint SECPKG_CRED_OUTBOUND = 0x00000002;
    private const int SECURITY_NATIVE_DREP = 0x00000010;
    /// <summary>
    /// Dotted string that SetupMechanisms reports as the only mechanism.
    /// </summary>
    private const string krb5MechanismOid = "1.2.840.113554.1.2.2";
    private SecHandle credHandle;
    private uint flags;
    private uint maxTokenSize;
    private SecHandle sspiContext;
    private TimeStamp timeStamp;

    public GssapiSspi(Upper upper, string qualifiedServerName) : base(upper, qualifiedServerName)
    {
    }

    [DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int AcquireCredentialsHandle(string pszPrincipal, string pszPackage,
        uint fCredentialUse, IntPtr pvLogonId, IntPtr pAuthData, IntPtr pGetKeyFn, IntPtr pvGetKeyArgument, out SecHandle phCredential, out TimeStamp ptsExpiry);

    /// <summary>
    /// https://learn.microsoft.com/en-us/windows/win32/api/sspi/nf-sspi-initializesecuritycontexta
    /// </summary>
    /// <param name="Reserved1">Reserved; must be set to 0.</param>
    /// <param name="Reserved2">Reserved; must be set to 0.</param>
    [DllImport("Secur32.dll", CharSet = CharSet.Auto)]
    public static extern int InitializeSecurityContext(
        ref SecHandle phCredential, ref SecHandle phContext, string pszTargetName,
        uint fContextReq, uint Reserved1, uint TargetDataRep,
        ref SecBufferDesc pInput, uint Reserved2, ref SecHandle phNewContext,
        ref SecBufferDesc pOutput, out uint pfContextAttr, out TimeStamp ptsExpiry);

    /// <summary>
    /// Takes IntPtr for the context and input so IntPtr.Zero can be passed when no context or
    /// server token exists yet. The ref overload above fits calls that have both.
    /// </summary>
    [DllImport("Secur32.dll", CharSet = CharSet.Auto)]
    public static extern int InitializeSecurityContext(
        ref SecHandle phCredential, IntPtr phContext, string pszTargetName,
        uint fContextReq, uint Reserved1, uint TargetDataRep,
        IntPtr pInput, uint Reserved2, ref SecHandle phNewContext,
        ref SecBufferDesc pOutput, out uint pfContextAttr, out TimeStamp ptsExpiry);

    [DllImport("secur32.dll", CharSet = CharSet.Auto)]
    public static extern int MakeSignature(ref SecHandle phContext, uint fQOP, ref SecBufferDesc pMessage, uint MessageSeqNo);

    [DllImport("secur32.dll", CharSet = CharSet.Unicode)]
    internal static extern int QueryContextAttributes(ref SecHandle phContext, uint ulAttribute, out SecPkgContext_Sizes pBuffer);

    [DllImport("secur32.dll", CharSet = CharSet.Unicode)]
    public static extern int QuerySecurityPackageInfo(string pszPackageName, out SecPkgInfo ppPackageInfo);

    public override void Close()
    {
    }

    public override void SetupMechanisms()
    {
        if (upper.VerboseLevel > 0)
        {
            upper.LogVerbose("Available mechanisms for SSPI: Kerberos 5 " + krb5MechanismOid);
        }

        // Assigns a new list instead of clearing, so a list obtained earlier from Oids keeps its
        // old contents.
        oids = [krb5MechanismOid];
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct SecBuffer
    {
        public uint cbBuffer;
        public uint BufferType;
        public IntPtr pvBuffer;
    }

    /// <summary>
    /// As a ref struct with a ref field to the first SecBuffer, the descriptor can live only on the
    /// stack and cannot outlive the buffer it points at; cBuffers gives the count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public ref struct SecBufferDesc
    {
        public uint ulVersion;
        public uint cBuffers;
        public ref SecBuffer pBuffers;
    }

    /// <summary>
    /// Two pointer-sized words identifying a credential or context.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    public struct SecHandle
    {
        public IntPtr dwLower;
        public IntPtr dwUpper;
    }

    /// <summary>
    /// Filled by QueryContextAttributes when asked for SECPKG_ATTR_SIZES.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct SecPkgContext_Sizes
    {
        public uint cbMaxToken;
        public uint cbMaxSignature;
        public uint cbBlockSize;
        public uint cbSecurityTrailer;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct SecPkgInfo
    {
        public uint fCapabilities;

        public ushort wVersion;

        public ushort wRPCID;

        public uint cbMaxToken;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string Comment;
    }

    /// <summary>
    /// A 64-bit value split into an unsigned low half and a signed high half.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct TimeStamp
    {
        public uint LowPart;
        public int HighPart;
    }
}
