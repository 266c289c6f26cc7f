/*
 * Represents an Ed25519 SSH public key whose private half lives on a security key, keeping the raw
 * public key bytes, the application string, the flags and the key handle. FromBlob reads the
 * public wire form of key bytes and application, and FromOpenSshFile also reads flags, the key
 * handle and a discarded trailing string. The writer methods emit the same sequences in that
 * order. SignAsync asks a Fido2 device to sign and then stores its raw signature, flags and
 * counter in an SSH blob. Verify checks a raw signature locally with the BouncyCastle Ed25519
 * signer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace Daldevel.Protocols.Core;

[SupportedOSPlatform("windows")]
[SupportedOSPlatform("macos")]
[SupportedOSPlatform("linux")]
internal class SkEd25519Key : PublicKey
{
    protected string application;
    protected byte flags;
    protected byte[] keyHandle;
    protected Ed25519PublicKeyParameters pub;

    public override string AlgoName => "sk-ssh-ed25519@openssh.com";

    public override string AlgoSignatureName => "sk-ssh-ed25519@openssh.com";

    internal override PublicKey BaseKey => this;

    public override Certificate Cert => Certificate.Empty;

    public override bool IsCert => false;

    public override bool IsSha1 => true;

    public override bool IsSha256 => false;

    public override bool IsSha512 => false;

    /// <summary>
    /// Ed25519 has no curve-name field in these blobs, so this value is never written by the
    /// methods here.
    /// </summary>
    public override string NistName => "none";

    public override Provider ProviderType => Provider.LOCAL;

    public override string SignatureName => "sk-ssh-ed25519@openssh.com";

    public override SshKeyType Type => SshKeyType.ED25519;

    public override string TypeName => "sk-ssh-ed25519@openssh.com";

    /// <summary>
    /// Unlike the ECDSA key, there is no curve-name field: the encoded public key is written
    /// directly after the type name. Only pub is checked before writing.
    /// </summary>
    public override void AppendIdentityBlob(WorkBuffer buffer)
    {
        if (this.pub == null)
        {
            throw new FailException(CompletionCode.FAIL);
        }
        buffer.WriteSshString(this.TypeName);
        buffer.WriteSshString(this.pub.GetEncoded());
        buffer.WriteSshString(this.application);
        buffer.WriteSshInt8(this.flags);
        buffer.WriteSshString(this.keyHandle);
        // Writes an empty trailing string, matching the one FromOpenSshFile reads and discards.
        buffer.WriteSshString();
    }

    public override void AppendPublicBlob(WorkBuffer buffer)
    {
        if (this.pub == null || this.application == null)
        {
            throw new FailException(CompletionCode.FAIL);
        }

        // The position returned here is passed to CompleteString after the three fields, which
        // closes the outer string around them.
        var lengthLocation = buffer.StartString();
        buffer.WriteSshString(this.AlgoName);
        buffer.WriteSshString(this.pub.GetEncoded());
        buffer.WriteSshString(this.application);
        buffer.CompleteString(lengthLocation);
    }

    /// <summary>
    /// Reads the key bytes and the application, advancing i by reference. Flags and the key handle
    /// stay unset, so SignAsync throws on a key built here.
    /// </summary>
    public static SkEd25519Key FromBlob(Span<byte> data, ref int i)
    {
        var key = new SkEd25519Key();
        var keyBlob = data.ReadSshString(ref i);
        var application = data.ReadSshUtf8String(ref i);
        key.pub = new Ed25519PublicKeyParameters(keyBlob);
        key.application = application;
        return key;
    }

    public static SkEd25519Key FromOpenSshFile(Span<byte> blob, ref int index)
    {
        var key = new SkEd25519Key();

        // The span is copied to an array before the next reads, so the key bytes no longer depend
        // on the caller's buffer.
        var publicBytes = blob.ReadSshString(ref index).ToArray();
        var application = blob.ReadSshUtf8String(ref index);
        var flags = blob.ReadSshInt8(ref index);
        var keyHandle = blob.ReadSshString(ref index).ToArray();
        // Reads the final string only to advance index past it.
        blob.ReadSshString(ref index);

        key.pub = new Ed25519PublicKeyParameters(publicBytes);
        key.application = application;
        key.flags = flags;
        key.keyHandle = keyHandle;
        return key;
    }

    /// <summary>
    /// Returns fixed values, since there is only one Ed25519 curve.
    /// </summary>
    public override void GetAlgo(out string algo, out int bitcount, out SshKeyType type)
    {
        algo = "ED25519-SK";
        bitcount = 256;
        type = SshKeyType.ED25519;
    }

    /// <summary>
    /// A key always equals itself by reference. Otherwise two keys match only if both have pub set
    /// and their encoded public key bytes are identical; the application is not compared.
    /// </summary>
    protected override bool IsEqualTo(PublicKey other)
    {
        if (this == other)
        {
            return true;
        }

        if (other is not SkEd25519Key otherOne)
        {
            return false;
        }

        if (this.pub == null || otherOne.pub == null)
        {
            return false;
        }

        var pdata1 = this.pub.GetEncoded();
        var pdata2 = otherOne.pub.GetEncoded();

        return pdata1.AsSpan().SequenceEqual(pdata2);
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

        privateBlob.WriteSshString(this.pub.GetEncoded());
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
        // UserVerification.
        var (signature, counter, flags) = await new Fido2.Fido2
        {
            Upper = upper,
            ApplicationId = this.application,
            KeyHandle = this.keyHandle,
            UserPresence = (this.flags & 0x01) != 0,
            UserVerification = (this.flags & 0x04) != 0,
        }.SignAsync(data).ConfigureAwait(false);

        // When the device returns no signature, output is left untouched.
        if (signature != null)
        {
            // The layout is an outer string holding the signature name, the raw device signature
            // as a string, the device-returned flags byte and the counter.
            var startPos = output.StartString();
            output.WriteSshString(this.SignatureName);
            output.WriteSshString(signature);
            output.WriteSshInt8(flags);
            output.WriteSshInt32(counter);
            output.CompleteString(startPos);
        }
    }

    /// <summary>
    /// The data is fed unhashed to the Ed25519 signer, and signature must be the raw signature
    /// bytes, not the outer blob SignAsync writes.
    /// </summary>
    public override bool Verify(Span<byte> signature, Span<byte> data)
    {
        var signer = new Ed25519Signer();
        signer.Init(false, this.pub);
        signer.BlockUpdate(data);
        return signer.VerifySignature(signature.ToArray());
    }
}
