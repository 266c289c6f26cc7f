/*
 * Picks one of three generated resource managers by category and looks up localized strings
 * through it. The single-name GetString asks GetManager for the manager, and the array overload
 * calls the single-name form for each entry until one gives text.
 */
using System.Linq;
using System.Text;
using System.Resources;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    //********************************************************
	// All used to identify if a resource is coming from UIResources, BusinessResources or StaticResources
	//********************************************************

	public static class ResourceEnumExtensions
    {
        public static ResourceManager GetManager(this Resource resource)
        {
            switch (resource)
            {
                case Resource.UI:
                    return Properties.UIResources.ResourceManager;
                case Resource.Static:
                    return Properties.StaticResources.ResourceManager;
                case Resource.Business:
                    return Properties.BusinessResources.ResourceManager;
                // Any enum value outside the three cases falls back to the UI manager, the same
                // one Resource.UI uses.
                default:
                    return Properties.UIResources.ResourceManager;
            }
        }

        public static string GetString(this ResourceName resourceName)
        {
            var manager = GetManager(resourceName.Resource);
            // A null name returns null without querying the manager.
            return resourceName.Name == null ? null : manager.GetString(resourceName.Name);
        }

        public static string GetString(this ResourceName[] resourceNames)
        {
            // Names are tried in array order, so with an empty result for the first name and text
            // for the second, the second wins.
            foreach (var resourceName in resourceNames)
            {
                var str = GetString(resourceName);
                if (!string.IsNullOrEmpty(str))
                {
                    return str;
                }
            }
            // Reached when the array is empty or every lookup gave null or an empty string.
            return null;
        }
    }
}
