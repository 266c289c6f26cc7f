namespace Daldevel.Protocols.Core;

internal class EcdsaCert : EcdsaKey
{
	private readonly Certificate certificate;
	public override string AlgoName => TypeName + "-cert-v01@openssh.com";
	public override string AlgoSignatureName => AlgoName;
	public override Certificate Cert => certificate;
	public override bool IsCert => true;

	public EcdsaCert(EcdsaKey key, Certificate cert)
		: base(key)
	{
		certificate = cert;
	}

	public override void AppendIdentityBlob(WorkBuffer buffer)
	{
		if (pub is null || pri is null)
			throw new FailException(CompletionCode.FAIL);

		buffer.WriteSshString(AlgoName);
		AppendPublicBlob(buffer);
		buffer.WriteSshMpint(pri.D);
	}

	public override void AppendPublicBlob(WorkBuffer buffer)
	{
		if (pub is null)
			throw new FailException(CompletionCode.FAIL);

		var length = buffer.StartString();
		buffer.WriteSshString(AlgoName);
		buffer.WriteSshString(certificate.nonce);
		buffer.WriteSshString(NistName);
		buffer.WriteSshEcpoint(pub.Q);
		certificate.AppendPublicBlob(buffer);
		buffer.CompleteString(length);
	}

	public static EcdsaCert FromBlob(Span<byte> data, ref int i, Upper upper)
	{
		var nonce = data.ReadSshString(ref i);
		var key = FromBlob(data, ref i);
		var cert = new Certificate(nonce, data, ref i, upper);
		if (!cert.IsValid(data.Slice(0, i - 4 - cert.signatureBlob.Length), upper))
			throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
		return new EcdsaCert(key, cert);
	}
}
