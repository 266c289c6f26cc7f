/*
 * Collects the numeric protocol values used by the remote desktop client, and converts native
 * smart card data and settings into managed form. The SmartCardCertInfo constructor takes an
 * Ffi.SmartCardCertInfo struct, reads the optional key info struct it points to into a
 * SmartCardKeyInfo, and stores the certificate as Base64 text. SettingsPointerString works the
 * other way: it places a UTF-8 copy of a string in unmanaged memory for native calls, and frees it
 * on Dispose. EnvSetting pairs a key with a converter type and reads or writes the store through
 * Environment.Get, Set and Unset on every access, so nothing is cached between calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Daldevel.Rdp.Native
{
    public partial class NativeRdp : System.IDisposable
    {
        public static readonly int APPLE_KEYBOARD_TYPE_ANSI = 0;
        public static readonly int APPLE_KEYBOARD_TYPE_ISO = 1;
        public static readonly int APPLE_KEYBOARD_TYPE_JIS = 2;

        public static readonly uint APPLE_VK_ANSI_Grave = 50;
        public static readonly uint APPLE_VK_CapsLock = 57;
        public static readonly uint APPLE_VK_ISO_Section = 10;
        /// <summary>
        /// KBDEXT has the same value as KBD_FLAGS_EXTENDED (256), but as a ushort, so it can sit in
        /// 16-bit key code values without a cast.
        /// </summary>
        public static readonly ushort KBDEXT = 256;

        /// <summary>
        /// These are separate bits that are ORed together, for example KBD_FLAGS_DOWN |
        /// KBD_FLAGS_EXTENDED gives 16640. KBD_FLAGS_RELEASE is bit 15, the highest bit of a 16-bit
        /// field.
        /// </summary>
        public static readonly int KBD_FLAGS_DOWN = 16384;
        public static readonly int KBD_FLAGS_EXTENDED = 256;
        public static readonly int KBD_FLAGS_RELEASE = 32768;

        /// <summary>
        /// These lock bits combine into one mask: num lock plus caps lock is 2 | 4 = 6, and all
        /// four locks together give 15.
        /// </summary>
        public static readonly int KBD_SYNC_SCROLL_LOCK = 1;
        public static readonly int KBD_SYNC_NUM_LOCK = 2;
        public static readonly int KBD_SYNC_CAPS_LOCK = 4;
        public static readonly int KBD_SYNC_KANA_LOCK = 8;

        public static readonly uint KEYCODE_TYPE_APPLE = 1;
        public static readonly uint KEYCODE_TYPE_EVDEV = 2;


        /// <summary>
        /// The pointer flags are single bits that are ORed into one value. A left button press is
        /// PTRFLAGS_DOWN | PTRFLAGS_LBUTTON = 36864. A wheel event with PTRFLAGS_WHEEL_NEGATIVE set
        /// is 512 | 256 = 768.
        /// </summary>
        public static readonly int PTRFLAGS_DOWN = 32768;
        public static readonly int PTRFLAGS_LBUTTON = 4096;
        public static readonly int PTRFLAGS_MBUTTON = 16384;
        public static readonly int PTRFLAGS_MOVE = 2048;
        public static readonly int PTRFLAGS_RBUTTON = 8192;
        public static readonly int PTRFLAGS_WHEEL = 512;
        public static readonly int PTRFLAGS_HWHEEL = 1024;
        public static readonly int PTRFLAGS_WHEEL_NEGATIVE = 256;

        /// <summary>
        /// The extended button flags go in their own field. Because of that, PTR_XFLAGS_DOWN can
        /// reuse the value 32768 that PTRFLAGS_DOWN has, and pressing button 1 gives 32768 | 1 =
        /// 32769.
        /// </summary>
        public static readonly int PTR_XFLAGS_DOWN = 32768;
        public static readonly int PTR_XFLAGS_BUTTON1 = 1;
        public static readonly int PTR_XFLAGS_BUTTON2 = 2;

        /// <summary>
        /// The levels rise with severity, from TRACE at 0 to FATAL at 5, so comparing values ranks
        /// them. WLOG_OFF is 6, which is above every real level.
        /// </summary>
        public static readonly int WLOG_TRACE = 0;
        public static readonly int WLOG_DEBUG = 1;
        public static readonly int WLOG_INFO = 2;
        public static readonly int WLOG_WARN = 3;
        public static readonly int WLOG_ERROR = 4;
        public static readonly int WLOG_FATAL = 5;
        public static readonly int WLOG_OFF = 6;

        /// <summary>
        /// This is a plain sequence from 0 to 3, not a set of bit flags, so only one value applies
        /// at a time.
        /// </summary>
        public static readonly uint GLYPH_SUPPORT_NONE = 0;
        public static readonly uint GLYPH_SUPPORT_PARTIAL = 1;
        public static readonly uint GLYPH_SUPPORT_FULL = 2;
        public static readonly uint GLYPH_SUPPORT_ENCODE = 3;

        /// <summary>
        /// The four TLS versions are consecutive numbers from 769 to 772, so a numeric comparison
        /// orders them from oldest to newest.
        /// </summary>
        public static readonly ushort TLS1_VERSION = 769;
        public static readonly ushort TLS1_1_VERSION = 770;
        public static readonly ushort TLS1_2_VERSION = 771;
        public static readonly ushort TLS1_3_VERSION = 772;

        /// <summary>
        /// Connection types run from 1 to 7, and none of them uses 0.
        /// </summary>
        public static readonly uint CONNECTION_TYPE_MODEM = 1;
        public static readonly uint CONNECTION_TYPE_BROADBAND_LOW = 2;
        public static readonly uint CONNECTION_TYPE_SATELLITE = 3;
        public static readonly uint CONNECTION_TYPE_BROADBAND_HIGH = 4;
        public static readonly uint CONNECTION_TYPE_WAN = 5;
        public static readonly uint CONNECTION_TYPE_LAN = 6;
        public static readonly uint CONNECTION_TYPE_AUTODETECT = 7;

        /// <summary>
        /// The compression types are a sequence from 0 to 4, so exactly one is chosen; they are not
        /// combined.
        /// </summary>
        public static readonly uint PACKET_COMPR_TYPE_8K = 0;
        public static readonly uint PACKET_COMPR_TYPE_64K = 1;
        public static readonly uint PACKET_COMPR_TYPE_RDP6 = 2;
        public static readonly uint PACKET_COMPR_TYPE_RDP61 = 3;
        public static readonly uint PACKET_COMPR_TYPE_RDP8 = 4;

        /// <summary>
        /// Disable and enable flags share one bit mask: wallpaper plus theming off is 1 | 8 = 9.
        /// PERF_FLAG_NONE (0) means that no bit is set.
        /// </summary>
        public static readonly uint PERF_FLAG_NONE = 0;
        public static readonly uint PERF_DISABLE_WALLPAPER = 1;
        public static readonly uint PERF_DISABLE_FULLWINDOWDRAG = 2;
        public static readonly uint PERF_DISABLE_MENUANIMATIONS = 4;
        public static readonly uint PERF_DISABLE_THEMING = 8;
        public static readonly uint PERF_DISABLE_CURSOR_SHADOW = 32;
        public static readonly uint PERF_DISABLE_CURSORSETTINGS = 64;
        public static readonly uint PERF_ENABLE_FONT_SMOOTHING = 128;
        public static readonly uint PERF_ENABLE_DESKTOP_COMPOSITION = 256;

        public static readonly uint PROXY_TYPE_NONE = 0;
        public static readonly uint PROXY_TYPE_HTTP = 1;
        public static readonly uint PROXY_TYPE_SOCKS = 2;
        /// <summary>
        /// PROXY_TYPE_IGNORE is 65535, the largest 16-bit value, which keeps it well apart from the
        /// small proxy type values 0 to 2.
        /// </summary>
        public static readonly uint PROXY_TYPE_IGNORE = 65535;

        public static readonly uint GATEWWAY_MESSAGE_CONSENT = 1;
        public static readonly uint GATEWAY_MESSAGE_SERVICE = 2;

        public static readonly string MIME_TEXT_PLAIN = "text/plain";

        /// <summary>
        /// SEC_E_OK is 0, and every error code is above int.MaxValue (2147483647), so they are kept
        /// as uint to avoid negative values when comparing. The error numbers have gaps between
        /// them, so a code cannot be checked by testing whether it falls in a range.
        /// </summary>
        public static readonly uint SEC_E_OK = 0;
        public static readonly uint SEC_E_INSUFFICIENT_MEMORY = 2148074240;
        public static readonly uint SEC_E_INVALID_HANDLE = 2148074241;
        public static readonly uint SEC_E_UNSUPPORTED_FUNCTION = 2148074242;
        public static readonly uint SEC_E_TARGET_UNKNOWN = 2148074243;
        public static readonly uint SEC_E_INTERNAL_ERROR = 2148074244;
        public static readonly uint SEC_E_SECPKG_NOT_FOUND = 2148074245;
        public static readonly uint SEC_E_NOT_OWNER = 2148074246;
        public static readonly uint SEC_E_CANNOT_INSTALL = 2148074247;
        public static readonly uint SEC_E_INVALID_TOKEN = 2148074248;
        public static readonly uint SEC_E_CANNOT_PACK = 2148074249;
        public static readonly uint SEC_E_QOP_NOT_SUPPORTED = 2148074250;
        public static readonly uint SEC_E_NO_IMPERSONATION = 2148074251;
        public static readonly uint SEC_E_LOGON_DENIED = 2148074252;
        public static readonly uint SEC_E_UNKNOWN_CREDENTIALS = 2148074253;
        public static readonly uint SEC_E_NO_CREDENTIALS = 2148074254;
        public static readonly uint SEC_E_MESSAGE_ALTERED = 2148074255;
        public static readonly uint SEC_E_OUT_OF_SEQUENCE = 2148074256;
        public static readonly uint SEC_E_NO_AUTHENTICATING_AUTHORITY = 2148074257;
        public static readonly uint SEC_E_BAD_PKGID = 2148074262;
        public static readonly uint SEC_E_CONTEXT_EXPIRED = 2148074263;
        public static readonly uint SEC_E_INCOMPLETE_MESSAGE = 2148074264;
        public static readonly uint SEC_E_INCOMPLETE_CREDENTIALS = 2148074272;
        public static readonly uint SEC_E_BUFFER_TOO_SMALL = 2148074273;
        public static readonly uint SEC_E_WRONG_PRINCIPAL = 2148074274;
        public static readonly uint SEC_E_TIME_SKEW = 2148074276;
        public static readonly uint SEC_E_UNTRUSTED_ROOT = 2148074277;
        public static readonly uint SEC_E_ILLEGAL_MESSAGE = 2148074278;
        public static readonly uint SEC_E_CERT_UNKNOWN = 2148074279;
        public static readonly uint SEC_E_CERT_EXPIRED = 2148074280;
        public static readonly uint SEC_E_ENCRYPT_FAILURE = 2148074281;
        public static readonly uint SEC_E_DECRYPT_FAILURE = 2148074288;
        public static readonly uint SEC_E_ALGORITHM_MISMATCH = 2148074289;
        public static readonly uint SEC_E_SECURITY_QOS_FAILED = 2148074290;
        public static readonly uint SEC_E_UNFINISHED_CONTEXT_DELETED = 2148074291;
        public static readonly uint SEC_E_NO_TGT_REPLY = 2148074292;
        public static readonly uint SEC_E_NO_IP_ADDRESSES = 2148074293;
        public static readonly uint SEC_E_WRONG_CREDENTIAL_HANDLE = 2148074294;
        public static readonly uint SEC_E_CRYPTO_SYSTEM_INVALID = 2148074295;
        public static readonly uint SEC_E_MAX_REFERRALS_EXCEEDED = 2148074296;
        public static readonly uint SEC_E_MUST_BE_KDC = 2148074297;
        public static readonly uint SEC_E_STRONG_CRYPTO_NOT_SUPPORTED = 2148074298;
        public static readonly uint SEC_E_TOO_MANY_PRINCIPALS = 2148074299;
        public static readonly uint SEC_E_NO_PA_DATA = 2148074300;
        public static readonly uint SEC_E_PKINIT_NAME_MISMATCH = 2148074301;
        public static readonly uint SEC_E_SMARTCARD_LOGON_REQUIRED = 2148074302;
        public static readonly uint SEC_E_SHUTDOWN_IN_PROGRESS = 2148074303;
        public static readonly uint SEC_E_KDC_INVALID_REQUEST = 2148074304;
        public static readonly uint SEC_E_KDC_UNABLE_TO_REFER = 2148074305;
        public static readonly uint SEC_E_KDC_UNKNOWN_ETYPE = 2148074306;
        public static readonly uint SEC_E_UNSUPPORTED_PREAUTH = 2148074307;
        public static readonly uint SEC_E_DELEGATION_REQUIRED = 2148074309;
        public static readonly uint SEC_E_BAD_BINDINGS = 2148074310;
        public static readonly uint SEC_E_MULTIPLE_ACCOUNTS = 2148074311;
        public static readonly uint SEC_E_NO_KERB_KEY = 2148074312;
        public static readonly uint SEC_E_CERT_WRONG_USAGE = 2148074313;
        public static readonly uint SEC_E_DOWNGRADE_DETECTED = 2148074320;
        public static readonly uint SEC_E_SMARTCARD_CERT_REVOKED = 2148074321;
        public static readonly uint SEC_E_ISSUING_CA_UNTRUSTED = 2148074322;
        public static readonly uint SEC_E_REVOCATION_OFFLINE_C = 2148074323;
        public static readonly uint SEC_E_PKINIT_CLIENT_FAILURE = 2148074324;
        public static readonly uint SEC_E_SMARTCARD_CERT_EXPIRED = 2148074325;
        public static readonly uint SEC_E_NO_S4U_PROT_SUPPORT = 2148074326;
        public static readonly uint SEC_E_CROSSREALM_DELEGATION_FAILURE = 2148074327;
        public static readonly uint SEC_E_REVOCATION_OFFLINE_KDC = 2148074328;
        public static readonly uint SEC_E_ISSUING_CA_UNTRUSTED_KDC = 2148074329;
        public static readonly uint SEC_E_KDC_CERT_EXPIRED = 2148074330;
        public static readonly uint SEC_E_KDC_CERT_REVOKED = 2148074331;
        public static readonly uint SEC_E_INVALID_PARAMETER = 2148074333;
        public static readonly uint SEC_E_DELEGATION_POLICY = 2148074334;
        public static readonly uint SEC_E_POLICY_NLTM_ONLY = 2148074335;
        public static readonly uint SEC_E_NO_CONTEXT = 2148074337;
        public static readonly uint SEC_E_PKU2U_CERT_FAILURE = 2148074338;
        public static readonly uint SEC_E_MUTUAL_AUTH_FAILED = 2148074339;

        /// <summary>
        /// Managed view of the native key info struct. Both paths go through
        /// CStringExtensions.FromCString, and their setters are private, so the values are fixed
        /// once the object is built.
        /// </summary>
        public class SmartCardKeyInfo
        {
            public string CertPath { get; private set; }

            public string KeyPath { get; private set; }

            internal SmartCardKeyInfo(Ffi.SmartCardKeyInfo smartCardKeyInfo)
            {
                CertPath = CStringExtensions.FromCString(smartCardKeyInfo.certPath, 0);
                KeyPath = CStringExtensions.FromCString(smartCardKeyInfo.keyPath, 0);
            }
        }

        /// <summary>
        /// Built only inside this assembly from an Ffi.SmartCardCertInfo. All properties have
        /// private setters, so the object does not change after the constructor runs.
        /// </summary>
        public class SmartCardCertInfo
        {
            public string Csp { get; private set; }

            public string Reader { get; private set; }

            public string PkInitArgs { get; private set; }

            public uint SlotId { get; private set; }

            public string KeyName { get; private set; }

            public string ContainerName { get; private set; }

            public string Upn { get; private set; }

            public string UserHint { get; private set; }

            public string DomainHint { get; private set; }

            public string Subject { get; private set; }

            public string Issuer { get; private set; }

            public byte[] Sha1Hash { get; private set; }

            // Base64 Encoded Certificate
            public string Certificate { get; private set; }

            public SmartCardKeyInfo KeyInfo { get; private set; }

            internal SmartCardCertInfo(Ffi.SmartCardCertInfo smartCardCertInfo)
            {
                // Csp, Reader and ContainerName are assigned straight from the struct fields,
                // while the other text fields go through FromCString.
                Csp = smartCardCertInfo.csp;
                Reader = smartCardCertInfo.reader;
                PkInitArgs = CStringExtensions.FromCString(smartCardCertInfo.pkInitArgs, 0);
                SlotId = smartCardCertInfo.slotId;
                KeyName = CStringExtensions.FromCString(smartCardCertInfo.keyName, 0);
                ContainerName = smartCardCertInfo.containerName;
                Upn = CStringExtensions.FromCString(smartCardCertInfo.upn, 0);
                UserHint = CStringExtensions.FromCString(smartCardCertInfo.userHint, 0);
                DomainHint = CStringExtensions.FromCString(smartCardCertInfo.domainHint, 0);
                Subject = CStringExtensions.FromCString(smartCardCertInfo.subject, 0);
                Issuer = CStringExtensions.FromCString(smartCardCertInfo.issuer, 0);
                // Array assignment stores a reference, so Sha1Hash and the struct field point to
                // the same byte array.
                Sha1Hash = smartCardCertInfo.sha1Hash;

                // KeyInfo is filled in only when the native pointer is non-zero; otherwise it
                // stays null.
                if (smartCardCertInfo.key_info != IntPtr.Zero)
                {
                    var keyInfo = Marshal.PtrToStructure<Ffi.SmartCardKeyInfo>(smartCardCertInfo.key_info);
                    KeyInfo = new SmartCardKeyInfo(keyInfo);
                }

                // The DER bytes that GetCertificateDer returns are stored as Base64 text instead
                // of a byte array.
                var der = GetCertificateDer(smartCardCertInfo.certificate);
                Certificate = Convert.ToBase64String(der);
            }
        }

        /// <summary>
        /// Holds a UTF-8 copy of a string in unmanaged memory, together with its byte count, so
        /// native code can read it. The bytes are not followed by a terminating zero, so readers
        /// must rely on Length. The memory is released only when Dispose is called.
        /// </summary>
        public class SettingsPointerString : IDisposable
        {
            public IntPtr Handle { get; private set; }

            public uint Length { get; private set; }

            public SettingsPointerString(string value)
            {
                // A null value leaves Handle at IntPtr.Zero and Length at 0. Dispose then has
                // nothing to free.
                if (value == null)
                {
                    return;
                }

                var utf8Bytes = Encoding.UTF8.GetBytes(value);
                Handle = Marshal.AllocHGlobal(utf8Bytes.Length);
                Marshal.Copy(utf8Bytes, 0, Handle, utf8Bytes.Length);
                // Length counts UTF-8 bytes, not characters. For example, "héllo" has five
                // characters but six bytes, because é takes two bytes.
                Length = (uint)utf8Bytes.Length;
            }

            public void Dispose()
            {
                if (Handle == IntPtr.Zero)
                {
                    return;
                }

                Marshal.FreeHGlobal(Handle);

                // Resetting Handle makes a second Dispose call do nothing instead of freeing the
                // memory twice. Length keeps its old value.
                Handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The interface is implemented explicitly, so these methods can be called only through
        /// IStringConvertible&lt;bool?&gt;.
        /// </summary>
        public class BoolStringConvertable : IStringConvertible<bool?>
        {
            string IStringConvertible<bool?>.ToStringRepresentation(bool? value)
            {
                if (value == null)
                {
                    return null;
                }

                // bool.ToString gives "True" or "False", so the result is lowercased to store
                // "true" or "false".
                return value.ToString().ToLowerInvariant();
            }

            bool? IStringConvertible<bool?>.FromStringRepresentation(string s)
            {
                if (s == null)
                {
                    return null;
                }

                // bool.TryParse ignores case and surrounding white space, so "TRUE" and " true "
                // both read back as true.
                if (bool.TryParse(s, out var value))
                {
                    return value;
                }

                // A string that is present but cannot be parsed, such as "1" or "yes", becomes
                // false rather than null. Only a missing value gives null.
                return false;
            }
        }

        /// <summary>
        /// Passes strings through unchanged in both directions, so an EnvSetting with this
        /// converter stores the text exactly as given.
        /// </summary>
        internal class StringConvertable : IStringConvertible<string>
        {
            string IStringConvertible<string>.ToStringRepresentation(string value)
            {
                return value;
            }

            string IStringConvertible<string>.FromStringRepresentation(string s)
            {
                return s;
            }
        }

        /// <summary>
        /// The new() constraint lets each access create its own converter, so converters keep no
        /// state between reads and writes.
        /// </summary>
        internal class EnvSetting<TValue, TConverter> : IEnvSetting
            where TConverter : IStringConvertible<TValue>, new()
        {
            private string Key { get; }

            internal TValue Value
            {
                get
                {
                    // The value is fetched from the store on every read, so a change made
                    // elsewhere under the same Key shows up on the next access.
                    var converter = new TConverter();
                    var stringValue = Environment.Get(Key);
                    var typedValue = converter.FromStringRepresentation(stringValue);
                    return typedValue;
                }
                set
                {
                    var converter = new TConverter();
                    var stringValue = converter.ToStringRepresentation(value);

                    // do not set empty strings
                    if (string.IsNullOrEmpty(stringValue))
                    {
                        Environment.Unset(Key);
                    }
                    else
                    {
                        // Passing overwrite: true replaces any existing value under Key.
                        Environment.Set(Key, stringValue, overwrite: true);
                    }
                }
            }

            internal EnvSetting(string key)
            {
                Key = key;
            }

            /// <summary>
            /// Implemented explicitly, so this Unset can be called only through IEnvSetting. It
            /// removes the key without going through a converter.
            /// </summary>
            void IEnvSetting.Unset()
            {
                Environment.Unset(Key);
            }
        }
    }
}
