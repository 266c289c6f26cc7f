using Xunit;

namespace Daldevel.Protocols.Tests;

[Collection("ssh")]
public sealed class SftpTests(SshServer server)
{
    [Fact]
    public async Task PasswordLogsInAndLists()
    {
        File.WriteAllText(Path.Combine(server.Home, "hello.txt"), "hello");
        using var client = server.NewClient();
        client.Password = new SecretString(server.Password);
        client.VerboseLevel = 2;
        client.Log += (_, _, text) => Console.Write(text);
        await client.ConnectAsync();
        var result = await client.ListAsync(server.Home + "/", new CancellationTokenSource());
        Assert.Equal(CompletionCode.SUCCESS, result.Result);
        Assert.Contains(result.List, i => i.Name == "hello.txt" && i.Size == 5);
    }
}
