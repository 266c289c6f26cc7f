// Stand-in for Xamarin.Mac's CoreFoundation namespace: the project names it in using directives only, so it holds
// just the (internal) base of its types, which makes the namespace exist.
namespace CoreFoundation
{
    internal abstract class CFObject
    {
    }
}
