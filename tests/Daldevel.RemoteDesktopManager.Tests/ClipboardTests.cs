using Foundation;
using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class ClipboardTests
{
    // The main run loop on a thread of its own, as the program runs it, for the actions that timers post to it.
    private sealed class MainRunLoop : IDisposable
    {
        private readonly Thread thread = new Thread(() => NSRunLoop.Main.Run()) { IsBackground = true };

        public MainRunLoop()
        {
            thread.Start();
            while (!NSRunLoop.Main.IsRunning)
            {
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            NSRunLoop.Main.Stop();
            thread.Join();
        }
    }

    private static string TextAfter(Func<string> read, string expected)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        string text = read();
        while (text != expected && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(100);
            text = read();
        }
        return text;
    }

    [Fact]
    public void EntriesArePastedFromXmlAndSecretsAreClearedOrPastedOnce()
    {
        using var settings = new Settings();
        using var loop = new MainRunLoop();
        ConnectionEngine engine = EventTests.Open(settings);
        ConnectionManager.SaveConnection(engine, ConnectionManager.CreateGroupConnection(engine, "Servers"));
        var web1 = new Connection { Name = "web1", ConnectionType = ConnectionType.SSH, Url = "10.1.2.3", Group = "Servers" };
        web1.Credentials.Password = "pw";
        ConnectionManager.SaveConnection(engine, web1);

        ClipboardManager.Copy(engine, new[] { web1 }, new[] { web1 }, new ConnectionCopyParameters());
        Assert.True(ClipboardManager.CanPaste);
        Assert.Contains("<Name>web1</Name>", ClipboardManager.GetText());
        Connection pasted = Assert.Single(ClipboardManager.Paste(engine, "Archive"));
        Assert.Equal("Archive", pasted.Group);
        Assert.NotEqual(web1.ID, pasted.ID);
        Assert.Equal(2, engine.Connections.Count(c => c.Name == "web1"));
        Assert.Equal("pw", pasted.Credentials.Password);

        // A secret stays on the clipboard for the delay, counted in ticks, then goes.
        OptionManager.Options.ClearClipboardDelay = 2;
        Assert.True(ClipboardManager.Copy(engine, "s3cret", true));
        Assert.Equal("s3cret", ClipboardManager.GetText());
        ClipboardManager.Tick();
        ClipboardManager.Tick();
        Assert.Equal("s3cret", ClipboardManager.GetText());
        ClipboardManager.Tick();
        Assert.Null(ClipboardManager.GetText());
        Thread.Sleep(700);
        Assert.Null(ClipboardManager.GetText());

        // Several values: each pasted once, the next one offered after the delay (in seconds).
        OptionManager.Options.ClearClipboardDelay = 1;
        Assert.True(ClipboardManager.Copy(engine, new[] { ("alice", false), ("s3cret", true) }));
        Assert.Equal("alice", ClipboardManager.GetText());
        Assert.Equal("s3cret", TextAfter(ClipboardManager.GetText, "s3cret"));
        Assert.Null(TextAfter(ClipboardManager.GetText, null));
    }
}
