using System;
using Daldevel.Drawing;
using Daldevel.Resources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// What tells this edition of the program apart: its images, web addresses and the update feeds, which sit beside
    /// the update repository that the options name.
    /// </summary>
    public class ApplicationDescriptor
    {
        public Image ApplicationLarge => ImageResources.GetSvgLargeImage("Application", Business.ImagePaletteType.Session);

        public Image ApplicationSmall => ImageResources.GetSvgSmallImage("Application", Business.ImagePaletteType.Session);

        public Image DashboardApplicationLarge => ImageResources.GetSvgImage("Application", Business.ImagePaletteType.Session, 64);

        public string TrackingCode => "rdm-mac";

        public string TrackingCodeFree => "rdm-mac-free";

        public string WebSiteBuy => "https://vendor.example/pricing";

        public string UpdateFeedUrl => new Uri(new Uri(OptionManager.Options.UpdateRepositoryUri), "appcast.xml").AbsoluteUri;

        public string UpdateFeedBetaUrl => new Uri(new Uri(OptionManager.Options.UpdateRepositoryUri), "appcast-beta.xml").AbsoluteUri;
    }
}
