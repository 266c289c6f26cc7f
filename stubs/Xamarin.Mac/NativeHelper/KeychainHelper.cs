// Stand-in for the program's own macOS bridge Daldevel.NativeHelper: the keychain's identities (a certificate with its
// private key). They are the PKCS#12 files (no password) in the folder Keychain of the folder that
// DALDEVEL_SETTINGS_DIR names, beside the generic passwords of the Security stand-in.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Foundation;

namespace Daldevel.NativeHelper
{
    public class KeychainIdentity : NSObject
    {
        internal KeychainIdentity(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        public X509Certificate2 Certificate { get; }

        public override IntPtr Handle => ObjCRuntime.Runtime.GetHandle(this);
    }

    public static class KeychainHelper
    {
        public static NSArray AllIdentitites
        {
            get
            {
                string folder = Security.SecKeyChain.Folder;
                if (folder == null || !Directory.Exists(folder))
                    return null;
                var handles = Directory.GetFiles(folder, "*.p12")
                    .Select(file => X509CertificateLoader.LoadPkcs12FromFile(file, null, X509KeyStorageFlags.Exportable))
                    .Where(certificate => certificate.HasPrivateKey)
                    .Select(certificate => (ObjCRuntime.NativeHandle)new KeychainIdentity(certificate).Handle)
                    .ToArray();
                return NSArray.FromIntPtrs(handles);
            }
        }

        public static NSObject[] ToManagedArray(this NSArray array)
        {
            return array.Items.ToArray();
        }

        public static KeychainCertificate GetCertificatePrivateKeyPair(string thumbprint)
        {
            NSArray identities = AllIdentitites;
            if (identities == null)
                return null;
            return identities.Items.OfType<KeychainIdentity>()
                .Where(identity => string.Equals(identity.Certificate.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase))
                .Select(identity => KeychainCertificate.FromIdentity(identity.Handle))
                .FirstOrDefault();
        }
    }

    public class KeychainCertificate
    {
        private KeychainCertificate(X509Certificate2 certificate)
        {
            X509Certificate2 = certificate;
        }

        public X509Certificate2 X509Certificate2 { get; }

        public X509Certificate2 Certificate => X509Certificate2;

        public System.Security.Cryptography.AsymmetricAlgorithm PrivateKey =>
            (System.Security.Cryptography.AsymmetricAlgorithm)X509Certificate2.GetRSAPrivateKey() ?? X509Certificate2.GetECDsaPrivateKey();

        public static KeychainCertificate FromIdentity(ObjCRuntime.NativeHandle identity)
        {
            return ObjCRuntime.Runtime.GetNSObject(identity) is KeychainIdentity found ? new KeychainCertificate(found.Certificate) : null;
        }
    }

    /// <summary>
    /// The identity picker sheet: no window can be shown, so the sheet ends at once with no identity chosen.
    /// </summary>
    public class ChooseIdentityPanel : NSObject
    {
        public static ChooseIdentityPanel SharedChooseIdentityPanel { get; } = new ChooseIdentityPanel();

        public IntPtr Identity { get; private set; }

        public string AlternateButtonTitle { get; set; }

        public void BeginSheet(AppKit.NSWindow docWindow, IntPtr modalDelegate, ObjCRuntime.Selector didEndSelector, IntPtr contextInfo, NSArray identities, string message)
        {
            Identity = IntPtr.Zero;
        }
    }
}
