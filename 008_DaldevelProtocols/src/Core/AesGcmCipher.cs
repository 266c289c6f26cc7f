using System.Buffers.Binary;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Daldevel.Protocols.Core;

// aes128-gcm@openssh.com and aes256-gcm@openssh.com: the packet length is sent in clear as the associated data,
// the nonce is the 12-byte IV whose last 8 bytes count the packets.
internal class AesGcmCipher : Cipher
{
    private readonly GcmBlockCipher cipher = new GcmBlockCipher(new AesEngine());
    private byte[] key = Array.Empty<byte>();
    private byte[] nonce = Array.Empty<byte>();
    private bool isEncryption;

    public override void SetKey(Span<byte> key, Span<byte> iv, bool isEncryption)
    {
        this.key = key.ToArray();
        this.nonce = iv.ToArray();
        this.isEncryption = isEncryption;
    }

    public override int GetPacketLength(uint sequenceNumber, Span<byte> data) => data.Unpack32(0);

    public override void Compute(uint sequenceNumber, Span<byte> result, Span<byte> source, int aadSize, int cryptedSize)
    {
        cipher.Init(isEncryption, new AeadParameters(new KeyParameter(key), AuthSize * 8, nonce, source[..aadSize].ToArray()));
        source[..aadSize].CopyTo(result);
        int inputSize = isEncryption ? cryptedSize : cryptedSize + AuthSize;
        try
        {
            int length = cipher.ProcessBytes(source.Slice(aadSize, inputSize), result[aadSize..]);
            cipher.DoFinal(result[(aadSize + length)..]);
        }
        catch (Org.BouncyCastle.Crypto.InvalidCipherTextException)
        {
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR, "GCM authentication failed");
        }
        var counter = nonce.AsSpan(4);
        BinaryPrimitives.WriteUInt64BigEndian(counter, BinaryPrimitives.ReadUInt64BigEndian(counter) + 1);
    }
}
