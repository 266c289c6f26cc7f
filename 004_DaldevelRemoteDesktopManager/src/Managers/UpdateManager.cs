/*
 * Checks an update feed for newer releases and drives the Sparkle updater. Each check first
 * downloads and parses the feed itself to find versions above the running assembly, and stops on a
 * major-version mismatch. When an update exists but RegistrationManager.CanUpdateApplication is
 * false, it asks for confirmation. It then hands off to Sparkle, either through
 * UpdateHistoryManager or through a silent background check. NewVersion is shared state written by
 * both check entry points, and a separate pair of methods records in an update-history file which
 * application versions have run.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Sparkle;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class UpdateManager
    {
        /// <summary>
        /// The newer version found by the last check, or null when none was found, the feed failed
        /// or the machine is offline.
        /// </summary>
        public static Version NewVersion { get; private set; }

        /// <summary>
        /// Runs on the calling thread and performs two blocking feed downloads, each allowed up to
        /// five seconds, before anything else happens.
        /// </summary>
        public static void CheckForUpdateAsync()
        {
            NewVersion = CheckForNewVersion();
            // The beta feed is used when the build is a beta, when a policy forces it, or when the
            // user chose beta updates.
            bool useBetaFeed = RegistrationManager.IsBeta ||
                               PolicyManager.Policy.ForceUpdatingAllUpdateAndBeta ||
                               OptionManager.Options.CheckForUpdateType == AutoUpdateType.Beta;

            // A null version skips this test, so a failed or empty check still goes on to set up
            // the feed.
            if (NewVersion != null && VersionManager.IsMajorVersionMismatch(NewVersion))
            {
                LogManager.LogDebug("Major version mismatch");
                return;
            }

            // Sparkle must know which feed to read before UpdateHistoryManager triggers its check.
            SUUpdater.SharedUpdater.FeedURL = new Foundation.NSUrl( useBetaFeed ? ApplicationManager.Descriptor.UpdateFeedBetaUrl : ApplicationManager.Descriptor.UpdateFeedUrl );
            OptionManager.Options.ForceUpdate = false;
            
            // The prompt appears only when an update exists and the license cannot take it.
            // Declining also turns off the start-up check, so the question is not asked again on
            // the next launch.
            if (CheckForUpdateInformation() && !RegistrationManager.CanUpdateApplication())
            {
                bool result = UIService.ShowConfirmationMessage(Properties.MsgResources.AnUpdateWasFoundBuYourFreeUpgradePeriodIsExpiredDo);
                if (!result)
                {
                    OptionManager.Options.CheckForUpdateAtStartup = false;
                    return;
                }
            }

            UpdateHistoryManager.CheckForUpdate();
        }

        public static void CheckForUpdateInBackground()
        {
            // Reset before the checks here, while the other entry point resets it after choosing
            // the feed.
            OptionManager.Options.ForceUpdate = false;
            NewVersion = CheckForNewVersion();

            // Unlike CheckForUpdateAsync, this passes NewVersion on even when it is null.
            if (VersionManager.IsMajorVersionMismatch(NewVersion))
            {
                LogManager.LogDebug("Major version mismatch");
                return;
            }

            if (CheckForUpdateInformation()  && !RegistrationManager.CanUpdateApplication())
            {
                bool result = UIService.ShowConfirmationMessage(Properties.MsgResources.AnUpdateWasFoundBuYourFreeUpgradePeriodIsExpiredDo);
                if (!result)
                {
                    OptionManager.Options.CheckForUpdateAtStartup = false;
                    return;
                }
            }

            // Uses whatever feed URL Sparkle already holds; this path does not set it.
            DoCheckForUpdateInBackground();
        }

        /// <summary>
        /// Downloads the regular feed, moves the reader to the first "channel" element and
        /// deserializes that subtree. Posts newer than the running assembly are kept in feed order,
        /// and the last one is returned. For example, running 3.0 with posts 2.9, 3.1 and 3.2 keeps
        /// 3.1 and 3.2 and returns 3.2.
        /// </summary>
        public static Version CheckForNewVersion()
        {
            try
            {
                HttpWebRequest request = WebRequest.CreateHttp(new Uri(ApplicationManager.Descriptor.UpdateFeedUrl));
                request.KeepAlive = false;
                // The timeout is in milliseconds, so this is five seconds.
                request.Timeout = 5 * 1000;

                // Checked after the request object is built but before any network traffic.
                if (!NetworkHelper.IsInternetConnected)
                {
                    return null;
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var responseStream = response.GetResponseStream())
                    {
                        if (responseStream != null)
                        {
                            var reader = XmlReader.Create(responseStream);
                            // If the stream ends before a "channel" element appears, there is
                            // nothing to parse and the method returns.
                            while (reader.LocalName != "channel")
                            {
                                if (!reader.Read())
                                {
                                    return null;
                                }
                            }

                            // The serializer needs the sparkle prefix mapped to its namespace to
                            // read the feed's sparkle-qualified items. This is a static property
                            // shared by every user of UpdatePostChannel.
                            UpdatePostChannel.XmlSerializerNamespaces = new System.Xml.Serialization.XmlSerializerNamespaces(new XmlQualifiedName[] {new XmlQualifiedName("sparkle", "http://www.andymatuschak.org/xml-namespaces/sparkle")});
                            var serializer = SerializationManager.GetSerializer(typeof(UpdatePostChannel));
                            var channel = serializer.Deserialize(reader.ReadSubtree()) as UpdatePostChannel;
                            Version currentVersion = new Version(SystemService.AssemblyVersion);
                            var UpdatePosts = channel.UpdatePosts.Where(v => v.Detail.Version > currentVersion).ToArray();
                            var lastModifiedIndex = UpdatePosts.Length - 1;
                            return !UpdatePosts.IsNullOrEmpty() ? UpdatePosts[lastModifiedIndex].Detail.Version : null;
                        }
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a timeout or malformed XML, is logged and reported as no
                // update.
                LogManager.LogSilentError(ex);
                return null;
            }
        }

        /// <summary>
        /// Does the same download and parsing as CheckForNewVersion, but returns only whether any
        /// post is newer than the running assembly.
        /// </summary>
        public static bool CheckForUpdateInformation()
        {
            try
            {
                HttpWebRequest request = WebRequest.CreateHttp(new Uri(ApplicationManager.Descriptor.UpdateFeedUrl));
                request.KeepAlive = false;
                request.Timeout = 5 * 1000;

                if (!NetworkHelper.IsInternetConnected)
                {
                    return false;
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var responseStream = response.GetResponseStream())
                    {
                        if (responseStream != null)
                        {
                            var reader = XmlReader.Create(responseStream);
                            while (reader.LocalName != "channel")
                            {
                                if (!reader.Read())
                                {
                                    return false;
                                }
                            }

                            UpdatePostChannel.XmlSerializerNamespaces = new System.Xml.Serialization.XmlSerializerNamespaces(new XmlQualifiedName[] {new XmlQualifiedName("sparkle", "http://www.andymatuschak.org/xml-namespaces/sparkle")});
                            var serializer = SerializationManager.GetSerializer(typeof(UpdatePostChannel));
                            var channel = serializer.Deserialize(reader.ReadSubtree()) as UpdatePostChannel;
                            Version currentVersion = new Version(SystemService.AssemblyVersion);
                            var UpdatePosts = channel.UpdatePosts.Where(v => v.Detail.Version > currentVersion).ToArray();
                            return !UpdatePosts.IsNullOrEmpty();
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }
        
        /// <summary>
        /// Starts Sparkle's interactive check; any error is only written to the debug log.
        /// </summary>
        public static void CheckForUpdateInternal()
        {
            try
            {
                DoCheckForUpdate();
             }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Returns null when the history file does not exist yet.
        /// </summary>
        public static UpdateHistory GetUpdateHistory()
        {
            string path = FileManager.UpdateHistoryFileName;
            if (File.Exists(path))
            {
                return SerializationManager.LoadObjectFromFile<UpdateHistory>(path);
            }
            return null;
        }

        /// <summary>
        /// When the running version differs from the first stored item, records it, saves the file
        /// and returns true. It returns false when that version is already first, so repeated
        /// launches of one version add only one entry.
        /// </summary>
        public static bool UpdateHistory()
        {
            var history = GetUpdateHistory();
            if (history is null)
            {
                history = new UpdateHistory();
            }

            UpdateHistoryItem last = null;
            if (history.Items.Length > 0)
            {
                last = history.Items.First();
            }
            
            if (last is null || last.Version != ApplicationManager.Version)
            {
                // Inserted at the front, so the next call compares against this version.
                history.ItemList.Insert(0, new UpdateHistoryItem(ApplicationManager.Version, DateTime.Now));
                SerializationManager.SaveObjectToFile(FileManager.UpdateHistoryFileName, history);
                
                return true;
            }

            return false;
        }

        private static void DoCheckForUpdate()
        {
            // Sparkle's check takes a sender argument, and a fresh NSObject fills it.
            SUUpdater.SharedUpdater.CheckForUpdates(new Foundation.NSObject());
        }

        private static void DoCheckForUpdateInBackground()
        {
            SUUpdater.SharedUpdater.CheckForUpdatesInBackground();
        }

    }
}
