namespace Daldevel.Protocols;

public enum SshKeyType
{
    UNKNOWN,
    RSA,
    DSA,
    ECDSA,
    ED25519
}

// The values are those of KeyConverter.FileFormat.
public enum SshKeyFormat
{
    UNKNOWN = -1,
    PUTTY = 0,
    OPEN_SSH = 1,
    PKCS1_PEM = 2,
    PKCS8_PEM = 3,
    PUBLIC = 4,
    PUBLIC_OPEN_SSH = 5,
    PUBLIC_PKCS1_PEM = 7,
    PUBLIC_PKCS8_PEM = 8,
    CERTIFICATE = 9
}

public enum SshFingerprintType
{
    MD5,
    SHA1,
    SHA256
}

// The DEK-Info cipher of an encrypted PKCS#1 PEM key.
public enum SshPkcs1Encryption
{
    AES_128_CBC,
    AES_256_CBC,
    DES_EDE3_CBC
}

// The scheme of an encrypted PKCS#8 key: PBES1 (MD5 or SHA1 with DES), or PBES2 (PBKDF2 with AES-256-CBC).
public enum SshPkcs8Encryption
{
    MD5_DES,
    SHA1_DES,
    PBES2_AES_256_CBC
}
