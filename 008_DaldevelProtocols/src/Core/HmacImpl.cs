/*
 * Implements the keyed MACs that protect SSH packets. A name table picks the algorithm and its
 * sizes, and HmacBase computes the standard HMAC construction over a packet sequence number
 * followed by the packet data. Callers get an instance from InitWithName, call SetKey, then call
 * Compute per packet. Each concrete subclass only supplies its hash and that hash's block size.
 */
namespace Daldevel.Protocols.Core;

internal class Hmac
{
    public int MacSize { get; private set; }

    public int KeySize { get; private set; }

    public bool IsEtm { get; private set; }

    public static Hmac InitWithName(string name)
    {
        foreach(var definition in definitions)
        {
            // Names match by exact ordinal comparison, and an unknown name falls through to the
            // exception.
            if (string.CompareOrdinal(definition.name, name) == 0)
            {
                Hmac result = definition.factory();
                result.MacSize = definition.macSize;
                result.KeySize = definition.keySize;
                result.IsEtm = definition.isEtm;
                return result;
            }
        }

        throw new FailException(CompletionCode.FAIL, $"No hmac matching {name}");
    }

    private record struct Definition(string name, Func<Hmac> factory, int macSize, int keySize, bool isEtm);

    /// <summary>
    /// macSize is the number of digest bytes kept and keySize is the key length. The -96 variants
    /// keep 12 bytes of a 16- or 20-byte digest, and the etm entries set IsEtm.
    /// </summary>
    private static readonly Definition[] definitions = [
        new("hmac-sha2-256-etm@openssh.com", () => { return new HmacSha256(); }, 32, 32, true),
        new("hmac-sha2-512-etm@openssh.com", () => { return new HmacSha512(); }, 64, 64, true),
        new("hmac-sha1-etm@openssh.com", () => { return new HmacSha1(); }, 20, 20, true),
        new("hmac-sha2-256", () => { return new HmacSha256(); }, 32, 32, false),
        new("hmac-sha2-512", () => { return new HmacSha512(); }, 64, 64, false),
        new("hmac-sha1", () => { return new HmacSha1(); }, 20, 20, false),
        new("hmac-sha1-96-etm@openssh.com", () => { return new HmacSha1(); }, 12, 20, true),
        new("hmac-md5-etm@openssh.com", () => { return new HmacMd5(); }, 16, 16, true),
        new("hmac-md5-96-etm@openssh.com", () => { return new HmacMd5(); }, 12, 16, true),
        new("hmac-sha1-96", () => { return new HmacSha1(); }, 12, 20, false),
        new("hmac-md5", () => { return new HmacMd5(); }, 16, 16, false),
        new("hmac-md5-96", () => { return new HmacMd5(); }, 12, 16, false),
    ];

    /// <summary>
    /// The base versions do nothing, so only HmacBase subclasses produce a MAC.
    /// </summary>
    public virtual void SetKey(Span<byte> key) { }

    public virtual void Compute(Span<byte> output, uint sequenceNumber, Span<byte> data) { }
}

internal abstract class HmacBase : Hmac
{
    protected abstract int GetHash(out Hash hash);

    private readonly Hash hash;

    private readonly byte[] innerPad;

    private readonly byte[] outerPad;

    private readonly byte[] sequenceBuffer = new byte[4];

    public HmacBase()
    {
        // GetHash runs from the base constructor, so overrides must not rely on fields of the
        // derived class.
        var size = GetHash(out hash);
        innerPad = new byte[size];
        outerPad = new byte[size];
    }

    public override void SetKey(Span<byte> key)
    {
        // Keys shorter than the digest are rejected. Keys longer than the block are hashed down
        // first, and shorter keys are zero-padded to the block length.
        if (key.Length < hash.Size) 
        {
            throw new FailException(CompletionCode.FAIL_INVALID_ARG, "Key is too short");
        }

        Array.Fill(innerPad, (byte)0);
        Array.Fill(outerPad, (byte)0);

        if (key.Length > innerPad.Length)
        {
            var result = hash.Compute(key);
            Array.Copy(result, innerPad, hash.Size);
            Array.Copy(result, outerPad, hash.Size);
        }
        else
        {
            key.CopyTo(innerPad);
            key.CopyTo(outerPad);
        }

        // XOR with the standard inner and outer pad bytes finishes the two keyed blocks that every
        // Compute reuses.
        for (var i = 0; i < innerPad.Length; i++)
        {
            innerPad[i] ^= 0x36;
            outerPad[i] ^= 0x5c;
        }
    }

    public override void Compute(Span<byte> output, uint sequenceNumber, Span<byte> data)
    {
        // The unchecked cast keeps the bit pattern, so a sequence number of 4294967295 is packed
        // as -1.
        sequenceBuffer.AsSpan().Pack32(0, unchecked((int)sequenceNumber));

        this.hash.Init();
        this.hash.Update(innerPad);
        this.hash.Update(sequenceBuffer);
        this.hash.Update(data);

        var subresult = this.hash.Finish();
        this.hash.Init();
        this.hash.Update(outerPad);
        this.hash.Update(subresult);

        // Only the first MacSize bytes are copied, for example 12 of the 20 for hmac-sha1-96, so
        // output must hold at least that many bytes.
        this.hash.Finish().AsSpan(0, MacSize).CopyTo(output);
    }
}

internal class HmacSha1 : HmacBase
{
    protected override int GetHash(out Hash hash)
    {
        hash = new Sha1();
        return 64;
    }
}

internal class HmacSha256 : HmacBase
{
    protected override int GetHash(out Hash hash)
    {
        hash = new Sha256();
        return 64;
    }
}

internal class HmacSha512 : HmacBase
{
    protected override int GetHash(out Hash hash)
    {
        hash = new Sha512();
        return 128;
    }
}

internal class HmacMd5 : HmacBase
{
    protected override int GetHash(out Hash hash)
    {
        hash = new Md5();
        return 64;
    }
}
