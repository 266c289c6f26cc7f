using System.Diagnostics;
using System.Runtime.InteropServices;
using Daldevel.Protocols.Core;
using Xunit;

namespace Daldevel.Protocols.Tests;

// A SoftHSM2 token (softhsm2) with an RSA and an EC key pair and a certificate made by opensc's pkcs11-tool, in a
// temporary folder: the keys and certificates that Smartcard lists, and log-ins to sshd with a token key and its PIN.
[Collection("ssh")]
public sealed class SmartcardTests(SshServer server) : IClassFixture<SmartcardTests.Token>, IDisposable
{
    public const string Module = "/usr/lib/softhsm/libsofthsm2.so";
    private const string Pin = "1234";

    // The token, made once: the library reads its configuration when the process first opens it.
    public sealed class Token : IDisposable
    {
        private readonly string folder = MakeToken();

        public void Dispose() => Directory.Delete(folder, true);
    }

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    // Sets a variable for this process's native libraries (the token's library) and the programs it starts.
    public static void SetNativeEnvironment(string name, string value)
    {
        setenv(name, value, 1);
        Environment.SetEnvironmentVariable(name, value);
    }

    public static string Output(string file, params string[] arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"{file} {string.Join(' ', arguments)}: {error}");
        return output;
    }

    private static string MakeToken()
    {
        var folder = Directory.CreateTempSubdirectory("dldhsm").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "tokens"));
        File.WriteAllText(Path.Combine(folder, "softhsm2.conf"), $"directories.tokendir = {folder}/tokens\nobjectstore.backend = file\n");
        SetNativeEnvironment("SOFTHSM2_CONF", Path.Combine(folder, "softhsm2.conf"));
        Output("softhsm2-util", "--init-token", "--free", "--label", "dld", "--pin", Pin, "--so-pin", "5678");
        string[] login = ["--module", Module, "--login", "--pin", Pin];
        Output("pkcs11-tool", [.. login, "--keypairgen", "--key-type", "rsa:2048", "--id", "01", "--label", "rsa"]);
        Output("pkcs11-tool", [.. login, "--keypairgen", "--key-type", "EC:prime256v1", "--id", "02", "--label", "ec"]);
        Output("openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", $"{folder}/cert.key", "-outform", "DER",
            "-out", $"{folder}/cert.der", "-days", "2", "-subj", "/CN=dldtoken");
        Output("pkcs11-tool", [.. login, "--write-object", $"{folder}/cert.der", "--type", "cert", "--id", "03", "--label", "cert"]);
        return folder;
    }

    private async Task<SftpClient> ConnectAsync(string pin, SetSmartCardCertificateMethod method = SetSmartCardCertificateMethod.PKCS)
    {
        var client = server.NewClient();
        client.TrySmartCardCertificateAuthentication = true;
        client.SmartcardMethod = method;
        client.Pin = new SecretString(pin);
        try
        {
            await client.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(60));
            return client;
        }
        catch
        {
            client.Dispose();
            throw;
        }
    }

    [Fact]
    public void ListsTheTokensKeysAndCertificates()
    {
        var smartcard = new Smartcard(new Upper(_ => { }));
        smartcard.AddProvider("PKCS11:" + Module);
        var keys = smartcard.GetKeys();
        Assert.Equal([SshKeyType.RSA, SshKeyType.ECDSA], keys.Select(k => k.Type).Order());
        Assert.All(keys, k => Assert.Equal(PublicKey.Provider.PKCS11, k.ProviderType));

        // The same public keys as OpenSSH reads from the token.
        var openssh = Output("ssh-keygen", "-D", Module);
        foreach (var key in keys)
        {
            Assert.Contains(PublicKey.Base64Blob(key, false), openssh);
        }

        var certificate = Assert.Single(smartcard.GetCertificates());
        Assert.Equal("CN=dldtoken", certificate.Subject);
    }

    [Theory]
    [InlineData("ssh-rsa", "RSA")]
    [InlineData("ecdsa-sha2-nistp256", "ECDSA")]
    public async Task TokenKeyLogsInWithItsPin(string type, string logged)
    {
        server.Start("PasswordAuthentication no", "KbdInteractiveAuthentication no");
        var line = Output("ssh-keygen", "-D", Module).Split('\n').First(l => l.StartsWith(type + " ") && !l.Contains("CN="));
        File.WriteAllText(server.AuthorizedKeys, line + "\n");
        DaldevelProtocols.Pkcs11ProviderPaths = [Module];
        using var client = await ConnectAsync(Pin);
        Assert.Equal(ConnectionState.Connected, client.State);
        Assert.Contains(server.Log, l => l.Contains("Accepted publickey") && l.Contains($"ssh2: {logged} "));
    }

    // CAPI, Pageant and the Windows PKCS#11 binding are chosen only on Windows: here the CAPI method and the Pageant
    // agent type go through PKCS#11 on Unix (and the OpenSSH agent).
    [Fact]
    public async Task WindowsSettingsTakeTheUnixPaths()
    {
        server.Start("PasswordAuthentication no", "KbdInteractiveAuthentication no");
        File.WriteAllText(server.AuthorizedKeys, Output("ssh-keygen", "-D", Module));
        DaldevelProtocols.Pkcs11ProviderPaths = [Module];
        DaldevelProtocols.SshAgentType = SshAgentType.PAGEANT;
        try
        {
            Assert.Equal(SshAgentType.OPENSSH, DaldevelProtocols.SshAgentType);
            var smartcard = new Smartcard(new Upper(_ => { }));
            smartcard.AddProvider("CAPI");
            Assert.Empty(smartcard.GetKeys());
            using var client = await ConnectAsync(Pin, SetSmartCardCertificateMethod.CAPI);
            Assert.Equal(ConnectionState.Connected, client.State);
        }
        finally
        {
            DaldevelProtocols.SshAgentType = SshAgentType.OPENSSH;
        }
    }

    [Fact]
    public async Task WrongPinFails()
    {
        server.Start("PasswordAuthentication no", "KbdInteractiveAuthentication no");
        File.WriteAllText(server.AuthorizedKeys, Output("ssh-keygen", "-D", Module));
        DaldevelProtocols.Pkcs11ProviderPaths = [Module];
        var error = await Assert.ThrowsAsync<FailException>(() => ConnectAsync("0000"));
        Assert.Equal(CompletionCode.FAIL_ABORTED, (CompletionCode)error.HResult);
    }

    public void Dispose() => DaldevelProtocols.Pkcs11ProviderPaths = null;
}
