using System.Globalization;
using System.Resources;

namespace Daldevel.RemoteDesktopManager.Properties
{
    public class MsgResources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Daldevel.RemoteDesktopManager.Properties.MsgResources", typeof(MsgResources).Assembly);
                }
                return resourceMan;
            }
        }

        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string AFolderOfTheSameNameAlreadyExistsAreYouSureYouWantToContinue
        {
            get { return ResourceManager.GetString("AFolderOfTheSameNameAlreadyExistsAreYouSureYouWantToContinue", resourceCulture); }
        }

        public static string AnUpdateWasFoundBuYourFreeUpgradePeriodIsExpiredDo
        {
            get { return ResourceManager.GetString("AnUpdateWasFoundBuYourFreeUpgradePeriodIsExpiredDo", resourceCulture); }
        }

        public static string AuthenticationWillContinueUsingWebAuthnDoYouWantToProceed
        {
            get { return ResourceManager.GetString("AuthenticationWillContinueUsingWebAuthnDoYouWantToProceed", resourceCulture); }
        }

        public static string BiometryAuthenticationFailed
        {
            get { return ResourceManager.GetString("BiometryAuthenticationFailed", resourceCulture); }
        }

        public static string CantAuthenticateWithBiometrics
        {
            get { return ResourceManager.GetString("CantAuthenticateWithBiometrics", resourceCulture); }
        }

        public static string ClipboardNotification
        {
            get { return ResourceManager.GetString("ClipboardNotification", resourceCulture); }
        }

        public static string CouldNotFindTheControls
        {
            get { return ResourceManager.GetString("CouldNotFindTheControls", resourceCulture); }
        }

        public static string CouldNotLoadTheHTMLDocument
        {
            get { return ResourceManager.GetString("CouldNotLoadTheHTMLDocument", resourceCulture); }
        }

        public static string DatabaseUpgradeSuccessful
        {
            get { return ResourceManager.GetString("DatabaseUpgradeSuccessful", resourceCulture); }
        }

        public static string EmptyWebBrowserURL
        {
            get { return ResourceManager.GetString("EmptyWebBrowserURL", resourceCulture); }
        }

        public static string EntryContainsCommandLineScriptEventDoYouWantToContinue
        {
            get { return ResourceManager.GetString("EntryContainsCommandLineScriptEventDoYouWantToContinue", resourceCulture); }
        }

        public static string ExecutingMacroForX
        {
            get { return ResourceManager.GetString("ExecutingMacroForX", resourceCulture); }
        }

        public static string FailedToUnlockBiometryAuthentication
        {
            get { return ResourceManager.GetString("FailedToUnlockBiometryAuthentication", resourceCulture); }
        }

        public static string NoCompaniesFound
        {
            get { return ResourceManager.GetString("NoCompaniesFound", resourceCulture); }
        }

        public static string NoMachinesFound
        {
            get { return ResourceManager.GetString("NoMachinesFound", resourceCulture); }
        }

        public static string NothingToCopyToTtheClipboard
        {
            get { return ResourceManager.GetString("NothingToCopyToTtheClipboard", resourceCulture); }
        }

        public static string TheEnteredPasswordIsInvalid
        {
            get { return ResourceManager.GetString("TheEnteredPasswordIsInvalid", resourceCulture); }
        }

        public static string TheHostIsUnreachableOnPortX
        {
            get { return ResourceManager.GetString("TheHostIsUnreachableOnPortX", resourceCulture); }
        }

        public static string TheLengthOfTheTextYoureAboutToTypeMightCausePerformanceIssuesDoYouWantToContinue
        {
            get { return ResourceManager.GetString("TheLengthOfTheTextYoureAboutToTypeMightCausePerformanceIssuesDoYouWantToContinue", resourceCulture); }
        }

        public static string ThePrivateKeyFormatIsNotSupportedByTheKeyAgent
        {
            get { return ResourceManager.GetString("ThePrivateKeyFormatIsNotSupportedByTheKeyAgent", resourceCulture); }
        }

        public static string ThePrivateKeyIsAlreadyAddedToTheKeyAgent
        {
            get { return ResourceManager.GetString("ThePrivateKeyIsAlreadyAddedToTheKeyAgent", resourceCulture); }
        }

        public static string TrialExpireInXDaysTrayNotifier
        {
            get { return ResourceManager.GetString("TrialExpireInXDaysTrayNotifier", resourceCulture); }
        }

        public static string TryingToReachHostOnPortX
        {
            get { return ResourceManager.GetString("TryingToReachHostOnPortX", resourceCulture); }
        }

        public static string UnableToAddThePrivateKeyPleaseCheckTheLogs
        {
            get { return ResourceManager.GetString("UnableToAddThePrivateKeyPleaseCheckTheLogs", resourceCulture); }
        }

        public static string UnableToConnectToTheKeyAgent
        {
            get { return ResourceManager.GetString("UnableToConnectToTheKeyAgent", resourceCulture); }
        }

        public static string UnableToExecuteMacroXYouDoNotHaveTheRequiredRights
        {
            get { return ResourceManager.GetString("UnableToExecuteMacroXYouDoNotHaveTheRequiredRights", resourceCulture); }
        }

        public static string UnableToExecuteTheMacroCrLfCrLf
        {
            get { return ResourceManager.GetString("UnableToExecuteTheMacroCrLfCrLf", resourceCulture); }
        }

        public static string UnableToFindAWindowContainingTheTitleX
        {
            get { return ResourceManager.GetString("UnableToFindAWindowContainingTheTitleX", resourceCulture); }
        }

        public static string UnableToLoadOnePasswordEntryHasItBeenDeleted
        {
            get { return ResourceManager.GetString("UnableToLoadOnePasswordEntryHasItBeenDeleted", resourceCulture); }
        }

        public static string UnableToOpenOnePasswordDataFolder
        {
            get { return ResourceManager.GetString("UnableToOpenOnePasswordDataFolder", resourceCulture); }
        }

        public static string UnableToOpenTheUrl
        {
            get { return ResourceManager.GetString("UnableToOpenTheUrl", resourceCulture); }
        }

        public static string UnableToStartTheKeyAgent
        {
            get { return ResourceManager.GetString("UnableToStartTheKeyAgent", resourceCulture); }
        }

        public static string UnknownError
        {
            get { return ResourceManager.GetString("UnknownError", resourceCulture); }
        }

        public static string UnlockBiometryAuthentication
        {
            get { return ResourceManager.GetString("UnlockBiometryAuthentication", resourceCulture); }
        }

        public static string UnlockX
        {
            get { return ResourceManager.GetString("UnlockX", resourceCulture); }
        }

        public static string WakeOnLANFailedPleaseVerifyYourSettings
        {
            get { return ResourceManager.GetString("WakeOnLANFailedPleaseVerifyYourSettings", resourceCulture); }
        }

        public static string YouCannotMoveAParentFolderToItsChildFolder
        {
            get { return ResourceManager.GetString("YouCannotMoveAParentFolderToItsChildFolder", resourceCulture); }
        }

        public static string YouNeedToHaveAGoogleAuthenticatorAccountToLogonDoYouWantToConfigureIt
        {
            get { return ResourceManager.GetString("YouNeedToHaveAGoogleAuthenticatorAccountToLogonDoYouWantToConfigureIt", resourceCulture); }
        }
    }
}
