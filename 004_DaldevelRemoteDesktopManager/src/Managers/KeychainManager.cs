/*
 * Stores strings, byte arrays and serialized objects as generic-password items in the macOS
 * keychain, keyed by service and account name. Saves first try to add an item and fall back to
 * updating it when the add fails, so one call covers both new and existing items. Objects are
 * serialized to text and encrypted with a salt. The salt is then encrypted with the machine name
 * and stored in front of the value, joined by a separator, and loading reverses these steps.
 * Certificates are looked up by thumbprint through a cache shared by all callers under a lock.
 * SelectCertificate shows an identity-picker sheet whose delegate returns the chosen certificate's
 * thumbprint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Security;
using LocalAuthentication;
using AppKit;
using Foundation;
using Daldevel.NativeHelper;
using Daldevel.RemoteDesktopManager.Properties;
using ObjCRuntime;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class KeychainManager
    {
        /// <summary>
        /// Maps thumbprint to certificate. Only hits are stored and entries are never removed, so a
        /// certificate added to the keychain later is found on the next lookup.
        /// </summary>
        private static readonly Hashtable certificateCache = new Hashtable();
        // The sheet holds its delegate by handle only: kept here until the next sheet, so it can't be collected while open.
        private static IdentityPanelDelegate identityPanelDelegate;

        /// <summary>
        /// Receives the end of the identity sheet and passes the chosen certificate's thumbprint to
        /// the caller's handler.
        /// </summary>
        private class IdentityPanelDelegate : NSObject
        {
            private Action<string> completeHandler;

            public IdentityPanelDelegate(Action<string> completeHandler)
            {
                this.completeHandler = completeHandler;
            }

            /// <summary>
            /// The handler is called only when returnCode is 1, the AppKit OK response. Cancel or
            /// any other code ends without a call.
            /// </summary>
            [Export("createPanelDidEnd:returnCode:contextInfo:")]
            void CreatePanelDidEnd(NSWindow sheet, int returnCode, IntPtr contextInfo)
            {
                if (completeHandler == null || returnCode != 1)
                    return;

                ChooseIdentityPanel panel = ChooseIdentityPanel.SharedChooseIdentityPanel;

                if (panel.Identity != IntPtr.Zero)
                {
                    // Nothing is reported when the identity yields no X509Certificate2.
                    KeychainCertificate certificate = KeychainCertificate.FromIdentity(panel.Identity);
                    if (certificate.X509Certificate2 != null)
                        completeHandler(certificate.X509Certificate2.Thumbprint);
                }
            }
        }
        
        /// <summary>
        /// Matches on service and account only. Returns false for any status other than Success,
        /// including an item that does not exist.
        /// </summary>
        public static bool DeleteObjectFromKeychain(string serviceName, string accountName)
        {
            SecRecord query = new SecRecord(SecKind.GenericPassword)
            {
                Service = serviceName,
                Account = accountName
            };
            
            var error = SecKeyChain.Remove(query);
            return error == SecStatusCode.Success;
        }
        
        /// <summary>
        /// Empty names throw. A missing item returns null after GetGenericPassword logs the
        /// failure.
        /// </summary>
        public static byte[] LoadByteArrayFromKeychain(string serviceName, string accountName)
        {
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentNullException(nameof(serviceName));

            if (string.IsNullOrEmpty(accountName))
                throw new ArgumentNullException(nameof(accountName));

            if (GetGenericPassword(serviceName, accountName, out byte[] value))
                return value;

            return null;
        }
        
        /// <summary>
        /// Expects the layout written by SaveObjectToEncryptedKeychainPassword: encrypted salt,
        /// separator, encrypted value. Passing machineName allows reading a value saved on another
        /// machine, because the salt was encrypted with that machine's name. A missing item returns
        /// default with no exception.
        /// </summary>
        public static T? LoadObjectFromEncryptedKeychainPassword<T>(string serviceName, string accountName, string machineName = null)
        {
            var serializer = SerializationManager.GetSerializer(typeof(T));

            if (!GetGenericPassword(serviceName, accountName, out string valueString))
                return default;

            int index = valueString.IndexOf(UnsafeEncryptionManager.Separator, StringComparison.Ordinal);
            var salt = string.Empty;

            // With no separator, index is -1 and the salt stays empty. Substring(0) then keeps the
            // whole string, which is decrypted with the empty salt.
            if (index > -1)
            {
                if (string.IsNullOrEmpty(machineName))
                {
                    machineName = Environment.MachineName;
                }
                salt = UnsafeEncryptionManager.DecryptWithSalt(valueString.Substring(0, index), UnsafeEncryptionManager.GetKey(), machineName);
            }

            valueString = valueString.Substring(index + 1);

            valueString = UnsafeEncryptionManager.DecryptWithSalt(valueString, UnsafeEncryptionManager.GetKey(), salt);

            // The decrypted text is read as UTF-8 XML. DTDs are ignored and character checking is
            // off, so characters invalid in XML do not stop deserialization.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(valueString)))
            {
                var xmlReader = XmlReader.Create(stream, new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, CheckCharacters = false});
                T returnedObject = (T)serializer.Deserialize(xmlReader);
                // Runs after deserialization; the object is passed as null when it does not
                // implement ISerializationEvents.
                UnsafeEncryptionManager.ExecuteAfterDeserialization(returnedObject as ISerializationEvents);
                return returnedObject;
            }
        }

        public static string LoadStringFromKeychain(string serviceName, string accountName)
        {
            if (string.IsNullOrEmpty(serviceName)) 
                throw new ArgumentNullException(nameof(serviceName));

            if (string.IsNullOrEmpty(accountName)) 
                throw new ArgumentNullException(nameof(accountName));

            if (GetGenericPassword(serviceName, accountName, out string value))
                return value;

            return null;
        }

        /// <summary>
        /// Returns false only when both add and update fail. For an existing item, the failed add
        /// is logged as an error before the update succeeds. An empty array skips the add and goes
        /// straight to update.
        /// </summary>
        public static bool SaveByteArrayToKeychain(string serviceName, string accountName, byte[] bytes)
        {
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentNullException(nameof(serviceName));

            if (string.IsNullOrEmpty(accountName))
                throw new ArgumentNullException(nameof(accountName));

            if (bytes == null)
                throw new ArgumentNullException(nameof(bytes));

            if (!AddGenericPassword(serviceName, accountName, bytes) && !UpdateGenericPassword(serviceName, accountName, bytes))
                return false;

            return true;
        }
        
        /// <summary>
        /// The salt is passed through CreateMachineSalt before any argument check. It encrypts the
        /// value, and is itself stored encrypted with the current machine name in front of the
        /// separator.
        /// </summary>
        public static bool SaveObjectToEncryptedKeychainPassword(string serviceName, string accountName, object value, string salt)
        {
            salt = UnsafeEncryptionManager.CreateMachineSalt(salt);
            
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentNullException(nameof(serviceName));

            if (string.IsNullOrEmpty(accountName))
                throw new ArgumentNullException(nameof(accountName));

            if (value == null)
                throw new ArgumentNullException(nameof(value));
            
            string valueString = SerializationManager.SaveObjectToString(value);

            // An object that serializes to nothing is not written and returns false.
            if (string.IsNullOrEmpty(valueString))
                return false;

            valueString = UnsafeEncryptionManager.EncryptWithSalt(valueString, UnsafeEncryptionManager.GetKey(), salt);
            
            string saveValue = UnsafeEncryptionManager.EncryptWithSalt(salt, UnsafeEncryptionManager.GetKey(), Environment.MachineName) + UnsafeEncryptionManager.Separator + valueString;
            
            if (!AddGenericPassword(serviceName, accountName, saveValue) && !UpdateGenericPassword(serviceName, accountName, saveValue))
                return false;
            
            return true;
        }

        /// <summary>
        /// An empty value fails the add, because AddGenericPassword rejects empty text, and so it
        /// can only overwrite an existing item through the update.
        /// </summary>
        public static bool SaveStringToKeychain(string serviceName, string accountName, string value)
        {
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentNullException(nameof(serviceName));

            if (string.IsNullOrEmpty(accountName))
                throw new ArgumentNullException(nameof(accountName));

            if (value == null)
                throw new ArgumentNullException(nameof(value));

            if (!AddGenericPassword(serviceName, accountName, value) && !UpdateGenericPassword(serviceName, accountName, value))
                return false;

            return true;
        }
        
        /// <summary>
        /// The lock makes the check and the cache fill one step, so two threads looking up the same
        /// thumbprint store one entry. A null thumbprint makes Hashtable throw, so callers check
        /// for empty first.
        /// </summary>
        public static KeychainCertificate FindCertificate(string thumbprint)
        {
            lock (certificateCache)
            {
                if (certificateCache.ContainsKey(thumbprint))
                    return certificateCache[thumbprint] as KeychainCertificate;

                KeychainCertificate certificate = KeychainHelper.GetCertificatePrivateKeyPair(thumbprint);
                
                if (certificate != null) 
                    certificateCache[thumbprint] = certificate;
                
                return certificate;
            }
        }
        
        /// <summary>
        /// True only when the certificate is found and carries a private key.
        /// </summary>
        public static bool IsCertificateHasPrivateKey(string thumbprint)
        {

            if (String.IsNullOrEmpty(thumbprint) || String.IsNullOrEmpty(thumbprint))
                return false;

            var certificate = FindCertificate(thumbprint);

            return certificate != null && certificate.PrivateKey != null;
        }

        /// <summary>
        /// True whenever the certificate is found, whether or not it has a private key.
        /// </summary>
        public static bool IsValidateCertificate(string thumbprint)
        {
            if (String.IsNullOrEmpty(thumbprint) || String.IsNullOrEmpty(thumbprint))
                return false;

            var certificate = FindCertificate(thumbprint);

            return certificate != null;
        }
        
        /// <summary>
        /// Returns without showing a sheet when there are no identities. Only identities with both
        /// a certificate and a private key are offered. They are sorted by the certificate's
        /// friendly name, and the panel receives the sorted native handles.
        /// </summary>
        public static void SelectCertificate(NSWindow sheetHost, string title, Action<string> completeHandler)
        {
            var identities = KeychainHelper.AllIdentitites;
            
            if (identities == null)
                return;

            var nativeIdentities = identities.ToManagedArray().Select(handleValue => handleValue.Handle).ToArray();
            
            if (nativeIdentities.Length == 0)
                return;
            
            Dictionary<NativeHandle, KeychainCertificate> result = new Dictionary<NativeHandle, KeychainCertificate>();
            
            foreach (NativeHandle nativeIdentity in nativeIdentities) {
                KeychainCertificate certificate = KeychainCertificate.FromIdentity(nativeIdentity);
            
                if (certificate != null && certificate.Certificate != null && certificate.PrivateKey != null)
                    result.Add(nativeIdentity, certificate);
            }
            
            var sortedCertificates = result.OrderBy(pair => pair.Value.X509Certificate2.FriendlyName).Select(identity => identity.Key).ToArray();
            
            var panel = ChooseIdentityPanel.SharedChooseIdentityPanel;
            panel.AlternateButtonTitle = UIResources.lblCancel;
            
            // Replacing the field lets the delegate of the previous sheet be collected.
            identityPanelDelegate = new IdentityPanelDelegate(completeHandler);
            panel.BeginSheet(sheetHost, identityPanelDelegate.Handle, new Selector("createPanelDidEnd:returnCode:contextInfo:"), IntPtr.Zero, NSArray.FromIntPtrs(sortedCertificates), title);
        }

        /// <summary>
        /// Empty text is rejected before the keychain is touched; other text is stored as UTF-8
        /// bytes.
        /// </summary>
        private static bool AddGenericPassword(string serviceName, string accountName, string password)
        {
            if (string.IsNullOrEmpty(password))
                return false;

            var passwordData = Encoding.UTF8.GetBytes(password);

            return AddGenericPassword(serviceName, accountName, passwordData);
        }

        /// <summary>
        /// A failure is logged with the status name and its numeric code; this includes an item
        /// that already exists.
        /// </summary>
        private static bool AddGenericPassword(string serviceName, string accountName, byte[] password)
        {
            if (string.IsNullOrEmpty(serviceName) || string.IsNullOrEmpty(accountName) || password.IsNullOrEmpty())
                return false;

            var result = SecKeyChain.AddGenericPassword(serviceName, accountName, password);

            if (result == SecStatusCode.Success)
                return true;
            LogManager.LogError($"{nameof(KeychainManager)}.{nameof(AddGenericPassword)} failed: {result} ({(int)result})");

            return false;
        }

        private static bool GetGenericPassword(string serviceName, string accountName, out string password)
        {
            if (GetGenericPassword(serviceName, accountName, out byte[] passwordData))
            {
                password = Encoding.UTF8.GetString(passwordData);
                return true;
            }

            password = null;
            return false;
        }

        /// <summary>
        /// Every failure is logged as an error, including a plain "not found". A load of a key that
        /// has never been saved therefore still writes an error entry.
        /// </summary>
        private static bool GetGenericPassword(string serviceName, string accountName, out byte[] password)
        {
            SecStatusCode result = SecKeyChain.FindGenericPassword(serviceName, accountName, out var pwdData);
            
            if (result == SecStatusCode.Success)
            {
                password = pwdData;
                return true;
            }

            password = null;
            LogManager.LogError($"{nameof(KeychainManager)}.{nameof(GetGenericPassword)} failed: {result} ({(int)result})");
            return false;
        }

        private static bool UpdateGenericPassword(string serviceName, string accountName, byte[] password)
        {
            return UpdateGenericPassword(serviceName, accountName, NSData.FromArray(password));
        }

        private static bool UpdateGenericPassword(string serviceName, string accountName, string password)
        {
            return UpdateGenericPassword(serviceName, accountName, NSData.FromString(password));
        }

        /// <summary>
        /// Both update overloads end here. The query selects the item by service and account, and
        /// the second record carries the new data.
        /// </summary>
        private static bool UpdateGenericPassword(string serviceName, string accountName, NSData password)
        {
            var query = new SecRecord(SecKind.GenericPassword) {
                Service = serviceName,
                Account = accountName
            };

            var recordToUpdate = new SecRecord(SecKind.GenericPassword) {
                Service = serviceName,
                Account = accountName,
                ValueData = password
            };
            
            var result = SecKeyChain.Update(query, recordToUpdate);
            
            if (result == SecStatusCode.Success)
                return true;
            LogManager.LogError($"{nameof(KeychainManager)}.{nameof(UpdateGenericPassword)} failed: {result} ({(int)result})");

            return false;
        }
    }
}
