// The macOS frameworks that RDMProxy.macOS.cs names in its usings and takes nothing from.
namespace ObjCRuntime
{
}

namespace SystemConfiguration
{
}
