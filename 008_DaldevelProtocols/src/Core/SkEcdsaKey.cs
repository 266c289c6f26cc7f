/*
 * Represents an ECDSA SSH public key whose private half lives on a security key: the curve point
 * and application string are kept here, while signing is sent to a Fido2 device using the stored
 * key handle and flags. FromBlob parses the public wire form, and FromOpenSshFile parses the
 * longer private-file form that adds flags, the key handle and a trailing string.
 * AppendPublicBlob, AppendIdentityBlob and SaveOpenSsh write these forms back out. SignAsync wraps
 * the device's DER signature into an SSH signature blob, and Verify checks r and s locally with
 * BouncyCastle over the hash chosen for the curve. Writers and SignAsync throw FailException when
 * the fields they need were never parsed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;

namespace Daldevel.Protocols.Core;

[SupportedOSPlatform("windows")]
[SupportedOSPlatform("macos")]
[SupportedOSPlatform("linux")]
internal class SkEcdsaKey : PublicKey
{
    protected string application;
    protected byte flags;
    protected EcdsaKey.Curve curveType;
    protected byte[] keyHandle;
    protected ECPublicKeyParameters pub;

    /// <summary>
    /// Starts as SHA-1; both parsers replace it with the hash EcdsaKey.GetHash picks for the curve.
    /// Verify uses whichever hash is stored here.
    /// </summary>
    protected Hash hash = new Sha1();
    /// <summary>
    /// Holds the curve identifier read from the blob, and it is written back out verbatim as
    /// NistName.
    /// </summary>
    protected string nistName = "none";

    public override string AlgoName => this.TypeName;

    public override string AlgoSignatureName => this.TypeName;

    internal override PublicKey BaseKey => this;

    public override Certificate Cert => Certificate.Empty;

    public override bool IsCert => false;

    public override bool IsSha1 => true;

    public override bool IsSha256 => false;

    public override bool IsSha512 => false;

    public override string NistName => this.nistName;

    public override Provider ProviderType => Provider.LOCAL;

    public override string SignatureName => this.TypeName;

    public override SshKeyType Type => SshKeyType.ECDSA;

    /// <summary>
    /// Only P256 is mapped to a name; any other curve throws FailException. AlgoName, SignatureName
    /// and every blob writer go through this property.
    /// </summary>
    public override string TypeName
    {
        get
        {
            var name = this.curveType switch
            {
                EcdsaKey.Curve.P256 => "sk-ecdsa-sha2-nistp256@openssh.com",
                _ => throw new FailException(CompletionCode.FAIL),
            };
            return name;
        }
    }

    /// <summary>
    /// Writes the type name followed by the same field sequence SaveOpenSsh produces. Only pub is
    /// checked before writing.
    /// </summary>
    public override void AppendIdentityBlob(WorkBuffer buffer)
    {
        if (this.pub == null)
        {
            throw new FailException(CompletionCode.FAIL);
        }
        buffer.WriteSshString(this.TypeName);
        buffer.WriteSshString(this.NistName);
        buffer.WriteSshEcpoint(this.pub.Q);
        buffer.WriteSshString(this.application);
        buffer.WriteSshInt8(this.flags);
        buffer.WriteSshString(this.keyHandle);
        // Writes an empty trailing string, matching the string that FromOpenSshFile reads and
        // discards.
        buffer.WriteSshString();
    }

    public override void AppendPublicBlob(WorkBuffer buffer)
    {
        if (this.pub == null || this.application == null)
        {
            throw new FailException(CompletionCode.FAIL);
        }

        // The position returned here is passed to CompleteString once the four fields are written,
        // which closes the outer string around them.
        var lengthLocation = buffer.StartString();
        buffer.WriteSshString(this.TypeName);
        buffer.WriteSshString(this.NistName);
        buffer.WriteSshEcpoint(this.pub.Q);
        buffer.WriteSshString(this.application);
        buffer.CompleteString(lengthLocation);
    }

    /// <summary>
    /// Reads from the blob at index and advances it by reference, so the caller can continue
    /// parsing after the key. The curve name must be read first, because it selects both the curve
    /// used to decode the point and the hash.
    /// </summary>
    public static SkEcdsaKey FromBlob(Span<byte> blob, ref int index)
    {
        var key = new SkEcdsaKey();

        key.nistName = blob.ReadSshUtf8String(ref index);
        key.curveType = EcdsaKey.GetCurveType(key.nistName);
        key.hash = EcdsaKey.GetHash(key.curveType);

        var ecParams = EcdsaKey.GetEcParams(key.curveType);
        var q = blob.ReadSshEcpoint(ecParams.Curve, ref index);
        key.application = blob.ReadSshUtf8String(ref index);

        // Attaching the full domain parameters to pub gives IsEqualTo a curve to compare and gives
        // Verify what it needs.
        var domainParams = new ECDomainParameters(ecParams.Curve, ecParams.G, ecParams.N, ecParams.H, ecParams.GetSeed());
        key.pub = new ECPublicKeyParameters(q, domainParams);

        return key;
    }

    /// <summary>
    /// Reads the same leading fields as FromBlob, then reads the flags byte and the key handle.
    /// </summary>
    public static SkEcdsaKey FromOpenSshFile(Span<byte> blob, ref int index)
    {
        var key = new SkEcdsaKey();

        key.nistName = blob.ReadSshUtf8String(ref index);
        key.curveType = EcdsaKey.GetCurveType(key.nistName);
        key.hash = EcdsaKey.GetHash(key.curveType);

        var ecParams = EcdsaKey.GetEcParams(key.curveType);
        var q = blob.ReadSshEcpoint(ecParams.Curve, ref index);
        key.application = blob.ReadSshUtf8String(ref index);
        key.flags = blob.ReadSshInt8(ref index);
        key.keyHandle = blob.ReadSshString(ref index).ToArray();
        // Reads this final string only to advance index past it; its contents are discarded.
        blob.ReadSshString(ref index);

        var domainParams = new ECDomainParameters(ecParams.Curve, ecParams.G, ecParams.N, ecParams.H, ecParams.GetSeed());
        key.pub = new ECPublicKeyParameters(q, domainParams);

        return key;
    }

    /// <summary>
    /// Reports the display name and bit size for each curve, for example P521 gives 521 bits. Any
    /// other curve value throws FAIL_INVALID_ARG.
    /// </summary>
    public override void GetAlgo(out string algo, out int bitcount, out SshKeyType type)
    {
        type = SshKeyType.ECDSA;
        switch (this.curveType)
        {
            case EcdsaKey.Curve.P256:
                algo = "ECDSA-SK NISTP256";
                bitcount = 256;
                break;
            case EcdsaKey.Curve.P384:
                algo = "ECDSA-SK NISTP384";
                bitcount = 384;
                break;
            case EcdsaKey.Curve.P521:
                algo = "ECDSA-SK NISTP521";
                bitcount = 521;
                break;
            default:
                throw new FailException(CompletionCode.FAIL_INVALID_ARG);
        }
    }

    /// <summary>
    /// A key always equals itself by reference. Otherwise two keys match only if both have pub set
    /// and they share the same curve and point; the application and key handle are not compared.
    /// </summary>
    protected override bool IsEqualTo(PublicKey other)
    {
        if (this == other)
        {
            return true;
        }

        if (other is not SkEcdsaKey otherOne)
        {
            return false;
        }

        if (this.pub == null || otherOne.pub == null)
        {
            return false;
        }

        return this.pub.Parameters.Curve.Equals(otherOne.pub.Parameters.Curve) == true
            && this.pub.Q.Equals(otherOne.pub.Q) == true;
    }


    public override void MakeSha1()
    {
    }

    public override void MakeSha256()
    {
    }

    public override void MakeSha512()
    {
    }


    public override void SaveOpenSsh(WorkBuffer privateBlob)
    {
        if (this.pub == null || this.application == null)
        {
            throw new FailException(CompletionCode.FAIL);
        }

        privateBlob.WriteSshString(this.NistName);
        privateBlob.WriteSshEcpoint(this.pub.Q);
        privateBlob.WriteSshString(this.application);
        privateBlob.WriteSshInt8(this.flags);
        privateBlob.WriteSshString(this.keyHandle);
        privateBlob.WriteSshString();
    }

    public override async Task SignAsync(WorkBuffer output, ReadOnlyMemory<byte> data, Upper upper)
    {
        if (this.application == null || this.keyHandle == null)
        {
            throw new FailException(CompletionCode.FAIL);
        }

        // Bit 0x01 of the stored flags turns on UserPresence and bit 0x04 turns on
        // UserVerification. The device returns its own signature, counter and flags.
        var (signature, counter, flags) = await new Fido2.Fido2
        {
            Upper = upper,
            ApplicationId = this.application,
            KeyHandle = this.keyHandle,
            UserPresence = (this.flags & 0x01) != 0,
            UserVerification = (this.flags & 0x04) != 0,
        }.SignAsync(data).ConfigureAwait(false);

        // When the device returns no signature, nothing is written to output.
        if (signature != null)
        {
            // The device signature is DER: a SEQUENCE whose first two elements are the INTEGERs r
            // and s.
            var seq = (Asn1Sequence)Asn1Object.FromByteArray(signature);
            var r = ((DerInteger)seq[0]).Value;
            var s = ((DerInteger)seq[1]).Value;

            var startPos = output.StartString();
            output.WriteSshString(this.SignatureName);

            // Places r and s as mpints inside a nested string, which is the blob Verify reads
            // back.
            var signatureStart = output.StartString();
            output.WriteSshMpint(r);
            output.WriteSshMpint(s);
            output.CompleteString(signatureStart);

            // This is the flags value returned by the device, which shadows the field, not
            // this.flags.
            output.WriteSshInt8(flags);
            output.WriteSshInt32(counter);

            output.CompleteString(startPos);
        }
    }

    /// <summary>
    /// Expects the signature to be the inner r/s blob, read from offset 0, and not the outer string
    /// SignAsync writes. It checks the signature against data hashed with the curve's hash.
    /// </summary>
    public override bool Verify(Span<byte> signature, Span<byte> data)
    {
        var hashedData = this.hash.Compute(data);
        var index = 0;
        var part1 = signature.ReadSshMpint(ref index);
        var part2 = signature.ReadSshMpint(ref index);
        var signer = new ECDsaSigner();
        signer.Init(false, this.pub);
        return signer.VerifySignature(hashedData, part1, part2);
    }
}
