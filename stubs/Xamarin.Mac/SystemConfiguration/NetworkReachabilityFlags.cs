// Stand-in for Xamarin.Mac's SystemConfiguration.NetworkReachabilityFlags, with the framework's values.
using System;

namespace SystemConfiguration
{
    [Flags]
    public enum NetworkReachabilityFlags
    {
        TransientConnection = 1 << 0,
        Reachable = 1 << 1,
        ConnectionRequired = 1 << 2,
        ConnectionOnTraffic = 1 << 3,
        InterventionRequired = 1 << 4,
        ConnectionOnDemand = 1 << 5,
        IsLocalAddress = 1 << 16,
        IsDirect = 1 << 17,
        IsWWAN = 1 << 18,
        ConnectionAutomatic = ConnectionOnTraffic
    }
}
