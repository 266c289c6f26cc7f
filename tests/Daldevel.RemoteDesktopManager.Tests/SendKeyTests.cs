using AppKit;
using CoreGraphics;
using Xunit;
using Daldevel.Protocols;
using Daldevel.Protocols.Tests;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class SendKeyTests
{
    [Fact]
    public void AMacroIsTypedWithTheEntrysCredentialsKeysModifiersAndWindow()
    {
        using var settings = new Settings();
        ConnectionEngine engine = EventTests.Open(settings);
        var entry = new Connection { Name = "srv", ConnectionType = ConnectionType.SSH, Url = "127.0.0.1", AllowPasswordVariable = true };
        entry.Credentials.UserName = "alice";
        entry.Credentials.Password = "s3cret";
        ConnectionManager.SaveConnection(engine, entry);
        var notes = new NSWindow { Title = "Notes - srv" };
        notes.MakeKeyAndOrderFront(null);
        var other = new NSWindow { Title = "Other" };
        other.MakeKeyAndOrderFront(null);

        var events = new List<CGEvent>();
        void Record(CGEvent e)
        {
            lock (events)
            {
                events.Add(e);
            }
        }
        CGEvent.Posted += Record;
        string front;
        try
        {
            SendKeyManager.Send(engine, "{WINDOW:Notes}$USERNAME${TAB}$PASSWORD${DELAY:20}{ENTER}{CTRL}a", 300, 0, entry, true);
            var deadline = DateTime.UtcNow.AddSeconds(10);
            // until Ctrl, the last key, is up again
            while (DateTime.UtcNow < deadline && !(Typed(events).EndsWith("[3B][00]") && LastIsUp(events)))
            {
                Thread.Sleep(50);
            }
            front = WindowTests.Front();
        }
        finally
        {
            CGEvent.Posted -= Record;
            notes.Close();
            other.Close();
        }

        Assert.Equal("Notes - srv", front);
        Assert.Equal("alice[30]s3cret[24][3B][00]", Typed(events));
        // Ctrl is held while A goes down and up.
        var last = events.TakeLast(4).Select(e => (e.VirtualKey, e.KeyDown)).ToArray();
        Assert.Equal(new (ushort, bool)[] { (0x3B, true), (0x00, true), (0x00, false), (0x3B, false) }, last);
    }

    [Fact]
    public async Task MacrosAreTypedIntoTheSessionsTerminal()
    {
        using var server = new SshServer();
        using var settings = new Settings();
        ConnectionEngine engine = EventTests.Open(settings);
        var entry = new Connection { Name = "shell", ConnectionType = ConnectionType.SSH, Url = "127.0.0.1", AllowPasswordVariable = true };
        entry.Credentials.UserName = SshServer.User;
        entry.Credentials.Password = server.Password;
        ConnectionManager.SaveConnection(engine, entry);

        var view = new XtermSsh
        {
            Host = "127.0.0.1", Port = server.Port, User = SshServer.User, Password = new SecretString(server.Password),
            Timeout = 20, FixedCellCount = new CellCount(80, 24)
        };
        var connected = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        view.Connected += (_, _) => connected.TrySetResult();
        Assert.True(view.Connect());
        var watcher = new ConnectionWatcher(engine, entry) { Terminal = view };
        try
        {
            await connected.Task.WaitAsync(TimeSpan.FromSeconds(20));
            OpenedConnectionManager.AddOpenedConnection(watcher);

            SendKeyManager.Send(engine, "echo typed-$USERNAME$", 50, 0, entry, true);
            SendKeyManager.SendToTerminal(engine, new[] { new TerminalMacro { Macro = "echo $PASSWORD$ | tr a-z A-Z" } }, 500, entry, true);

            var deadline = DateTime.UtcNow.AddSeconds(20);
            string screen;
            while (!(screen = view.GetScreenText()).Contains("\n" + server.Password.ToUpperInvariant()) && DateTime.UtcNow < deadline)
            {
                await Task.Delay(50);
            }
            Assert.Contains("\ntyped-" + SshServer.User, screen);
            Assert.Contains("\n" + server.Password.ToUpperInvariant(), screen);
        }
        finally
        {
            watcher.Close();
            view.Disconnect();
        }
        Assert.False(DaldevelTerminalManager.IsTerminalScriptSupported(entry));
    }

    [Fact]
    public void PasswordsWithAnOpenParenthesisAreTypedAsTheyAre()
    {
        using var settings = new Settings();
        ConnectionEngine engine = EventTests.Open(settings);
        var entry = new Connection { Name = "srv", ConnectionType = ConnectionType.SSH, Url = "127.0.0.1", AllowPasswordVariable = true };
        entry.Credentials.Password = "p(w";
        entry.Events.AfterConnectionTypingMacroPassword = "m(x";
        ConnectionManager.SaveConnection(engine, entry);

        var events = new List<CGEvent>();
        void Record(CGEvent e)
        {
            lock (events)
            {
                events.Add(e);
            }
        }
        CGEvent.Posted += Record;
        try
        {
            SendKeyManager.Send(engine, "$PASSWORD$$MACRO_PASSWORD$", 0, 0, entry, true);
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline && Typed(events) != "p(wm(x")
            {
                Thread.Sleep(50);
            }
        }
        finally
        {
            CGEvent.Posted -= Record;
        }
        Assert.Equal("p(wm(x", Typed(events));
    }

    // The text typed: characters as such, other keys as [hex code], each once for its key down.
    private static bool LastIsUp(List<CGEvent> events)
    {
        lock (events)
        {
            return !events[^1].KeyDown;
        }
    }

    private static string Typed(List<CGEvent> events)
    {
        lock (events)
        {
            return string.Concat(events.Where(e => e.KeyDown).Select(e => e.UnicodeString ?? $"[{e.VirtualKey:X2}]"));
        }
    }
}
