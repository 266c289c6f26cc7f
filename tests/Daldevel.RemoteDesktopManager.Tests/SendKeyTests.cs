using AppKit;
using CoreGraphics;
using Xunit;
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
            while (DateTime.UtcNow < deadline && !Typed(events).EndsWith("[3B][00]"))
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

    // The text typed: characters as such, other keys as [hex code], each once for its key down.
    private static string Typed(List<CGEvent> events)
    {
        lock (events)
        {
            return string.Concat(events.Where(e => e.KeyDown).Select(e => e.UnicodeString ?? $"[{e.VirtualKey:X2}]"));
        }
    }
}
