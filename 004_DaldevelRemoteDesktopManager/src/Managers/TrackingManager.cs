/*
 * Builds web links tagged with utm_source, utm_medium and utm_campaign query parameters, and opens
 * them in the default browser. CreateUrl does the tagging for the string-based OpenUrl overloads.
 * The engine-based overload builds the same kind of link itself and picks the tracking code from
 * the registration state. Any "#" fragment is split off first and added back last, so the query
 * parameters land before it. Campaign names come from the public constants declared at the top.
 */
using System;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class TrackingManager
    {
        public static readonly string CampaignAbout = "about";
        public static readonly string CampaignCheckUpdate = "update";
        public static readonly string CampaignCloud = "cloud";
        public static readonly string CampaignDefault = "default";
        public static readonly string CampaignDVLS = "dvls";
        public static readonly string CampaignEnterpriseOnly = "enterpriseonly";
        public static readonly string CampaignHelp = "help";
        public static readonly string CampaignInfo = "info";
        public static readonly string CampaignRegistration = "registration";
        public static readonly string CampaignSessionAddOnManager = "addonmanager";
        public static readonly string CampaignSessionScriptToolManager = "sessionscripttoolmanager";
        public static readonly string CampaignTrial = "trial";
        public static readonly string TrackingInApp = "rdm-in-app-browser";

        /// <summary>
        /// Shorthand that tags with the "default" campaign and the descriptor's TrackingCode.
        /// </summary>
        public static string CreateUrl(string url) => CreateUrl(url, CampaignDefault);

        /// <summary>
        /// Example: "docs/page?a=1#sec" with campaign "help", trackingCode "T" and utmId "9" gives
        /// "docs/page?a=1&amp;utm_source=T&amp;utm_medium=native&amp;utm_id=9&amp;utm_campaign=help#sec".
        /// A null or empty utmId or memberStatus adds nothing.
        /// </summary>
        public static string CreateUrl(string url, string campaign, string? trackingCode = null, string? utmId = null, string? memberStatus = null)
        {
            // Only null falls back here; an empty campaign string stays empty and yields
            // "utm_campaign=".
            campaign ??= CampaignDefault;
            string strippedUrl = url;
            string? anchor = string.Empty;

            if (url.Contains("#"))
            {
                string[] parts = url.Split(new[] { "#" }, StringSplitOptions.None);
                strippedUrl = parts[0];
                anchor = "#" + parts[1];
            }
            
            // A null or empty code is replaced by ApplicationManager.Descriptor.TrackingCode.
            if (string.IsNullOrEmpty(trackingCode))
            {
                trackingCode = ApplicationManager.Descriptor.TrackingCode;
            }
            
            // Chooses the separator so the tags extend an existing query string instead of
            // starting a second one.
            if (strippedUrl.Contains("?"))
            {
                strippedUrl += "&";
            }
            else
            {
                strippedUrl += "?";
            }

            string? additionTrackingParameters = string.Empty;

            if (!string.IsNullOrEmpty(utmId))
            {
                additionTrackingParameters += "&utm_id=" + utmId;
            }
            
            if (!string.IsNullOrEmpty(memberStatus))
            {
                additionTrackingParameters += "&member_status=" + memberStatus;
            }
            
            return string.Format("{0}utm_source={2}&utm_medium=native{3}&utm_campaign={1}{4}",
                strippedUrl, campaign, trackingCode, additionTrackingParameters, anchor);
        }

        public static void OpenUrl(string url)
        {
            // CreateUrl turns the null campaign into "default", so this tags with the default
            // campaign and opens the link through the "open" command.
            OpenUrl(url, null!);
        }

        /// <summary>
        /// Unlike CreateUrl, an empty campaign also falls back to default here. The utm_source
        /// value depends on registration: TrackingCode when registered, TrackingCodeFree otherwise.
        /// </summary>
        public static void OpenUrl(ConnectionEngine engine, string url, string campaign)
        {
            if (string.IsNullOrEmpty(url)) { return; }
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (string.IsNullOrEmpty(campaign))
            {
                campaign = CampaignDefault;
            }

            string strippedUrl = url;
            string? anchor = string.Empty;

            if (url.Contains(Convert.ToChar("#")))
            {
                string[] parts = url.Split(Convert.ToChar("#"));
                strippedUrl = parts[0];
                anchor = "#" + parts[1];
            }

            string trackingCode = RegistrationManager.IsRegistered(engine) ? ApplicationManager.Descriptor.TrackingCode : ApplicationManager.Descriptor.TrackingCodeFree;

            if (strippedUrl.Contains(Convert.ToChar("?")))
            {
                strippedUrl += "&";
            }
            else
            {
                strippedUrl += "?";
            }

            // Same parameter layout as CreateUrl, without utm_id and member_status.
            var urlInput = string.Format("{0}utm_source={1}&utm_medium=native&utm_campaign={2}{3}", strippedUrl, trackingCode, campaign, anchor);

            //launch http with user's default browser
            try
            {
                ProcessManager.Start(urlInput, "", true, false)?.Dispose();
            }
            catch
            {
                // On this path a failure is only shown to the user; nothing is logged.
                Kernel.UIService.ShowErrorMessage(Properties.MsgResources.UnableToOpenTheUrl + urlInput);
            }
        }

        /// <summary>
        /// A null or empty url returns without opening anything.
        /// </summary>
        public static void OpenUrl(string url, string campaign, string? trackingCode = null, string? utmId = null,
            string? memberStatus = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            
            url = CreateUrl(url, campaign, trackingCode, utmId, memberStatus);

            //launch http with user's default browser
            try
            {
                // Hands the tagged link to the macOS "open" command, which opens it with the
                // default handler for its scheme.
                Process.Start("open", new[] { url })?.Dispose();
            }
            catch (Exception ex)
            {
                // Logged silently before the message is shown, so the exception detail is kept.
                LogManager.LogSilentError(ex);
                Kernel.UIService.ShowErrorMessage(Properties.MsgResources.UnableToOpenTheUrl + url);
            }
        }
    }
}
