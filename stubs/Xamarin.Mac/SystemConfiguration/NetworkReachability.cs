// Stand-in for Xamarin.Mac's SystemConfiguration.NetworkReachability: whether an address or a host name (resolved
// through the machine's resolver) can be reached over the machine's interfaces and routes. Once scheduled, it reports
// each change of its flags after a change of the machine's addresses or interfaces.
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SystemConfiguration
{
    public class NetworkReachability : IDisposable
    {
        public delegate void Notification(NetworkReachabilityFlags flags);

        private readonly IPAddress address;
        private readonly string host;
        private Notification notification;
        private NetworkReachabilityFlags? lastFlags;
        private bool scheduled;

        public NetworkReachability(IPAddress address)
        {
            this.address = address ?? throw new ArgumentNullException(nameof(address));
        }

        public NetworkReachability(string host)
        {
            this.host = host ?? throw new ArgumentNullException(nameof(host));
        }

        public bool TryGetFlags(out NetworkReachabilityFlags flags)
        {
            flags = 0;
            IPAddress[] addresses;
            if (address != null)
            {
                addresses = new[] { address };
            }
            else if (!IPAddress.TryParse(host, out IPAddress parsed))
            {
                try
                {
                    addresses = Dns.GetHostAddresses(host);
                }
                catch (SocketException)
                {
                    return true;
                }
            }
            else
            {
                addresses = new[] { parsed };
            }

            foreach (IPAddress candidate in addresses)
            {
                flags = LinuxNetwork.GetFlags(candidate);
                if (flags.HasFlag(NetworkReachabilityFlags.Reachable))
                    break;
            }
            return true;
        }

        public StatusCode SetNotification(Notification callback)
        {
            notification = callback;
            return StatusCode.OK;
        }

        public bool Schedule()
        {
            if (!scheduled)
            {
                scheduled = true;
                TryGetFlags(out NetworkReachabilityFlags flags);
                lastFlags = flags;
                NetworkChange.NetworkAddressChanged += OnNetworkChanged;
                NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
            }
            return true;
        }

        public bool Unschedule()
        {
            if (scheduled)
            {
                scheduled = false;
                NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
                NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
            }
            return true;
        }

        private void OnNetworkChanged(object sender, EventArgs e)
        {
            TryGetFlags(out NetworkReachabilityFlags flags);
            if (lastFlags != flags)
            {
                lastFlags = flags;
                notification?.Invoke(flags);
            }
        }

        public void Dispose()
        {
            Unschedule();
        }
    }
}
