/*
 * Shared helpers for the protocol layer: a registry of short-lived error messages and its lookup,
 * the proxy bypass decision, blank-separated field scanning, C-style escape decoding, public key
 * file conversion and the smart card provider list. AddErrorString hands out an integer code for a
 * message, and StringFromError later turns either a CompletionCode value or such a code back into
 * text. Both work on the errorStrings table under its lock. SequenceFromString walks a string and
 * passes each backslash to ConvertEscape, which reports how many characters it consumed. The other
 * methods keep no state of their own.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Upper = Daldevel.Protocols.Core.Upper;
using CommonProperty = Daldevel.Protocols.Core.CommonProperty;
#nullable enable

namespace Daldevel.Protocols
{
    public static class DaldevelProtocolsHelper
    {
        /// <summary>
        /// Maps each code from AddErrorString to the Environment.TickCount64 millisecond time it
        /// was added and its message; the dictionary is also the lock object for every access.
        /// </summary>
        private static readonly Dictionary<int, (long, string)> errorStrings = new ();
        /// <summary>
        /// Next code to hand out; it is reset to 1 when incrementing overflows into negatives, so
        /// handed-out codes are always positive.
        /// </summary>
        private static int nextCode = 1;

        /// <summary>
        /// Registers a message and returns the code StringFromError accepts for it. Old entries are
        /// pruned only during a later call to this method, so an entry lives until some call comes
        /// more than 10000 ms after it.
        /// </summary>
        internal static int AddErrorString(string text)
        {
            lock (errorStrings)
            {
                var tick = Environment.TickCount64;
                var code = nextCode;

                errorStrings.Add(code, (tick, text));

                // Removes entries more than 10000 ms older than this call; the entry just added
                // has a difference of 0 and stays. Example: an entry added at tick 5000 is dropped
                // by a call at tick 15001 but kept at 15000.
                foreach (var key in errorStrings.Keys)
                {
                    var (itemTick, _) = errorStrings[key];

                    if (tick - itemTick > 10000)
                    {
                        errorStrings.Remove(key);
                    }
                }

                nextCode += 1;

                // Incrementing past int.MaxValue wraps to a negative number, so numbering restarts
                // at 1.
                if (nextCode < 0)
                {
                    nextCode = 1;
                }

                return code;
            }
        }

        /// <summary>
        /// Returns PROXY_TYPE_NONE when no type or no proxy host is configured, or when the
        /// destination matches a bypass rule; otherwise returns the configured type.
        /// </summary>
        internal static ProxyType GetProxyType(Core.Upper upper)
        {
            bool isMatch(string host, string exclusion)
            {
                // Treats exclusion as a whole-string wildcard: everything is escaped for Regex,
                // then the escaped '*' and '?' become '.*' and '.', anchored at both ends. No
                // options are passed, so matching is case-sensitive.
                var pattern = $"^{Regex.Escape(exclusion).Replace("\\*", ".*").Replace("\\?", ".")}$";

                return Regex.IsMatch(host, pattern);
            }

            // A NONE type returns at once, before any host is examined.
            var type = (ProxyType)upper.Value(Upper.PROXY_TYPE, 0);

            if (type == ProxyType.PROXY_TYPE_NONE)
            {
                return type;
            }

            var host = upper.String(Upper.PROXY_HOST);

            // Only whether a proxy host is present matters; without one no proxy is used even when
            // a type is set.
            if (host == null)
            {
                return ProxyType.PROXY_TYPE_NONE;
            }

            // The exclusions name destinations.
            host = upper.String(CommonProperty.HOST_NAME) ?? string.Empty;

            // When simple hostnames are excluded, loopback destinations bypass the proxy: the
            // names localhost and ::1, and any text matching 127.*.*.*, such as 127.0.0.1.
            if (upper.Value(Upper.PROXY_EXCLUDE_SIMPLE_HOSTNAMES, 0) != 0)
            {
                if (host == "localhost" || isMatch(host, "127.*.*.*") || host == "::1")
                {
                    return ProxyType.PROXY_TYPE_NONE;
                }
            }

            var str = upper.String(Upper.PROXY_EXCLUDE);

            if (str != null)
            {
                // PROXY_EXCLUDE is comma-separated; empty items are dropped and each item is
                // trimmed before use.
                var exceptions = str.Split(',', StringSplitOptions.RemoveEmptyEntries);

                foreach (var exception in exceptions)
                {
                    var exclusion = exception.Trim();

                    // A leading dot means a domain suffix: ".lan" becomes "*.lan", matching
                    // "pc.lan" but not "lan" itself.
                    if (exclusion.StartsWith('.'))
                    {
                        exclusion = $"*{exclusion}";
                    }

                    if (isMatch(host, exclusion))
                    {
                        return ProxyType.PROXY_TYPE_NONE;
                    }
                }
            }

            return type;
        }

        /// <summary>
        /// Skips the rest of the field at offset, then the spaces and tabs after it, and returns
        /// where the next field starts, or text.Length when none follows. Example: for "USER  bob"
        /// and offset 0 the first loop stops at 4 and the second at 6, so 6 is returned. An offset
        /// at or past the end comes back unchanged.
        /// </summary>
        public static int NextField(this string text, int offset)
        {
            ArgumentNullException.ThrowIfNull(text);

            var i = offset;

            while (i < text.Length)
            {
                var c = text[i];

                if (c == ' ' || c == '\t')
                {
                    break;
                }

                i++;
            }

            // If offset is already on a blank, the first loop does nothing and only the blanks are
            // skipped.
            while (i < text.Length)
            {
                var c = text[i];

                if (c != ' ' && c != '\t')
                {
                    break;
                }

                i++;
            }

            return i;
        }

        /// <summary>
        /// Values defined in CompletionCode get fixed texts, other values are looked up among
        /// messages registered by AddErrorString, and anything else yields "Operation failed".
        /// </summary>
        public static string StringFromError(int code)
        {
            // Defined enum values are checked first, so a registered code equal to a
            // CompletionCode value never reaches errorStrings.
            if (Enum.IsDefined(typeof(CompletionCode), code))
            {
                var c = (CompletionCode)code;

                switch (c)
                {
                    case CompletionCode.FAIL:
                        return "Non specific error.";
                    case CompletionCode.FAIL_OUT_OF_MEMORY:
                        return "Not enough memory.";
                    case CompletionCode.FAIL_PERMISSION_DENIED:
                        return "Permission denied: incorrect credentials or security settings prevent the operation to complete.";
                    case CompletionCode.FAIL_OUT_OF_STORAGE_SPACE:
                        return "Out of storage space.";
                    case CompletionCode.FAIL_FILE_DOES_EXIST:
                        return "File or directory already exists.";
                    case CompletionCode.FAIL_INTERRUPTED:
                        return "An operation was interrupted by another thread or process.";
                    case CompletionCode.FAIL_INVALID_ARG:
                        return "Invalid arguments.";
                    case CompletionCode.FAIL_REACHED_LIMIT:
                        return "Limit error.";
                    case CompletionCode.FAIL_NAME_TOO_LONG:
                        return "The path to a file, directory or other resource is too long.";
                    case CompletionCode.FAIL_PATH_DOES_NOT_EXIST:
                        return "File or directory not found.";
                    case CompletionCode.FAIL_READ_ONLY:
                        return "File or directory is read only.";
                    case CompletionCode.FAIL_OVERFLOW:
                        return "Overflow error.";
                    case CompletionCode.END_OF_FILE:
                        return "End of file or data";
                    case CompletionCode.FAIL_TEMPORARY:
                        return "Temporary error.";
                    case CompletionCode.FAIL_HOST_NOT_FOUND:
                        return "Host not found.";
                    case CompletionCode.FAIL_ADDRESS_USED:
                        return "Address already in use.";
                    case CompletionCode.FAIL_ADDRESS_NOT_AVAILABLE:
                        return "Address not available.";
                    case CompletionCode.FAIL_CONNECTION_REFUSED:
                        return "Connection refused: this is generally the result of a port being unavailable on the specified host.";
                    case CompletionCode.FAIL_HOST_UNREACHABLE:
                        return "Host unreachable.";
                    case CompletionCode.FAIL_NETWORK_DOWN:
                        return "The network failed or is unavailable.";
                    case CompletionCode.FAIL_TIMEOUT:
                        return "Operation timed out.";
                    case CompletionCode.FAIL_CONNECTION_RESET:
                        return "Connection reset.";
                    case CompletionCode.FAIL_NOT_CONNECTED:
                        return "Not connected error.";
                    case CompletionCode.FAIL_LISTEN_DENIED:
                        return "Listen denied.";
                    case CompletionCode.FAIL_ABORTED:
                        return "Operation cancelled by the user.";
                    case CompletionCode.FAIL_NOT_IMPLEMENTED:
                        return "Operation is unsupported.";
                    case CompletionCode.FAIL_ALREADY_CONNECTED:
                        return "Already connected.";
                    case CompletionCode.FAIL_FILE_CORRUPTED:
                        return "Unexpected data: this is generally the result of incorrect or corrupted file.";
                    case CompletionCode.FAIL_FILE_TYPE_UNKNOWN:
                        return "File type unknown.";
                    case CompletionCode.FAIL_CERTIFICATE_UNTRUSTED:
                        return "Untrusted certificate: if you believe the server presented a valid certificate, the system certificate store may be incomplete or outdated.";
                    case CompletionCode.FAIL_NEED_PASSWORD:
                        return "Operation needs a password to complete.";
                    case CompletionCode.FAIL_BUFFER_TOO_SMALL:
                        return "Buffer too small.";
                    case CompletionCode.FAIL_PROTOCOL_ERROR:
                        return "Protocol error.";
                    case CompletionCode.FAIL_KEX:
                        return "The SSH key exchange failed.";
                    case CompletionCode.FTP_FAIL_BAD_REPLY:
                        return "The server sent a bad reply.";
                    case CompletionCode.FTP_FAIL_LOGGIN_DENIED:
                        return "The server does not accept the login credentials.";
                    case CompletionCode.FTP_FAIL_UNEXPECTED_REPLY:
                        return "The server sent an unexpected reply.";
                    case CompletionCode.FTP_FAIL_FILE_UNAVAILABLE:
                        return "Remote file or directory not found.";
                    case CompletionCode.FTP_FAIL_SHUTTING_DOWN:
                        return "The server is shutting down.";
                    case CompletionCode.FTP_FAIL_DATA_CONNECTION:
                        return "Unable to make data connection.";
                    case CompletionCode.FTP_FAIL_ABORTED:
                        return "The server closed the connection.";
                    case CompletionCode.FTP_FAIL_SERVER_ERROR:
                        return "The server encountered an internal error.";
                    case CompletionCode.FTP_FAIL_SERVER_FULL:
                        return "The server is full.";
                    case CompletionCode.FTP_FAIL_SYNTAX_ERROR:
                        return "Syntax error: the server is unable to understand the request.";
                    case CompletionCode.FTP_FAIL_INVALID_ARG:
                        return "Invalid argument: the server does not understand or support some arguments of the request.";
                    case CompletionCode.FTP_FAIL_NOT_IMPLEMENTED:
                        return "Invalid command: the server does not support the request.";
                    case CompletionCode.FTP_FAIL_BAD_SEQUENCE:
                        return "The server received a bad sequence of requests.";
                    case CompletionCode.FTP_FAIL_NOT_LOGGED_IN:
                        return "Not logged in.";
                    case CompletionCode.FTP_FAIL_NO_ACCOUNT:
                        return "An account is required to complete the request.";
                    case CompletionCode.FTP_FAIL_PERMISSION_DENIED:
                        return "Security settings on the server prevent the request to complete.";
                    case CompletionCode.FTP_FAIL:
                        return "Non specific FTP error.";
                    case CompletionCode.FTP_FAIL_TIMEOUT:
                        return "The server timed out.";
                    case CompletionCode.FTP_FAIL_SOME_FILE_NOT_TRANSFERED:
                        return "One or more files could not be transfered.";
                    case CompletionCode.FTP_FAIL_ACTIVE_MODE_CONFLICT:
                        return "Using a proxy with FTP protocol requires to be in passive mode.";
                    case CompletionCode.FTP_FAIL_ACTIVE_MODE_DENIED:
                        return "Active mode might be forbidden by your system.";
                    case CompletionCode.WEBDAV_FAIL_NOT_SUPPORTED:
                        return "WebDAV is not supported.";
                    case CompletionCode.WEBDAV_FAIL_MOVED:
                        return "The requested resource is moved or available at another path.";
                    case CompletionCode.WEBDAV_FAIL_LOCKED:
                        return "The requested resource is locked by another user.";
                    case CompletionCode.SSH_FAIL_CONNECTION:
                        return "SSH connection failed.";
                    case CompletionCode.SSH_FAIL_LOST_CONNECTION:
                        return "SSH connection lost.";
                    case CompletionCode.SSH_FAIL_OPERATION_NOT_SUPPORTED_BY_SERVER:
                        return "Operation is not supported by server.";
                    case CompletionCode.SSH_FAIL_NO_MEDIA:
                        return "Media is unavailable on the server.";
                    case CompletionCode.SSH_FAIL_KEY_DUPLICATE:
                        return "Key is already loaded.";
                    case CompletionCode.SSH_FAIL_NO_ALGO:
                        return "No SSH algorithm enabled. Verify your SSH algorithm settings.";
                    case CompletionCode.SSH_FAIL_NO_MATCH:
                        return "Unable to find a matching algorithm with SSH server. You may consult the logs to see the server proposed algorithms and enable them in the SSH algorithm settings.";
                    case CompletionCode.SFTP_FAIL_NOT_SUPPORTED:
                        return "Operation is not supported for this type of server.";
                    case CompletionCode.SUCCESS:
                        return "Success";
                    // FAIL_NEED_MORE_DATA, like any defined value without a case, falls through to
                    // the generic text that includes the number.
                    case CompletionCode.FAIL_NEED_MORE_DATA:
                        break;
                }

                return $"This case should not happen {code}";
            }

            // Uses the same lock as AddErrorString; an expired or unregistered code falls through
            // to the default text.
            lock (errorStrings)
            {
                if (errorStrings.TryGetValue(code, out var message))
                {
                    return message.Item2;
                }
            }

            return "Operation failed";
        }

        public static string StringFromError(CompletionCode code)
        {
            return StringFromError((int)code);
        }

        /// <summary>
        /// Decodes C-style backslash escapes, and null yields an empty string. Example: the four
        /// characters a, backslash, t, b become a, a tab, b.
        /// </summary>
        public static string SequenceFromString(string? text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            var sequence = new StringBuilder();
            var i = 0;

            while (i < text.Length)
            {
                // ConvertEscape returns the number of characters it consumed. On 0 the backslash
                // is copied as an ordinary character and scanning resumes at the next one, so a
                // backslash followed by q is kept as both characters.
                if (text[i] == '\\')
                {
                    var count = ConvertEscape(text, i, sequence);

                    if (count > 0)
                    {
                        i += count;
                        continue;
                    }
                }

                sequence.Append(text[i]);
                i += 1;
            }

            return sequence.ToString();
        }
		
        /// <summary>
        /// Reads the file, lets KeyConverter parse it and build the blob text, then returns the key
        /// text and comment. An out-of-memory result is thrown as OutOfMemoryException and any
        /// other failure as an Exception carrying the converter's log text.
        /// </summary>
        public static void StringFromPublicKeyFile(string path, out string keyBlob, out string comment)
        {
            ArgumentNullException.ThrowIfNull(path);

            keyBlob = string.Empty;
            comment = string.Empty;

            var text = File.ReadAllText(path);

            using var converter = new KeyConverter();

            var err = converter.SetPublic(text);

            if (err == CompletionCode.FAIL_OUT_OF_MEMORY)
            {
                throw new OutOfMemoryException();
            }

            if (err != CompletionCode.SUCCESS)
            {
                throw new Exception(converter.GetLogText());
            }

            // The blob is built only after SetPublic succeeded, and its result is checked the same
            // way.
            err = converter.MakePublicBlobText();

            if (err == CompletionCode.FAIL_OUT_OF_MEMORY)
            {
                throw new OutOfMemoryException();
            }

            if (err != CompletionCode.SUCCESS)
            {
                throw new Exception(converter.GetLogText());
            }

            keyBlob = converter.GetKeyText();
            comment = converter.GetCommentText();
        }

        /// <summary>
        /// Builds a newline-terminated provider list, or null when it is empty. On Windows a CAPI
        /// line is added unless the method is PKCS. Elsewhere UNSET becomes AUTO, so it no longer
        /// blocks PKCS11 lines. Each configured PKCS11 path then adds a "PKCS11:path" line unless
        /// the method is still UNSET. Example: on Windows with AUTO and one path p, the lines are
        /// CAPI and PKCS11:p; with UNSET, only CAPI.
        /// </summary>
        public static string StringFromSmartCardMethod(SetSmartCardCertificateMethod method)
        {
            var providers = string.Empty;

            if (OperatingSystem.IsWindows())
            {
                if (method != SetSmartCardCertificateMethod.PKCS)
                {
                    providers = "CAPI\n";
                }
            }
            else
            {
                if (method == SetSmartCardCertificateMethod.UNSET)
                {
                    method = SetSmartCardCertificateMethod.AUTO;
                }
            }

            if (DaldevelProtocols.Pkcs11ProviderPaths != null && DaldevelProtocols.Pkcs11ProviderPaths.Length > 0 && method != SetSmartCardCertificateMethod.UNSET)
            {
                foreach (var path in DaldevelProtocols.Pkcs11ProviderPaths)
                {
                    providers += $"PKCS11:{path}\n";
                }
            }

            return providers.Length <= 0 ? null : providers;
        }

        /// <summary>
        /// Decodes the escape whose backslash is at index i and appends the result to sequence.
        /// Returns the number of characters consumed, or 0 with nothing appended when the escape is
        /// incomplete or unknown.
        /// </summary>
        private static int ConvertEscape(string text, int i, StringBuilder sequence)
        {
            // A backslash as the last character has nothing to escape.
            if (i + 1 >= text.Length)
            {
                return 0;
            }

            var c = text[i + 1];

            // Single-character escapes consume two characters; backslash-e gives the escape
            // character U+001B.
            switch (c)
            {
                case 'a':
                    sequence.Append('\a');
                    return 2;
                case 'b':
                    sequence.Append('\b');
                    return 2;
                case 'e':
                    sequence.Append('\u001b');
                    return 2;
                case 'f':
                    sequence.Append('\f');
                    return 2;
                case 'n':
                    sequence.Append('\n');
                    return 2;
                case 'r':
                    sequence.Append('\r');
                    return 2;
                case 't':
                    sequence.Append('\t');
                    return 2;
                case 'v':
                    sequence.Append('\v');
                    return 2;
                case '\\':
                    sequence.Append('\\');
                    return 2;
                case '\'':
                    sequence.Append('\'');
                    return 2;
                case '"':
                    sequence.Append('"');
                    return 2;
                case '?':
                    sequence.Append('?');
                    return 2;
            }

            // Octal needs exactly three digits starting with c, and i + 3 < Length ensures the
            // other two exist. Example: backslash 1 0 1 gives 1*64 + 0*8 + 1 = 65, the letter A;
            // the largest value is 777 octal, 511. A digit without two more octal digits returns
            // 0.
            if (c >= '0' && c <= '7' && i + 3 < text.Length)
            {
                var c1 = text[i + 2];
                var c2 = text[i + 3];

                if (c1 >= '0' && c1 <= '7' && c2 >= '0' && c2 <= '7')
                {
                    var s = char.ConvertFromUtf32((c2 - '0') + ((c1 - '0') * 8) + ((c - '0') * 64));

                    sequence.Append(s);
                    return 4;
                }

                return 0;
            }

            // Takes exactly the next two characters as hex. A short string makes Substring throw
            // and a non-hex pair makes Parse throw; both are caught and return 0.
            if (c == 'x')
            {
                try
                {
                    c = (char)int.Parse(text.Substring(i + 2, 2), NumberStyles.HexNumber);
                    sequence.Append(c);

                    return 4;
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            // Four hex characters are cast directly to a single UTF-16 char.
            if (c == 'u')
            {
                try
                {
                    c = (char)int.Parse(text.Substring(i + 2, 4), NumberStyles.HexNumber);
                    sequence.Append(c);

                    return 6;
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            if (c == 'U')
            {
                try
                {
                    // Eight hex characters form a code point, and ConvertFromUtf32 may append a
                    // surrogate pair. It throws for values above U+10FFFF or in the surrogate
                    // range, and the catch turns that into 0. Example: 00000041 yields A.
                    var s = char.ConvertFromUtf32(int.Parse(text.Substring(i + 2, 8), NumberStyles.HexNumber));

                    sequence.Append(s);

                    return 10;
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            return 0;
        }
    }
}
