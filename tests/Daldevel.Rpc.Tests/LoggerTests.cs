using Daldevel.Rpc.Utils;
using Xunit;

namespace Daldevel.Rpc.Tests
{
    [CollectionDefinition(nameof(LoggerTests), DisableParallelization = true)]
    public class LoggerCollection { }

    // Logger's settings are global: these tests run alone.
    [Collection(nameof(LoggerTests))]
    public class LoggerTests
    {
        [Fact]
        public void ConnectionLogsGoToTheConsoleAndToTheFileThatTheSettingsName()
        {
            var file = Path.Combine(Path.GetTempPath(), Logger.CreateFileNameWithTime($"rpc-{Guid.NewGuid():N}-"));
            var console = new StringWriter();
            var standardOutput = Console.Out;
            Console.SetOut(console);
            Logger.Settings.LogToConsole = true;
            Logger.Settings.LogFilePath = file;
            var (server, client) = RpcTests.ConnectOverPipe(new Calc());
            try
            {
                Assert.Equal(3, client.InstanciateProxy<ICalc>().Add(1, 2));
                var written = File.ReadAllText(file);
                Assert.Contains("[Trace]", written);
                Assert.Contains("Sending Register Interfaces={ ICalc }", written);
                Assert.Contains("Received Result", written);
                Assert.Contains("Sending Call", console.ToString());

                // With Trace filtered out, calls log nothing more.
                Logger.DisableLogType(LogType.Trace);
                var length = written.Length;
                Assert.Equal(5, client.InstanciateProxy<ICalc>().Add(2, 3));
                Assert.Equal(length, File.ReadAllText(file).Length);
            }
            finally
            {
                client.Close();
                server.Close();
                Logger.EnableLogType(LogType.All);
                Logger.Settings.LogToConsole = false;
                Logger.Settings.LogFilePath = null;
                Console.SetOut(standardOutput);
                Logger.Settings.LogFilePath = file;
                Logger.ClearLogFile();
                Logger.Settings.LogFilePath = null;
            }
        }
    }
}
