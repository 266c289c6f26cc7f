using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.VPNUtil
{
    public class PortKnockInfo
    {
        public string Host { get; set; }

        public PortKnock[] Knocks { get; set; }

        /// <summary>
        /// Milliseconds between two knocks.
        /// </summary>
        public int Interval { get; set; } = 1000;

        public PortKnockProtocol Protocol { get; set; }

        public int VerboseLevel { get; set; }
    }

    /// <summary>
    /// Knocks on the ports of a host in order (008's PortKnockClient) and waits until the last knock is sent.
    /// </summary>
    public static class PortKnockManager
    {
        private const int CompletionTimeout = 60000;

        public class KnockInfo
        {
            public KnockInfo(string host, (int Port, ProtocolType Protocol)[] knocks)
            {
                Host = host;
                Knocks = knocks;
            }

            public string Host { get; }

            public (int Port, ProtocolType Protocol)[] Knocks { get; }

            public int Interval { get; set; } = 1000;
        }

        public static bool Knock(PortKnockInfo info)
        {
            var sequence = info.Knocks.OrderBy(x => x.SortPriority)
                .Select(x => new PortKnockClient.Knock(x.Type == PortKnockType.UDP ? PortKnockClient.PortType.UDP : PortKnockClient.PortType.TCP, x.Port))
                .ToArray();
            return Knock(info.Host, sequence, info.Interval, (NetworkFamilyHint)info.Protocol, info.VerboseLevel);
        }

        public static bool Knock(KnockInfo info)
        {
            var sequence = info.Knocks
                .Select(x => new PortKnockClient.Knock(x.Protocol == ProtocolType.Udp ? PortKnockClient.PortType.UDP : PortKnockClient.PortType.TCP, x.Port))
                .ToArray();
            return Knock(info.Host, sequence, info.Interval, NetworkFamilyHint.IPV_ANY, 0);
        }

        private static bool Knock(string host, PortKnockClient.Knock[] sequence, int interval, NetworkFamilyHint protocol, int verboseLevel)
        {
            using var client = new PortKnockClient
            {
                Host = host,
                KnockSequence = sequence,
                Interval = interval,
                InternetProtocol = protocol,
                VerboseLevel = verboseLevel
            };
            using var completed = new ManualResetEventSlim();
            client.Completed += (sender, e) => completed.Set();
            client.Log += (sender, type, text) => LogManager.LogDebug("Port knocking: " + text);

            if (client.BeginKnock() != CompletionCode.SUCCESS || !completed.Wait(CompletionTimeout))
            {
                LogManager.LogError($"Port knocking on {host} failed");
                return false;
            }
            if (client.DisconnectionReason != CompletionCode.SUCCESS)
            {
                LogManager.LogError($"Port knocking on {host} failed: {DaldevelProtocolsHelper.StringFromError(client.DisconnectionReason)}");
                return false;
            }
            return true;
        }
    }
}
