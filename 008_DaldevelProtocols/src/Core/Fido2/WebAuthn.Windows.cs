/*
 * Obtains a signature over caller-supplied bytes for one known credential through the webauthn.dll
 * GetAssertion call, on hosts where IsSupported has found that library and export. Callers set
 * ApplicationId, KeyHandle, Upper and the two user flags, then call Sign or SignAsync. Sign copies
 * the application ID, credential ID and fixed type strings into null-terminated stack buffers and
 * pins the data. It points the client-data, credential and options structs at them and makes one
 * blocking native call. Failure HRESULTs become a FailException after a log line through Upper. On
 * success it reads flags and counter, copies the signature and frees the native assertion.
 */
#nullable enable

using System;
using Microsoft.Win32.SafeHandles;

namespace Daldevel.Protocols.Core.Fido2;

using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Buffers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The native imports can only be reached on Windows; IsSupported is the runtime check that keeps
/// other hosts from calling them.
/// </summary>
[SupportedOSPlatform("windows")]
internal class WebAuthn
{
    /// <summary>
    /// The trailing '\0' is part of the array, so a copy of the whole array is already a
    /// null-terminated wide string for the native pwsz fields.
    /// </summary>
    private readonly static char[] hashAlgo = "SHA-256\0".ToCharArray();
    /// <summary>
    /// Same layout as hashAlgo: the credential type with its terminator, copied whole into stack
    /// memory in Sign.
    /// </summary>
    private readonly static char[] credentialType = "public-key\0".ToCharArray();

    /// <remarks>
    /// https://learn.microsoft.com/windows/win32/api/webauthn/ns-webauthn-webauthn_credential_ex
    /// </remarks>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WEBAUTHN_CREDENTIAL_EX
    {
        /// <summary>
        /// Version of this structure, to allow for modifications in the future.
        /// </summary>
        public uint dwVersion;

        /// <summary>
        /// Length of <see cref="pbId"/>.
        /// </summary>
        public uint cbId;

        /// <summary>
        /// Unique ID for this particular credential.
        /// </summary>
        public unsafe byte* pbId;

        /// <summary>
        /// Well-known credential type defined in WebAuthn.
        /// </summary>
        // LPCWSTR
        public unsafe char* pwszCredentialType;
    }

    /// <summary>
    /// https://learn.microsoft.com/windows/win32/api/webauthn/ns-webauthn-webauthn_rp_entity_information
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WEBAUTHN_RP_ENTITY_INFORMATION
    {
        /// <summary>
        /// Version of this structure, to allow for modifications in the future.
        /// </summary>
        public uint dwVersion;

        /// <summary>
        /// Identifier for the RP. This field is required. (LPCWSTR)
        /// </summary>
        public unsafe char* pwszId;

        /// <summary>
        /// Name of the RP. This field is required. (LPCSWTR)
        /// </summary>
        public unsafe char* pwszName;

        /// <summary>
        /// URL pointing to RP's logo. (LPCWSTR)
        /// </summary>
        public nint pwszIcon;
    }

    /// <summary>
    /// https://learn.microsoft.com/windows/win32/api/webauthn/ns-webauthn-webauthn_credential
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WEBAUTHN_CREDENTIAL
    {
        /// <summary>
        /// Version of this structure, to allow for modifications in the future.
        /// </summary>
        public uint dwVersion;

        /// <summary>
        /// Length of credential ID.
        /// </summary>
        public uint cbId;

        /// <summary>
        /// Unique ID for this particular credential.
        /// </summary>
        public unsafe byte* pbId;

        /// <summary>
        /// Well-known credential type defined in WebAuthn. (LPCWSTR)
        /// </summary>
        public unsafe char* pwszCredentialType;
    }

    /// <summary>
    /// https://learn.microsoft.com/windows/win32/api/webauthn/ns-webauthn-webauthn_client_data
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WEBAUTHN_CLIENT_DATA
    {
        /// <summary>
        /// Version of this structure, to allow for modifications in the future.
        /// </summary>
        public uint dwVersion;

        /// <summary>
        /// Size of <see cref="pbClientDataJSON"/> field.
        /// </summary>
        public uint cbClientDataJSON;

        /// <summary>
        /// UTF-8 encoded JSON serialization of the client data.
        /// </summary>
        public unsafe byte* pbClientDataJSON;

        /// <summary>
        /// Hash algorithm ID used to hash the <see cref="pbClientDataJSON"/> field. (LPCWSTR)
        /// </summary>
        public unsafe char* pwszHashAlgId;
    }

    /// <summary>
    /// https://learn.microsoft.com/windows/win32/api/webauthn/ns-webauthn-webauthn_credentials
    /// </summary>
    private struct WEBAUTHN_CREDENTIALS
    {
        /// <summary>
        /// Number of WEBAUTHN_CREDENTIAL entries at pCredentials; Sign always sends exactly one.
        /// </summary>
        public uint cCredentials;
        /// <summary>
        /// Points at contiguous entries; in Sign it addresses a single stack local, which stays
        /// valid only until Sign returns.
        /// </summary>
        public unsafe WEBAUTHN_CREDENTIAL* pCredentials;
    }

    /// <summary>
    /// https://learn.microsoft.com/windows/win32/api/webauthn/ns-webauthn-webauthn_extensions
    /// </summary>
    private struct WEBAUTHN_EXTENSIONS
    {
        /// <summary>
        /// Sign never sets these, so the options carry zero extensions and a null pointer.
        /// </summary>
        public uint cExtensions;
        public unsafe byte* pExtensions;// PWEBAUTHN_EXTENSION
    }

    /// <summary>
    /// https://learn.microsoft.com/windows/win32/api/webauthn/ns-webauthn-webauthn_authenticator_get_assertion_options
    /// </summary>
    private struct WEBAUTHN_AUTHENTICATOR_GET_ASSERTION_OPTIONS
    {
        /// <summary>
        /// Version of this structure, to allow for modifications in the future.
        /// </summary>
        public uint dwVersion;

        /// <summary>
        /// Time that the operation is expected to complete within.
        /// This is used as guidance, and can be overridden by the platform.
        /// </summary>
        public uint dwTimeoutMilliseconds;

        /// <summary>
        /// Allowed list of credentials.
        /// </summary>
        /// <remarks>
        /// Size of <see cref="CredentialList"/> and elements
        /// referred to by it MUST be greater than 0.
        /// </remarks>
        public WEBAUTHN_CREDENTIALS CredentialList;

        /// <summary>
        /// Future extensions, no extensions defined at this time.
        /// </summary>
        private WEBAUTHN_EXTENSIONS Extensions;

        /// <summary>
        /// Bitmask of WEBAUTHN_AUTHENTICATOR_ATTACHMENT_* flags to filter the authenticators to perform the operation with.
        /// </summary>
        public uint dwAuthenticatorAttachment;

        /// <summary>
        /// WEBAUTHN_USER_VERIFICATION_REQUIREMENT_ANY to use the authenticator's defaults for the request.
        /// WEBAUTHN_USER_VERIFICATION_REQUIREMENT_REQUIRED to ensure the authenticator performs some form of user verification and return an error if not possible.
        /// WEBAUTHN_USER_VERIFICATION_REQUIREMENT_PREFERRED to have the authenticator perform the requested user verification, but proceed if not supported.
        /// </summary>
        public uint dwUserVerificationRequirement;

        /// <summary>
        /// Control flags.
        /// Caller should specify either 0 or a combination of WEBAUTHN_AUTHENTICATOR_ASSERTION_FLAGS_*.
        /// </summary>
        public uint dwFlags;

        /// <summary>
        /// Pointer to the AppId used for the assertion if the caller can be potentially identified as the owner of the app appId. (LPCSTR)
        /// </summary>
        public unsafe char* pwszU2fAppId;

        /// <summary>
        /// Reserved for internal use
        /// </summary>
        public unsafe uint* pbU2fAppId;

        /// <summary>
        /// Optional. Pointer to CTAP authenticator cancellation ID
        /// </summary>
        public unsafe byte* pCancellationId;

        /// <summary>
        /// Optional. An exclusion list of credentials for a U2F authenticator. If the authenticator possesses one of the supplied credentials,
        /// it responds back to the caller with an error "NTE_TOKEN_KEYSET_STORAGE_FULL" rather than producing an [assertion][webauthn-assertion].
        /// The caller can ignore this error code and continue the flow by removing the credential from the allow list and invoking
        /// WebAuthNAuthenticatorGetAssertion again. This optimization avoids unnecessary prompting for the user when there is a known credential present on the device. (PWEBAUTHN_CREDENTIAL_LIST)
        /// </summary>
        public unsafe byte* pAllowCredentialExList;

        /// <summary>
        /// Credential Blob operation.
        /// One of:
        ///     WEBAUTHN_CRED_LARGE_BLOB_OPERATION_NONE,
        ///     WEBAUTHN_CRED_LARGE_BLOB_OPERATION_GET,
        ///     WEBAUTHN_CRED_LARGE_BLOB_OPERATION_SET
        /// </summary>
        public uint dwCredLargeBlobOperation;

        /// <summary>
        /// Size of pbCredLargeBlob
        /// </summary>
        public uint cbCredLargeBlob;

        /// <summary>
        /// Credential Blob.
        /// </summary>
        public unsafe byte* pbCredLargeBlob;

        /// <summary>
        /// Pointer to a WEBAUTHN_HMAC_SECRET_SALT_VALUES which contains the salt values used to generate the hmac-secret extension.
        /// </summary>
        public unsafe byte* pHmacSecretSaltValues;

        /// <summary>
        /// If the caller is currently running in browser private mode, browserInPrivateMode must be set to true. For any non-browser caller, this should be set to `false`.
        /// </summary>
        public uint bBrowserInPrivateMode;

        /// <summary>
        /// Pointer to a structure containing information about a caBLE linked device for connection over hybrid transport. (CTAP_LINKED_MODE_INFORMATION*)
        /// </summary>
        public unsafe byte* pLinkedDevice;

        /// <summary>
        /// Determines if autofill UI should be triggered.
        ///
        /// Autofill tells the Authenticator not to prompt for user interaction, and wait for a WebAuthNAuthenticatorGetAssertion request so that it fills the username and password field.
        /// </summary>
        public uint bAutoFill;

        /// <summary>
        /// Length of the buffer pointed to by pbJsonExt. If set to 0, pJsonExt will not be used and can be omitted.
        /// </summary>
        public uint cbJsonExt; // DWORD

        /// <summary>
        /// JSON-encoded string containing extension input. (PCHAR/LPSTR)
        /// </summary>
        public unsafe byte* pbJsonExt;

        /// <summary>
        /// Number of credential hints in <see cref="ppwszCredentialHints"/>.
        /// This value MUST be zero (0) if pAllowCredentialList was non-empty.
        /// </summary>
        public uint cCredentialHints;

        /// <summary>
        /// PublicKeyCredentialDescriptor::type values used along with PublicKeyCredentialDescriptor::id values by the client to narrow the
        /// acceptable public key credentials. The value MUST be one of the PCWSTR values specified in webauthn.h.
        /// </summary>
        /// <remarks>
        /// This is used to filter the credentials that can be used to sign the challenge, but their values have nothing to do with the values expected in allowList.
        /// </remarks>
        public unsafe char** ppwszCredentialHints;

        /// <summary>
        /// Origin to be included as part of the signed hashed clientDataJSON instead of the origin of the caller.
        /// </summary>
        public unsafe char* pwszRemoteWebOrigin;

        /// <summary>
        /// Length of the buffer pointed to by pbPublicKeyCredentialRequestOptionsJson
        /// </summary>
        public uint cbPublicKeyCredentialRequestOptionsJSON;

        /// <summary>
        /// Serialized UTF-8 encoded JSON object for webauthn.PublicKeyCredentialRequestOptionsJSON
        /// </summary>
        public unsafe byte* pbPublicKeyCredentialRequestOptionsJSON;

        /// <summary>
        /// Length of the buffer pointed to by pbAuthenticatorId. pbAuthenticatorId is only used, and required, when attempting to reauth a specific passkey.
        /// </summary>
        public uint cbAuthenticatorId;

        /// <summary>
        /// Buffer with a serialized authenticator object wrapped in a webauthn.AuthenticatorData as defined in webauthn.idl
        /// </summary>
        public unsafe byte* pbAuthenticatorId;
    }

    /// <summary>
    /// https://learn.microsoft.com/windows/win32/api/webauthn/ns-webauthn-webauthn_assertion
    /// </summary>
    private struct WEBAUTHN_ASSERTION
    {
        /// <summary>
        /// Version of this structure, to allow for modifications in the future.
        /// </summary>
        public uint dwVersion;

        /// <summary>
        /// Size of authenticator data.
        /// </summary>
        public uint cbAuthenticatorData;

        /// <summary>
        /// Authenticator data that was created for this assertion.
        /// </summary>
        public unsafe byte* pbAuthenticatorData;

        /// <summary>
        /// Size of signature data in bytes.
        /// </summary>
        public uint cbSignature;

        /// <summary>
        /// Signature that was generated for this assertion.
        /// </summary>
        public unsafe byte* pbSignature;

        /// <summary>
        /// Credential that was used for this assertion. May be 'null' if authenticator only supports a single credential per relying party and credential wasn't requested
        /// in the options. In this case, user MUST be also be <see langword="null" />.
        /// </summary>
        public WEBAUTHN_CREDENTIAL Credential;

        /// <summary>
        /// Size of <see cref="pbUserId"/> field.
        /// </summary>
        /// <remarks>
        /// Can be 0, if user wasn't returned by the authenticator.
        /// </remarks>
        public uint cbUserId;

        /// <summary>
        /// User ID of the user that was used for generating this assertion.
        /// </summary>
        /// <remarks>
        /// Can be <see langword="null"/>, if user wasn't returned by the authenticator.
        /// </remarks>
        public unsafe byte* pbUserId;

        /// <summary>
        /// Unused in current API.
        /// </summary>
        public WEBAUTHN_EXTENSIONS Extensions;

        /// <summary>
        /// Size of pbCredLargeBlob
        /// </summary>
        public uint cbCredLargeBlob;

        /// <summary>
        /// Pointer to credential blob
        /// </summary>
        public unsafe byte* pbCredLargeBlob;

        /// <summary>
        /// Result of reading the credential blob.
        /// </summary>
        public uint dwCredLargeBlobStatus;

        /// <summary>
        /// Pointer to a WEBAUTHN_U2F_NONCE that is populated if the hmac-secret extension is enabled. (PBYTE)
        /// </summary>
        public unsafe byte* pHmacSecret;

        /// <summary>
        /// Indicates the credential was obtained from this transport. Only one value can be set.
        /// </summary>
        public uint dwUsedTransport;

        /// <summary>
        /// Size of the unsigned extension outputs in bytes.
        /// </summary>
        public uint cbUnsignedExtensionOutputs;

        /// <summary>
        /// CBOR unsigned extension outputs. Returned by the client.
        /// </summary>
        public unsafe byte* pbUnsignedExtensionOutputs;

        /// <summary>
        /// Length of client data.
        /// </summary>
        public uint cbClientDataJSON;

        /// <summary>
        /// JSON-encoded string containing client data that was created for this assertion.
        /// </summary>
        public unsafe byte* pbClientDataJSON;

        /// <summary>
        /// Length of public key credential authentication response JSON. (std::size_t)
        /// </summary>
        public uint cbAuthenticationResponseJSON;

        /// <summary>
        /// Serialized webauthn.AuthenticationResponseJSON final result object.
        /// </summary>
        public unsafe byte* pbAuthenticationResponseJSON;
    }

    /// <summary>
    /// Integer value can be converted into <see cref="Marshal.GetLastWin32Error"/>.
    /// If the integer is greater than zero it is a Win32 error, but it should also be interpreted as <c>HRESULT</c>.
    /// </summary>
    /// <remarks>
    /// https://learn.microsoft.com/windows/win32/api/webauthn/nf-webauthn-webauthnauthenticatorgetassertion
    /// </remarks>
    [DllImport("webauthn.dll", EntryPoint = "WebAuthNAuthenticatorGetAssertion", CharSet = CharSet.Unicode)]
    private static extern unsafe int WebAuthNAuthenticatorGetAssertion(
      nint hWnd,
      char* pwszRpId,
      WEBAUTHN_CLIENT_DATA* pWebAuthNClientData,
      WEBAUTHN_AUTHENTICATOR_GET_ASSERTION_OPTIONS* pWebAuthNGetAssertionOptions,
      out WEBAUTHN_ASSERTION* ppWebAuthNAssertion);

    /// <summary>
    /// https://learn.microsoft.com/windows/win32/api/webauthn/nf-webauthn-webauthnfreeassertion
    /// </summary>
    [DllImport("webauthn.dll", EntryPoint = "WebAuthNFreeAssertion")]
    private static extern unsafe void WebAuthNFreeAssertion(WEBAUTHN_ASSERTION* pWebAuthNAssertion);

    /// <summary>
    /// Cached probe result shared by all instances. Null means IsSupported has not run yet; after
    /// that it holds the first answer for the life of the process.
    /// </summary>
    static bool? isSupported;

    /// <summary>
    /// Timeout is specified in milliseconds.
    /// </summary>
    /// <remarks>
    /// See <see cref="WEBAUTHN_AUTHENTICATOR_GET_ASSERTION_OPTIONS.dwTimeoutMilliseconds"/>.
    /// </remarks>
    private const int TIMEOUT_MILLISECONDS = 1000 * 60;

    /// <summary>
    /// Sent to the platform as the relying-party ID after being copied with a terminating '\0'. An
    /// empty string still yields a one-char buffer that holds only the terminator.
    /// </summary>
    public required string ApplicationId { get; init; }

    /// <summary>
    /// credentialId = key handle
    /// </summary>
    public required byte[] KeyHandle { get; init; }

    /// <summary>
    /// Receives a log line before every FailException that Sign throws, so the detailed reason is
    /// recorded even though the thrown code is coarser.
    /// </summary>
    public required Upper Upper { get; init; }

    /// <summary>
    /// When false, Sign throws FAIL_PERMISSION_DENIED before touching any native code.
    /// </summary>
    public required bool UserPresence { get; init; }

    /// <summary>
    /// Chooses the value of dwUserVerificationRequirement: true sends 1 and false sends 3.
    /// </summary>
    public required bool UserVerification { get; init; }

    /// <summary>
    /// Probes once per process: it loads webauthn.dll, looks for the GetAssertion export and frees
    /// the handle. isSupported is set to false before the probe, so the cached answer is false on
    /// non-Windows hosts and when the DLL is missing. Later calls return the cache without loading
    /// anything.
    /// </summary>
    public static bool IsSupported()
    {
        if (isSupported.HasValue)
        {
            return isSupported.Value;
        }

        isSupported = false;

        if (OperatingSystem.IsWindows())
        {
            try
            {
                // NativeLibrary.Load throws DllNotFoundException when the file cannot be found,
                // and the catch below turns that into a false answer.
                var handle = NativeLibrary.Load("webauthn.dll");

                try
                {
                    if (NativeLibrary.GetExport(handle, "WebAuthNAuthenticatorGetAssertion") != nint.Zero)
                    {
                        isSupported = true;
                    }
                }
                finally
                {
                    // The probe handle is released right away; the DllImport declarations load the
                    // library on their own when Sign first calls them.
                    NativeLibrary.Free(handle);
                }
            }
            catch (DllNotFoundException)
            {
                // Missing webauthn.dll (likely Windows 7) - WebAuthN is not supported.
                // isSupported stays false.
            }
        }

        return isSupported.Value;
    }

    /// <summary>
    /// Blocks the calling thread for the whole user interaction, bounded by the 60000 ms timeout
    /// hint. Returns the raw signature, the 32-bit signature counter and the flags byte from the
    /// authenticator data. Every failure surfaces as a FailException rather than as a Win32 error.
    /// </summary>
    public unsafe (byte[] SigBytes, int Counter, byte Flags) Sign(ReadOnlyMemory<byte> data)
    {
        if (UserPresence == false)
        {
            this.Upper.LogMessage("User presence is required for WebAuthn signing");
            throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED);
        }

        // MainWindowHandle is zero when the process has no visible main window; the value is
        // passed unchanged as the parent for the platform prompt.
        using var currentProcess = Process.GetCurrentProcess();
        var hWnd = currentProcess.MainWindowHandle;

        // One extra char holds the terminator; for example, an 11-char ApplicationId gets a
        // 12-char buffer with '\0' at index 11.
        Span<char> wAppId = stackalloc char[ApplicationId.Length + 1];
        ApplicationId.AsSpan().CopyTo(wAppId);
        wAppId[ApplicationId.Length] = '\0';

        // Pinning stops the data's memory from moving while the native call reads it through a raw
        // pointer; the pin is released when Sign returns.
        using var dataMemoryPin = data.Pin();

        // The copy includes the '\0' from hashAlgo, so the native side reads a properly ended
        // string.
        Span<char> hashAlgId = stackalloc char[hashAlgo.Length];
        hashAlgo.AsSpan().CopyTo(hashAlgId);

        // The caller's bytes go in as the client data. The platform hashes them with the named
        // algorithm, and the authenticator signs that hash together with its authenticator data,
        // not the raw bytes.
        var clientData = new WEBAUTHN_CLIENT_DATA
        {
            dwVersion = 1,
            cbClientDataJSON = (uint)data.Length,
            pbClientDataJSON = (byte*)dataMemoryPin.Pointer,
            pwszHashAlgId = (char*)Unsafe.AsPointer(ref hashAlgId[0]),
        };

        Span<char> wCredentialType = stackalloc char[credentialType.Length];
        credentialType.AsSpan().CopyTo(wCredentialType);

        // The credential ID is copied to stack memory so its address stays fixed. An empty
        // KeyHandle makes the keyHandle[0] reference below throw IndexOutOfRangeException before
        // any native call.
        Span<byte> keyHandle = stackalloc byte[KeyHandle.Length];
        KeyHandle.AsSpan().CopyTo(keyHandle);

        // Addresses from Unsafe.AsPointer stay valid only while the stackalloc buffers and these
        // locals are in scope, which covers the synchronous native call below.
        var wcCredential = new WEBAUTHN_CREDENTIAL
        {
            dwVersion = 1,
            cbId = (uint)KeyHandle.Length,
            pbId = (byte*)Unsafe.AsPointer(ref keyHandle[0]),
            pwszCredentialType = (char*)Unsafe.AsPointer(ref wCredentialType[0]),
        };

        // Fields left unset stay zero: no extensions, no attachment filter, no flags, no
        // large-blob operation and no hints. Only the one-entry allow list, the timeout and the
        // verification requirement shape the request.
        var authenticatorGetAssertionOptions = new WEBAUTHN_AUTHENTICATOR_GET_ASSERTION_OPTIONS
        {
            dwVersion = 1,
            dwTimeoutMilliseconds = TIMEOUT_MILLISECONDS,
            CredentialList = new WEBAUTHN_CREDENTIALS
            {
                cCredentials = 1,
                pCredentials = (WEBAUTHN_CREDENTIAL*)Unsafe.AsPointer(ref wcCredential),
            },
            dwUserVerificationRequirement = (uint)(this.UserVerification ? 1 : 3),
        };

        // The call is synchronous, and every pointer it receives refers to stack memory or pinned
        // data owned by this frame, so all of them stay valid until it returns.
        var result = WebAuthNAuthenticatorGetAssertion(hWnd, (char*)Unsafe.AsPointer(ref wAppId[0]), &clientData, &authenticatorGetAssertionOptions, out var assertionPtr);
        // The try begins right after the call, so WebAuthNFreeAssertion in the finally runs on
        // both the error and success paths, including when a FailException is thrown.
        try
        {
            // Any nonzero return is treated as failure and mapped below; zero means assertionPtr
            // points at a filled assertion.
            if (result != 0)
            {
                // HRESULTs are compared as signed ints, hence the unchecked casts. A platform
                // timeout becomes FAIL_TIMEOUT and a user cancel becomes FAIL_ABORTED. Any other
                // code is logged with its Win32Exception text and hex value and becomes
                // FAIL_PERMISSION_DENIED.
                const int HRESULT_TIMEOUT = unchecked((int)0x800705B4);
                if (result == HRESULT_TIMEOUT)
                {
                    this.Upper.LogMessage("WebAuthn GetAssertion timed out");
                    throw new FailException(CompletionCode.FAIL_TIMEOUT);
                }

                const int HRESULT_CANCELLED = unchecked((int)0x800704C7);
                if (result == HRESULT_CANCELLED)
                {
                    this.Upper.LogMessage("WebAuthn GetAssertion aborted");
                    throw new FailException(CompletionCode.FAIL_ABORTED);
                }

                var exception = new Win32Exception(result);
                // Casting to uint prints the HRESULT as eight hex digits instead of a negative
                // decimal.
                this.Upper.LogMessage($"WebAuthn GetAssertion failed: {exception.Message} 0x{(uint)result:X8}");
                throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED);
            }

            var authenticatorData = new Span<byte>(assertionPtr->pbAuthenticatorData, (int)assertionPtr->cbAuthenticatorData);
            // Authenticator data starts with a 32-byte RP ID hash, one flags byte and a 4-byte
            // counter, so 37 bytes is the least that holds both values read below.
            if (authenticatorData.Length < 37)
            {
                this.Upper.LogMessage("WebAuthn GetAssertion returned invalid authenticator data");
                throw new FailException(CompletionCode.FAIL);
            }

            var flags = authenticatorData[32];

            // The counter is big-endian; for example, bytes 00 00 01 02 at offsets 33 to 36 give
            // 258.
            var counter = (authenticatorData[33] << 24) | (authenticatorData[34] << 16) | (authenticatorData[35] << 8) | authenticatorData[36];

            // This span points into native memory owned by the assertion, and ToArray copies it
            // out before the finally frees that memory.
            var webauthnAssertionResponse2 = new Span<byte>(assertionPtr->pbSignature, (int)assertionPtr->cbSignature);

            return (webauthnAssertionResponse2.ToArray(), counter, flags);
        }
        finally
        {
            // Releases the assertion returned by the platform; every span over its buffers is
            // unusable after this line.
            WebAuthNFreeAssertion(assertionPtr);
        }
    }

    /// <summary>
    /// Runs Sign on a thread-pool thread so the caller is not blocked. The token is only checked
    /// before the task starts; once the native prompt is running, the token does not interrupt it.
    /// </summary>
    public async Task<(byte[] SigBytes, int Counter, byte Flags)> SignAsync(ReadOnlyMemory<byte> data, CancellationToken cancel)
    {
        return await Task.Run(() => this.Sign(data), cancel);
    }
}
