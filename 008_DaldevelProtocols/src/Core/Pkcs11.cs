using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Math;

namespace Daldevel.Protocols.Core;

// A PKCS#11 provider library: the keys and certificates of its tokens, and signatures by a token's private key.
internal abstract class Pkcs11
{
    public string? Path { get; protected set; }

    public static Pkcs11 Create(Upper upper)
    {
        if (OperatingSystem.IsWindows())
            return new Pkcs11Windows(upper);
        if (OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
            return new Pkcs11Unix(upper);
        throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);
    }

    public abstract void GetCertificates(List<X509Certificate2> certificates);

    public abstract void GetKeys(List<PublicKey> keys);

    public abstract void Open(string providerPath);

    // The raw signature of data by the private key of this id: PKCS#1 v1.5 for RSA, r and s for ECDSA.
    public abstract Task<byte[]> SignAsync(ulong slotId, byte[] keyId, SshKeyType keyType, byte[] data);
}

// A key on a PKCS#11 token: the token signs with it.
internal class Pkcs11Key : PublicKey
{
    private static readonly byte[] sha1Prefix = Convert.FromHexString("3021300906052B0E03021A05000414");
    private static readonly byte[] sha256Prefix = Convert.FromHexString("3031300D060960864801650304020105000420");
    private static readonly byte[] sha512Prefix = Convert.FromHexString("3051300D060960864801650304020305000440");

    private readonly PublicKey key;
    private readonly Pkcs11 provider;
    private readonly ulong slotId;
    private readonly byte[] keyId;

    public Pkcs11Key(PublicKey key, Pkcs11 provider, ulong slotId, byte[] keyId)
    {
        this.key = key;
        this.provider = provider;
        this.slotId = slotId;
        this.keyId = keyId;
    }

    public override string AlgoName => key.AlgoName;
    public override string AlgoSignatureName => key.AlgoSignatureName;
    internal override PublicKey BaseKey => key.BaseKey;
    public override Certificate Cert => key.Cert;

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

    public override void AppendPublicBlob(WorkBuffer buffer) => key.AppendPublicBlob(buffer);

    public override void GetAlgo(out string algo, out int bitcount, out SshKeyType type) => key.GetAlgo(out algo, out bitcount, out type);

    protected override bool IsEqualTo(PublicKey other) => throw new NotImplementedException("can only be called on main key types");

    public override void MakeSha1() => key.MakeSha1();

    public override void MakeSha256() => key.MakeSha256();

    public override void MakeSha512() => key.MakeSha512();

    public override async Task SignAsync(WorkBuffer output, ReadOnlyMemory<byte> data, Upper upper)
    {
        if (key.Type == SshKeyType.RSA)
        {
            // CKM_RSA_PKCS pads what it is given: the DigestInfo of the hash.
            byte[] digestInfo = key.IsSha512 ? [.. sha512Prefix, .. SHA512.HashData(data.Span)]
                : key.IsSha256 ? [.. sha256Prefix, .. SHA256.HashData(data.Span)]
                : [.. sha1Prefix, .. SHA1.HashData(data.Span)];
            var signature = await provider.SignAsync(slotId, keyId, SshKeyType.RSA, digestInfo).ConfigureAwait(false);
            var mark = output.StartString();
            output.WriteSshString(SignatureName);
            output.WriteSshString(signature);
            output.CompleteString(mark);
        }
        else if (key.Type == SshKeyType.ECDSA)
        {
            key.GetAlgo(out _, out int bits, out _);
            var hash = bits > 384 ? SHA512.HashData(data.Span) : bits > 256 ? SHA384.HashData(data.Span) : SHA256.HashData(data.Span);
            var signature = await provider.SignAsync(slotId, keyId, SshKeyType.ECDSA, hash).ConfigureAwait(false);
            int half = signature.Length / 2;
            var mark = output.StartString();
            output.WriteSshString(SignatureName);
            var hmark = output.StartString();
            output.WriteSshMpint(new BigInteger(1, signature, 0, half));
            output.WriteSshMpint(new BigInteger(1, signature, half, half));
            output.CompleteString(hmark);
            output.CompleteString(mark);
        }
        else
        {
            throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);
        }
    }

    public override bool Verify(Span<byte> signature, Span<byte> data) => key.Verify(signature, data);
}
