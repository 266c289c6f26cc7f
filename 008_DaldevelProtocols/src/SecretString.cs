/*
 * Holds text as characters XOR-masked with a pseudo-random sequence seeded from the tick count
 * when the instance is created. AppendChar grows the masked buffer, and Get, GetUtf8 and ToString
 * replay the same seeded sequence to unmask it. MakeReadOnly freezes an instance, as is done for
 * the shared Empty.
 */
using System;
using System.Text;

namespace Daldevel.Protocols
{
    public class SecretString
    {
        public static SecretString Empty { get; private set; }
        public int Length { get; private set; }

        /// <summary>
        /// Empty is frozen when the type is initialised, so AppendChar on the shared instance
        /// throws.
        /// </summary>
        static SecretString()
        {
            Empty = new SecretString();
            Empty.MakeReadOnly();
        }

        private char[] chars = Array.Empty<char>();
        private readonly int seed = Environment.TickCount;
        private bool isReadOnly;

        public SecretString()
        {
        }

        public SecretString(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                AppendChar(text[i]);
            }
        }

        public void AppendChar(char c)
        {
            if (isReadOnly)
            {
                throw new InvalidOperationException("Instance is read-only.");
            }

            // Capacity grows in blocks of 16. A new Random from the seed is advanced past the
            // Length values already used, so the new slots get the next values of the same
            // sequence. For example, at Length 16 sixteen values are skipped, and values 17 to 32
            // fill slots 16 to 31.
            if (Length % 16 == 0)
            {
                var copy = new char[Length + 16];
                Array.Copy(chars, copy, Length);
                var random = new Random(seed);
                for (int i = 0; i < Length; i++)
                {
                    random.Next();
                }
                for (var i = 0; i < 16; i++)
                {
                    copy[Length + i] = (char)random.Next();
                }
                chars = copy;
            }

            // The slot already holds mask value number Length, so the XOR stores c combined with
            // it.
            chars[Length] ^= c;
            Length++;
        }

        public static SecretString FromString(string text)
        {
            if (text is null)
            {
                return null;
            }

            if (text.Length == 0)
            {
                return SecretString.Empty;
            }

            var secretString = new SecretString();

            for (int i = 0; i < text.Length; i++)
            {
                secretString.AppendChar(text[i]);
            }

            return secretString;
        }

        public char[] Get()
        {
            var res = new char[Length];
            var random = new Random(seed);
            for (int i = 0; i < Length; i++)
            {
                // The ushort cast keeps the same low 16 bits that AppendChar's char cast stored,
                // so the XOR restores each character.
                res[i] = (char)(chars[i] ^ (ushort)random.Next());
            }

            return res;
        }

        public byte[] GetUtf8()
        {
            var random = new Random(seed);
            for (int i = 0; i < Length; i++)
            {
                // This pass unmasks in place for encoding; the second pass, using a fresh Random
                // with the same seed, masks chars again.
                chars[i] ^= (char)random.Next();
            }

            var res = Encoding.UTF8.GetBytes(chars, 0, Length);

            random = new Random(seed);
            for (int i = 0; i < Length; i++)
            {
                chars[i] ^= (char)random.Next();
            }

            return res;
        }

        public bool IsReadOnly()
        {
            return isReadOnly;
        }

        public void MakeReadOnly()
        {
            isReadOnly = true;
        }
        
        public override string ToString()
        {
            if (Length == 0)
            {
                return string.Empty;
            }

            return new string(Get());
        }
    }
}
