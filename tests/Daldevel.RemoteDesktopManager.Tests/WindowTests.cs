using AppKit;
using Xunit;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class WindowTests
{
    // The title of the front window of the session's window list.
    internal static string Front()
    {
        WindowManager.Refresh();
        return WindowManager.List.First.Value.Title;
    }

    [Fact]
    public void WindowsAreListedFoundByNameOrPatternAndRaised()
    {
        var log = new NSWindow { Title = "server.log - Console" };
        var editor = new NSWindow { Title = "Notes" };
        log.MakeKeyAndOrderFront(null);
        editor.MakeKeyAndOrderFront(null);
        try
        {
            WindowManager.Refresh();
            Assert.Equal(new[] { "Notes", "server.log - Console" }, WindowManager.List.Select(w => w.Title));
            Assert.All(WindowManager.List, w => Assert.Equal(Environment.ProcessId, w.OwnerPID));

            Assert.True(WindowManager.IsWindowPresent("console"));
            Assert.True(WindowManager.IsWindowPresent("console", "server"));
            Assert.False(WindowManager.IsWindowPresent("console", "client"));
            Assert.True(WindowManager.IsWindowPresent("LOG", regex: @"\.LOG -"));
            Assert.False(WindowManager.IsWindowPresent("LOG", regex: "^NOTES"));

            Assert.True(WindowManager.ForceForegroundWindow(WindowManager.List.Last.Value));
            Assert.Equal("server.log - Console", Front());
            Assert.False(WindowManager.ForceForegroundWindow(new WindowManager.WindowInfo("Gone", IntPtr.Zero, NSRunningApplication.CurrentApplication.LocalizedName, true, WindowManager.WindowInfo.WinTypeEnum.Normal)));

            // The window before the front one, the last one for the first.
            Assert.True(WindowManager.SendFocusPreviousWindow());
            Assert.Equal("Notes", Front());
        }
        finally
        {
            log.Close();
            editor.Close();
        }
    }
}
