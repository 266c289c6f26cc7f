using System;
using Daldevel.RemoteDesktopManager.Services;
using SystemConfiguration;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Tells whether a host can be reached: once when created, then on each change, until disposed.
    /// </summary>
    public class NetworkReachabilityObserver : INetworkReachabilityObserver
    {
        private readonly NetworkReachability reachability;
        private readonly Action<bool> reachabilityChanged;

        public NetworkReachabilityObserver(string host, Action<bool> reachabilityChanged)
        {
            this.reachabilityChanged = reachabilityChanged;
            reachability = new NetworkReachability(host);
            reachability.SetNotification(OnReachabilityChanged);
            reachability.Schedule();
            IsReachable = reachability.TryGetFlags(out NetworkReachabilityFlags flags) && IsReachableFlags(flags);
            reachabilityChanged?.Invoke(IsReachable);
        }

        public bool IsReachable { get; private set; }

        private static bool IsReachableFlags(NetworkReachabilityFlags flags)
        {
            return flags.HasFlag(NetworkReachabilityFlags.Reachable) && !flags.HasFlag(NetworkReachabilityFlags.ConnectionRequired);
        }

        private void OnReachabilityChanged(NetworkReachabilityFlags flags)
        {
            IsReachable = IsReachableFlags(flags);
            reachabilityChanged?.Invoke(IsReachable);
        }

        public void Dispose()
        {
            reachability.Unschedule();
            reachability.Dispose();
        }
    }
}
