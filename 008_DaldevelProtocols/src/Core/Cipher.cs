/*
 * Maps SSH cipher names to cipher objects with their sizes. InitWithName finds the exact name in a
 * fixed table, builds the object with that row's factory and copies the row's sizes onto it; an
 * unknown name throws. Block ciphers run through BouncyCastle via BouncyCipher, and the stream
 * cipher via Arc4Cipher. The base class copies data unchanged and throws for the
 * authenticated-encryption and packet-length calls unless a subclass overrides them.
 */
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Daldevel.Protocols.Core
{
    internal class Cipher
    {
        public const string DoubleDesCbc = "2DES-CBC";

        /// <summary>
        /// One table row. authSize above zero marks an authenticated cipher, and packetModulo
        /// becomes the cipher's PacketModulo.
        /// </summary>
        private readonly struct Definition
        {
            public readonly string name;
            public readonly Func<Cipher> factory;
            public readonly int blockSize;
            public readonly int keySize;
            public readonly int ivSize;
            public readonly int authSize;
            public readonly int packetModulo;

            public Definition(string name, Func<Cipher> factory, int blockSize, int keySize, int ivSize, int authSize, int packetModulo)
            {
                this.name = name;
                this.factory = factory;
                this.blockSize = blockSize;
                this.keySize = keySize;
                this.ivSize = ivSize;
                this.authSize = authSize;
                this.packetModulo = packetModulo;
            }
        }

        /// <summary>
        /// Columns are name, factory, block size, key size, IV size, tag size and packet modulo.
        /// For aes256-gcm the row gives a 32-byte key, a 12-byte IV and a 16-byte tag. Names are
        /// compared ordinally, so case matters.
        /// </summary>
        private static readonly Definition[] definitions =
        {
            new Definition("aes128-ctr", () => { return new AesCtrCipher(); }, 16, 16, 16, 0, 16),
            new Definition("aes192-ctr", () => { return new AesCtrCipher(); }, 16, 24, 16, 0, 16),
            new Definition("aes256-ctr", () => { return new AesCtrCipher(); }, 16, 32, 16, 0, 16),
            new Definition("aes128-cbc", () => { return new AesCbcCipher(); }, 16, 16, 16, 0, 16),
            new Definition("aes192-cbc", () => { return new AesCbcCipher(); }, 16, 24, 16, 0, 16),
            new Definition("aes256-cbc", () => { return new AesCbcCipher(); }, 16, 32, 16, 0, 16),
            new Definition("rijndael-cbc@lysator.liu.se", () => { return new AesCbcCipher(); }, 16, 32, 16, 0, 16),
            new Definition("3des-cbc", () => { return new DesEdeCbcCipher(); }, 8, 24, 8, 0, 8),
            new Definition("aes128-gcm@openssh.com", () => { return new AesGcmCipher(); }, 16, 16, 12, 16, 16),
            new Definition("aes256-gcm@openssh.com", () => { return new AesGcmCipher(); }, 16, 32, 12, 16, 16),
            new Definition("chacha20-poly1305@openssh.com", () => { return new ChachaCipher(); }, 8, 64, 8, 16, 8),
            new Definition("des-cbc", () => { return new DesCbcCipher(); }, 8, 8, 8, 0, 8),
            new Definition(DoubleDesCbc, () => { return new DesEdeCbcCipher(); }, 8, 16, 8, 0, 8),
            new Definition("arcfour", () => { return new Arc4Cipher(); }, 1, 16, 0, 0, 8),
        };

        public int AuthSize { get; protected set; }

        public int BlockSize { get; protected set; }

        public int IvSize { get; protected set; }

        public int KeySize { get; protected set; }

        public int PacketModulo { get; protected set; }

        /// <summary>
        /// Defaults for a cipher built outside the table, with AuthSize left at 0; InitWithName
        /// overwrites all five sizes.
        /// </summary>
        public Cipher()
        {
            this.BlockSize = 0;
            this.KeySize = 0;
            this.IvSize = 0;
            this.PacketModulo = 8;
        }

        /// <summary>
        /// The base copies source into result unchanged, so result must be at least as long as
        /// source.
        /// </summary>
        public virtual void Compute(Span<byte> result, Span<byte> source)
        {
            source.CopyTo(result);
        }

        /// <summary>
        /// Overloads for authenticated ciphers that take a sequence number and AAD and crypted
        /// lengths; the base throws FailException for both.
        /// </summary>
        public virtual void Compute(uint sequenceNumber, Span<byte> result, Span<byte> source, int aadSize, int cryptedSize)
            => throw new FailException(CompletionCode.FAIL, "does not support MAC");

        public virtual int GetPacketLength(uint sequenceNumber, Span<byte> data)
            => throw new FailException(CompletionCode.FAIL, "does not support length");

        /// <summary>
        /// Returns true only for a known name whose row has a tag size above zero, as the two gcm
        /// names and the chacha20 name do. An unknown name gives false rather than an error.
        /// </summary>
        public static bool IsAuthenticated(string name)
        {
            foreach (var item in definitions)
            {
                if (string.CompareOrdinal(item.name, name) == 0)
                {
                    return item.authSize > 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Case-sensitive lookup where the first matching row wins; no match throws
        /// FAIL_INVALID_ARG with the name in the message.
        /// </summary>
        public static Cipher InitWithName(string name)
        {
            foreach (var item in definitions)
            {
                if (string.CompareOrdinal(item.name, name) == 0)
                {
                    Cipher cipher = item.factory();
                    cipher.AuthSize = item.authSize;
                    cipher.KeySize = item.keySize;
                    cipher.IvSize = item.ivSize;
                    cipher.PacketModulo = item.packetModulo;
                    cipher.BlockSize = item.blockSize;
                    return cipher;
                }
            }

            throw new FailException(CompletionCode.FAIL_INVALID_ARG, "No cipher matching " + name);
        }

        public virtual void SetKey(Span<byte> key, Span<byte> iv, bool isEncryption)
        {
        }
    }

    internal abstract class BouncyCipher : Cipher
    {
        /// <summary>
        /// Set in the base constructor through the virtual GetCipher, which therefore runs before
        /// any subclass constructor body.
        /// </summary>
        protected IBlockCipher cipher;

        public BouncyCipher()
        {
            this.cipher = this.GetCipher();
        }

        protected abstract IBlockCipher GetCipher();

        /// <summary>
        /// Processes source in whole blocks at matching offsets in result, so 32 bytes of AES input
        /// make two calls, at 0 and 16. A length that is not a multiple of the block size makes the
        /// last Slice throw.
        /// </summary>
        public override void Compute(Span<byte> result, Span<byte> source)
        {
            int blockSize = this.cipher.GetBlockSize();

            for (int i = 0; i < source.Length; i += blockSize)
            {
                this.cipher.ProcessBlock(source.Slice(i, blockSize), result.Slice(i, blockSize));
            }
        }

        /// <summary>
        /// The same call serves both directions, with isEncryption choosing which. For the CTR
        /// variant the IV is the starting counter block.
        /// </summary>
        public override void SetKey(Span<byte> key, Span<byte> iv, bool isEncryption)
        {
            this.cipher.Init(isEncryption, new ParametersWithIV(new KeyParameter(key), iv));
        }
    }

    internal class AesCtrCipher : BouncyCipher
    {
        protected override IBlockCipher GetCipher() => new SicBlockCipher(new AesEngine());
    }

    internal class AesCbcCipher : BouncyCipher
    {
        protected override IBlockCipher GetCipher() => new CbcBlockCipher(new AesEngine());
    }

    internal class DesEdeCbcCipher : BouncyCipher
    {
        protected override IBlockCipher GetCipher() => new CbcBlockCipher(new DesEdeEngine());
    }

    internal class DoubleDesCbcCipher : BouncyCipher
    {
        protected override IBlockCipher GetCipher() => new CbcBlockCipher(new DesEngine());
    }

    internal class DesCbcCipher : BouncyCipher
    {
        protected override IBlockCipher GetCipher() => new CbcBlockCipher(new DesEngine());
    }

    internal class Arc4Cipher : Cipher
    {
        private RC4Engine cipher;

        public Arc4Cipher()
        {
            this.cipher = new RC4Engine();
        }

        public override void Compute(Span<byte> result, Span<byte> source)
            => this.cipher.ProcessBytes(source, result);

        /// <summary>
        /// The arcfour row has an IV size of 0, so that cipher normally takes the key-only branch.
        /// </summary>
        public override void SetKey(Span<byte> key, Span<byte> iv, bool isEncryption)
        {
            if (iv.Length == 0)
            {
                this.cipher.Init(isEncryption, new KeyParameter(key));
            }
            else
            {
                this.cipher.Init(isEncryption, new ParametersWithIV(new KeyParameter(key), iv));
            }
        }
    }
}
