using System.Text;

namespace Daldevel.Protocols.Core;

/// <summary>
/// Object identifier (OID) values based on https://docs.microsoft.com/en-us/windows/win32/adschema/Syntax.html?IsOid=true
/// </summary>
internal static class Oid
{
    // EC
    public const string NISTP_256 = "1.2.840.10045.3.1.7";
    public const string NISTP_384 = "1.3.132.0.34";
    public const string NISTP_521 = "1.3.132.0.35";
    
    // RSA
    public const string RSA = "1.2.840.113549.1.1.1";
    // EC
    public const string ECDSA = "1.2.840.10045.2.1";

    // DSA
    public const string DSA = "1.2.840.10040.4.1";

    // DES - PBES1
    // DES CBC (CBC = Cipher Block Chaining)
    // IV = 8 byte + 8 byte password salt
    public const string PBE_MD5_DES_CBC = "1.2.840.113549.1.5.3";

    // RSA RC2/64 CBC (CBC = Cipher Block Chaining)
    // IV = 8 byte + 8 byte password salt
    public const string PBE_SHA1_RC2_64 = "1.2.840.113549.1.5.11";
    public const string PBE_MD5_RC2_64 = "1.2.840.113549.1.5.6";

    // DES CBC (CBC = Cipher Block Chaining)
    // IV = 8 byte + 8 byte password salt
    public const string PBE_SHA1_DES = "1.2.840.113549.1.5.10";

    // PBES2
    public const string PBE_SHA1_RC4_128 = "1.2.840.113549.1.12.1.1";
    public const string PBE_SHA1_RC4_40 = "1.2.840.113549.1.12.1.2";
    public const string PBE_SHA1_3DES = "1.2.840.113549.1.12.1.3";
    public const string PBE_SHA1_2DES = "1.2.840.113549.1.12.1.4";
    public const string PBE_SHA1_RC2_128 = "1.2.840.113549.1.12.1.5";
    public const string PBE_SHA1_RC2_40 = "1.2.840.113549.1.12.1.6";
    public const string PBE_PKCS5_V2 = "1.2.840.113549.1.5.13";

    public static string NistName(string oid)
    {
        return oid switch
        {
            NISTP_256 => "nistp256",
            NISTP_384 => "nistp384",
            NISTP_521 => "nistp521",
            _ => string.Empty,
        };
    }
    
    public static string ToString(byte[] oidBytes)
    {
        if (oidBytes == null || oidBytes.Length < 2)
        {
            return string.Empty;
        }

        var oid = new StringBuilder();
        var x = oidBytes[0]/40;
        var y = oidBytes[0]%40;

        oid.Append($"{x}.{y}");
        var value = 0;

        for (var i = 1; i < oidBytes.Length; i++)
        {
            var c = oidBytes[i];

            if ((c & 0x80) == 0)
            {
                value = value << 7 | c;
                oid.Append($".{value}");
                value = 0;
            }
            else
            {
                value = value << 7 | (c & 127);
            }
        }

        return oid.ToString();
    }
}
