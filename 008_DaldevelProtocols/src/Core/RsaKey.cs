using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Daldevel.Protocols.Core;

internal class RsaKey : PublicKey
{
	// ssh-rsa signs with SHA-1, rsa-sha2-256 and rsa-sha2-512 with SHA-2 (RFC 8332).
	protected int shaBits = 1;
	protected RsaPrivateCrtKeyParameters? pri;
	protected RsaKeyParameters pub;
	public override string AlgoName => TypeName;
	public override string AlgoSignatureName => SignatureName;
	internal override PublicKey BaseKey => this;
	public override Certificate Cert => Certificate.Empty;
	public override bool IsCert => false;
	public override bool IsSha1 => shaBits == 1;
	public override bool IsSha256 => shaBits == 256;
	public override bool IsSha512 => shaBits == 512;
	public override string NistName => "none";
	public override Provider ProviderType => Provider.LOCAL;

	public override string SignatureName => shaBits switch
	{
		256 => "rsa-sha2-256",
		512 => "rsa-sha2-512",
		_ => "ssh-rsa"
	};

	public override SshKeyType Type => SshKeyType.RSA;
	public override string TypeName => "ssh-rsa";

	public RsaKey(RsaKeyParameters pub, RsaPrivateCrtKeyParameters? pri)
	{
		this.pub = pub;
		this.pri = pri;
	}

	public RsaKey(RsaKey other)
	{
		shaBits = other.shaBits;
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
		buffer.WriteSshMpint(pub.Exponent);
		buffer.WriteSshMpint(pub.Modulus);
		buffer.CompleteString(length);
	}

	public static RsaKey From(byte[] n, byte[] e) => new(new RsaKeyParameters(false, new BigInteger(1, n), new BigInteger(1, e)), null);

	public static RsaKey FromBlob(Span<byte> data, ref int i)
	{
		var e = data.ReadSshMpint(ref i);
		var n = data.ReadSshMpint(ref i);
		return new RsaKey(new RsaKeyParameters(false, n, e), null);
	}

	private static RsaKey FromPrivate(BigInteger n, BigInteger e, BigInteger d, BigInteger p, BigInteger q, BigInteger iqmp)
	{
		var pri = new RsaPrivateCrtKeyParameters(n, e, d, p, q, d.Remainder(p.Subtract(BigInteger.One)),
			d.Remainder(q.Subtract(BigInteger.One)), iqmp);
		return new RsaKey(new RsaKeyParameters(false, n, e), pri);
	}

	public static RsaKey FromOpenSshFile(Span<byte> blob, ref int index)
	{
		var n = blob.ReadSshMpint(ref index);
		var e = blob.ReadSshMpint(ref index);
		var d = blob.ReadSshMpint(ref index);
		var iqmp = blob.ReadSshMpint(ref index);
		var p = blob.ReadSshMpint(ref index);
		var q = blob.ReadSshMpint(ref index);
		return FromPrivate(n, e, d, p, q, iqmp);
	}

	public static RsaKey FromPrivateAsn1(byte[] der)
	{
		var rsa = RsaPrivateKeyStructure.GetInstance(der);
		return FromPrivate(rsa.Modulus, rsa.PublicExponent, rsa.PrivateExponent, rsa.Prime1, rsa.Prime2, rsa.Coefficient);
	}

	// PuTTY: the public blob holds e and n after the type, the private blob d, p, q and iqmp.
	public static RsaKey FromPuttyFile(Span<byte> publicBlob, Span<byte> privateBlob)
	{
		var i = 0;
		publicBlob.ReadSshString(ref i);
		var e = publicBlob.ReadSshMpint(ref i);
		var n = publicBlob.ReadSshMpint(ref i);
		i = 0;
		var d = privateBlob.ReadSshMpint(ref i);
		var p = privateBlob.ReadSshMpint(ref i);
		var q = privateBlob.ReadSshMpint(ref i);
		var iqmp = privateBlob.ReadSshMpint(ref i);
		return FromPrivate(n, e, d, p, q, iqmp);
	}

	public static RsaKey Generate(int bitCount)
	{
		var generator = new RsaKeyPairGenerator();
		generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), new SecureRandom(), bitCount, 100));
		var pair = generator.GenerateKeyPair();
		return new RsaKey((RsaKeyParameters)pair.Public, (RsaPrivateCrtKeyParameters)pair.Private);
	}

	public override void GetAlgo(out string algo, out int bitcount, out SshKeyType type)
	{
		algo = "RSA";
		bitcount = pub.Modulus.BitLength;
		type = SshKeyType.RSA;
	}

	protected override bool IsEqualTo(PublicKey other) =>
		other is RsaKey rsa && pub.Modulus.Equals(rsa.pub.Modulus) && pub.Exponent.Equals(rsa.pub.Exponent);

	public override void MakeSha1() => shaBits = 1;

	public override void MakeSha256() => shaBits = 256;

	public override void MakeSha512() => shaBits = 512;

	private RsaPrivateCrtKeyParameters Private => pri ?? throw new FailException(CompletionCode.FAIL);

	public override void SaveOpenSsh(WorkBuffer privateBlob)
	{
		privateBlob.WriteSshMpint(Private.Modulus);
		privateBlob.WriteSshMpint(Private.PublicExponent);
		privateBlob.WriteSshMpint(Private.Exponent);
		privateBlob.WriteSshMpint(Private.QInv);
		privateBlob.WriteSshMpint(Private.P);
		privateBlob.WriteSshMpint(Private.Q);
	}

	public override string SavePkcs1(string password, SshPkcs1Encryption encryptionType, Upper upper)
	{
		var k = Private;
		var der = new RsaPrivateKeyStructure(k.Modulus, k.PublicExponent, k.Exponent, k.P, k.Q, k.DP, k.DQ, k.QInv).GetEncoded();
		return SavePkcs1Common(der, "RSA", password, encryptionType, upper);
	}

	public override string SavePkcs8(string password, SshPkcs8Encryption encryptionType, int rounds, Upper upper) =>
		SavePkcs8Common(PrivateKeyInfoFactory.CreatePrivateKeyInfo(Private).GetEncoded(), password, encryptionType, rounds, upper);

	public string SavePublicPkcs1() => MakePem("RSA PUBLIC KEY", new RsaPublicKeyStructure(pub.Modulus, pub.Exponent).GetEncoded(), null);

	public override string SavePublicPkcs8(Upper upper) =>
		SavePublicPkcs8Common(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pub).GetEncoded(), upper);

	public override void SavePutty(WorkBuffer privateBlob, WorkBuffer publicBlob)
	{
		publicBlob.WriteSshString(TypeName);
		publicBlob.WriteSshMpint(pub.Exponent);
		publicBlob.WriteSshMpint(pub.Modulus);
		privateBlob.WriteSshMpint(Private.Exponent);
		privateBlob.WriteSshMpint(Private.P);
		privateBlob.WriteSshMpint(Private.Q);
		privateBlob.WriteSshMpint(Private.QInv);
	}

	private RsaDigestSigner Signer() => shaBits switch
	{
		256 => new RsaDigestSigner(new Sha256Digest()),
		512 => new RsaDigestSigner(new Sha512Digest()),
		_ => new RsaDigestSigner(new Sha1Digest())
	};

	public override Task SignAsync(WorkBuffer output, ReadOnlyMemory<byte> data, Upper upper)
	{
		var signer = Signer();
		signer.Init(true, Private);
		signer.BlockUpdate(data.Span);
		var signature = signer.GenerateSignature();

		var mark = output.StartString();
		output.WriteSshString(SignatureName);
		output.WriteSshString(signature);
		output.CompleteString(mark);

		return Task.CompletedTask;
	}

	public override bool Verify(Span<byte> signature, Span<byte> data)
	{
		var signer = Signer();
		signer.Init(false, pub);
		signer.BlockUpdate(data);
		return signer.VerifySignature(signature.ToArray());
	}
}

internal class RsaCert : RsaKey
{
	private readonly Certificate certificate;
	public override string AlgoName => "ssh-rsa-cert-v01@openssh.com";
	public override string AlgoSignatureName => SignatureName == "ssh-rsa" ? AlgoName : SignatureName + "-cert-v01@openssh.com";
	public override Certificate Cert => certificate;
	public override bool IsCert => true;

	public RsaCert(RsaKey key, Certificate cert)
		: base(key)
	{
		certificate = cert;
	}

	public override void AppendIdentityBlob(WorkBuffer buffer)
	{
		buffer.WriteSshString(AlgoName);
		AppendPublicBlob(buffer);
		buffer.WriteSshMpint(pri!.Exponent);
		buffer.WriteSshMpint(pri.QInv);
		buffer.WriteSshMpint(pri.P);
		buffer.WriteSshMpint(pri.Q);
	}

	public override void AppendPublicBlob(WorkBuffer buffer)
	{
		var length = buffer.StartString();
		buffer.WriteSshString(AlgoName);
		buffer.WriteSshString(certificate.nonce);
		buffer.WriteSshMpint(pub.Exponent);
		buffer.WriteSshMpint(pub.Modulus);
		certificate.AppendPublicBlob(buffer);
		buffer.CompleteString(length);
	}

	public static RsaCert FromBlob(Span<byte> data, ref int i, Upper upper)
	{
		var nonce = data.ReadSshString(ref i);
		var key = FromBlob(data, ref i);
		var cert = new Certificate(nonce, data, ref i, upper);
		if (!cert.IsValid(data.Slice(0, i - 4 - cert.signatureBlob.Length), upper))
			throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
		return new RsaCert(key, cert);
	}
}
