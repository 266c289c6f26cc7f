using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PingManager
    {
        /// <summary>
        /// Sends the Wake-on-LAN magic packet (6 × 0xFF, then 16 × the MAC address) for the entry's host to its broadcast address.
        /// </summary>
        public static bool WakeUp(Connection connection)
        {
            byte[] mac = ParseMACAddress(connection?.MACAddress);
            if (mac == null)
            {
                LogManager.LogError("Wake-on-LAN: no valid MAC address");
                return false;
            }

            byte[] packet = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(x => x)).ToArray();
            try
            {
                using var client = new UdpClient { EnableBroadcast = true };
                var target = new IPEndPoint(IPAddress.Parse(connection.WakeOnLanBroadcastAddress), connection.WakeOnLanPort);
                return client.Send(packet, packet.Length, target) == packet.Length;
            }
            catch (Exception ex) when (ex is SocketException || ex is FormatException)
            {
                LogManager.LogDebug(ex);
                return false;
            }
        }

        public static bool ExecutePortScan(string host, int port, int timeout)
        {
            try
            {
                using var client = new TcpClient();
                return client.ConnectAsync(host, port).Wait(timeout) && client.Connected;
            }
            catch (AggregateException ex)
            {
                LogManager.LogDebug(ex.InnerException ?? ex);
                return false;
            }
            catch (SocketException ex)
            {
                LogManager.LogDebug(ex);
                return false;
            }
        }

        private static byte[] ParseMACAddress(string value)
        {
            string hex = new string((value ?? string.Empty).Where(Uri.IsHexDigit).ToArray());
            if (hex.Length != 12)
            {
                return null;
            }
            return Enumerable.Range(0, 6).Select(i => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray();
        }
    }
}
