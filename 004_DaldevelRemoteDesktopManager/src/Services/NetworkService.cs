/*
 * Puts NetworkHelper's address and primary-interface lookups behind INetworkService, and creates
 * reachability observers for callers.
 */
using System;

using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class NetworkService : INetworkService
    {
        public string ServiceName => "NetworkService";

        public string GetIPv4Address(string networkInterface)
        {
            return NetworkHelper.GetIPv4Address(networkInterface);
        }

        public string GetPrimaryIPv4Address()
        {
            return NetworkHelper.GetPrimaryIPv4Address();
        }

        public string GetPrimaryNetworkInterface()
        {
            return NetworkHelper.GetPrimaryNetworkInterface();
        }

        /// <summary>
        /// Returns a new observer on each call, and this service keeps no reference to it. The
        /// callback receives reachability as a bool.
        /// </summary>
        public INetworkReachabilityObserver CreateNetworkReachabilityObserver(string host, Action<bool> reachabilityChanged)
        {
            return new NetworkReachabilityObserver(host, reachabilityChanged);
        }
    }
}
