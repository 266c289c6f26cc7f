// Stand-in for Xamarin.Mac's Security.SecStatusCode: the keychain's result codes (the OSStatus values).
namespace Security
{
    public enum SecStatusCode
    {
        Success = 0,
        Param = -50,
        DuplicateItem = -25299,
        ItemNotFound = -25300,
        NoSuchAttribute = -25303
    }
}
