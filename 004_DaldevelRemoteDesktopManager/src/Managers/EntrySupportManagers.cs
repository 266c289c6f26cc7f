using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Replaces the $NAME$-style variables of an entry in a text.
    /// </summary>
    public static class VariableManager
    {
        private static readonly Regex variablePattern = new Regex(@"\$([A-Z_]+)\$", RegexOptions.Compiled);

        public static string ReplaceVariables(ConnectionEngine engine, string text, Connection connection, int depth, bool includePassword, bool escape)
        {
            return ReplaceVariables(engine, text, connection, depth, includePassword);
        }

        /// <summary>
        /// The environment variables of a text (%NAME% or $NAME), as the shell would expand them.
        /// </summary>
        public static string ExpandVariables(ConnectionEngine engine, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            text = Environment.ExpandEnvironmentVariables(text);
            return Regex.Replace(text, @"\$([A-Za-z_][A-Za-z0-9_]*)", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
        }

        public static string ReplaceVariables(ConnectionEngine engine, string text, Connection connection, int depth = 0, bool includePassword = false)
        {
            if (string.IsNullOrEmpty(text) || connection is null || !text.Contains('$') || depth > 5)
            {
                return text;
            }

            return variablePattern.Replace(text, match =>
            {
                if (includePassword && match.Groups[1].Value == "PASSWORD")
                {
                    return Kernel.ActionService.ResolveSensitiveOrPassword(engine, ConnectionManager.ExtractPassword(engine, connection, CredentialResolveMode.UseDefaultRule));
                }
                string value = match.Groups[1].Value switch
                {
                    "NAME" => connection.Name,
                    "GROUP" => connection.GroupMain,
                    "HOST" => ConnectionTypeManager.GetHost(engine, connection),
                    "PORT" => ConnectionTypeManager.GetHostPort(engine, connection).ToString(CultureInfo.InvariantCulture),
                    "USERNAME" => ConnectionTypeManager.GetHostUserName(engine, connection, false),
                    "DOMAIN" => ConnectionTypeManager.GetHostDomain(engine, connection, false),
                    "DATASOURCE_NAME" => engine?.DataSource?.Name,
                    _ => null
                };
                return value is null ? match.Value : ReplaceVariables(engine, value, connection, depth + 1, includePassword);
            });
        }

        /// <summary>
        /// A copy of the entry with the variables of its host and name replaced, and those of its private key settings.
        /// </summary>
        public static Connection ApplyVariables(ConnectionEngine engine, bool resolveSensitive, bool includePassword, Connection connection, bool silent = false, bool resolvePrivateKey = false)
        {
            Connection copy = connection.Clone(true, true);
            copy.Url = ReplaceVariables(engine, copy.Url, connection, 0, includePassword);
            copy.Name = ReplaceVariables(engine, copy.Name, connection, 0, includePassword);
            if (resolvePrivateKey)
            {
                if (copy.Credentials?.PrivateKey is DataPrivateKey privateKey)
                {
                    privateKey.PrivateKeyFileName = ExpandVariables(engine, ReplaceVariables(engine, privateKey.PrivateKeyFileName, copy, 0, includePassword));
                }
                if (copy.Terminal != null)
                {
                    copy.Terminal.PrivateKeyPath = ExpandVariables(engine, ReplaceVariables(engine, copy.Terminal.PrivateKeyPath, copy, 0, includePassword));
                }
            }
            return copy;
        }
    }

    /// <summary>
    /// Hosts taken from another source than the entry (a variable or a macro): worked out from the entry's variables.
    /// </summary>
    public static class HostTypeManager
    {
        public static (string Host, int Port) GetHost(ConnectionEngine engine, Connection connection, bool resolve)
        {
            ConnectionTypeDescriptor descriptor = engine?.Descriptor.FindConnectionTypeDescriptor(connection);
            string host = descriptor?.GetHost(connection) ?? string.Empty;
            if (resolve)
            {
                host = VariableManager.ReplaceVariables(engine, host, connection);
            }
            return (host, descriptor?.GetHostPort(connection) ?? 0);
        }

        public static void PrepareHost(ConnectionEngine engine, Connection connection, OpenConnectionParameter parameters, bool resolve, bool prompt)
        {
            ConnectionTypeDescriptor descriptor = engine?.Descriptor.FindConnectionTypeDescriptor(connection);
            if (descriptor is null)
            {
                return;
            }
            descriptor.SetHost(connection, GetHost(engine, connection, resolve).Host);
            connection.HostSourceMode = HostSourceMode.NoHostSource;
        }
    }

    public static class OtpHelper
    {
        public static int FromOTPCodeSize(OTPCodeSize codeSize) => codeSize switch
        {
            OTPCodeSize.Seven => 7,
            OTPCodeSize.Eight => 8,
            _ => 6
        };

        public static string FromOTPHashAlgorithm(OTPHashAlgorithm algorithm) => algorithm.ToString().ToUpperInvariant();

        public static OTPInfo GetOTPInfo(ConnectionEngine engine, Connection connection, Connection owner, out bool isResolved, CredentialResolveParameters parameters, bool prompt)
        {
            OTPInfo info = engine?.Descriptor.FindConnectionTypeDescriptor(connection)?.GetHostOTP(connection);
            isResolved = info != null;
            return info;
        }
    }

    public class PrivateVaultSearchParameter
    {
        public string SearchString { get; set; }

        public ConnectionType[] ConnectionTypes { get; set; }
    }

    public class PrivateSearchStringResult
    {
        public PrivateSearchStringResult(Connection connection)
        {
            Connection = connection;
        }

        public Connection Connection { get; }

        public string GetConnectionID() => Connection?.IDString;
    }

    /// <summary>
    /// The user vault. This program keeps no user vault apart from the data source: searches look in the current engine.
    /// </summary>
    public static class PrivateConnectionManager
    {
        public static bool IsCurrent => false;

        public static PrivateSearchStringResult FindConnectionIDByName(ConnectionEngine engine, PrivateVaultSearchParameter parameter)
        {
            if (engine is null || string.IsNullOrEmpty(parameter?.SearchString))
            {
                return null;
            }
            Connection found = engine.Connections.FirstOrDefault(c => (parameter.ConnectionTypes.IsNullOrEmpty() || parameter.ConnectionTypes.Contains(c.ConnectionType))
                && string.Equals(c.Name, parameter.SearchString, StringComparison.OrdinalIgnoreCase));
            return found is null ? null : new PrivateSearchStringResult(found);
        }
    }

    public static class GlobalConnectionManager
    {
        public static bool IsCurrent => EngineCurrencyManager.CurrentEngine.IsGlobal;
    }

    public static class LocalizationManager
    {
        public static CultureInfo TreeViewCultureInfo => CultureInfo.CurrentUICulture;
    }

    public static class WebBrowserManager
    {
        public static WebBrowserExtensionMode GetDefaultWebBrowserExtensionMode(ConnectionEngine engine) => WebBrowserExtensionMode.PadlockIconMenu;
    }

    /// <summary>
    /// Registers the add-ons that the program holds itself and loads the ones that the options name. Those are assemblies
    /// of the maker that can't be had here: none is found.
    /// </summary>
    public class AddOnInfo
    {
        public string SvgName { get; set; }

        public ImagePaletteType ImagePaletteType { get; set; }
    }

    public static class AddOnManager
    {
        /// <summary>
        /// The add-on of an id among those installed: none can be had on this machine (see Load).
        /// </summary>
        public static AddOnInfo GetAddOnInfo(Guid addOnID) => null;

        public static void Load()
        {
            foreach (Type type in typeof(AddOnManager).Assembly.GetTypes().Where(type => !type.IsAbstract && typeof(BaseSessionAddOnOptional).IsAssignableFrom(type)))
            {
                ConnectionTypeManager.RegisterAddOn((ISessionAddOn)Activator.CreateInstance(type), false);
            }
            string[] installed = OptionManager.OptionsLoaded ? OptionManager.Options.InstalledAddOns : null;
            foreach (string addOn in installed ?? Array.Empty<string>())
            {
                LogManager.LogInfo($"The add-on {addOn} is not available on this machine.");
            }
        }
    }

    public static class SupportService
    {
        public static bool IsSupported(ConnectionTypeDescriptor descriptor)
        {
            return descriptor != null && !descriptor.IsDeprecated && ConnectionTypeManager.IsPlatformSupported(descriptor.ConnectionType, descriptor.ConnectionSubType);
        }
    }

    public interface IBaseEmbeddedView
    {
        bool IsRDP { get; }

        bool Connected { get; }
    }

    /// <summary>
    /// The sessions open inside the main window. No window is drawn here, so no session is embedded.
    /// </summary>
    public static class EmbeddedViewService
    {
        public static IBaseEmbeddedView GetEmbeddedView(Connection connection) => null;
    }

    public class VaultContentType
    {
        public bool ContactTypeEnabled { get; set; } = true;

        public bool CredentialTypeEnabled { get; set; } = true;

        public bool DocumentTypeEnabled { get; set; } = true;

        public bool InformationTypeEnabled { get; set; } = true;

        public bool MacroScriptToolTypeEnabled { get; set; } = true;

        public bool SessionTypeEnabled { get; set; } = true;

        public bool VPNTypeEnabled { get; set; } = true;

        public bool IsSupportedType(ConnectionType connectionType) => connectionType switch
        {
            ConnectionType.Contact => ContactTypeEnabled,
            ConnectionType.Credential => CredentialTypeEnabled,
            ConnectionType.Document => DocumentTypeEnabled,
            ConnectionType.DataEntry => InformationTypeEnabled,
            ConnectionType.SessionTool => MacroScriptToolTypeEnabled,
            ConnectionType.VPN => VPNTypeEnabled,
            _ => SessionTypeEnabled
        };
    }

    /// <summary>
    /// What a vault may hold: the user vault holds no session tools nor VPNs, the others hold everything.
    /// </summary>
    public static class VaultContentTypeManager
    {
        public static VaultMode GetVaultContentType(ConnectionEngine engine) => engine?.VaultMode ?? VaultMode.Normal;

        public static VaultContentType Find(VaultMode vaultMode) => vaultMode == VaultMode.User
            ? new VaultContentType { MacroScriptToolTypeEnabled = false, VPNTypeEnabled = false }
            : new VaultContentType();
    }

    public class UsageProfileSettings : VaultContentType
    {
        public bool CredentialManagementTypeEnabled { get; set; } = true;

        public bool FolderTypeEnabled { get; set; } = true;
    }

    /// <summary>
    /// The usage profile that the data source settings choose; all entry kinds are enabled unless the settings exclude them.
    /// </summary>
    public static class UsageProfileManager
    {
        public static UsageProfileSettings CurrentUsageProfile(ConnectionEngine engine)
        {
            string[] excluded = engine?.DataSourceSettings?.ExcludedTypes ?? Array.Empty<string>();
            bool Enabled(string kind) => !excluded.Contains(kind, StringComparer.OrdinalIgnoreCase);
            return new UsageProfileSettings
            {
                ContactTypeEnabled = Enabled("Contact"),
                CredentialManagementTypeEnabled = Enabled("Credentials"),
                DocumentTypeEnabled = Enabled("Document"),
                FolderTypeEnabled = Enabled("Folder"),
                InformationTypeEnabled = Enabled("Information"),
                MacroScriptToolTypeEnabled = Enabled("Macro/Script/Tool"),
                SessionTypeEnabled = Enabled("Session"),
                VPNTypeEnabled = Enabled("VPN")
            };
        }
    }

    public static class GuidExtensions
    {
        public static readonly string EmptyGuidString = Guid.Empty.ToString();
    }
}
