/*
 * Collects smart-card keys and certificates through the Windows CNG key storage API. Open must run
 * first, because it fills the provider list that GetKeys and GetCertificates walk. Both of those
 * skip the same three providers by name. For each remaining provider, GetKeys reads the provider's
 * user certificate store, then enumerates its stored keys, keeping RSA keys and every certificate
 * whose public key parses, and sorts the result; GetCertificates only reads the store. Failures
 * are logged through upper, and that provider is skipped or read only in part.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Versioning;
using System.Collections.Generic;

namespace Daldevel.Protocols.Core
{
    [SupportedOSPlatform("windows")]
    internal class Capi
    {
        /// <summary>
        /// Filled only by Open; until then it is empty, and GetKeys and GetCertificates add
        /// nothing.
        /// </summary>
        private readonly List<string> providers = new List<string>();
        private readonly Upper upper;

        public Capi(Upper upper)
        {
            this.upper = upper;
        }

        /// <summary>
        /// Mirrors the native key-name record that NCryptEnumKeys hands back; only pszName is read
        /// here.
        /// </summary>
        public struct NCryptKeyName
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string pszName;

            [MarshalAs(UnmanagedType.LPWStr)] public string pszAlgid;

            public uint dwLegacyKeySpec;
            public uint dwFlags;
        }

        /// <summary>
        /// Mirrors one entry of the native provider array from NCryptEnumStorageProviders; Open
        /// reads only pszName.
        /// </summary>
        public struct NCryptProviderName
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string pszName;

            [MarshalAs(UnmanagedType.LPWStr)] public string pszComment;
        }

        /// <summary>
        /// Property queried on a provider for a certificate store handle, which is then wrapped in
        /// an X509Store.
        /// </summary>
        private const string NCRYPT_USER_CERTSTORE_PROPERTY = "SmartCardUserCertStore";
        /// <summary>
        /// Asks CNG not to show any UI during the call.
        /// </summary>
        private const int NCRYPT_SILENT_FLAG = 0x00000040;
        /// <summary>
        /// Returned by NCryptEnumKeys when there are no more keys; unchecked keeps this high-bit
        /// HRESULT as a negative int.
        /// </summary>
        private const int NTE_NO_MORE_ITEMS = unchecked((int)0x8009002A);
        private const int ERROR_SUCCESS = 0;

        [DllImport("ncrypt.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int NCryptEnumKeys(IntPtr hProvider, string? pszScope, ref IntPtr ppKeyName, ref IntPtr ppEnumState, uint dwFlags);

        [DllImport("ncrypt.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int NCryptEnumStorageProviders(ref uint pdwProviderCount, ref IntPtr ppProviderList, uint dwFlags);

        [DllImport("ncrypt.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int NCryptExportKey(IntPtr hKey, IntPtr hExportKey, string pszBlobType, IntPtr pParameterList, [Out] byte[]? pbOutput, int cbOutput, out int pcbResult, int dwFlags);

        [DllImport("ncrypt.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int NCryptFreeBuffer(IntPtr pvInput);

        [DllImport("Ncrypt.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern int NCryptFreeObject(IntPtr hObject);

        [DllImport("ncrypt.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int NCryptGetProperty(IntPtr hObject, string pszProperty, out IntPtr pbOutput, int cbOutput, out int pcbResult, int dwFlags);

        [DllImport("Ncrypt.dll", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int NCryptOpenKey(
            IntPtr hProvider,
            out IntPtr hKey,
            [MarshalAs(UnmanagedType.LPWStr)] string szKeyName,
            int legacykeyspec,
            int flags);

        [DllImport("ncrypt.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int NCryptOpenStorageProvider(out IntPtr phProvider, string pszProviderName, uint dwFlags);

        /// <summary>
        /// Adds CapiKey entries for one provider in two passes: certificates from its store first,
        /// then its raw keys. A missing store is logged, but key enumeration still runs.
        /// </summary>
        private void CheckProvider(string provider, List<CapiKey> keys)
        {
            int ret = NCryptOpenStorageProvider(out var handle, provider, NCRYPT_SILENT_FLAG);
            if (ret != ERROR_SUCCESS)
            {
                this.upper.LogMessage($"Unable to open CAPI provider: {provider}, {Win32.GetError(ret)}");
                return;
            }

            // The property value is a pointer-sized handle, hence an output size of one IntPtr.
            ret = NCryptGetProperty(handle, NCRYPT_USER_CERTSTORE_PROPERTY, out var owner, Marshal.SizeOf(typeof(IntPtr)), out _, NCRYPT_SILENT_FLAG);
            if (ret == ERROR_SUCCESS)
            {
                using var store = new X509Store(owner);
                foreach (var cert in store.Certificates)
                {
                    this.ParseCertificate(cert, provider, keys);
                }
            }
            else
            {
                this.upper.LogMessage("No certificate store found (CAPI) " + Win32.GetError(ret));
            }

            // Starts at zero and carries the enumeration position between NCryptEnumKeys calls.
            var enumState = IntPtr.Zero;

            try
            {
                // Ends at NTE_NO_MORE_ITEMS, or logs and stops on any other error code.
                while (true)
                {
                    var ptrKeyName = IntPtr.Zero;

                    ret = NCryptEnumKeys(handle, null, ref ptrKeyName, ref enumState, NCRYPT_SILENT_FLAG);
                    if (ret == NTE_NO_MORE_ITEMS)
                    {
                        break;
                    }

                    if (ret != ERROR_SUCCESS)
                    {
                        this.upper.LogMessage($"Error enumerating keys for CAPI provider: {provider}, {Win32.GetError(ret)}");
                        break;
                    }

                    // Each key-name buffer is freed even when opening or parsing that key throws.
                    try
                    {
                        var keyName = Marshal.PtrToStructure<NCryptKeyName>(ptrKeyName);
                        using CngKey cngKey = CngKey.Open(keyName.pszName, new CngProvider(provider));
                        this.ParseRawKey(cngKey, provider, keys);
                    }
                    finally
                    {
                        NCryptFreeBuffer(ptrKeyName);
                    }
                }
            }
            finally
            {
                // The enumeration state and provider handle are released however the loop ends,
                // including when an exception escapes it.
                NCryptFreeBuffer(enumState);
                NCryptFreeObject(handle);
            }
        }

        public struct BCRYPT_RSAKEY_BLOB
        {
            public uint Magic;
            public int BitLength;
            public int cbPublicExp;
            public int cbModulus;
            public int cbPrime1;
            public int cbPrime2;
        }

        /// <summary>
        /// Walks the providers found by Open, skips three by name, and appends every certificate
        /// from each remaining provider's store.
        /// </summary>
        public void GetCertificates(List<X509Certificate2> certificates)
        {
            foreach (var provider in this.providers)
            {
                if (provider == "Microsoft Software Key Storage Provider"
                    || provider == "Microsoft Passport Key Storage Provider"
                    || provider == "Microsoft Platform Crypto Provider")
                {
                    continue;
                }

                this.GetCertificates(provider, certificates);
            }
        }

        /// <summary>
        /// Follows the same open-and-query steps as CheckProvider, but adds each certificate as it
        /// is, without parsing keys or enumerating raw keys.
        /// </summary>
        private void GetCertificates(string provider, List<X509Certificate2> certificates)

        {
            int ret = NCryptOpenStorageProvider(out var handle, provider, NCRYPT_SILENT_FLAG);
            if (ret != ERROR_SUCCESS)
            {
                this.upper.LogMessage($"Unable to open CAPI provider: {provider}, {Win32.GetError(ret)}");
                return;
            }

            ret = NCryptGetProperty(handle, NCRYPT_USER_CERTSTORE_PROPERTY, out var owner, Marshal.SizeOf(typeof(IntPtr)), out _, NCRYPT_SILENT_FLAG);
            if (ret == ERROR_SUCCESS)
            {
                using var store = new X509Store(owner);
                foreach (var cert in store.Certificates)
                {
                    certificates.Add(cert);
                }
            }
            else
            {
                this.upper.LogMessage("No certificate store found (CAPI) " + Win32.GetError(ret));
            }

            NCryptFreeObject(handle);
        }

        /// <summary>
        /// Gathers CapiKey entries from all non-skipped providers, sorts them with the default
        /// comparer for CapiKey, then appends them. Anything already in keys stays in front and is
        /// not re-sorted.
        /// </summary>
        public void GetKeys(List<PublicKey> keys)
        {
            List<CapiKey> rawKeys = new();
            foreach (var provider in this.providers)
            {
                if (provider == "Microsoft Software Key Storage Provider"
                    || provider == "Microsoft Passport Key Storage Provider"
                    || provider == "Microsoft Platform Crypto Provider")
                {
                    continue;
                }

                this.CheckProvider(provider, rawKeys);
            }

            rawKeys.Sort();
            keys.AddRange(rawKeys);
        }

        /// <summary>
        /// Reads count provider records from one native array, stepping by the struct's marshalled
        /// size, then frees the array. With three providers, records are read at offsets 0, 1 and 2
        /// times that size.
        /// </summary>
        public void Open()
        {
            var count = 0U;
            var providersPointer = IntPtr.Zero;

            if (NCryptEnumStorageProviders(ref count, ref providersPointer, NCRYPT_SILENT_FLAG) == ERROR_SUCCESS && count > 0)
            {
                var ptr = providersPointer;

                for (var i = 0U; i < count; i++)
                {
                    var providerName = Marshal.PtrToStructure<NCryptProviderName>(ptr);
                    this.providers.Add(providerName.pszName);
                    ptr = IntPtr.Add(ptr, Marshal.SizeOf<NCryptProviderName>());
                }
            }

            NCryptFreeBuffer(providersPointer);
        }

        /// <summary>
        /// Parses the certificate's DER into a public key. A null result skips the certificate, and
        /// a FailException from the CapiKey constructor is logged instead of stopping the scan.
        /// </summary>
        private void ParseCertificate(X509Certificate2 cert, string provider, List<CapiKey> keys)
        {
            var key = PublicKey.PublicFromDer(cert.RawDataMemory.Span, null, this.upper);
            if (key == null)
            {
                return;
            }

            try
            {
                keys.Add(new CapiKey(key, cert, provider));
            }
            catch (FailException e)
            {
                this.upper.LogMessage(e.Message);
            }
        }

        /// <summary>
        /// Only RSA keys are kept, and ExportParameters(false) takes just the modulus and exponent.
        /// Keys with any other algorithm return without adding anything.
        /// </summary>
        private void ParseRawKey(CngKey cngKey, string provider, List<CapiKey> keys)
        {
            CapiKey key;

            if (cngKey.Algorithm == CngAlgorithm.Rsa)
            {
                using var rsa = new RSACng(cngKey);
                var rsaParam = rsa.ExportParameters(false);
                var rsaKey = RsaKey.From(rsaParam.Modulus, rsaParam.Exponent);
                key = new CapiKey(rsaKey, cngKey.KeyName, provider);
            }
            else
            {
                return;
            }

            keys.Add(key);
        }
    }
}
