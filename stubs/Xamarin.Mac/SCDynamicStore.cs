// Stand-in for the program's own wrapper of the macOS System Configuration dynamic store (can't be had off macOS): the
// keys that the program reads, answered from Linux's routes and interfaces. State:/Network/Global/IPv4 holds the
// PrimaryInterface (the interface of the default route); State:/Network/Interface/<name>/IPv4 holds the interface's
// IPv4 Addresses. A value is given as the handle of a dictionary; a key with no value gives a zero handle.
using System;
using Foundation;
using SystemConfiguration;

namespace Daldevel.RemoteDesktopManager.Client
{
    public class SCDynamicStore
    {
        private const string InterfacePrefix = "State:/Network/Interface/";

        public SCDynamicStore(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IntPtr CopyValue(string key)
        {
            NSDictionary value = null;
            if (key == "State:/Network/Global/IPv4")
            {
                string primaryInterface = LinuxNetwork.PrimaryInterface();
                if (primaryInterface != null)
                    value = NSDictionary.FromObjectAndKey(new NSString(primaryInterface), new NSString("PrimaryInterface"));
            }
            else if (key.StartsWith(InterfacePrefix, StringComparison.Ordinal) && key.EndsWith("/IPv4", StringComparison.Ordinal))
            {
                string name = key.Substring(InterfacePrefix.Length, key.Length - InterfacePrefix.Length - "/IPv4".Length);
                var addresses = new NSMutableArray();
                foreach (var address in LinuxNetwork.IPv4Addresses(name))
                    addresses.Add(new NSString(address.ToString()));
                if (addresses.Count > 0)
                    value = NSDictionary.FromObjectAndKey(addresses, new NSString("Addresses"));
            }
            return ObjCRuntime.Runtime.GetHandle(value);
        }
    }
}
