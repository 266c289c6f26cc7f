using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ConnectionEventType
    {
        None,
        CommandLine,
        Message,
        Macro,
        PowershellScriptFile,
        EmbeddedPowershellScript,
        CopyToClipboard
    }

    public enum AfterConnectionMacroMode
    {
        Embedded,
        TypeMacroFromRef
    }

    public enum BeforeConnectionPowerOnMode
    {
        None,
        WakeOnLan
    }

    /// <summary>
    /// The address family of the port knocks, as 008's PortKnockClient takes it.
    /// </summary>
    public enum PortKnockProtocol
    {
        Any = 0,
        IPv4 = 1,
        IPv6 = 2
    }

    public enum PortKnockType
    {
        TCP,
        UDP
    }

    [Serializable]
    public class PortKnock
    {
        public int Port { get; set; }

        [DefaultValue(PortKnockType.TCP)]
        public PortKnockType Type { get; set; }

        [DefaultValue(0)]
        public int SortPriority { get; set; }

        public ProtocolType ToSocketProtocolType() => Type == PortKnockType.UDP ? ProtocolType.Udp : ProtocolType.Tcp;
    }

    /// <summary>
    /// What an entry does at one of its events (before or after connecting or disconnecting).
    /// </summary>
    [Serializable]
    public class ConnectionEventInfo
    {
        [DefaultValue(ConnectionEventType.None)]
        public ConnectionEventType EventType { get; set; }

        [DefaultValue(null)]
        public string CommandLine { get; set; }

        [DefaultValue(null)]
        public string ScriptFileName { get; set; }

        [DefaultValue(null)]
        public string EmbeddedPowerShellScript { get; set; }

        [DefaultValue(null)]
        public string PromptMessage { get; set; }

        [DefaultValue(null)]
        public string MacroScriptConnectionID { get; set; }

        [DefaultValue(null)]
        public string CopyToClipboard { get; set; }

        [DefaultValue(true)]
        public bool UseDefaultWorkingDirectory { get; set; } = true;

        [DefaultValue(false)]
        public bool WaitForExit { get; set; }

        /// <summary>
        /// Seconds to wait for the command to end when <see cref="WaitForExit"/> is set (0: no limit).
        /// </summary>
        [DefaultValue(0)]
        public int Timeout { get; set; }

        [DefaultValue(false)]
        public bool RunAsAdmin { get; set; }

        [DefaultValue(false)]
        public bool Pause { get; set; }

        /// <summary>
        /// Seconds to wait before the command starts.
        /// </summary>
        [DefaultValue(0)]
        public int WaitBeforeStart { get; set; }
    }

    [Serializable]
    public class ConnectionEvents
    {
        public ConnectionEventInfo BeforeConnection { get; set; } = new ConnectionEventInfo();

        public ConnectionEventInfo AfterConnection { get; set; } = new ConnectionEventInfo();

        public ConnectionEventInfo BeforeDisconnection { get; set; } = new ConnectionEventInfo();

        public ConnectionEventInfo AfterDisconnection { get; set; } = new ConnectionEventInfo();

        [XmlIgnore]
        public ConnectionEventType BeforeConnectionEvent { get => BeforeConnection.EventType; set => BeforeConnection.EventType = value; }

        [XmlIgnore]
        public ConnectionEventType AfterConnectionEvent { get => AfterConnection.EventType; set => AfterConnection.EventType = value; }

        [XmlIgnore]
        public ConnectionEventType BeforeDisconnectionEvent { get => BeforeDisconnection.EventType; set => BeforeDisconnection.EventType = value; }

        [XmlIgnore]
        public ConnectionEventType AfterDisconnectionEvent { get => AfterDisconnection.EventType; set => AfterDisconnection.EventType = value; }

        [DefaultValue(false)]
        public bool AfterConnectionTypingMacroEnabled { get; set; }

        [DefaultValue(AfterConnectionMacroMode.Embedded)]
        public AfterConnectionMacroMode AfterConnectionMode { get; set; }

        [DefaultValue(null)]
        public string AfterConnectionTypingMacro { get; set; }

        [DefaultValue(null)]
        public string AfterConnectionTypingMacroID { get; set; }

        [DefaultValue(null)]
        public string AfterConnectionTypingMacroPassword { get; set; }

        /// <summary>
        /// Seconds after the session opened before the macro is typed.
        /// </summary>
        [DefaultValue(0)]
        public int AfterConnectionTypingMacroInitialDelay { get; set; }

        /// <summary>
        /// Milliseconds of a {DELAY} in the macro.
        /// </summary>
        [DefaultValue(300)]
        public int AfterConnectionTypingMacroDelayValue { get; set; } = 300;

        /// <summary>
        /// Milliseconds between two commands of the macro.
        /// </summary>
        [DefaultValue(50)]
        public int AfterConnectionTypingMacroCommandDelayValue { get; set; } = 50;

        [DefaultValue(EventMessagePromptMode.Inherited)]
        public EventMessagePromptMode BeforeConnectionMessagePromptMode { get; set; }

        [DefaultValue(null)]
        public string BeforeConnectionPromptMessage { get; set; }

        [DefaultValue(false)]
        public bool BeforeConnectionPromptMessageLate { get; set; }

        [DefaultValue(null)]
        public string BeforeConnectionPassCode { get; set; }

        [XmlIgnore]
        public (bool IsSet, string Value) BeforeConnectionPromptVariable { get; set; }

        [DefaultValue(BeforeConnectionPowerOnMode.None)]
        public BeforeConnectionPowerOnMode BeforeConnectionPowerOnMode { get; set; }

        /// <summary>
        /// Milliseconds that each port scan waits for the host after a Wake-on-LAN.
        /// </summary>
        [DefaultValue(1000)]
        public int BeforeConnectionWOLPortScanTimeout { get; set; } = 1000;

        [DefaultValue(10)]
        public int BeforeConnectionWOLRetryCount { get; set; } = 10;

        public PortKnock[] BeforeConnectionPortKnocks { get; set; }

        /// <summary>
        /// Seconds between two knocks; 1 means that <see cref="BeforeConnectionPortKnockIntervalMilliseconds"/> gives it.
        /// </summary>
        [DefaultValue(1)]
        public int BeforeConnectionPortKnockInterval { get; set; } = 1;

        [DefaultValue(1000)]
        public int BeforeConnectionPortKnockIntervalMilliseconds { get; set; } = 1000;

        [DefaultValue(PortKnockProtocol.Any)]
        public PortKnockProtocol BeforeConnectionPortKnockProtocol { get; set; }

        [DefaultValue(0)]
        public int BeforeConnectionPortKnockVerboseLevel { get; set; }

        public PortKnock[] AfterDisconnectionPortKnocks { get; set; }

        public ConnectionEventInfo GetBeforeConnectEvent() => BeforeConnection;

        public ConnectionEventInfo GetAfterConnectEvent() => AfterConnection;

        public ConnectionEventInfo GetBeforeDisconnectEvent() => BeforeDisconnection;

        public ConnectionEventInfo GetAfterDisconnectEvent() => AfterDisconnection;
    }
}
