// Stand-in for Xamarin.Mac's Security.SecStatusCode: the keychain's result codes (the OSStatus values).
namespace Security
{
    public enum SecStatusCode
    {
        Success = 0,
        DuplicateItem = -25299,
        ItemNotFound = -25300
    }
}
