/*
 * Server settings for TCP on a local address and port, secured only when a certificate is
 * supplied.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc
{
    public class TcpServerSettings : ServerSettings
    {
        public TcpServerSettings(IPAddress localAddress, int port, X509Certificate certificate = null)
        {
            LocalAddress = localAddress;
            Port = port;
            Certificate = certificate;
        }

        public X509Certificate Certificate { get; }
        /// <summary>
        /// Security is switched on only by supplying a certificate; no other flag controls it.
        /// </summary>
        public bool IsSecure => Certificate != null;
        public IPAddress LocalAddress { get; }
        public int Port { get; }

        internal override ConnectionListener CreateListener()
        {
            // Both branches bind the same address and port, differing only in whether the
            // certificate is handed to the TCP listener.
            return IsSecure ? new ConnectionListener(new TcpConnectionListener(LocalAddress, Port, Certificate)) : new ConnectionListener(new TcpConnectionListener(LocalAddress, Port));
        }
    }
}
