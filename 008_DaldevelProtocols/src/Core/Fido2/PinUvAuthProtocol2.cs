/*
 * Runs the platform side of a P-256 key exchange with a security key. Each instance makes one
 * ephemeral key pair in its constructor and offers the public half as a COSE map.
 * EstablishSharedSecret takes the authenticator's COSE key, runs ECDH and HKDF-SHA-256, and stores
 * a 32-byte AES key. Only after that can Encrypt and Decrypt run; they use AES-256-CBC without
 * padding and put a 16-byte IV in front of the data. HashPin is static and needs no key.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;

namespace Daldevel.Protocols.Core.Fido2;

public class PinUvAuthProtocol2
{
    /// <summary>
    /// Fixed for the life of the instance, so calling EstablishSharedSecret again reuses this key
    /// and only replaces _aesKey.
    /// </summary>
    private readonly ECPrivateKeyParameters _privateKey;
    private readonly ECPublicKeyParameters _publicKey;
    /// <summary>
    /// Null until EstablishSharedSecret stores the HKDF output; both cipher methods throw
    /// InvalidOperationException while it is null.
    /// </summary>
    private byte[] _aesKey;

    public PinUvAuthProtocol2()
    {
        var p256 = SecNamedCurves.GetByName("secp256r1");
        var domainParams = new ECDomainParameters(p256.Curve, p256.G, p256.N, p256.H);
        var gen = new ECKeyPairGenerator();
        gen.Init(new ECKeyGenerationParameters(domainParams, new SecureRandom()));

        var keyPair = gen.GenerateKeyPair();
        _privateKey = (ECPrivateKeyParameters)keyPair.Private;
        _publicKey = (ECPublicKeyParameters)keyPair.Public;
    }

    public byte[] Decrypt(byte[] ciphertext)
    {
        if (_aesKey == null)
        {
            throw new InvalidOperationException("Shared secret not established");
        }

        using var aes = Aes.Create();
        aes.Key = _aesKey;
        aes.Mode = CipherMode.CBC;
        // With no padding, the part after the IV must be whole 16-byte blocks; for example, 48
        // bytes in gives 32 bytes out, and any other length makes TransformFinalBlock throw.
        aes.Padding = PaddingMode.None;

        var iv = new byte[16];
        // The first 16 bytes are the IV, which is the layout Encrypt writes; input shorter than 16
        // bytes makes this copy throw.
        Buffer.BlockCopy(ciphertext, 0, iv, 0, 16);
        aes.IV = iv;

        var data = new byte[ciphertext.Length - 16];
        Buffer.BlockCopy(ciphertext, 16, data, 0, data.Length);

        using var decryptor = aes.CreateDecryptor();
        return decryptor.TransformFinalBlock(data, 0, data.Length);
    }

    public byte[] Encrypt(byte[] plaintext)
    {
        if (_aesKey == null)
        {
            throw new InvalidOperationException("Shared secret not established");
        }

        using var aes = Aes.Create();
        aes.Key = _aesKey;
        var iv = new byte[16];
        // A fresh random IV per call means the same plaintext encrypts differently each time.
        // Plaintext must also be whole blocks, so 16 bytes in gives a 32-byte result: 16 bytes of
        // IV plus 16 of ciphertext.
        RandomNumberGenerator.Fill(iv);
        aes.IV = iv;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.None;

        using var encryptor = aes.CreateEncryptor();
        var ciphertext = encryptor.TransformFinalBlock(plaintext, 0, plaintext.Length);

        var result = new byte[iv.Length + ciphertext.Length];

        iv.AsSpan().CopyTo(result);
        ciphertext.AsSpan().CopyTo(result.AsSpan(iv.Length));
        return result;
    }

    public void EstablishSharedSecret(Dictionary<int, object> authenticatorPublicKey)
    {
        // A missing COSE label throws KeyNotFoundException, and a value that is not a byte[]
        // throws InvalidCastException.
        byte[] x = (byte[])authenticatorPublicKey[-2]; // X coordinate
        byte[] y = (byte[])authenticatorPublicKey[-3]; // Y coordinate

        var ecParams = SecNamedCurves.GetByName("secp256r1");
        var domainParams = new ECDomainParameters(ecParams.Curve, ecParams.G, ecParams.N, ecParams.H);

        var point = ecParams.Curve.CreatePoint(new Org.BouncyCastle.Math.BigInteger(1, x), new Org.BouncyCastle.Math.BigInteger(1, y));
        var publicKey = new ECPublicKeyParameters(point, domainParams);

        var agreement = new ECDHBasicAgreement();
        agreement.Init(_privateKey);
        // The agreement yields the x-coordinate of the shared point, taken as 32 unsigned big-endian
        // bytes (leading zeros kept) to serve as the HKDF key material.
        var sharedSecret = Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, agreement.CalculateAgreement(publicKey));

        var hkdf = new HkdfBytesGenerator(new Org.BouncyCastle.Crypto.Digests.Sha256Digest());
        // The salt is 32 zero bytes and the info string fixes the key's purpose; the authenticator
        // must derive with the same inputs or the two AES keys will not match.
        byte[] salt = new byte[32];
        hkdf.Init(new HkdfParameters(sharedSecret, salt, Encoding.ASCII.GetBytes("CTAP2 AES key")));
        _aesKey = new byte[32];
        hkdf.GenerateBytes(_aesKey, 0, _aesKey.Length);
    }

    /// <summary>
    /// Returns this platform's public key in COSE format for the authenticatorClientPIN command
    /// </summary>
    /// <returns>A Dictionary mapping COSE key parameters to their values</returns>
    public Dictionary<int, object> GetPublicKeyCose()
    {
        // Extract X and Y coordinates from the public key point
        var publicKeyPoint = _publicKey.Q.Normalize();
        // Normalize gives affine coordinates, and GetEncoded pads each coordinate to the 32-byte
        // field size used for the COSE x and y values.
        var xBytes = publicKeyPoint.XCoord.GetEncoded();
        var yBytes = publicKeyPoint.YCoord.GetEncoded();

        // Construct the COSE key structure
        // 1 (kty) = 2 (EC2)
        // 3 (alg) = -25 (ECDH-ES + HKDF-256)
        // -1 (crv) = 1 (P-256)
        // -2 (x) = X coordinate
        // -3 (y) = Y coordinate
        return new Dictionary<int, object>
        {
            { 1, 2 },     // kty: EC2
            { 3, -25 },   // alg: ECDH-ES + HKDF-256
            { -1, 1 },    // crv: P-256
            { -2, xBytes },
            { -3, yBytes }
        };
    }

    /// <summary>
    /// Computes the leftmost 16 bytes of the SHA-256 hash of the PIN, as per CTAP 2.1 spec.
    /// </summary>
    public static byte[] HashPin(string pin)
    {
        // The PIN is hashed as UTF-8 bytes, and only bytes 0 to 15 of the 32-byte digest are kept.
        var pinHash = SHA256.HashData(Encoding.UTF8.GetBytes(pin));
        var pinHashEnc = new byte[16];
        pinHash.AsSpan(0, 16).CopyTo(pinHashEnc);
        return pinHashEnc;
    }
}
