/*
 * Holds one SSH key and converts it between text formats. SetPublic, Set, SetPrivateAsPublic or
 * Generate loads the key field. The Make...Text methods then serialize that key into keyText,
 * which GetKeyText returns, and the other Get methods read algorithm, size, comment and
 * fingerprint from the same key. Most failures come back as a CompletionCode cast from the caught
 * exception's HResult, but some cases throw, such as null text, generating type UNKNOWN, an
 * oversized file in GetFormat and an unknown fingerprint type. Log callbacks raise the Log event
 * and are also collected in logText. PauseSource sets a pause flag on a transfer that is attached
 * to it internally.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Daldevel.Protocols.Core;

namespace Daldevel.Protocols {
    public class KeyConverter: IDisposable
    {
        public event LogEventHandler Log;

        /// <summary>
        /// GetFormat casts SshKeyFormat straight to this enum, so each member's number has to equal
        /// the matching SshKeyFormat value.
        /// </summary>
        public enum FileFormat {
            UNKNOWN = -1,
            PUTTY = 0,
            OPEN_SSH = 1,
            PKCS1_PEM = 2,
            PKCS8_PEM = 3,
            PUBLIC = 4,
            PUBLIC_OPEN_SSH = 5,
            PUBLIC_PKCS1_PEM = 7,
            PUBLIC_PKCS8_PEM = 8,
            CERTIFICATE = 9,
        }

        /// <summary>
        /// Texts are appended with no separator, so they run together unless each one carries its
        /// own line ending.
        /// </summary>
        private readonly System.Text.StringBuilder logText;
        /// <summary>
        /// Only SetPublic and Set change this. SetPrivateAsPublic and Generate leave the previous
        /// value in place.
        /// </summary>
        private bool isCrypted;
        /// <summary>
        /// When Set or SetPrivateAsPublic fails because a parse returned null, this becomes null.
        /// When the parse throws instead, the earlier key is kept.
        /// </summary>
        private Core.PublicKey key;
        /// <summary>
        /// Holds the output of the last Make call. It is set to null when a Make call finds no key,
        /// and it keeps its old text when serialization throws.
        /// </summary>
        private string keyText;
        private readonly Upper upper;

        public KeyConverter()
        {
            logText = new System.Text.StringBuilder();
            upper = new Upper(OnCallback);
        }

        ~KeyConverter()
        {
            Dispose(false);
        }

        public void Close()
        {
        }

        /// <summary>
        /// A null argument throws ArgumentNullException. A parse error returns the exception's
        /// HResult as a CompletionCode, and the key field keeps its earlier value.
        /// </summary>
        public CompletionCode SetPublic(string keyText)
        {
            ArgumentNullException.ThrowIfNull(keyText);

            try
            {
                key = Core.PublicKey.ParsePublic(keyText, upper);
                isCrypted = false;
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        /// <summary>
        /// The key is parsed twice. The first parse has no password, and a null result is taken to
        /// mean the key is encrypted. Then a null or empty password returns FAIL_NEED_PASSWORD.
        /// Otherwise the key is parsed again with the password, and a second null returns
        /// FAIL_PERMISSION_DENIED. For example, an encrypted key with the wrong password leaves
        /// isCrypted true and key null.
        /// </summary>
        public CompletionCode Set(string keyText, SecretString password)
        {
            ArgumentNullException.ThrowIfNull(keyText);

            try
            {
                key = Core.PublicKey.ParsePrivate(keyText, null, upper, false);

                if (key == null)
                {
                    isCrypted = true;

                    if (password == null || password.Length == 0)
                    {
                        return CompletionCode.FAIL_NEED_PASSWORD;
                    }

                    key = Core.PublicKey.ParsePrivate(keyText, password.ToString(), upper, false);
                    if (key == null)
                    {
                        return CompletionCode.FAIL_PERMISSION_DENIED;
                    }
                }
                else
                {
                    isCrypted = false;
                }
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        public CompletionCode SetPrivateAsPublic(string keyText)
        {
            ArgumentNullException.ThrowIfNull(keyText);

            try
            {
                // Parses with no password and with the last flag set to true. A null result means
                // failure and leaves key null.
                key = Core.PublicKey.ParsePrivate(keyText, null, upper, true);

                if (key == null)
                {
                    return CompletionCode.FAIL;
                }
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        /// <summary>
        /// Type UNKNOWN throws instead of returning a code. Any other type outside the four cases
        /// returns FAIL_INVALID_ARG. bitCount is used only for RSA and ECDSA, and DSA and Ed25519
        /// ignore it.
        /// </summary>
        public CompletionCode Generate(SshKeyType type, int bitCount)
        {
            if (type == SshKeyType.UNKNOWN)
            {
                throw new System.IO.InvalidDataException("Can not generate a key of type UNKNOWN");
            }

            try
            {
                switch (type)
                {
                    case SshKeyType.DSA:
                        key = Core.DsaKey.Generate();
                        break;

                    case SshKeyType.RSA:
                        key = Core.RsaKey.Generate(bitCount);
                        break;

                    case SshKeyType.ECDSA:
                        key = Core.EcdsaKey.Generate(bitCount);
                        break;

                    case SshKeyType.ED25519:
                        key = Core.Ed25519Key.Generate();
                        break;

                    default:
                        return CompletionCode.FAIL_INVALID_ARG;
                }
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        /// <summary>
        /// Every Make method follows the same pattern: with no key, keyText becomes null and FAIL
        /// is returned. A null newPassword reaches the saver as null, because of ?. on ToString.
        /// </summary>
        public CompletionCode MakePkcs1Text(SecretString newPassword, SshPkcs1Encryption encryptionType = SshPkcs1Encryption.AES_128_CBC)
        {
            if (key == null)
            {
                keyText = null;
                return CompletionCode.FAIL;
            }

            try
            {
                keyText = key.SavePkcs1(newPassword?.ToString(), encryptionType, upper);
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        /// <summary>
        /// The encryption type, defaulting to MD5_DES, and the round count, defaulting to 2048, are
        /// passed through to SavePkcs8 unchanged.
        /// </summary>
        public CompletionCode MakePkcs8Text(SecretString newPassword, SshPkcs8Encryption encryptionType = SshPkcs8Encryption.MD5_DES, int rounds = 2048)
        {
            if (key == null) {
                keyText = null;
                return CompletionCode.FAIL;
            }

            try
            {
                keyText = key.SavePkcs8(newPassword?.ToString(), encryptionType, rounds, upper);
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        public CompletionCode MakeOpenSshText(SecretString newPassword, int rounds = 64)
        {
            if (key == null)
            {
                keyText = null;
                return CompletionCode.FAIL;
            }

            try
            {
                // Here the round count, defaulting to 64, goes to SaveOpenSsh together with the
                // password.
                keyText = Core.PublicKey.SaveOpenSsh(newPassword?.ToString(), rounds, key, upper);
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        public CompletionCode MakePuttyText(SecretString newPassword)
        {
            if (key == null)
            {
                keyText = null;
                return CompletionCode.FAIL;
            }

            try
            {
                keyText = Core.PublicKey.SavePrivatePutty(newPassword?.ToString(), key, upper);
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        public CompletionCode MakePublicText()
        {
            if (key == null)
            {
                keyText = null;
                return CompletionCode.FAIL;
            }

            try
            {
                keyText = Core.PublicKey.SavePublic(key, upper);
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        public CompletionCode MakePublicOpenSshText()
        {
            if (key == null)
            {
                keyText = null;
                return CompletionCode.FAIL;
            }

            try
            {
                keyText = Core.PublicKey.SavePublicOpenSsh(key, upper);
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        public CompletionCode MakePublicPkcs1PemText()
        {
            if (key == null)
            {
                keyText = null;
                return CompletionCode.FAIL;
            }

            // Only RSA keys have this format. Any other key type returns FAIL_INVALID_ARG and
            // leaves keyText as it was.
            if (key is not Core.RsaKey rsaKey)
            {
                return CompletionCode.FAIL_INVALID_ARG;
            }

            try
            {
                keyText = rsaKey.SavePublicPkcs1();
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        public CompletionCode MakePublicPkcs8PemText()
        {
            if (key == null)
            {
                keyText = null;
                return CompletionCode.FAIL;
            }

            try
            {
                keyText = key.SavePublicPkcs8(upper);
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        public CompletionCode MakePublicBlobText()
        {
            if (key == null)
            {
                keyText = null;
                return CompletionCode.FAIL;
            }

            try
            {
                keyText = Core.PublicKey.SavePublicBlob(key, upper);
            }
            catch (Exception e)
            {
                return (CompletionCode)e.HResult;
            }

            return CompletionCode.SUCCESS;
        }

        /// <summary>
        /// Reads the whole file and only sniffs its format; it does not load or change key.
        /// </summary>
        public FileFormat GetFormat(string path)
        {
            ArgumentNullException.ThrowIfNull(path);
            string text = File.ReadAllText(path);

            // Length counts characters after decoding. For example, a 40000-character file throws
            // FailException with FAIL_REACHED_LIMIT.
            if (text.Length > 32000)
            {
                throw new FailException(CompletionCode.FAIL_REACHED_LIMIT, $"File too big to be a key: {text.Length} bytes");
            }

            SshKeyFormat format = Core.PublicKey.GetFileTypeFromText(text);
            if (format == SshKeyFormat.UNKNOWN)
            {
                return FileFormat.UNKNOWN;
            }

            return (FileFormat)format;
        }

        /// <summary>
        /// Returns an empty string rather than null when no text has been made yet or the last Make
        /// call found no key.
        /// </summary>
        public string GetKeyText()
        {
            return keyText ?? string.Empty;
        }

        /// <summary>
        /// The key null check runs first, so with no key even an unsupported type returns an empty
        /// string instead of throwing.
        /// </summary>
        public string GetFingerprintText(SshFingerprintType type)
        {
            if (key == null)
            {
                return string.Empty;
            }

            // 100 is only the buffer's starting size. The hashes cover the buffer from offset 4
            // onward, leaving out its first four bytes.
            Core.WorkBuffer workBuffer = new Core.WorkBuffer(100);
            key.AppendPublicBlob(workBuffer);

            byte[] hash;

            switch (type)
            {
                case SshFingerprintType.MD5:
                    hash = new Core.Md5().Compute(workBuffer.AsSpan(4));
                    // Writes uppercase hex pairs joined by colons; for example, bytes 0x1A 0x2B
                    // give "1A:2B".
                    return string.Join(":", hash.Select(b => b.ToString("X2")));

                case SshFingerprintType.SHA1:
                    hash = new Core.Sha1().Compute(workBuffer.AsSpan(4));
                    // The trailing '=' padding is removed: a 20-byte SHA-1 hash is 28 base64
                    // characters with one '=', which leaves 27.
                    return Convert.ToBase64String(hash).TrimEnd('=');

                case SshFingerprintType.SHA256:
                    hash = new Core.Sha256().Compute(workBuffer.AsSpan(4));
                    // A 32-byte hash is 44 characters with one '=', trimmed to 43.
                    return Convert.ToBase64String(hash).TrimEnd('=');

                default:
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG);
            }
        }

        /// <summary>
        /// This method and the next two each call GetAlgo and keep one of its outputs. With no key
        /// they return UNKNOWN, an empty string or 0.
        /// </summary>
        public SshKeyType GetKeyType()
        {
            if (key == null)
            {
                return SshKeyType.UNKNOWN;
            }

            key.GetAlgo(out _, out _, out SshKeyType type);

            return type;
        }

        public string GetAlgo()
        {
            if (key == null)
            {
                return string.Empty;
            }

            key.GetAlgo(out string algoText, out _, out _);

            return algoText;
        }

        public int GetBitCount()
        {
            if (key == null)
            {
                return 0;
            }

            key.GetAlgo(out _, out int bitCount, out _);

            return bitCount;
        }

        /// <summary>
        /// This stays true after Set returns FAIL_NEED_PASSWORD or FAIL_PERMISSION_DENIED, even
        /// though no key was loaded.
        /// </summary>
        public bool GetIsCrypted()
        {
            return isCrypted;
        }

        public string GetCommentText()
        {
            if (key == null)
            {
                return string.Empty;
            }

            return key.Comment;
        }

        /// <summary>
        /// With no key loaded, the comment is dropped without notice. A null comment is stored as
        /// an empty string.
        /// </summary>
        public void SetCommentText(string comment)
        {
            if (key == null)
            {
                return;
            }

            key.Comment = comment ?? string.Empty;
        }

        public string GetLogText()
        {
            return logText.ToString();
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer calls Dispose(false), so it is suppressed once an explicit Dispose has
            // run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Close();
        }

        private void OnCallback(Core.Callback args)
        {
            // Only LOG callbacks are handled; every other method id is ignored.
            if (args.MethodId == Core.Callback.Method.LOG && args is Core.CallbackLog logArgs)
            {
                OnLog(logArgs.Type, logArgs.Text);
            }
        }

        private void OnLog(LogType logType, string text)
        {
            Log?.Invoke(this, logType, text);
            // The text is collected even when the Log event has no subscribers.
            logText.Append(text);
        }
    }

    /// <summary>
    /// Pause and Resume do nothing until SetTransfer attaches a transfer. After that they only set
    /// its isPaused field.
    /// </summary>
    public class PauseSource
    {
        private Core.TransferResumable transfer;

        public void Pause()
        {
            if (transfer == null)
            {
                return;
            }

            transfer.isPaused = true;
        }

        public void Resume()
        {
            if (transfer == null)
            {
                return;
            }

            transfer.isPaused = false;
        }

        /// <summary>
        /// Each call replaces the attached transfer, so later Pause and Resume calls act on the
        /// newest one, and passing null makes them do nothing.
        /// </summary>
        internal void SetTransfer(Core.TransferResumable transfer)
        {
            this.transfer = transfer;
        }
    }
}
