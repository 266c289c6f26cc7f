/*
 * Hashing behind one interface: Init starts a computation, Update feeds data, and Finish returns
 * the digest, while the default Compute runs those three in order. Sha1 works incrementally
 * through the .NET SHA1 class and Sha256 through a BouncyCastle digest. Both override Compute with
 * one-shot static HashData, so Compute leaves incremental state untouched. Update needs a prior
 * Init.
 */
using Org.BouncyCastle.Crypto.Digests;
using System.Security.Cryptography;

namespace Daldevel.Protocols.Core;

internal abstract class Hash
{
    /// <summary>
    /// Gets the size, in bytes, of the computed hash code.
    /// </summary>
    public abstract int Size { get; }
    /// <summary>
    /// Resets first, so any unfinished incremental data is discarded.
    /// </summary>
    public virtual byte[] Compute(ReadOnlySpan<byte> data)
    {
        Init();
        Update(data);
        return Finish();
    }

    public abstract byte[] Finish();

    public abstract void Init();

    public abstract void Update(ReadOnlySpan<byte> data);
}

internal class Sha1 : Hash
{
    private System.Security.Cryptography.SHA1 hash;

    /// <summary>
    /// Gets the size, in bytes, of the computed hash code.
    /// </summary>
    public override int Size => 20;

    public override void Init()
    {
        hash = System.Security.Cryptography.SHA1.Create();
        hash.Initialize();
    }

    public override void Update(ReadOnlySpan<byte> data)
    {
        // Copies the span into an array, since TransformBlock takes arrays.
        hash.TransformBlock(data.ToArray(), 0, data.Length, null, 0);
    }

    public override byte[] Finish()
    {
        hash.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        return hash.Hash ?? throw new FailException(CompletionCode.FAIL);
    }

    public override byte[] Compute(ReadOnlySpan<byte> data)
    {
        return System.Security.Cryptography.SHA1.HashData(data);
    }
}

internal class Sha256 : Hash
{
    private Sha256Digest hash;

    /// <summary>
    /// Gets the size, in bytes, of the computed hash code.
    /// </summary>
    public override int Size => 32;

    public override void Init()
    {
        hash = new Sha256Digest();
        hash.Reset();
    }

    public override void Update(ReadOnlySpan<byte> data)
    {
        hash.BlockUpdate(data);
    }

    public override byte[] Finish()
    {
        var output = new byte[Size];
        hash.DoFinal(output);
        // Clears the digest, so another Init must precede further use.
        hash = null;

        return output;
    }

    public override byte[] Compute(ReadOnlySpan<byte> data)
    {
        return SHA256.HashData(data);
    }
}
