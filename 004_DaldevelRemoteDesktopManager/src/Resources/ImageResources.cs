using Daldevel.Drawing;

namespace Daldevel.Resources
{
    // The product's images are not part of the sources: each one is a blank placeholder of the right size.
    public static class ImageResources
    {
        private const int LargeSize = 32;
        private const int SmallSize = 16;

        private static Image Placeholder(string name, int size)
        {
            return new Image(size, size) { ImageName = name };
        }

        public static Image ContactDefaultLarge => Placeholder(nameof(ContactDefaultLarge), LargeSize);

        public static Image ContactDefaultSmall => Placeholder(nameof(ContactDefaultSmall), SmallSize);

        public static Image CredentialDefaultLarge => Placeholder(nameof(CredentialDefaultLarge), LargeSize);

        public static Image CredentialDefaultSmall => Placeholder(nameof(CredentialDefaultSmall), SmallSize);

        public static Image DashboardOnePasswordLarge => Placeholder(nameof(DashboardOnePasswordLarge), LargeSize);

        public static Image DashboardSessionLarge => Placeholder(nameof(DashboardSessionLarge), LargeSize);

        public static Image DashboardSessionSmall => Placeholder(nameof(DashboardSessionSmall), SmallSize);

        public static Image DataEntryAccountLarge => Placeholder(nameof(DataEntryAccountLarge), LargeSize);

        public static Image DataEntryAccountSmall => Placeholder(nameof(DataEntryAccountSmall), SmallSize);

        public static Image DocumentDefaultLarge => Placeholder(nameof(DocumentDefaultLarge), LargeSize);

        public static Image DocumentDefaultSmall => Placeholder(nameof(DocumentDefaultSmall), SmallSize);

        public static Image GroupFolderLarge => Placeholder(nameof(GroupFolderLarge), LargeSize);

        public static Image GroupFolderSmall => Placeholder(nameof(GroupFolderSmall), SmallSize);

        public static Image GroupRootLarge => Placeholder(nameof(GroupRootLarge), LargeSize);

        public static Image GroupRootSmall => Placeholder(nameof(GroupRootSmall), SmallSize);

        public static Image MacroScriptSessionToolLarge => Placeholder(nameof(MacroScriptSessionToolLarge), LargeSize);

        public static Image MacroScriptSessionToolSmall => Placeholder(nameof(MacroScriptSessionToolSmall), SmallSize);

        public static Image RibbonExecuteMacroLarge => Placeholder(nameof(RibbonExecuteMacroLarge), LargeSize);

        public static Image RibbonTemplateGroupLarge => Placeholder(nameof(RibbonTemplateGroupLarge), LargeSize);

        public static Image RibbonTemplateGroupSmall => Placeholder(nameof(RibbonTemplateGroupSmall), SmallSize);

        public static Image SessionAddOnLarge => Placeholder(nameof(SessionAddOnLarge), LargeSize);

        public static Image SessionAddOnSmall => Placeholder(nameof(SessionAddOnSmall), SmallSize);

        public static Image StatusAddOnMissingLarge => Placeholder(nameof(StatusAddOnMissingLarge), LargeSize);

        public static Image StatusAddOnMissingSmall => Placeholder(nameof(StatusAddOnMissingSmall), SmallSize);

        public static Image StatusConnectedLarge => Placeholder(nameof(StatusConnectedLarge), LargeSize);

        public static Image StatusConnectedSmall => Placeholder(nameof(StatusConnectedSmall), SmallSize);

        public static Image SyncSyncLarge => Placeholder(nameof(SyncSyncLarge), LargeSize);

        public static Image SyncSyncSmall => Placeholder(nameof(SyncSyncSmall), SmallSize);

        public static Image VPNCustomLarge => Placeholder(nameof(VPNCustomLarge), LargeSize);

        public static Image VPNCustomSmall => Placeholder(nameof(VPNCustomSmall), SmallSize);
    }
}
