/*
 * Wraps a public key whose private half is held by a Windows CNG key storage provider, found
 * either by a given key name or through an X509 certificate that holds the key. Every key property
 * and blob call is forwarded to the wrapped PublicKey. Only signing goes to Windows: SignAsync
 * reopens the key by its stored name and provider, hashes the data, and calls NCryptSignHash with
 * PKCS#1 padding. If that first silent attempt fails, the user is asked for a smartcard PIN, which
 * is set on the key before one retry. Keys built from certificates carry a validity state and end
 * time, which CompareTo uses to rank them.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

namespace Daldevel.Protocols.Core;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal class CapiKey : PublicKey, IComparable<CapiKey>
{
    /// <summary>
    /// Validity of the backing certificate. The numeric order is the sort order CompareTo uses:
    /// ACTIVE sorts first and RAW sorts last.
    /// </summary>
    public enum State
    {
        ACTIVE = 0,
        INACTIVE = 1,
        EXPIRED = 2,
        RAW = 3,
    }

    /// <summary>
    /// Marshalled as BCRYPT_PKCS1_PADDING_INFO. pszAlgId names the hash that the provider records
    /// in the PKCS#1 v1.5 padding, so it must match the hash that SignAsync computed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct BCRYPT_PKCS1_PADDING_INFO
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszAlgId;
    }

    private const int BCRYPT_PAD_PKCS1 = 0x2;
    private const int ERROR_SUCCESS = 0x0;
    /// <summary>
    /// Tells the provider not to show any UI. A key that needs a PIN then fails instead of
    /// prompting, which lets SignAsync ask for the PIN through upper.
    /// </summary>
    private const int NCRYPT_SILENT_FLAG = 0x00000040;
    /// <summary>
    /// Name of the NCrypt property through which a smartcard PIN is handed to the key.
    /// </summary>
    public const string NCRYPT_PIN_PROPERTY = "SmartCardPin";

    private readonly PublicKey key;
    private readonly State state;
    /// <summary>
    /// Certificate NotAfter. It stays at its default for raw keys, and CompareTo never reads it for
    /// them.
    /// </summary>
    private readonly DateTime time;
    private readonly string keyName;
    private readonly string provider;

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern int NCryptSetProperty(SafeNCryptHandle hKey, string pszProperty, string pbInput, int cbInput, int dwFlags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern int NCryptSignHash(SafeNCryptHandle hKey, ref BCRYPT_PKCS1_PADDING_INFO pPaddingInfo, byte[] pbHashValue, int cbHashValue, byte[] pbSignature, int cbSignature, ref int pcbResult, int dwFlags);

    public override string AlgoName => key.AlgoName;

    public override string AlgoSignatureName => key.AlgoSignatureName;

    internal override PublicKey BaseKey => key.BaseKey;

    public override Certificate? Cert => key.Cert;

    public override string Comment
    {
        get => key.Comment;
        set => key.Comment = value;
    }

    public override bool IsCert => key.IsCert;

    public override bool IsSha1 => key.IsSha1;

    public override bool IsSha256 => key.IsSha256;

    public override bool IsSha512 => key.IsSha512;

    public override string NistName => key.NistName;

    public override Provider ProviderType => Provider.PKCS11;

    public override string SignatureName => key.SignatureName;

    public override SshKeyType Type => key.Type;

    public override string TypeName => key.TypeName;

    /// <summary>
    /// Raw key with no certificate, so the state is RAW and no expiry time is kept.
    /// </summary>
    public CapiKey(PublicKey key, string keyName, string provider)
    {
        this.key = key;
        state = State.RAW;
        this.keyName = keyName;
        this.provider = provider;
    }

    public CapiKey(PublicKey key, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, string provider)
    {
        // The certificate's key algorithm OID selects which CNG private key accessor is used. Any
        // other algorithm is rejected, as is a key that does not come back as the CNG type.
        var alg = cert.GetKeyAlgorithm();
        CngKey certKey;
        AsymmetricAlgorithm privateKey;
        switch (alg)
        {
            case "1.2.840.113549.1.1.1":
                if (cert.GetRSAPrivateKey() is not RSACng rsaKey)
                {
                    throw new FailException(CompletionCode.FAIL, "Unable to get RSA public key from certificate");
                }

                certKey = rsaKey.Key;
                privateKey = rsaKey;
                break;
            case "1.2.840.10045.2.1":
                if (cert.GetECDsaPrivateKey() is not ECDsaCng ecdsaKey)
                {
                    throw new FailException(CompletionCode.FAIL, "Unable to get ECDSA public key from certificate");
                }

                certKey = ecdsaKey.Key;
                privateKey = ecdsaKey;
                break;
            default:
                throw new FailException(CompletionCode.FAIL, "Unsupported algo for CAPI certificate key: " + alg);
        }

        // The algorithm object is disposed when the constructor returns. Only the CNG key name is
        // kept, and SignAsync reopens the key from that name and the provider.
        using var ownedPrivateKey = privateKey;
        if (certKey.KeyName == null)
        {
            throw new FailException(CompletionCode.FAIL, "Unable to get key name for CAPI certificate key: " + alg);
        }

        keyName = certKey.KeyName;

        this.key = key;
        state = State.RAW;
        this.provider = provider;
        var timeNow = DateTime.UtcNow;
        // The state is taken from the clock once, at construction, and is not refreshed later:
        // before NotBefore gives INACTIVE, after NotAfter gives EXPIRED, otherwise ACTIVE.
        if (timeNow < cert.NotBefore)
        {
            state = State.INACTIVE;
        }
        else if (timeNow > cert.NotAfter)
        {
            state = State.EXPIRED;
        }
        else
        {
            state = State.ACTIVE;
        }

        time = cert.NotAfter;
    }

    public override void AppendPublicBlob(WorkBuffer buffer)
    {
        key.AppendPublicBlob(buffer);
    }

    /// <summary>
    /// Orders keys first by state, then, within the same certificate state, puts the later NotAfter
    /// first, so a sorted list starts with usable keys that have the longest remaining life. For
    /// example, two ACTIVE keys where this one expires later return -1. A null other returns 1, so
    /// null sorts before any key.
    /// </summary>
    public int CompareTo(CapiKey? other)
    {
        if (other == null)
        {
            return 1;
        }

        if (state < other.state)
        {
            return -1;
        }

        if (state > other.state)
        {
            return 1;
        }

        // RAW keys have no time, so two of them always compare equal.
        if (state == State.RAW)
        {
            return 0;
        }

        if (time < other.time)
        {
            return 1;
        }

        if (time > other.time)
        {
            return -1;
        }

        return 0;
    }

    public override void GetAlgo(out string algo, out int bitcount, out SshKeyType type)
    {
        key.GetAlgo(out algo, out bitcount, out type);
    }

    protected override bool IsEqualTo(PublicKey other)
    {
        throw new NotImplementedException("can only be called on main key types");
    }

    public override void MakeSha1()
    {
        key.MakeSha1();
    }

    public override void MakeSha256()
    {
        key.MakeSha256();
    }

    public override void MakeSha512()
    {
        key.MakeSha512();
    }

    public override async Task SignAsync(WorkBuffer output, ReadOnlyMemory<byte> data, Upper upper)
    {
        BCRYPT_PKCS1_PADDING_INFO paddingInfo;
        byte[] hash;
        // Only RSA keys can be signed here. The hash follows the key's selected variant, with
        // SHA-512 as the fallback when neither IsSha1 nor IsSha256 is set.
        if (key.Type == SshKeyType.RSA)
        {
            if (key.IsSha1)
            {
                hash = System.Security.Cryptography.SHA1.HashData(data.Span);
                paddingInfo.pszAlgId = "SHA1";
            }
            else if (key.IsSha256)
            {
                hash = System.Security.Cryptography.SHA256.HashData(data.Span);
                paddingInfo.pszAlgId = "SHA256";
            }
            else
            {
                hash = System.Security.Cryptography.SHA512.HashData(data.Span);
                paddingInfo.pszAlgId = "SHA512";
            }
        }
        else if (key.Type == SshKeyType.ECDSA)
        {
            throw new NotImplementedException("ECDSA not supported with CAPI");
        }
        else
        {
            throw new FailException(CompletionCode.FAIL, null);
        }

        // The key is opened silently by name on every signature, so it is held only for the length
        // of this call.
        using var cngKey = CngKey.Open(keyName, new CngProvider(provider), CngKeyOpenOptions.Silent);

        using var keyHandle = cngKey.Handle;
        // Fixed 512-byte output buffer. signatureSize receives the number of bytes the provider
        // wrote, and only that prefix is sent.
        var signature = new byte[512];
        var signatureSize = 0;
        var result = NCryptSignHash(keyHandle, ref paddingInfo, hash, hash.Length, signature, signature.Length, ref signatureSize, BCRYPT_PAD_PKCS1 | NCRYPT_SILENT_FLAG);

        // Any failure of the silent attempt, not only a missing PIN, leads to the PIN prompt and a
        // single retry.
        if (result != ERROR_SUCCESS)
        {
            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose("PIN required for smartcard signature");
            }
            var pin = await upper.InteractiveStringAsync(55, "PIN:", Interactive.Type.ECHO_OFF, "Smartcard");
            // A null or empty answer ends signing with permission denied, and the key is not
            // touched.
            if (string.IsNullOrEmpty(pin))
            {
                upper.LogMessage("No PIN provided");
                throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED, null);
            }

            // The PIN is passed as a UTF-16 string, so its byte count is twice its character
            // count.
            result = NCryptSetProperty(keyHandle, NCRYPT_PIN_PROPERTY, pin, pin.Length * 2, 0);
            if (result != ERROR_SUCCESS)
            {
                upper.LogMessage("Unable to set PIN for CAPI key object " + Win32.GetError(result));
                throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED, null);
            }

            result = NCryptSignHash(keyHandle, ref paddingInfo, hash, hash.Length, signature, signature.Length, ref signatureSize, BCRYPT_PAD_PKCS1 | NCRYPT_SILENT_FLAG);
            if (result != ERROR_SUCCESS)
            {
                upper.LogMessage("Unable to sign using CAPI key object " + Win32.GetError(result));
                throw new FailException(CompletionCode.FAIL, null);
            }
        }

        // Writes the SSH signature format: the signature name, then the raw signature bytes, both
        // nested in one enclosing string opened by StartString and closed by CompleteString.
        var start = output.StartString();
        output.WriteSshString(key.SignatureName);
        output.WriteSshString(signature.AsSpan(0, signatureSize));
        output.CompleteString(start);
    }

    public override bool Verify(Span<byte> signature, Span<byte> data)
    {
        return key.Verify(signature, data);
    }
}
