using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Rpc;
using Xunit;

namespace Daldevel.Rpc.Tests
{
    public class RpcTests
    {
        internal static string PipeName() => $"rpc-test-{Guid.NewGuid():N}";

        internal static (Server Server, Client Client) ConnectOverPipe(params object[] callees)
        {
            var name = PipeName();
            var server = new Server(new PipeServerSettings(name));
            foreach (var callee in callees)
                server.RegisterCallee(callee);
            return (server, new Client(new PipeClientSettings(name)));
        }

        [Fact]
        public void ClientCallsObjectServedOverNamedPipe()
        {
            var (server, client) = ConnectOverPipe(new Calc());
            try
            {
                var calc = client.InstanciateProxy<ICalc>();
                Assert.Equal(5, calc.Add(2, 3));
                Assert.Equal("calc", calc.Name);
                calc.Name = "renamed";
                Assert.Equal("renamed", calc.Name);
                calc.Clear();
                Assert.Equal("", calc.Name);

                // The ref string is the second parameter: its new value comes back into it, not into the first.
                var text = "ab";
                Assert.True(calc.Repeat(2, ref text));
                Assert.Equal("ab ab", text);
                // An out parameter, and a ref of a value type.
                var value = 9;
                Assert.False(calc.Halve(ref value, out var rest));
                Assert.Equal((4, 1), (value, rest));
            }
            finally
            {
                client.Close();
                server.Close();
            }
        }

        [Fact]
        public void ClientCallsObjectServedOverTcpOnTheServersPort()
        {
            var server = new Server(new TcpServerSettings(IPAddress.Loopback, 0));
            server.RegisterCallee(new Calc());
            Assert.NotEqual(0, server.Port);
            var client = new Client(new TcpClientSettings("127.0.0.1", server.Port));
            try
            {
                Assert.Equal(7, client.InstanciateProxy<ICalc>().Add(3, 4));
            }
            finally
            {
                client.Close();
                server.Close();
            }
        }

        [Fact]
        public async Task ClientCallsObjectServedOverTlsWithACertificateThatItsMachineTrusts()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
            using var certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
            var folder = Directory.CreateTempSubdirectory("rpc-tls-");
            var trusted = Path.Combine(folder.FullName, "trusted.pem");
            File.WriteAllText(trusted, certificate.ExportCertificatePem());

            var server = new Server(new TcpServerSettings(IPAddress.Loopback, 0, certificate));
            server.RegisterCallee(new Example.Calculator(server));
            try
            {
                // The client runs as the example's own process, on a machine whose trusted roots are this certificate.
                var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
                {
                    ArgumentList = { typeof(Example.Calculator).Assembly.Location, "client", "tcp", "127.0.0.1", server.Port.ToString(), "--tls", "localhost", "add", "4", "5" },
                    Environment = { ["SSL_CERT_FILE"] = trusted },
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                using var client = Process.Start(start);
                var output = client.StandardOutput.ReadToEndAsync();
                var errors = client.StandardError.ReadToEndAsync();
                await client.WaitForExitAsync().WaitAsync(TimeSpan.FromMinutes(1));
                Assert.True(client.ExitCode == 0, await errors);
                Assert.Equal("9", (await output).Trim());

                // Where nothing listens: the library's error and exit 1.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                start.ArgumentList[4] = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                listener.Stop();
                using var refused = Process.Start(start);
                await refused.WaitForExitAsync().WaitAsync(TimeSpan.FromMinutes(1));
                Assert.Equal((1, "failed: Connection refused"), (refused.ExitCode, refused.StandardError.ReadToEnd().Trim()));
            }
            finally
            {
                server.Close();
                folder.Delete(true);
            }
        }

        [Fact]
        public async Task ServerCallsBackObjectThatTheClientRegistered()
        {
            var (server, client) = ConnectOverPipe(new Calc());
            try
            {
                var bell = new Bell();
                client.RegisterCallee(bell);
                server.InstanciateProxy<IBell>().Ring("ding");
                Assert.Equal("ding", await bell.Rung.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                // The client's own calls still reach the server's object.
                Assert.Equal(3, client.InstanciateProxy<ICalc>().Add(1, 2));
            }
            finally
            {
                client.Close();
                server.Close();
            }
        }

        [Fact]
        public async Task ServerWithMultipleClientsServesThemAtOnce()
        {
            var server = new Server(new TcpServerSettings(IPAddress.Loopback, 0), allowMultipleClients: true);
            server.RegisterCallee(new Calc());
            var clients = Enumerable.Range(0, 3).Select(_ => new Client(new TcpClientSettings("127.0.0.1", server.Port))).ToArray();
            try
            {
                var sums = await Task.WhenAll(clients.Select((client, n) => Task.Run(() =>
                {
                    var calc = client.InstanciateProxy<ICalc>();
                    return Enumerable.Range(0, 20).Sum(i => calc.Add(n, i));
                })));
                Assert.Equal([190, 210, 230], sums);
                // A server shared by several clients makes no proxies to call them back.
                Assert.Throws<InvalidOperationException>(() => server.InstanciateProxy<IBell>());
            }
            finally
            {
                foreach (var client in clients)
                    client.Close();
                server.Close();
            }
        }

        [Fact]
        public async Task ConnectionRegisterDisconnectionAndErrorEventsFire()
        {
            var name = PipeName();
            var server = new Server(new PipeServerSettings(name));
            server.RegisterCallee(new Calc());
            var connected = new TaskCompletionSource();
            var registered = new TaskCompletionSource<string>();
            var disconnected = new TaskCompletionSource();
            server.OnConnection += _ => connected.TrySetResult();
            server.OnRegister += (_, interfaceName) => registered.TrySetResult(interfaceName);
            server.OnDisconnection += _ => disconnected.TrySetResult();

            var client = new Client(new PipeClientSettings(name));
            var errors = new List<string>();
            client.OnError += (_, message) => errors.Add(message);
            try
            {
                await connected.Task.WaitAsync(TimeSpan.FromSeconds(10));
                var calc = client.InstanciateProxy<ICalc>();
                Assert.Equal("ICalc", await registered.Task.WaitAsync(TimeSpan.FromSeconds(10)));

                client.Close();
                await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // A call on a closed connection gives the default value and an error.
                Assert.Equal(0, calc.Add(1, 1));
                Assert.Contains("has been closed", Assert.Single(errors));
            }
            finally
            {
                client.Close();
                server.Close();
            }

            // A client sees the server go away.
            (server, client) = ConnectOverPipe(new Calc());
            var serverGone = new TaskCompletionSource();
            client.OnDisconnection += _ => serverGone.TrySetResult();
            server.Close();
            await serverGone.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void ThrowingCalleeGivesTheCallerTheDefaultValueAndFiresOnErrorOnBothSides()
        {
            var (server, client) = ConnectOverPipe(new Calc());
            var serverErrors = new List<string>();
            var clientErrors = new List<string>();
            server.OnError += (_, message) => serverErrors.Add(message);
            client.OnError += (_, message) => clientErrors.Add(message);
            try
            {
                var calc = client.InstanciateProxy<ICalc>();
                Assert.Equal(0, calc.Divide(1, 0));
                Assert.Contains("Attempted to divide by zero", Assert.Single(serverErrors));
                Assert.Contains("ICalc.Divide received an error", Assert.Single(clientErrors));
                // The failure does not break the connection.
                Assert.Equal(2, calc.Divide(4, 2));
            }
            finally
            {
                client.Close();
                server.Close();
            }
        }

        [Fact]
        public void CallsOnASecondInterfaceRunItsOwnMethods()
        {
            var (server, client) = ConnectOverPipe(new Calc(), new Other());
            try
            {
                var calc = client.InstanciateProxy<ICalc>();
                var other = client.InstanciateProxy<IOther>();
                Assert.Equal("other", other.Who());
                Assert.Equal(11, calc.Add(5, 6));
            }
            finally
            {
                client.Close();
                server.Close();
            }
        }

        [Fact]
        public void CallOnAnInterfaceThatTheServerDoesNotServeFailsWithInterfaceNotFound()
        {
            var (server, client) = ConnectOverPipe(new Calc());
            var errors = new List<string>();
            client.OnError += (_, message) => errors.Add(message);
            try
            {
                Assert.Equal(0, client.InstanciateProxy<IUnserved>().Ping());
                Assert.Contains($"\"{Error.InterfaceNotFound}\"", Assert.Single(errors));
            }
            finally
            {
                client.Close();
                server.Close();
            }
        }
    }
}
