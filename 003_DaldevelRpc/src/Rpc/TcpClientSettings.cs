/*
 * Client settings for TCP, optionally secured by naming the host expected on the server's
 * certificate.
 */
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc
{
    public class TcpClientSettings : ClientSettings
    {
        /// <summary>
        /// A null secure hostname makes IsSecure false, giving a plain connection.
        /// </summary>
        public TcpClientSettings(string hostname, int port) : this(null, hostname, port)
        {
            
        }

        public TcpClientSettings(string secureHostname, string hostname, int port)
        {
            SecureHostname = secureHostname;
            Hostname = hostname;
            Port = port;
        }

        public string Hostname { get; }
        public bool IsSecure => SecureHostname != null;
        public int Port { get; }
        public string SecureHostname { get; }

        internal override BaseConnection Connect()
        {
            // The secure path passes SecureHostname alongside Hostname; the plain path uses only
            // Hostname and Port.
            return IsSecure ? TcpConnection.ConnectSecure(SecureHostname, Hostname, Port) : TcpConnection.Connect(Hostname, Port);
        }
    }
}
