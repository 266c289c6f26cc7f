/*
 * Wraps a single-use symmetric cipher context behind an IntPtr handle. The constructor creates the
 * context, selects the algorithm and direction, reads its block, key and IV sizes, and loads the
 * key and IV. AddData feeds input, then Finish copies the result out and releases the context.
 * After Finish, a failed step or Dispose, the handle is zero, so any later AddData or Finish
 * throws InvalidOperationException. The static Encrypt and Decrypt helpers run that whole sequence
 * on one buffer, and a status of -2 from any step becomes OutOfMemoryException.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    public class Cipher : IDisposable
    {
        /// <summary>
        /// Algorithm and mode, passed to Setup and Info as its numeric value, so member order
        /// defines that value: AES_128_CTR is 0 and each following member counts up by one.
        /// </summary>
        public enum Type
        {
            AES_128_CTR = 0,
            AES_192_CTR,
            AES_256_CTR,
            AES_128_CBC,
            AES_192_CBC,
            AES_256_CBC,
            DES_CBC,
            DES_EDE_CBC,
            DES_EDE3_CBC,
            AES_128_XTS,
            AES_256_XTS
        }

        /// <summary>
        /// The constructor passes ENCRYPT to Setup as 1 and anything else as 0.
        /// </summary>
        public enum Operation
        {
            DECRYPT = 0,
            ENCRYPT = 1
        }

        /// <summary>
        /// Filled by Info from the context during construction, after Setup, and exposed read-only.
        /// </summary>
        private readonly int blockSize;
        private readonly int keySize;
        private readonly int ivSize;
        /// <summary>
        /// IntPtr.Zero means released or never created; every release path resets it, so Dispose
        /// and the finalizer never release the same context twice.
        /// </summary>
        private IntPtr context;

        public Cipher(Type type, Operation operation, byte[] key, byte[] iv)
        {
            if (key == null || iv == null)
            {
                throw new ArgumentNullException("key and iv ca not be null");
            }

            context = CreateContext();
            if (context == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }

            // Each failure path releases the context and zeroes the handle before throwing, so the
            // finalizer finds nothing left to release.
            int error = Setup(context, (int)type, operation == Operation.ENCRYPT ? 1 : 0);
            if (error < 0)
            {
                Release(context);
                context = IntPtr.Zero;
                if (error == -2)
                {
                    throw new OutOfMemoryException();
                }

                throw new ArgumentException();
            }

            // Sizes are read only after Setup, because they depend on the algorithm Setup
            // selected.
            Info(context, out blockSize, out keySize, out ivSize);
            IntPtr keyPtr = Marshal.UnsafeAddrOfPinnedArrayElement(key, 0);
            IntPtr ivPtr = Marshal.UnsafeAddrOfPinnedArrayElement(iv, 0);
            // A negative result other than -2 is reported as a key or IV length that does not fit
            // the chosen algorithm.
            error = SetKey(context, keyPtr, key.Length, ivPtr, iv.Length);
            if (error < 0)
            {
                Release(context);
                context = IntPtr.Zero;
                if (error == -2)
                {
                    throw new OutOfMemoryException();
                }

                throw new ArgumentException("Wrong key or iv size");
            }
        }

        ~Cipher()
        {
            Dispose(false);
        }

        public int BlockSize
        {
            get { return blockSize; }
        }

        public int KeySize
        {
            get { return keySize; }
        }

        public int IvSize
        {
            get { return ivSize; }
        }

        /// <summary>
        /// Reports the sizes for an algorithm without creating a context.
        /// </summary>
        public static void Info(Type type, out int blockSize, out int keySize, out int ivSize)
        {
            Info((int)type, out blockSize, out keySize, out ivSize);
        }

        /// <summary>
        /// One-shot form: a fresh Cipher is created and disposed by the using block, so its context
        /// is released even if AddData or Finish throws.
        /// </summary>
        public static byte[] Encrypt(byte[] input, Type type, byte[] key, byte[] iv)
        {
            if (input == null || key == null || iv == null)
            {
                throw new ArgumentNullException("input, key and iv can not be null");
            }

            using (Cipher cipher = new Cipher(type, Operation.ENCRYPT, key, iv))
            {
                cipher.AddData(input);
                return cipher.Finish();
            }
        }

        public static byte[] Decrypt(byte[] input, Type type, byte[] key, byte[] iv)
        {
            if (input == null || key == null || iv == null)
            {
                throw new ArgumentNullException("input, key and iv can not be null");
            }
            using (Cipher cipher = new Cipher(type, Operation.DECRYPT, key, iv))
            {
                cipher.AddData(input);
                return cipher.Finish();
            }
        }

        /// <summary>
        /// Can be called several times to stream input in pieces; any failure releases the context,
        /// so the object cannot be used again afterwards.
        /// </summary>
        public void AddData(byte[] input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input can not be null");
            }

            if (context == IntPtr.Zero)
            {
                throw new InvalidOperationException("This Cipher object has already been used");
            }

            IntPtr inputPtr = Marshal.UnsafeAddrOfPinnedArrayElement(input, 0);
            int error = AddData(context, inputPtr, input.Length);

            if (error < 0)
            {
                Release(context);
                context = IntPtr.Zero;
                if (error == -2)
                {
                    throw new OutOfMemoryException();
                }

                throw new Exception();
            }
        }

        /// <summary>
        /// Ends the operation: copies size bytes from the returned buffer, then releases the
        /// context, which makes each Cipher usable for exactly one run.
        /// </summary>
        public byte[] Finish()
        {
            if (context == IntPtr.Zero)
            {
                throw new InvalidOperationException("This Cipher object has already been used");
            }

            IntPtr encrypted = GetCryptedData(context, out int size);
            // On this path the context is left alive; Dispose or the finalizer releases it later.
            if (encrypted == IntPtr.Zero)
            {
                throw new Exception("Encryption error or Out of memory");
            }

            byte[] output = new byte[size];
            Marshal.Copy(encrypted, output, 0, size);
            Release(context);
            context = IntPtr.Zero;

            return output;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Explicit disposal and finalization do the same thing, since the only resource held is
        /// the context handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (context != IntPtr.Zero)
            {
                Release(context);
                context = IntPtr.Zero;
            }
        }

        private static IntPtr CreateContext()
        {
            return IntPtr.Zero;
        }

        private static int Setup(IntPtr context, int cipherType, int isEncryption)
        {
            return 0;
        }

        private static void Info(IntPtr context, out int blockSize, out int keySize, out int ivSize)
        {
            blockSize = 0;
            keySize = 0;
            ivSize = 0;
        }

        private static void Info(int type, out int blockSize, out int keySize, out int ivSize)
        {
            blockSize = 0;
            keySize = 0;
            ivSize = 0;
        }

        private static int SetKey(IntPtr context, IntPtr key, int keySize, IntPtr iv, int ivSize)
        {
            return 0;
        }

        private static int AddData(IntPtr context, IntPtr data, int dataSize)
        {
            return 0;
        }

        private static IntPtr GetCryptedData(IntPtr context, out int dataSize)
        {
            dataSize = 0;
            return IntPtr.Zero;
        }

        private static void Release(IntPtr context)
        {
        }
    }
}
