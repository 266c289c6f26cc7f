using System.Net;
using System.Net.Sockets;
using CoreGraphics;
using Foundation;
using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class EventTests
{
    // An XML data source in the settings folder, the current one.
    internal static ConnectionEngine Open(Settings settings) => settings.OpenDataSource("Actions").Engine;

    private static int Questions(Settings settings) => settings.Log.Split("[Question]").Length - 1;

    [Fact]
    public void EventsRunAroundOpeningAndClosingOnceTheUserAllowedThem()
    {
        using var settings = new Settings();
        ConnectionEngine engine = Open(settings);
        engine.DataSourceSettings.RiskyEvents = RiskyEvents.Prompt;

        var service = new TcpListener(IPAddress.Loopback, 0);
        var knock = new TcpListener(IPAddress.Loopback, 0);
        service.Start();
        knock.Start();
        using var udpKnock = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 5000 } };
        using var wakeOnLan = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 5000 } };
        string marker = Path.Combine(settings.Folder, "before.txt");

        var entry = new Connection
        {
            Name = "srv",
            ConnectionType = ConnectionType.SSH,
            Url = "127.0.0.1",
            HostPort = ((IPEndPoint)service.LocalEndpoint).Port,
            MACAddress = "00:11:22:aa:bb:cc",
            WakeOnLanBroadcastAddress = "127.0.0.1",
            WakeOnLanPort = ((IPEndPoint)wakeOnLan.Client.LocalEndPoint).Port
        };
        entry.Events.BeforeConnection = new ConnectionEventInfo { EventType = ConnectionEventType.CommandLine, CommandLine = $"echo opened > '{marker}'", WaitForExit = true };
        entry.Events.BeforeConnectionPowerOnMode = BeforeConnectionPowerOnMode.WakeOnLan;
        entry.Events.BeforeConnectionPortKnocks = new[]
        {
            new PortKnock { Port = ((IPEndPoint)udpKnock.Client.LocalEndPoint).Port, Type = PortKnockType.UDP, SortPriority = 1 },
            new PortKnock { Port = ((IPEndPoint)knock.LocalEndpoint).Port }
        };
        entry.Events.BeforeConnectionPortKnockIntervalMilliseconds = 50;
        entry.Events.AfterConnection = new ConnectionEventInfo { EventType = ConnectionEventType.CopyToClipboard, CopyToClipboard = "copied" };
        entry.Events.AfterConnectionTypingMacroEnabled = true;
        entry.Events.AfterConnectionTypingMacro = "ls{ENTER}";
        entry.Events.AfterDisconnection = new ConnectionEventInfo { EventType = ConnectionEventType.Message, PromptMessage = "closed srv" };
        entry.Events.AfterDisconnectionPortKnocks = new[] { new PortKnock { Port = ((IPEndPoint)knock.LocalEndpoint).Port } };
        ConnectionManager.SaveConnection(engine, entry);

        // Asked once ("Continue and remember"), then remembered until the events change.
        EventManager.CheckEventSecurityWarning(engine, entry);
        Assert.Single(OptionManager.OptionExtension.EventHash, h => h.ConnectionGuid == entry.ID);
        int asked = Questions(settings);
        EventManager.CheckEventSecurityWarning(engine, entry);
        Assert.Equal(asked, Questions(settings));
        OptionManager.SaveOptions(false);
        Assert.Contains(entry.ID.ToString(), File.ReadAllText(FileManager.OptionExtensionFileName));

        Assert.True(EventManager.ExecuteOnBeforeConnect(engine, entry, null));
        Assert.Equal("opened", File.ReadAllText(marker).Trim());
        var from = new IPEndPoint(IPAddress.Any, 0);
        byte[] packet = wakeOnLan.Receive(ref from);
        Assert.Equal(102, packet.Length);
        Assert.All(packet.Take(6), b => Assert.Equal(0xFF, b));
        Assert.Equal(new byte[] { 0x00, 0x11, 0x22, 0xAA, 0xBB, 0xCC }, packet.Skip(96));
        Assert.Empty(udpKnock.Receive(ref from));
        Assert.True(knock.AcceptTcpClientAsync().Wait(5000));

        var typed = new List<string>();
        void Record(CGEvent e)
        {
            lock (typed)
            {
                if (e.KeyDown)
                {
                    typed.Add(e.UnicodeString ?? $"[{e.VirtualKey:X2}]");
                }
            }
        }
        CGEvent.Posted += Record;
        try
        {
            Assert.True(EventManager.ExecuteOnAfterConnect(engine, entry));
            Assert.Equal("copied", ClipboardManager.GetText());
            // The typing macro, half a second after the session opened.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline && typed.Count < 3)
            {
                Thread.Sleep(50);
            }
        }
        finally
        {
            CGEvent.Posted -= Record;
        }
        Assert.Equal("ls[24]", string.Concat(typed));
        Assert.Contains("srv", NSUserNotificationCenter.DefaultUserNotificationCenter.DeliveredNotifications.Last().InformativeText);

        Assert.True(EventManager.ExecuteOnAfterDisconnect(engine, entry, null));
        Assert.Contains("[Message] closed srv", settings.Log);
        Assert.True(knock.AcceptTcpClientAsync().Wait(5000));

        entry.Events.BeforeConnection.CommandLine += " # changed";
        EventManager.CheckEventSecurityWarning(engine, entry);
        Assert.Equal(asked + 1, Questions(settings));

        // A data source that ignores these events runs none.
        File.Delete(marker);
        engine.DataSourceSettings.RiskyEvents = RiskyEvents.Ignore;
        Assert.True(EventManager.ExecuteOnBeforeConnect(engine, entry, null));
        Assert.False(File.Exists(marker));
        service.Stop();
        knock.Stop();
    }

    [Fact]
    public void TheDataSourceOrItsRootDecidesWhichEventsRunAndAPassCodeNeedsTheUser()
    {
        using var settings = new Settings();
        ConnectionEngine engine = Open(settings);
        Assert.Equal(RiskyEvents.Allow, EventManager.RiskyEvents(engine));
        engine.DataSourceSettings.RiskyEvents = RiskyEvents.Inherited;
        engine.RootConnection.RiskyEvents = RiskyEvents.Prompt;
        Assert.Equal(RiskyEvents.Prompt, EventManager.RiskyEvents(engine));

        var entry = new Connection { Name = "srv", ConnectionType = ConnectionType.SSH };
        entry.Events.AfterDisconnectionEvent = ConnectionEventType.Message;
        Assert.False(EventManager.ContainsRiskyEvent(entry));
        entry.Events.BeforeDisconnectionEvent = ConnectionEventType.EmbeddedPowershellScript;
        Assert.True(EventManager.ContainsRiskyEvent(entry));

        // The root ignores them: no event runs, not even a message.
        engine.RootConnection.RiskyEvents = RiskyEvents.Ignore;
        entry.Events.BeforeConnection = new ConnectionEventInfo { EventType = ConnectionEventType.Message, PromptMessage = "never shown" };
        Assert.True(EventManager.ExecuteOnBeforeConnect(engine, entry, null));
        Assert.DoesNotContain("never shown", settings.Log);

        engine.DataSourceSettings.RiskyEvents = RiskyEvents.Allow;
        entry.Events.BeforeConnectionPromptMessage = "maintenance tonight";
        Assert.True(EventManager.ExecuteOnConnectionInit(engine, entry));
        Assert.Contains("[Message] maintenance tonight", settings.Log);
        entry.Events.BeforeConnectionPassCode = "1234";
        Assert.False(EventManager.ExecuteOnConnectionInit(engine, entry));
    }

    [Fact]
    public void AnEmbeddedPowerShellScriptReachesPwshUnchanged()
    {
        using var settings = new Settings();
        ConnectionEngine engine = Open(settings);
        // A stand-in pwsh, first on PATH, that writes the script it was given.
        string pwsh = Path.Combine(settings.Folder, "pwsh");
        string got = Path.Combine(settings.Folder, "script.txt");
        File.WriteAllText(pwsh, $"#!/bin/sh\nprintf '%s' \"$2\" > '{got}'\n");
        File.SetUnixFileMode(pwsh, (UnixFileMode)0b111_101_101);
        string path = Environment.GetEnvironmentVariable("PATH")!;
        Environment.SetEnvironmentVariable("PATH", settings.Folder + ":" + path);
        try
        {
            var entry = new Connection { Name = "srv", ConnectionType = ConnectionType.SSH };
            entry.Events.BeforeConnection = new ConnectionEventInfo { EventType = ConnectionEventType.EmbeddedPowershellScript, EmbeddedPowerShellScript = "Write-Output 'a b' \"c\"", WaitForExit = true };
            Assert.True(EventManager.ExecuteOnBeforeConnect(engine, entry, null));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
        Assert.Equal("Write-Output 'a b' \"c\"", File.ReadAllText(got));
    }
}
