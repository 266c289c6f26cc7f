/*
 * Holds the certificate part of an OpenSSH certificate key, meaning the fields that follow the
 * embedded public key, read in wire order and written back in the same order. FromCertText turns a
 * text line of type name and base64 blob into a Certificate. Before doing so, it checks that both
 * the text type and the key embedded in the blob match a given key. Key classes such as DsaCert
 * call the blob constructor directly. IsValid checks the CA signature over the signed bytes by
 * rebuilding the signing key from signatureKeyBlob.
 */
using System;
using System.Security.Cryptography;

namespace Daldevel.Protocols.Core;

internal class Certificate
{
    /// <summary>
    /// Shared placeholder in which every byte field is empty and the numeric fields are zero.
    /// </summary>
    public static Certificate Empty = new Certificate();

    public byte[] nonce;
    private ulong serial;
    private uint type;
    public byte[] idString;
    public byte[] principalsString;
    private ulong validAfter;
    private ulong validBefore;
    public byte[] criticalOptionsString;
    public byte[] extensionsString;
    public byte[] signatureKeyBlob;
    public byte[] signatureBlob;

    private Certificate()
    {
        nonce = Array.Empty<byte>();
        idString = Array.Empty<byte>();
        principalsString = Array.Empty<byte>();
        criticalOptionsString = Array.Empty<byte>();
        extensionsString = Array.Empty<byte>();
        signatureKeyBlob = Array.Empty<byte>();
        signatureBlob = Array.Empty<byte>();
    }

    /// <summary>
    /// Reads the fields in a fixed sequence starting at i, leaving i just past the signature. The
    /// nonce is supplied by the caller because it comes before the embedded public key in the blob.
    /// </summary>
    public Certificate(Span<byte> nonce, Span<byte> blob, ref int i, Upper upper)
    {
        this.nonce = nonce.ToArray();
        this.serial = (ulong)blob.ReadSshInt64(ref i);
        this.type = (uint)blob.ReadSshInt32(ref i);
        this.idString = blob.ReadSshString(ref i).ToArray();
        this.principalsString = blob.ReadSshString(ref i).ToArray();
        this.validAfter = (ulong)blob.ReadSshInt64(ref i);
        this.validBefore = (ulong)blob.ReadSshInt64(ref i);
        this.criticalOptionsString = blob.ReadSshString(ref i).ToArray();
        this.extensionsString = blob.ReadSshString(ref i).ToArray();
        // The reserved string is read and dropped. AppendPublicBlob writes an empty string in its
        // place.
        blob.ReadSshString(ref i);
        this.signatureKeyBlob = blob.ReadSshString(ref i).ToArray();
        this.signatureBlob = blob.ReadSshString(ref i).ToArray();
    }

    /// <summary>
    /// Writes the fields in the same order the constructor reads them, so a parsed certificate
    /// re-serialises to the same layout, except that the reserved field is written empty.
    /// </summary>
    public void AppendPublicBlob(WorkBuffer buffer)
    {
        buffer.WriteSshInt64((long)serial);
        buffer.WriteSshInt32((int)type);
        buffer.WriteSshString(idString);
        buffer.WriteSshString(principalsString);
        buffer.WriteSshInt64((long)validAfter);
        buffer.WriteSshInt64((long)validBefore);
        buffer.WriteSshString(criticalOptionsString);
        buffer.WriteSshString(extensionsString);
        buffer.WriteSshString();
        buffer.WriteSshString(signatureKeyBlob);
        buffer.WriteSshString(signatureBlob);
    }

    public static Certificate FromCertText(string certText, PublicKey associatedKey, Upper upper)
    {
        // Spaces and tabs both separate tokens, and repeated separators are collapsed. Token 0 is
        // the type name and token 1 is the base64 blob; later tokens, such as a comment, are
        // ignored.
        var certParts = certText.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);

        // The text type must fit the associated key's type and, for ECDSA, its curve name. A type
        // not listed here passes without a check, leaving the decision to the blob's own type
        // below.
        switch (certParts[0])
        {
            case "ssh-rsa-cert-v01@openssh.com":
                if (associatedKey.Type != SshKeyType.RSA)
                {
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG, null);
                }

                break;
            case "ssh-dss-cert-v01@openssh.com":
                if (associatedKey.Type != SshKeyType.DSA)
                {
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG, null);
                }

                break;
            case "ecdsa-sha2-nistp256-cert-v01@openssh.com":
                if (associatedKey.Type != SshKeyType.ECDSA || associatedKey.NistName != "nistp256")
                {
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG, null);
                }

                break;
            case "ecdsa-sha2-nistp384-cert-v01@openssh.com":
                if (associatedKey.Type != SshKeyType.ECDSA || associatedKey.NistName != "nistp384")
                {
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG, null);
                }

                break;
            case "ecdsa-sha2-nistp521-cert-v01@openssh.com":
                if (associatedKey.Type != SshKeyType.ECDSA || associatedKey.NistName != "nistp521")
                {
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG, null);
                }

                break;
            case "ssh-ed25519-cert-v01@openssh.com":
                if (associatedKey.Type != SshKeyType.ED25519)
                {
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG, null);
                }

                break;
        }

        var certBlob = Convert.FromBase64String(certParts[1]).AsSpan();
        var ptr = 0;
        // Inside the blob the order is the type string, the nonce, then the public key fields. The
        // key-specific FromBlob reads those fields and moves ptr to the first certificate field.
        var type = certBlob.ReadSshUtf8String(ref ptr);
        var nonce = certBlob.ReadSshString(ref ptr);
        switch (type)
        {
            case "ssh-rsa-cert-v01@openssh.com":
                // The key inside the certificate must equal the key the certificate is being
                // attached to, otherwise a protocol error is thrown.
                if (!PublicKey.AreEquals(RsaKey.FromBlob(certBlob, ref ptr), associatedKey))
                {
                    throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR, null);
                }

                break;
            case "ssh-dss-cert-v01@openssh.com":
                if (!PublicKey.AreEquals(DsaKey.FromBlob(certBlob, ref ptr), associatedKey))
                {
                    throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR, null);
                }

                break;
            case "ecdsa-sha2-nistp256-cert-v01@openssh.com":
            case "ecdsa-sha2-nistp384-cert-v01@openssh.com":
            case "ecdsa-sha2-nistp521-cert-v01@openssh.com":
                if (!PublicKey.AreEquals(EcdsaKey.FromBlob(certBlob, ref ptr), associatedKey))
                {
                    throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR, null);
                }

                break;
            case "ssh-ed25519-cert-v01@openssh.com":
                if (!PublicKey.AreEquals(Ed25519Key.FromBlob(certBlob, ref ptr), associatedKey))
                {
                    throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR, null);
                }

                break;
            default:
                upper.LogMessage("Unknown type for certificate key: " + type);
                throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, null);
        }

        // ptr now points at the serial, where the constructor continues reading.
        return new Certificate(nonce, certBlob, ref ptr, upper);
    }

    /// <summary>
    /// Verifies the CA signature over data, which the caller must supply as the signed part of the
    /// certificate blob. The signature blob holds a signature type name followed by the signature
    /// bytes.
    /// </summary>
    public bool IsValid(Span<byte> data, Upper upper)
    {
        var key = PublicKey.PublicFromBlob(signatureKeyBlob, upper);
        var blob = signatureBlob.AsSpan();
        var i = 0;
        var type = blob.ReadSshUtf8String(ref i);
        var sign = blob.ReadSshString(ref i);
        // RSA signature names choose the hash on the freshly parsed key; other types leave the key
        // as parsed. For example, rsa-sha2-512 calls MakeSha512 before the name check.
        switch (type)
        {
            case "ssh-rsa":
                key.MakeSha1();
                break;
            case "rsa-sha2-256":
                key.MakeSha256();
                break;
            case "rsa-sha2-512":
                key.MakeSha512();
                break;
        }

        // The signature type must equal the name the signing key reports, otherwise a protocol
        // error is thrown before any verification.
        if (type != key.AlgoSignatureName)
        {
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR, null);
        }

        return key.Verify(sign, data);
    }
}
