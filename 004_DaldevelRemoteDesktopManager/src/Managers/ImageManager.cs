/*
 * Maps connections and connection types to icons for the macOS UI, and keeps an index cache that
 * views use to pick images by number. LoadConnectionImages rebuilds that cache: it clears
 * everything, registers the fixed status images, then one pair per known type descriptor, then one
 * pair per connection image, and finally pushes all cached images and their deferred effects into
 * SmallImageList and LargeImageList. Because both lists are filled from the same arrays right
 * after clearing, a cached index points to the same image in either list. GetImageIndex later
 * turns a connection into a key and looks it up, falling back to the type-level entry and then to
 * the not-found index. The Get*Image methods skip the cache and resolve images directly, trying a
 * linked custom image, then a named image, then embedded bytes, then the type default.
 */
using AppKit;
using CoreGraphics;
using Daldevel.Drawing;
using Daldevel.Protocols.RemoteControl;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.UI.Managers;
using Daldevel.Utils;
using Foundation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Daldevel.RemoteDesktopManager.Commands.VPN;
using Daldevel.RemoteDesktopManager.Common;
using Daldevel.RemoteDesktopManager.UI.Shared.UI;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// All members are static, so the caches and image lists below are shared by every caller in
    /// the process.
    /// </summary>
    public static class ImageManager
    {
        /// <summary>
        /// These eight indices are the positions that LoadConnectionImages gives its first four
        /// fixed entries and their selected copies: group 0 and 1, running 2 and 3, not-found 4 and
        /// 5, group root 6 and 7. The numbers only hold if each of those resource images is
        /// non-null, because AddImageInCache skips a pair that has a null image.
        /// </summary>
        public const int GroupImageIndex = 0;
        public const int GroupRootImageIndex = 6;
        public const int NotFoundImageIndex = 4;
        public const int RunningImageIndex = 2;
        public const int SelectedGroupImageIndex = 1;
        public const int SelectedGroupRootImageIndex = 7;
        public const int SelectedNotFoundImageIndex = 5;
        public const int SelectedRunningImageIndex = 3;
        /// <summary>
        /// Key prefixes keep descriptor entries of different families apart in the one key map, so
        /// the same type name in two families yields two keys. They must match between
        /// LoadConnectionImages, which registers the keys, and GetConnectionDefaultImageKey, which
        /// rebuilds them for lookup.
        /// </summary>
        private const string ApplicationToolKeyPrefix = "ApplicationTool_";
        private const string ContactKeyPrefix = "Contact_";
        private const string CredentialResolverKeyPrefix = "CredentialResolver_";
        private const string DataEntryKeyPrefix = "DataEntry_";
        private const string DocumentKeyPrefix = "Doc_";
        /// <summary>
        /// The fixed status keys start with an underscore, so they cannot collide with the prefixed
        /// descriptor keys or with the bare connection type names used for session descriptors.
        /// </summary>
        private const string GroupImageKey = "_Group";
        private const string GroupKeyPrefix = "Group_";
        private const string GroupRootImageKey = "_GroupRoot";
        private const string NotFoundImageKey = "_NotFound";
        private const string PAMKeyPrefix = "PAM_";
        private const string RunningImageKey = "_Running";
        private const string SessionToolKeyPrefix = "SessionTool_";
        /// <summary>
        /// Separates a type from its subtype in a key. GetImageIndexFromCache splits on the first
        /// occurrence of its first character to find the type-level fallback key.
        /// </summary>
        private const string SubTypeSeparator = "-";
        private const string SyncKeyPrefix = "Sync_";
        private const string VPNKeyPrefix = "VPN_";
        /// <summary>
        /// Holds one entry per cached image, at the same position: null for a plain image,
        /// tintWhite for a selected copy. The image lists apply it when LoadConnectionImages hands
        /// these over with AddRange.
        /// </summary>
        private static readonly List<Func<Image, Image>> cachedImageDeferredActions = new List<Func<Image, Image>>();
        /// <summary>
        /// Maps an upper-cased key to a position shared by cachedSmallImages, cachedLargeImages and
        /// cachedImageDeferredActions. Selected variants have their own keys ending in "-SELECTED".
        /// </summary>
        private static readonly Dictionary<string, int> cachedImageKeys = new Dictionary<string, int>();
        /// <summary>
        /// cachedLargeImages and cachedSmallImages grow in step in AddImageInCache, so index i in
        /// one always pairs with index i in the other.
        /// </summary>
        private static readonly List<Image> cachedLargeImages = new List<Image>();
        private static readonly List<Image> cachedSmallImages = new List<Image>();
        /// <summary>
        /// Keyed by the full favicon URL. Failed downloads also store the default image, so a
        /// failing site is requested only once per process.
        /// </summary>
        private static readonly Dictionary<string, Image> faviconList = new Dictionary<string, Image>();

        /// <summary>
        /// The effect attached to every selected variant. It runs ChangeColorControls with a
        /// contrast of 1.0 on the image when the image list applies its deferred actions.
        /// </summary>
        private static readonly Func<Image, Image> tintWhite =
            image => ImageHelper.ChangeColorControls(image, contrast: 1.0f);

        /// <summary>
        /// Sets up the group images and four empty image lists. Index lookups only give usable
        /// results after LoadConnectionImages has filled the lists.
        /// </summary>
        static ImageManager()
        {
            GroupSmall = ImageResources.GroupFolderSmall;
            GroupLarge = ImageResources.GroupFolderLarge;

            LargeImageList = new Core.Graphics.ImageList();
            SmallImageList = new Core.Graphics.ImageList();

            ShellLargeImageList = new Core.Graphics.ImageList();
            ShellSmallImageList = new Core.Graphics.ImageList();
        }

        /// <summary>
        /// These three read through ApplicationManager.Descriptor on every access and are not
        /// cached here.
        /// </summary>
        public static Image ApplicationLarge => ApplicationManager.Descriptor.ApplicationLarge;

        public static Image ApplicationSmall => ApplicationManager.Descriptor.ApplicationSmall;

        public static Image DashboardApplicationLarge => ApplicationManager.Descriptor.DashboardApplicationLarge;

        /// <summary>
        /// GroupLarge and GroupSmall are assigned only in the static constructor. They serve as the
        /// SessionGroup default and as the first cache entry.
        /// </summary>
        public static Image GroupLarge { get; private set; }

        public static Image GroupSmall { get; private set; }

        /// <summary>
        /// Its positions match cachedLargeImages after LoadConnectionImages, which is what lets the
        /// values from GetImageIndex be used as indices into this list.
        /// </summary>
        public static Core.Graphics.ImageList LargeImageList { get; private set; }

        /// <summary>
        /// The shell lists are keyed by file extension and grow lazily in GetShellImageIndex. Small
        /// and large icons are always added as a pair, so an extension has the same index in both.
        /// </summary>
        public static Core.Graphics.ImageList ShellLargeImageList { get; private set; }
        public static Core.Graphics.ImageList ShellSmallImageList { get; private set; }
        public static Core.Graphics.ImageList SmallImageList { get; private set; }

        /// <summary>
        /// Resolves a three-state data source setting: UseDefault defers to the data source's
        /// default value, and otherwise only Yes allows custom images.
        /// </summary>
        public static bool AllowCustomImage(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (engine.DataSource.AllowCustomImage == DefaultBoolean.UseDefault)
            {
                return engine.DataSource.AllowCustomImageDefaultValue;
            }

            return engine.DataSource.AllowCustomImage == DefaultBoolean.Yes;
        }

        /// <summary>
        /// Index for an add-on connection. A null or empty subtype, or an add-on with no SVG name,
        /// gives the not-found index (4, or 5 when selected). Otherwise the images are built on
        /// first use and cached, so later calls only do a key lookup.
        /// </summary>
        public static int GetAddOnImageIndex(string connectionSubType, bool selected)
        {
            if (string.IsNullOrEmpty(connectionSubType))
            {
                return selected ? SelectedNotFoundImageIndex : NotFoundImageIndex;
            }

            // For subtype "abc" with selected set, the key becomes "ADDON-ABC-SELECTED" after the
            // suffix and upper-casing. That is the same form GetConnectionDefaultImageKey produces
            // for an add-on, so entries registered by LoadConnectionImages are found here too.
            var key = $"{ConnectionType.AddOn}{SubTypeSeparator}{connectionSubType}";

            if (selected)
            {
                key += "-selected";
            }

            key = key.ToUpper();

            if (cachedImageKeys.ContainsKey(key))
            {
                return cachedImageKeys[key];
            }

            // A subtype that is not a GUID is looked up as Guid.Empty through CreateGuid.
            var info = AddOnManager.GetAddOnInfo(CreateGuid(connectionSubType));

            if (info?.SvgName == null)
            {
                return selected ? SelectedNotFoundImageIndex : NotFoundImageIndex;
            }

            var large = ImageResources.GetSvgLargeImage(info.SvgName, info.ImagePaletteType);
            var small = ImageResources.GetSvgSmallImage(info.SvgName, info.ImagePaletteType);

            // The selected variant gets its own copies, so the selected entry and the plain entry
            // hold distinct image instances.
            if (selected)
            {
                large = large.Copy();
                small = small.Copy();
            }

            // The selected suffix is already part of the key, so addSelected stays false here, and
            // AddImageInCache appends a null deferred action for the entry.
            AddImageInCache(small, large, key);

            // The bulk AddRange in LoadConnectionImages has already run, so the new pair goes
            // straight into both image lists. Adding one image to each keeps their positions
            // aligned with the cache lists, and the tint is passed in directly instead of through
            // cachedImageDeferredActions.
            SmallImageList.Images.Add(small, selected ? tintWhite : null);
            LargeImageList.Images.Add(large, selected ? tintWhite : null);

            // Returns the position AddImageInCache just assigned, which is the last index of
            // cachedSmallImages.
            return cachedImageKeys[key];
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 text before converting.
        /// </summary>
        public static Image ConvertSvgToImage(byte[] svgImageRaw, int size)
        {
            return ConvertSvgToImage(System.Text.Encoding.UTF8.GetString(svgImageRaw), size);
        }

        /// <summary>
        /// An empty or null string gives null. Each conversion gets a fresh GUID as its name, so
        /// two calls with the same SVG text never share a name.
        /// </summary>
        public static Image ConvertSvgToImage(string svgImageRaw, int size)
        {
            if (string.IsNullOrEmpty(svgImageRaw))
            {
                return null;
            }

            var converter = ImageResources.SvgConverterService;

            return converter.Convert(svgImageRaw, Guid.NewGuid().ToString(), size);
        }

        /// <summary>
        /// A colored default image name carries its colors inside square brackets. All brackets are
        /// removed before CustomImageManager parses the colors. A null or empty name gives the
        /// default tuple, which callers treat as having no palette.
        /// </summary>
        public static (Color, Color) GetColorFromImageName(string imageName)
        {
            if (string.IsNullOrEmpty(imageName))
            {
                return default;
            }

            imageName = imageName.Replace("[", string.Empty).Replace("]", string.Empty);

            return CustomImageManager.ExtractColor(imageName);
        }

        /// <summary>
        /// Renders the type's default SVG in the colors encoded in connection.ImageName. Returns
        /// null when the type has no SVG name or no primary color can be read. Small means 16
        /// pixels and anything else means 32.
        /// </summary>
        public static Image GetDefaultColoredImage(
            ConnectionEngine engine, Connection connection, ImageSizeType imageType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var svgName = GetDefaultSvgName(engine, connection);

            if (string.IsNullOrEmpty(svgName))
            {
                return null;
            }

            var (palette, accentPalette) = GetColorFromImageName(connection.ImageName);

            if (palette == null)
            {
                return null;
            }

            // With only a primary color, the standard resource renderer is enough.
            if (accentPalette == null)
            {
                return imageType == ImageSizeType.Small
                    ? ImageResources.GetSvgSmallImage(svgName, palette)
                    : ImageResources.GetSvgLargeImage(svgName, palette);
            }

            // With an accent color, the SVG text is fetched twice, once per palette, and
            // CustomImageManager combines the two into one themed image.
            return CustomImageManager.GetThemedSvgImage(connection.ImageName,
                ImageResources.GetSvgRaw(svgName, palette),
                ImageResources.GetSvgRaw(svgName, accentPalette),
                imageType == ImageSizeType.Small ? 16 : 32);
        }

        /// <summary>
        /// Unlike GetDefaultColoredImage, the palette here comes from GetImagePaletteType. That
        /// means a custom palette read from ImageName if there is one, and the type's palette
        /// otherwise.
        /// </summary>
        public static Image GetDefaultImage(ConnectionEngine engine, Connection connection, ImageSizeType imageType)
        {
            var imagePaletteType = GetImagePaletteType(connection);

            var svgName = GetDefaultSvgName(engine, connection);

            return string.IsNullOrEmpty(svgName)
                ? null
                : ImageResources.GetSvgImage(svgName, imagePaletteType, imageType == ImageSizeType.Small ? 16 : 32);
        }

        /// <summary>
        /// Each GetDefaultLargeImage and GetDefaultSmallImage overload follows the same pattern:
        /// find the descriptor for the type and subtype, ask it for its image by subtype, and fall
        /// back to a fixed family resource when no descriptor is registered.
        /// </summary>
        public static Image GetDefaultLargeImage(
            ContactConnectionType connectionType, string connectionSubType)
        {
            var descriptor = ContactTypeManager.Find(connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.ContactDefaultLarge
                : descriptor.GetLargeImage(connectionSubType);
        }

        public static Image GetDefaultLargeImage(
            ConnectionEngine engine, DataEntryConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = DataEntryConnectionTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.DataEntryAccountLarge
                : descriptor.GetLargeImage(connectionSubType);
        }

        /// <summary>
        /// SessionGroup returns the group image without a descriptor lookup.
        /// </summary>
        public static Image GetDefaultLargeImage(
            ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (connectionType == ConnectionType.SessionGroup)
            {
                return GroupLarge;
            }

            var descriptor = ConnectionTypeManager.Find(engine, connectionType, connectionSubType);

            // An add-on with no registered descriptor is resolved through its add-on info. A
            // missing add-on, or one without an SVG name, shows the missing-add-on status image.
            if (descriptor == null && connectionType == ConnectionType.AddOn)
            {
                var info = AddOnManager.GetAddOnInfo(CreateGuid(connectionSubType));

                return info?.SvgName != null ? ImageResources.GetSvgLargeImage(info.SvgName, info.ImagePaletteType) : ImageResources.StatusAddOnMissingLarge;
            }

            // RibbonTemplateGroup has its own fallback, and every other unmatched type falls back
            // to the dashboard session image.
            return descriptor == null
                ? (connectionType == ConnectionType.RibbonTemplateGroup 
                    ? ImageResources.RibbonTemplateGroupLarge 
                    : ImageResources.DashboardSessionLarge)
                : descriptor.GetLargeImage(connectionSubType);
        }

        public static Image GetDefaultLargeImage(
            ConnectionEngine engine, SessionToolConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = SessionToolTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.MacroScriptSessionToolLarge
                : descriptor.GetLargeImage(connectionSubType);
        }

        /// <summary>
        /// A null entry, an entry with no connection types or an entry with more than one all show
        /// the Login default with an empty subtype. Only an entry with exactly one type uses that
        /// type's descriptor.
        /// </summary>
        public static Image GetDefaultLargeImage(ConnectionEngine engine, DataEntryConnection dataEntryConnection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (dataEntryConnection == null || dataEntryConnection.ConnectionTypes.Count == 0)
            {
                return GetDefaultLargeImage(engine, DataEntryConnectionType.Login, string.Empty);
            }

            if (dataEntryConnection.ConnectionTypes.Count > 1)
            {
                return GetDefaultLargeImage(engine, DataEntryConnectionType.Login, string.Empty);
            }

            // This path reads DefaultLargeImage instead of asking by subtype, although the subtype
            // was already used to pick the descriptor.
            var descriptor =
                DataEntryConnectionTypeManager.Find(engine, dataEntryConnection.ConnectionTypes[0].DataEntryConnectionType,
                    dataEntryConnection.ConnectionTypes[0].SubConnectionType);

            return descriptor == null
                ? ImageResources.DataEntryAccountLarge
                : descriptor.DefaultLargeImage;
        }

        public static Image GetDefaultLargeImage(
            ConnectionEngine engine, CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = CredentialTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.CredentialDefaultLarge
                : descriptor.GetLargeImage(connectionSubType);
        }

        public static Image GetDefaultLargeImage(
            ConnectionEngine engine, DocumentConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = DocumentTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.DocumentDefaultLarge
                : descriptor.GetLargeImage(connectionSubType);
        }

        public static Image GetDefaultLargeImage(
            GroupConnectionType connectionType, string connectionSubType)
        {
            var descriptor = GroupConnectionTypeManager.Find(connectionType, connectionSubType);

            return descriptor == null ? GroupLarge : descriptor.GetLargeImage(connectionSubType);
        }

        /// <summary>
        /// isPamProvider chooses which registry is searched. Both return an
        /// IConnectionTypeDescriptor, so the remaining logic is shared.
        /// </summary>
        public static Image GetDefaultLargeImage(
            ConnectionEngine engine,
            PamConnectionType connectionType, string connectionSubType,
            string anyIdentityTemplateId, bool isPamProvider)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            IConnectionTypeDescriptor descriptor = isPamProvider
                ? PamProviderTypeManager.Find(engine, connectionType, connectionSubType, anyIdentityTemplateId)
                : PamTypeManager.Find(engine, connectionType, connectionSubType, anyIdentityTemplateId);

            if (descriptor == null)
            {
                return ImageResources.GetSvgLargeImage("PAM", ImagePaletteType.Credential);
            }

            // The descriptor is asked with the PAM type's name, not with connectionSubType.
            return descriptor.GetLargeImage(connectionType.ToString());
        }

        public static Image GetDefaultLargeImage(
            ConnectionEngine engine, SyncConnectionType connectionType, string connectionSubType, bool checkHdpi = true)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = SyncTypeManager.Find(engine, connectionType, connectionSubType);

            if (descriptor == null)
            {
                return ImageResources.SyncSyncLarge;
            }

            return descriptor.GetLargeImage(connectionSubType);
        }

        /// <summary>
        /// The VPN image overloads find descriptors through Kernel.VPNService, while the VPN SVG
        /// name overload below goes through VPNManager.
        /// </summary>
        public static Image GetDefaultLargeImage(ConnectionEngine engine, VPNApplication connectionType,
            string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = Kernel.VPNService.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.VPNCustomLarge
                : descriptor.DefaultLargeImage;
        }

        /// <summary>
        /// Mirrors the large VPN overload and returns the descriptor's DefaultSmallImage or the
        /// custom VPN resource.
        /// </summary>
        public static Image GetDefaultSmallImage(ConnectionEngine engine, VPNApplication connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = Kernel.VPNService.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.VPNCustomSmall
                : descriptor.DefaultSmallImage;
        }

        public static Image GetDefaultSmallImage(ContactConnectionType connectionType, string connectionSubType)
        {
            var descriptor = ContactTypeManager.Find(connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.ContactDefaultSmall
                : descriptor.GetSmallImage(connectionSubType);
        }

        public static Image GetDefaultSmallImage(
            ConnectionEngine engine, DocumentConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = DocumentTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.DocumentDefaultSmall
                : descriptor.GetSmallImage(connectionSubType);
        }

        public static Image GetDefaultSmallImage(
            GroupConnectionType connectionType, string connectionSubType)
        {
            var descriptor = GroupConnectionTypeManager.Find(connectionType, connectionSubType);

            return descriptor == null ? GroupSmall : descriptor.GetSmallImage(connectionSubType);
        }

        /// <summary>
        /// Unlike most small-image overloads, the fallback here is rendered from the "PAM" SVG in
        /// the credential palette instead of read from a fixed resource property.
        /// </summary>
        public static Image GetDefaultSmallImage(
                    ConnectionEngine engine,
                    PamConnectionType connectionType, string connectionSubType,
                    string anyIdentityTemplateId,
                    int? deviceDpi,
                    bool isPamProvider)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            IConnectionTypeDescriptor descriptor = isPamProvider
                ? PamProviderTypeManager.Find(engine, connectionType, connectionSubType, anyIdentityTemplateId)
                : PamTypeManager.Find(engine, connectionType, connectionSubType, anyIdentityTemplateId);

            if (descriptor == null)
            {
                return ImageResources.GetSvgSmallImage("PAM", ImagePaletteType.Credential);
            }

            return descriptor.GetSmallImage(connectionType.ToString());
        }

        public static Image GetDefaultSmallImage(
            ConnectionEngine engine, SyncConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = SyncTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.SyncSyncSmall
                : descriptor.GetSmallImage(connectionSubType);
        }

        public static Image GetDefaultSmallImage(
            ConnectionEngine engine, DataEntryConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = DataEntryConnectionTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.DataEntryAccountSmall
                : descriptor.GetSmallImage(connectionSubType);
        }

        /// <summary>
        /// Same selection rules as the large DataEntryConnection overload: zero, null or several
        /// connection types give the Login default.
        /// </summary>
        public static Image GetDefaultSmallImage(ConnectionEngine engine, DataEntryConnection dataEntryConnection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (dataEntryConnection == null || dataEntryConnection.ConnectionTypes.Count == 0)
            {
                return GetDefaultSmallImage(engine, DataEntryConnectionType.Login, string.Empty);
            }

            if (dataEntryConnection.ConnectionTypes.Count > 1)
            {
                return GetDefaultSmallImage(engine, DataEntryConnectionType.Login, string.Empty);
            }

            var descriptor =
                DataEntryConnectionTypeManager.Find(engine, dataEntryConnection.ConnectionTypes[0].DataEntryConnectionType,
                    dataEntryConnection.ConnectionTypes[0].SubConnectionType);

            return descriptor == null
                ? ImageResources.DataEntryAccountSmall
                : descriptor.DefaultSmallImage;
        }

        /// <summary>
        /// Same branching as the large ConnectionType overload, with the small resources.
        /// </summary>
        public static Image GetDefaultSmallImage(
            ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (connectionType == ConnectionType.SessionGroup)
            {
                return GroupSmall;
            }

            var descriptor = ConnectionTypeManager.Find(engine, connectionType, connectionSubType);

            if (descriptor == null && connectionType == ConnectionType.AddOn)
            {
                var info = AddOnManager.GetAddOnInfo(CreateGuid(connectionSubType));

                return info?.SvgName != null ? ImageResources.GetSvgSmallImage(info.SvgName, info.ImagePaletteType) : ImageResources.StatusAddOnMissingSmall;
            }

            return descriptor == null
                ? (connectionType == ConnectionType.RibbonTemplateGroup 
                    ? ImageResources.RibbonTemplateGroupSmall 
                    : ImageResources.DashboardSessionSmall)
                : descriptor.GetSmallImage(connectionSubType);
        }

        public static Image GetDefaultSmallImage(
            ConnectionEngine engine, SessionToolConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = SessionToolTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.MacroScriptSessionToolSmall
                : descriptor.GetSmallImage(connectionSubType);
        }

        public static Image GetDefaultSmallImage(
            ConnectionEngine engine, CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = CredentialTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? ImageResources.CredentialDefaultSmall
                : descriptor.GetSmallImage(connectionSubType);
        }

        /// <summary>
        /// The GetDefaultSvgName overloads return the name of the SVG the descriptor would use, or
        /// a fixed family name when no descriptor is found. These names feed ImageResources
        /// rendering and GetDefaultColoredImage.
        /// </summary>
        public static string GetDefaultSvgName(ConnectionEngine engine, VPNApplication connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = VPNManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null
                ? "VPN"
                : descriptor.GetSvgName(connectionSubType);
        }

        public static string GetDefaultSvgName(ConnectionEngine engine, SyncConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = SyncTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null ? SvgNames.Sync : descriptor.GetSvgName(connectionSubType);
        }

        public static string GetDefaultSvgName(ConnectionEngine engine, ContactConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = ContactTypeManager.Find(connectionType, connectionSubType);

            return descriptor == null ? "Contact" : descriptor.GetSvgName(connectionSubType);
        }

        public static string GetDefaultSvgName(ConnectionEngine engine, DocumentConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = DocumentTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null ? "Document" : descriptor.GetSvgName(connectionSubType);
        }

        /// <summary>
        /// No AssertNotNull call here, and the group registry is searched without the engine.
        /// </summary>
        public static string GetDefaultSvgName(ConnectionEngine engine, GroupConnectionType connectionType, string connectionSubType)
        {
            var descriptor = GroupConnectionTypeManager.Find(connectionType, connectionSubType);

            return descriptor == null ? "Folder" : descriptor.GetSvgName(connectionSubType);
        }

        public static string GetDefaultSvgName(ConnectionEngine engine, PamConnectionType connectionType, string connectionSubType,
            string anyIdentityTemplateId, bool isPamProvider)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            IConnectionTypeDescriptor descriptor = isPamProvider
                 ? PamProviderTypeManager.Find(engine, connectionType, connectionSubType, anyIdentityTemplateId)
                 : PamTypeManager.Find(engine, connectionType, connectionSubType, anyIdentityTemplateId);

            return descriptor == null ? "PAM" : descriptor.GetSvgName(connectionSubType);
        }

        public static string GetDefaultSvgName(ConnectionEngine engine, DataEntryConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = DataEntryConnectionTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null ? SvgNames.DataEntry : descriptor.GetSvgName(connectionSubType);
        }

        /// <summary>
        /// Unlike the image overloads, an entry with several connection types still uses the first
        /// one. Only a null or empty list falls back to Login.
        /// </summary>
        public static string GetDefaultSvgName(ConnectionEngine engine, DataEntryConnection dataEntryConnection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (dataEntryConnection == null || dataEntryConnection.ConnectionTypes.Count == 0)
            {
                return GetDefaultSvgName(engine, DataEntryConnectionType.Login, string.Empty);
            }

            var descriptor =
                DataEntryConnectionTypeManager.Find(engine, dataEntryConnection.ConnectionTypes[0].DataEntryConnectionType,
                    dataEntryConnection.ConnectionTypes[0].SubConnectionType);

            return descriptor == null ? SvgNames.DataEntry : descriptor.SvgName;
        }

        /// <summary>
        /// SessionGroup maps straight to "Folder". An unregistered add-on uses its info's SVG name,
        /// or "Information" when none is known.
        /// </summary>
        public static string GetDefaultSvgName(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (connectionType == ConnectionType.SessionGroup)
            {
                return "Folder";
            }

            var descriptor = ConnectionTypeManager.Find(engine, connectionType, connectionSubType);

            if (descriptor == null && connectionType == ConnectionType.AddOn)
            {
                var info = AddOnManager.GetAddOnInfo(CreateGuid(connectionSubType));

                return info?.SvgName != null ? info.SvgName : "Information";
            }

            if (descriptor == null)
            {
                return connectionType == ConnectionType.RibbonTemplateGroup ? "TemplateGroup" : "Session";
            }

            return descriptor.GetSvgName(connectionSubType);
        }

        public static string GetDefaultSvgName(ConnectionEngine engine, SessionToolConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = SessionToolTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null ? "SessionTool" : descriptor.GetSvgName(connectionSubType);
        }

        public static string GetDefaultSvgName(ConnectionEngine engine, CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            var descriptor = CredentialTypeManager.Find(engine, connectionType, connectionSubType);

            return descriptor == null ? "Credentials" : descriptor.GetSvgName(connectionSubType);
        }

        /// <summary>
        /// Converts the master subtype string into the family's own enum and forwards to the
        /// matching overload. PAM and PAMProvider are passed on as plain ConnectionType values, so
        /// they resolve through ConnectionTypeManager and not the PAM registries.
        /// </summary>
        public static string GetDefaultSvgName(
            ConnectionEngine engine, ConnectionType connectionType, string connectionSubType, string connectionMasterSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            switch (connectionType)
            {
                case ConnectionType.Contact:
                    return GetDefaultSvgName(engine, connectionMasterSubType.ToContactConnectionType(), connectionSubType);
                case ConnectionType.Credential:
                    return GetDefaultSvgName(engine, connectionMasterSubType.ToCredentialResolverConnectionType(), connectionSubType);
                case ConnectionType.VPN:
                    return GetDefaultSvgName(engine, connectionMasterSubType.ToVPNApplication(), connectionSubType);
                case ConnectionType.Document:
                    return GetDefaultSvgName(engine, connectionMasterSubType.ToDocumentConnectionType(), connectionSubType);
                case ConnectionType.SessionGroup:
                    return GetDefaultSvgName(engine, connectionMasterSubType.ToGroupConnectionType(), connectionSubType);
                case ConnectionType.Sync:
                    return GetDefaultSvgName(engine, connectionMasterSubType.ToSyncConnectionType(), connectionSubType);
                case ConnectionType.SessionTool:
                    return GetDefaultSvgName(engine, connectionMasterSubType.ToSessionToolConnectionType(), connectionSubType);
                case ConnectionType.DataEntry:
                    return GetDefaultSvgName(engine, connectionMasterSubType.ToDataEntryConnectionType(), connectionSubType);
                case ConnectionType.PAM:
                    return GetDefaultSvgName(engine, ConnectionType.PAM, connectionSubType);
                case ConnectionType.PAMProvider:
                    return GetDefaultSvgName(engine, ConnectionType.PAMProvider, connectionSubType);

                default:
                    return GetDefaultSvgName(engine, connectionType, connectionSubType);
            }
        }

        /// <summary>
        /// Reads type and subtype from the section of the connection that matches its
        /// ConnectionType. PAM and PAMProvider differ only in the section read and the
        /// isPamProvider flag.
        /// </summary>
        public static string GetDefaultSvgName(
            ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (connection == null)
            {
                return null;
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.Contact:
                    return GetDefaultSvgName(engine, connection.MetaInformation.ContactType,
                        connection.MetaInformation.ConnectionSubType);
                case ConnectionType.Credential:
                    return GetDefaultSvgName(engine, connection.Credentials.CredentialType,
                        connection.Credentials.ConnectionSubType);
                case ConnectionType.VPN:
                    return GetDefaultSvgName(engine, connection.VPN.Application,
                        connection.VPN.ApplicationSubType);
                case ConnectionType.Document:
                    return GetDefaultSvgName(engine, connection.Document.DocumentType,
                        connection.Document.ConnectionSubType);
                case ConnectionType.SessionGroup:
                    return GetDefaultSvgName(engine, connection.GroupDetails.GroupType,
                        connection.GroupDetails.ConnectionSubType);
                case ConnectionType.Sync:
                    return GetDefaultSvgName(engine, connection.Sync.SyncType,
                        connection.Sync.ConnectionSubType);
                case ConnectionType.SessionTool:
                    return GetDefaultSvgName(engine, connection.Tools.ConnectionType,
                        connection.Tools.ConnectionSubType);
                case ConnectionType.DataEntry:
                    return GetDefaultSvgName(engine, connection.DataEntry);
                case ConnectionType.PAM:
                    return GetDefaultSvgName(engine, connection.PAM.PamType,
                        connection.PAM.ConnectionSubType, connection.PAM.AnyIdentityTemplateID, false);
                case ConnectionType.PAMProvider:
                    return GetDefaultSvgName(engine, connection.PAMProvider.PamType,
                        connection.PAMProvider.ConnectionSubType, connection.PAMProvider.AnyIdentityTemplateID, true);
                default:
                    return GetDefaultSvgName(engine, connection.ConnectionType, connection.ConnectionSubType);
            }
        }

        /// <summary>
        /// Fetches the favicon for a website and returns defaultImage on any failure. The timeout
        /// is given in milliseconds for the request. Results, including failures, are cached in
        /// faviconList, so each site is requested at most once.
        /// </summary>
        public static Image GetFavicon(string website, Image defaultImage, int timeout = 2000)
        {
            var faviconUrl = string.Empty;

            if (website == "about:blank")
            {
                return defaultImage; // Blank page should not display favicon
            }

            try
            {
                // A relative or unparseable address never triggers a request and is not cached.
                if (!Uri.TryCreate(website, UriKind.Absolute, out var uri))
                {
                    return defaultImage;
                }

                if (string.IsNullOrEmpty(uri.ToString()))
                {
                    return null;
                }

                // Setting Path replaces the page path with favicon.ico, while scheme, host and
                // port are kept from the website address.
                var builder = new UriBuilder(website)
                {
                    Path = "favicon.ico"
                };

                // faviconUrl is set before the request, so the catch block below knows which key
                // to cache the failure under.
                faviconUrl = builder.Uri.ToString();

                // A cached value may be the default image stored after an earlier failure.
                if (faviconList.TryGetValue(faviconUrl, out var image))
                {
                    return image;
                }

                var request = WebRequest.Create(faviconUrl);
                request.Timeout = timeout;

                using (var httpStream = request.GetResponse().GetResponseStream())
                {
                    if (httpStream == null)
                    {
                        faviconList.Add(faviconUrl, defaultImage);
                        return defaultImage;
                    }

                    try
                    {
                        // A response body that cannot be decoded as an image falls back to
                        // defaultImage, and that result is cached the same way as a real icon.
                        image = NSImage.FromStream(httpStream);
                    }
                    catch
                    {
                        image = defaultImage;
                    }

                    faviconList.Add(faviconUrl, image);
                    return image;
                }
            }
            catch (Exception ex)
            {
                // Covers network errors and timeouts. The failure is cached only once the favicon
                // URL is known.
                LogManager.LogDebug(ex);

                if (!string.IsNullOrEmpty(faviconUrl))
                {
                    faviconList.Add(faviconUrl, defaultImage);
                }

                return defaultImage;
            }
        }

        /// <summary>
        /// Loads a thumbnail from a file path after variable expansion. See DoGetImage.
        /// </summary>
        public static Image GetImage(ConnectionEngine engine, string fileName, int defaultWidth)
        {
            return DoGetImage(engine, fileName, defaultWidth);
        }

        /// <summary>
        /// SVG content is rendered at 32 scaled by ScaleSize. Other bytes are decoded as a bitmap,
        /// and a decoding error is logged and gives null.
        /// </summary>
        public static Image GetImage(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            if (IsSvgBytes(bytes))
            {
                return ConvertSvgToImage(bytes, 32.ScaleSize());
            }

            try
            {
                using var stream = new MemoryStream(bytes);

                return Image.FromStream(stream);
            }
            catch (Exception ex)
            {
                LogManager.LogDebugErrorWithoutErrorHandling(ex);
                return null;
            }
        }

        /// <summary>
        /// FindConnectionEx also returns the engine that owns the connection, and that engine is
        /// used for the image lookup. An unknown ID gives the application icon.
        /// </summary>
        public static Image GetImageByConnectionID(ConnectionEngine engine, string connectionID)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            (var currentEngine, var connection) = engine.FindConnectionEx(connectionID);

            return connection == null ? ApplicationSmall : GetSmallImage(currentEngine, connection);
        }

        public static byte[] GetImageBytes(Image image)
        {
            return image.ToByteArray();
        }

        /// <summary>
        /// Session, the default palette, covers every type not listed here, including AddOn.
        /// </summary>
        public static ImagePaletteType GetImagePaletteType(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.Contact:
                    return ImagePaletteType.Contact;
                case ConnectionType.Credential:
                    return ImagePaletteType.Credential;
                case ConnectionType.VPN:
                    return ImagePaletteType.VPN;
                case ConnectionType.Document:
                    return ImagePaletteType.Document;
                case ConnectionType.SessionGroup:
                    return ImagePaletteType.Group;
                case ConnectionType.Sync:
                    return ImagePaletteType.Sync;
                case ConnectionType.SessionTool:
                    return ImagePaletteType.Tool;
                case ConnectionType.DataEntry:
                    return ImagePaletteType.DataEntry;
                case ConnectionType.PowerShell:
                    return ImagePaletteType.PowerShell;
                default:
                    return ImagePaletteType.Session;
            }
        }

        /// <summary>
        /// A palette named by the custom image takes priority. A null connection, or a name
        /// CustomImageManager cannot map, falls back to the type's palette.
        /// </summary>
        public static ImagePaletteType GetImagePaletteType(Connection connection)
        {
            if (connection == null)
            {
                return ImagePaletteType.Session;
            }

            if (!string.IsNullOrEmpty(connection.ImageName))
            {
                var paletteType = CustomImageManager.GetCustomImagePaletteType(connection.ImageName);

                if (paletteType != null)
                {
                    return paletteType.Value;
                }
            }

            return GetImagePaletteType(connection.ConnectionType);
        }

        /// <summary>
        /// Returns an index into the cached image lists for a connection, or -1 for null. Custom
        /// images are tried only when the option allows them; otherwise the result is an add-on or
        /// type default index.
        /// </summary>
        public static int GetImageIndex(Connection connection, bool selected = false)
        {
            if (connection == null)
            {
                return -1;
            }

            if (!OptionManager.Options.DisableCustomImages)
            {
                if (connection.HasLinkedImage)
                {
                    // Inside this branch HasLinkedImage is true, so the selected flag passed on is
                    // always false. Linked images are cached without a selected copy, which is why
                    // only the plain not-found index is tested after the lookup.
                    var linkedImageIndex = GetImageIndexFromCache(connection.CustomImageID, !connection.HasLinkedImage & selected);

                    if (linkedImageIndex != NotFoundImageIndex)
                    {
                        return linkedImageIndex;
                    }
                }

                // Embedded bytes, or a named custom image that is not a colored default, are
                // cached under ImageMD5. Byte images have no selected copy, so selected is only
                // passed on when HasImage is false.
                if (connection.HasImage || (!IsDefaultColoredImage(connection) && !string.IsNullOrEmpty(connection.ImageName)))
                {
                    var imageIndex = GetImageIndexFromCache(connection.ImageMD5, !connection.HasImage & selected);

                    if (imageIndex is not (NotFoundImageIndex or SelectedNotFoundImageIndex))
                    {
                        return imageIndex;
                    }
                }
            }

            // Add-ons build their cache entries on demand, so they cannot rely on what
            // LoadConnectionImages registered.
            if (connection.ConnectionType == ConnectionType.AddOn)
            {
                return GetAddOnImageIndex(connection.ConnectionSubType, selected);
            }

            // Colored defaults and plain defaults both end here. Their key includes the ImageName
            // for colored images, so each color combination has its own entry.
            return GetImageIndexFromCache(GetConnectionDefaultImageKey(connection), selected);
        }

        /// <summary>
        /// Builds a 32-pixel image without using the cache. The order is: linked custom image,
        /// named image (colored default or custom), embedded bytes, then the family default from
        /// the switch. Each step falls through to the next when it yields null.
        /// </summary>
        public static Image GetLargeImage(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (connection == null)
            {
                return null;
            }

            if (connection.HasLinkedImage)
            {
                var customImage = CustomImageManager.Images.FirstOrDefault(x => x.ID == connection.CustomImageID.ToGuid());

                if (customImage != null)
                {
                    return GetImageFromImageBytes(customImage.CustomImage.Image, 32);
                }
            }

            if (!string.IsNullOrEmpty(connection.ImageName))
            {
                // A colored name whose colors cannot be parsed falls through to the later steps
                // instead of returning null.
                if (IsDefaultColoredImage(connection))
                {
                    var svgLargeImage = GetDefaultColoredImage(engine, connection, ImageSizeType.Large);

                    if (svgLargeImage != null)
                    {
                        return svgLargeImage;
                    }
                }
                else
                {
                    var customImage = CustomImageManager.LoadCustomLargeImage(connection.ImageName);

                    if (customImage != null)
                    {
                        return customImage;
                    }
                }
            }

            if (connection.HasImage)
            {
                return GetImageFromImageBytes(connection.Image, 32);
            }

            // Each family reads type and subtype from its own section. PAMProvider is not listed
            // and falls to the generic ConnectionType overload.
            return connection.ConnectionType switch
            {
                ConnectionType.Credential => GetDefaultLargeImage(engine, connection.Credentials.CredentialType,
                    connection.Credentials.ConnectionSubType),
                ConnectionType.VPN => GetDefaultLargeImage(engine, connection.VPN.Application,
                    connection.VPN.ApplicationSubType),
                ConnectionType.Contact => GetDefaultLargeImage(connection.MetaInformation.ContactType,
                    connection.MetaInformation.ConnectionSubType),
                ConnectionType.Document => GetDefaultLargeImage(engine, connection.Document.DocumentType,
                    connection.Document.ConnectionSubType),
                ConnectionType.SessionTool => GetDefaultLargeImage(engine, connection.Tools.ConnectionType,
                    connection.Tools.ConnectionSubType),
                ConnectionType.SessionGroup => GetDefaultLargeImage(connection.GroupDetails.GroupType,
                    connection.GroupDetails.ConnectionSubType),
                ConnectionType.Sync => GetDefaultLargeImage(engine, connection.Sync.SyncType,
                          connection.Sync.ConnectionSubType),
                ConnectionType.DataEntry => GetDefaultLargeImage(engine, connection.DataEntry),
                ConnectionType.PAM => GetDefaultLargeImage(engine, connection.PAM.PamType,
                    connection.PAM.ConnectionSubType, connection.PAM.AnyIdentityTemplateID, false),
                _ => GetDefaultLargeImage(engine, connection.ConnectionType, connection.ConnectionSubType)
            };
        }

        /// <summary>
        /// Reads the cache directly by index and returns null for negative or out-of-range values
        /// instead of throwing.
        /// </summary>
        public static Image GetLargeImage(int index)
        {
            if ((index < 0) || (cachedLargeImages.Count <= index))
            {
                return null;
            }

            return cachedLargeImages[index];
        }

        /// <summary>
        /// Both the large and small variants return the same index, which is valid in both shell
        /// lists because they are filled in pairs.
        /// </summary>
        public static int GetShellLargeImageIndex(string fileName)
        {
            return GetShellImageIndex(fileName);
        }

        public static int GetShellSmallImageIndex(string fileName)
        {
            return GetShellImageIndex(fileName);
        }

        public static Image GetSmallImage(int index)
        {
            if ((index < 0) || (cachedSmallImages.Count <= index))
            {
                return null;
            }

            return cachedSmallImages[index];
        }

        /// <summary>
        /// Same order as GetLargeImage at 16 pixels. The PAM case passes a null device DPI.
        /// </summary>
        public static Image GetSmallImage(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (connection == null)
            {
                return null;
            }

            if (connection.HasLinkedImage)
            {
                var customImage = CustomImageManager.Images.FirstOrDefault(x => x.ID == connection.CustomImageID.ToGuid());

                if (customImage != null)
                {
                    return GetImageFromImageBytes(customImage.CustomImage.Image, 16);
                }
            }

            if (!string.IsNullOrEmpty(connection.ImageName))
            {
                if (IsDefaultColoredImage(connection))
                {
                    var svgSmallImage = GetDefaultColoredImage(engine, connection, ImageSizeType.Small);

                    if (svgSmallImage != null)
                    {
                        return svgSmallImage;
                    }
                }
                else
                {
                    var customImage = CustomImageManager.LoadCustomSmallImage(connection.ImageName);

                    if (customImage != null)
                    {
                        return customImage;
                    }
                }
            }

            if (connection.HasImage)
            {
                return GetImageFromImageBytes(connection.Image, 16);
            }

            return connection.ConnectionType switch
            {
                ConnectionType.Contact => GetDefaultSmallImage(connection.MetaInformation.ContactType,
                    connection.MetaInformation.ConnectionSubType),
                ConnectionType.Credential => GetDefaultSmallImage(engine, connection.Credentials.CredentialType,
                    connection.Credentials.ConnectionSubType),
                ConnectionType.VPN => GetDefaultSmallImage(engine, connection.VPN.Application,
                    connection.VPN.ApplicationSubType),
                ConnectionType.Document => GetDefaultSmallImage(engine, connection.Document.DocumentType,
                    connection.Document.ConnectionSubType),
                ConnectionType.SessionGroup => GetDefaultSmallImage(connection.GroupDetails.GroupType,
                    connection.GroupDetails.ConnectionSubType),
                ConnectionType.Sync => GetDefaultSmallImage(engine, connection.Sync.SyncType,
                    connection.Sync.ConnectionSubType),
                ConnectionType.SessionTool => GetDefaultSmallImage(engine, connection.Tools.ConnectionType,
                    connection.Tools.ConnectionSubType),
                ConnectionType.DataEntry => GetDefaultSmallImage(engine, connection.DataEntry),
                ConnectionType.PAM => GetDefaultSmallImage(engine, connection.PAM.PamType,
                    connection.PAM.ConnectionSubType, connection.PAM.AnyIdentityTemplateID,
                    null, false),
                _ => GetDefaultSmallImage(engine, connection.ConnectionType, connection.ConnectionSubType)
            };
        }

        /// <summary>
        /// -1 covers a null list, an empty name and a name that is not in the list.
        /// </summary>
        public static int GetSmallImageIndex(Core.Graphics.ImageCollection imageList, string name)
        {
            if (imageList == null || string.IsNullOrEmpty(name))
            {
                return -1;
            }

            var image = imageList[name];

            if (image == null)
            {
                return -1;
            }

            return imageList.IndexOf(image);
        }

        /// <summary>
        /// Returns the SVG name behind the image GetSmallImage or GetLargeImage would show. A named
        /// custom image gives its custom SVG name, a connection with no linked image and no bytes
        /// gives its type default, and bitmap-based images give null.
        /// </summary>
        public static string GetSvgName(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (connection == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(connection.ImageName) && !IsDefaultColoredImage(connection))
            {
                return CustomImageManager.GetCustomSvgName(connection.ImageName);
            }

            if (!connection.HasLinkedImage && !connection.HasImage)
            {
                return GetDefaultSvgName(engine, connection);
            }

            return null;
        }

        /// <summary>
        /// A colored default name is recognised only by a leading '['. The colors inside are parsed
        /// by GetColorFromImageName.
        /// </summary>
        public static bool IsDefaultColoredImage(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            return IsDefaultColoredImage(connection.ImageName);
        }

        public static bool IsDefaultColoredImage(string imageName)
        {
            if (string.IsNullOrEmpty(imageName))
            {
                return false;
            }

            return imageName.StartsWith("[");
        }

        /// <summary>
        /// Returns true when any descriptor's large image for the subtype compares equal to the
        /// image with ==. A null image or null array gives false.
        /// </summary>
        public static bool IsDefaultLargeImage(ConnectionEngine engine, Image image, string connectionSubType, IConnectionTypeDescriptor[] descriptors)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);
            if (descriptors == null || image == null)
            {
                return false;
            }

            foreach (var descriptor in descriptors)
            {
                if (descriptor.GetLargeImage(connectionSubType) == image)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsDefaultSmallImage(Image image, string connectionSubType, ConnectionTypeDescriptor[] descriptors)
        {
            if (descriptors == null || image == null)
            {
                return false;
            }

            foreach (var descriptor in descriptors)
            {
                if (descriptor.GetSmallImage(connectionSubType) == image)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Treats data as SVG when it is longer than 10 bytes and starts with '&lt;' followed by
        /// '?' or 's', which matches an XML declaration or an svg root element. Data with a leading
        /// byte order mark or whitespace is treated as a bitmap.
        /// </summary>
        public static bool IsSvgBytes(byte[] imageBytes)
        {
            return imageBytes is { Length: > 10 } && imageBytes[0] == '<' && (imageBytes[1] == '?' || imageBytes[1] == 's');
        }

        /// <summary>
        /// Rebuilds the whole image cache and both image lists from scratch. The order matters: the
        /// four fixed entries must come first so their indices match the public constants, and all
        /// cache filling must finish before the final AddRange so list positions match cache
        /// positions.
        /// </summary>
        public static void LoadConnectionImages(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);
            using var sw = DebugStopwatchManager.Create(nameof(LoadConnectionImages));

            // Clears both image lists and all cache structures together, so indices restart at 0.
            Clear();

            // Each fixed entry is added with a selected copy, giving indices 0 to 7 in the order
            // of the public constants.
            AddImageInCache(GroupSmall, GroupLarge, GroupImageKey, true);
            AddImageInCache(ImageResources.StatusConnectedSmall, ImageResources.StatusConnectedLarge, RunningImageKey, true);
            AddImageInCache(ImageResources.SessionAddOnSmall, ImageResources.SessionAddOnLarge, NotFoundImageKey, true);
            AddImageInCache(ImageResources.GroupRootSmall, ImageResources.GroupRootLarge, GroupRootImageKey, true);

            // Session descriptors use the bare type name as key, while every other family below
            // uses its prefix. All descriptor entries get selected copies.
            foreach (var descriptor in ConnectionTypeManager.Descriptors)
            {
                var key = descriptor.ConnectionType.ToString();

                AddImageInCache(
                    descriptor.GetSmallImage(),
                    descriptor.GetLargeImage(),
                    key,
                    true);
            }

            foreach (var descriptor in SessionToolTypeManager.Descriptors)
            {
                var key = $"{SessionToolKeyPrefix}{descriptor.ConnectionType.ToString()}";

                AddImageInCache(
                    descriptor.GetSmallImage(),
                    descriptor.GetLargeImage(),
                    key,
                    true);
            }

            foreach (var descriptor in CredentialTypeManager.Descriptors)
            {
                var key = $"{CredentialResolverKeyPrefix}{descriptor.ConnectionType.ToString()}";

                AddImageInCache(
                    descriptor.GetSmallImage(),
                    descriptor.GetLargeImage(),
                    key,
                    true);
            }

            // VPN keys also carry the descriptor's subtype, so different subtypes of one
            // application get separate entries.
            foreach (var descriptor in VPNManager.Descriptors)
            {
                var key = $"{VPNKeyPrefix}{descriptor.Application.ToString()}";

                if (!string.IsNullOrEmpty(descriptor.ApplicationSubType))
                {
                    key += $"{SubTypeSeparator}{descriptor.ApplicationSubType}";
                }

                AddImageInCache(
                    descriptor.DefaultSmallImage,
                    descriptor.DefaultLargeImage,
                    key,
                    true);
            }

            foreach (var descriptor in DataEntryConnectionTypeManager.Descriptors)
            {
                var key = $"{DataEntryKeyPrefix}{descriptor.ConnectionType.ToString()}";

                AddImageInCache(
                    descriptor.GetSmallImage(),
                    descriptor.GetLargeImage(),
                    key,
                    true);
            }

            foreach (var descriptor in GroupConnectionTypeManager.Descriptors)
            {
                var key = $"{GroupKeyPrefix}{descriptor.ConnectionType.ToString()}";

                AddImageInCache(
                    descriptor.GetSmallImage(),
                    descriptor.GetLargeImage(),
                    key,
                    true);
            }

            foreach (var descriptor in SyncTypeManager.Descriptors)
            {
                var key = $"{SyncKeyPrefix}{descriptor.ConnectionType.ToString()}";

                AddImageInCache(
                    descriptor.GetSmallImage(),
                    descriptor.GetLargeImage(),
                    key,
                    true);
            }

            foreach (var descriptor in DocumentTypeManager.Descriptors)
            {
                var key = $"{DocumentKeyPrefix}{descriptor.ConnectionType.ToString()}";

                AddImageInCache(
                    descriptor.GetSmallImage(),
                    descriptor.GetLargeImage(),
                    key,
                    true);
            }

            foreach (var descriptor in ContactTypeManager.Descriptors)
            {
                var key = $"{ContactKeyPrefix}{descriptor.ConnectionType.ToString()}";

                AddImageInCache(
                    descriptor.GetSmallImage(),
                    descriptor.GetLargeImage(),
                    key,
                    true);
            }

            // PAM descriptors are requested from the engine and registered only when the data
            // source is online.
            if (!engine.DataSource.IsOffline)
            {
                foreach (var descriptor in PamTypeManager.GetDescriptors(engine))
                {
                    var key = $"{PAMKeyPrefix}{descriptor.ConnectionType.ToString()}";

                    AddImageInCache(
                        descriptor.GetSmallImage(),
                        descriptor.GetLargeImage(),
                        key,
                        true);
                }
            }

            // Per-connection images are loaded only once the UI service reports it is initialized;
            // before that, only type-level entries exist. Vaults are added only where the engine
            // or data source supports them.
            if (Kernel.UIService.Initialized)
            {
                LoadConnectionImages(engine, ConnectionManager.Connections);

                if (engine.Context.IsUserVaultSupported)
                {
                    LoadConnectionImages(engine, engine.UserEngine.Connections);
                }

                if (engine.DataSource.IsGlobalVaultSupported)
                {
                    LoadConnectionImages(engine, engine.GlobalEngine.Connections);
                }

                if (PamVaultManager.IsSupported(engine))
                {
                    LoadConnectionImages(engine, PamVaultManager.Connections);
                }
            }

            // Both lists receive the same action array, so the selected copies at the same index
            // get the tint in both sizes.
            var actions = cachedImageDeferredActions.ToArray();

            SmallImageList.Images.AddRange(cachedSmallImages.ToArray(), actions);
            LargeImageList.Images.AddRange(cachedLargeImages.ToArray(), actions);
        }

        /// <summary>
        /// Registers the images a set of connections actually uses, under the same keys that
        /// GetImageIndex builds later. Duplicate keys are ignored by AddImageInCache, so
        /// connections sharing an image share one entry.
        /// </summary>
        private static void LoadConnectionImages(
                    ConnectionEngine engine,
                    Connection[] connections)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            if (connections == null)
            {
                return;
            }

            var allConnections = new List<Connection>();

            // Each connection's Children are added right after it.
            foreach (var connection in connections)
            {
                allConnections.Add(connection);
                allConnections.AddRange(connection.Children);
            }

            // With custom images disabled, GetImageIndex never looks up per-connection keys, so
            // none are registered.
            if (OptionManager.Options.DisableCustomImages)
            {
                return;
            }
            foreach (var connection in allConnections)
            {
                // Linked images are keyed by the custom image's ID and use one 32-pixel image for
                // both sizes, with no selected copy.
                if (connection.HasLinkedImage)
                {
                    var customImage = CustomImageManager.Images.FirstOrDefault(x => x.ID == connection.CustomImageID.ToGuid());

                    if (customImage != null)
                    {
                        var icon = GetImageFromImageBytes(customImage.CustomImage.Image, 32);

                        AddImageInCache(
                            icon,
                            icon,
                            customImage.ID.ToString());

                        continue;
                    }
                }

                // A connection with no bytes and no name still gets an entry under its default
                // key, which may include a subtype not covered by the type-level descriptor
                // entries.
                if (!connection.HasImage && string.IsNullOrEmpty(connection.ImageName))
                {
                    var key = GetConnectionDefaultImageKey(connection);

                    AddImageInCache(
                        GetSmallImage(engine, connection),
                        GetLargeImage(engine, connection),
                        key,
                        true);
                }
                else if (connection.HasImage)
                {
                    // Byte images use one 32-pixel image for both sizes and have no selected copy,
                    // which matches the false selected flag GetImageIndex passes when HasImage is
                    // set.
                    var icon = GetImageFromImageBytes(connection.Image, 32);

                    AddImageInCache(icon, icon, connection.ImageMD5);
                }
                else if (!string.IsNullOrEmpty(connection.ImageName))
                {
                    if (IsDefaultColoredImage(connection))
                    {
                        // The default key includes the ImageName for colored images, so each color
                        // combination is rendered and cached separately.
                        var key = GetConnectionDefaultImageKey(connection);

                        AddImageInCache(
                            GetDefaultColoredImage(engine, connection, ImageSizeType.Small),
                            GetDefaultColoredImage(engine, connection, ImageSizeType.Large),
                            key,
                            true);
                    }
                    else
                    {
                        // Named custom images share the ImageMD5 key space with byte images but do
                        // get selected copies.
                        var imageSmall = CustomImageManager.LoadCustomSmallImage(connection.ImageName);
                        var imageLarge = CustomImageManager.LoadCustomLargeImage(connection.ImageName);

                        AddImageInCache(imageSmall, imageLarge, connection.ImageMD5, true);
                    }
                }
            }
        }

        /// <summary>
        /// Any index handed out before this call is invalid afterwards, until LoadConnectionImages
        /// refills the lists.
        /// </summary>
        private static void Clear()
        {
            LargeImageList.Images.Clear();
            SmallImageList.Images.Clear();

            cachedSmallImages.Clear();
            cachedLargeImages.Clear();
            cachedImageDeferredActions.Clear();
            cachedImageKeys.Clear();
        }

        /// <summary>
        /// Any input that does not parse as a GUID, including null, becomes Guid.Empty.
        /// </summary>
        private static Guid CreateGuid(string stringGuid)
        {
            if (!Guid.TryParse(stringGuid, out var addOnID))
            {
                addOnID = Guid.Empty;
            }

            return addOnID;
        }

        /// <summary>
        /// Returns null for an empty name, a missing file or an extension other than .ico, .jpg,
        /// .png or .bmp. The extension test ignores case and the thumbnail is made at defaultWidth.
        /// </summary>
        private static Image DoGetImage(ConnectionEngine engine, string fileName, int defaultWidth)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // Variables are expanded before the existence check, so a path containing variables is
            // checked in its resolved form.
            fileName = VariableManager.ExpandVariables(engine, fileName);

            if (!File.Exists(fileName))
            {
                return null;
            }

            var extension = Path.GetExtension(fileName).NullToEmpty().ToLower();

            if (extension == ".ico" || extension == ".jpg" || extension == ".png" || extension == ".bmp")
            {
                return ImageHelper.CreateFileThumbnail(new NSImage(fileName), defaultWidth);
            }

            return null;
        }

        /// <summary>
        /// Builds the lookup key for a connection's default image: family prefix plus type, then
        /// "-" and the subtype when present, then the ImageName for colored defaults. For example,
        /// a Sync connection with type X and subtype "abc" gets "Sync_X-abc".
        /// </summary>
        private static string GetConnectionDefaultImageKey(Connection connection)
        {
            string key;
            string subType;

            switch (connection.ConnectionType)
            {
                case ConnectionType.Contact:
                    key = $"{ContactKeyPrefix}{connection.MetaInformation.ContactType}";
                    subType = connection.MetaInformation.ConnectionSubType;
                    break;
                case ConnectionType.Credential:
                    key = $"{CredentialResolverKeyPrefix}{connection.Credentials.CredentialType}";
                    subType = connection.Credentials.ConnectionSubType;
                    break;
                case ConnectionType.VPN:
                    key = $"{VPNKeyPrefix}{connection.VPN.Application}";
                    subType = connection.VPN.ApplicationSubType;
                    break;
                case ConnectionType.Document:
                    key = $"{DocumentKeyPrefix}{connection.Document.DocumentType}";
                    subType = connection.Document.ConnectionSubType;
                    break;
                case ConnectionType.SessionGroup:
                    key = $"{GroupKeyPrefix}{connection.GroupDetails.GroupType}";
                    subType = connection.GroupDetails.ConnectionSubType;
                    break;
                case ConnectionType.PAM:
                    key = $"{PAMKeyPrefix}{connection.PAM.PamType}";
                    subType = connection.PAM.ConnectionSubType;
                    break;
                case ConnectionType.Sync:
                    key = $"{SyncKeyPrefix}{connection.Sync.SyncType}";
                    subType = connection.Sync.ConnectionSubType;
                    break;
                case ConnectionType.SessionTool:
                    key = $"{SessionToolKeyPrefix}{connection.Tools.ConnectionType}";
                    subType = connection.Tools.ConnectionSubType;
                    break;
                case ConnectionType.DataEntry:
                    // A data entry with no connection types uses the Login key with no subtype,
                    // matching the Login fallback in the image overloads.
                    if (connection.DataEntry.ConnectionTypes.Count < 1)
                    {
                        key = $"{DataEntryKeyPrefix}{DataEntryConnectionType.Login}";
                        subType = string.Empty;
                    }
                    else
                    {
                        key = $"{DataEntryKeyPrefix}{connection.DataEntry.ConnectionTypes[0].DataEntryConnectionType}";
                        subType = connection.DataEntry.ConnectionTypes[0].SubConnectionType;
                    }

                    break;
                default:
                    key = connection.ConnectionType.ToString();
                    subType = connection.ConnectionSubType;
                    break;
            }

            // An empty subtype adds no separator, so the key equals the type-level key registered
            // by LoadConnectionImages.
            if (!string.IsNullOrEmpty(subType))
            {
                key += $"{SubTypeSeparator}{subType}";
            }

            if (IsDefaultColoredImage(connection))
            {
                key += connection.ImageName;
            }

            return key;
        }

        /// <summary>
        /// Looks up the exact key first, then the part before the first '-' as a type-level
        /// fallback, then returns the not-found index. The variable named subType holds that
        /// leading part, not the subtype.
        /// </summary>
        private static int GetImageIndexFromCache(string key, bool selected)
        {
            var subType = string.Empty;

            // For key "Doc_X-y" with selected set, the exact lookup uses "DOC_X-Y-SELECTED" and
            // the fallback uses "DOC_X-SELECTED", which is the selected entry LoadConnectionImages
            // registers for that document type.
            var index = key.IndexOf(SubTypeSeparator[0]);

            if (index >= 0)
            {
                subType = key.Substring(0, index);

                if (selected)
                {
                    subType += "-selected";
                }

                subType = subType.ToUpper();
            }

            // Both candidate keys get the same suffix and upper-casing as AddImageInCache uses, so
            // lookups ignore case.
            if (selected)
            {
                key += "-selected";
            }

            key = key.ToUpper();

            if (cachedImageKeys.TryGetValue(key, out var value))
            {
                return value;
            }

            if (!string.IsNullOrEmpty(subType) && cachedImageKeys.TryGetValue(subType, out var value2))
            {
                return value2;
            }

            // The not-found index matches the state of selection, so a selected row never shows
            // the unselected placeholder.
            return selected ? SelectedNotFoundImageIndex : NotFoundImageIndex;
        }

        /// <summary>
        /// Returns the shell list index for a file's extension and loads the icons on first use.
        /// Returns -1 for an empty name or when either icon cannot be created, and in that case
        /// nothing is cached, so a later call tries again.
        /// </summary>
        private static int GetShellImageIndex(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return -1;
            }

            var extension = Path.GetExtension(fileName);

            // Only the small list is checked, because the two lists are always filled together.
            if (!ShellSmallImageList.Images.ContainsKey(extension))
            {
                var smallIcon = GetIconFromExtension(extension, true, true);

                var largeIcon = GetIconFromExtension(extension, false, true);


                // Both icons must exist before either is added, otherwise the two lists would fall
                // out of step.
                if (smallIcon != null && largeIcon != null)
                {
                    smallIcon.ImageName = extension;
                    largeIcon.ImageName = extension;
                    ShellSmallImageList.Images.Add(smallIcon);
                    ShellLargeImageList.Images.Add(largeIcon);
                }
                else
                {
                    return -1;
                }
            }

            return ShellSmallImageList.Images.IndexOfKey(extension);
        }

        /// <summary>
        /// Gets a file type icon from NSWorkspace by pointing it at an empty placeholder file named
        /// "File" plus the extension in the extensions directory. The file is created once and
        /// reused. Any exception is logged silently and gives null.
        /// </summary>
        public static Image GetIconFromExtension(string extension, bool small, bool allowNoExtension = false)
        {
            try
            {
                string temporaryFileName;

                // The non-short-circuit '|' evaluates both sides, with the same result as '||'.
                // With allowNoExtension set, an empty extension still uses a file simply named
                // "File".
                if (!string.IsNullOrEmpty(extension) | allowNoExtension)
                {
                    temporaryFileName = Path.Combine(FileManager.ExtensionsDirectory, "File" + extension);
                    if (!File.Exists(temporaryFileName))
                    {
                        File.WriteAllText(temporaryFileName, string.Empty);
                    }
                }
                else
                {
                    // Without an extension and without allowNoExtension, the icon of the
                    // extensions directory itself is returned.
                    temporaryFileName = FileManager.ExtensionsDirectory;
                }

                return NSWorkspace.SharedWorkspace.IconForFile(temporaryFileName);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return null;
            }
        }

        /// <summary>
        /// Decodes image bytes and limits the result to size pixels. SVG is rendered directly at
        /// that size; if rendering throws, the bytes are decoded as a bitmap instead. Calls with
        /// two arguments bind to this overload, because C# prefers the candidate that needs no
        /// default argument.
        /// </summary>
        public static Image GetImageFromImageBytes(byte[] imageBytes, int size)
        {
            if (imageBytes.IsNullOrEmpty())
            {
                return null;
            }

            if (IsSvgBytes(imageBytes))
            {
                try
                {
                    return ConvertSvgToImage(System.Text.Encoding.UTF8.GetString(imageBytes), size);
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }
            }

            NSImage image;

            try
            {
                using var stream = new MemoryStream(imageBytes);

                // A decoding error gives null instead of propagating.
                image = NSImage.FromStream(stream);
            }
            catch
            {
                return null;
            }

            if (image == null) return null;

            // An image that already fits is returned unchanged, even if it is smaller than size.
            if (image.Size.Width <= size && image.Size.Height <= size) return image;

            // The result is a size-by-size image carrying representations at two resolutions. For
            // size 16 and a 64-pixel source, it gets a 32-pixel and a 16-pixel representation; a
            // 24-pixel source gets only the 16-pixel one.
            var newImage = new NSImage(new CGSize(size, size));

            // The double-size representation is added only when the source has enough detail for
            // it, meaning more than twice the target size in either dimension.
            if (image.Size.Width > size * 2 || image.Size.Height > size * 2)
            {
                var img = image.ResizeImage(size * 2, size * 2);
                newImage.AddRepresentation(img.Representations()[0]);
            }

            var smallImage = image.ResizeImage(size, size);
            newImage.AddRepresentation(smallImage.Representations()[0]);
            return newImage;
        }

        /// <summary>
        /// Chosen only when a third argument is given. The size is first scaled for the device DPI,
        /// and large bitmaps are reduced through ImageUtilsService.
        /// </summary>
        public static Image GetImageFromImageBytes(byte[] imageBytes, int size, int? deviceDPI = null)
        {
            if (imageBytes.IsNullOrEmpty())
            {
                return null;
            }

            // All later size checks and the SVG rendering use the scaled size, not the size passed
            // in.
            var scaledSize = size.ScaleSize(deviceDPI);

            if (IsSvgBytes(imageBytes))
            {
                try
                {
                    return ConvertSvgToImage(System.Text.Encoding.UTF8.GetString(imageBytes), scaledSize);
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }
            }

            // Unlike the two-argument overload, a bitmap decoding error here is not caught and
            // reaches the caller.
            using var stream = new MemoryStream(imageBytes);

            var image = Image.FromStream(stream);

            // Only images larger than the scaled size in either dimension are resized, to a square
            // of the scaled size. Smaller images are returned as decoded.
            return image.Width > scaledSize || image.Height > scaledSize
                ? Kernel.ImageUtilsService.ResizeImage(image, scaledSize, scaledSize)
                : image;
        }

        /// <summary>
        /// Converts through TIFF data and a bitmap representation to PNG bytes. An image that
        /// yields no TIFF data gives null.
        /// </summary>
        public static Stream GetStreamFromImage(NSImage image)
        {
            var tiffImage = image.AsTiff();

            if (tiffImage == null) return null;

            var bitmapImage = new NSBitmapImageRep(tiffImage);
            var pngData = bitmapImage.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, new NSDictionary());
            return pngData.AsStream();
        }

        /// <summary>
        /// Appends an image pair to the three parallel cache lists under an upper-cased key, and
        /// optionally a copied pair under the same key plus "-SELECTED" carrying the tint action. A
        /// null image skips the whole call, including the selected copy. An existing key keeps its
        /// first images.
        /// </summary>
        private static void AddImageInCache(Image smallImage, Image largeImage, string key, bool addSelected = false)
        {
            if (smallImage == null || largeImage == null)
            {
                return;
            }

            // Upper-casing here, and in every lookup, makes keys case-insensitive.
            key = key.ToUpper();

            if (!cachedImageKeys.ContainsKey(key))
            {
                cachedSmallImages.Add(smallImage);
                cachedLargeImages.Add(largeImage);
                cachedImageDeferredActions.Add(null);

                // The index is the position just appended, so it addresses the same entry in all
                // three lists.
                cachedImageKeys.Add(key, cachedSmallImages.Count - 1);
            }

            // The selected check runs even when the plain key already existed, so a selected copy
            // can still be added for an earlier entry that had none.
            if (addSelected)
            {
                key += "-SELECTED";

                if (!cachedImageKeys.ContainsKey(key))
                {
                    // The selected variant is a copy, so the tint applied later does not touch the
                    // plain entry's image.
                    var smallImageSelected = smallImage.Copy();
                    var largeImageSelected = largeImage.Copy();

                    cachedSmallImages.Add(smallImageSelected);
                    cachedLargeImages.Add(largeImageSelected);
                    cachedImageDeferredActions.Add(tintWhite);

                    cachedImageKeys.Add(key, cachedSmallImages.Count - 1);
                }
            }
        }

        /// <summary>
        /// Implements the SVG conversion used by ConvertSvgToImage through
        /// ImageResources.SvgConverterService.
        /// </summary>
        public class SvgConverterService : ISvgConverterService
        {
            /// <summary>
            /// Rendering runs inside ThreadManager.Invoke. The local is captured by the delegate,
            /// so the value returned is whatever the delegate has assigned by the time Invoke
            /// returns.
            /// </summary>
            public Image Convert(string svgText, string name, int size)
            {
                NSImage image = null;
                ThreadManager.Invoke(() =>
                {
                    image = ImageHelper.CreateImageFromSVGContent(svgText, name, new CGSize(size, size));
                });
                return image;
            }

            /// <summary>
            /// Returns the input image without applying the palette or effect.
            /// </summary>
            public Image ApplyEffect(Image image, Color palette, ImageEffect effect)
            {
                return image;
            }
        }
    }
}
