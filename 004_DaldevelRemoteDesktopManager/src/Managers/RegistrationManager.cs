using System;
using System.Globalization;
using Daldevel.Licensing;
using Daldevel.RemoteDesktopManager.Business;
using Foundation;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RegistrationManager
    {
        public const int TrialDays = 30;

        private const string DALDEVEL_TRIAL_START_KEY = "DaldevelTrialStart";

        private static string serialJwt;

        public static string Serial { get; set; }

        public static Guid LicenseDatasourceID { get; set; }

        public static bool IsBeta => false;

        /// <summary>
        /// Whether the licence server validated the serial; the licence is this installation's, whatever data source is open.
        /// </summary>
        public static bool IsRegistered(ConnectionEngine engine = null) => !string.IsNullOrEmpty(serialJwt);

        public static bool IsTrial => !IsRegistered();

        public static int TrialRemainingDays
        {
            get
            {
                string value = NSUserDefaults.StandardUserDefaults.StringForKey(DALDEVEL_TRIAL_START_KEY);
                DateTime start = DateTime.UtcNow;
                if (value == null && !OptionManager.OptionsFileExists)
                {
                    NSUserDefaults.StandardUserDefaults.SetString(start.ToString("o", CultureInfo.InvariantCulture), DALDEVEL_TRIAL_START_KEY);
                }
                else if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out start) || start > DateTime.UtcNow)
                {
                    // A start missing once the options exist, one that can't be read or one that lies in the future ends the
                    // trial rather than restarting or extending it: only a first start begins one.
                    return 0;
                }

                return Math.Max(0, TrialDays - (int)(DateTime.UtcNow - start).TotalDays);
            }
        }

        public static bool CanUpdateApplication()
        {
            return IsRegistered() || TrialRemainingDays > 0;
        }

        public static string GetJwtForSerial(string serial)
        {
            if (string.IsNullOrEmpty(serial))
            {
                return null;
            }

            if (LicenseServer.TryGetSerialJwt(serial, UserDefaultsManager.ApplicationInstallUniqueID.ToString(), out string jwt, out string reason))
            {
                serialJwt = jwt;
                return jwt;
            }

            LogManager.LogInfo("License not validated: " + reason);
            serialJwt = null;
            return null;
        }
    }
}
