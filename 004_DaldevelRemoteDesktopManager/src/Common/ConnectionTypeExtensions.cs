using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Common
{
    /// <summary>
    /// The kind of an entry from its name (the master sub type of a type ID), the default kind for an unknown name.
    /// </summary>
    public static class ConnectionTypeExtensions
    {
        public static ContactConnectionType ToContactConnectionType(this string value) => Parse<ContactConnectionType>(value);

        public static CredentialResolverConnectionType ToCredentialResolverConnectionType(this string value) => Parse<CredentialResolverConnectionType>(value);

        public static DataEntryConnectionType ToDataEntryConnectionType(this string value) => Parse<DataEntryConnectionType>(value);

        public static DocumentConnectionType ToDocumentConnectionType(this string value) => Parse<DocumentConnectionType>(value);

        public static GroupConnectionType ToGroupConnectionType(this string value) => Parse<GroupConnectionType>(value);

        public static SessionToolConnectionType ToSessionToolConnectionType(this string value) => Parse<SessionToolConnectionType>(value);

        public static SyncConnectionType ToSyncConnectionType(this string value) => Parse<SyncConnectionType>(value);

        /// <summary>
        /// A size in pixels for the screen's resolution (96 dpi when none is given: the size itself).
        /// </summary>
        public static int ScaleSize(this int size, int? dpi = null) => dpi is int value && value > 0 ? size * value / 96 : size;

        private static T Parse<T>(string value) where T : struct, Enum => Enum.TryParse(value, true, out T result) ? result : default;
    }

    public static class DebugStopwatchManager
    {
        public static IDisposable Create(string name) => Daldevel.Sync.CLI.Common.DebugStopwatchManager.Create(name);
    }

    public static class SvgNames
    {
        public const string DataEntry = "DataEntry";
        public const string Sync = "Sync";
    }
}
