using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Daldevel.Protocols.Core;

internal class DsaKey : PublicKey
{
	protected DsaPrivateKeyParameters? pri;
	protected DsaPublicKeyParameters pub;
	public override string AlgoName => TypeName;
	public override string AlgoSignatureName => TypeName;
	internal override PublicKey BaseKey => this;
	public override Certificate Cert => Certificate.Empty;
	public override bool IsCert => false;
	public override bool IsSha1 => true; // ssh-dss always signs with SHA-1
	public override bool IsSha256 => false;
	public override bool IsSha512 => false;
	public override string NistName => "none";
	public override Provider ProviderType => Provider.LOCAL;
	public override string SignatureName => TypeName;
	public override SshKeyType Type => SshKeyType.DSA;
	public override string TypeName => "ssh-dss";

	public DsaKey(DsaPublicKeyParameters pub, DsaPrivateKeyParameters? pri)
	{
		this.pub = pub;
		this.pri = pri;
	}

	public DsaKey(DsaKey other)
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
		WriteParameters(buffer);
		buffer.CompleteString(length);
	}

	private void WriteParameters(WorkBuffer buffer)
	{
		buffer.WriteSshMpint(pub.Parameters.P);
		buffer.WriteSshMpint(pub.Parameters.Q);
		buffer.WriteSshMpint(pub.Parameters.G);
		buffer.WriteSshMpint(pub.Y);
	}

	private static DsaKey From(BigInteger p, BigInteger q, BigInteger g, BigInteger y, BigInteger? x)
	{
		var parameters = new DsaParameters(p, q, g);
		return new DsaKey(new DsaPublicKeyParameters(y, parameters), x == null ? null : new DsaPrivateKeyParameters(x, parameters));
	}

	public static DsaKey FromBlob(Span<byte> data, ref int i)
	{
		var p = data.ReadSshMpint(ref i);
		var q = data.ReadSshMpint(ref i);
		var g = data.ReadSshMpint(ref i);
		var y = data.ReadSshMpint(ref i);
		return From(p, q, g, y, null);
	}

	public static DsaKey FromOpenSshFile(Span<byte> blob, ref int index)
	{
		var key = FromBlob(blob, ref index);
		return From(key.pub.Parameters.P, key.pub.Parameters.Q, key.pub.Parameters.G, key.pub.Y, blob.ReadSshMpint(ref index));
	}

	// OpenSSL's DSA PRIVATE KEY: version, p, q, g, y, x.
	public static DsaKey FromPrivateAsn1(byte[] der)
	{
		var sequence = Asn1Sequence.GetInstance(der);
		BigInteger Get(int index) => DerInteger.GetInstance(sequence[index]).Value;
		return From(Get(1), Get(2), Get(3), Get(4), Get(5));
	}

	public static DsaKey FromPuttyFile(Span<byte> publicBlob, Span<byte> privateBlob)
	{
		var i = 0;
		publicBlob.ReadSshString(ref i);
		var key = FromBlob(publicBlob, ref i);
		i = 0;
		return From(key.pub.Parameters.P, key.pub.Parameters.Q, key.pub.Parameters.G, key.pub.Y, privateBlob.ReadSshMpint(ref i));
	}

	public static DsaKey Generate()
	{
		var parametersGenerator = new DsaParametersGenerator();
		parametersGenerator.Init(1024, 80, new SecureRandom());
		var generator = new DsaKeyPairGenerator();
		generator.Init(new DsaKeyGenerationParameters(new SecureRandom(), parametersGenerator.GenerateParameters()));
		var pair = generator.GenerateKeyPair();
		return new DsaKey((DsaPublicKeyParameters)pair.Public, (DsaPrivateKeyParameters)pair.Private);
	}

	public override void GetAlgo(out string algo, out int bitcount, out SshKeyType type)
	{
		algo = "DSA";
		bitcount = pub.Parameters.P.BitLength;
		type = SshKeyType.DSA;
	}

	protected override bool IsEqualTo(PublicKey other) =>
		other is DsaKey dsa && pub.Y.Equals(dsa.pub.Y) && pub.Parameters.Equals(dsa.pub.Parameters);

	public override void MakeSha1()
	{
	}

	public override void MakeSha256()
	{
	}

	public override void MakeSha512()
	{
	}

	private DsaPrivateKeyParameters Private => pri ?? throw new FailException(CompletionCode.FAIL);

	public override void SaveOpenSsh(WorkBuffer privateBlob)
	{
		WriteParameters(privateBlob);
		privateBlob.WriteSshMpint(Private.X);
	}

	public override string SavePkcs1(string password, SshPkcs1Encryption encryptionType, Upper upper)
	{
		var parameters = pub.Parameters;
		var der = new DerSequence(new DerInteger(0), new DerInteger(parameters.P), new DerInteger(parameters.Q),
			new DerInteger(parameters.G), new DerInteger(pub.Y), new DerInteger(Private.X)).GetEncoded();
		return SavePkcs1Common(der, "DSA", password, encryptionType, upper);
	}

	public override string SavePkcs8(string password, SshPkcs8Encryption encryptionType, int rounds, Upper upper) =>
		SavePkcs8Common(PrivateKeyInfoFactory.CreatePrivateKeyInfo(Private).GetEncoded(), password, encryptionType, rounds, upper);

	public override string SavePublicPkcs8(Upper upper) =>
		SavePublicPkcs8Common(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pub).GetEncoded(), upper);

	public override void SavePutty(WorkBuffer privateBlob, WorkBuffer publicBlob)
	{
		publicBlob.WriteSshString(TypeName);
		WriteParameters(publicBlob);
		privateBlob.WriteSshMpint(Private.X);
	}

	// The signature is r and s, 20 bytes each.
	public override Task SignAsync(WorkBuffer output, ReadOnlyMemory<byte> data, Upper upper)
	{
		var signer = new DsaSigner();
		signer.Init(true, Private);
		var rs = signer.GenerateSignature(new Sha1().Compute(data.Span));
		var signature = new byte[40];
		rs[0].ToByteArrayUnsigned().CopyTo(signature, 20 - rs[0].ToByteArrayUnsigned().Length);
		rs[1].ToByteArrayUnsigned().CopyTo(signature, 40 - rs[1].ToByteArrayUnsigned().Length);

		var mark = output.StartString();
		output.WriteSshString(SignatureName);
		output.WriteSshString(signature);
		output.CompleteString(mark);

		return Task.CompletedTask;
	}

	public override bool Verify(Span<byte> signature, Span<byte> data)
	{
		if (signature.Length != 40)
			return false;

		var signer = new DsaSigner();
		signer.Init(false, pub);
		return signer.VerifySignature(new Sha1().Compute(data), new BigInteger(1, signature[..20].ToArray()),
			new BigInteger(1, signature[20..].ToArray()));
	}
}
