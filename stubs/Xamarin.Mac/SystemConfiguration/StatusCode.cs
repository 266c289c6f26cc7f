// Stand-in for Xamarin.Mac's SystemConfiguration.StatusCode: the result of a call.
namespace SystemConfiguration
{
    public enum StatusCode
    {
        OK = 0
    }
}
