using System.Buffers.Binary;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;

namespace Daldevel.Protocols.Core;

// chacha20-poly1305@openssh.com: of the 64-byte key, the last 32 bytes crypt the packet length and the first 32 the
// packet, with the sequence number as nonce; the first block of the packet stream keys the Poly1305 tag over the
// crypted length and packet.
internal class ChachaCipher : Cipher
{
    private byte[] headerKey = Array.Empty<byte>();
    private byte[] mainKey = Array.Empty<byte>();
    private bool isEncryption;

    public override void SetKey(Span<byte> key, Span<byte> iv, bool isEncryption)
    {
        mainKey = key[..32].ToArray();
        headerKey = key[32..64].ToArray();
        this.isEncryption = isEncryption;
    }

    public override int GetPacketLength(uint sequenceNumber, Span<byte> data)
    {
        Span<byte> length = stackalloc byte[4];
        Crypt(headerKey, sequenceNumber, data[..4], length);
        return length.Unpack32(0);
    }

    public override void Compute(uint sequenceNumber, Span<byte> result, Span<byte> source, int aadSize, int cryptedSize)
    {
        var engine = new ChaChaEngine();
        engine.Init(true, new ParametersWithIV(new KeyParameter(mainKey), Nonce(sequenceNumber)));
        Span<byte> polyKey = stackalloc byte[64];
        engine.ProcessBytes(new byte[64], polyKey);
        var mac = new Poly1305();
        mac.Init(new KeyParameter(polyKey[..32]));
        Span<byte> tag = stackalloc byte[16];
        if (isEncryption)
        {
            Crypt(headerKey, sequenceNumber, source[..aadSize], result[..aadSize]);
            engine.ProcessBytes(source.Slice(aadSize, cryptedSize), result.Slice(aadSize, cryptedSize));
            mac.BlockUpdate(result[..(aadSize + cryptedSize)]);
            mac.DoFinal(result.Slice(aadSize + cryptedSize, AuthSize));
        }
        else
        {
            mac.BlockUpdate(source[..(aadSize + cryptedSize)]);
            mac.DoFinal(tag);
            if (!CryptographicOperations.FixedTimeEquals(tag, source.Slice(aadSize + cryptedSize, AuthSize)))
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR, "Poly1305 verification failed");
            Crypt(headerKey, sequenceNumber, source[..aadSize], result[..aadSize]);
            engine.ProcessBytes(source.Slice(aadSize, cryptedSize), result.Slice(aadSize, cryptedSize));
        }
    }

    private static byte[] Nonce(uint sequenceNumber)
    {
        var nonce = new byte[8];
        BinaryPrimitives.WriteUInt64BigEndian(nonce, sequenceNumber);
        return nonce;
    }

    private static void Crypt(byte[] key, uint sequenceNumber, ReadOnlySpan<byte> source, Span<byte> result)
    {
        var engine = new ChaChaEngine();
        engine.Init(true, new ParametersWithIV(new KeyParameter(key), Nonce(sequenceNumber)));
        engine.ProcessBytes(source, result);
    }
}
