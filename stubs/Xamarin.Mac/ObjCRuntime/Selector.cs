// Stand-in for Xamarin.Mac's ObjCRuntime.Selector: the name of an Objective-C message.
namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
