using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace Daldevel.Protocols.Core;

// A key of SSH: its public blob, signatures, and the key files. The statics read and write the files (OpenSSH,
// PuTTY, PKCS#1 and PKCS#8 PEM, RFC 4716 and one-line public keys); each key type writes its own part of them.
internal abstract class PublicKey
{
    public enum Provider
    {
        LOCAL,
        AGENT,
        PKCS11,
        MEMORY = LOCAL
    }

    private const string OPENSSH_MAGIC = "openssh-key-v1\0";
    private const string PUTTY_HEADER = "PuTTY-User-Key-File-";

    public abstract string AlgoName { get; }
    public abstract string AlgoSignatureName { get; }
    internal abstract PublicKey BaseKey { get; }
    public abstract Certificate Cert { get; }
    public virtual string Comment { get; set; } = string.Empty;
    public abstract bool IsCert { get; }
    public abstract bool IsSha1 { get; }
    public abstract bool IsSha256 { get; }
    public abstract bool IsSha512 { get; }
    public abstract string NistName { get; }
    public abstract Provider ProviderType { get; }
    public abstract string SignatureName { get; }
    public abstract SshKeyType Type { get; }
    public abstract string TypeName { get; }

    // The private key as SSH_AGENTC_ADD_IDENTITY sends it: the type, then the key's own fields.
    public virtual void AppendIdentityBlob(WorkBuffer buffer) => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);

    // The public blob as an SSH string (with its length).
    public abstract void AppendPublicBlob(WorkBuffer buffer);

    public abstract void GetAlgo(out string algo, out int bitcount, out SshKeyType type);

    protected abstract bool IsEqualTo(PublicKey other);

    public abstract void MakeSha1();
    public abstract void MakeSha256();
    public abstract void MakeSha512();

    // The private fields of an OpenSSH key file, after the key type.
    public virtual void SaveOpenSsh(WorkBuffer privateBlob) => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);

    public virtual string SavePkcs1(string password, SshPkcs1Encryption encryptionType, Upper upper) =>
        throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);

    public virtual string SavePkcs8(string password, SshPkcs8Encryption encryptionType, int rounds, Upper upper) =>
        throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);

    public virtual string SavePublicPkcs8(Upper upper) => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);

    // The public blob (with the type) and the private blob of a PuTTY key file.
    public virtual void SavePutty(WorkBuffer privateBlob, WorkBuffer publicBlob) => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);

    public abstract Task SignAsync(WorkBuffer output, ReadOnlyMemory<byte> data, Upper upper);

    public abstract bool Verify(Span<byte> signature, Span<byte> data);

    #region Keys and blobs

    public static bool AreEquals(PublicKey? a, PublicKey? b)
    {
        if (a == null || b == null)
            return false;

        return a.BaseKey.IsEqualTo(b.BaseKey);
    }

    // The base64 public blob; isWithoutCert gives the blob of the key that a certificate holds.
    public static string Base64Blob(PublicKey key, bool isWithoutCert)
    {
        if (isWithoutCert)
            key = WithoutCert(key);

        var buffer = new WorkBuffer(100);
        key.AppendPublicBlob(buffer);
        return Convert.ToBase64String(buffer.AsSpan(4));
    }

    public static PublicKey From(PublicKey key, Certificate cert)
    {
        PublicKey certKey = key switch
        {
            RsaKey rsa => new RsaCert(rsa, cert),
            DsaKey dsa => new DsaCert(dsa, cert),
            EcdsaKey ecdsa => new EcdsaCert(ecdsa, cert),
            Ed25519Key ed25519 => new Ed25519Cert(ed25519, cert),
            _ => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED)
        };
        certKey.Comment = key.Comment;
        return certKey;
    }

    private static PublicKey WithoutCert(PublicKey key) => key switch
    {
        RsaCert rsa => new RsaKey(rsa),
        DsaCert dsa => new DsaKey(dsa),
        EcdsaCert ecdsa => EcdsaKey.From(ecdsa),
        Ed25519Cert ed25519 => new Ed25519Key(ed25519),
        _ => key
    };

    public static PublicKey PublicFromBlob(ReadOnlySpan<byte> blob, Upper upper)
    {
        var data = blob.ToArray().AsSpan();
        var i = 0;
        var type = data.ReadSshUtf8String(ref i);

        PublicKey key = type switch
        {
            "ssh-rsa" => RsaKey.FromBlob(data, ref i),
            "ssh-dss" => DsaKey.FromBlob(data, ref i),
            "ecdsa-sha2-nistp256" or "ecdsa-sha2-nistp384" or "ecdsa-sha2-nistp521" => EcdsaKey.FromBlob(data, ref i),
            "ssh-ed25519" => Ed25519Key.FromBlob(data, ref i),
            "ssh-rsa-cert-v01@openssh.com" => RsaCert.FromBlob(data, ref i, upper),
            "ssh-dss-cert-v01@openssh.com" => DsaCert.FromBlob(data, ref i, upper),
            "ecdsa-sha2-nistp256-cert-v01@openssh.com" or "ecdsa-sha2-nistp384-cert-v01@openssh.com"
                or "ecdsa-sha2-nistp521-cert-v01@openssh.com" => EcdsaCert.FromBlob(data, ref i, upper),
            "ssh-ed25519-cert-v01@openssh.com" => Ed25519Cert.FromBlob(data, ref i, upper),
            "sk-ecdsa-sha2-nistp256@openssh.com" => SkEcdsaKey.FromBlob(data, ref i),
            "sk-ssh-ed25519@openssh.com" => SkEd25519Key.FromBlob(data, ref i),
            _ => null!
        };

        if (key == null)
        {
            upper.LogMessage("Unknown key type: " + type);
            throw new FailException(CompletionCode.FAIL_FILE_TYPE_UNKNOWN);
        }

        return key;
    }

    // The key of an X.509 certificate; with a host, only when the system trusts the certificate for that host.
    public static PublicKey? PublicFromDer(ReadOnlySpan<byte> der, string? host, Upper upper)
    {
        using var certificate = X509CertificateLoader.LoadCertificate(der);

        if (host != null)
        {
            using var chain = new X509Chain();
            if (!chain.Build(certificate) || !certificate.MatchesHostname(host))
            {
                upper.LogMessage("The server certificate is not trusted for " + host);
                return null;
            }
        }

        try
        {
            return FromPublicInfo(SubjectPublicKeyInfo.GetInstance(certificate.PublicKey.ExportSubjectPublicKeyInfo()));
        }
        catch (FailException)
        {
            upper.LogMessage("Unsupported certificate key: " + certificate.PublicKey.Oid.FriendlyName);
            return null;
        }
    }

    private static PublicKey FromPublicInfo(SubjectPublicKeyInfo info)
    {
        if (info.Algorithm.Algorithm.Id == Oid.ECDSA)
        {
            var nistName = Oid.NistName(DerObjectIdentifier.GetInstance(info.Algorithm.Parameters).Id);
            return EcdsaKey.FromPkcs8(info.PublicKey.GetOctets(), nistName);
        }

        return PublicKeyFactory.CreateKey(info) switch
        {
            RsaKeyParameters rsa => new RsaKey(rsa, null),
            DsaPublicKeyParameters dsa => new DsaKey(dsa, null),
            Ed25519PublicKeyParameters ed25519 => new Ed25519Key(ed25519, null),
            _ => throw new FailException(CompletionCode.FAIL_FILE_TYPE_UNKNOWN)
        };
    }

    private static PublicKey FromPrivateInfo(PrivateKeyInfo info, Upper upper)
    {
        var algorithm = info.PrivateKeyAlgorithm;

        if (algorithm.Algorithm.Id == Oid.ECDSA)
        {
            var nistName = Oid.NistName(DerObjectIdentifier.GetInstance(algorithm.Parameters).Id);
            return EcdsaKey.FromPrivatePkcs8(info.PrivateKeyData.GetOctets(), nistName, upper);
        }

        return PrivateKeyFactory.CreateKey(info) switch
        {
            RsaPrivateCrtKeyParameters rsa => new RsaKey(new RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent), rsa),
            DsaPrivateKeyParameters dsa => new DsaKey(
                new DsaPublicKeyParameters(dsa.Parameters.G.ModPow(dsa.X, dsa.Parameters.P), dsa.Parameters), dsa),
            Ed25519PrivateKeyParameters ed25519 => new Ed25519Key(ed25519.GeneratePublicKey(), ed25519),
            _ => throw new FailException(CompletionCode.FAIL_FILE_TYPE_UNKNOWN)
        };
    }

    #endregion

    #region Reading files

    public static SshKeyFormat GetFileTypeFromText(string text)
    {
        text = text.TrimStart();

        if (text.StartsWith(PUTTY_HEADER))
            return SshKeyFormat.PUTTY;
        if (text.StartsWith("---- BEGIN SSH2 PUBLIC KEY ----"))
            return SshKeyFormat.PUBLIC;

        switch (PemLabel(text))
        {
            case "OPENSSH PRIVATE KEY":
                return SshKeyFormat.OPEN_SSH;
            case "RSA PRIVATE KEY":
            case "DSA PRIVATE KEY":
            case "EC PRIVATE KEY":
                return SshKeyFormat.PKCS1_PEM;
            case "PRIVATE KEY":
            case "ENCRYPTED PRIVATE KEY":
                return SshKeyFormat.PKCS8_PEM;
            case "RSA PUBLIC KEY":
                return SshKeyFormat.PUBLIC_PKCS1_PEM;
            case "PUBLIC KEY":
                return SshKeyFormat.PUBLIC_PKCS8_PEM;
        }

        var type = text.Split([' ', '\t', '\r', '\n'], 2)[0];
        if (type.EndsWith("-cert-v01@openssh.com"))
            return SshKeyFormat.CERTIFICATE;
        if (type.StartsWith("ssh-") || type.StartsWith("ecdsa-") || type.StartsWith("sk-"))
            return SshKeyFormat.PUBLIC_OPEN_SSH;

        return SshKeyFormat.UNKNOWN;
    }

    // The key of a private key file; null when the file is encrypted and the password is missing or wrong.
    // isPublicOnly reads only the public key where the file holds it in clear.
    public static PublicKey? ParsePrivate(string text, string? password, Upper upper, bool isPublicOnly = false)
    {
        var format = GetFileTypeFromText(text);

        try
        {
            switch (format)
            {
                case SshKeyFormat.OPEN_SSH:
                    return ParseOpenSsh(Pem(text, out _), password, isPublicOnly, upper);
                case SshKeyFormat.PUTTY:
                    return ParsePutty(text, password, isPublicOnly, upper);
                case SshKeyFormat.PKCS1_PEM:
                    return ParsePkcs1(text, password, upper);
                case SshKeyFormat.PKCS8_PEM:
                    return ParsePkcs8(text, password, upper);
            }
        }
        catch (Exception e) when (e is not FailException || e.HResult == (int)CompletionCode.FAIL_PROTOCOL_ERROR)
        {
            upper.LogMessage("Invalid key file: " + e.Message);
            throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
        }

        upper.LogMessage("Unknown private key format");
        throw new FailException(CompletionCode.FAIL_FILE_TYPE_UNKNOWN);
    }

    public static PublicKey ParsePublic(string text, Upper upper)
    {
        try
        {
            switch (GetFileTypeFromText(text))
            {
                case SshKeyFormat.PUBLIC_OPEN_SSH:
                case SshKeyFormat.CERTIFICATE:
                {
                    var parts = text.Trim().Split([' ', '\t'], 3, StringSplitOptions.RemoveEmptyEntries);
                    var key = PublicFromBlob(Convert.FromBase64String(parts[1]), upper);
                    key.Comment = parts.Length > 2 ? parts[2].Trim() : string.Empty;
                    return key;
                }
                case SshKeyFormat.PUBLIC:
                    return ParseRfc4716(text, upper);
                case SshKeyFormat.PUBLIC_PKCS1_PEM:
                {
                    var rsa = RsaPublicKeyStructure.GetInstance(Pem(text, out _));
                    return new RsaKey(new RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent), null);
                }
                case SshKeyFormat.PUBLIC_PKCS8_PEM:
                    return FromPublicInfo(SubjectPublicKeyInfo.GetInstance(Pem(text, out _)));
            }
        }
        catch (Exception e) when (e is not FailException)
        {
            upper.LogMessage("Invalid public key: " + e.Message);
            throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
        }

        upper.LogMessage("Unknown public key format");
        throw new FailException(CompletionCode.FAIL_FILE_TYPE_UNKNOWN);
    }

    private static PublicKey ParseRfc4716(string text, Upper upper)
    {
        var lines = text.Replace("\r", "").Split('\n');
        var comment = string.Empty;
        var base64 = new StringBuilder();
        var i = 1;

        for (; i < lines.Length && lines[i].Contains(':'); i++)
        {
            var header = lines[i];
            while (header.EndsWith('\\') && i + 1 < lines.Length)
                header = header[..^1] + lines[++i];

            var colon = header.IndexOf(':');
            if (header[..colon].Trim().Equals("Comment", StringComparison.OrdinalIgnoreCase))
                comment = header[(colon + 1)..].Trim().Trim('"');
        }

        for (; i < lines.Length && !lines[i].StartsWith("---- END"); i++)
            base64.Append(lines[i].Trim());

        var key = PublicFromBlob(Convert.FromBase64String(base64.ToString()), upper);
        key.Comment = comment;
        return key;
    }

    private static PublicKey? ParseOpenSsh(byte[] file, string? password, bool isPublicOnly, Upper upper)
    {
        if (file.Length < OPENSSH_MAGIC.Length || Encoding.ASCII.GetString(file, 0, OPENSSH_MAGIC.Length) != OPENSSH_MAGIC)
            throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);

        var data = file.AsSpan();
        var i = OPENSSH_MAGIC.Length;
        var cipherName = data.ReadSshUtf8String(ref i);
        var kdfName = data.ReadSshUtf8String(ref i);
        var kdfOptions = data.ReadSshString(ref i);
        var keyCount = data.ReadSshInt32(ref i);
        if (keyCount != 1)
        {
            upper.LogMessage($"Unsupported key count in OpenSSH file: {keyCount}");
            throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
        }

        var publicBlob = data.ReadSshString(ref i);
        if (isPublicOnly)
            return PublicFromBlob(publicBlob, upper);

        var privateBlob = data.ReadSshString(ref i).ToArray().AsSpan();

        if (cipherName != "none")
        {
            if (string.IsNullOrEmpty(password))
                return null;
            if (kdfName != "bcrypt")
            {
                upper.LogMessage("Unsupported key derivation: " + kdfName);
                throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);
            }

            var k = 0;
            var salt = kdfOptions.ReadSshString(ref k);
            var rounds = kdfOptions.ReadSshInt32(ref k);
            var cipher = OpenSshCipher(cipherName, false, Encoding.UTF8.GetBytes(password), salt.ToArray(), rounds);
            cipher.ProcessBytes(privateBlob, privateBlob);
        }

        var j = 0;
        if (privateBlob.ReadSshInt32(ref j) != privateBlob.ReadSshInt32(ref j))
            return null; // wrong password

        var type = privateBlob.ReadSshUtf8String(ref j);
        PublicKey key = type switch
        {
            "ssh-rsa" => RsaKey.FromOpenSshFile(privateBlob, ref j),
            "ssh-dss" => DsaKey.FromOpenSshFile(privateBlob, ref j),
            "ecdsa-sha2-nistp256" or "ecdsa-sha2-nistp384" or "ecdsa-sha2-nistp521" => EcdsaKey.FromOpenSshFile(privateBlob, ref j),
            "ssh-ed25519" => Ed25519Key.FromOpenSshFile(privateBlob, ref j),
            "sk-ecdsa-sha2-nistp256@openssh.com" => SkEcdsaKey.FromOpenSshFile(privateBlob, ref j),
            "sk-ssh-ed25519@openssh.com" => SkEd25519Key.FromOpenSshFile(privateBlob, ref j),
            _ => null!
        };

        if (key == null)
        {
            upper.LogMessage("Unsupported key type: " + type);
            throw new FailException(CompletionCode.FAIL_FILE_TYPE_UNKNOWN);
        }

        key.Comment = privateBlob.ReadSshUtf8String(ref j);
        return key;
    }

    // aes128/192/256-ctr and -cbc with bcrypt_pbkdf of the password: the ciphers of OpenSSH key files.
    private static IBufferedCipher OpenSshCipher(string cipherName, bool isEncrypt, byte[] password, byte[] salt, int rounds)
    {
        var keySize = cipherName switch
        {
            "aes128-ctr" or "aes128-cbc" => 16,
            "aes192-ctr" or "aes192-cbc" => 24,
            "aes256-ctr" or "aes256-cbc" => 32,
            _ => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, "Unsupported key cipher: " + cipherName)
        };

        var keyIv = BcryptPbkdf.Derive(password, salt, keySize + 16, rounds);
        var cipher = CipherUtilities.GetCipher(cipherName.EndsWith("ctr") ? "AES/CTR/NoPadding" : "AES/CBC/NoPadding");
        cipher.Init(isEncrypt, new ParametersWithIV(new KeyParameter(keyIv, 0, keySize), keyIv, keySize, 16));
        return cipher;
    }

    private static PublicKey? ParsePutty(string text, string? password, bool isPublicOnly, Upper upper)
    {
        var headers = new Dictionary<string, string>();
        var lines = text.Replace("\r", "").Split('\n');
        string? publicBase64 = null, privateBase64 = null;

        for (var i = 0; i < lines.Length; i++)
        {
            var colon = lines[i].IndexOf(": ");
            if (colon < 0)
                continue;

            var name = lines[i][..colon];
            var value = lines[i][(colon + 2)..];
            if (name is "Public-Lines" or "Private-Lines")
            {
                var count = int.Parse(value);
                var base64 = string.Concat(lines.Skip(i + 1).Take(count));
                i += count;
                if (name == "Public-Lines")
                    publicBase64 = base64;
                else
                    privateBase64 = base64;
            }
            else
            {
                headers[name] = value;
            }
        }

        var version = headers.Keys.FirstOrDefault(k => k.StartsWith(PUTTY_HEADER));
        if (version == null || publicBase64 == null || privateBase64 == null || (version != PUTTY_HEADER + "2" && version != PUTTY_HEADER + "3"))
        {
            upper.LogMessage("Unsupported PuTTY key file");
            throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
        }

        var isV3 = version.EndsWith('3');
        var algo = headers[version];
        var encryption = headers.GetValueOrDefault("Encryption", "none");
        var comment = headers.GetValueOrDefault("Comment", string.Empty);
        var publicBlob = Convert.FromBase64String(publicBase64);
        var privateBlob = Convert.FromBase64String(privateBase64);

        PublicKey key;
        if (isPublicOnly)
        {
            key = PublicFromBlob(publicBlob, upper);
            key.Comment = comment;
            return key;
        }

        var isEncrypted = encryption != "none";
        if (isEncrypted && encryption != "aes256-cbc")
        {
            upper.LogMessage("Unsupported PuTTY key encryption: " + encryption);
            throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);
        }

        if (isEncrypted && string.IsNullOrEmpty(password))
            return null;

        var keys = PuttyKeys(isV3, isEncrypted ? password! : string.Empty, isEncrypted, headers);
        if (isEncrypted)
            Aes256Cbc(false, keys.cipherKey, keys.iv, privateBlob);

        var mac = PuttyMac(isV3, keys.macKey, algo, encryption, comment, publicBlob, privateBlob);
        if (!Convert.ToHexString(mac).Equals(headers.GetValueOrDefault("Private-MAC", string.Empty), StringComparison.OrdinalIgnoreCase))
        {
            if (isEncrypted)
                return null; // wrong password

            upper.LogMessage("PuTTY key file MAC is wrong");
            throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
        }

        key = algo switch
        {
            "ssh-rsa" => RsaKey.FromPuttyFile(publicBlob, privateBlob),
            "ssh-dss" => DsaKey.FromPuttyFile(publicBlob, privateBlob),
            "ecdsa-sha2-nistp256" or "ecdsa-sha2-nistp384" or "ecdsa-sha2-nistp521" => EcdsaKey.FromPuttyFile(publicBlob, privateBlob, false),
            "ssh-ed25519" => Ed25519Key.FromPuttyFile(publicBlob, privateBlob),
            _ => throw new FailException(CompletionCode.FAIL_FILE_TYPE_UNKNOWN, "Unsupported key type: " + algo)
        };

        key.Comment = comment;
        return key;
    }

    // PPK v3: Argon2 gives the AES key, its IV and the MAC key; PPK v2: SHA-1 of the password.
    private static (byte[] cipherKey, byte[] iv, byte[] macKey) PuttyKeys(bool isV3, string password, bool isEncrypted, Dictionary<string, string> headers)
    {
        var passwordBytes = Encoding.UTF8.GetBytes(password);

        if (isV3)
        {
            if (!isEncrypted)
                return (new byte[32], new byte[16], Array.Empty<byte>());

            var type = headers["Key-Derivation"] switch
            {
                "Argon2d" => Argon2Parameters.Argon2d,
                "Argon2i" => Argon2Parameters.Argon2i,
                _ => Argon2Parameters.Argon2id
            };
            var parameters = new Argon2Parameters.Builder(type)
                .WithVersion(Argon2Parameters.Version13)
                .WithMemoryAsKB(int.Parse(headers["Argon2-Memory"]))
                .WithIterations(int.Parse(headers["Argon2-Passes"]))
                .WithParallelism(int.Parse(headers["Argon2-Parallelism"]))
                .WithSalt(Convert.FromHexString(headers["Argon2-Salt"]))
                .Build();
            var generator = new Argon2BytesGenerator();
            generator.Init(parameters);
            var output = new byte[80];
            generator.GenerateBytes(passwordBytes, output);
            return (output[..32], output[32..48], output[48..]);
        }

        var cipherKey = SHA1.HashData(new byte[] { 0, 0, 0, 0 }.Concat(passwordBytes).ToArray())
            .Concat(SHA1.HashData(new byte[] { 0, 0, 0, 1 }.Concat(passwordBytes).ToArray())).Take(32).ToArray();
        var macKey = SHA1.HashData(Encoding.ASCII.GetBytes("putty-private-key-file-mac-key").Concat(passwordBytes).ToArray());
        return (cipherKey, new byte[16], macKey);
    }

    private static byte[] PuttyMac(bool isV3, byte[] macKey, string algo, string encryption, string comment, byte[] publicBlob, byte[] privateBlob)
    {
        var buffer = new WorkBuffer(publicBlob.Length + privateBlob.Length + 100);
        buffer.WriteSshString(algo);
        buffer.WriteSshString(encryption);
        buffer.WriteSshString(comment);
        buffer.WriteSshString(publicBlob);
        buffer.WriteSshString(privateBlob);

        return isV3 ? HMACSHA256.HashData(macKey, buffer.Span) : HMACSHA1.HashData(macKey, buffer.Span);
    }

    private static void Aes256Cbc(bool isEncrypt, byte[] key, byte[] iv, byte[] data)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        var result = isEncrypt ? aes.EncryptCbc(data, iv, PaddingMode.None) : aes.DecryptCbc(data, iv, PaddingMode.None);
        result.CopyTo(data, 0);
    }

    private static PublicKey? ParsePkcs1(string text, string? password, Upper upper)
    {
        var der = Pem(text, out var headers);

        if (headers.TryGetValue("DEK-Info", out var dekInfo))
        {
            if (string.IsNullOrEmpty(password))
                return null;

            var parts = dekInfo.Split(',');
            var iv = Convert.FromHexString(parts[1].Trim());
            try
            {
                der = Pkcs1Cipher(parts[0].Trim(), false, password, iv, der);
                return FromPkcs1(text, der);
            }
            catch (Exception)
            {
                return null; // wrong password: the padding or the ASN.1 inside is wrong
            }
        }

        return FromPkcs1(text, der);
    }

    private static PublicKey FromPkcs1(string text, byte[] der) => PemLabel(text) switch
    {
        "RSA PRIVATE KEY" => RsaKey.FromPrivateAsn1(der),
        "DSA PRIVATE KEY" => DsaKey.FromPrivateAsn1(der),
        _ => EcdsaKey.FromPrivateAsn1(der)
    };

    // The DEK-Info ciphers; the key comes from the password and the first 8 bytes of the IV (OpenSSL's EVP_BytesToKey with MD5).
    private static byte[] Pkcs1Cipher(string name, bool isEncrypt, string password, byte[] iv, byte[] data)
    {
        SymmetricAlgorithm algorithm = name switch
        {
            "AES-128-CBC" or "AES-192-CBC" or "AES-256-CBC" => Aes.Create(),
            "DES-EDE3-CBC" => TripleDES.Create(),
            _ => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, "Unsupported PEM cipher: " + name)
        };
        using var _ = algorithm;

        var keySize = name switch { "AES-128-CBC" => 16, "AES-256-CBC" => 32, _ => 24 };
        var passwordBytes = Encoding.UTF8.GetBytes(password);
        var key = new List<byte>();
        var digest = Array.Empty<byte>();
        while (key.Count < keySize)
        {
            digest = MD5.HashData(digest.Concat(passwordBytes).Concat(iv.Take(8)).ToArray());
            key.AddRange(digest);
        }

        algorithm.Key = key.Take(keySize).ToArray();
        return isEncrypt ? algorithm.EncryptCbc(data, iv) : algorithm.DecryptCbc(data, iv);
    }

    private static PublicKey? ParsePkcs8(string text, string? password, Upper upper)
    {
        var der = Pem(text, out _);

        if (PemLabel(text) == "PRIVATE KEY")
            return FromPrivateInfo(PrivateKeyInfo.GetInstance(der), upper);

        if (string.IsNullOrEmpty(password))
            return null;

        PrivateKeyInfo info;
        try
        {
            info = PrivateKeyInfoFactory.CreatePrivateKeyInfo(password.ToCharArray(), EncryptedPrivateKeyInfo.GetInstance(der));
        }
        catch (Exception)
        {
            return null; // wrong password: the padding or the ASN.1 inside is wrong
        }

        return FromPrivateInfo(info, upper);
    }

    private static string PemLabel(string text)
    {
        text = text.TrimStart();
        if (!text.StartsWith("-----BEGIN "))
            return string.Empty;

        var end = text.IndexOf("-----", 11);
        return end < 0 ? string.Empty : text[11..end];
    }

    // The bytes of a PEM block and its headers ("Name: value" lines before the base64).
    private static byte[] Pem(string text, out Dictionary<string, string> headers)
    {
        headers = new Dictionary<string, string>();
        var base64 = new StringBuilder();
        var lines = text.Replace("\r", "").Split('\n').Select(l => l.Trim()).SkipWhile(l => !l.StartsWith("-----BEGIN ")).Skip(1);

        foreach (var line in lines)
        {
            if (line.StartsWith("-----END "))
                break;

            var colon = line.IndexOf(':');
            if (colon > 0)
                headers[line[..colon]] = line[(colon + 1)..].Trim();
            else
                base64.Append(line);
        }

        return Convert.FromBase64String(base64.ToString());
    }

    #endregion

    #region Writing files

    public static string SaveOpenSsh(string? password, int rounds, PublicKey key, Upper upper)
    {
        var isEncrypted = !string.IsNullOrEmpty(password);
        var blockSize = isEncrypted ? 16 : 8;
        var salt = RandomNumberGenerator.GetBytes(16);

        var privateBlob = new WorkBuffer(1000);
        var check = RandomNumberGenerator.GetInt32(int.MaxValue);
        privateBlob.WriteSshInt32(check);
        privateBlob.WriteSshInt32(check);
        privateBlob.WriteSshString(key.TypeName);
        key.SaveOpenSsh(privateBlob);
        privateBlob.WriteSshString(key.Comment);
        for (byte pad = 1; privateBlob.Size % blockSize != 0; pad++)
            privateBlob.AppendByte(pad);

        if (isEncrypted)
        {
            var cipher = OpenSshCipher("aes256-ctr", true, Encoding.UTF8.GetBytes(password!), salt, rounds);
            cipher.ProcessBytes(privateBlob.Span, privateBlob.Span);
        }

        var file = new WorkBuffer(privateBlob.Size + 500);
        file.AppendUtf8(OPENSSH_MAGIC);
        file.WriteSshString(isEncrypted ? "aes256-ctr" : "none");
        file.WriteSshString(isEncrypted ? "bcrypt" : "none");
        var kdfOptions = file.StartString();
        if (isEncrypted)
        {
            file.WriteSshString(salt);
            file.WriteSshInt32(rounds);
        }
        file.CompleteString(kdfOptions);
        file.WriteSshInt32(1);
        key.AppendPublicBlob(file);
        file.WriteSshString(privateBlob.Span);

        return MakePem("OPENSSH PRIVATE KEY", file.Span.ToArray(), null, 70);
    }

    public static string SavePrivatePutty(string? password, PublicKey key, Upper upper)
    {
        var isEncrypted = !string.IsNullOrEmpty(password);
        var encryption = isEncrypted ? "aes256-cbc" : "none";
        var publicBlob = new WorkBuffer(500);
        var privateBlob = new WorkBuffer(1000);
        key.SavePutty(privateBlob, publicBlob);

        if (isEncrypted)
        {
            var padding = SHA1.HashData(privateBlob.Span);
            var count = 16 - privateBlob.Size % 16;
            if (count < 16)
                privateBlob.Append(padding.AsSpan(0, count));
        }

        var headers = new Dictionary<string, string>();
        var text = new StringBuilder();
        text.Append($"{PUTTY_HEADER}3: {key.TypeName}\n");
        text.Append($"Encryption: {encryption}\n");
        text.Append($"Comment: {key.Comment}\n");
        AppendLines(text, "Public-Lines", Convert.ToBase64String(publicBlob.Span));

        if (isEncrypted)
        {
            headers["Key-Derivation"] = "Argon2id";
            headers["Argon2-Memory"] = "8192";
            headers["Argon2-Passes"] = "13";
            headers["Argon2-Parallelism"] = "1";
            headers["Argon2-Salt"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            foreach (var header in headers)
                text.Append($"{header.Key}: {header.Value}\n");
        }

        var keys = PuttyKeys(true, password ?? string.Empty, isEncrypted, headers);
        var privateBytes = privateBlob.Span.ToArray();
        var mac = PuttyMac(true, keys.macKey, key.TypeName, encryption, key.Comment, publicBlob.Span.ToArray(), privateBytes);
        if (isEncrypted)
            Aes256Cbc(true, keys.cipherKey, keys.iv, privateBytes);

        AppendLines(text, "Private-Lines", Convert.ToBase64String(privateBytes));
        text.Append($"Private-MAC: {Convert.ToHexString(mac).ToLowerInvariant()}\n");
        return text.ToString();
    }

    private static void AppendLines(StringBuilder text, string name, string base64)
    {
        var lines = base64.Chunk(64).Select(c => new string(c)).ToArray();
        text.Append($"{name}: {lines.Length}\n");
        foreach (var line in lines)
            text.Append(line).Append('\n');
    }

    // RFC 4716.
    public static string SavePublic(PublicKey key, Upper upper)
    {
        var text = new StringBuilder("---- BEGIN SSH2 PUBLIC KEY ----\n");
        text.Append($"Comment: \"{key.Comment}\"\n");
        foreach (var line in Base64Blob(key, false).Chunk(64))
            text.Append(line).Append('\n');
        text.Append("---- END SSH2 PUBLIC KEY ----\n");
        return text.ToString();
    }

    public static string SavePublicOpenSsh(PublicKey key, Upper upper)
    {
        var line = key.AlgoName + " " + Base64Blob(key, false);
        return (key.Comment.Length > 0 ? line + " " + key.Comment : line) + "\n";
    }

    public static string SavePublicBlob(PublicKey key, Upper upper) => Base64Blob(key, false);

    protected static string SavePkcs1Common(byte[] der, string type, string? password, SshPkcs1Encryption encryptionType, Upper upper)
    {
        if (string.IsNullOrEmpty(password))
            return MakePem(type + " PRIVATE KEY", der, null);

        var name = encryptionType switch
        {
            SshPkcs1Encryption.AES_256_CBC => "AES-256-CBC",
            SshPkcs1Encryption.DES_EDE3_CBC => "DES-EDE3-CBC",
            _ => "AES-128-CBC"
        };
        var iv = RandomNumberGenerator.GetBytes(encryptionType == SshPkcs1Encryption.DES_EDE3_CBC ? 8 : 16);
        var encrypted = Pkcs1Cipher(name, true, password, iv, der);

        return MakePem(type + " PRIVATE KEY", encrypted, $"Proc-Type: 4,ENCRYPTED\nDEK-Info: {name},{Convert.ToHexString(iv)}\n\n");
    }

    protected static string SavePkcs8Common(byte[] der, string? password, SshPkcs8Encryption encryptionType, int rounds, Upper upper)
    {
        if (string.IsNullOrEmpty(password))
            return MakePem("PRIVATE KEY", der, null);

        var info = PrivateKeyInfo.GetInstance(der);
        var salt = RandomNumberGenerator.GetBytes(encryptionType == SshPkcs8Encryption.PBES2_AES_256_CBC ? 16 : 8);
        var encrypted = encryptionType switch
        {
            SshPkcs8Encryption.PBES2_AES_256_CBC => EncryptedPrivateKeyInfoFactory.CreateEncryptedPrivateKeyInfo(
                NistObjectIdentifiers.IdAes256Cbc, PkcsObjectIdentifiers.IdHmacWithSha256, password.ToCharArray(), salt, rounds,
                new SecureRandom(), info),
            SshPkcs8Encryption.SHA1_DES => EncryptedPrivateKeyInfoFactory.CreateEncryptedPrivateKeyInfo(
                Oid.PBE_SHA1_DES, password.ToCharArray(), salt, rounds, info),
            _ => EncryptedPrivateKeyInfoFactory.CreateEncryptedPrivateKeyInfo(
                Oid.PBE_MD5_DES_CBC, password.ToCharArray(), salt, rounds, info)
        };

        return MakePem("ENCRYPTED PRIVATE KEY", encrypted.GetEncoded(), null);
    }

    protected static string SavePublicPkcs8Common(byte[] der, Upper upper) => MakePem("PUBLIC KEY", der, null);

    protected static string MakePem(string label, byte[] der, string? headers, int width = 64)
    {
        var text = new StringBuilder($"-----BEGIN {label}-----\n");
        text.Append(headers);
        foreach (var line in Convert.ToBase64String(der).Chunk(width))
            text.Append(line).Append('\n');
        text.Append($"-----END {label}-----\n");
        return text.ToString();
    }

    #endregion
}
