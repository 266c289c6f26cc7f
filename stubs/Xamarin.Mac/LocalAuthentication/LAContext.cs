// Stand-in for Xamarin.Mac's LocalAuthentication.LAContext. This machine has no Touch ID and no system password
// dialog: no policy can be evaluated, biometrics answer "not available" (LAError -6) and the others "no passcode
// set" (LAError -5); an evaluation asked for anyway fails with the same error.
using System;
using Foundation;

namespace LocalAuthentication
{
    public class LAContext : NSObject
    {
        public const int BiometryNotAvailable = -6;
        public const int PasscodeNotSet = -5;

        public bool CanEvaluatePolicy(LAPolicy policy, out NSError error)
        {
            error = policy == LAPolicy.DeviceOwnerAuthenticationWithBiometrics
                ? new NSError(BiometryNotAvailable, "Biometry is not available on this device.", "Biometry is not available.")
                : new NSError(PasscodeNotSet, "A passcode is not set on this device.", "No passcode set.");
            return false;
        }

        public void EvaluatePolicy(LAPolicy policy, string localizedReason, Action<bool, NSError> reply)
        {
            CanEvaluatePolicy(policy, out NSError error);
            reply(false, error);
        }
    }
}
