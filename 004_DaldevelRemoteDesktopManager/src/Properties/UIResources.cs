using System.Globalization;
using System.Resources;

namespace Daldevel.RemoteDesktopManager.Properties
{
    public class UIResources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Daldevel.RemoteDesktopManager.Properties.UIResources", typeof(UIResources).Assembly);
                }
                return resourceMan;
            }
        }

        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string gbCustomFields
        {
            get { return ResourceManager.GetString("gbCustomFields", resourceCulture); }
        }

        public static string gbEditConnectionPermissions
        {
            get { return ResourceManager.GetString("gbEditConnectionPermissions", resourceCulture); }
        }

        public static string gbEntryInformation
        {
            get { return ResourceManager.GetString("gbEntryInformation", resourceCulture); }
        }

        public static string gbPasswordManagement
        {
            get { return ResourceManager.GetString("gbPasswordManagement", resourceCulture); }
        }

        public static string gbSessionRecording
        {
            get { return ResourceManager.GetString("gbSessionRecording", resourceCulture); }
        }

        public static string gbTemplateSettings
        {
            get { return ResourceManager.GetString("gbTemplateSettings", resourceCulture); }
        }

        public static string gbVPNTunnelGateway
        {
            get { return ResourceManager.GetString("gbVPNTunnelGateway", resourceCulture); }
        }

        public static string gbVariables
        {
            get { return ResourceManager.GetString("gbVariables", resourceCulture); }
        }

        public static string lblAdvanced
        {
            get { return ResourceManager.GetString("lblAdvanced", resourceCulture); }
        }

        public static string lblAsset
        {
            get { return ResourceManager.GetString("lblAsset", resourceCulture); }
        }

        public static string lblAuthenticatorTOTP
        {
            get { return ResourceManager.GetString("lblAuthenticatorTOTP", resourceCulture); }
        }

        public static string lblBuy
        {
            get { return ResourceManager.GetString("lblBuy", resourceCulture); }
        }

        public static string lblCancel
        {
            get { return ResourceManager.GetString("lblCancel", resourceCulture); }
        }

        public static string lblConfigure
        {
            get { return ResourceManager.GetString("lblConfigure", resourceCulture); }
        }

        public static string lblContinue
        {
            get { return ResourceManager.GetString("lblContinue", resourceCulture); }
        }

        public static string lblContinueAndRemember
        {
            get { return ResourceManager.GetString("lblContinueAndRemember", resourceCulture); }
        }

        public static string lblDescription
        {
            get { return ResourceManager.GetString("lblDescription", resourceCulture); }
        }

        public static string lblDocumentation
        {
            get { return ResourceManager.GetString("lblDocumentation", resourceCulture); }
        }

        public static string lblEmail
        {
            get { return ResourceManager.GetString("lblEmail", resourceCulture); }
        }

        public static string lblEvents
        {
            get { return ResourceManager.GetString("lblEvents", resourceCulture); }
        }

        public static string lblGeneral
        {
            get { return ResourceManager.GetString("lblGeneral", resourceCulture); }
        }

        public static string lblHomePage
        {
            get { return ResourceManager.GetString("lblHomePage", resourceCulture); }
        }

        public static string lblJumpHost
        {
            get { return ResourceManager.GetString("lblJumpHost", resourceCulture); }
        }

        public static string lblLogs
        {
            get { return ResourceManager.GetString("lblLogs", resourceCulture); }
        }

        public static string lblMicrosoftAuthenticator
        {
            get { return ResourceManager.GetString("lblMicrosoftAuthenticator", resourceCulture); }
        }

        public static string lblOneTimePassword
        {
            get { return ResourceManager.GetString("lblOneTimePassword", resourceCulture); }
        }

        public static string lblProceedAndRememberThisDevice
        {
            get { return ResourceManager.GetString("lblProceedAndRememberThisDevice", resourceCulture); }
        }

        public static string lblSecuritySettings
        {
            get { return ResourceManager.GetString("lblSecuritySettings", resourceCulture); }
        }

        public static string lblSettings
        {
            get { return ResourceManager.GetString("lblSettings", resourceCulture); }
        }

        public static string lblSubConnection
        {
            get { return ResourceManager.GetString("lblSubConnection", resourceCulture); }
        }

        public static string lblTools
        {
            get { return ResourceManager.GetString("lblTools", resourceCulture); }
        }

        public static string lblUserInterface
        {
            get { return ResourceManager.GetString("lblUserInterface", resourceCulture); }
        }

        public static string lblWakeOnLAN
        {
            get { return ResourceManager.GetString("lblWakeOnLAN", resourceCulture); }
        }

        public static string mnuProceed
        {
            get { return ResourceManager.GetString("mnuProceed", resourceCulture); }
        }
    }
}
