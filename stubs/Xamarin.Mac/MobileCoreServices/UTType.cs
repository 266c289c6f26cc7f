// Stand-in for Xamarin.Mac's MobileCoreServices.UTType: uniform type identifiers for pasteboard types.
using Foundation;

namespace MobileCoreServices
{
    public static class UTType
    {
        public static NSString TagClassNSPboardType { get; } = new NSString("com.apple.nspboard-type");

        public static NSString Data { get; } = new NSString("public.data");

        /// <summary>
        /// A dynamic identifier for a tag with no declared type, as macOS makes them: "dyn." and the tag class and tag.
        /// </summary>
        public static string CreatePreferredIdentifier(string tagClass, string tag, string conformingToUti)
        {
            return "dyn." + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{tagClass}={tag}:{conformingToUti}"))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
