using System;
using System.Collections.Concurrent;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The implementations of the program's services, registered at start by the platform's part.
    /// </summary>
    public static class ServiceContainer
    {
        private static readonly ConcurrentDictionary<Type, object> services = new ConcurrentDictionary<Type, object>();

        public static void Register<T>(T service) where T : class
        {
            services[typeof(T)] = service;
        }

        public static T Resolve<T>() where T : class
        {
            return services.TryGetValue(typeof(T), out object service) ? (T)service : null;
        }
    }
}
