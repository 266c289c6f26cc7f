// Runs one job of the protocols library a run (dotnet run --project examples/Protocols without arguments lists them).
// Command sequences run through the internal runner over a plain TCP session, until the terminal views run them.
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using Daldevel.Protocols;
using Daldevel.Protocols.Core;

if (args.Length < 1)
{
    Console.Error.WriteLine("""
        usage: Protocols.Example <command> [arguments]
          tunnel <socks4|socks4a|socks5|http> <proxy-host> <proxy-port> <host> <port> [local-port] [proxy-user] [proxy-password]
                 a local port on 127.0.0.1 relays to host:port through the proxy, until Enter
          knock <host> <interval-ms> <tcp:port|udp:port>...
          helper error <code> | helper escape <text> | helper version
          sequence <host> <port> <step>...   steps: delay:<ms>:<text>  prompt:<regex>:<text>  (%c in a text: the clipboard)
          key info <file> [password]          the format, type, size, comment and public key of a key file
          key convert <file> <openssh|putty|pkcs1|pkcs8|public|public-openssh|public-pkcs1|public-pkcs8> [password] [new-password]
          key generate <rsa|dsa|ecdsa|ed25519> <bits> [new-password]   prints the new key in OpenSSH form
          key fingerprint <file> <md5|sha1|sha256>
          agent <list | add <file>... | add-text <file> <info> | remove <md5-fingerprint> | clear>
                 the key agent on $SSH_AUTH_SOCK (the keys stay in it after the run)
          smartcard <PKCS11:module>...     the keys and certificates of the tokens (the PIN is not needed)
          sftp [options] <user@host[:port]> <operation> [arguments]
                 ls <path>[/] | get <remote>... <local-dir> | put <local>... <remote-dir> | cat <remote> <bytes>
                 | write <remote> <text> | rename <path> <new-name> | rm <remote>... | mkdir <remote>
                 | cp <remote>... <remote-dir> | mv <remote>... <remote-dir> | exec <command>
                 options: --password <p> --key <file> --key-data <file> --key-password <p> --cert <file> --agent
                 --sudo <password>
                 --pkcs11 <module> --pin <pin>   the token's keys (the PIN is asked when not given or wrong)
                 --gssapi --delegate --gssapi-server <name>   Kerberos (the ticket of kinit), delegated to the server
                 --jump <user@host[:port]> --jump-password <p> --proxy <socks4|socks5|http>:<host>:<port>[:<user>:<password>]
                 --ciphers <list> --macs <list> --kex <list> --compress --preserve-time --overwrite --known-hosts <file>
                 --verbose <level>   (a missing password and an unknown host key are asked on the console)
          ftp [options] <user@host[:port]> <operation> [arguments]
                 ls <path> | get <remote>... <local-dir> | put <local>... <remote-dir> | cat <remote> <bytes>
                 | write <remote> <text> | rename <path> <new-name> | rm <remote>... | mkdir <remote> | mv <remote>... <remote-dir>
                 options: --password <p> --tls | --implicit-tls --known-certificates <file> --active
                 --proxy <socks4|socks5|http>:<host>:<port>[:<user>:<password>] --overwrite --verbose <level>
          tftp <host[:port]> <get <remote>... <local-dir> | put <local>... <remote-dir> | cat <remote> <bytes> | write <remote> <text>>
          webdav [options] <user@host[:port]> <operation> [arguments]
                 the operations of ftp, and cp <remote>... <remote-dir>; options: --password <p> --overwrite --verbose <level>
                 (a missing password and an unknown certificate are asked on the console; a file that exists is skipped)
          ssh [options] <user@host[:port]> [command]   a terminal session (XtermSsh): the shell, or the command on a pty
                 options: --password <p> --key <file> --key-password <p> --agent --forward-agent --x11 <display>
                 --xauthority <file> -L <host:port=host:port> -D <host:port> -R <host:port=host:port> (remote listens)
                 --env <NAME=value> --lang <culture> --size <columns>x<rows> --monitor --known-hosts <file> --verbose <level>
                 --record <file> --record-format <asciicast|standard>   the session recorded into the file
                 lines on standard input are typed into the session, then exit; the screen is printed at the end
          telnet [options] <[user@]host[:port]>   a terminal session (XtermTelnet); the user name and password are typed
                 at the server's prompts: --password <p> --user-prompt <text> (default "login: ")
                 --password-prompt <text> (default "Password: ") --term <type> --size <columns>x<rows>
                 --proxy <socks4|socks5|http|telnet>:<host>:<port>[:<user>:<password>] --proxy-command <text> --verbose <level>
                 lines on standard input are typed into the session; the screen is printed at the end
          local [--shell <path>] [--home <dir>] [--env <NAME=value>] [--size <columns>x<rows>]
                 a local shell on a pty (XtermLocal); lines on standard input are typed into it, then exit
          serial [options] <line>   a serial terminal session (XtermSerial) on the device, e.g. /dev/ttyUSB0
                 options: --baud <rate> --data-bits <5-8> --stop-bits <2: one, 3: one and a half, 4: two>
                 --parity <none|odd|even|mark|space> --flow <none|xonxoff|rtscts|dsrdtr> --size <columns>x<rows>
                 lines on standard input are sent with a carriage return; at their end the screen is printed
          play [--info] [--seek <ms>] [--max-idle <ms>] <file>   a recording (asciicast or the binary format): its length
                 and sizes, or played (or shown at a time) in the player view (XtermPlayer); the screen is printed at the end
          scp [--password <p>] [--key <file>] [--known-hosts <file>] <user@host[:port]> <operation> [arguments]
                 ls <dir> | get <remote>... <local-dir> | put <local>... <remote-dir>   (the SCP engine: scp -f/-t, ls -l)
        """);
    return 2;
}

// Callbacks come one at a time, in order, on one thread, as on a UI thread.
var pump = new BlockingCollection<(SendOrPostCallback, object?)>();
new Thread(() => { foreach (var (callback, state) in pump.GetConsumingEnumerable()) callback(state); }) { IsBackground = true }.Start();
SynchronizationContext.SetSynchronizationContext(new PumpContext(pump));
DaldevelProtocols.Initialize();
var a = args.Skip(1).ToArray();

switch (args[0])
{
    case "tunnel":
    {
        var tunnel = new ProxyTunnel
        {
            ProxyType = a[0] switch
            {
                "socks4" => ProxyType.PROXY_TYPE_SOCKS4,
                "socks4a" => ProxyType.PROXY_TYPE_SOCKS4A,
                "socks5" => ProxyType.PROXY_TYPE_SOCKS5,
                "http" => ProxyType.PROXY_TYPE_HTTP,
                _ => throw new ArgumentException($"unknown proxy type {a[0]}")
            },
            ProxyHost = a[1],
            ProxyPort = int.Parse(a[2]),
            Host = a[3],
            Port = int.Parse(a[4]),
            LocalHost = "127.0.0.1",
            LocalPort = a.Length > 5 ? int.Parse(a[5]) : 0,
            ProxyUser = a.Length > 6 ? a[6] : null!,
            ProxyPassword = a.Length > 7 ? new SecretString(a[7]) : null!
        };
        var completed = new TaskCompletionSource<CompletionCode>();
        tunnel.Completed += (_, code) => completed.TrySetResult(code);
        tunnel.Log += (_, type, text) => Console.Error.WriteLine($"{type}: {text}");
        tunnel.Interactive += (_, question) =>
        {
            Console.Error.Write($"{question.Prompt} ");
            question.Response = Console.ReadLine();
        };
        tunnel.Connect();
        var result = await completed.Task;
        Console.WriteLine(result == CompletionCode.SUCCESS
            ? $"listening on 127.0.0.1:{tunnel.LocalPort}"
            : $"failed: {DaldevelProtocolsHelper.StringFromError(result)}");
        if (result != CompletionCode.SUCCESS)
        {
            return 1;
        }

        Console.ReadLine();
        tunnel.Disconnect();
        break;
    }
    case "knock":
    {
        var client = new PortKnockClient
        {
            Host = a[0],
            Interval = int.Parse(a[1]),
            KnockSequence = a.Skip(2).Select(k => k.Split(':')).Select(k => new PortKnockClient.Knock(
                k[0] == "udp" ? PortKnockClient.PortType.UDP : PortKnockClient.PortType.TCP, int.Parse(k[1]))).ToArray(),
            VerboseLevel = 1
        };
        var completed = new TaskCompletionSource();
        client.Completed += (_, _) => completed.TrySetResult();
        client.Log += (_, _, text) => Console.WriteLine(text);
        client.BeginKnock();
        await completed.Task;
        Console.WriteLine(DaldevelProtocolsHelper.StringFromError(client.DisconnectionReason));
        return client.DisconnectionReason == CompletionCode.SUCCESS ? 0 : 1;
    }
    case "helper":
        Console.WriteLine(a[0] switch
        {
            "error" => DaldevelProtocolsHelper.StringFromError(int.Parse(a[1])),
            "escape" => Convert.ToHexString(Encoding.UTF8.GetBytes(DaldevelProtocolsHelper.SequenceFromString(a[1]))),
            _ => DaldevelProtocols.Version
        });
        break;
    case "sequence":
    {
        var sequence = new CommandSequence();
        foreach (var step in a.Skip(2))
        {
            var parts = step.Split(':', 3);
            var text = parts[2].Split("%c");
            var segments = text.SelectMany((t, i) => i == 0
                ? new CommandSequence.Segment[] { new CommandSequence.Segment.Text(t) }
                : [new CommandSequence.Segment.Clipboard(), new CommandSequence.Segment.Text(t)]).ToList();
            if (parts[0] == "delay")
            {
                sequence.AddCommand(segments, int.Parse(parts[1]));
            }
            else
            {
                sequence.AddCommand(segments, parts[1], 10000, true);
            }
        }

        var result = CompletionCode.SUCCESS;
        var upper = new Upper(callback =>
        {
            if (callback is CallbackGetClipboard clipboard)
            {
                clipboard.Response = Environment.GetEnvironmentVariable("CLIPBOARD") ?? string.Empty;
            }
            else if (callback is CallbackSequenceComplete complete)
            {
                result = complete.Result;
            }
        });
        using var client = new TcpClient(a[0], int.Parse(a[1]));
        var stream = client.GetStream();
        var runner = new CommandSequenceRunner(sequence, upper, (data, cancel) => stream.WriteAsync(data, cancel).AsTask());
        var reading = Task.Run(async () =>
        {
            var buffer = new byte[4096];
            int n;
            while ((n = await stream.ReadAsync(buffer)) > 0)
            {
                runner.OnData(buffer.AsSpan(0, n));
                Console.Write(Encoding.UTF8.GetString(buffer, 0, n));
            }
        });
        await runner.RunAsync();
        await Task.WhenAny(reading, Task.Delay(1000));
        await sequence.tcs.Task;
        await Task.Delay(100);
        Console.WriteLine();
        Console.WriteLine($"sequence: {DaldevelProtocolsHelper.StringFromError(result)}");
        return result == CompletionCode.SUCCESS ? 0 : 1;
    }
    case "key":
    {
        using var converter = new KeyConverter();
        var passwordIndex = a[0] == "convert" ? 3 : 2;
        var password = a.Length > passwordIndex && a[0] is "info" or "convert" ? new SecretString(a[passwordIndex]) : null!;
        var result = a[0] switch
        {
            "generate" => converter.Generate(Enum.Parse<SshKeyType>(a[1], true), int.Parse(a[2])),
            "fingerprint" when File.ReadAllText(a[1]).Contains("PRIVATE") || File.ReadAllText(a[1]).StartsWith("PuTTY")
                => converter.SetPrivateAsPublic(File.ReadAllText(a[1])),
            "fingerprint" => converter.SetPublic(File.ReadAllText(a[1])),
            _ => converter.Set(File.ReadAllText(a[1]), password)
        };
        if (result == CompletionCode.SUCCESS)
        {
            var newPassword = a[0] == "generate" ? (a.Length > 3 ? new SecretString(a[3]) : null!) : a.Length > 4 ? new SecretString(a[4]) : null!;
            switch (a[0])
            {
                case "info":
                    result = converter.MakePublicOpenSshText();
                    Console.WriteLine($"format: {converter.GetFormat(a[1])}, type: {converter.GetAlgo()}, bits: {converter.GetBitCount()}, " +
                        $"encrypted: {converter.GetIsCrypted()}, comment: {converter.GetCommentText()}");
                    break;
                case "fingerprint":
                    Console.WriteLine(converter.GetFingerprintText(Enum.Parse<SshFingerprintType>(a[2], true)));
                    break;
                case "generate":
                    result = converter.MakeOpenSshText(newPassword);
                    break;
                default:
                    result = a[2] switch
                    {
                        "openssh" => converter.MakeOpenSshText(newPassword),
                        "putty" => converter.MakePuttyText(newPassword),
                        "pkcs1" => converter.MakePkcs1Text(newPassword),
                        "pkcs8" => converter.MakePkcs8Text(newPassword),
                        "public" => converter.MakePublicText(),
                        "public-openssh" => converter.MakePublicOpenSshText(),
                        "public-pkcs1" => converter.MakePublicPkcs1PemText(),
                        "public-pkcs8" => converter.MakePublicPkcs8PemText(),
                        _ => throw new ArgumentException($"unknown format {a[2]}")
                    };
                    break;
            }

            Console.Write(converter.GetKeyText());
        }

        if (result != CompletionCode.SUCCESS)
        {
            Console.Error.WriteLine($"failed: {DaldevelProtocolsHelper.StringFromError(result)} {converter.GetLogText()}");
            return 1;
        }

        break;
    }
    case "agent":
    {
        DAgent.Log += (_, _, text) => Console.Error.WriteLine(text);
        DAgent.NeedKeyPassword += (path, info) =>
        {
            Console.Error.Write($"password of {path ?? info}: ");
            return new SecretString(Console.ReadLine() ?? string.Empty);
        };
        DAgent.ActionOnClose = DAgent.CloseMode.KEEP_ALL;
        DAgent.Create();
        DAgent.Start();
        if (!DAgent.IsRunning)
        {
            return 1;
        }

        var results = a[0] switch
        {
            "add" => a.Skip(1).Select(path => DAgent.AddKeyFromFile(path)).ToArray(),
            "add-text" => [DAgent.AddKeyFromText(File.ReadAllText(a[1]), a[2])],
            _ => []
        };
        if (a[0] == "remove")
        {
            var key = DAgent.GetKeyList().SingleOrDefault(k => k.Fingerprint.Equals(a[1].Replace(":", ""), StringComparison.OrdinalIgnoreCase));
            if (key is null)
            {
                Console.Error.WriteLine($"failed: no key has the fingerprint {a[1]}");
                return 1;
            }

            DAgent.RemoveKey(key);
        }
        else if (a[0] == "clear")
        {
            DAgent.RemoveAllKeys();
        }

        foreach (var key in DAgent.GetKeyList())
        {
            Console.WriteLine($"{key.BitCount} {key.Fingerprint} {key.Comment} ({key.Algorithm})");
        }

        DAgent.Release();
        foreach (var result in results.Where(r => r != CompletionCode.SUCCESS))
        {
            Console.Error.WriteLine($"failed: {DaldevelProtocolsHelper.StringFromError(result)}");
        }

        return results.All(r => r == CompletionCode.SUCCESS) ? 0 : 1;
    }
    case "sftp":
    {
        var options = new Dictionary<string, string>();
        var i = 0;
        for (; a[i].StartsWith("--"); i++)
        {
            options[a[i][2..]] = a[i][2..] is "agent" or "compress" or "preserve-time" or "overwrite" or "gssapi" or "delegate" ? "" : a[++i];
        }

        string? Option(string name) => options.TryGetValue(name, out var value) ? value : null;
        SecretString? Secret(string name) => Option(name) is { } value ? new SecretString(value) : null;
        string[]? List(string name) => Option(name)?.Split(',');
        (string user, string host, int port) Destination(string text)
        {
            var at = text.Split('@', 2);
            var hostPort = at[1].Split(':');
            return (at[0], hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : 22);
        }

        var (user, host, port) = Destination(a[i]);
        var operation = a[i + 1];
        var rest = a[(i + 2)..];
        DaldevelProtocols.SshKnownHostsPath = Option("known-hosts");
        using var client = new SftpClient
        {
            User = user, Host = host, Port = port, Password = Secret("password"), SshKeyPath = Option("key"),
            SshKeyData = Option("key-data") is { } keyData ? File.ReadAllText(keyData) : null,
            SshKeyPassword = Secret("key-password"), SshCertificateData = Option("cert") is { } cert ? File.ReadAllText(cert) : null,
            UseAgent = options.ContainsKey("agent"), Compression = options.ContainsKey("compress"),
            PreserveTime = options.ContainsKey("preserve-time"), VerboseLevel = short.Parse(Option("verbose") ?? "0"),
            SelectedAlgorithms = new SshAlgorithms { Ciphers = List("ciphers"), Macs = List("macs"), KeyExchanges = List("kex") },
            GssapiAuthentication = options.ContainsKey("gssapi"), GssapiDelegation = options.ContainsKey("delegate"),
            GssapiServerName = Option("gssapi-server")
        };
        if (Option("pkcs11") is { } module)
        {
            DaldevelProtocols.Pkcs11ProviderPaths = [module];
            client.TrySmartCardCertificateAuthentication = true;
            client.SmartcardMethod = SetSmartCardCertificateMethod.PKCS;
            client.Pin = Secret("pin");
        }

        if (Option("jump") is { } jump)
        {
            var (jumpUser, jumpHost, jumpPort) = Destination(jump);
            client.Jumps = [new SshJump { User = jumpUser, Host = jumpHost, Port = jumpPort, Password = Secret("jump-password") }];
        }

        if (Option("proxy")?.Split(':') is { } proxy)
        {
            client.ProxyType = proxy[0] switch
            {
                "socks4" => ProxyType.PROXY_TYPE_SOCKS4,
                "socks5" => ProxyType.PROXY_TYPE_SOCKS5,
                "http" => ProxyType.PROXY_TYPE_HTTP,
                _ => throw new ArgumentException($"unknown proxy type {proxy[0]}")
            };
            client.ProxyHost = proxy[1];
            client.ProxyPort = int.Parse(proxy[2]);
            client.ProxyUser = proxy.Length > 3 ? proxy[3] : null;
            client.ProxyPassword = proxy.Length > 4 ? new SecretString(proxy[4]) : null;
        }

        client.Log += (_, type, text) => Console.Error.Write($"{type}: {text}");
        client.Interactive += (_, question) =>
        {
            Console.Error.Write($"{question.Prompt} ");
            question.Response = Console.ReadLine();
        };
        client.SshServerAuthentication += (_, code, fingerprint) =>
        {
            Console.Error.Write($"{code} host key SHA256:{fingerprint}; remember (r), this time (o) or refuse (n)? ");
            return Console.ReadLine() switch
            {
                "r" => SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_REMEMBER,
                "o" => SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ONE_TIME,
                _ => SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT
            };
        };
        client.FileExist += (_, name) =>
        {
            if (options.ContainsKey("overwrite"))
            {
                return FileExistsResponse.FILE_EXISTS_OVERWRITE_ALL;
            }

            Console.Error.Write($"{name} exists; overwrite (o), skip (s) or abort (a)? ");
            return Console.ReadLine() switch
            {
                "o" => FileExistsResponse.FILE_EXISTS_OVERWRITE,
                "s" => FileExistsResponse.FILE_EXISTS_SKIP,
                _ => FileExistsResponse.FILE_EXISTS_ABORT
            };
        };
        try
        {
            await client.ConnectAsync();
        }
        catch (FailException e)
        {
            Console.Error.WriteLine($"failed: {DaldevelProtocolsHelper.StringFromError((CompletionCode)e.HResult)}");
            return 1;
        }

        var cancel = new CancellationTokenSource();
        var mode = options.ContainsKey("overwrite") ? TransferMode.TRANSFER_MODE_OVERWRITE : TransferMode.TRANSFER_MODE_NORMAL;
        var memory = operation == "cat" ? new byte[int.Parse(rest[1])] : [];
        var result = operation switch
        {
            "ls" => await client.ListAsync(rest[0], cancel),
            "get" => await client.DownloadAsync(rest[..^1], rest[^1], null, cancel, null, mode),
            "put" => await client.UploadAsync(rest[..^1], rest[^1], null, cancel, null),
            "cat" => await client.DownloadAsync(rest[0], memory, null, cancel, null),
            "write" => await client.UploadAsync(Encoding.UTF8.GetBytes(rest[1]), rest[0], null, cancel, null),
            "rename" => await client.RenameAsync(rest[0], rest[1], cancel),
            "rm" => await client.DeleteAsync(rest, cancel),
            "mkdir" => await client.NewDirAsync(rest[0], cancel),
            "cp" => await client.CopyAsync(rest[..^1], rest[^1], cancel),
            "mv" => await client.MoveAsync(rest[..^1], rest[^1], cancel),
            "exec" => await client.ExecuteAsync(rest[0], Secret("sudo"), cancel),
            _ => throw new ArgumentException($"unknown operation {operation}")
        };
        foreach (var item in result.List ?? [])
        {
            Console.WriteLine($"{(item.IsDirectory ? "d" : "-")} {item.Size,12} {item.LastModified:u} {item.Name}");
        }

        foreach (var item in result.Details ?? [])
        {
            Console.WriteLine($"{item.Name}: {DaldevelProtocolsHelper.StringFromError(item.Result)}");
        }

        Console.Write(operation == "cat" ? Encoding.UTF8.GetString(memory) : result.Reply);
        client.Disconnect();
        if (result.Result != CompletionCode.SUCCESS)
        {
            Console.Error.WriteLine($"failed: {DaldevelProtocolsHelper.StringFromError(result.Result)}");
            return 1;
        }

        break;
    }
    case "smartcard":
    {
        var smartcard = new Smartcard(new Upper(_ => { }));
        foreach (var provider in a)
        {
            smartcard.AddProvider(provider);
        }

        foreach (var key in smartcard.GetKeys())
        {
            key.GetAlgo(out var algo, out var bits, out _);
            Console.WriteLine($"key {algo} {bits} {key.AlgoName} {PublicKey.Base64Blob(key, false)}");
        }

        foreach (var certificate in smartcard.GetCertificates())
        {
            Console.WriteLine($"certificate {certificate.Subject} {certificate.NotAfter:u} {certificate.Thumbprint}");
        }

        break;
    }
    case "ftp":
    case "tftp":
    case "webdav":
    {
        var options = new Dictionary<string, string>();
        var i = 0;
        for (; a[i].StartsWith("--"); i++)
        {
            options[a[i][2..]] = a[i][2..] is "tls" or "implicit-tls" or "active" or "overwrite" ? "" : a[++i];
        }

        string? Option(string name) => options.TryGetValue(name, out var value) ? value : null;
        var at = a[i].Split('@', 2);
        var hostPort = at[^1].Split(':');
        var operation = a[i + 1];
        var rest = a[(i + 2)..];
        SecretString? password = Option("password") is { } p ? new SecretString(p) : null;
        short verbose = short.Parse(Option("verbose") ?? "0");
        var mode = options.ContainsKey("overwrite") || args[0] == "tftp" ? TransferMode.TRANSFER_MODE_OVERWRITE : TransferMode.TRANSFER_MODE_DETECT_CONFLICTS;
        var memory = operation == "cat" ? new byte[int.Parse(rest[1])] : [];
        DaldevelProtocols.SslCertificateKnownHostsPath = Option("known-certificates");

        async Task<int> RunAsync<T>(TransferClient<T> client, Func<nint> start) where T : TransferResult
        {
            if (hostPort.Length > 1)
            {
                client.Port = int.Parse(hostPort[1]);
            }

            client.Host = hostPort[0];
            client.VerboseLevel = verbose;
            client.Log += (_, type, text) => Console.Error.Write($"{type}: {text}");
            client.Interactive += (_, question) =>
            {
                Console.Error.Write($"{question.Prompt} ");
                question.Response = Console.ReadLine();
            };
            client.SslCertificateVerify += (_, code, certificate) =>
            {
                Console.Error.Write($"{code}: {certificate.Subject} ({certificate.GetCertHashString()}); remember (r), this time (o) or refuse (n)? ");
                return Console.ReadLine() switch
                {
                    "r" => SslCertificateVerifyResponse.SSL_CERTIFICATE_REMEMBER,
                    "o" => SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME,
                    _ => SslCertificateVerifyResponse.SSL_CERTIFICATE_ABORT
                };
            };
            try
            {
                await client.ConnectAsync();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"failed: {(e is FailException ? DaldevelProtocolsHelper.StringFromError((CompletionCode)e.HResult) : e.Message)}");
                return 1;
            }

            var id = start();
            var result = await client.WaitTransferAsync(id);
            if (result.IsResumable)
            {
                foreach (var item in result.Details.Where(d => d.Result == CompletionCode.FAIL_FILE_DOES_EXIST))
                {
                    Console.Error.WriteLine($"{item.Name} exists (--overwrite to replace)");
                }

                if (client.ResumeSkipAll(id) != 0)
                {
                    result = await client.WaitTransferAsync(id);
                }
            }

            foreach (var item in result.List ?? [])
            {
                Console.WriteLine($"{(item.IsDirectory ? "d" : "-")} {item.Size,12} {item.LastModified:u} {item.Name}");
            }

            foreach (var item in result.Details ?? [])
            {
                Console.WriteLine($"{item.Name}: {DaldevelProtocolsHelper.StringFromError(item.Result)}");
            }

            Console.Write(operation == "cat" ? Encoding.UTF8.GetString(memory) : "");
            client.Disconnect();
            if (result.Result != CompletionCode.SUCCESS)
            {
                Console.Error.WriteLine($"failed: {DaldevelProtocolsHelper.StringFromError(result.Result)}");
                return 1;
            }

            return 0;
        }

        if (args[0] == "tftp")
        {
            using var tftp = new TftpClient();
            return await RunAsync(tftp, () => operation switch
            {
                "get" => tftp.Download(rest[..^1], rest[^1], mode),
                "put" => tftp.Upload(rest[..^1], rest[^1], mode),
                "cat" => tftp.Download(rest[0], memory),
                "write" => tftp.Upload(Encoding.UTF8.GetBytes(rest[1]), rest[0]),
                _ => throw new ArgumentException($"unknown operation {operation}")
            });
        }

        if (args[0] == "webdav")
        {
            using var webDav = new WebDavClient { User = at.Length > 1 ? at[0] : null, Password = password };
            return await RunAsync(webDav, () => operation switch
            {
                "ls" => webDav.List(rest[0]),
                "get" => webDav.Download(rest[..^1], rest[^1], mode),
                "put" => webDav.Upload(rest[..^1], rest[^1], mode),
                "cat" => webDav.Download(rest[0], memory),
                "write" => webDav.Upload(Encoding.UTF8.GetBytes(rest[1]), rest[0]),
                "rename" => webDav.Rename(rest[0], rest[1], mode),
                "rm" => webDav.Delete(rest),
                "mkdir" => webDav.NewDir(rest[0]),
                "cp" => webDav.Copy(rest[..^1], rest[^1], mode),
                "mv" => webDav.Move(rest[..^1], rest[^1], mode),
                _ => throw new ArgumentException($"unknown operation {operation}")
            });
        }

        using var ftp = new FtpClient(!options.ContainsKey("active"))
        {
            User = at.Length > 1 ? at[0] : null, Password = password,
            UseSsl = options.ContainsKey("tls") || options.ContainsKey("implicit-tls"), ImplicitSsl = options.ContainsKey("implicit-tls")
        };
        if (Option("proxy")?.Split(':') is { } proxy)
        {
            ftp.ProxyType = proxy[0] switch
            {
                "socks4" => ProxyType.PROXY_TYPE_SOCKS4,
                "socks5" => ProxyType.PROXY_TYPE_SOCKS5,
                "http" => ProxyType.PROXY_TYPE_HTTP,
                _ => throw new ArgumentException($"unknown proxy type {proxy[0]}")
            };
            ftp.ProxyHost = proxy[1];
            ftp.ProxyPort = int.Parse(proxy[2]);
            ftp.ProxyUser = proxy.Length > 3 ? proxy[3] : null;
            ftp.ProxyPassword = proxy.Length > 4 ? new SecretString(proxy[4]) : null;
        }

        return await RunAsync(ftp, () => operation switch
        {
            "ls" => ftp.List(rest[0]),
            "get" => ftp.Download(rest[..^1], rest[^1], mode),
            "put" => ftp.Upload(rest[..^1], rest[^1], mode),
            "cat" => ftp.Download(rest[0], memory),
            "write" => ftp.Upload(Encoding.UTF8.GetBytes(rest[1]), rest[0]),
            "rename" => ftp.Rename(rest[0], rest[1], mode),
            "rm" => ftp.Delete(rest),
            "mkdir" => ftp.NewDir(rest[0]),
            "mv" => ftp.Move(rest[..^1], rest[^1], mode),
            _ => throw new ArgumentException($"unknown operation {operation}")
        });
    }
    case "ssh":
    {
        var view = new XtermSsh { LogToTerminal = false, Env = new Dictionary<string, string>() };
        var i = 0;
        for (; i < a.Length && a[i].StartsWith('-'); i++)
        {
            switch (a[i])
            {
                case "--agent": view.UseAgent = true; break;
                case "--forward-agent": view.AgentForwarding = true; break;
                case "--monitor": view.IsMonitoring = true; break;
                case "--password": view.Password = new SecretString(a[++i]); break;
                case "--key": view.SshKeyPath = a[++i]; break;
                case "--key-password": view.SshKeyPassword = new SecretString(a[++i]); break;
                case "--x11": view.X11Forwarding = true; view.X11Display = a[++i]; break;
                case "--xauthority": view.XAuthorityPath = a[++i]; break;
                case "-L": view.LocalForwards.Add((a[++i].Split('=')[0], a[i].Split('=')[1])); break;
                case "-D": view.DynamicForwards.Add(a[++i]); break;
                case "-R": view.RemoteForwards.Add((a[++i].Split('=')[0], a[i].Split('=')[1])); break;
                case "--env": view.Env[a[++i].Split('=', 2)[0]] = a[i].Split('=', 2)[1]; break;
                case "--lang": view.Language = a[++i]; break;
                case "--size": view.FixedCellCount = new CellCount(int.Parse(a[++i].Split('x')[0]), int.Parse(a[i].Split('x')[1])); break;
                case "--known-hosts": DaldevelProtocols.SshKnownHostsPath = a[++i]; break;
                case "--verbose": view.VerboseLevel = int.Parse(a[++i]); break;
                case "--record":
                    view.RecordPath = a[++i];
                    view.RecordFormat = view.RecordFormat == RecordFormat.NONE ? RecordFormat.ASCIINEMA : view.RecordFormat;
                    break;
                case "--record-format": view.RecordFormat = a[++i] == "standard" ? RecordFormat.STANDARD : RecordFormat.ASCIINEMA; break;
                default: throw new ArgumentException($"unknown option {a[i]}");
            }
        }

        var at = a[i].Split('@', 2);
        var hostPort = at[1].Split(':');
        view.User = at[0];
        view.Host = hostPort[0];
        view.Port = hostPort.Length > 1 ? int.Parse(hostPort[1]) : 22;
        view.Command = a.Length > i + 1 ? string.Join(' ', a[(i + 1)..]) : null;
        var connected = new TaskCompletionSource<bool>();
        var disconnected = new TaskCompletionSource();
        view.Connected += (_, _) => connected.TrySetResult(true);
        view.Disconnected += (_, _) => { connected.TrySetResult(false); disconnected.TrySetResult(); };
        view.Log += (_, type, text) => Console.Error.WriteLine($"{type}: {text}");
        view.MonitoringUpdated += (_, _) => Console.Error.WriteLine($"cpu {view.CpuLoad:P0}, memory {view.MemLoad:P0}, swap {view.SwapLoad:P0}");
        view.Interactive += (_, question) =>
        {
            Console.Error.Write($"{question.Prompt} ");
            question.Response = Console.ReadLine();
        };
        view.SshServerAuthentication += (_, code, fingerprint) =>
        {
            Console.Error.Write($"{code} host key SHA256:{fingerprint}; remember (r), this time (o) or refuse (n)? ");
            return Console.ReadLine() switch
            {
                "r" => SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_REMEMBER,
                "o" => SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ONE_TIME,
                _ => SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT
            };
        };
        view.Connect();
        if (await connected.Task && view.Command == null)
        {
            while (!disconnected.Task.IsCompleted && await Task.Run(Console.In.ReadLineAsync) is { } line)
            {
                view.SendText(line + "\r");
            }

            view.SendText("exit\r");
        }

        await disconnected.Task;
        Console.Write(view.GetScreenText());
        if (view.DisconnectionReason != CompletionCode.SUCCESS)
        {
            Console.Error.WriteLine($"failed: {DaldevelProtocolsHelper.StringFromError(view.DisconnectionReason)}");
            return 1;
        }

        break;
    }
    case "telnet":
    {
        var view = new XtermTelnet { LogToTerminal = false, UserPrompt = "login: ", PasswordPrompt = "Password: " };
        var i = 0;
        for (; i < a.Length && a[i].StartsWith('-'); i++)
        {
            switch (a[i])
            {
                case "--password": view.Password = new SecretString(a[++i]); break;
                case "--user-prompt": view.UserPrompt = a[++i]; break;
                case "--password-prompt": view.PasswordPrompt = a[++i]; break;
                case "--term": view.TerminalType = a[++i]; break;
                case "--size": view.FixedCellCount = new CellCount(int.Parse(a[++i].Split('x')[0]), int.Parse(a[i].Split('x')[1])); break;
                case "--proxy":
                {
                    var proxy = a[++i].Split(':');
                    view.ProxyType = proxy[0] switch
                    {
                        "socks4" => ProxyType.PROXY_TYPE_SOCKS4,
                        "socks5" => ProxyType.PROXY_TYPE_SOCKS5,
                        "http" => ProxyType.PROXY_TYPE_HTTP,
                        "telnet" => ProxyType.PROXY_TYPE_TELNET,
                        _ => throw new ArgumentException($"unknown proxy type {proxy[0]}")
                    };
                    view.ProxyHost = proxy[1];
                    view.ProxyPort = int.Parse(proxy[2]);
                    view.ProxyUser = proxy.Length > 3 ? proxy[3] : null;
                    view.ProxyPassword = proxy.Length > 4 ? new SecretString(proxy[4]) : null;
                    break;
                }
                case "--proxy-command": view.ProxyConnectCommand = a[++i]; break;
                case "--verbose": view.VerboseLevel = int.Parse(a[++i]); break;
                default: throw new ArgumentException($"unknown option {a[i]}");
            }
        }

        var at = a[i].Split('@', 2);
        var hostPort = at[^1].Split(':');
        view.User = at.Length > 1 ? at[0] : null;
        view.Host = hostPort[0];
        view.Port = hostPort.Length > 1 ? int.Parse(hostPort[1]) : 23;
        var connected = new TaskCompletionSource<bool>();
        var disconnected = new TaskCompletionSource();
        view.Connected += (_, _) => connected.TrySetResult(true);
        view.Disconnected += (_, _) => { connected.TrySetResult(false); disconnected.TrySetResult(); };
        view.Log += (_, type, text) => Console.Error.WriteLine($"{type}: {text}");
        view.Interactive += (_, question) =>
        {
            Console.Error.Write($"{question.Prompt} ");
            question.Response = Console.ReadLine();
        };
        view.Connect();
        if (await connected.Task)
        {
            while (!disconnected.Task.IsCompleted && await Task.Run(Console.In.ReadLineAsync) is { } line)
            {
                view.SendText(line + "\r");
            }

            await Task.WhenAny(disconnected.Task, Task.Delay(2000));
            view.Disconnect();
        }

        await disconnected.Task;
        Console.Write(view.GetScreenText());
        if (view.DisconnectionReason != CompletionCode.SUCCESS)
        {
            Console.Error.WriteLine($"failed: {DaldevelProtocolsHelper.StringFromError(view.DisconnectionReason)}");
            return 1;
        }

        break;
    }
    case "local":
    case "serial":
    {
        Xterm view = args[0] == "local" ? new XtermLocal { Env = new Dictionary<string, string>() } : new XtermSerial();
        var local = view as XtermLocal;
        var serial = view as XtermSerial;
        view.LogToTerminal = false;
        var i = 0;
        for (; i < a.Length && a[i].StartsWith('-'); i++)
        {
            switch (a[i])
            {
                case "--shell": view.Shell = a[++i]; break;
                case "--home": view.HomeDirectory = a[++i]; break;
                case "--env": view.Env[a[++i].Split('=', 2)[0]] = a[i].Split('=', 2)[1]; break;
                case "--baud": view.BaudRate = int.Parse(a[++i]); break;
                case "--data-bits": view.DataBitCount = int.Parse(a[++i]); break;
                case "--stop-bits": view.StopBitCount = int.Parse(a[++i]); break;
                case "--parity": view.Parity = Enum.Parse<SerialParity>(a[++i], true); break;
                case "--flow": view.FlowControl = Enum.Parse<SerialFlowControl>(a[++i], true); break;
                case "--size": view.FixedCellCount = new CellCount(int.Parse(a[++i].Split('x')[0]), int.Parse(a[i].Split('x')[1])); break;
                case "--verbose": view.VerboseLevel = int.Parse(a[++i]); break;
                default: throw new ArgumentException($"unknown option {a[i]}");
            }
        }

        view.SerialLine = serial != null ? a[i] : null;
        var connected = new TaskCompletionSource<bool>();
        var disconnected = new TaskCompletionSource();
        EventHandler onConnected = (_, _) => connected.TrySetResult(true);
        EventHandler onDisconnected = (_, _) => { connected.TrySetResult(false); disconnected.TrySetResult(); };
        view.Log += (_, type, text) => Console.Error.WriteLine($"{type}: {text}");
        if (local != null)
        {
            local.Connected += onConnected;
            local.Disconnected += onDisconnected;
            local.Connect();
        }
        else
        {
            serial!.Connected += onConnected;
            serial.Disconnected += onDisconnected;
            serial.Connect();
        }

        if (await connected.Task)
        {
            while (!disconnected.Task.IsCompleted && await Task.Run(Console.In.ReadLineAsync) is { } line)
            {
                view.SendText(line + "\r");
            }

            if (local != null)
            {
                local.SendText("exit\r");
            }
            else
            {
                await Task.Delay(500);
                serial!.Disconnect();
            }
        }

        await disconnected.Task;
        Console.Write(view.GetScreenText());
        if (view.DisconnectionReason != CompletionCode.SUCCESS)
        {
            Console.Error.WriteLine($"failed: {DaldevelProtocolsHelper.StringFromError(view.DisconnectionReason)}");
            return 1;
        }

        break;
    }
    case "scp":
    {
        var options = new Dictionary<string, string>();
        var i = 0;
        for (; a[i].StartsWith("--"); i++)
        {
            options[a[i][2..]] = a[++i];
        }

        var at = a[i].Split('@', 2);
        var hostPort = at[1].Split(':');
        var operation = a[i + 1];
        var rest = a[(i + 2)..];
        DaldevelProtocols.SshKnownHostsPath = options.GetValueOrDefault("known-hosts");
        var connected = new TaskCompletionSource<bool>();
        var completed = new TaskCompletionSource<Transfer>();
        var upper = new Upper(callback =>
        {
            switch (callback)
            {
                case CallbackLog log:
                    Console.Error.WriteLine($"{log.Type}: {log.Text}");
                    break;
                case CallbackInteractive question:
                    Console.Error.Write($"{question.Interactive.Prompt} ");
                    question.Interactive.Response = Console.ReadLine();
                    break;
                case CallbackSshServerAuthentication authentication:
                    Console.Error.Write($"{authentication.Code} host key SHA256:{authentication.FingerPrint}; remember (r), this time (o) or refuse (n)? ");
                    authentication.Response = Console.ReadLine() switch
                    {
                        "r" => SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_REMEMBER,
                        "o" => SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ONE_TIME,
                        _ => SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT
                    };
                    break;
                case CallbackResult result:
                    Console.Error.WriteLine($"failed: {DaldevelProtocolsHelper.StringFromError(result.Result)}");
                    break;
                case CallbackCompleted transfer:
                    completed.TrySetResult(transfer.Transfer);
                    break;
                case { MethodId: Callback.Method.CONNECTED or Callback.Method.DISCONNECTED }:
                    connected.TrySetResult(callback.MethodId == Callback.Method.CONNECTED);
                    break;
            }
        });
        upper.SetSshAlgorithms(new SshAlgorithms());
        upper.SetString(CommonProperty.USER, at[0]);
        upper.SetString(CommonProperty.HOST_NAME, hostPort[0]);
        upper.SetString(CommonProperty.HOST_ADDRESS, hostPort[0]);
        upper.SetValue(CommonProperty.PORT, hostPort.Length > 1 ? int.Parse(hostPort[1]) : 22);
        upper.SetValue(CommonProperty.TIMEOUT, 30);
        upper.SetString(CommonProperty.PASSWORD, options.GetValueOrDefault("password"));
        upper.SetString(CommonProperty.SSH_KEY_FILE_PATH, options.GetValueOrDefault("key"));
        var scp = new Scp(upper);
        scp.Connect(null);
        if (!await connected.Task)
        {
            return 1;
        }

        Transfer transfer = operation switch
        {
            "ls" => scp.QueryList(rest[0]),
            "get" => scp.Get(rest[..^1], rest[^1], TransferMode.TRANSFER_MODE_OVERWRITE),
            "put" => scp.Put(rest[..^1], rest[^1], TransferMode.TRANSFER_MODE_OVERWRITE),
            _ => throw new ArgumentException($"unknown operation {operation}")
        };
        var done = new ScpResult(await completed.Task);
        foreach (var item in done.List ?? [])
        {
            Console.WriteLine($"{(item.IsDirectory ? "d" : "-")} {item.Size,12} {item.LastModified:u} {item.Name}");
        }

        foreach (var item in done.Details ?? [])
        {
            Console.WriteLine($"{item.Name}: {DaldevelProtocolsHelper.StringFromError(item.Result)}");
        }

        scp.Disconnect();
        if (done.Result != CompletionCode.SUCCESS)
        {
            Console.Error.WriteLine($"failed: {DaldevelProtocolsHelper.StringFromError(done.Result)}");
            return 1;
        }

        break;
    }
    case "play":
    {
        var view = new XtermPlayer();
        var seek = -1L;
        var i = 0;
        for (; a[i].StartsWith("--"); i++)
        {
            switch (a[i])
            {
                case "--info":
                    try
                    {
                        var info = XtermPlayer.GetSessionInfo(a[^1]);
                        Console.WriteLine($"{info.TotalTime} ms, {info.InitialSize.W}x{info.InitialSize.H} " +
                            $"(from {info.MinWidth}x{info.MinHeight} to {info.MaxWidth}x{info.MaxHeight})");
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine($"failed: {e.Message}");
                        return 1;
                    }

                    return 0;
                case "--seek": seek = long.Parse(a[++i]); break;
                case "--max-idle": view.PlayerMaxIdle = int.Parse(a[++i]); break;
                default: throw new ArgumentException($"unknown option {a[i]}");
            }
        }

        view.PlaybackPath = a[i];
        var connected = new TaskCompletionSource<bool>();
        var stopped = new TaskCompletionSource();
        var disconnected = new TaskCompletionSource();
        view.Connected += (_, _) => connected.TrySetResult(true);
        view.Disconnected += (_, _) => { connected.TrySetResult(false); stopped.TrySetResult(); disconnected.TrySetResult(); };
        view.PlayStopped += (_, _) => stopped.TrySetResult();
        view.PlaySizeChanged += (_, width, height) => Console.Error.WriteLine($"size {width}x{height}");
        view.Log += (_, type, text) => Console.Error.WriteLine($"{type}: {text}");
        view.Connect();
        if (await connected.Task)
        {
            if (seek >= 0)
            {
                view.MoveTo(seek);
                await Task.Delay(500);
            }
            else
            {
                view.Start();
                await stopped.Task;
            }

            view.Disconnect();
        }

        await disconnected.Task;
        Console.Write(view.GetScreenText());
        if (view.DisconnectionReason != CompletionCode.SUCCESS)
        {
            Console.Error.WriteLine($"failed: {DaldevelProtocolsHelper.StringFromError(view.DisconnectionReason)}");
            return 1;
        }

        break;
    }
    default:
        Console.Error.WriteLine($"unknown command {args[0]}");
        return 2;
}
return 0;

sealed class PumpContext(BlockingCollection<(SendOrPostCallback, object?)> queue) : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object? state) => queue.Add((d, state));
}
