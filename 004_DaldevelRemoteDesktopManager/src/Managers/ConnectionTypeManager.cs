/*
 * Keeps a process-wide registry of connection type descriptors and their connector descriptors,
 * filled once by the static constructor, and routes questions about a connection (host,
 * credentials, ports, capabilities, lifecycle events) to the right handler. Most methods first
 * send special kinds such as groups, data entries, credentials, PAM providers and documents to
 * their own managers. Everything else goes to the engine's own descriptor lookup by type and
 * subtype, with a neutral default (empty string, false, 0, -1 or null) when no descriptor matches.
 * The two private lists grow only through AddDescriptor, which also clears the two cached lookups
 * so the *Model methods rebuild them on their next call. Many entry points pass the engine by ref
 * to EngineCurrencyManager.AssertNotNull before using it, and ApplyEngine gives an engine its own
 * instance of a core descriptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Connection Type manager
    /// Manages all connection types
    /// </summary>
    public static class ConnectionTypeManager
    {
        /// <summary>
        /// Contain all <see cref="ConnectionConnectorDescriptor"/>.
        /// </summary>
        static readonly List<ConnectionConnectorDescriptor> connectors = new List<ConnectionConnectorDescriptor>();
        /// <summary>
        /// Contain all <see cref="ConnectionTypeDescriptor"/>.
        /// </summary>
        static readonly List<ConnectionTypeDescriptor> descriptors = new List<ConnectionTypeDescriptor>();

        /// <summary>
        /// Cache that groups connectors by the ConnectionType of the descriptor attached to them;
        /// GetConnectionConnectorDescriptorModel builds it on first use, and AddDescriptor resets
        /// it to null whenever a connector is added so the next read rebuilds it with the new
        /// entry.
        /// </summary>
        private static ILookup<ConnectionType, ConnectionConnectorDescriptor> descriptorConnectorsLookup;
        /// <summary>
        /// Cache that groups registered descriptors by ConnectionType;
        /// GetConnectionTypeDescriptorModel builds it on first use, and AddDescriptor resets it to
        /// null on every registration so the grouping never omits a descriptor added later.
        /// </summary>
        private static ILookup<ConnectionType, ConnectionTypeDescriptor> descriptorsLookup;

        /// <summary>
        /// Reference to the RDP descriptor instance that Load registers first; the same instance
        /// also sits in the descriptors list.
        /// </summary>
        private static RDPConnectionTypeDescriptor rdpConnectionTypeDescriptor;

        /// <summary>
        /// Check if logoff is supported for the connection.
        /// </summary>
        /// <param name="connection">Connection to check</param>
        /// <returns>True if it's supported</returns>
        public static bool CanLogOff(Connection connection)
        {
            // Every non-RDP connection counts as able to log off without any descriptor being
            // consulted; only RDP goes on to the embedded view check below.
            if (connection != null && connection.ConnectionType != ConnectionType.RDP)
                return true;

            IBaseEmbeddedView embeddedView = EmbeddedViewService.GetEmbeddedView(connection);
            // For RDP, logoff needs a live embedded view that exists, reports itself as RDP and is
            // connected. An RDP entry with no embedded view, or whose view has disconnected,
            // yields false.
            return connection != null && embeddedView != null && embeddedView.IsRDP && embeddedView.Connected;
        }

        /// <summary>
        /// Check if the connection is supported acording to connection descriptor's SupportPlatform
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection to check; if null, returns false</param>
        /// <returns>True if supported.</returns>       
        public static bool IsSupported(ConnectionEngine engine, Connection connection)
        {
            // The chain below tests the type in a fixed order. Each special kind delegates to its
            // own manager and passes only the sub-object that holds that kind's data, and every
            // other type falls through to the engine's descriptor lookup.
            if (connection is null)
            {
                return false;
            }

            else if (connection.ConnectionType == ConnectionType.WebBrowser)
            {
                // This branch does not touch the engine, so web browser entries are reported as
                // supported even when the engine is null.
                return true; //we wants all users to always be able to open web browsers
            }
            else if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                // Data entries are judged on their DataEntry payload, credentials on Credentials,
                // and so on, because these kinds carry their real sub-type inside that payload
                // rather than in the top-level subtype.
                return DataEntryConnectionTypeManager.IsSupported(engine, connection.DataEntry);
            }
            else if (connection.ConnectionType == ConnectionType.Credential)
            {
                return CredentialTypeManager.IsSupported(engine, connection.Credentials);
            }
            else if (connection.ConnectionType == ConnectionType.Contact)
            {
                // Contact and group checks take no engine, so their result does not depend on
                // which engine is passed.
                return ContactTypeManager.IsSupported(connection.MetaInformation);
            }
            else if (connection.ConnectionType == ConnectionType.Group)
            {
                return GroupConnectionTypeManager.IsSupported(connection.GroupDetails);
            }
            else if (connection.ConnectionType == ConnectionType.SessionTool)
            {
                return SessionToolTypeManager.IsSupported(engine, connection.Tools);
            }
            else if (connection.ConnectionType == ConnectionType.Document)
            {
                return DocumentTypeManager.IsSupported(engine, connection.Document);
            }
            else if (connection.ConnectionType == ConnectionType.VPN)
            {
                return VPNManager.IsSupported(engine, connection.VPN);
            }
            else
            {
                // A null engine makes the ?. yield a null descriptor and therefore false; a found
                // descriptor is then checked against platform support by SupportService.
                ConnectionTypeDescriptor descriptor = engine?.Descriptor.FindConnectionTypeDescriptor(connection);
                return descriptor != null && SupportService.IsSupported(descriptor);
            }
        }

        /// <summary>
        /// Unlike the Connection overload, no kind is special-cased here: WebBrowser, DataEntry and
        /// all others go through the engine's descriptor lookup, so a null engine or an unknown
        /// type and subtype pair gives false.
        /// </summary>
        public static bool IsSupported(ConnectionEngine engine, ConnectionType type, string subType)
        {
            ConnectionTypeDescriptor descriptor = engine?.Descriptor.FindConnectionTypeDescriptor(type, subType);
            return descriptor != null && SupportService.IsSupported(descriptor);
        }

        /// <summary>
        /// For connection types not supported, we should still be able to see them using the DataReport or SNMPReport connection interface
        /// </summary>
        private static void LoadUnsupported()
        {
        }

        /// <summary>
        /// Load all default connection type
        /// </summary>
        static ConnectionTypeManager()
        {
            // The static constructor runs once before the first access to any static member, so
            // the lists are filled before any public member reads them. Load registers the
            // built-in types and ends by calling AddOnManager.Load.
            Load();
            LoadUnsupported();
        }

        /// <summary>
        /// Connectors 
        /// </summary>
        public static ConnectionConnectorDescriptor[] Connectors
        {
            // Returns a snapshot array, so callers cannot add or remove registry entries through
            // it, and connectors registered later do not appear in an array already handed out.
            get { return connectors.ToArray(); }
        }

        /// <summary>
        /// Descriptors
        /// </summary>
        public static ConnectionTypeDescriptor[] Descriptors
        {
            // Same snapshot behaviour as Connectors: the caller gets a copy of the descriptors
            // list in registration order.
            get { return descriptors.ToArray(); }
        }

        /// <summary>
        /// The only path that appends to the registry. The descriptor is always stored; the
        /// connector is optional and, when given, is linked to its descriptor before being stored,
        /// because the connector cache keys each connector on connector.Descriptor.ConnectionType.
        /// </summary>
        private static void AddDescriptor(ConnectionTypeDescriptor descriptor, ConnectionConnectorDescriptor connectorDescriptor)
        {
            //add to descriptor
            descriptors.Add(descriptor);
            // Clearing the cache forces GetConnectionTypeDescriptorModel to regroup on its next
            // call, so the new descriptor becomes findable there.
            descriptorsLookup = null;

            //add to connector
            if (connectorDescriptor is null)
            {
                // A null connector, as Load passes for the template group, still registers the
                // descriptor but leaves it without a connector and leaves the connector cache as
                // it was.
                return;
            }

            // The link is set here so that every stored connector has a descriptor for the cache
            // projection and the IsOfType match in GetConnectionConnectorDescriptorModel to read.
            connectorDescriptor.Descriptor = descriptor;
            connectors.Add(connectorDescriptor);
            // Connector cache cleared so the new connector joins the grouping on the next model
            // lookup.
            descriptorConnectorsLookup = null;
        }

        /// <summary>
        /// Routes a close notification to the connector for the entry's type. When the result
        /// carries OriginalConnectionID and that entry is still found, the original entry's type
        /// and subtype choose the connector instead of the closed connection's own: a closed
        /// connection of type X whose original is of type Y reaches Y's connector.
        /// </summary>
        public static void AfterClose(ConnectionEngine engine, ConnectionResult connectionResult)
        {
            // Covers both a null result and a result without a connection; there is nothing to
            // route in either case.
            if (connectionResult?.Connection is null)
            {
                return;
            }

            // The engine is passed by ref, so the variable may be replaced here before
            // FindConnectionEx and FindConnector dereference it below.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionType connectionType = connectionResult.Connection.ConnectionType;
            string connectionSubType = connectionResult.Connection.ConnectionSubType;

            if (!string.IsNullOrEmpty(connectionResult.OriginalConnectionID))
            {
                // FindConnectionEx returns a pair; only the connection (Item2) is used here, and
                // false is passed as its second argument.
                Connection originalConnection = engine.FindConnectionEx(connectionResult.OriginalConnectionID, false).Item2;
                // If the original entry is no longer found, the closed connection's own type and
                // subtype stay in effect.
                if (originalConnection != null)
                {
                    connectionType = originalConnection.ConnectionType;
                    connectionSubType = originalConnection.ConnectionSubType;
                }
            }

            var connector = FindConnector(engine, connectionType, connectionSubType);
            // A type with no registered connector is skipped silently.
            connector?.AfterClose(connectionResult);
        }

        /// <summary>
        /// Same routing as AfterClose but without any original-ID remapping: the connected entry's
        /// own type and subtype always pick the connector.
        /// </summary>
        public static void AfterConnect(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
            {
                return;
            }

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionConnectorDescriptor connector = FindConnector(engine, connection.ConnectionType, connection.ConnectionSubType);
            connector?.AfterConnect(connection);
        }

        /// <summary>
        /// Check if an contact sources are available
        /// </summary>
        /// <returns></returns>
        public static bool AreContactAvailable(ConnectionEngine engine)
        {
            // Contacts are available only when three gates pass: the vault content type enables
            // contacts, at least one contact descriptor is neither deprecated nor excluded for
            // this engine, and the current usage profile enables contacts. Unlike credentials,
            // data entries, documents and sessions, a global engine is not rejected here.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (!VaultContentTypeManager.Find(VaultContentTypeManager.GetVaultContentType(engine)).ContactTypeEnabled)
            {
                return false;
            }

            // The && chain short-circuits, so the usage profile is read only after some contact
            // descriptor qualifies.
            return ContactTypeManager.Descriptors.Any(connectionTypeDescriptor => !connectionTypeDescriptor.IsDeprecated && !ConnectionManager.IsExcludedType(engine, connectionTypeDescriptor)) && UsageProfileManager.CurrentUsageProfile(engine).ContactTypeEnabled ;
        }

        /// <summary>
        /// Check if credentials source are available.
        /// </summary>
        /// <returns>True if available</returns>
        public static bool AreCredentialsAvailable(ConnectionEngine engine)
        {
            // The engine may be replaced through ref before IsGlobal is read below.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // A global engine has no credential entries at all; this check comes before the vault
            // content type lookup.
            if (engine.IsGlobal)
                return false;

            if (!VaultContentTypeManager.Find(VaultContentTypeManager.GetVaultContentType(engine)).CredentialTypeEnabled)
                return false;

            // The descriptor test runs over CredentialTypeManager.Descriptors, the credential
            // sub-types, not the top-level registry; one usable sub-type plus the profile's
            // CredentialManagementTypeEnabled flag is enough.
            return CredentialTypeManager.Descriptors.Any(connectionTypeDescriptor => !connectionTypeDescriptor.IsDeprecated && !ConnectionManager.IsExcludedType(engine, connectionTypeDescriptor)) && UsageProfileManager.CurrentUsageProfile(engine).CredentialManagementTypeEnabled;
        }

        /// <summary>
        /// Check if Data Entries are available.
        /// </summary>
        /// <returns>True if available</returns>
        public static bool AreDataEntriesAvailable(ConnectionEngine engine)
        {
            // The engine may be replaced through ref before IsGlobal is read below.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (engine.IsGlobal)
                return false;

            // Data entries share the InformationTypeEnabled flag name at both the vault content
            // type level and the usage profile level.
            if (!VaultContentTypeManager.Find(VaultContentTypeManager.GetVaultContentType(engine)).InformationTypeEnabled)
                return false;

            // True when any data entry sub-type is non-deprecated and not excluded for this
            // engine, and the profile allows information entries.
            return DataEntryConnectionTypeManager.Descriptors.Any(connectionTypeDescriptor => !connectionTypeDescriptor.IsDeprecated && !ConnectionManager.IsExcludedType(engine, connectionTypeDescriptor)) && UsageProfileManager.CurrentUsageProfile(engine).InformationTypeEnabled;
        }

        /// <summary>
        /// Check if Documents are available.
        /// </summary>
        /// <returns>True if available</returns>
        public static bool AreDocumentsAvailable(ConnectionEngine engine)
        {
            // The engine may be replaced through ref before IsGlobal is read below.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (engine.IsGlobal)
                return false;

            // Same three gates as data entries, using the document flags of the vault content type
            // and usage profile.
            if (!VaultContentTypeManager.Find(VaultContentTypeManager.GetVaultContentType(engine)).DocumentTypeEnabled)
                return false;

            // Runs over DocumentTypeManager.Descriptors, the document sub-types.
            return DocumentTypeManager.Descriptors.Any(connectionTypeDescriptor => !connectionTypeDescriptor.IsDeprecated && !ConnectionManager.IsExcludedType(engine, connectionTypeDescriptor)) && UsageProfileManager.CurrentUsageProfile(engine).DocumentTypeEnabled;
        }

        /// <summary>
        /// Check if folders configuration are available.
        /// </summary>
        /// <returns>True if available</returns>
        public static bool AreFoldersAvailable(ConnectionEngine engine)
        {
            // A null or empty group descriptor list returns false before the engine is even
            // asserted. Folders skip the global-engine and vault content type checks that the
            // other kinds apply; only usable group descriptors and the profile's FolderTypeEnabled
            // decide.
            if (ArrayUtils.IsNullOrEmpty(GroupConnectionTypeManager.Descriptors))
                return false;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // At least one group descriptor must be non-deprecated and not excluded for this
            // engine.
            return GroupConnectionTypeManager.Descriptors.Any(connectionTypeDescriptor => !connectionTypeDescriptor.IsDeprecated && !ConnectionManager.IsExcludedType(engine, connectionTypeDescriptor)) && UsageProfileManager.CurrentUsageProfile(engine).FolderTypeEnabled;
        }

        /// <summary>
        /// Check if session are available.
        /// </summary>
        /// <returns>True if available</returns>
        public static bool AreSessionAvailable(ConnectionEngine engine)
        {
            // The engine may be replaced through ref before IsGlobal is read below.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (engine.IsGlobal)
                return false;

            // The vault content type must allow sessions before any descriptor is examined.
            if (!VaultContentTypeManager.Find(VaultContentTypeManager.GetVaultContentType(engine)).SessionTypeEnabled)
                return false;
                               
            // Draws from the engine's full descriptor set rather than a sub-manager. It drops
            // ConnectionSync first, then needs a non-deprecated, non-excluded descriptor that
            // IsSessionType accepts and that is not WebBrowser. If the only such descriptor were
            // WebBrowser, sessions would be unavailable even though AreWebsiteAvailable might
            // return true.
            return GetDescriptors(engine).Where(connectionTypeDescriptor => connectionTypeDescriptor.ConnectionType != ConnectionType.ConnectionSync)
                    .Any(connectionTypeDescriptor => !connectionTypeDescriptor.IsDeprecated && ConnectionDefinitionManager.IsSessionType(connectionTypeDescriptor.ConnectionType) &&
                    connectionTypeDescriptor.ConnectionType != ConnectionType.WebBrowser && !ConnectionManager.IsExcludedType(engine, connectionTypeDescriptor)) && UsageProfileManager.CurrentUsageProfile(engine).SessionTypeEnabled;
        }

        /// <summary>
        /// Check if session tool are available.
        /// </summary>
        /// <returns>True if available</returns>
        public static bool AreSessionScriptToolsAvailable(ConnectionEngine engine)
        {
            // Session tools skip the global-engine check; the vault content type and usage profile
            // both gate on MacroScriptToolTypeEnabled.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (!VaultContentTypeManager.Find(VaultContentTypeManager.GetVaultContentType(engine)).MacroScriptToolTypeEnabled)
                return false;

            // Runs over SessionToolTypeManager.Descriptors, the tool sub-types.
            return SessionToolTypeManager.Descriptors.Any(connectionTypeDescriptor => !connectionTypeDescriptor.IsDeprecated && !ConnectionManager.IsExcludedType(engine, connectionTypeDescriptor)) && UsageProfileManager.CurrentUsageProfile(engine).MacroScriptToolTypeEnabled;
        }

        /// <summary>
        /// Check if VPN are available.
        /// </summary>
        /// <returns>True if available</returns>
        public static bool AreVPNAvailable(ConnectionEngine engine)
        {
            // VPNs skip the global-engine check; the vault content type flag is tested first.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (!VaultContentTypeManager.Find(VaultContentTypeManager.GetVaultContentType(engine)).VPNTypeEnabled)
                return false;

            // Besides deprecated and excluded descriptors, those flagged Existing also do not
            // count towards availability.
            return VPNManager.Descriptors.Any(connectionTypeDescriptor => !connectionTypeDescriptor.IsDeprecated && !connectionTypeDescriptor.Existing && !ConnectionManager.IsExcludedType(engine, connectionTypeDescriptor)) && UsageProfileManager.CurrentUsageProfile(engine).VPNTypeEnabled;
        }

        /// <summary>
        /// Check if web URL are available.
        /// </summary>
        /// <returns>True if available</returns>
        public static bool AreWebsiteAvailable(ConnectionEngine engine)
        {
            // Websites have no sub-manager, so exclusion is tested on a freshly created WebBrowser
            // descriptor instead of a registered one.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Availability needs four things: the type is not excluded, the profile's
            // SessionTypeEnabled flag is set (no website-specific profile flag is read), the
            // engine is not global, and the vault content type supports WebBrowser. Evaluation
            // stops at the first false term.
            return !ConnectionManager.IsExcludedType(engine, new WebBrowserConnectionTypeDescriptor()) && UsageProfileManager.CurrentUsageProfile(engine).SessionTypeEnabled && !engine.IsGlobal && VaultContentTypeManager.Find(VaultContentTypeManager.GetVaultContentType(engine)).IsSupportedType(ConnectionType.WebBrowser);
        }

        /// <summary>
        /// Both a null connection and a connection without a descriptor answer false; otherwise the
        /// descriptor decides per connection.
        /// </summary>
        public static bool CanCloseWithKillProcess(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
            {
                return false;
            }

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);

            if (descriptor is null)
            {
                return false;
            }

            return descriptor.CanCloseWithKillProcess(connection);
        }

        /// <summary>
        /// Create an new instance of the connection override object.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>New instance of the <see cref="BaseConnectionOverride"/></returns>
        public static BaseConnectionOverride CreateConnectionOverride(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            // The engine may be replaced through ref before it is dereferenced below.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            // A type without a descriptor still gets a plain BaseConnectionOverride, so this
            // fallback never returns null.
            if (descriptor is null) return new BaseConnectionOverride();

            // Only descriptors that declare SupportConnectionOverrides create their own override
            // type; all others fall back to the plain base object.
            return !descriptor.SupportConnectionOverrides ? new BaseConnectionOverride() : descriptor.CreateConnectionOverride();
        }

        /// <summary>
        /// Find the connection type descriptor for the connection.
        /// </summary>
        /// <param name="connection">Connection to find</param>
        /// <returns>Instance of <see cref="ConnectionTypeDescriptor"/></returns>
        [Obsolete("Use engine.Descriptor.FindConnectionTypeDescriptor(connection)")]
        public static ConnectionTypeDescriptor Find(ConnectionEngine engine, Connection connection)
        {
            // Thin wrapper kept for existing callers; it asserts the engine and forwards to the
            // engine's descriptor lookup.
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            return engine?.Descriptor.FindConnectionTypeDescriptor(connection);
        }

        /// <summary>
        /// Find the connection type descriptor for the connection type and sub type.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>Instance of <see cref="ConnectionTypeDescriptor"/></returns>
        [Obsolete("Use engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType)")]
        public static ConnectionTypeDescriptor Find(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            // Same wrapper for the type and subtype form; no special-casing of any kind happens
            // here.
            return engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
        }

        /// <summary>
        /// Returns the statically registered descriptor instance rather than the engine's own copy,
        /// so no engine is involved. The cached grouping narrows the search to one ConnectionType,
        /// then the first descriptor whose IsOfType accepts the pair wins, so registration order in
        /// Load breaks ties. An unknown type gives an empty group and therefore null.
        /// </summary>
        public static ConnectionTypeDescriptor GetConnectionTypeDescriptorModel(ConnectionType connectionType, string connectionSubType)
        {
            if (descriptorsLookup is null)
            {
                // ToLookup groups each descriptor under its ConnectionType and runs only when the
                // cache has been cleared, which AddDescriptor does on every registration.
                descriptorsLookup = descriptors.ToLookup(d => d.ConnectionType, g => g);
            }

            // Example: if two VNC descriptors were registered, lookup[VNC] lists both in
            // registration order, and the first for which IsOfType(VNC, subtype) is true is
            // returned.
            return descriptorsLookup[connectionType].FirstOrDefault(connectionTypeDescriptor => connectionTypeDescriptor.IsOfType(connectionType, connectionSubType));
        }

        /// <summary>
        /// Connector counterpart of the descriptor model lookup: connectors are grouped by the type
        /// of the descriptor that AddDescriptor attached, and the subtype is matched through that
        /// descriptor's IsOfType. Descriptors registered without a connector never appear here, so
        /// their type yields null.
        /// </summary>
        public static ConnectionConnectorDescriptor GetConnectionConnectorDescriptorModel(ConnectionType connectionType, string connectionSubType)
        {
            if (descriptorConnectorsLookup is null)
            {
                // Each connector's Descriptor is set in AddDescriptor before it is stored, which
                // this projection depends on.
                descriptorConnectorsLookup = connectors.ToLookup(d => d.Descriptor.ConnectionType, g => g);
            }

            // Unknown type gives an empty group and null; among several matches the earliest
            // registered connector wins.
            return descriptorConnectorsLookup[connectionType].FirstOrDefault(connectionTypeDescriptor => connectionTypeDescriptor.Descriptor.IsOfType(connectionType, connectionSubType));
        }

        /// <summary>
        /// Engine-level connector lookup, used by AfterClose and AfterConnect; unlike the *Model
        /// methods it goes through the engine's own descriptor set.
        /// </summary>
        public static ConnectionConnectorDescriptor FindConnector(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            return engine.Descriptor.FindConnectionConnector(connectionType, connectionSubType);
        }

        /// <summary>
        /// Get the connection category
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>Connection category</returns>
        public static ConnectionCategory GetConnectionCategory(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            // A null engine or an unmatched type gives default(ConnectionCategory), the enum's
            // zero value, rather than null.
            ConnectionTypeDescriptor descriptor = engine?.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor?.ConnectionCategory ?? default;
        }

        /// <summary>
        /// Get the connection root type.
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <returns>Connection root type</returns>
        public static ConnectionRootType GetConnectionRootType(Connection connection)
        {
            // Only Credential and SessionTool entries map to a root type; every other type, and a
            // null connection, gives None.
            if (connection is null)
                return ConnectionRootType.None;

            if (connection.ConnectionType == ConnectionType.Credential)
                return ConnectionRootType.Credentials;

            if (connection.ConnectionType == ConnectionType.SessionTool)
                return ConnectionRootType.SessionTool;

            return ConnectionRootType.None;
        }

        /// <summary>
        /// Get the connection string.
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="resolving"></param>
        /// <returns>Connection string</returns>
        public static DataConnectionString GetConnectionString(ConnectionEngine engine, Connection connection, bool resolving = true)
        {
            // A null connection gives null rather than an empty connection string object.
            if (connection is null)
            {
                return null;
            }

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Credential entries keep their connection string in the credential payload, so their
            // manager handles them without the engine.
            if (connection.ConnectionType == ConnectionType.Credential)
                return CredentialTypeManager.GetConnectionString(connection);

            // Groups pass the engine to their manager; every other type asks its descriptor and
            // gets null when none matches.
            if (connection.ConnectionType == ConnectionType.Group)
                return GroupConnectionTypeManager.GetConnectionString(engine, connection);

            return engine.Descriptor.FindConnectionTypeDescriptor(connection)?.GetConnectionString(connection);
        }

        /// <summary>
        /// Get the default open action.
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <returns>Open connection mode</returns>
        public static OpenConnectionMode GetDefaultAction(Connection connection)
        {
            // The connection is only null-checked; the mode comes from the global
            // DefaultSessionAction option, not from the entry. Ask and any unlisted value both map
            // to Normal, so OutsideAsTab gives ExternalTab while Ask gives Normal.
            if (connection is null)
                return OpenConnectionMode.Normal;

            return OptionManager.Options.DefaultSessionAction switch
            {
                DefaultEntryAction.Inside => OpenConnectionMode.Embedded,
                DefaultEntryAction.OutsideAsTab => OpenConnectionMode.ExternalTab,
                DefaultEntryAction.OutsideAsWindow => OpenConnectionMode.ExternalWindow,
                DefaultEntryAction.Ask => OpenConnectionMode.Normal,
                _ => OpenConnectionMode.Normal,
            };
        }

        /// <summary>
        /// Returns the descriptor's DefaultOS, or an empty string for a type and subtype pair with
        /// no descriptor.
        /// </summary>
        public static string GetDefaultOS(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null ? descriptor.DefaultOS : string.Empty;
        }

        /// <summary>
        /// Get the default port
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <returns>The port</returns>
        public static int GetDefaultPort(IConnectionEngine engine, Connection connection)
        {
            // The as cast turns an IConnectionEngine that is not a ConnectionEngine into null, so
            // the overload below then returns 0.
            return GetDefaultPort(engine as ConnectionEngine, connection);
        }

        /// <summary>
        /// Get the default port
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <returns>The port</returns>
        public static int GetDefaultPort(ConnectionEngine engine, Connection connection)
        {
            // 0 means no default port; it is also returned when no descriptor matches the
            // connection.
            if (engine is null || connection is null)
                return 0;

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
            return descriptor?.GetDefaultPort(connection) ?? 0;
        }

        /// <summary>
        /// Get the connection action for the VPN
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <returns>Descriptive enum</returns>
        public static OpenConnectionMode GetDefaultVPNAction(Connection connection)
        {
            // Same mapping as GetDefaultAction, but driven by the DefaultVPNAction option; the
            // connection again only serves as a null guard.
            if (connection is null)
                return OpenConnectionMode.Normal;

            return OptionManager.Options.DefaultVPNAction switch
            {
                DefaultEntryAction.Inside => OpenConnectionMode.Embedded,
                DefaultEntryAction.OutsideAsTab => OpenConnectionMode.ExternalTab,
                DefaultEntryAction.OutsideAsWindow => OpenConnectionMode.ExternalWindow,
                DefaultEntryAction.Ask => OpenConnectionMode.Normal,
                _ => OpenConnectionMode.Normal,
            };
        }

        /// <summary>
        /// Get the descriptor of the connection.
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <returns>Connection Type Descriptor</returns>
        public static BaseConnectionTypeDescriptor GetDescriptor(ConnectionEngine engine, Connection connection)
        {
            // Returns the most specific descriptor: special kinds look up a sub-type descriptor
            // through their own manager, keyed by the kind-specific type field and subtype. When
            // that yields null, or the kind has no case below, the engine's top-level descriptor
            // for the connection is returned instead.
            if (connection is null)
            {
                return null;
            }

            // The engine may be replaced through ref before managers and the fallback lookup use
            // it.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            BaseConnectionTypeDescriptor typeDescriptor = null;
            switch (connection.ConnectionType)
            {
                case ConnectionType.DataEntry:
                    // A data entry with no type infos returns null at once and skips the top-level
                    // fallback; otherwise only the first info is used, so an entry with two infos
                    // is described by index 0 alone.
                    if (connection.DataEntry.ConnectionTypeInfos.Length == 0)
                        return null;
                    typeDescriptor = DataEntryConnectionTypeManager.Find(engine, connection.DataEntry.ConnectionTypeInfos[0].DataEntryConnectionType, connection.DataEntry.ConnectionTypeInfos[0].SubConnectionType);
                    break;
                case ConnectionType.Group:
                    // Group and contact lookups take no engine; their managers search by type
                    // field and subtype only.
                    typeDescriptor = GroupConnectionTypeManager.Find(connection.GroupDetails.GroupType, connection.GroupDetails.ConnectionSubType);
                    break;
                case ConnectionType.Credential:
                    typeDescriptor = CredentialTypeManager.Find(engine, connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
                    break;
                case ConnectionType.Contact:
                    typeDescriptor = ContactTypeManager.Find(connection.MetaInformation.ContactType, connection.MetaInformation.ConnectionSubType);
                    break;
                case ConnectionType.SessionTool:
                    typeDescriptor = SessionToolTypeManager.Find(engine, connection.Tools.ConnectionType, connection.Tools.ConnectionSubType);
                    break;
                case ConnectionType.Document:
                    typeDescriptor = DocumentTypeManager.Find(engine, connection.Document.DocumentType, connection.Document.ConnectionSubType);
                    break;
                case ConnectionType.Pam:
                    // PAM and PAM provider managers receive the whole connection rather than a
                    // type field and subtype.
                    typeDescriptor = PamTypeManager.Find(engine, connection);
                    break;
                case ConnectionType.PamProvider:
                    typeDescriptor = PamProviderTypeManager.Find(engine, connection);
                    break;
                case ConnectionType.ConnectionSync:
                    // Sync entries keep their type in Sync.SyncType.
                    typeDescriptor = SyncTypeManager.Find(engine, connection.Sync.SyncType, connection.Sync.ConnectionSubType);
                    break;
                default:
                    break;
            }

            // A null from any manager falls back here, so a recognised kind with an unknown
            // sub-type still gets its top-level descriptor.
            return typeDescriptor ?? engine.Descriptor.FindConnectionTypeDescriptor(connection);
        }

        /// <summary>
        /// Get the descriptors
        /// </summary>
        /// <returns>Instances of <see cref="ConnectionTypeDescriptor"/></returns>
        public static ConnectionTypeDescriptor[] GetDescriptors(ConnectionEngine engine)
        {
            // Returns the engine's own descriptor array, which AreSessionAvailable filters; the
            // static registry is not consulted.
            return engine.Descriptor.GetConnectionDescriptors();
        }

        /// <summary>
        /// Make default port dynamic
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <returns>The port</returns>
        public static int GetDynamicPort(Connection connection)
        {
            // -1 means no usable dynamic port.
            if (connection is null)
                return -1;

            // For SSH the port is the source port of the first forward, because the tunnel's local
            // end is what the client reaches; with no forwards there is no port. Example: forwards
            // whose first SourcePort is 8080 give 8080, and any later forwards are ignored.
            if (connection.ConnectionType == ConnectionType.SSH)
            {
                if (ArrayUtils.IsNullOrEmpty(connection.Terminal.PortForwards))
                    return -1;

                return connection.Terminal.PortForwards[0].SourcePort;
            }

            // Every non-SSH type returns HostPort as stored, without a descriptor lookup or
            // default port substitution.
            return connection.HostPort;
        }

        /// <summary>
        /// Get the host (from withing the virtual file system).
        /// </summary>
        /// <param name="engine">Connection Engine</param>
        /// <param name="connection">Connection</param>
        /// <param name="resolve">True if it should resolve Host Source</param>
        /// <returns>Host (as seen in the virtual file system)</returns>
        public static string GetHost(ConnectionEngine engine, Connection connection, bool resolve = false)
        {
            if (connection is null)
            {
                return string.Empty;
            }

            // The engine may be replaced through ref before the host lookups below use it.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (connection.HostSourceMode != HostSourceMode.NoHostSource) //Because of performances && URL of webBrowser might be still in use, return the host even if MacroHostSource is null or empty
            {
                // resolve is forwarded only on this branch; the group, data entry and descriptor
                // branches below do not receive it.
                return HostTypeManager.GetHost(engine, connection, resolve).Item1;
            }
            else if (connection.ConnectionType == ConnectionType.Group)
            {
                // Groups store their own host data, so their manager reads it without an engine.
                return GroupConnectionTypeManager.GetHost(connection);
            }
            else if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                // Data entries carry the host inside their payload; their manager receives the
                // engine.
                return DataEntryConnectionTypeManager.GetHost(engine, connection);
            }
            else
            {
                ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
                // No descriptor yields an empty string rather than null, as every branch of this
                // method does.
                return descriptor is null ? string.Empty : descriptor.GetHost(connection);
            }
        }

        /// <summary>
        /// Retrieve the host credential (Username, password, domain) from hostname:port, this binds the host to its crendential, also retrieve our macros from username or password.
        /// </summary>
        /// <param name="engine">The current engine</param>
        /// <param name="connection"></param>
        /// <param name="owner"> Override owner used for a normal (not extendable) connection type</param>
        /// <param name="resolveParameters"></param>
        /// <param name="openConnectionParameters"></param>
        /// <returns></returns>
        public static CredentialInfo GetHostCredentialInfo(ConnectionEngine engine, Connection connection, Connection owner, CredentialResolveParameters resolveParameters, OpenConnectionParameter openConnectionParameters = null)
        {
            // The result object is created up front, so every path (a null connection, a
            // credential type not handled below, or a missing descriptor) returns a non-null
            // CredentialInfo, possibly with all fields unset.
            var result = new CredentialInfo();

            if (connection is null)
            {
                return result;
            }

            // The engine may be replaced through ref before any branch uses it.
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            // Each branch calls ActionService.ResolvePasswords before reading the user name,
            // domain and password, so the getters read after that resolution step; the credential
            // branch calls it only once a resolver has been obtained.
            if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                ActionService.ResolvePasswords(engine, connection, openConnectionParameters);

                result.UserName = DataEntryConnectionTypeManager.GetHostUserName(connection);
                result.Domain = DataEntryConnectionTypeManager.GetHostDomain(connection);
                result.Password = DataEntryConnectionTypeManager.GetHostPassword(connection);

                // OTP information is added only for data entries that include the Password data
                // entry type.
                if (connection.DataEntry.HasType(DataEntryConnectionType.Password))
                    result.FromOTPInfo(OtpHelper.GetOTPInfo(engine, connection, null, out _, resolveParameters, false));
            }
            else if (connection.ConnectionType == ConnectionType.Group)
            {
                // Groups get no OTP information, only user name, domain and password.
                ActionService.ResolvePasswords(engine, connection, openConnectionParameters);

                result.UserName = GroupConnectionTypeManager.GetHostUserName(connection);
                result.Domain = GroupConnectionTypeManager.GetHostDomain(connection);
                result.Password = GroupConnectionTypeManager.GetHostPassword(connection);
            }
            else if (connection.ConnectionType == ConnectionType.Credential)
            {
                CredentialResolver resolver = null;
                // In a resolving mode the caller's parameters are copied for this connection with
                // the mode forced to Macro, and the owner is forwarded so the resolution can be
                // tied to the entry being opened.
                if (CredentialTypeManager.IsResolving(resolveParameters.CredentialResolveMode))
                {
                    resolver = CredentialTypeManager.ResolveCredentials(engine, connection, owner, new CredentialResolveParameters(resolveParameters, connection) { CredentialResolveMode = CredentialResolveMode.Macro }, true, openConnectionParameters);
                }
                else if (connection.Credentials.CredentialType == CredentialResolverConnectionType.None)
                {
                    // An entry that prompts for its password has its stored values copied
                    // verbatim, including OTP settings converted by OtpHelper; no resolver is
                    // created, so the resolver block below is skipped.
                    if (connection.Credentials.PromptForPassword)
                    {
                        result.UserName = connection.Credentials.UserName;
                        result.Domain = connection.Credentials.Domain;
                        result.Password = connection.Credentials.Password;
                        result.OTPAccountName = connection.Credentials.OTPQRCodeAccountName;
                        result.OTPApplicationName = connection.Credentials.OTPQRCodeApplicationName;
                        result.OTPKey = connection.Credentials.OTPKey;
                        result.OTPTimeStep = connection.Credentials.OTPTimeStep;
                        result.OTPCodeSize = OtpHelper.FromOTPCodeSize(connection.Credentials.OTPCodeSize);
                        result.OTPHashAlgorithm = OtpHelper.FromOTPHashAlgorithm(connection.Credentials.OTPHashAlgorithm);
                    }
                    else
                    {
                        // A None credential without a prompt is still resolved, but with a null
                        // owner, Destination Unknown and false as the fifth argument, where the
                        // resolving branch passes true.
                        resolver = CredentialTypeManager.ResolveCredentials(engine, connection, null, new CredentialResolveParameters(resolveParameters, connection) { CredentialResolveMode = CredentialResolveMode.Macro, Destination = CredentialRepositoryDestination.Unknown }, false, openConnectionParameters);
                    }
                }


                // Resolver results, including UPN, the CanUseInsecure, CanUsePassword and
                // CanViewPassword flags, and OTP data, are copied only here, after passwords are
                // resolved for the connection.
                if (resolver != null)
                {
                    ActionService.ResolvePasswords(engine, connection, openConnectionParameters);

                    result.UserName = resolver.UserName;
                    result.Domain = resolver.Domain;
                    result.Password = resolver.Password;
                    result.Description = resolver.Description;
                    result.UPN = resolver.UPN;
                    result.CanUseInsecure = resolver.CanUseInsecure;
                    result.CanUsePassword = resolver.CanUsePassword;
                    result.CanViewPassword = resolver.CanViewPassword;
                    result.FromOTPInfo(resolver.OTPInfo);
                }
            }
            else if (connection.ConnectionType == ConnectionType.PamProvider)
            {
                // PAM providers pass null instead of the caller's openConnectionParameters, and
                // their domain is always empty.
                ActionService.ResolvePasswords(engine, connection, null);

                result.UserName = PamProviderTypeManager.GetHostUserName(engine, connection);
                result.Domain = string.Empty;
                result.Password  = PamProviderTypeManager.GetHostPassword(engine, connection);
            }
            else
            {
                // For all other types a missing descriptor leaves the result empty without
                // resolving passwords.
                ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
                if (descriptor != null)
                {
                    ActionService.ResolvePasswords(engine, connection, openConnectionParameters);

                    result.UserName = descriptor.GetHostUserName(connection);
                    result.Domain = descriptor.GetHostDomain(connection);
                    // The descriptor is always asked for the password in Macro mode, whatever mode
                    // the caller's resolveParameters carry.
                    result.Password = descriptor.GetHostPassword(connection, CredentialResolveMode.Macro);
                    result.FromOTPInfo(OtpHelper.GetOTPInfo(engine, connection, null, out _, resolveParameters, false));
                }
            }

            return result;
        }

        /// <summary>
        /// Get the host Domain.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <returns>Host Domain</returns>
        public static string GetHostDomain(ConnectionEngine engine, Connection connection, bool resolving = true)
        {
            if (connection is null)
                return string.Empty;

            // The engine may be replaced through ref before the branches below use it.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (connection.ConnectionType == ConnectionType.Group)
            {
                return GroupConnectionTypeManager.GetHostDomain(connection);
            }
            else if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                return DataEntryConnectionTypeManager.GetHostDomain(connection);
            }
            else if (connection.ConnectionType == ConnectionType.Credential)
            {
                CredentialResolver resolver = null;
                // When resolving, a resolver is always built; the None-type check below then never
                // runs because it requires resolving to be false.
                if (resolving)
                {
                    resolver = CredentialTypeManager.ResolveCredentials(engine, connection, null, new CredentialResolveParameters(connection) { Destination = CredentialRepositoryDestination.Unknown });
                }

                // Without resolving, only the None type is considered: with a password prompt the
                // stored domain is returned as is, otherwise the entry is resolved anyway. Any
                // other credential type with resolving false ends with a null resolver and an
                // empty string.
                if (!resolving && connection.Credentials.CredentialType == CredentialResolverConnectionType.None)
                {
                    if (connection.Credentials.PromptForPassword)
                    {
                        return connection.Credentials.Domain;
                    }
                    else
                    {
                        resolver = CredentialTypeManager.ResolveCredentials(engine, connection, null, new CredentialResolveParameters(connection) { Destination = CredentialRepositoryDestination.Unknown });
                    }
                }

                // Empty and null domains from the resolver both collapse to an empty string.
                return !string.IsNullOrEmpty(resolver?.Domain) ? resolver.Domain : string.Empty;
            }
            else
            {
                ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
                // Non-special types read the domain from their descriptor, or get an empty string
                // when none matches.
                return descriptor is null ? string.Empty : descriptor.GetHostDomain(connection);
            }
        }

        /// <summary>
        /// Get the host extended.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <returns>Host extended</returns>
        public static string GetHostExtended(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return string.Empty;

            // The engine may be replaced through ref before the branches below use it.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Groups and data entries use the same plain host getters that GetHost uses for them
            // when there is no host source; unlike GetHost, HostSourceMode is never consulted
            // here.
            if (connection.ConnectionType == ConnectionType.Group)
            {
                return GroupConnectionTypeManager.GetHost(connection);
            }
            else if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                return DataEntryConnectionTypeManager.GetHost(engine, connection);
            }
            else
            {
                ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
                // Only descriptor-backed types produce an extended form; no descriptor gives an
                // empty string.
                return descriptor is null ? string.Empty : descriptor.GetHostExtended(connection);
            }
        }

        /// <summary>
        /// Get the host full.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <returns>Host full</returns>
        public static string GetHostFull(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return string.Empty;

            // The engine may be replaced through ref before the branches below use it.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // For groups and data entries the full host is their host with port, the same value
            // GetHostWithPort returns for them.
            if (connection.ConnectionType == ConnectionType.Group)
            {
                return GroupConnectionTypeManager.GetHostWithPort(connection);
            }
            else if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                return DataEntryConnectionTypeManager.GetHostWithPort(engine, connection);
            }
            else
            {
                ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
                // Other types use the descriptor's own GetHostFull, which may differ from its
                // GetHostWithPort.
                return descriptor is null ? string.Empty : descriptor.GetHostFull(connection);
            }
        }

        /// <summary>
        /// Decides whether opening the entry would ask the user for credentials, following
        /// credential references recursively. A dynamic credential value never prompts; explicit
        /// prompt flags always do; otherwise the referenced credential source is inspected.
        /// </summary>
        public static bool GetHostHasPromptForCredentials(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return false;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // A dynamic credential value wins over every prompt flag, so it is checked first.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
                return false;

            // Any prompt flag on the entry or its credentials, or a CredentialConnectionID equal
            // to GuidExtensions.EmptyGuidString, means the user will be asked.
            if (connection.PromptCredentials || connection.Credentials.PromptForCredential || connection.Credentials.PromptForPassword || connection.CredentialConnectionID == GuidExtensions.EmptyGuidString)
                return true;

            // A credential entry is its own source, so its resolver answers directly; an unknown
            // credential type has no resolver and yields false.
            if (connection.ConnectionType == ConnectionType.Credential)
            {
                var credentialResolver = CredentialTypeManager.GetResolver(engine, connection.Credentials);

                if (credentialResolver is null)
                    return false;

                return credentialResolver.HasPromptForCredentials(connection);
            }

            // Data entries keep their credential reference on the DataEntry payload, other entries
            // on the connection itself.
            bool isDataEntry = connection.ConnectionType == ConnectionType.DataEntry;
            string credentialConnectionID = isDataEntry ? connection.DataEntry.CredentialConnectionID : connection.CredentialConnectionID;

            // Static IDs name built-in credential strategies rather than another entry; each maps
            // to a resolver that answers, and an unrecognised static ID leaves the resolver null
            // and the result false.
            if (Connection.IsStaticCredentialID(credentialConnectionID))
            {
                CredentialResolver resolver = null;

                switch (credentialConnectionID)
                {
                    case Connection.StaticLocalCredentialID:
                        // Local credentials use the resolver for the entry's own credential type,
                        // as a credential entry does.
                        resolver = CredentialTypeManager.GetResolver(engine, connection.Credentials);
                        break;
                    case Connection.StaticPersonalCredentialMyselfID:
                        resolver = new CredentialMyPersonalCredentialResolver(engine, connection.Credentials);
                        break;
                    case Connection.StaticPersonalCredentialChoiceID:
                        resolver = new CredentialPersonalCredentialResolver(engine, connection.Credentials);
                        break;
                    case Connection.StaticNoneCredentialID:
                        resolver = new CredentialNoneResolver(engine, connection.Credentials);
                        break;
                    case Connection.InheritedID:
                        resolver = new CredentialInheritedResolver(engine, connection.Credentials);
                        break;
                    case Connection.ParentCredentialID:
                        resolver = new CredentialParentResolver(engine, connection.Credentials);
                        break;
                    case Connection.StaticPersonalCredentialVariableID:
                        {
                            // Variable-based personal credentials are not handled for data
                            // entries, which never prompt through this path.
                            if (isDataEntry)
                            {
                                return false;
                            }

                            if (connection.CredentialConnectionID == Connection.StaticPersonalCredentialVariableID)
                            {
                                // Variables in the search string are expanded for this entry, then
                                // the private vault is searched for a Credential entry by that
                                // name.
                                string searchString = VariableManager.ReplaceVariables(engine, connection.CredentialPrivateVaultSearchString, connection);

                                PrivateSearchStringResult connFromSearchString = PrivateConnectionManager.FindConnectionIDByName(engine, new PrivateVaultSearchParameter()
                                {
                                    SearchString = searchString,
                                    ConnectionTypes = [ConnectionType.Credential],
                                });
                                // This method writes the found ID, or null when nothing matched,
                                // into PersonalConnectionID, so calling it changes the entry.
                                connection.PersonalConnectionID = connFromSearchString?.GetConnectionID();
                            }

                            // No match, whether null, empty or the empty-guid string, means the
                            // user must pick credentials, so it prompts.
                            if (connection.PersonalConnectionID == GuidExtensions.EmptyGuidString || string.IsNullOrEmpty(connection.PersonalConnectionID))
                            {
                                return true;
                            }

                            resolver = new CredentialPersonalCredentialResolver(engine, connection.Credentials);
                            break;
                        }
                    case Connection.StaticPAMCredentialID:
                        resolver = new CredentialPAMCredentialResolver(engine, connection.Credentials);
                        break;
                    case Connection.StaticMyPrivilegedAccountPrivilegedPasswordID:
                        resolver = new CredentialMyPrivilegedAccountResolver(engine, connection.Credentials);
                        break;
                    case Connection.StaticLinkedHostCredentialID:
                        resolver = new CredentialLinkedHostCredentialResolver(engine, connection.Credentials);
                        break;
                    default:
                        break;

                }

                // A null resolver answers false; otherwise the resolver decides for this
                // connection.
                return resolver != null && resolver.HasPromptForCredentials(connection);
            }

            // Any other ID names another entry; Item1 of the result is the engine that owns it and
            // is used for the recursive call.
            var result = engine.FindConnectionEx(credentialConnectionID, false);

            Connection credentialConnection = result.Item2;
            // A reference to an entry that cannot be found does not prompt.
            if (credentialConnection is null)
                return false;

            // A group whose credential reference points to itself answers true here instead of
            // recursing into itself.
            if (ConnectionDefinitionManager.IsGroupType(connection, false))
            {
                if(credentialConnection.ID.Equals(connection.ID))
                {
                    return true;
                }
            }

            // Follows the chain one hop: if entry A references credential entry B, this evaluates
            // B, which as a Credential entry is answered by its resolver.
            return GetHostHasPromptForCredentials(result.Item1, credentialConnection);
        }

        /// <summary>
        /// Get the Host OTP.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <returns>OTP Information</returns>
        public static OTPInfo GetHostOTP(ConnectionEngine engine, Connection connection)
        {
            // Null connection or null engine gives null; unlike most getters, the engine is not
            // asserted here.
            if (connection is null)
                return null;

            // Only the descriptor supplies OTP data; groups, data entries and credentials get no
            // special handling in this method.
            ConnectionTypeDescriptor descriptor = engine?.Descriptor.FindConnectionTypeDescriptor(connection);
            return descriptor?.GetHostOTP(connection);
        }

        /// <summary>
        /// Get the host password.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="resolveMode">Resolve mode</param>
        /// <returns>Host password</returns>        
        public static string GetHostPassword(ConnectionEngine engine, Connection connection, CredentialResolveMode resolveMode = CredentialResolveMode.Macro)
        {
            if (connection is null)
                return string.Empty;

            // Contacts have a password getter here, unlike the other host getters, and like groups
            // and data entries they need no engine.
            if (connection.ConnectionType == ConnectionType.Contact)
            {
                return ContactTypeManager.GetHostPassword(connection);
            }
            else if (connection.ConnectionType == ConnectionType.Group)
            {
                return GroupConnectionTypeManager.GetHostPassword(connection);
            }
            else if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                return DataEntryConnectionTypeManager.GetHostPassword(connection);
            }
            else if (connection.ConnectionType == ConnectionType.PamProvider)
            {
                // PAM providers use the engine exactly as passed, since the assertion happens only
                // inside the credential branch.
                return PamProviderTypeManager.GetHostPassword(engine, connection);
            }
            else if (connection.ConnectionType == ConnectionType.Credential)
            {
                CredentialResolver resolver = null;

                // Whether to resolve is derived from the mode; the engine is asserted only on this
                // branch.
                bool isResolving = CredentialTypeManager.IsResolving(resolveMode);
                EngineCurrencyManager.AssertNotNull(ref engine, true);

                if (isResolving)
                {
                    // In a resolving mode a resolver is always built and the later condition
                    // cannot also fire, because it requires isResolving to be false.
                    resolver = CredentialTypeManager.ResolveCredentials(engine, connection, null, new CredentialResolveParameters(connection) { Destination = CredentialRepositoryDestination.Unknown }, true, null);
                }

                // Without resolving, the entry is still resolved when its type supports password
                // history, is not BeyondTrust_PasswordSafe and does not prompt. Example: a
                // history-capable type with PromptForPassword false resolves; the same type with a
                // prompt returns an empty string.
                if (!isResolving && connection.Credentials.CredentialType != CredentialResolverConnectionType.BeyondTrust_PasswordSafe 
                    && CredentialTypeManager.SupportPasswordHistory(connection.Credentials.CredentialType) && connection.Credentials.PromptForPassword is false)
                {
                    resolver = CredentialTypeManager.ResolveCredentials(engine, connection, null, new CredentialResolveParameters(connection) { Destination = CredentialRepositoryDestination.Unknown });
                }

                // Null and empty passwords both collapse to an empty string.
                return !string.IsNullOrEmpty(resolver?.Password) ? resolver.Password : string.Empty;
            }
            else
            {
                ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
                // resolveMode reaches a descriptor only on this branch; the credential branch uses
                // it only to decide whether to resolve.
                return descriptor is null ? string.Empty : descriptor.GetHostPassword(connection, resolveMode);
            }
        }

        /// <summary>
        /// Get the host port.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <returns>Host port</returns>        
        public static int GetHostPort(ConnectionEngine engine, Connection connection)
        {
            // A null connection gives 0, while a connection with no descriptor gives -1 below, so
            // callers can tell the two apart.
            if (connection is null)
                return 0;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                // Data entries read the port from their payload without a descriptor lookup.
                return DataEntryConnectionTypeManager.GetHostPort(connection);
            }
            else
            {
                ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
                return descriptor?.GetHostPort(connection) ?? -1;
            }
        }

        /// <summary>
        /// Get the host URL.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <returns>Host URL</returns>        
        public static string GetHostUrl(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return string.Empty;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // URLs come only from descriptors; groups and data entries get no special handling
            // here.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
            return descriptor is null ? string.Empty : descriptor.GetHostUrl(connection);
        }

        /// <summary>
        /// Get the host URL main without action path.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <returns>Host URL</returns>        
        public static string GetHostUrlMain(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return string.Empty;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
            // Same lookup as GetHostUrl but asks the descriptor for the main URL without its
            // action path.
            return descriptor is null ? string.Empty : descriptor.GetHostUrlMain(connection);
        }

        /// <summary>
        /// Mirrors GetHostDomain but for user names. Unlike most getters, the engine is asserted
        /// before the connection is null-checked.
        /// </summary>
        public static string GetHostUserName(ConnectionEngine engine, Connection connection, bool resolving = true)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            if (connection is null)
                return string.Empty;

            if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                return DataEntryConnectionTypeManager.GetHostUserName(connection);
            }
            else if (connection.ConnectionType == ConnectionType.Group)
            {
                return GroupConnectionTypeManager.GetHostUserName(connection);
            }
            else if (connection.ConnectionType == ConnectionType.PamProvider)
            {
                return PamProviderTypeManager.GetHostUserName(engine, connection);
            }
            else if (connection.ConnectionType == ConnectionType.Credential)
            {
                CredentialResolver resolver = null;

                // When resolving, the resolver is always built and the None-type check below never
                // runs.
                if (resolving)
                {
                    resolver = CredentialTypeManager.ResolveCredentials(engine, connection, null, new CredentialResolveParameters(connection) { Destination = CredentialRepositoryDestination.Unknown });
                }

                // Without resolving, only the None type is considered: a prompting entry returns
                // its stored user name raw, otherwise it is resolved anyway; other types return an
                // empty string.
                if (!resolving && connection.Credentials.CredentialType == CredentialResolverConnectionType.None)
                {
                    if (connection.Credentials.PromptForPassword)
                    {
                        return connection.Credentials.UserName;
                    }
                    else
                    {
                        resolver = CredentialTypeManager.ResolveCredentials(engine, connection, null, new CredentialResolveParameters(connection) { Destination = CredentialRepositoryDestination.Unknown });
                    }
                }

                // Null and empty user names from the resolver both collapse to an empty string.
                return !string.IsNullOrEmpty(resolver?.UserName) ? resolver.UserName : string.Empty;
            }
            else
            {
                ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
                return descriptor is null ? string.Empty : descriptor.GetHostUserName(connection);
            }
        }

        /// <summary>
        /// Get the host with port.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <returns>Host with port</returns>        
        public static string GetHostWithPort(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return string.Empty;

            // The engine may be replaced through ref before the branches below use it.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Groups and data entries compose host and port through their own managers; all other
            // types ask the descriptor.
            if (connection.ConnectionType == ConnectionType.Group)
            {
                return GroupConnectionTypeManager.GetHostWithPort(connection);
            }
            else if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                return DataEntryConnectionTypeManager.GetHostWithPort(engine, connection);
            }
            else
            {
                ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
                return descriptor is null ? string.Empty : descriptor.GetHostWithPort(connection);
            }
        }

        /// <summary>
        /// Get the parameter string
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <returns>The parameter string</returns>        
        public static string GetParameterValue(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return string.Empty;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // No descriptor gives an empty string; a descriptor returning null passes null through
            // unchanged.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
            if (descriptor is null)
                return string.Empty;

            string parameter = descriptor.GetParameter(connection);
            // Surrounding whitespace is removed: "  /admin " becomes "/admin".
            if (!string.IsNullOrEmpty(parameter))
                parameter = parameter.Trim();

            return parameter;
        }

        /// <summary>
        /// Get the connection private key.
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="resolving"></param>
        /// <returns>Private key</returns>        
        public static DataPrivateKey GetPrivateKey(ConnectionEngine engine, Connection connection, bool resolving = true)
        {
            if (connection is null)
                return null;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Credential entries hold the key in their credential payload; all other types ask
            // their descriptor and get null when none matches.
            if (connection.ConnectionType == ConnectionType.Credential)
                return CredentialTypeManager.GetPrivateKey(connection);

            return engine.Descriptor.FindConnectionTypeDescriptor(connection)?.GetPrivateKey(connection);
        }

        /// <summary>
        /// Creates an unique ID for the connection type.
        /// </summary>
        /// <param name="connection">Connection to read connection type and sub type from.</param>
        /// <returns>ID</returns>
        public static string GetTypeID(Connection connection)
        {
            // A null connection gives an empty string, which cannot collide with an ID built from
            // a type name.
            if (connection is null)
            {
                return string.Empty;
            }

            return GetTypeID(connection.ConnectionType, connection.ConnectionSubType);
        }

        /// <summary>
        /// Creates an unique ID for the connection type.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>ID</returns>
        public static string GetTypeID(ConnectionType connectionType, string connectionSubType)
        {
            // The ID is the enum name, followed directly by the subtype with no separator when one
            // is set. Example: (RDP, null) gives "RDP" and (VNC, "UltraVNC") gives "VNCUltraVNC".
            if (string.IsNullOrEmpty(connectionSubType))
                return connectionType.ToString();
            return connectionType.ToString() + connectionSubType;
        }

        /// <summary>
        /// Get the connection type name.
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <returns>The type name</returns>
        public static string GetTypeName(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            // Uses GetDescriptor, so data entries, credentials and other special kinds are named
            // by their sub-type descriptor; a null connection yields a null descriptor and an
            // empty string.
            BaseConnectionTypeDescriptor descriptor = GetDescriptor(engine, connection);
            return descriptor is null ? string.Empty : descriptor.TypeName(connection);
        }

        /// <summary>
        /// Get the connection URL
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <returns>The URL</returns>        
        public static string GetUrl(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return string.Empty;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Data entries skip the descriptor lookup and return their stored main URL.
            if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                return connection.DataEntry.UrlMain; // Value has already been computed
            }
            else
            {
                ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
                // Other types ask the descriptor, and get an empty string when none matches.
                return descriptor is null ? string.Empty : descriptor.GetUrl(connection);
            }
        }

        /// <summary>
        /// Check if the platform OS is supported.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool IsPlatformSupported(ConnectionType connectionType, string connectionSubType)
        {
            return true;
        }

        /// <summary>
        /// EnableWebBrowserExtension set on the web connection overrides its stored mode and always
        /// yields PadlockIconMenu.
        /// </summary>
        public static WebBrowserExtensionMode GetWebBrowserExtensionMode(ConnectionEngine engine, WebConnection webConnection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (webConnection.EnableWebBrowserExtension)
            {
                return WebBrowserExtensionMode.PadlockIconMenu;
            }
            // Otherwise Default is replaced by the engine-wide default from WebBrowserManager, and
            // any explicit mode is returned as stored.
            return webConnection.WebBrowserExtensionMode == WebBrowserExtensionMode.Default
                ? WebBrowserManager.GetDefaultWebBrowserExtensionMode(engine)
                : webConnection.WebBrowserExtensionMode;
        } 
        
        /// <summary>
        /// For data entries the flag acts as a gate rather than an override: when it is off the
        /// result is Disabled whatever mode is stored.
        /// </summary>
        public static WebBrowserExtensionMode GetWebBrowserExtensionMode(ConnectionEngine engine, DataEntryConnection dataEntryConnection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (!dataEntryConnection.WebEnableWebBrowserExtension)
            {
                return WebBrowserExtensionMode.Disabled;
            }

            var mode = dataEntryConnection.WebBrowserExtensionMode;
            // With the flag on, Default again resolves to the engine-wide default and an explicit
            // mode passes through.
            return mode == WebBrowserExtensionMode.Default ? WebBrowserManager.GetDefaultWebBrowserExtensionMode(engine) : mode;
        }

        /// <summary>
        /// Prepare connection for custom open.
        /// </summary>
        /// <param name="connection">Connection</param>
        public static bool PrepareCustomOpen(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return false;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
            // A type with no descriptor reports true, so the custom open goes ahead without
            // preparation.
            return descriptor?.PrepareCustomOpen(connection) ?? true;
        }

        /// <summary>
        ///  Register an add-on
        /// </summary>
        public static AddOnConnectionTypeDescriptor RegisterAddOn(ISessionAddOn sessionAddOn, bool isAddOn)
        {
            // A null add-on or one with an empty AddOnID is rejected with null and nothing is
            // registered.
            if (sessionAddOn is null || sessionAddOn.AddOnID == Guid.Empty)
                return null;

            var descriptor = new AddOnConnectionTypeDescriptor(sessionAddOn);
            // The add-on flag is set before registration, so the descriptor is complete when it
            // enters the registry.
            descriptor.IsAddOn = isAddOn;

            // Each add-on gets a fresh connector, which AddDescriptor links to the descriptor;
            // both caches are cleared. There is no duplicate check, so registering the same add-on
            // twice appends a second descriptor.
            AddDescriptor(descriptor, new AddOnConnectionConnectorDescriptor());
            return descriptor;
        }
               
        /// <summary>
        /// Routes the write the same way GetConnectionString routes the read: credentials and
        /// groups through their managers, everything else through the descriptor.
        /// </summary>
        public static void SetConnectionString(ConnectionEngine engine, Connection connection, DataConnectionString connectionString)
        {
            if (connection is null)
                return;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (connection.ConnectionType == ConnectionType.Credential)
            {
                CredentialTypeManager.SetConnectionString(connection, connectionString);
            }
            else if (connection.ConnectionType == ConnectionType.Group)
            {
                GroupConnectionTypeManager.SetConnectionString(connection, connectionString);
            }
            else
            {
                // A type with no descriptor ignores the value silently.
                engine.Descriptor.FindConnectionTypeDescriptor(connection)?.SetConnectionString(connection, connectionString);
            }
        }

        /// <summary>
        /// Set the host.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="host">Host</param>        
        public static void SetHost(ConnectionEngine engine, Connection connection, string host)
        {
            // Groups are written without touching the engine; the engine is asserted only on the
            // other branch.
            if (connection.ConnectionType == ConnectionType.Group)
            {
                GroupConnectionTypeManager.SetHost(connection, host);
            }
            else
            {
                EngineCurrencyManager.AssertNotNull(ref engine, true);
                // A type with no descriptor leaves the connection unchanged.
                engine.Descriptor.FindConnectionTypeDescriptor(connection)?.SetHost(connection, host);
            }
        }

        /// <summary>
        /// Set the host Domain.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="domain">Host domain</param>        
        public static void SetHostDomain(ConnectionEngine engine, Connection connection, string domain)
        {
            if (connection.ConnectionType == ConnectionType.Group)
            {
                GroupConnectionTypeManager.SetHostDomain(connection, domain);
            }
            else
            {
                EngineCurrencyManager.AssertNotNull(ref engine, true);
                // This setter looks the descriptor up by type and subtype rather than through the
                // connection overload that the other setters use.
                engine.Descriptor.FindConnectionTypeDescriptor(connection.ConnectionType, connection.ConnectionSubType)?.SetHostDomain(connection, domain);
            }
        }

        /// <summary>
        /// Set the host full.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="host">Host</param>        
        public static void SetHostFull(ConnectionEngine engine, Connection connection, string host)
        {
            if (connection.ConnectionType == ConnectionType.Group)
            {
                // For groups the full host is written through SetHostWithPort, matching how
                // GetHostFull reads it.
                GroupConnectionTypeManager.SetHostWithPort(connection, host);
            }
            else
            {
                EngineCurrencyManager.AssertNotNull(ref engine, true);
                engine.Descriptor.FindConnectionTypeDescriptor(connection)?.SetHostFull(connection, host);
            }
        }

        /// <summary>
        /// Set the host OTP
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="otpInfo">OTP Info</param>        
        public static void SetHostOTP(ConnectionEngine engine, Connection connection, OTPInfo otpInfo)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            // OTP is written only through descriptors; a type with none ignores the value.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
            descriptor?.SetHostOTP(connection, otpInfo);
        }

        /// <summary>
        /// Set the host password.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="password">Password</param>        
        public static bool SetHostPassword(ConnectionEngine engine, Connection connection, SecureString password)
        {
            // The secure string is converted to a plain string and passed to the string overload,
            // so both overloads behave the same.
            return SetHostPassword(engine, connection, StringUtils.FromSecureString(password));
        }

        /// <summary>
        /// Set the host password.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="password">Host password</param>        
        public static bool SetHostPassword(ConnectionEngine engine, Connection connection, string password)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            // Groups and PAM providers write through their managers and return their result
            // directly.
            if (connection.ConnectionType == ConnectionType.Group)
            {
                return GroupConnectionTypeManager.SetHostPassword(connection, password);
            }
            else if (connection.ConnectionType == ConnectionType.PamProvider)
            {
                return PamProviderTypeManager.SetHostPassword(engine, connection, password);
            }
            else
            {
                ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
                // false when no descriptor matches; otherwise the descriptor's own result is
                // returned.
                return descriptor is not null && descriptor.SetHostPassword(connection, password);
            }
        }

        /// <summary>
        /// Set the host port.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="port">Port</param>        
        public static void SetHostPort(ConnectionEngine engine, Connection connection, int port)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            // Ports are written only through descriptors; data entries, which GetHostPort
            // special-cases, get no special handling here.
            engine.Descriptor.FindConnectionTypeDescriptor(connection)?.SetHostPort(connection, port);
        }

        /// <summary>
        /// Returns the host name after host-source resolution without changing the caller's entry.
        /// Without a host source it is the plain host; otherwise host preparation runs on the
        /// object returned by connection.Copy() and the host name is extracted from that object.
        /// </summary>
        public static string GetHostResolved(ConnectionEngine engine, Connection connection)
        {
            if (connection is null || engine is null)
            {
                return string.Empty;
            }

            // No host source means nothing to resolve, so the plain host lookup is used with
            // resolve set to false.
            if (connection.HostSourceMode == HostSourceMode.NoHostSource)
            {
                return GetHost(engine, connection, false);
            }

            var clone = connection.Copy();
            // Preparation writes into clone rather than connection, so the caller's entry keeps
            // its unresolved host data.
            HostTypeManager.PrepareHost(engine, clone, null, true, false);

            return ConnectionManager.ExtractHostName(engine, clone, false);
        }

        /// <summary>
        /// Set the host URL.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="url">URL</param>        
        public static void SetHostUrl(ConnectionEngine engine, Connection connection, string url)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            // URLs are written only through descriptors; a type with none ignores the value.
            engine.Descriptor.FindConnectionTypeDescriptor(connection)?.SetHostUrl(connection, url);
        }

        /// <summary>
        /// Set the host user name.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="userName">Username</param>        
        public static void SetHostUserName(ConnectionEngine engine, Connection connection, string userName)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Groups and PAM providers write through their managers; everything else through the
            // descriptor, silently skipped when none matches.
            if (connection.ConnectionType == ConnectionType.Group)
            {
                GroupConnectionTypeManager.SetHostUserName(connection, userName);
            }
            else if (connection.ConnectionType == ConnectionType.PamProvider)
            {
                PamProviderTypeManager.SetHostUserName(engine, connection, userName);
            }
            else
            {
                engine.Descriptor.FindConnectionTypeDescriptor(connection)?.SetHostUserName(connection, userName);
            }
        }

        /// <summary>
        /// Set the host with port.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="host">Host with port</param>        
        public static void SetHostWithPort(ConnectionEngine engine, Connection connection, string host)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            // Groups compose host and port in their manager; other types write through their
            // descriptor.
            if (connection.ConnectionType == ConnectionType.Group)
            {
                GroupConnectionTypeManager.SetHostWithPort(connection, host);
            }
            else
            {
                engine.Descriptor.FindConnectionTypeDescriptor(connection)?.SetHostWithPort(connection, host);
            }

        }

        /// <summary>
        /// Set the connection private key.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="connection">Connection</param>
        /// <param name="privateKey">Private Key</param>        
        public static void SetPrivateKey(ConnectionEngine engine, Connection connection, DataPrivateKey privateKey)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            if (connection is null)
                return;

            // Credential entries store the key in their credential payload; other types ask the
            // descriptor, skipped when none matches.
            if (connection.ConnectionType == ConnectionType.Credential)
            {
                CredentialTypeManager.SetPrivateKey(connection, privateKey);
            }
            else
            {
                engine.Descriptor.FindConnectionTypeDescriptor(connection)?.SetPrivateKey(connection, privateKey);
            }
        }

        /// <summary>
        /// Reads the descriptor's SupportAfterDisconnectEvent flag; an unmatched type answers
        /// false.
        /// </summary>
        public static bool SupportAfterDisconnectEvent(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportAfterDisconnectEvent;
        }

        /// <summary>
        /// Needs no engine: document entries, and credential entries of the Document credential
        /// type, accept an attached document.
        /// </summary>
        public static bool SupportAttachedDocument(Connection connection)
        {
            if (connection is null)
            {
                return false;
            }

            if (connection.ConnectionType == ConnectionType.Document)
            {
                return true;
            }

            // The ?. means a credential entry with no Credentials object answers false rather than
            // throwing.
            if (connection.ConnectionType == ConnectionType.Credential && connection.Credentials?.CredentialType == CredentialResolverConnectionType.Document)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if connection support batch edit.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportBatchEdit(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Batch editing needs a descriptor that sets SupportBatchEdit; an unmatched type
            // answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportBatchEdit;
        }

        /// <summary>
        /// Check if connection support connection string property for the edit.
        /// </summary>
        /// <param name="connection">Connection entry</param>
        /// <returns>True if supported</returns>
        public static bool SupportConnectionString(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return false;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Groups support a connection string only as Database groups, and credential entries
            // only as ConnectionString credentials; neither consults a descriptor.
            if (connection.ConnectionType == ConnectionType.Group)
                return connection.GroupDetails.GroupType == GroupConnectionType.Database;
            else if (connection.ConnectionType == ConnectionType.Credential)
                return connection.Credentials.CredentialType == CredentialResolverConnectionType.ConnectionString;

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
            // All other types depend on their descriptor's SupportConnectionString flag.
            return descriptor != null && descriptor.SupportConnectionString;
        }

        /// <summary>
        /// Check if connection support console property for the edit.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportConsole(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            // Console support comes from the descriptor's SupportConsole flag; an unmatched type
            // answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportConsole;
        }

        /// <summary>
        /// Check if connection support credential repository property for the edit.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportCredentialRepository(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportCredentialRepository; an unmatched type answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportCredentialRepository;
        }

        /// <summary>
        /// Check if connection support credentials login.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportCredentials(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportCredentials; an unmatched type answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportCredentials;
        }

        /// <summary>
        /// Check if connection support custom open.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportCustomOpen(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportCustomOpen, which pairs with PrepareCustomOpen; an unmatched type
            // answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportCustomOpen;
        }

        /// <summary>
        /// Check if connection support embedded property for the edit.
        /// </summary>
        /// <param name="connection">Connection entry</param>
        /// <returns>True if supported</returns>
        public static bool SupportEmbedded(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return false;

            // Documents decide per entry through their manager, since embedding depends on the
            // document itself.
            if (connection.ConnectionType == ConnectionType.Document)
                return DocumentTypeManager.SupportEmbedded(engine, connection);

            // Every other type is judged by type, subtype and SubMode through the overload below.
            return SupportEmbedded(engine, connection.ConnectionType, connection.ConnectionSubType, connection.SubMode);
        }

        /// <summary>
        /// Check if connection support embedded property for the edit.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <param name="subMode"></param>
        /// <returns>True if supported</returns>
        public static bool SupportEmbedded(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType, int subMode)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            // A positive subMode asks the descriptor about that specific mode; 0 or a negative
            // value uses the descriptor's general SupportEmbedded flag.
            if (subMode > 0)
            {
                return descriptor != null && descriptor.SupportEmbeddedInSubMode(subMode);
            }
            return descriptor != null && descriptor.SupportEmbedded;
        }

        /// <summary>
        /// Check if connection support external property for the edit.
        /// </summary>
        /// <param name="connection">Connection entry</param>
        /// <returns>True if supported</returns>
        public static bool SupportExternal(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return false;

            // Documents again decide per entry through their manager.
            if (connection.ConnectionType == ConnectionType.Document)
                return DocumentTypeManager.SupportExternal(engine, connection);

            return SupportExternal(engine, connection.ConnectionType, connection.ConnectionSubType, connection.SubMode);
        }

        /// <summary>
        /// Check if connection support external property for the edit.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <param name="subMode"></param>
        /// <returns>True if supported</returns>
        public static bool SupportExternal(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType, int subMode)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            // Same rule as SupportEmbedded: a positive subMode uses the per-mode check, otherwise
            // the general SupportExternal flag.
            if (subMode > 0)
            {
                return descriptor != null && descriptor.SupportExternalInSubMode(subMode);
            }
            return descriptor != null && descriptor.SupportExternal;
        }

        /// <summary>
        /// Check if connection support force logoff.
        /// </summary>
        /// <param name="connection">Connection entry</param>
        /// <returns>True if supported</returns>
        public static bool SupportForceLogOff(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return false;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
            // Force logoff needs both the descriptor's general SupportLogoff flag and its
            // per-connection check; either one false gives false.
            return descriptor != null && descriptor.SupportLogoff && descriptor.SupportForceLogOff(connection);
        }

        /// <summary>
        /// Reads the descriptor's SupportFullscreen flag; an unmatched type answers false.
        /// </summary>
        public static bool SupportFullScreen(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportFullscreen;
        }

        /// <summary>
        /// Check if connection support host repository property for the edit.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportHostRepository(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportHostRepository; an unmatched type answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportHostRepository;
        }

        /// <summary>
        /// Check if connection support keep opened on disconnect property for the edit.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportKeepTabOpenedOnDisconnect(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportKeepTabOpenedOnDisconnect; an unmatched type answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor is not null && descriptor.SupportKeepTabOpenedOnDisconnect;
        }

        /// <summary>
        /// Check if connection support linkable VPN property for the edit.
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="application"></param>
        /// <returns>True if supported</returns>
        public static bool SupportLinkableVPN(ConnectionEngine engine, Connection connection, VPNApplication? application = null)
        {
            if (connection is null)
                return false;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // The optional application is passed on to the descriptor, which decides per
            // connection; a null application leaves the choice to the descriptor.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
            return descriptor != null && descriptor.SupportLinkableVPN(connection, application);
        }

        /// <summary>
        /// Get connection log close embedded mode  
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>Connection log close mode</returns>
        public static ConnectionLogCloseMode SupportLogCloseEmbedded(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            // An unmatched type reports NoClosedLog instead of failing.
            if (descriptor is null)
                return ConnectionLogCloseMode.NoClosedLog;

            // A type that cannot be embedded has nothing to log on embedded close, whatever mode
            // its descriptor declares.
            if (!descriptor.SupportEmbedded)
                return ConnectionLogCloseMode.NoClosedLog;

            return descriptor.SupportLogCloseEmbedded;
        }

        /// <summary>
        /// Get connection log close external mode.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>Connection log close mode</returns>
        public static ConnectionLogCloseMode SupportLogCloseExternal(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            if (descriptor is null)
                return ConnectionLogCloseMode.NoClosedLog;

            // Same rule for external sessions: no external support means NoClosedLog.
            if (!descriptor.SupportExternal)
                return ConnectionLogCloseMode.NoClosedLog;

            return descriptor.SupportLogCloseExternal;
        }

        /// <summary>
        /// Type-level logoff flag; SupportForceLogOff adds a per-connection check on top of it.
        /// </summary>
        public static bool SupportLogOff(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportLogoff;
        }

        /// <summary>
        /// Check if connection support navigate to property for the edit.
        /// </summary>
        /// <param name="connection">Connection entry</param>
        /// <returns>True if supported</returns>
        public static bool SupportNavigateTo(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
                return false;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportNavigateTo through the connection overload of the lookup; an unmatched
            // connection answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connection);
            return descriptor != null && descriptor.SupportNavigateTo;
        }

        /// <summary>
        /// Check if connection support network scanner property for the edit.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportNetworkScan(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportNetworkScan; an unmatched type answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportNetworkScan;
        }

        /// <summary>
        /// Check if connection support no console property for the edit.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportNoConsole(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportNoConsole; an unmatched type answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportNoConsole;
        }

        /// <summary>
        /// Check if connection support no credential login property for the edit.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportNoCredentialLogon(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportNoCredentialLogon; an unmatched type answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportNoCredentialLogon;
        }

        /// <summary>
        /// Check if all connections support no credential login property for the edit.
        /// </summary>
        /// <param name="connections">Connections entry</param>
        /// <returns>True if supported</returns>
        public static bool SupportNoCredentialLogon(ConnectionEngine engine, Connection[] connections)
        {
            // A null array gives false, but an empty array passes the loop untouched and gives
            // true.
            if (connections is null)
                return false;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            foreach (Connection connection in connections)
            {
                // Every entry must support it: for three connections where only the second lacks
                // support, the loop stops at the second and returns false.
                if (!SupportNoCredentialLogon(engine, connection.ConnectionType, connection.ConnectionSubType))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Check if connection support open property for the edit.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportOpen(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportOpen; an unmatched type answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportOpen;
        }

        /// <summary>
        /// Check if connection support parent hypervisor host property.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportParentHypervisorHost(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportParentHypervisorHost; an unmatched type answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportParentHypervisorHost;
        }

        /// <summary>
        /// Check if connection support ping.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <param name="connection">Connection</param>
        /// <returns>True if supported</returns>
        public static bool SupportPing(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);

            // Unlike the other capability checks, an unmatched type answers true here, so pinging
            // is allowed unless a descriptor turns it off.
            return descriptor is null || descriptor.SupportPing;
        }

        /// <summary>
        /// Check if connection support pre connect.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportPreConnect(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            // Reads SupportPreConnect; an unmatched type answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportPreConnect;
        }

        /// <summary>
        /// Check if connection support reconnect embedded.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportReconnectEmbedded(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Reads SupportReconnectEmbedded; an unmatched type answers false.
            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            return descriptor != null && descriptor.SupportReconnectEmbedded;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true either when the entry is not the
        /// default PAM PowerShell settings entry and is none of the root, group, PAM, PAM provider
        /// or PAM script configuration kinds, or when the data source's PAM layer supports advanced
        /// PowerShell settings. For example, a group entry answers true only through that data
        /// source flag.
        /// </summary>
        public static bool SupportsAdvancedPowershellSettings(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            return !(connection.ID == HubPamSubDataSource.DefaultPAMPowerShellSettingsId) &&
                   !ConnectionDefinitionManager.IsRootType(connection, false) &&
                   !ConnectionDefinitionManager.IsGroupType(connection, false) &&
                   !ConnectionDefinitionManager.IsPamType(connection, false) &&
                   !ConnectionDefinitionManager.IsPamProviderType(connection, false) &&
                   !ConnectionDefinitionManager.IsPamScriptConfigurationType(connection, false) || engine.DataSource.Pam.IsAdvancedPowerShellSettingsSupported;
        }

        /// <summary>
        /// Check if connection receive connection option for secure gateway. 
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="isExternal">Is the connection external</param>
        /// <returns>True if supported</returns>
        public static bool SupportSecureGatewayUsage(ConnectionType connectionType, bool isExternal)
        {
            // Pure type switch with no engine or descriptor; isExternal matters only for the
            // middle group of types.
            switch (connectionType)
            {
                case ConnectionType.Group:
                case ConnectionType.WebBrowser:
                case ConnectionType.RDP:
                case ConnectionType.VNC:
                    // Groups, web browsers, RDP and VNC use the gateway both embedded and
                    // external.
                    return true;
                case ConnectionType.SSH:
                case ConnectionType.ICA:
                case ConnectionType.AppleRemoteDesktop:
                case ConnectionType.Telnet:
                case ConnectionType.PowerShell:
                    // SSH, ICA, Apple Remote Desktop, Telnet and PowerShell use it only when not
                    // opened externally; every unlisted type gets false.
                    return !isExternal;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check if session recording is supported on the connection.
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="connectionSubType">Connection sub type</param>
        /// <returns>True if supported</returns>
        public static bool SupportSessionRecording(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);

            // The UltraVNC subtype is refused before the descriptor flag is read; the comparison
            // is exact and case-sensitive, so "ultravnc" would not match.
            if (connectionType == ConnectionType.VNC && connectionSubType == "UltraVNC")
                return false;

            // Every other type depends on its descriptor's SupportSessionRecording flag.
            return descriptor != null && descriptor.SupportSessionRecording;
        }

        /// <summary>
        /// Check if user settings on connection
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="connectionSubType"></param>
        /// <returns></returns>
        public static bool SupportUserSettings(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType)
        {
            // Data entries and groups always support user settings, answered before the engine is
            // asserted.
            if (connectionType == ConnectionType.DataEntry)
                return true;

            if (connectionType == ConnectionType.Group)
                return true;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            ConnectionTypeDescriptor descriptor = engine.Descriptor.FindConnectionTypeDescriptor(connectionType, connectionSubType);
            // Other types support user settings exactly when their descriptor supports connection
            // overrides, the same flag CreateConnectionOverride reads.
            return descriptor != null && descriptor.SupportConnectionOverrides;
        }

        /// <summary>
        /// Gives an engine its own descriptor instance: a ConnectionTypeCoreDescriptor is replaced
        /// by NewInstance() and loaded with the engine, so the statically registered model is not
        /// bound to any engine. Any other descriptor is returned as is, the same object for every
        /// engine.
        /// </summary>
        internal static ConnectionTypeDescriptor ApplyEngine(ConnectionEngine engine, ConnectionTypeDescriptor descriptor)
        {
            if (descriptor is not ConnectionTypeCoreDescriptor)
                return descriptor;

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // The instance created here is the one loaded with the engine and returned.
            descriptor = (ConnectionTypeCoreDescriptor)descriptor.NewInstance();
            
            ((ConnectionTypeCoreDescriptor)descriptor).LoadEngine(engine);
            
            return descriptor;
        }

        /// <summary>
        /// Load all connections type
        /// </summary>
        private static void Load()
        {
            #region RDP Connection

            // RDP is registered first and its instance also kept in a field; registration order
            // matters because the model lookups return the first matching descriptor of a type.
            rdpConnectionTypeDescriptor = new RDPConnectionTypeDescriptor();
            AddDescriptor(rdpConnectionTypeDescriptor, new RDPConnectionConnectorDescriptor());

            #endregion


            #region VNC
            AddDescriptor(new VNCConnectionTypeDescriptor(), new VNCConnectionConnectorDescriptor());
            #endregion

            #region Apple Remote Desktop Connection
            AddDescriptor(new AppleRemoteDesktopConnectionTypeDescriptor(), new AppleRemoteDesktopConnectionConnectorDescriptor());
            #endregion

            #region Bomgar Admin
            AddDescriptor(new BeyondTrustAdminSessionConnectionTypeDescriptor(), new BeyondTrustAdminSessionConnectionConnectorDescriptor());
            #endregion

            #region Bomgar PasswordSafe
            AddDescriptor(new BeyondTrustPasswordSafeConnectionTypeDescriptor(), new BeyondTrustPasswordSafeConnectionConnectorDescriptor());
            #endregion

            #region Bomgar Console
            AddDescriptor(new BeyondTrustPasswordSafeConsoleConnectionTypeDescriptor(), new BeyondTrustPasswordSafeConsoleConnectionConnectorDescriptor());
            #endregion

            #region BuiltIn
            AddDescriptor(new CommandLineConnectionTypeDescriptor(), new CommandLineConnectionConnectorDescriptor());
            #endregion

            #region Cyber-Ark Dasboard
            AddDescriptor(new CyberArkDashboardConnectionTypeDescriptor(), new CyberArkDashboardConnectionConnectorDescriptor());
            #endregion

            #region Cyber-Ark PSM
            AddDescriptor(new CyberArkPSMConnectionTypeDescriptor(), new CyberArkPSMConnectionConnectorDescriptor());
            #endregion

            #region Cyber-Ark PSM Proxy
            AddDescriptor(new CyberArkPSMProxyConnectionTypeDescriptor(), new CyberArkPSMProxyConnectionConnectorDescriptor());
            #endregion

            #region Cyber-Ark Jump
            AddDescriptor(new CyberArkJumpConnectionTypeDescriptor(), new CyberArkJumpConnectionConnectorDescriptor());
            #endregion

            #region DVLS PAM Dashboard
            AddDescriptor(new DVLSPamDashboardConnectionTypeDescriptor(), new DVLSPamDashboardConnectionConnectorDescriptor());
            #endregion

            #region WebBrowser
            AddDescriptor(new WebBrowserConnectionTypeDescriptor(), new WebBrowserConnectionConnectorDescriptor());
            #endregion

            #region TeamViewer Connection
            AddDescriptor(new TeamViewerConnectionTypeDescriptor(), new TeamViewerConnectionConnectorDescriptor());
            #endregion

            #region LogMeIn Connection
            AddDescriptor(new LogMeInConnectionTypeDescriptor(), new LogMeInConnectionConnectorDescriptor());
            #endregion   

            #region CitrixWeb Connection
            AddDescriptor(new CitrixWebConnectionTypeDescriptor(), new CitrixWebConnectionConnectorDescriptor());
            #endregion

            #region Putty Connection
            AddDescriptor(new PuttyConnectionTypeDescriptor(), new PuttyConnectionConnectorDescriptor());
            #endregion

            #region FTP
            AddDescriptor(new FtpConnectionTypeDescriptor(), new FtpConnectionConnectorDescriptor());
            #endregion

            #region Citrix Connection
            AddDescriptor(new CitrixConnectionTypeDescriptor(), new CitrixConnectionConnectorDescriptor());
            #endregion

            #region Virtual PC Connection
            AddDescriptor(new VirtualPCConnectionTypeDescriptor(), new VirtualPCConnectionConnectorDescriptor());
            #endregion

            #region Windows Virtual PC Connection
            AddDescriptor(new WindowsVirtualPCConnectionTypeDescriptor(), new WindowsVirtualPCConnectionConnectorDescriptor());
            #endregion

            #region VMware Connection
            AddDescriptor(new VMwareConnectionTypeDescriptor(), new VMwareConnectionConnectorDescriptor());
            #endregion

            #region MS SQL Connection
            AddDescriptor(new MsSQLServerConsoleConnectionTypeDescriptor(), new MsSQLServerConsoleConnectionConnectorDescriptor());
            #endregion

            #region HyperV Console Connection
            AddDescriptor(new HyperVConsoleConnectionTypeDescriptor(), new HyperVConsoleConnectionConnectorDescriptor());
            #endregion

            #region Xen Server Console Connection
            AddDescriptor(new XenServerConsoleConnectionTypeDescriptor(), new XenServerConsoleConnectionConnectorDescriptor());
            #endregion

            #region VMWare Console Connection
            AddDescriptor(new VMwareConsoleConnectionTypeDescriptor(), new VMwareConsoleConnectionConnectorDescriptor());
            #endregion

            #region Host Connection
            AddDescriptor(new HostConnectionTypeDescriptor(), new HostConnectionConnectorDescriptor());
            #endregion

            #region Gateway Connection
            AddDescriptor(new GatewayConnectionTypeDescriptor(), new GatewayConnectionConnectorDescriptor());
            #endregion

            #region XWindow
            AddDescriptor(new XWindowConnectionTypeDescriptor(), new XWindowConnectionConnectorDescriptor());
            #endregion

            #region DamewareConnection
            AddDescriptor(new DamewareConnectionTypeDescriptor(), new DamewareConnectionConnectorDescriptor());
            #endregion

            #region RadminConnection
            AddDescriptor(new RadminConnectionTypeDescriptor(), new RadminConnectionConnectorDescriptor());
            #endregion

            #region PCAnywhere
            AddDescriptor(new PCAnywhereConnectionTypeDescriptor(), new PCAnywhereConnectionConnectorDescriptor());
            #endregion

            #region RemoteAssistance
            // Remote Assistance is paired with DeprecatedConnectionConnectorDescriptor rather than
            // a connector of its own.
            AddDescriptor(new RemoteAssistanceConnectionTypeDescriptor(), new DeprecatedConnectionConnectorDescriptor());
            #endregion

            #region VPN
            AddDescriptor(new VPNConnectionTypeDescriptor(), new VPNConnectionConnectorDescriptor());
            #endregion

            #region VirtualBox
            AddDescriptor(new VirtualBoxConnectionTypeDescriptor(), new VirtualBoxConnectionConnectorDescriptor());
            #endregion

            #region Group
            AddDescriptor(new GroupTypeDescriptor(), new GroupConnectorDescriptor());
            #endregion

            #region Root
            AddDescriptor(new RootTypeDescriptor(), new RootConnectorDescriptor());
            #endregion

            #region Credentials
            AddDescriptor(new CredentialTypeDescriptor(), new CredentialConnectorDescriptor());
            #endregion

            #region Documents
            AddDescriptor(new ConnectionDocumentTypeDescriptor(), new ConnectionDocumentConnectorDescriptor());
            #endregion

            #region Contacts
            AddDescriptor(new ContactDescriptor(), new ContactConnectorDescriptor());
            #endregion

            #region Data Entry
            AddDescriptor(new DataEntryDescriptor(), new DataEntryConnectorDescriptor());
            #endregion

            #region HP RGS
            AddDescriptor(new HpRGSConnectionTypeDescriptor(), new HpRGSConnectionConnectorDescriptor());
            #endregion

            #region Drop Box Explorer
            AddDescriptor(new DropBoxExplorerConnectionTypeDescriptor(), new DropBoxExplorerConnectionConnectorDescriptor());
            #endregion

            #region S3 Storage
            AddDescriptor(new S3ConnectionTypeDescriptor(), new S3ConnectionConnectorDescriptor());
            #endregion

            #region Data Report
            AddDescriptor(new DataReportConnectionTypeDescriptor(), new DataReportConnectionConnectorDescriptor());
            #endregion

            #region Builtin Database
            AddDescriptor(new DatabaseConnectionTypeDescriptor(), new DatabaseConnectionConnectorDescriptor());
            #endregion

            #region Inventory Report
            AddDescriptor(new InventoryReportConnectionTypeDescriptor(), new InventoryReportConnectionConnectorDescriptor());
            #endregion

            #region iTerm Session
            AddDescriptor(new ITermConnectionTypeDescriptor(), new ITermConnectionConnectorDescriptor());
            #endregion

            #region JumpDesktop Connection
            AddDescriptor(new JumpDesktopConnectionTypeDescriptor(), new JumpDesktopConnectionConnectorDescriptor());
            #endregion

            #region PowerShell console
            AddDescriptor(new PowerShellConnectionTypeDescriptor(), new PowerShellConnectionConnectorDescriptor());
            #endregion

            #region Microsoft Entra ID
            AddDescriptor(new EntraIDConsoleConnectionTypeDescriptor(), new EntraIDConsoleConnectionConnectorDescriptor());
            #endregion

            #region Google Workspace
            AddDescriptor(new GoogleWorkspaceConnectionTypeDescriptor(), new GoogleWorkspaceConnectionConnectorDescriptor());
            #endregion

            #region Intel AMT
            AddDescriptor(new IntelAMTConnectionTypeDescriptor(), new IntelAMTConnectionConnectorDescriptor());
            #endregion

            #region Azure Connection
            AddDescriptor(new AzureConnectionTypeDescriptor(), new AzureConnectionConnectorDescriptor());
            #endregion

            #region ScreenConnect Connection
            AddDescriptor(new ScreenConnectConnectionTypeDescriptor(), new ScreenConnectConnectionConnectorDescriptor());
            #endregion

            #region AzureTableStorageConnection
            AddDescriptor(new AzureTableStorageConnectionTypeDescriptor(), new AzureTableStorageConnectionConnectorDescriptor());
            #endregion

            #region AWS Console
            AddDescriptor(new AwsConsoleConnectionTypeDescriptor(), new AwsConsoleConnectionConnectorDescriptor());
            #endregion

            #region One Drive Explorer
            AddDescriptor(new OneDriveExplorerConnectionTypeDescriptor(), new OneDriveExplorerConnectionConnectorDescriptor());
            #endregion

            #region SNMP Report
            AddDescriptor(new SNMPReportConnectionTypeDescriptor(), new SNMPReportConnectionConnectorDescriptor());
            #endregion

            #region Signal
            AddDescriptor(new SessionToolDescriptor(), new SessionToolConnectorDescriptor());
            #endregion

            #region Active Directory
            AddDescriptor(new ActiveDirectoryConsoleConnectionTypeDescriptor(), new ActiveDirectoryConsoleConnectionConnectorDescriptor());
            #endregion

            #region Connection Sync
            AddDescriptor(new ConnectionSyncTypeDescriptor(), new ConnectionSyncConnectorDescriptor());
            #endregion

            #region PlayList
            AddDescriptor(new PlayListConnectionTypeDescriptor(), new PlayListConnectionConnectorDescriptor());
            #endregion

            #region Windows Terminal
            AddDescriptor(new TerminalConsoleConnectionTypeDescriptor(), new TerminalConsoleConnectionConnectorDescriptor());
            #endregion

            #region Spiceworks
            AddDescriptor(new SpiceworksConnectionTypeDescriptor(), new SpiceworksConnectionConnectorDescriptor());
            #endregion

            #region Shortcut
            AddDescriptor(new ShortcutConnectionTypeDescriptor(), new ShortcutConnectionConnectorDescriptor());
            #endregion

            #region Splunk
            AddDescriptor(new SplunkConnectionTypeDescriptor(), new SplunkConnectionConnectorDescriptor());
            #endregion

            #region Native SSH Tunneling
            AddDescriptor(new NativePortForwardConnectionTypeDescriptor(), new NativePortForwardConnectionConnectorDescriptor());
            #endregion

            #region Native SSH Tunnel (deprecated)
            AddDescriptor(new NativeSshTunnelConnectionTypeDescriptor(), new NativeSshTunnelConnectionConnectorDescriptor());
            #endregion

            #region Native SSH Shell
            AddDescriptor(new NativeSshShellConnectionTypeDescriptor(), new NativeSshShellConnectionConnectorDescriptor());
            #endregion

            #region Native Telnet
            AddDescriptor(new NativeTelnetConnectionTypeDescriptor(), new NativeTelnetConnectionConnectorDescriptor());
            #endregion

            #region Native SSH Key Dashboard
            AddDescriptor(new NativeSshKeyDashboardConnectionTypeDescriptor(), new NativeSshKeyDashboardConnectionConnectorDescriptor());
            #endregion

            #region Native Serial
            AddDescriptor(new NativeSerialConnectionTypeDescriptor(), new NativeSerialConnectionConnectorDescriptor());
            #endregion

            #region Native FTP
            AddDescriptor(new NativeFtpConnectionTypeDescriptor(), new NativeFtpConnectionConnectorDescriptor());
            #endregion

            #region Native TFTP
            AddDescriptor(new NativeTftpConnectionTypeDescriptor(), new NativeTftpConnectionConnectorDescriptor());
            #endregion

            #region Native SCP
            AddDescriptor(new NativeScpConnectionTypeDescriptor(), new NativeScpConnectionConnectorDescriptor());
            #endregion

            #region Native SFTP
            AddDescriptor(new NativeSftpConnectionTypeDescriptor(), new NativeSftpConnectionConnectorDescriptor());
            #endregion

            #region Native DataSource
            AddDescriptor(new DataSourceConnectionTypeDescriptor(), new DataSourceConnectionConnectorDescriptor());
            #endregion

            #region iDRAC
            AddDescriptor(new IDracConnectionTypeDescriptor(), new IDracConnectionConnectorDescriptor());
            #endregion

            #region iLO
            AddDescriptor(new ILOConnectionTypeDescriptor(), new ILOConnectionConnectorDescriptor());
            #endregion

            #region WebDav
            AddDescriptor(new WebDavConnectionTypeDescriptor(), new WebDavConnectionConnectorDescriptor());
            #endregion

            #region Secure Gateway Tunnel
            AddDescriptor(new ProxyTunnelConnectionTypeDescriptor(), new ProxyTunnelConnectionConnectorDescriptor());
            #endregion

            #region Go to Assist
            AddDescriptor(new GoToAssistConnectionTypeDescriptor(), new GoToAssistConnectionConnectorDescriptor());
            #endregion

            #region Google Drive
            AddDescriptor(new GoogleDriveConnectionTypeDescriptor(), new GoogleDriveConnectionConnectorDescriptor());
            #endregion

            #region Smart Folder
            AddDescriptor(new SmartFolderConnectionTypeDescriptor(), new SmartFolderConnectionConnectorDescriptor());
            #endregion

            #region Repository
            AddDescriptor(new RepositoryConnectionTypeDescriptor(), new RepositoryConnectionConnectorDescriptor());
            #endregion

            #region Azure Blob Storage
            AddDescriptor(new AzureBlobStorageConnectionTypeDescriptor(), new AzureBlobStorageConnectionConnectorDescriptor());
            #endregion

            #region File Explorer
            AddDescriptor(new FileExplorerConnectionTypeDescriptor(), new FileExplorerConnectionConnectorDescriptor());
            #endregion

            #region VMRC
            AddDescriptor(new VMwareVmrcConnectionTypeDescriptor(), new VMwareVmrcConnectionConnectorDescriptor());
            #endregion

            #region RD Gateway Console
            AddDescriptor(new RDGatewayConsoleConnectionTypeDescriptor(), new RDGatewayConsoleConnectionConnectorDescriptor());
            #endregion

            #region PAM
            AddDescriptor(new PamConnectionTypeDescriptor(), new PamConnectionConnectorDescriptor());
            #endregion

            #region SMB
            AddDescriptor(new SMBConnectionTypeDescriptor(), new SMBConnectionConnectorDescriptor());
            #endregion

            #region Native Tunnel
            AddDescriptor(new DaldevelGatewayTunnelConnectionTypeDescriptor(), new DaldevelGatewayTunnelConnectionConnectorDescriptor());
            #endregion

            #region Template Group
            // The template group is registered without a connector, so it is in Descriptors but
            // GetConnectionConnectorDescriptorModel never returns a connector for it.
            AddDescriptor(new TemplateGroupConnectionTypeDescriptor(), null);
            #endregion

            #region Script Dashboard
            AddDescriptor(new ScriptDashboardConnectionTypeDescriptor(), new ScriptDashboardConnectionConnectorDescriptor());
            #endregion

            #region Splashtop Dashboard
            AddDescriptor(new SplashtopDashboardConnectionTypeDescriptor(), new SplashtopDashboardConnectionConnectorDescriptor());
            #endregion

            #region Native TN5250
            AddDescriptor(new TN5250ConnectionTypeDescriptor(), new TN5250ConnectionConnectorDescriptor());
            #endregion

            // Add-ons are loaded after every built-in type, so any add-on descriptor comes after
            // them in the registry.
            AddOnManager.Load();
        }
 
    }
}
