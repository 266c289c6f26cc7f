/*
 * Puts the lock and unlock flow on top of the static LockManager. Most members read or forward
 * lock state and settings unchanged. EnsureLockedIfNeeded decides the starting lock state.
 * EnsureApplicationUnlocked runs ApplicationLogon, which checks the application password, loads
 * and migrates the sensitive options, then runs the fingerprint check and three two-factor checks
 * in turn. IsLocked is cleared only after every check passes. LoadAndMigrateSensitive is shared by
 * the startup path and the unlock path, and the checkingEnsureUnlocked flag stops a second unlock
 * attempt from starting while one is running.
 */
using System;
using System.Threading;

using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.LucidAuthentication;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class LockService : ILockService
    {
        /// <summary>
        /// Set only while ApplicationLogon runs inside EnsureApplicationUnlocked. A nested call
        /// made while it is set returns false instead of starting a second logon.
        /// </summary>
        private bool checkingEnsureUnlocked;

        public bool CanLockApplication => LockManager.CanLockApplication;

        public bool CanLockWithApplicationPassword => LockManager.CanLockWithApplicationPassword;

        public bool CanLockWithDuo => LockManager.CanLockWithDuo;

        public bool CanLockWithGoogleAuthenticator => LockManager.CanLockWithGoogleAuthenticator;

        public bool CanLockWithWindowsPassword => LockManager.CanLockWithWindowsPassword;

        public bool CanLockWithYubikey => LockManager.CanLockWithYubikey;

        public string GoogleAuthenticatorKey { get => LockManager.GoogleAuthenticatorKey;
            set => LockManager.GoogleAuthenticatorKey = value;
        }

        public string IntegratedValue => "[INTEGRATED]";

        public bool IsLocked => LockManager.IsLocked;

        public bool ProtectWithFingerprint { get => LockManager.ProtectWithFingerprint;
            set => LockManager.ProtectWithFingerprint = value;
        }

        public string ServiceName => "LockService";

        public string Yubikey { get => LockManager.Yubikey;
            set => LockManager.Yubikey = value;
        }

        public string DuoAuthenticationAccountName { get => LockManager.DuoAuthenticationAccountName;
            set => LockManager.DuoAuthenticationAccountName = value;
        }

        public void ClearApplicationLogon()
        {
            LockManager.ClearApplicationLogon();
        }

        public void DisconnectDataSource(ConnectionEngine engine, AutoDisconnectState state)
        {
            LockManager.DisconnectDataSource(engine, state);
        }

        /// <summary>
        /// Returns false if the application stays locked. If it is locked, tries to unlock it with the given password.
        /// </summary>
        public bool EnsureApplicationUnlocked(string password, bool localKeyAlreadyObtained = false)
        {
            // When already unlocked the call succeeds without checking the password, so even a
            // null password returns true here.
            if (IsLocked == false)
            {
                return true;
            }

            // A call made during an unlock already in progress reports failure rather than
            // prompting again.
            if (checkingEnsureUnlocked)
            {
                return false;
            }

            // The finally block clears the flag even if ApplicationLogon throws, so one failed
            // attempt does not make every later call return false.
            try
            {
                checkingEnsureUnlocked = true;
                return ApplicationLogon(password);
            }
            finally
            {
                checkingEnsureUnlocked = false;
            }
        }

        public bool EnsureDataSourceUnlockedTwoFactor(ConnectionEngine engine, TwoFactorInfo mfaInfo)
        {
            return LockManager.EnsureDataSourceUnlockedTwoFactor(engine, mfaInfo);
        }

        public bool EnsureDataSourceUnlockedTwoFactorLegacy(ConnectionEngine engine)
        {
            return LockManager.EnsureDataSourceUnlockedTwoFactorLegacy(engine);
        }

        /// <summary>
        /// Any of the three conditions locks at once and returns before the sensitive options are
        /// loaded or a data source is chosen; those steps then wait for ApplicationLogon.
        /// </summary>
        public void EnsureLockedIfNeeded()
        {
            //when there is a password assosiated with the app, there is no need to check further, the app needs to be locked
            if (CanLockWithApplicationPassword
                || OptionManager.Options.ApplicationPasswordEncrypt
                || OptionManager.OptionEncryption.IsEncryptedByLock)
            {
                LockManager.IsLocked = true;
                return;
            }
            
            // Loading runs before the check below, so the second-factor settings it reads come
            // after LoadSensitiveOptions and the migration have run.
            LoadAndMigrateSensitive();
            ConnectionManager.SetDataSource(DataSourceManager.GetDefaultDataSource());

            // Locks when any second factor is configured. For example, with only fingerprint
            // protection on, IsLocked becomes true; with all three strings null or empty and
            // fingerprint off, it is false and the application starts unlocked.
            LockManager.IsLocked = !string.IsNullOrEmpty(LockManager.Yubikey) ||
                                   !string.IsNullOrEmpty(LockManager.DuoAuthenticationAccountName) ||
                                   !string.IsNullOrEmpty(LockManager.GoogleAuthenticatorKey) ||
                                   LockManager.ProtectWithFingerprint;
        }

        public void Lock(bool minimize, bool isAutomatic = false)
        {
            LockManager.Lock(minimize, isAutomatic);
        }

        public void SaveApplicationLogon(string password, int nIterations = 1000)
        {
            LockManager.SaveApplicationLogon(password, nIterations);
        }

        public void SaveIntegratedFlag()
        {
            LockManager.SaveIntegratedFlag();
        }

        /// <summary>
        /// Checks short-circuit: the first failure returns false. IsLocked is only set to false at
        /// the end, and ValidateApplicationPasswordLogon may already have set it to true.
        /// </summary>
        private static bool ApplicationLogon(string password)
        {
            // Captured once, before any check, and passed to each of the three descriptors.
            var engine = EngineCurrencyManager.DataSourceEngine;

            if (!ValidateApplicationPasswordLogon(password))
            {
                return false;
            }

            // We need to be able to decrypt the xml
            LoadAndMigrateSensitive();

            // Runs after the sensitive options are loaded, and before the two-factor descriptors.
            if (!ValidateApplicationFingerprintLogon())
            {
                return false;
            }

            // Order is Yubikey, then Google Authenticator, then Duo; a later descriptor runs only
            // when every earlier check has passed.
            if (!TwoFactorManager.YubikeyDescriptor.ValidateApplicationMode(engine))
            {
                return false;
            }

            if (!TwoFactorManager.GoogleAuthenticatorDescriptor.ValidateApplicationMode(engine))
            {
                return false;
            }

            if (!TwoFactorManager.DuoDescriptor.ValidateApplicationMode(engine))
            {
                return false;
            }

            LockManager.IsLocked = false;
            return true;
        }

        private static void ExtractLockInfo(out string password)
        {
            LockManager.ExtractLockInfo(out password);
        }

        /// <summary>
        /// Options not encrypted by the lock need a local key. If none is stored, an error is
        /// logged silently, a new key is made with Managed.GenerateKey(32), and it is installed in
        /// LocalEncryptionManager. Loading, migration and user initialization then always run, in
        /// that order.
        /// </summary>
        private static void LoadAndMigrateSensitive()
        {
            if (!OptionManager.OptionEncryption.IsEncryptedByLock)
            {
                if (ArrayUtils.IsNullOrEmpty(OptionManager.OptionEncryption.LocalKeyStored))
                {
                    LogManager.LogSilentError(new Exception("ApplicationLogon: LocalKeyStored is null!"), true);
                    OptionManager.OptionEncryption.LocalKeyStored = Managed.GenerateKey(32);
                    // Saved right away, so the next start reads this key rather than generating
                    // another.
                    OptionManager.SaveOptionsEncryption();
                }
                Business.Shared.Managers.LocalEncryptionManager.Key = OptionManager.OptionEncryption.LocalKeyStored;
            }
            OptionManager.LoadSensitiveOptions();
            OptionManager.MigrateOptionsToSensitive();
            LucidAuthentication.InitializeUsers();
        }

        /// <summary>
        /// Ensure that the authentication succeeds
        /// </summary>
        private static bool ValidateApplicationFingerprintLogon()
        {
            // With fingerprint protection off this check always passes.
            if (!LockManager.ProtectWithFingerprint)
            {
                return true;
            }
            
            // Asks whether biometric evaluation is possible before prompting; the prompt text is
            // UnlockX formatted with the application name.
            var result = LocalAuthenticationHelper.CanEvaluatePolicy(true);
            if (result.HasSucceeded)
            {
                var authResult = LocalAuthenticationHelper.EvaluatePolicy(true, string.Format(MsgResources.UnlockX, ApplicationService.ApplicationName), string.Empty);
                if (authResult.ReturnedError)
                {
                    // An error code of -2 fails without a message. Any other code shows the
                    // localized reason, or BiometryAuthenticationFailed when that reason is empty.
                    if (authResult.ErrorCode != -2)
                    {
                        var errorCaption = authResult.LocalizedFailureReason;
                        if (string.IsNullOrEmpty(errorCaption))
                        {
                            errorCaption = MsgResources.BiometryAuthenticationFailed;
                        }
                        UIService.ShowErrorMessage(errorCaption, authResult.LocalizedDescription);
                    }
                    return false;
                }

                // A failure reported without an error still shows a message unless its code is -2.
                if (authResult.HasSucceeded == false && authResult.ErrorCode != -2)
                {
                    UIService.ShowMessage(MsgResources.BiometryAuthenticationFailed);
                }
                
                return authResult.HasSucceeded;
            }
            else if (result.ReturnedError)
            {
                // Only code -8 leads to a non-biometric evaluation. If that succeeds, the whole
                // check runs again from the top.
                if (result.ErrorCode == -8)
                {
                    var nonBiometricAuthResult = LocalAuthenticationHelper.EvaluatePolicy(false, MsgResources.UnlockBiometryAuthentication, null);
                    if (nonBiometricAuthResult.HasSucceeded)
                    {
                        return ValidateApplicationFingerprintLogon();
                    }
                    else
                    {
                        if (nonBiometricAuthResult.ErrorCode != -2)
                        {
                            var errorCaption = nonBiometricAuthResult.LocalizedFailureReason;
                            if (string.IsNullOrEmpty(errorCaption))
                            {
                                errorCaption = MsgResources.FailedToUnlockBiometryAuthentication;
                            }
                            UIService.ShowErrorMessage(errorCaption, nonBiometricAuthResult.LocalizedDescription);
                        }
                        return false;
                    }
                }
                else
                {
                    // Any other capability error shows its reason, or
                    // CantAuthenticateWithBiometrics when the reason is empty, and fails.
                    var errorCaption = result.LocalizedFailureReason;
                    if (string.IsNullOrEmpty(errorCaption))
                    {
                        errorCaption = MsgResources.CantAuthenticateWithBiometrics;
                    }
                    UIService.ShowErrorMessage(errorCaption, result.LocalizedDescription);
                    return false;
                }
            }

            // A capability result that neither succeeded nor returned an error denies the unlock.
            return false;
        }

        /// <summary>
        /// Ensure that the right credential are used to unlock the application if it has an application password
        /// </summary>
        private static bool ValidateApplicationPasswordLogon(string userPassword)
        {
            ExtractLockInfo(out var password);

            // Passes without touching IsLocked only when there is no stored password, the encrypt
            // option is off and no hash exists; if any one of these is set, validation goes on.
            if (string.IsNullOrEmpty(password) && !OptionManager.Options.ApplicationPasswordEncrypt && OptionManager.OptionEncryption.Hash == null)
            {
                return true; //no loading needs to be done
            }

            // Locked before validating, so every false return below leaves the application locked.
            LockManager.IsLocked = true;

            // For the integrated marker, the typed password is checked against the current
            // Environment.UserName. On this branch no options are decrypted.
            if (LockManager.IsIntegratedSecurityPassword(password))
            {
                //Validate IS account
                return LockManager.ValidateIntegratedSecurity(Environment.UserName, userPassword);
            }
            else if (LockManager.ValidateApplicationLogon(userPassword))
            {
                // A successful application logon decrypts the options with the same password
                // before ApplicationLogon loads the sensitive options.
                LockManager.DecryptOptions(userPassword);
                return true;
            }
            
            return false;
        }
    }
}
