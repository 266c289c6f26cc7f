using System.Globalization;
using System.Resources;

namespace Daldevel.RemoteDesktopManager.Properties
{
    public class StaticResources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Daldevel.RemoteDesktopManager.Properties.StaticResources", typeof(StaticResources).Assembly);
                }
                return resourceMan;
            }
        }

        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string Duo
        {
            get { return ResourceManager.GetString("Duo", resourceCulture); }
        }

        public static string YubiKey
        {
            get { return ResourceManager.GetString("YubiKey", resourceCulture); }
        }
    }
}
