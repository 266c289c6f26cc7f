/*
 * Reads and writes a few application settings in the macOS standard user defaults. The install ID
 * is created once and then cached in a static field for the life of the process.
 */
using System;
using System.Linq;
using Foundation;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class UserDefaultsManager
    {
        private const string APPLE_PRESS_AND_HOLD_ENABLED_KEY = "ApplePressAndHoldEnabled";
        private const string DALDEVEL_INSTALL_ID_KEY = "DaldevelInstallID";
        private const string DALDEVEL_IS_DEVELOPMENT_COMPUTER_OVERRIDE = "DaldevelIsDevelopmentComputerOverride";

        private static Guid? applicationInstallUniqueID;
        
        /// <summary>
        /// Reads true when the key is absent, and otherwise the stored value. Setting true removes
        /// the key rather than storing it, so the system default applies again; setting false
        /// stores an explicit false.
        /// </summary>
        public static bool ApplePressAndHoldEnabled
        {
            // A null defaults dictionary counts as the key being absent.
            get => !(NSUserDefaults.StandardUserDefaults.ToDictionary()?.ContainsKey(new NSString(APPLE_PRESS_AND_HOLD_ENABLED_KEY)) ?? false) ||
                   NSUserDefaults.StandardUserDefaults.BoolForKey(APPLE_PRESS_AND_HOLD_ENABLED_KEY);
            set
            {
                if (value)
                {
                    NSUserDefaults.StandardUserDefaults.RemoveObject(APPLE_PRESS_AND_HOLD_ENABLED_KEY);
                }
                else
                {
                    NSUserDefaults.StandardUserDefaults.SetValueForKey(NSNumber.FromBoolean(value), new NSString(APPLE_PRESS_AND_HOLD_ENABLED_KEY));
                }
            }
        }
        
        /// <summary>
        /// On first access, reads the stored ID. If none exists, a new lowercase GUID string is
        /// generated and saved, so later launches get the same value. A stored string that is not a
        /// valid GUID makes the Guid constructor throw.
        /// </summary>
        public static Guid ApplicationInstallUniqueID
        {
            get
            {
                if (!applicationInstallUniqueID.HasValue)
                {
                    string str = NSUserDefaults.StandardUserDefaults.StringForKey(DALDEVEL_INSTALL_ID_KEY);
                    if (str is null)
                    {
                        str = Guid.NewGuid().ToString().ToLower();
                        NSUserDefaults.StandardUserDefaults.SetString(str, DALDEVEL_INSTALL_ID_KEY);
                    }

                    applicationInstallUniqueID = new Guid(str);
                }

                return applicationInstallUniqueID.Value;
            }
        }
        
        /// <summary>
        /// Has three states: null when the key is not set, and otherwise the stored boolean. The
        /// value is read fresh on every access.
        /// </summary>
        public static bool? IsDevelopmentComputerOverride
        {
            get
            {
                if (NSUserDefaults.StandardUserDefaults.ToDictionary()?.ContainsKey(new NSString(DALDEVEL_IS_DEVELOPMENT_COMPUTER_OVERRIDE)) ?? false)
                {
                    return NSUserDefaults.StandardUserDefaults.BoolForKey(DALDEVEL_IS_DEVELOPMENT_COMPUTER_OVERRIDE);
                }

                return null;
            }
        }
    }
}
