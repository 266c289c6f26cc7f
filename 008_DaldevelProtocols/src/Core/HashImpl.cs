/*
 * Wraps SHA-384, SHA-512 and MD5 behind the Hash interface in two ways. Init, then any number of
 * Update calls, then Finish streams data into one digest. Compute hashes a single span in one call
 * and does not touch the streaming state. Init must come first, because Update and Finish
 * dereference the field that Init sets. SHA-384 runs on a BouncyCastle digest, while the other two
 * use .NET HashAlgorithm objects.
 */
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Digests;

namespace Daldevel.Protocols.Core;

internal class Sha384 : Hash
{
    private Sha384Digest? hash;
    public override int Size { get => 48; }

    public override void Init()
    {
        this.hash = new();
        this.hash.Reset();
    }

    public override void Update(ReadOnlySpan<byte> data)
    {   
        this.hash!.BlockUpdate(data);
    }

    public override byte[] Finish()
    {
        byte[] result = new byte[this.Size];
        this.hash!.DoFinal(result);
        // Clearing the digest means any later Update or Finish fails until Init runs again.
        this.hash = null;
        return result;
    }

    public override byte[] Compute(ReadOnlySpan<byte> data)
    {
        return SHA384.HashData(data);
    }
}

internal class Sha512 : Hash
{
    private SHA512? hash;
    public override int Size { get => 64; }

    public override void Init()
    {
        this.hash = SHA512.Create();
        this.hash.Initialize();
    }

    public override void Update(ReadOnlySpan<byte> data)
    {   
        // TransformBlock accepts only arrays, so the span is copied on every call. The null output
        // argument skips copying the input back out.
        this.hash!.TransformBlock(data.ToArray(), 0, data.Length, null, 0);
    }

    public override byte[] Finish()
    {
        this.hash!.TransformFinalBlock([], 0, 0);
        return this.hash.Hash ?? throw new FailException(CompletionCode.FAIL, null);
    }

    public override byte[] Compute(ReadOnlySpan<byte> data)
    {
        return SHA512.HashData(data);
    }
}

internal class Md5 : Hash
{
    private MD5? hash;
    public override int Size { get => 16; }

    public override void Init()
    {
        this.hash = MD5.Create();
        this.hash.Initialize();
    }

    public override void Update(ReadOnlySpan<byte> data)
    {   
        this.hash!.TransformBlock(data.ToArray(), 0, data.Length, null, 0);
    }

    public override byte[] Finish()
    {
        this.hash!.TransformFinalBlock([], 0, 0);
        return this.hash.Hash ?? throw new FailException(CompletionCode.FAIL, null);
    }

    public override byte[] Compute(ReadOnlySpan<byte> data)
    {
        return MD5.HashData(data);
    }
}
