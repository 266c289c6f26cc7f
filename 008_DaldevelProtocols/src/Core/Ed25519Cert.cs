/*
 * Wraps an Ed25519 key with an OpenSSH certificate, reporting the certificate algorithm name and
 * writing the certificate form of the public and identity blobs. FromBlob reads the key and
 * certificate from one buffer and rejects them unless the certificate validates over the bytes
 * that precede its signature.
 */
using Org.BouncyCastle.Crypto.Parameters;

namespace Daldevel.Protocols.Core;

internal class Ed25519Cert : Ed25519Key
{
	private readonly Certificate certificate;
	public override string AlgoName => "ssh-ed25519-cert-v01@openssh.com";
	public override string AlgoSignatureName => "ssh-ed25519-cert-v01@openssh.com";

	public override Certificate Cert => certificate;
	public override bool IsCert => true;

	public Ed25519Cert(Ed25519Key key, Certificate cert)
		: base(key)
	{
		certificate = cert;
	}

	/// <summary>
	/// After the type and full certificate blob, writes the public key as a string, then one string
	/// holding the private encoding followed by the public encoding.
	/// </summary>
	public override void AppendIdentityBlob(WorkBuffer buffer)
	{
		if (pub is null || pri is null)
			throw new FailException(CompletionCode.FAIL);

		buffer.WriteSshString("ssh-ed25519-cert-v01@openssh.com");
		AppendPublicBlob(buffer);
		buffer.WriteSshString(pub.GetEncoded());
		var length = buffer.StartString();
		buffer.Append(pri.GetEncoded());
		buffer.Append(pub.GetEncoded());
		buffer.CompleteString(length);
	}

	public override void AppendPublicBlob(WorkBuffer buffer)
	{
		if (pub is null)
			throw new FailException(CompletionCode.FAIL);

		var length = buffer.StartString();
		buffer.WriteSshString(AlgoName);
		buffer.WriteSshString(certificate.nonce);
		buffer.WriteSshString(pub.GetEncoded());
		certificate.AppendPublicBlob(buffer);
		buffer.CompleteString(length);
	}

	public static Ed25519Cert FromBlob(Span<byte> data, ref int i, Upper upper)
	{
		var typeName = data.ReadSshString(ref i);
		var key = FromBlob(data, ref i);
		var cert = new Certificate(typeName, data, ref i, upper);
        // Cuts off the signature and its 4-byte length prefix, e.g. i 300 with an 83-byte
        // signature leaves bytes 0 to 212 as the data the signature covers.
        var withoutSignatureSpan = data.Slice(0, i-4-cert.signatureBlob.Length);
		if (!cert.IsValid(withoutSignatureSpan, upper))
			throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
		return new Ed25519Cert(key, cert);
	}
}
