// Stand-in for the program's own macOS bridge (Daldevel.NativeHelper: window list, keychain identities).
// Nothing of it can be had off macOS; the members come with the parts that call them.
namespace Daldevel.NativeHelper
{
    public static class NativeHelper
    {
    }
}
