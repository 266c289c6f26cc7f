using System.Threading;
using Foundation;
using LocalAuthentication;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class LocalAuthenticationResult
    {
        public bool HasSucceeded { get; set; }

        public bool ReturnedError { get; set; }

        public int ErrorCode { get; set; }

        public string LocalizedFailureReason { get; set; }

        public string LocalizedDescription { get; set; }
    }

    /// <summary>
    /// The system's own check of the user (Touch ID, or the account password when biometrics are not asked for).
    /// </summary>
    public static class LocalAuthenticationHelper
    {
        public static LocalAuthenticationResult CanEvaluatePolicy(bool biometricOnly)
        {
            using var context = new LAContext();
            bool can = context.CanEvaluatePolicy(Policy(biometricOnly), out NSError error);
            return ToResult(can, error);
        }

        public static LocalAuthenticationResult EvaluatePolicy(bool biometricOnly, string reason, string fallbackTitle)
        {
            using var context = new LAContext();
            using var done = new ManualResetEventSlim();
            LocalAuthenticationResult result = null;
            context.EvaluatePolicy(Policy(biometricOnly), reason, (success, error) =>
            {
                result = ToResult(success, error);
                done.Set();
            });
            done.Wait();
            return result;
        }

        private static LAPolicy Policy(bool biometricOnly) =>
            biometricOnly ? LAPolicy.DeviceOwnerAuthenticationWithBiometrics : LAPolicy.DeviceOwnerAuthentication;

        private static LocalAuthenticationResult ToResult(bool success, NSError error)
        {
            return new LocalAuthenticationResult
            {
                HasSucceeded = success,
                ReturnedError = error != null,
                ErrorCode = error == null ? 0 : (int)error.Code,
                LocalizedFailureReason = error?.LocalizedFailureReason,
                LocalizedDescription = error?.LocalizedDescription
            };
        }
    }
}
