using Foundation;
using Xunit;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class TrackingTests
{
    [Fact]
    public void LinksCarryTheirCampaignTheTrialNoticeOffersToBuyAndUserDefaultsStay()
    {
        using var settings = new Settings();
        using var open = new OpenRecorder();

        Assert.Equal("https://site.example/buy?utm_source=rdm-mac&utm_medium=native&utm_campaign=trial#top",
            TrackingManager.CreateUrl("https://site.example/buy#top", TrackingManager.CampaignTrial));
        Assert.Equal("https://site.example/a?b=1&utm_source=code&utm_medium=native&utm_id=7&member_status=free&utm_campaign=default",
            TrackingManager.CreateUrl("https://site.example/a?b=1", null, "code", "7", "free"));

        // The trial notice, while the trial lasts, and its Buy button.
        Assert.True(RegistrationManager.IsTrial);
        NSUserNotificationCenter center = NSUserNotificationCenter.DefaultUserNotificationCenter;
        TrayNotifierManager.NotifyTrial();
        NSUserNotification notice = center.DeliveredNotifications.Last();
        Assert.Equal(ApplicationManager.ApplicationName, notice.Title);
        Assert.Contains(RegistrationManager.TrialRemainingDays.ToString(), notice.InformativeText);
        Assert.True(notice.HasActionButton);
        var action = (NotificationAction)((NSNumber)notice.UserInfo.ValueForKey(new NSString("action"))).Int32Value;
        TrayNotifierManager.ExecuteNotificationAction(action);
        Assert.Equal(TrackingManager.CreateUrl(ApplicationManager.Descriptor.WebSiteBuy, TrackingManager.CampaignTrial), Assert.Single(open.Calls(1)));

        TrayNotifierManager.ShowStatusToolTip("Clipboard", "copied", ImageResources.GetSvgSmallImage("Clipboard", Business.ImagePaletteType.Tool));
        NSUserNotification toast = center.DeliveredNotifications.Last();
        Assert.Equal("copied", toast.InformativeText);
        Assert.False(toast.HasActionButton);
        Assert.Equal(16, toast.ContentImage.Size.Width);

        // User defaults, kept in the settings folder.
        UserDefaultsManager.ApplePressAndHoldEnabled = false;
        Assert.False(UserDefaultsManager.ApplePressAndHoldEnabled);
        Assert.Contains("ApplePressAndHoldEnabled", File.ReadAllText(Path.Combine(settings.Folder, "NSUserDefaults.json")));
        UserDefaultsManager.ApplePressAndHoldEnabled = true;
        Assert.True(UserDefaultsManager.ApplePressAndHoldEnabled);
        Assert.DoesNotContain("ApplePressAndHoldEnabled", File.ReadAllText(Path.Combine(settings.Folder, "NSUserDefaults.json")));
    }
}
