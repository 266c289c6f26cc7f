/*
 * Watches general network reachability through one lazily created, scheduled reachability object
 * and reads IPv4 details from the macOS System Configuration dynamic store. Reachability changes
 * are forwarded to an internal delegate, and GoOfflineOnNetworkChange subscribes to it so the
 * connection data source can be switched offline. The address helpers look up the primary
 * interface name and then read that interface's first IPv4 address.
 */
using System.Net;
using Foundation;
using SystemConfiguration;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class NetworkHelper
    {
        /// <summary>
        /// Creates the shared reachability object once, registers the change callback and schedules
        /// it so callbacks start arriving; later calls do nothing.
        /// </summary>
        private static void InitializeGlobalNetworkReachability()
        {
            if (globalNetworkReachability == null)
            {
                globalNetworkReachability = new SystemConfiguration.NetworkReachability(IPAddress.Any);
                globalNetworkReachability.SetNotification(GlobalNetworkReachabilityChanged);
                globalNetworkReachability.Schedule();
            }
        }

        private static void GlobalNetworkReachabilityChanged(NetworkReachabilityFlags flags)
        {
            onNetworkReachabilityChanged?.Invoke(flags);
        }

        private static SystemConfiguration.NetworkReachability GlobalNetworkReachability
        {
            get
            {
                InitializeGlobalNetworkReachability();
                return globalNetworkReachability;
            }
        }

        private static SystemConfiguration.NetworkReachability globalNetworkReachability;

        /// <summary>
        /// The flag keeps GoOffline subscribed at most once; turning it off unsubscribes but leaves
        /// the reachability object scheduled.
        /// </summary>
        public static bool GoOfflineOnNetworkChange
        {
            set
            {
                if (value)
                {
                    if (!goOfflineOnNetworkChange)
                    {
                        goOfflineOnNetworkChange = true;
                        InitializeGlobalNetworkReachability();
                        onNetworkReachabilityChanged += GoOffline;
                    }
                }
                else
                {
                    if (goOfflineOnNetworkChange)
                    {
                        goOfflineOnNetworkChange = false;
                        onNetworkReachabilityChanged -= GoOffline;
                    }
                }
            }
        }

        /// <summary>
        /// The flags are ignored: any reported change, even a network coming back, switches the
        /// engine offline when offline mode is supported and the engine is not offline yet.
        /// </summary>
        private static void GoOffline(NetworkReachabilityFlags flags)
        {
            if (OfflineManager.IsSupported(ConnectionManager.DataSource.Engine) && !ConnectionManager.DataSource.Engine.IsOffline)
            {
                OfflineManager.GoOffline(ConnectionManager.DataSource.Engine, true);
            }
        }

        private static NetworkReachability.Notification onNetworkReachabilityChanged;

        private static bool goOfflineOnNetworkChange;

        /// <summary>
        /// True only when the flags can be read, the target is reachable and no connection must
        /// first be established; reading it creates the reachability object if needed.
        /// </summary>
        public static bool IsInternetConnected
        {
            get
            {
                return GlobalNetworkReachability.TryGetFlags(out NetworkReachabilityFlags flags) && (flags.HasFlag(NetworkReachabilityFlags.Reachable) && !flags.HasFlag(NetworkReachabilityFlags.ConnectionRequired));
            }
        }

        /// <summary>
        /// Returns the first address under the interface's IPv4 Addresses entry, or null for an
        /// empty name, a missing store entry or an empty address list.
        /// </summary>
        public static string GetIPv4Address(string networkInterface)
        {
            if (string.IsNullOrEmpty(networkInterface))
            {
                return null;
            }

            var store = new Client.SCDynamicStore("FindCurrentInterfaceIpMac");
            var dict = (NSDictionary)ObjCRuntime.Runtime.GetNSObject(store.CopyValue($"State:/Network/Interface/{networkInterface}/IPv4"));

            var addresses = dict?.ObjectForKey(new NSString("Addresses")) as NSArray;
            if (addresses != null && addresses.Count > 0)
            {
                NSString ipAddress = ObjCRuntime.Runtime.GetNSObject(addresses.ValueAt(0)) as NSString;
                if (ipAddress == null)
                    return null;
                return ipAddress.ToString();
            }

            return null;
        }

        /// <summary>
        /// Null when either the primary interface or its address can't be found.
        /// </summary>
        public static string GetPrimaryIPv4Address()
        {
            return GetIPv4Address(GetPrimaryNetworkInterface());
        }

        /// <summary>
        /// Reads PrimaryInterface from the global IPv4 state, e.g. en0, or returns null when there
        /// is no such entry.
        /// </summary>
        public static string GetPrimaryNetworkInterface()
        {
            var store = new Client.SCDynamicStore("FindCurrentInterfaceIpMac");
            var dict = ObjCRuntime.Runtime.GetNSObject(store.CopyValue("State:/Network/Global/IPv4")) as NSDictionary;
            if (dict == null)
                return null;
            NSString primaryNic = dict.ValueForKey(new NSString("PrimaryInterface")) as NSString;
            if (primaryNic == null)
                return null;
            return primaryNic.ToString();
        }
    }
}
