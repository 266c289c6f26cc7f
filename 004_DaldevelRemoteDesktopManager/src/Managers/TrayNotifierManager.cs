/*
 * Posts macOS user notifications: a trial-expiry reminder with a Buy button, and plain status
 * messages with an image. Executing the Buy action opens the purchase page, tagged with the trial
 * campaign.
 */
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class TrayNotifierManager
    {
        /// <summary>
        /// Only NotificationAction.Buy is handled; any other value does nothing.
        /// </summary>
        public static void ExecuteNotificationAction(NotificationAction action)
        {
            switch (action)
            {
                case NotificationAction.Buy:
                    TrackingManager.OpenUrl(ApplicationService.Descriptor.WebSiteBuy, TrackingManager.CampaignTrial);
                    break;
            }
        }
        
        public static void Initialize()
        {
            // NotifyTrial returns early outside a trial, so start-up posts nothing for installs
            // that are not in trial.
            NotifyTrial();
        }

        public static void NotifyTrial()
        {
            if (!RegistrationManager.IsTrial)
            {
                return;
            }

            var notification = new Foundation.NSUserNotification();
            notification.Title = ApplicationService.ApplicationName;
            // The message format receives the remaining trial days as its only argument.
            notification.InformativeText = string.Format(Properties.MsgResources.TrialExpireInXDaysTrayNotifier, RegistrationManager.TrialRemainingDays);
            notification.HasActionButton = true;
            notification.ActionButtonTitle = Properties.UIResources.lblBuy;
            // Stores the action as an integer under the key "action", so whatever handles the
            // button click can map it back to a NotificationAction.
            notification.UserInfo = Foundation.NSDictionary.FromObjectAndKey(Foundation.NSNumber.FromInt32((int)NotificationAction.Buy), new Foundation.NSString("action"));
            
            Foundation.NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification(notification);
        }

        public static void ShowStatusToolTip(string title, string message, Drawing.Image image, bool isCredentials = false)
        {
            var notification = new Foundation.NSUserNotification();
            notification.Title = title;
            notification.InformativeText = message;

            notification.ContentImage = (AppKit.NSImage) image;
            // Has no action button, so this notification is informational only.
            notification.HasActionButton = false;
            
            Foundation.NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification(notification);
        }
    }
}
