/*
 * Holds an SSH ECDSA key on the P-256, P-384 or P-521 curve as BouncyCastle public parameters plus
 * optional private parameters. Each loader resolves a curve name to the Curve enum with
 * GetCurveType, then picks the digest with GetHash and the domain parameters with GetEcParams
 * before building the key parameters. The writers produce SSH, PuTTY, PKCS#1 and PKCS#8 encodings
 * and throw FailException when a half they need is missing. SignAsync and Verify digest the data
 * with the curve's hash before running ECDSA.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Asn1.Nist;

namespace Daldevel.Protocols.Core;

internal class EcdsaKey:PublicKey
{
	/// <summary>
	/// Starts as P256, the first enum member, until a loader sets it; TypeName, GetAlgo and GetOid
	/// all switch on it.
	/// </summary>
	protected Curve curveType;
	/// <summary>
	/// Loaders replace this with GetHash(curveType); SignAsync and Verify use it to digest data.
	/// </summary>
	protected Hash hash = new Sha1();
	/// <summary>
	/// SSH curve identifier such as "nistp256"; while it is still "none", GetCurveType throws.
	/// </summary>
	protected string nistName = "none";
	/// <summary>
	/// Stays null for keys loaded from public-only sources.
	/// </summary>
	protected ECPrivateKeyParameters? pri;
	protected ECPublicKeyParameters? pub;
	public override string AlgoName => TypeName;
	public override string AlgoSignatureName => TypeName;
	internal override PublicKey BaseKey => this;
	public override Certificate Cert => Certificate.Empty;
	public override bool IsCert => false;
	public override bool IsSha1 => true; // The ecdsa type always expect sha1
	public override bool IsSha256 => false;
	public override bool IsSha512 => false;

	public override string NistName => nistName;
	public override Provider ProviderType => Provider.LOCAL;
	public override string SignatureName => TypeName;

	public override SshKeyType Type => SshKeyType.ECDSA;

	/// <summary>
	/// SSH key type derived from the curve, e.g. P384 gives "ecdsa-sha2-nistp384"; AlgoName and
	/// SignatureName return the same string.
	/// </summary>
	public override string TypeName => curveType switch
	{
		Curve.P256 => "ecdsa-sha2-nistp256",
		Curve.P384 => "ecdsa-sha2-nistp384",
		Curve.P521 => "ecdsa-sha2-nistp521",
		_ => throw new FailException(CompletionCode.FAIL)
	};

	public EcdsaKey()
	{
	}

	/// <summary>
	/// Assigns other's parameter objects by reference rather than cloning them, so both keys share
	/// pri and pub.
	/// </summary>
	public EcdsaKey(EcdsaKey other)
	{
		hash = other.hash; // Hash are static reference to singleton by curve, so copy by reference
		curveType = other.curveType;
		nistName = other.nistName;
		pri = other.pri;
		pub = other.pub;
	}

	/// <summary>
	/// Writes type name, curve name, point and private scalar D as consecutive fields, without an
	/// outer length frame; both halves are required.
	/// </summary>
	public override void AppendIdentityBlob(WorkBuffer buffer)
	{
		if (pub is null || pri is null)
			throw new FailException(CompletionCode.FAIL);

		buffer.WriteSshString(TypeName);
		buffer.WriteSshString(NistName);
		buffer.WriteSshEcpoint(pub.Q);
		buffer.WriteSshMpint(pri.D);
	}

	public override void AppendPublicBlob(WorkBuffer buffer)
	{
		if (pub is null)
			throw new FailException(CompletionCode.FAIL);

		// The three fields are written between StartString and CompleteString, which frame them as
		// one SSH string.
		var length = buffer.StartString();
		buffer.WriteSshString(TypeName);
		buffer.WriteSshString(NistName);
		buffer.WriteSshEcpoint(pub.Q);
		buffer.CompleteString(length);
	}

	public static EcdsaKey From(EcdsaCert cert)
	{
		// Copies the certificate's key fields by reference, dropping the certificate itself.
		return new EcdsaKey { hash = cert.hash, curveType = cert.curveType, nistName = cert.nistName, pri = cert.pri, pub = cert.pub };
	}

	public static EcdsaKey From(ECPublicKeyParameters ecPublicKeyParameters)
	{
		var ecKey = new EcdsaKey();

		var curve = ecPublicKeyParameters.Parameters.Curve;

		// Curves are matched by equality against the NIST named curves; if none match, nistName
		// stays "none" and GetCurveType below throws FailException.
		if (curve.Equals(NistNamedCurves.GetByName("P-256").Curve))
			ecKey.nistName = "nistp256";
		else if (curve.Equals(NistNamedCurves.GetByName("P-384").Curve))
			ecKey.nistName = "nistp384";
		else if (curve.Equals(NistNamedCurves.GetByName("P-521").Curve))
			ecKey.nistName = "nistp521";

		ecKey.curveType = GetCurveType(ecKey.nistName);
		ecKey.hash = GetHash(ecKey.curveType);
		ecKey.pub = ecPublicKeyParameters;

		return ecKey;
	}

	public static EcdsaKey From(Span<byte> ecParamsRaw, Span<byte> ecPointRaw)
	{
		var ecKey = new EcdsaKey();

		var index = 0;
		// ecParamsRaw holds the curve OID, and the name Oid.NistName returns for it drives curve,
		// hash and parameters.
		var ecOid = ecParamsRaw.ReadAsnOid(ref index);
		ecKey.nistName = Oid.NistName(ecOid);
		ecKey.curveType = GetCurveType(ecKey.nistName);
		ecKey.hash = GetHash(ecKey.curveType);

		var ecParams = GetEcParams(ecKey.curveType);

		// Reset because ecPointRaw is a separate buffer read from its start; the OCTET STRING
		// content is the encoded point.
		index = 0;
		var ecPointDecode = ecPointRaw.ReadAsnOctetString(ref index);
		var ecPoint = ecParams.Curve.DecodePoint(ecPointDecode);

		ecKey.pub = new ECPublicKeyParameters(ecPoint, new ECDomainParameters(ecParams.Curve, ecParams.G, ecParams.N, ecParams.H, ecParams.GetSeed()));

		return ecKey;
	}

	/// <summary>
	/// Reads from the curve name onward, so i must already be past any key type string; i ends
	/// after the point and only a public key is built.
	/// </summary>
	public static EcdsaKey FromBlob(Span<byte> data, ref int i)
	{
		var ecKey = new EcdsaKey { nistName = data.ReadSshUtf8String(ref i) };

		ecKey.curveType = GetCurveType(ecKey.nistName);
		ecKey.hash = GetHash(ecKey.curveType);

		var ed = GetEcParams(ecKey.curveType);

		var q = data.ReadSshEcpoint(ed.Curve, ref i);

		ecKey.pub = new ECPublicKeyParameters(q, new ECDomainParameters(ed.Curve, ed.G, ed.N, ed.H, ed.GetSeed()));

		return ecKey;
	}

	/// <summary>
	/// Reads curve name, point and D in the order SaveOpenSsh writes them; pri and pub share one
	/// domain parameter object.
	/// </summary>
	public static EcdsaKey FromOpenSshFile(Span<byte> blob, ref int index)
	{
		var ecKey = new EcdsaKey { nistName = blob.ReadSshUtf8String(ref index) };
		ecKey.curveType = GetCurveType(ecKey.nistName);
		ecKey.hash = GetHash(ecKey.curveType);
		var ed = GetEcParams(ecKey.curveType);
		var q = blob.ReadSshEcpoint(ed.Curve, ref index);
		var d = blob.ReadSshMpint(ref index);

		var domainParameters = new ECDomainParameters(ed.Curve, ed.G, ed.N, ed.H, ed.GetSeed());
		ecKey.pri = new ECPrivateKeyParameters(d, domainParameters);
		ecKey.pub = new ECPublicKeyParameters(q, domainParameters);

		return ecKey;
	}

	/// <summary>
	/// publicBlob is the bare encoded point and the caller supplies the curve name; the result has
	/// no private half.
	/// </summary>
	public static EcdsaKey FromPkcs8(Span<byte> publicBlob, string nistName)
	{
		var ecKey = new EcdsaKey { nistName = nistName };

		ecKey.curveType = GetCurveType(ecKey.nistName);
		ecKey.hash = GetHash(ecKey.curveType);

		var ed = GetEcParams(ecKey.curveType);

		var ecPoint = ed.Curve.DecodePoint(publicBlob);

		ecKey.pub = new ECPublicKeyParameters(ecPoint, new ECDomainParameters(ed.Curve, ed.G, ed.N, ed.H, ed.GetSeed()));

		return ecKey;
	}

	/// <summary>
	/// Parses an ECPrivateKey SEQUENCE (layout shown in FromPrivatePkcs8); here the curve comes
	/// from the [0] OID and the version is not compared.
	/// </summary>
	public static EcdsaKey FromPrivateAsn1(Span<byte> privateBlob)
	{
		var ecKey = new EcdsaKey();

		var index = 0;
		var privateContentSeq = privateBlob.ReadAsnSequence(ref index);
		// Reset because the following reads run inside the content returned for the SEQUENCE.
		index = 0;
		var privateVersion = privateContentSeq.ReadAsnInt(ref index);
		var privateKey = privateContentSeq.ReadAsnOctetString(ref index);
		// Sign 1 reads the octets as an unsigned big-endian number, so a leading byte with its top
		// bit set does not make D negative.
		var privateInfo1 = new BigInteger(1, privateKey); // d
		var privateOidSpecific = privateContentSeq.ReadAsnSpecific(0, ref index);
		var privatePubkeySpecific = privateContentSeq.ReadAsnSpecific(1, ref index);

		index = 0;
		var oidInfo = privateOidSpecific.ReadAsnOid(ref index);
		ecKey.nistName = Oid.NistName(oidInfo);
		ecKey.curveType = GetCurveType(ecKey.nistName);
		ecKey.hash = GetHash(ecKey.curveType);
		var ed = GetEcParams(ecKey.curveType);

		index = 0;
		var pubkeyInfo = privatePubkeySpecific.ReadAsnBitString(ref index);
		// Skips the first BIT STRING content byte, the unused-bits count, before decoding the
		// point.
		var ecPoint = ed.Curve.DecodePoint(pubkeyInfo.Slice(1));

		var domainParameters = new ECDomainParameters(ed.Curve, ed.G, ed.N, ed.H, ed.GetSeed());
		ecKey.pub = new ECPublicKeyParameters(ecPoint, domainParameters);
		ecKey.pri = new ECPrivateKeyParameters(privateInfo1, domainParameters);

		return ecKey;
	}

	/// <summary>
	/// privateBlob is the inner ECPrivateKey and nistName fixes the curve; any version other than 1
	/// is logged through upper and rejected.
	/// </summary>
	public static EcdsaKey FromPrivatePkcs8(Span<byte> privateBlob, string nistName, Upper upper)
	{
		var ecKey = new EcdsaKey { nistName = nistName };

		ecKey.curveType = GetCurveType(ecKey.nistName);
		ecKey.hash = GetHash(ecKey.curveType);

		var ed = GetEcParams(ecKey.curveType);

		// EC private key format
		// ECPrivateKey ::= SEQUENCE {
		//   version        INTEGER,
		//   privateKey     OCTET STRING,
		//   parameters [0] ECParameters OPTIONAL,
		//   publicKey  [1] BIT STRING OPTIONAL
		// }

		var index = 0;
		var sequence = privateBlob.ReadAsnSequence(ref index);

		// Read version (must be 1)
		index = 0;
		var version = sequence.ReadAsnInt(ref index);
		if (version != 1)
		{
			upper.LogMessage($"Unsupported PKCS#8 version: {version}");
			throw new FailException(CompletionCode.FAIL_INVALID_ARG);
		}

		// Read private key
		var privateKey = sequence.ReadAsnOctetString(ref index);
		var privateInfo = new BigInteger(1, privateKey); // d

		// Read public key
		var publicKeySpecific = sequence.ReadAsnSpecific(1, ref index);
		// The public point is not derived from D, so a missing [1] field makes the key unusable
		// and is reported as a corrupted file.
		if (publicKeySpecific.IsEmpty)
		{
			throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
		}

		index = 0;
		var pubkeyInfo = publicKeySpecific.ReadAsnBitString(ref index);
		
		// The BIT STRING content includes a leading zero byte for padding, skip it
		var ecPoint = ed.Curve.DecodePoint(pubkeyInfo.Slice(1));

		var domainParameters = new ECDomainParameters(ed.Curve, ed.G, ed.N, ed.H, ed.GetSeed());
		ecKey.pub = new ECPublicKeyParameters(ecPoint, domainParameters);
		ecKey.pri = new ECPrivateKeyParameters(privateInfo, domainParameters);

		return ecKey;
	}

	/// <summary>
	/// The public blob holds type name, curve name and point; the private blob holds only D as an
	/// mpint. With isPublicOnly, privateBlob is never read and pri stays null.
	/// </summary>
	public static EcdsaKey FromPuttyFile(Span<byte> publicBlob, Span<byte> privateBlob, bool isPublicOnly)
	{
		var ecKey = new EcdsaKey();

		var publicPointer = 0;

		// Skip the key type field
		publicBlob.ReadSshUtf8String(ref publicPointer);
		ecKey.nistName = publicBlob.ReadSshUtf8String(ref publicPointer);

		ecKey.curveType = GetCurveType(ecKey.nistName);
		ecKey.hash = GetHash(ecKey.curveType);

		var ed = GetEcParams(ecKey.curveType);

		var q = publicBlob.ReadSshEcpoint(ed.Curve, ref publicPointer);
		var domainParameters = new ECDomainParameters(ed.Curve, ed.G, ed.N, ed.H, ed.GetSeed());
		ecKey.pub = new ECPublicKeyParameters(q, domainParameters);

		if (!isPublicOnly)
		{
			var privatePointer = 0;
			var d = privateBlob.ReadSshMpint(ref privatePointer);
			ecKey.pri = new ECPrivateKeyParameters(d, domainParameters);
		}

		return ecKey;
	}

	/// <summary>
	/// bitCount selects the curve, e.g. 384 gives "nistp384", then P384 and Sha384; any other value
	/// throws. A fresh SecureRandom seeds the generator.
	/// </summary>
	public static EcdsaKey Generate(int bitCount)
	{
		var ecKey = new EcdsaKey();

		// Setup key parameters
		ecKey.nistName = bitCount switch
		{
			256 => "nistp256",
			384 => "nistp384",
			521 => "nistp521",
			_ => throw new FailException(CompletionCode.FAIL)
		};
		ecKey.curveType = GetCurveType(ecKey.nistName);
		ecKey.hash = GetHash(ecKey.curveType);
		var ecParam = GetEcParams(ecKey.curveType);

		var domainParameters = new ECDomainParameters(ecParam.Curve, ecParam.G, ecParam.N, ecParam.H, ecParam.GetSeed());
		var keyGenerationParameters = new ECKeyGenerationParameters(domainParameters, new SecureRandom());
		var keyPairGenerator = new ECKeyPairGenerator();
		keyPairGenerator.Init(keyGenerationParameters);
		var keyPair = keyPairGenerator.GenerateKeyPair();
		ecKey.pri = (ECPrivateKeyParameters)keyPair.Private;
		ecKey.pub = (ECPublicKeyParameters)keyPair.Public;

		return ecKey;
	}


	/// <summary>
	/// Reports display name and size, e.g. P521 gives "ECDSA NISTP521" and 521.
	/// </summary>
	public override void GetAlgo(out string algo, out int bitcount, out SshKeyType type)
	{
		type = SshKeyType.ECDSA;
		switch (curveType)
		{
			case Curve.P256:
				algo = "ECDSA NISTP256";
				bitcount = 256;
				break;
			case Curve.P384:
				algo = "ECDSA NISTP384";
				bitcount = 384;
				break;
			case Curve.P521:
				algo = "ECDSA NISTP521";
				bitcount = 521;
				break;
			default:
				throw new FailException(CompletionCode.FAIL_INVALID_ARG);
		}
	}

	/// <summary>
	/// Exact, case-sensitive match; any other string, including the initial "none", throws
	/// FailException.
	/// </summary>
	public static Curve GetCurveType(string nistName)
	{
		return nistName switch
		{
			"nistp256" => Curve.P256,
			"nistp384" => Curve.P384,
			"nistp521" => Curve.P521,
			_ => throw new FailException(CompletionCode.FAIL)
		};
	}

	public static X9ECParameters GetEcParams(Curve type)
	{
		return type switch
		{
			Curve.P256 => ECNamedCurveTable.GetByName("P-256"),
			Curve.P384 => ECNamedCurveTable.GetByName("P-384"),
			Curve.P521 => ECNamedCurveTable.GetByName("P-521"),
			_ => throw new FailException(CompletionCode.FAIL)
		};
	}

	/// <summary>
	/// Returns a new hash object on each call, pairing P256 with SHA-256, P384 with SHA-384 and
	/// P521 with SHA-512.
	/// </summary>
	public static Hash GetHash(Curve curveType)
	{
		return curveType switch
		{
			Curve.P256 => new Sha256(),
			Curve.P384 => new Sha384(),
			Curve.P521 => new Sha512(),
			_ => throw new FailException(CompletionCode.FAIL)
		};
	}

	/// <summary>
	/// Supplies the curve OID written by SavePkcs1 under tag [0] and by SavePkcs8 and
	/// SavePublicPkcs8 in the algorithm identifier.
	/// </summary>
	public static string GetOid(Curve type) => type switch
	{
		Curve.P256 => "1.2.840.10045.3.1.7", // P-256 (aka secp256r1)
		Curve.P384 => "1.3.132.0.34", // P-384 (aka secp384r1)
		Curve.P521 => "1.3.132.0.35", // P-521 (aka secp521r1)
		_ => throw new FailException(CompletionCode.FAIL)
	};

	/// <summary>
	/// Compares only the public curve and point; a key without public parameters never matches.
	/// </summary>
	public bool IsEqualTo(ECCurve ecCurve, ECPoint q)
	{
		if (pub is null || !pub.Parameters.Curve.Equals(ecCurve) || !pub.Q.Equals(q))
			return false;

		return true;
	}

	/// <summary>
	/// Two keys are equal when both have public parameters on the same curve with the same point;
	/// private halves are not compared.
	/// </summary>
	protected override bool IsEqualTo(PublicKey other)
	{
		if (ReferenceEquals(this, other))
			return true;

		if (other is not EcdsaKey theOther)
			return false;

		if (pub is null || theOther.pub is null)
			return false;

		return pub.Parameters.Curve.Equals(theOther.pub.Parameters.Curve) && pub.Q.Equals(theOther.pub.Q);
	}

	public override void MakeSha1()
	{
		// EC always use sha from the curve bit count
	}

	public override void MakeSha256()
	{
		// EC always use sha from the curve bit count
	}

	public override void MakeSha512()
	{
		// EC always use sha from the curve bit count
	}

	/// <summary>
	/// Writes curve name, point and D without the key type string, the layout FromOpenSshFile reads
	/// back.
	/// </summary>
	public override void SaveOpenSsh(WorkBuffer privateBlob)
	{
		if (pub is null || pri is null)
			throw new FailException(CompletionCode.FAIL);

		privateBlob.WriteSshString(NistName);
		privateBlob.WriteSshEcpoint(pub.Q);
		privateBlob.WriteSshMpint(pri.D);
	}

	public override string SavePkcs1(string password, SshPkcs1Encryption encryptionType, Upper upper)
	{
		if (pub is null || pri is null)
			throw new FailException(CompletionCode.FAIL);

		// Builds an ECPrivateKey: version 1, D, the curve OID under explicit tag [0] and the
		// public point under tag [1].
		var oid = GetOid(curveType);

		var vector = new Asn1EncodableVector();
		vector.Add(new DerInteger(1)); // Private key version 1
		// BigInteger.ToByteArray is signed and may add a leading zero byte; the loaders read D as
		// unsigned, so that byte is harmless.
		vector.Add(new DerOctetString(pri.D.ToByteArray()));
		vector.Add(new DerTaggedObject(true, 0, new DerObjectIdentifier(oid)));
		// Normalize puts the point in affine form before GetEncoded writes its coordinates.
		vector.Add(new DerTaggedObject(1, new DerBitString(pub.Q.Normalize().GetEncoded())));
		var seq = new DerSequence(vector);

		return SavePkcs1Common(seq.GetEncoded(), "EC", password, encryptionType, upper);
	}

	/// <summary>
	/// Builds a PrivateKeyInfo: version 0, an algorithm identifier of id-ecPublicKey plus curve
	/// OID, and an OCTET STRING wrapping an ECPrivateKey that omits [0] because the curve is
	/// already named outside it.
	/// </summary>
	public override string SavePkcs8(string password, SshPkcs8Encryption encryptionType, int rounds, Upper upper)
	{
		if (pub is null || pri is null)
			throw new FailException(CompletionCode.FAIL);

		var vector = new Asn1EncodableVector();
		{
			vector.Add(new DerInteger(0));
			var vector2 = new Asn1EncodableVector();
			{
				vector2.Add(new DerObjectIdentifier("1.2.840.10045.2.1"));
				vector2.Add(new DerObjectIdentifier(GetOid(curveType)));
			}
			vector.Add(new DerSequence(vector2));

			var vector3 = new Asn1EncodableVector();
			{
				vector3.Add(new DerInteger(1));
				vector3.Add(new DerOctetString(pri.D.ToByteArray()));
				vector3.Add(new DerTaggedObject(1, new DerBitString(pub.Q.Normalize().GetEncoded())));
			}

			vector.Add(new DerOctetString(new DerSequence(vector3)));
		}

		var seq = new DerSequence(vector);
		var asn = seq.GetEncoded();

		return SavePkcs8Common(asn, password, encryptionType, rounds, upper);
	}

	/// <summary>
	/// Builds a SubjectPublicKeyInfo: the same algorithm identifier as SavePkcs8 followed by a BIT
	/// STRING of the encoded point.
	/// </summary>
	public override string SavePublicPkcs8(Upper upper)
	{
		if (pub is null)
			throw new FailException(CompletionCode.FAIL);

        var vector2 = new Asn1EncodableVector();
        {
            var vector3 = new Asn1EncodableVector();
            {
                vector3.Add(new DerObjectIdentifier("1.2.840.10045.2.1"));
                vector3.Add(new DerObjectIdentifier(GetOid(curveType)));
            }
            vector2.Add(new DerSequence(vector3));
            vector2.Add(new DerBitString(pub.Q.Normalize().GetEncoded()));
		}

		var seq = new DerSequence(vector2);
		return PublicKey.SavePublicPkcs8Common(seq.GetEncoded(), upper);
	}

	/// <summary>
	/// Public fields go in the order FromPuttyFile reads them; the private blob carries only D.
	/// </summary>
	public override void SavePutty(WorkBuffer privateBlob, WorkBuffer publicBlob)
	{
		if (pub is null || pri is null)
			throw new FailException(CompletionCode.FAIL);

		publicBlob.WriteSshString(TypeName);
		publicBlob.WriteSshString(NistName);
		publicBlob.WriteSshEcpoint(pub.Q);
		privateBlob.WriteSshMpint(pri.D);
	}

	/// <summary>
	/// Digests data with the curve hash, signs it, and writes an SSH string holding the signature
	/// name and an inner string of r and s as mpints. pri is not checked here, and the work runs
	/// synchronously.
	/// </summary>
	public override Task SignAsync(WorkBuffer output, ReadOnlyMemory<byte> data, Upper upper)
	{
		var hashArray = hash.Compute(data.Span);
		var signer = new ECDsaSigner();
		signer.Init(true, pri);
		var result = signer.GenerateSignature(hashArray);

		var mark = output.StartString();
		output.WriteSshString(SignatureName);
		var hmark = output.StartString();
		output.WriteSshMpint(result[0]);
		output.WriteSshMpint(result[1]);
		output.CompleteString(hmark);
		output.CompleteString(mark);

		return Task.CompletedTask;
	}

	/// <summary>
	/// signature must be the inner blob of two mpints, r then s, read from offset 0, not the outer
	/// name-prefixed form SignAsync writes.
	/// </summary>
	public override bool Verify(Span<byte> signature, Span<byte> data)
	{
		var hashArray = hash.Compute(data);
		var i = 0;
		var r = signature.ReadSshMpint(ref i);
		var s = signature.ReadSshMpint(ref i);

		var signer = new ECDsaSigner();
		signer.Init(false, pub);
		return signer.VerifySignature(hashArray, r, s);
	}

	/// <summary>
	/// Declaration order matters: P256 is the default value an unset curveType takes.
	/// </summary>
	public enum Curve
	{
		P256,
		P384,
		P521
	}
}
