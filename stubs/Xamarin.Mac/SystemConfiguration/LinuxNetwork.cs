// Part of the SystemConfiguration stand-in: what Linux tells of its network, from its interfaces
// (System.Net.NetworkInformation) and its IPv4 routing table (/proc/net/route).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SystemConfiguration
{
    internal static class LinuxNetwork
    {
        private const int RouteUp = 0x1;
        private const int RouteGateway = 0x2;

        internal sealed class Route
        {
            public string Interface;
            public uint Destination;
            public uint Gateway;
            public uint Mask;
            public int Flags;
            public int Metric;

            public bool Matches(uint address) => (address & Mask) == (Destination & Mask);
        }

        internal static IEnumerable<Route> Routes()
        {
            if (!File.Exists("/proc/net/route"))
                yield break;
            foreach (string line in File.ReadLines("/proc/net/route").Skip(1))
            {
                string[] fields = line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < 8)
                    continue;
                yield return new Route
                {
                    Interface = fields[0],
                    Destination = uint.Parse(fields[1], NumberStyles.HexNumber),
                    Gateway = uint.Parse(fields[2], NumberStyles.HexNumber),
                    Flags = int.Parse(fields[3], NumberStyles.HexNumber),
                    Metric = int.Parse(fields[6], CultureInfo.InvariantCulture),
                    Mask = uint.Parse(fields[7], NumberStyles.HexNumber)
                };
            }
        }

        /// <summary>
        /// The interface of the default route with the lowest metric, or null.
        /// </summary>
        internal static string PrimaryInterface()
        {
            return Routes().Where(route => route.Mask == 0 && (route.Flags & RouteUp) != 0 && IsUp(route.Interface))
                .OrderBy(route => route.Metric).Select(route => route.Interface).FirstOrDefault();
        }

        internal static NetworkInterface Find(string name)
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(networkInterface => networkInterface.Name == name);
        }

        internal static bool IsUp(string name)
        {
            NetworkInterface networkInterface = Find(name);
            return networkInterface != null && networkInterface.OperationalStatus != OperationalStatus.Down;
        }

        internal static IPAddress[] IPv4Addresses(string name)
        {
            NetworkInterface networkInterface = Find(name);
            if (networkInterface == null)
                return Array.Empty<IPAddress>();
            return networkInterface.GetIPProperties().UnicastAddresses.Select(address => address.Address)
                .Where(address => address.AddressFamily == AddressFamily.InterNetwork).ToArray();
        }

        /// <summary>
        /// Reachable when the address is the machine's own or a route that is up leads to it; the any address asks
        /// whether the machine has a default route.
        /// </summary>
        internal static NetworkReachabilityFlags GetFlags(IPAddress address)
        {
            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            if (IPAddress.IsLoopback(address) || NetworkInterface.GetAllNetworkInterfaces()
                    .Where(networkInterface => networkInterface.OperationalStatus != OperationalStatus.Down)
                    .Any(networkInterface => networkInterface.GetIPProperties().UnicastAddresses.Any(unicast => unicast.Address.Equals(address))))
            {
                return NetworkReachabilityFlags.Reachable | NetworkReachabilityFlags.IsLocalAddress | NetworkReachabilityFlags.IsDirect;
            }
            if (address.AddressFamily != AddressFamily.InterNetwork)
                return 0;

            uint value = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            Route best = Routes().Where(route => (route.Flags & RouteUp) != 0 && route.Matches(value) && IsUp(route.Interface)
                    && (value != 0 || route.Mask == 0))
                .OrderByDescending(route => route.Mask == 0 ? 0 : PrefixLength(route.Mask)).ThenBy(route => route.Metric).FirstOrDefault();
            if (best == null)
                return 0;
            return (best.Flags & RouteGateway) == 0 && value != 0
                ? NetworkReachabilityFlags.Reachable | NetworkReachabilityFlags.IsDirect
                : NetworkReachabilityFlags.Reachable;
        }

        private static int PrefixLength(uint mask) => System.Numerics.BitOperations.PopCount(mask);
    }
}
