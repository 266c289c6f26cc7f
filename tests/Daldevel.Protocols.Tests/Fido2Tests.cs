using System.Security.Cryptography;
using System.Text;
using Daldevel.Protocols.Core.Fido2;
using Xunit;

namespace Daldevel.Protocols.Tests;

// Security-key (sk-*) keys made by ssh-keygen through stubs/SecurityKeyProvider log in to Debian's sshd, the
// signature coming from the tests' software authenticator over CTAPHID and CTAP2 (no device nor uhid here).
[Collection("ssh")]
public sealed class Fido2Tests : IDisposable
{
    private const string KeysOnly = "PasswordAuthentication no\nKbdInteractiveAuthentication no";
    private readonly SshServer server;

    public Fido2Tests(SshServer server)
    {
        this.server = server;
        var repo = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "Daldevel.sln")))
        {
            repo = Path.GetDirectoryName(repo)!;
        }

        var provider = Path.Combine(server.Folder, "sk-provider.so");
        if (!File.Exists(provider))
        {
            KeyTests.Run("cc", "-shared", "-fPIC", "-o", provider, $"{repo}/stubs/SecurityKeyProvider/sk-provider.c", "-lcrypto");
        }

        Environment.SetEnvironmentVariable("SSH_SK_PROVIDER", provider);
    }

    public void Dispose() => Ctap2Client.Devices = null;

    private async Task<SftpClient> ConnectAsync(SoftAuthenticator authenticator, string key, Action<SftpClient>? setup = null,
        SoftAuthenticator? foreign = null)
    {
        Ctap2Client.Devices = foreign == null ? new SoftDeviceList(authenticator) : new SoftDeviceList(foreign, authenticator);
        server.Start(KeysOnly);
        var client = server.NewClient();
        client.SshKeyPath = key;
        setup?.Invoke(client);
        await client.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(60));
        return client;
    }

    // With two devices, each is asked without a touch whether it knows the credential; the one that does signs.
    [Theory]
    [InlineData("ecdsa-sk", false)]
    [InlineData("ed25519-sk", true)]
    public async Task SkKeyLogsInWithTheAuthenticatorsSignature(string type, bool isOtherDevice)
    {
        var key = server.NewKey(type);
        var authenticator = new SoftAuthenticator();
        var foreign = isOtherDevice ? new SoftAuthenticator { IsForeign = true } : null;
        using (var client = await ConnectAsync(authenticator, key, null, foreign))
        {
            Assert.Equal(ConnectionState.Connected, client.State);
        }

        Assert.Contains(server.Log, line => line.Contains("Accepted publickey") && line.Contains(type.ToUpperInvariant()));
        var requests = (foreign?.Requests ?? []).Concat(authenticator.Requests).ToList();
        Assert.All(requests, r => Assert.Equal(((byte)0x02, (object?)"ssh:"), (r.Command, r.Parameters[1L])));
        Assert.Equal(isOtherDevice ? [false, false, true] : [true],
            requests.Select(r => ((Dictionary<object, object?>)r.Parameters[5L]!)["up"]));
        Assert.Contains(authenticator.Reports, r => (r[5] & 0x80) == 0);

        DaldevelProtocolsHelper.StringFromPublicKeyFile(key + ".pub", out var blob, out _);
        Assert.Equal(File.ReadAllText(key + ".pub").Split(' ')[1], blob);
        using var converter = new KeyConverter();
        Assert.Equal(CompletionCode.SUCCESS, converter.Set(File.ReadAllText(key), new SecretString("")));
        Assert.Equal("test", converter.GetCommentText());
    }

    // The agent takes the key's whole identity: application, flags, key handle and reserved field.
    [Theory]
    [InlineData("ecdsa-sk")]
    [InlineData("ed25519-sk")]
    public void SkKeyGoesIntoTheAgent(string type)
    {
        var key = server.NewKey(type);
        using var agent = new AgentTests();
        DAgent.Create();
        try
        {
            DAgent.Start();
            Assert.Equal(CompletionCode.Success, DAgent.AddKeyFromFile(key));
            Assert.Contains($"test ({type.ToUpperInvariant()})", agent.SshAdd("-l"));
        }
        finally
        {
            DAgent.Release();
        }
    }

    [Fact]
    public async Task VerifyRequiredKeyTakesThePinAndAWrongPinFails()
    {
        var key = Path.Combine(server.Folder, $"id_uv_{Guid.NewGuid():N}");
        KeyTests.Run("ssh-keygen", "-q", "-t", "ed25519-sk", "-O", "verify-required", "-N", "", "-f", key);
        File.AppendAllText(server.AuthorizedKeys, File.ReadAllText(key + ".pub"));
        var authenticator = new SoftAuthenticator { Pin = "4321", IsUvRequired = true };

        using (var client = await ConnectAsync(authenticator, key, c => c.Pin = new SecretString("4321")))
        {
            Assert.Equal(ConnectionState.Connected, client.State);
        }

        Assert.Equal([0x06, 0x06, 0x02], authenticator.Requests.Select(r => r.Command));
        Assert.Equal(2L, authenticator.Requests[0].Parameters[2L]);
        Assert.Equal("ssh:", authenticator.Requests[1].Parameters[10L]);
        Assert.Equal(2L, authenticator.Requests[2].Parameters[7L]);

        var prompts = 0;
        var failure = await Assert.ThrowsAsync<FailException>(() => ConnectAsync(authenticator, key, c => c.Interactive += (_, question) =>
        {
            prompts++;
            question.Response = new SecretString("0000");
        }));
        Assert.Equal((int)CompletionCode.FAIL, failure.HResult);
        Assert.Equal(3, prompts);
        Assert.Equal(5, authenticator.PinRetries);
    }
}

public sealed class PinUvAuthProtocolTests
{
    // The shared secret is the whole 32-byte x-coordinate, also when it begins with zero bytes (1 in 256 agreements):
    // the authenticator derives the same AES key and reads what the client encrypts.
    [Fact]
    public void SharedSecretKeepsLeadingZeros()
    {
        using var authenticator = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        var point = authenticator.ExportParameters(false).Q;
        for (var tries = 0; tries < 20000; tries++)
        {
            var protocol = new PinUvAuthProtocol2();
            var cose = protocol.GetPublicKeyCose();
            using var platform = ECDiffieHellman.Create(new ECParameters
            {
                Curve = ECCurve.NamedCurves.nistP256,
                Q = new ECPoint { X = (byte[])cose[-2], Y = (byte[])cose[-3] }
            });
            var z = authenticator.DeriveRawSecretAgreement(platform.PublicKey);
            if (z[0] != 0)
            {
                continue;
            }

            protocol.EstablishSharedSecret(new Dictionary<int, object> { [1] = 2, [3] = -25, [-1] = 1, [-2] = point.X!, [-3] = point.Y! });
            var key = HKDF.DeriveKey(HashAlgorithmName.SHA256, z, 32, new byte[32], Encoding.ASCII.GetBytes("CTAP2 AES key"));
            var pinHash = PinUvAuthProtocol2.HashPin("1234");
            var encrypted = protocol.Encrypt(pinHash);
            using var aes = Aes.Create();
            aes.Key = key;
            Assert.Equal(pinHash, aes.DecryptCbc(encrypted[16..], encrypted[..16], PaddingMode.None));
            return;
        }

        Assert.Fail("no agreement with a leading zero byte");
    }
}
