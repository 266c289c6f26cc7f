using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using BigInteger = System.Numerics.BigInteger;

namespace Daldevel.Protocols.Core;

// bcrypt_pbkdf of OpenBSD, the key derivation of encrypted OpenSSH key files: PBKDF2-like rounds of bcrypt_hash,
// a Blowfish ECB over "OxychromaticBlowfishSwatDynamite" keyed by an expensive salted schedule.
internal static class BcryptPbkdf
{
    private const int HASH_SIZE = 32;

    // Blowfish's initial P-array and S-boxes: the first 1042 words of the hexadecimal fraction of pi.
    private static readonly Lazy<uint[]> piWords = new(ComputePiWords);

    public static byte[] Derive(byte[] password, byte[] salt, int keyLength, int rounds)
    {
        var key = new byte[keyLength];
        var stride = (keyLength + HASH_SIZE - 1) / HASH_SIZE;
        var amount = (keyLength + stride - 1) / stride;
        var sha2Pass = SHA512.HashData(password);
        var countSalt = new byte[salt.Length + 4];
        salt.CopyTo(countSalt, 0);

        for (var count = 1; count <= stride; count++)
        {
            BinaryPrimitives.WriteInt32BigEndian(countSalt.AsSpan(salt.Length), count);
            var tmp = Hash(sha2Pass, SHA512.HashData(countSalt));
            var output = (byte[])tmp.Clone();

            for (var i = 1; i < rounds; i++)
            {
                tmp = Hash(sha2Pass, SHA512.HashData(tmp));
                for (var j = 0; j < output.Length; j++)
                    output[j] ^= tmp[j];
            }

            for (var i = 0; i < amount; i++)
            {
                var dest = i * stride + (count - 1);
                if (dest >= keyLength)
                    break;
                key[dest] = output[i];
            }
        }

        return key;
    }

    private static byte[] Hash(byte[] sha2Pass, byte[] sha2Salt)
    {
        var words = piWords.Value;
        var p = words[..18];
        var s = words[18..];

        Expand(p, s, sha2Salt, sha2Pass);
        for (var i = 0; i < 64; i++)
        {
            Expand(p, s, null, sha2Salt);
            Expand(p, s, null, sha2Pass);
        }

        var magic = Encoding.ASCII.GetBytes("OxychromaticBlowfishSwatDynamite");
        var data = new uint[8];
        for (var i = 0; i < 8; i++)
            data[i] = BinaryPrimitives.ReadUInt32BigEndian(magic.AsSpan(i * 4));

        for (var i = 0; i < 64; i++)
        {
            for (var j = 0; j < 8; j += 2)
                Encipher(p, s, ref data[j], ref data[j + 1]);
        }

        var result = new byte[HASH_SIZE];
        for (var i = 0; i < 8; i++)
            BinaryPrimitives.WriteUInt32LittleEndian(result.AsSpan(i * 4), data[i]);
        return result;
    }

    // Blowfish_expandstate (with data) and Blowfish_expand0state (data null).
    private static void Expand(uint[] p, uint[] s, byte[]? data, byte[] key)
    {
        var k = 0;
        for (var i = 0; i < 18; i++)
            p[i] ^= StreamToWord(key, ref k);

        uint left = 0, right = 0;
        var d = 0;
        for (var i = 0; i < p.Length + s.Length; i += 2)
        {
            if (data != null)
            {
                left ^= StreamToWord(data, ref d);
                right ^= StreamToWord(data, ref d);
            }

            Encipher(p, s, ref left, ref right);
            var table = i < 18 ? p : s;
            var index = i < 18 ? i : i - 18;
            table[index] = left;
            table[index + 1] = right;
        }
    }

    private static uint StreamToWord(byte[] data, ref int j)
    {
        uint word = 0;
        for (var i = 0; i < 4; i++, j = (j + 1) % data.Length)
            word = (word << 8) | data[j];
        return word;
    }

    private static void Encipher(uint[] p, uint[] s, ref uint left, ref uint right)
    {
        var l = left ^ p[0];
        var r = right;
        for (var i = 1; i <= 16; i += 2)
        {
            r ^= F(s, l) ^ p[i];
            l ^= F(s, r) ^ p[i + 1];
        }

        left = r ^ p[17];
        right = l;
    }

    private static uint F(uint[] s, uint x) =>
        ((s[x >> 24] + s[256 + ((x >> 16) & 0xff)]) ^ s[512 + ((x >> 8) & 0xff)]) + s[768 + (x & 0xff)];

    // pi = 16 atan(1/5) - 4 atan(1/239) (Machin), in fixed point with guard bits.
    private static uint[] ComputePiWords()
    {
        const int count = 18 + 4 * 256;
        var bits = count * 32 + 64;
        var one = BigInteger.One << bits;

        static BigInteger Atan(BigInteger one, int x)
        {
            BigInteger sum = 0, term = one / x, x2 = x * x;
            for (var n = 1; term != 0; n += 2, term /= x2)
                sum += (n % 4 == 1 ? term : -term) / n;
            return sum;
        }

        var pi = 16 * Atan(one, 5) - 4 * Atan(one, 239);
        var fraction = (pi - 3 * one) >> 64;
        var words = new uint[count];
        for (var i = count - 1; i >= 0; i--, fraction >>= 32)
            words[i] = (uint)(fraction & uint.MaxValue);
        return words;
    }
}
