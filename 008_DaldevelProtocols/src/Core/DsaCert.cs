/*
 * DSA public key that carries an OpenSSH certificate. It serialises the key fields followed by the
 * certificate fields, and it checks the CA signature when parsed from a blob.
 */
using System;
using Org.BouncyCastle.Crypto.Parameters;

namespace Daldevel.Protocols.Core;

internal class DsaCert : DsaKey
{
    private readonly Certificate certificate;

    public override string AlgoName => "ssh-dss-cert-v01@openssh.com";

    public override string AlgoSignatureName => "ssh-dss-cert-v01@openssh.com";

    public override Certificate Cert => certificate;

    public override bool IsCert => true;

    public DsaCert(DsaKey key, Certificate cert)
        : base(key)
    {
        certificate = cert;
    }

    /// <summary>
    /// Identity blob: the certificate type name, then the whole public blob as one string, then the
    /// private value X.
    /// </summary>
    public override void AppendIdentityBlob(WorkBuffer buffer)
    {
        if (this.pub == null || pri == null)
        {
            throw new FailException(CompletionCode.FAIL, null);
        }

        buffer.WriteSshString("ssh-dss-cert-v01@openssh.com");
        AppendPublicBlob(buffer);
        buffer.WriteSshMpint(pri.X);
    }

    public override void AppendPublicBlob(WorkBuffer buffer)
    {
        if (pub == null)
        {
            throw new FailException(CompletionCode.FAIL, null);
        }

        var start = buffer.StartString();
        buffer.WriteSshString(AlgoName);
        buffer.WriteSshString(certificate.nonce);
        buffer.WriteSshMpint(this.pub.Parameters.P);
        buffer.WriteSshMpint(this.pub.Parameters.Q);
        buffer.WriteSshMpint(this.pub.Parameters.G);
        buffer.WriteSshMpint(this.pub.Y);
        certificate.AppendPublicBlob(buffer);
        buffer.CompleteString(start);
    }

    public static DsaCert FromBlob(Span<byte> data, ref int i, Upper upper)
    {
        var nonce = data.ReadSshString(ref i);
        var key = DsaKey.FromBlob(data, ref i);
        var certificate = new Certificate(nonce, data, ref i, upper);
        // The signed bytes are everything in data before the signature field. Because i sits after
        // the signature, stepping back over its length and its 4-byte length prefix gives the end.
        // For example, i = 300 with a 60-byte signature slices bytes 0 to 235.
        var buffer = data.Slice(0, i - 4 - certificate.signatureBlob.Length);
        if (!certificate.IsValid(buffer, upper))
        {
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR, null);
        }

        return new DsaCert(key, certificate);
    }
}
