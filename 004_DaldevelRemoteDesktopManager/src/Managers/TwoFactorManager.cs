/*
 * Keeps the registry of supported two-factor methods and checks two-factor settings against it.
 * The static constructor fills a fixed list of four descriptors: none, Google Authenticator,
 * Yubikey and Duo. Find and FindByName look entries up, and the three validators use Find to pass
 * the real check to the matching descriptor. The validators differ in how they treat null, unknown
 * or unconfigured settings, so pick the one that matches the caller's mode. A separate helper maps
 * password-manager modes to display labels and icon names.
 */
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Core;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class TwoFactorManager
    {
        /// <summary>
        /// Order matters, because the lookups return the first entry that matches.
        /// </summary>
        private static readonly List<BaseTwoFactorDescriptor> descriptors = new List<BaseTwoFactorDescriptor>();

        static TwoFactorManager()
        {
            // The typed properties are assigned before the list is built, so they refer to the
            // same instances as the list entries.
            GoogleAuthenticatorDescriptor = new GoogleAuthenticatorTwoFactorDescriptor();
            YubikeyDescriptor = new YubikeyTwoFactorDescriptor();
            DuoDescriptor = new DuoTwoFactorDescriptor();
            
            descriptors.Add(new NoTwoFactorDescriptor());
            descriptors.Add(GoogleAuthenticatorDescriptor);
            descriptors.Add(YubikeyDescriptor);
            descriptors.Add(DuoDescriptor);
        }

        /// <summary>
        /// Returns a new array on each call, so callers cannot alter the registry.
        /// </summary>
        public static BaseTwoFactorDescriptor[] Descriptors => descriptors.ToArray();

        public static DuoTwoFactorDescriptor DuoDescriptor { get; private set; }

        public static GoogleAuthenticatorTwoFactorDescriptor GoogleAuthenticatorDescriptor { get; private set; }

        public static YubikeyTwoFactorDescriptor YubikeyDescriptor { get; private set; }

        public static void EditDataSourceMFA(BaseConnectionDataSource dataSource)
        {
            // The dialog always starts from None with no existing info, so the current settings
            // are not pre-filled.
            ITwoFactorConfigurationResult result = UIService.ShowTwoFactorConfiguration(TwoFactorAuthenticationType.None, null);
            var dsSettings = dataSource.Context.CustomSecurity.UserSettings;
        
            if (!result.Canceled)
            {
                dsSettings.TwoFactorInfo = result.Info;
                // Saved through the data source's engine only when the dialog is accepted; a
                // cancel leaves the settings untouched.
                DataSourceManager.SaveUserSettings(dataSource.Engine);
            }
        }

        public static BaseTwoFactorDescriptor Find(TwoFactorAuthenticationType authenticationType)
        {
            // Returns null when no descriptor has that type.
            return descriptors.FirstOrDefault(descriptor => descriptor.AuthenticationType == authenticationType);
        }

        public static BaseTwoFactorDescriptor FindByName(string name)
        {
            return descriptors.FirstOrDefault(descriptor => descriptor.Name == name);
        }

        /// <summary>
        /// Returns a display label and an icon name. Unknown modes yield (null, null), so callers
        /// must handle both values being null.
        /// </summary>
        public static (string mfaType, string mfaSVG) GetMFATypeAndSVG(PasswordManagerAccessTwoFactorMode mode)
        {
            switch (mode)
            {
                case PasswordManagerAccessTwoFactorMode.GoogleAuthenticator:
                    return (UIResources.lblAuthenticatorTOTP, "GoogleAuthenticator");
                case PasswordManagerAccessTwoFactorMode.MicrosoftAuthenticator:
                    return (UIResources.lblMicrosoftAuthenticator, "MicrosoftAuthenticator");
                case PasswordManagerAccessTwoFactorMode.Yubikey:
                    return (StaticResources.YubiKey, "Yubikey");
                case PasswordManagerAccessTwoFactorMode.Duo:
                    return (StaticResources.Duo, "Duo");
                case PasswordManagerAccessTwoFactorMode.Email:
                    return (UIResources.lblEmail, "Mail");
                default:
                    return (null, null);
            }
        }

        /// <summary>
        /// Lenient check: null info or None means no second factor and passes, and an unregistered
        /// type fails. Anything else is decided by the descriptor, called through
        /// ThreadManager.InvokeAndReturn.
        /// </summary>
        public static bool Validate(ConnectionEngine engine, TwoFactorInfo info)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (info is null)
            {
                return true;
            }
    
            if (info.AuthenticationType == TwoFactorAuthenticationType.None)
            {
                return true;
            }

            BaseTwoFactorDescriptor descriptor = Find(info.AuthenticationType);

            if (descriptor is null)
            {
                return false;
            }

            return ThreadManager.InvokeAndReturn(() => descriptor.ValidateDataSourceMode(engine, info));
        }

        public static bool ValidateDataSourceMode(ConnectionEngine engine, TwoFactorInfo info)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            // Stricter than Validate: null info fails here.
            if (info is null)
            {
                return false;
            }
            
            if (info.AuthenticationType == TwoFactorAuthenticationType.None)
            {
                return true;
            }

            BaseTwoFactorDescriptor descriptor = Find(info.AuthenticationType);

            if (descriptor is null)
            {
                return false;
            }

            // A known type that is not yet configured passes without calling the descriptor.
            if (!info.IsConfigured)
            {
                return true;
            }

            // When configured but DuoUsername is empty, we inherit from the data source settings
            if (info.AuthenticationType == TwoFactorAuthenticationType.Duo && string.IsNullOrEmpty(info.DuoUsername))
            {
                // The caller's info object is changed in place, so the inherited Duo values remain
                // on it after this call.
                BaseConnectionDataSource ds = engine.DataSource;
                info.DuoApiHostname = ds.DuoApiHostname;
                info.DuoIntegrationKey = ds.DuoIntegrationKey;
                info.DuoSecretKey = ds.DuoSecretKey;
                info.DuoUsername = ds.DuoUsername;
            }

            // Called directly on the current thread, unlike in Validate.
            return descriptor.ValidateDataSourceMode(engine, info);
        }

        /// <summary>
        /// Needs no engine and never calls a descriptor. It passes only for None, or for a
        /// registered type that is configured; null info, an unknown type and an unconfigured type
        /// all fail.
        /// </summary>
        public static bool ValidateServerMode(TwoFactorInfo info)
        {
            if (info is null)
            {
                return false;
            }
            
            if (info.AuthenticationType == TwoFactorAuthenticationType.None)
            {
                return true;
            }

            BaseTwoFactorDescriptor descriptor = Find(info.AuthenticationType);

            if (descriptor is null)
            {
                return false;
            }

            if (!info.IsConfigured)
            {
                return false;
            }
        
            return true;
        }
    }
}
