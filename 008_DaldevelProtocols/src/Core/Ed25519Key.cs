using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Daldevel.Protocols.Core;

internal class Ed25519Key : PublicKey
{
	protected Ed25519PrivateKeyParameters? pri;
	protected Ed25519PublicKeyParameters pub;
	public override string AlgoName => TypeName;
	public override string AlgoSignatureName => TypeName;
	internal override PublicKey BaseKey => this;
	public override Certificate Cert => Certificate.Empty;
	public override bool IsCert => false;
	public override bool IsSha1 => false;
	public override bool IsSha256 => false;
	public override bool IsSha512 => true; // Ed25519 hashes with SHA-512 inside the signature
	public override string NistName => "none";
	public override Provider ProviderType => Provider.LOCAL;
	public override string SignatureName => TypeName;
	public override SshKeyType Type => SshKeyType.ED25519;
	public override string TypeName => "ssh-ed25519";

	public Ed25519Key(Ed25519PublicKeyParameters pub, Ed25519PrivateKeyParameters? pri)
	{
		this.pub = pub;
		this.pri = pri;
	}

	public Ed25519Key(Ed25519Key other)
	{
		pub = other.pub;
		pri = other.pri;
	}

	public override void AppendIdentityBlob(WorkBuffer buffer)
	{
		buffer.WriteSshString(TypeName);
		SaveOpenSsh(buffer);
	}

	public override void AppendPublicBlob(WorkBuffer buffer)
	{
		var length = buffer.StartString();
		buffer.WriteSshString(TypeName);
		buffer.WriteSshString(pub.GetEncoded());
		buffer.CompleteString(length);
	}

	public static Ed25519Key FromBlob(Span<byte> data, ref int i) =>
		new(new Ed25519PublicKeyParameters(data.ReadSshString(ref i).ToArray()), null);

	// The public key, then the 32 bytes of the private key followed by the public key.
	public static Ed25519Key FromOpenSshFile(Span<byte> blob, ref int index)
	{
		var key = FromBlob(blob, ref index);
		var secret = blob.ReadSshString(ref index);
		return new Ed25519Key(key.pub, new Ed25519PrivateKeyParameters(secret[..32].ToArray()));
	}

	public static Ed25519Key FromPuttyFile(Span<byte> publicBlob, Span<byte> privateBlob)
	{
		var i = 0;
		publicBlob.ReadSshString(ref i);
		var key = FromBlob(publicBlob, ref i);
		i = 0;
		return new Ed25519Key(key.pub, new Ed25519PrivateKeyParameters(privateBlob.ReadSshString(ref i).ToArray()));
	}

	public static Ed25519Key Generate()
	{
		var pri = new Ed25519PrivateKeyParameters(new SecureRandom());
		return new Ed25519Key(pri.GeneratePublicKey(), pri);
	}

	public override void GetAlgo(out string algo, out int bitcount, out SshKeyType type)
	{
		algo = "ED25519";
		bitcount = 256;
		type = SshKeyType.ED25519;
	}

	protected override bool IsEqualTo(PublicKey other) =>
		other is Ed25519Key ed25519 && pub.GetEncoded().AsSpan().SequenceEqual(ed25519.pub.GetEncoded());

	public override void MakeSha1()
	{
	}

	public override void MakeSha256()
	{
	}

	public override void MakeSha512()
	{
	}

	private Ed25519PrivateKeyParameters Private => pri ?? throw new FailException(CompletionCode.FAIL);

	public override void SaveOpenSsh(WorkBuffer privateBlob)
	{
		privateBlob.WriteSshString(pub.GetEncoded());
		privateBlob.WriteSshString(Private.GetEncoded().Concat(pub.GetEncoded()).ToArray());
	}

	public override string SavePkcs8(string password, SshPkcs8Encryption encryptionType, int rounds, Upper upper) =>
		SavePkcs8Common(PrivateKeyInfoFactory.CreatePrivateKeyInfo(Private).GetEncoded(), password, encryptionType, rounds, upper);

	public override string SavePublicPkcs8(Upper upper) =>
		SavePublicPkcs8Common(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pub).GetEncoded(), upper);

	public override void SavePutty(WorkBuffer privateBlob, WorkBuffer publicBlob)
	{
		publicBlob.WriteSshString(TypeName);
		publicBlob.WriteSshString(pub.GetEncoded());
		privateBlob.WriteSshString(Private.GetEncoded());
	}

	public override Task SignAsync(WorkBuffer output, ReadOnlyMemory<byte> data, Upper upper)
	{
		var signer = new Ed25519Signer();
		signer.Init(true, Private);
		signer.BlockUpdate(data.Span);

		var mark = output.StartString();
		output.WriteSshString(SignatureName);
		output.WriteSshString(signer.GenerateSignature());
		output.CompleteString(mark);

		return Task.CompletedTask;
	}

	public override bool Verify(Span<byte> signature, Span<byte> data)
	{
		var signer = new Ed25519Signer();
		signer.Init(false, pub);
		signer.BlockUpdate(data);
		return signer.VerifySignature(signature.ToArray());
	}
}
