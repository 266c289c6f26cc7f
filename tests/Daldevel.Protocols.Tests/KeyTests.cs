using System.Diagnostics;
using Xunit;

namespace Daldevel.Protocols.Tests;

// Key files of each type and format, checked against Debian's ssh-keygen, puttygen and ssh-add on temp files.
public sealed class KeyTests : IDisposable
{
    private const string Password = "secret pass";
    private readonly string dir = Directory.CreateTempSubdirectory("keys").FullName;

    public KeyTests()
    {
        PumpContext.Init();
    }

    public void Dispose() => Directory.Delete(dir, true);

    internal static string Run(string file, params string[] args)
    {
        var info = new ProcessStartInfo(file) { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        foreach (var arg in args)
        {
            info.ArgumentList.Add(arg);
        }

        using var process = Process.Start(info)!;
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"{file} {string.Join(' ', args)}: {error}");
        return output.Result;
    }

    // "type base64" of a public key line, without its comment.
    private static string PublicOf(string line) => string.Join(' ', line.Trim().Split(' ').Take(2));

    private string SshKeygen(string type, int bits, string password, string name)
    {
        var path = Path.Combine(dir, name);
        var args = new List<string> { "-q", "-t", type, "-N", password, "-C", $"{name} comment", "-f", path };
        if (bits > 0)
        {
            args.AddRange(["-b", bits.ToString()]);
        }

        Run("ssh-keygen", args.ToArray());
        return path;
    }

    // A copy of an OpenSSH key file in another format: PEM and PKCS8 by ssh-keygen, PuTTY v2 and v3 by puttygen.
    private string Convert(string path, string format, string password)
    {
        var copy = $"{path}.{format}";
        if (format is "PEM" or "PKCS8")
        {
            File.Copy(path, copy);
            Run("ssh-keygen", "-q", "-p", "-P", password, "-N", password, "-m", format, "-f", copy);
        }
        else
        {
            var passwordFile = Path.Combine(dir, "password");
            File.WriteAllText(passwordFile, password);
            Run("puttygen", path, "-O", "private", "--old-passphrase", passwordFile, "--new-passphrase", passwordFile,
                "--ppk-param", $"version={format[^1]}", "-o", copy);
        }

        return copy;
    }

    private static KeyConverter Load(string text, string? password)
    {
        var converter = new KeyConverter();
        var result = converter.Set(text, password == null ? null! : new SecretString(password));
        Assert.True(result == CompletionCode.SUCCESS, $"{result}: {converter.GetLogText()}");
        return converter;
    }

    public static TheoryData<string, int> Types => new()
    {
        { "rsa", 2048 }, { "ecdsa", 256 }, { "ecdsa", 384 }, { "ecdsa", 521 }, { "ed25519", 0 }, { "dsa", 1024 }
    };

    [Theory]
    [MemberData(nameof(Types))]
    public void LoadsEachFormatWithAndWithoutPassphrase(string type, int bits)
    {
        foreach (var password in new[] { "", Password })
        {
            var path = SshKeygen(type, bits, password, $"{type}{bits}{password.Length}");
            var expected = PublicOf(File.ReadAllText(path + ".pub"));
            // ssh-keygen writes OpenSSH files for ed25519 whatever -m says.
            var formats = type == "ed25519" ? new[] { "ppk2", "ppk3" } : new[] { "PEM", "PKCS8", "ppk2", "ppk3" };

            foreach (var format in formats.Prepend(""))
            {
                var file = format.Length == 0 ? path : Convert(path, format, password);
                using var converter = Load(File.ReadAllText(file), password.Length > 0 ? password : null);
                Assert.Equal(password.Length > 0, converter.GetIsCrypted());
                Assert.Equal(format switch
                {
                    "" => KeyConverter.FileFormat.OPEN_SSH,
                    "PEM" => KeyConverter.FileFormat.PKCS1_PEM,
                    "PKCS8" => KeyConverter.FileFormat.PKCS8_PEM,
                    _ => KeyConverter.FileFormat.PUTTY
                }, converter.GetFormat(file));
                Assert.Equal(CompletionCode.SUCCESS, converter.MakePublicOpenSshText());
                Assert.Equal(expected, PublicOf(converter.GetKeyText()));
                if (format is not ("PEM" or "PKCS8"))
                {
                    Assert.Equal($"{Path.GetFileName(path)} comment", converter.GetCommentText());
                }
            }
        }
    }

    [Theory]
    [MemberData(nameof(Types))]
    public void ConvertedFilesAreReadBySshKeygenAndPuttygen(string type, int bits)
    {
        var path = SshKeygen(type, bits, "", "key");
        var expected = PublicOf(File.ReadAllText(path + ".pub"));
        using var converter = Load(File.ReadAllText(path), null);
        var secret = new SecretString(Password);
        var passwordFile = Path.Combine(dir, "password");
        File.WriteAllText(passwordFile, Password);

        string Write(string name, CompletionCode result)
        {
            Assert.Equal(CompletionCode.SUCCESS, result);
            var file = Path.Combine(dir, name);
            File.WriteAllText(file, converter.GetKeyText());
            File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            return file;
        }

        var privateFiles = new List<string> { Write("openssh", converter.MakeOpenSshText(secret)) };
        if (type != "ed25519")
        {
            privateFiles.Add(Write("pkcs1", converter.MakePkcs1Text(secret)));
            privateFiles.Add(Write("pkcs1-3des", converter.MakePkcs1Text(secret, SshPkcs1Encryption.DES_EDE3_CBC)));
            privateFiles.Add(Write("pkcs8-pbes2", converter.MakePkcs8Text(secret, SshPkcs8Encryption.PBES2_AES_256_CBC)));
        }

        if (type != "ed25519")
        {
            // OpenSSL 3 reads DES (PKCS#8 PBES1, the code's default) only with its legacy provider.
            var pkcs8 = Write("pkcs8", converter.MakePkcs8Text(secret));
            Run("openssl", "pkcs8", "-provider", "legacy", "-provider", "default", "-in", pkcs8, "-passin", $"pass:{Password}",
                "-out", pkcs8 + ".plain");
            privateFiles.Add(pkcs8 + ".plain");
        }

        foreach (var file in privateFiles)
        {
            Assert.Equal(expected, PublicOf(Run("ssh-keygen", "-y", "-P", Password, "-f", file)));
        }

        var putty = Write("putty", converter.MakePuttyText(secret));
        Assert.Equal(expected, PublicOf(Run("puttygen", putty, "--old-passphrase", passwordFile, "-O", "public-openssh", "-o", "/dev/stdout")));

        var publicFiles = new List<(string, string)>
        {
            (Write("public", converter.MakePublicText()), "RFC4716")
        };
        if (type != "ed25519")
        {
            // ssh-keygen reads no Ed25519 PKCS#8 public key.
            publicFiles.Add((Write("public-pkcs8", converter.MakePublicPkcs8PemText()), "PKCS8"));
        }
        if (type == "rsa")
        {
            publicFiles.Add((Write("public-pkcs1", converter.MakePublicPkcs1PemText()), "PEM"));
        }

        foreach (var (file, format) in publicFiles)
        {
            Assert.Equal(expected, PublicOf(Run("ssh-keygen", "-i", "-m", format, "-f", file)));
        }

        DaldevelProtocolsHelper.StringFromPublicKeyFile(publicFiles[0].Item1, out var blob, out var comment);
        Assert.Equal(expected.Split(' ')[1], blob);
        Assert.Equal("key comment", comment);

        var oneLine = Write("public-openssh", converter.MakePublicOpenSshText());
        Assert.Equal(File.ReadAllText(path + ".pub").Trim(), File.ReadAllText(oneLine).Trim());
    }

    [Theory]
    [InlineData(SshKeyType.RSA, 3072)]
    [InlineData(SshKeyType.ECDSA, 384)]
    [InlineData(SshKeyType.ED25519, 256)]
    [InlineData(SshKeyType.DSA, 1024)]
    public void GeneratedKeysAreReadBySshKeygen(SshKeyType type, int bits)
    {
        using var converter = new KeyConverter();
        Assert.Equal(CompletionCode.SUCCESS, converter.Generate(type, bits));
        converter.SetCommentText("generated");
        Assert.Equal(type, converter.GetKeyType());
        Assert.Equal(CompletionCode.SUCCESS, converter.MakeOpenSshText(null!));
        var path = Path.Combine(dir, "generated");
        File.WriteAllText(path, converter.GetKeyText());
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);

        Assert.Equal(CompletionCode.SUCCESS, converter.MakePublicOpenSshText());
        Assert.Equal(converter.GetKeyText().Trim(), Run("ssh-keygen", "-y", "-f", path).Trim());
        Assert.StartsWith($"{bits} ", Run("ssh-keygen", "-l", "-f", path));
        Assert.Equal(bits, converter.GetBitCount());
    }

    [Theory]
    [InlineData(SshFingerprintType.MD5, "md5")]
    [InlineData(SshFingerprintType.SHA1, "sha1")]
    [InlineData(SshFingerprintType.SHA256, "sha256")]
    public void FingerprintsMatchSshKeygen(SshFingerprintType type, string hash)
    {
        var path = SshKeygen("ed25519", 0, "", "key");
        using var converter = new KeyConverter();
        Assert.Equal(CompletionCode.SUCCESS, converter.SetPublic(File.ReadAllText(path + ".pub")));

        // "256 SHA256:base64 comment (ED25519)"; MD5 is hex with colons, which the code writes in upper case.
        var expected = Run("ssh-keygen", "-l", "-E", hash, "-f", path + ".pub").Split(' ')[1].Split(':', 2)[1];
        Assert.Equal(type == SshFingerprintType.MD5 ? expected.ToUpperInvariant() : expected, converter.GetFingerprintText(type));
    }

    [Theory]
    [InlineData("")]
    [InlineData("PEM")]
    [InlineData("PKCS8")]
    [InlineData("ppk2")]
    [InlineData("ppk3")]
    public void WrongOrMissingPassphraseIsRefused(string format)
    {
        var path = SshKeygen("ecdsa", 256, Password, "key");
        var text = File.ReadAllText(format.Length == 0 ? path : Convert(path, format, Password));
        using var converter = new KeyConverter();

        Assert.Equal(CompletionCode.FAIL_NEED_PASSWORD, converter.Set(text, null!));
        Assert.Equal(CompletionCode.ErrorInvalidPassword, converter.Set(text, new SecretString("wrong")));
        // The public key of OpenSSH and PuTTY files is in clear.
        Assert.Equal(format is "" or "ppk2" or "ppk3" ? CompletionCode.SUCCESS : CompletionCode.FAIL, converter.SetPrivateAsPublic(text));
    }

    [Fact]
    public void CorruptFilesAreReported()
    {
        var path = SshKeygen("ed25519", 0, "", "key");
        var putty = File.ReadAllText(Convert(path, "ppk3", ""));
        using var converter = new KeyConverter();

        // A PuTTY file whose comment was changed fails its MAC; a file cut short and unknown text are no key; a public
        // blob cut short is refused by the blob reader.
        Assert.Equal(CompletionCode.FAIL_FILE_CORRUPTED, converter.Set(putty.Replace("key comment", "other comment"), null!));
        Assert.Equal(CompletionCode.FAIL_FILE_CORRUPTED, converter.Set(File.ReadAllText(path)[..200] + "\n-----END OPENSSH PRIVATE KEY-----\n", null!));
        Assert.Equal(CompletionCode.FAIL_FILE_TYPE_UNKNOWN, converter.Set("not a key", null!));
        Assert.Equal(CompletionCode.FAIL_PROTOCOL_ERROR, converter.SetPublic("ssh-ed25519 AAAAC3NzaC1lZDI1NTE5AAAAIA== comment"));
    }

    // ssh-keygen signs with rsa-sha2-512 for an RSA authority.
    [Theory]
    [InlineData("ed25519")]
    [InlineData("rsa")]
    [InlineData("ecdsa")]
    [InlineData("dsa")]
    public void CertificateIsCheckedAgainstItsAuthority(string caType)
    {
        var ca = SshKeygen(caType, 0, "", "ca");
        var path = SshKeygen("ecdsa", 256, "", "key");
        Run("ssh-keygen", "-q", "-s", ca, "-I", "id", "-n", "user", path + ".pub");
        var cert = File.ReadAllText(path + "-cert.pub");
        using var converter = new KeyConverter();

        Assert.Equal(CompletionCode.SUCCESS, converter.SetPublic(cert));
        Assert.Equal(KeyConverter.FileFormat.CERTIFICATE, converter.GetFormat(path + "-cert.pub"));
        Assert.Equal(CompletionCode.SUCCESS, converter.MakePublicOpenSshText());
        Assert.Equal(PublicOf(cert), PublicOf(converter.GetKeyText()));

        // Another principal under the same signature: the authority's signature no longer matches.
        var blob = System.Convert.FromBase64String(cert.Split(' ')[1]);
        var user = blob.AsSpan().IndexOf("user"u8);
        "uzer"u8.CopyTo(blob.AsSpan(user));
        Assert.Equal(CompletionCode.FAIL_PROTOCOL_ERROR, converter.SetPublic($"{cert.Split(' ')[0]} {System.Convert.ToBase64String(blob)}"));
    }
}
