using Xunit;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class KeychainTests
{
    [Fact]
    public void SecretsAreSavedUpdatedLoadedAndDeletedAndIdentitiesFoundByThumbprint()
    {
        using var settings = new Settings();

        Assert.True(KeychainManager.SaveStringToKeychain("Daldevel.Tests", "alice", "first"));
        Assert.True(KeychainManager.SaveStringToKeychain("Daldevel.Tests", "alice", "second"));
        Assert.Equal("second", KeychainManager.LoadStringFromKeychain("Daldevel.Tests", "alice"));
        Assert.True(KeychainManager.SaveByteArrayToKeychain("Daldevel.Tests", "bytes", new byte[] { 1, 2, 3 }));
        Assert.True(KeychainManager.SaveByteArrayToKeychain("Daldevel.Tests", "bytes", new byte[] { 4, 5 }));
        Assert.Equal(new byte[] { 4, 5 }, KeychainManager.LoadByteArrayFromKeychain("Daldevel.Tests", "bytes"));

        var info = new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.Duo, DuoUsername = "bob-the-user" };
        Assert.True(KeychainManager.SaveObjectToEncryptedKeychainPassword("Daldevel.Tests", "object", info, "some salt"));
        Assert.DoesNotContain("bob-the-user", File.ReadAllText(Path.Combine(settings.Folder, "Keychain", "passwords.json")));
        TwoFactorInfo loaded = KeychainManager.LoadObjectFromEncryptedKeychainPassword<TwoFactorInfo>("Daldevel.Tests", "object");
        Assert.Equal(TwoFactorAuthenticationType.Duo, loaded.AuthenticationType);
        Assert.Equal("bob-the-user", loaded.DuoUsername);

        Assert.True(KeychainManager.DeleteObjectFromKeychain("Daldevel.Tests", "alice"));
        Assert.Null(KeychainManager.LoadStringFromKeychain("Daldevel.Tests", "alice"));
        Assert.False(KeychainManager.DeleteObjectFromKeychain("Daldevel.Tests", "alice"));
        Assert.Equal(new byte[] { 4, 5 }, KeychainManager.LoadByteArrayFromKeychain("Daldevel.Tests", "bytes"));

        // An identity imported into the keychain is found by its thumbprint, in any case, with its private key.
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Daldevel keychain test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        File.WriteAllBytes(Path.Combine(settings.Folder, "Keychain", "test.p12"), certificate.Export(X509ContentType.Pkcs12));
        Assert.True(KeychainManager.IsValidateCertificate(certificate.Thumbprint.ToLowerInvariant()));
        Assert.True(KeychainManager.IsCertificateHasPrivateKey(certificate.Thumbprint));
        Assert.Equal(certificate.Thumbprint, KeychainManager.FindCertificate(certificate.Thumbprint).X509Certificate2.Thumbprint);
        Assert.False(KeychainManager.IsValidateCertificate(Convert.ToHexString(RandomNumberGenerator.GetBytes(20))));
        Assert.False(KeychainManager.IsValidateCertificate(""));
    }
}
