// Stand-in for the Sparkle updater (Daldevel.Sparkle.SUUpdater): the appcast at FeedURL is read (RSS items with
// sparkle:version or sparkle:shortVersionString and an enclosure) and its newest version above the program's own is
// kept in LastFoundVersion and reported on the console, or that there is none. Nothing is downloaded or installed.
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Foundation;

namespace Daldevel.Sparkle
{
    public class SUUpdater : NSObject
    {
        private static readonly XNamespace SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        public static SUUpdater SharedUpdater { get; } = new SUUpdater();

        public NSUrl FeedURL { get; set; }

        public Version LastFoundVersion { get; private set; }

        public string LastFoundUrl { get; private set; }

        public void CheckForUpdates(NSObject sender)
        {
            Check();
        }

        public void CheckForUpdatesInBackground()
        {
            Check();
        }

        private void Check()
        {
            LastFoundVersion = null;
            LastFoundUrl = null;
            if (FeedURL == null)
            {
                Console.WriteLine("Sparkle: no feed URL");
                return;
            }
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                XDocument feed = XDocument.Parse(client.GetStringAsync(FeedURL.AbsoluteString).GetAwaiter().GetResult());
                Version current = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
                var newest = feed.Descendants("item")
                    .Select(item => (Item: item, Enclosure: item.Element("enclosure")))
                    .Select(x => (x.Enclosure, Text: (string)x.Item.Element(SparkleNamespace + "version") ?? (string)x.Enclosure?.Attribute(SparkleNamespace + "version")
                        ?? (string)x.Item.Element(SparkleNamespace + "shortVersionString") ?? (string)x.Enclosure?.Attribute(SparkleNamespace + "shortVersionString")))
                    .Select(x => (x.Enclosure, Version: Version.TryParse(x.Text, out Version version) ? version : null))
                    .Where(x => x.Version != null && x.Version > current)
                    .OrderByDescending(x => x.Version)
                    .FirstOrDefault();
                if (newest.Version != null)
                {
                    LastFoundVersion = newest.Version;
                    LastFoundUrl = (string)newest.Enclosure?.Attribute("url");
                    Console.WriteLine($"Sparkle: version {LastFoundVersion} is available ({LastFoundUrl})");
                }
                else
                {
                    Console.WriteLine($"Sparkle: {current} is the newest version");
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is System.Xml.XmlException || ex is TaskCanceledException || ex is UriFormatException)
            {
                Console.WriteLine("Sparkle: the update check failed: " + ex.Message);
            }
        }
    }
}
