// Stand-in for Xamarin.Mac's LocalAuthentication.LAPolicy: how the user is asked to prove who they are.
namespace LocalAuthentication
{
    public enum LAPolicy
    {
        DeviceOwnerAuthenticationWithBiometrics = 1,
        DeviceOwnerAuthentication = 2
    }
}
