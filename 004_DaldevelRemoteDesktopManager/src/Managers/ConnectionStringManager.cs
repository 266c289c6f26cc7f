/*
 * Translates provider and data source kinds into the display names shown to users and back again,
 * lists parameter-name synonyms, and reads or rewrites one parameter of a connection string. Reads
 * and writes parse through CreateBuilder and turn any failure into an empty string. An update
 * first looks for the parameter under any synonym already in the string and keeps that spelling.
 * If none is present, it derives a default name from the provider, keyed on the first entry of the
 * synonym list, and then removes or replaces the value. The name arrays are rebuilt on each
 * access, and their order decides which synonym wins.
 */
using Daldevel.RemoteDesktopManager.Business;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Utility class that helps you manage ConnectionStrings in RDM.
    /// </summary>
    public static class ConnectionStringManager
    {
        /// <summary>
        /// Display names are compared with ==, so matching is exact and case-sensitive; changing a
        /// string here changes what the reverse lookups accept.
        /// </summary>
        public const string DataProviderOdbcDataProviderDisplayName = ".NET Framework Data Provider for ODBC";
        public const string DataProviderOleDBDataProviderDisplayName = ".NET Framework Data Provider for OLE DB";
        public const string DataProviderOracleDataProviderDisplayName = ".NET Framework Data Provider for Oracle";
        public const string DataProviderSqlDataProviderDisplayName = ".NET Framework Data Provider for SQL Server";
        public const string DataSourceAccessDataSourceDisplayName = "Microsoft Access Database File";
        public const string DataSourceOdbcDataSourceDisplayName = "Microsoft ODBC Data Source";
        public const string DataSourceOracleDataSourceDisplayName = "Oracle Database";
        public const string DataSourceSqlDataSourceDisplayName = "Microsoft SQL Server";
        public const string DataSourceSqlFileDataSourceDisplayName = "Microsoft SQL Server Database File";

#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// Each access returns a new array, so a caller can modify it without affecting anyone
        /// else.
        /// </summary>
        public static string[] DataProviderDisplayNames => new string[]
        {
            DataProviderSqlDataProviderDisplayName,
            DataProviderOracleDataProviderDisplayName,
            DataProviderOleDBDataProviderDisplayName,
            DataProviderOdbcDataProviderDisplayName
        };

        public static string[] DataSourceDisplayNames => new string[]
        {
            DataSourceSqlDataSourceDisplayName,
            DataSourceSqlFileDataSourceDisplayName,
            DataSourceOracleDataSourceDisplayName,
            DataSourceAccessDataSourceDisplayName,
            DataSourceOdbcDataSourceDisplayName
        };

        /// <summary>
        /// Order matters: lookups return the first name found. The first entry, Host, is the key
        /// that GetDefaultParamNameWithDataProviderTypeAndParamName uses to choose a default host
        /// name.
        /// </summary>
        public static string[] HostParamNames => new string[]
        {
            "Host",
            "Location",
            "Data Source",
            "Server",
            "DSURL",
            "System",
            "DataSource",
            "SRVR"
        };

        /// <summary>
        /// Null until first read; after that it caches the result, true or false, for the life of
        /// the process.
        /// </summary>
        private static bool? isSqlCompactInstalled;
        public static bool IsSqlCompactInstalled
        {
            get
            {
                if (!isSqlCompactInstalled.HasValue)
                {
                    try
                    {
                        // LoadWithPartialName returns null when no matching assembly is found, and
                        // any exception while loading is treated as not installed.
                        var assembly = Assembly.LoadWithPartialName("System.Data.SqlServerCe");
                        isSqlCompactInstalled = assembly != null;
                    }
                    catch
                    {
                        isSqlCompactInstalled = false;
                    }
                }

                return isSqlCompactInstalled ?? false;
            }
        }

        /// <summary>
        /// The first entry, Password, is the key for the default password name.
        /// </summary>
        public static string[] PasswordParamNames => new string[]
        {
            "Password",
            "Pwd"
        };

        /// <summary>
        /// The first entry, User ID, is the key for the default user name; the default it yields is
        /// spelled User Id or Uid.
        /// </summary>
        public static string[] UserIdParamNames => new string[]
        {
            "User ID",
            "User",
            "UID"
        };

        /// <summary>
        /// Unknown values give an empty string rather than an exception.
        /// </summary>
        public static string GetDataProviderDisplayNameFromType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.SqlDataProvider:
                    return DataProviderSqlDataProviderDisplayName;

                case ConnectionStringDataProviderType.OracleDataProvider:
                    return DataProviderOracleDataProviderDisplayName;

                case ConnectionStringDataProviderType.OleDBDataProvider:
                    return DataProviderOleDBDataProviderDisplayName;

                case ConnectionStringDataProviderType.OdbcDataProvider:
                    return DataProviderOdbcDataProviderDisplayName;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Any unrecognized or null name falls back to the SQL Server provider.
        /// </summary>
        public static ConnectionStringDataProviderType GetDataProviderTypeFromDisplayName(string displayName)
        {
            if (displayName == DataProviderOdbcDataProviderDisplayName)
            {
                return ConnectionStringDataProviderType.OdbcDataProvider;
            }

            else if (displayName == DataProviderSqlDataProviderDisplayName)
            {
                return ConnectionStringDataProviderType.SqlDataProvider;
            }

            else if (displayName == DataProviderOracleDataProviderDisplayName)
            {
                return ConnectionStringDataProviderType.OracleDataProvider;
            }

            else if (displayName == DataProviderOleDBDataProviderDisplayName)
            {
                return ConnectionStringDataProviderType.OleDBDataProvider;
            }

            return ConnectionStringDataProviderType.SqlDataProvider;
        }

        /// <summary>
        /// Lists the providers usable for each kind of source, and an unknown kind gives an empty
        /// array. Example: OracleDataSource gives the Oracle provider, then OLE DB.
        /// </summary>
        public static ConnectionStringDataProviderType[] GetDataProviderTypesFromDataSource(ConnectionStringDataSourceType sourceType)
        {
            switch (sourceType)
            {
                case ConnectionStringDataSourceType.SqlDataSource:
                    return new ConnectionStringDataProviderType[]
                    {
                        ConnectionStringDataProviderType.SqlDataProvider,
                        ConnectionStringDataProviderType.OleDBDataProvider
                    };

                case ConnectionStringDataSourceType.SqlFileDataSource:
                    return new ConnectionStringDataProviderType[]
                    {
                        ConnectionStringDataProviderType.SqlDataProvider
                    };

                case ConnectionStringDataSourceType.OracleDataSource:
                    return new ConnectionStringDataProviderType[]
                    {
                        ConnectionStringDataProviderType.OracleDataProvider,
                        ConnectionStringDataProviderType.OleDBDataProvider
                    };

                case ConnectionStringDataSourceType.AccessDataSource:
                    return new ConnectionStringDataProviderType[]
                    {
                        ConnectionStringDataProviderType.OleDBDataProvider
                    };

                case ConnectionStringDataSourceType.OdbcDataSource:
                    return new ConnectionStringDataProviderType[]
                    {
                        ConnectionStringDataProviderType.OdbcDataProvider
                    };

                default:
                    return new ConnectionStringDataProviderType[] { };
            }
        }

        /// <summary>
        /// Keeps the order of GetDataProviderTypesFromDataSource. Example: SqlDataSource gives the
        /// SQL Server provider name followed by the OLE DB name.
        /// </summary>
        public static string[] GetDataProvidersDisplayNamesFromDataSource(ConnectionStringDataSourceType sourceType)
        {
            var providersTypes = ConnectionStringManager.GetDataProviderTypesFromDataSource(sourceType);
            var providers = new List<string>();

            providersTypes.ForEach(providerType => providers.Add(ConnectionStringManager.GetDataProviderDisplayNameFromType(providerType)));

            return providers.ToArray();
        }

        /// <summary>
        /// Unknown values give an empty string.
        /// </summary>
        public static string GetDataSourceDisplayNameFromType(ConnectionStringDataSourceType sourceType)
        {
            switch (sourceType)
            {
                case ConnectionStringDataSourceType.SqlDataSource:
                    return DataSourceSqlDataSourceDisplayName;

                case ConnectionStringDataSourceType.SqlFileDataSource:
                    return DataSourceSqlFileDataSourceDisplayName;

                case ConnectionStringDataSourceType.OracleDataSource:
                    return DataSourceOracleDataSourceDisplayName;

                case ConnectionStringDataSourceType.AccessDataSource:
                    return DataSourceAccessDataSourceDisplayName;

                case ConnectionStringDataSourceType.OdbcDataSource:
                    return DataSourceOdbcDataSourceDisplayName;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Unknown or null names fall back to SqlDataSource, as in the provider lookup.
        /// </summary>
        public static ConnectionStringDataSourceType GetDataSourceTypeFromDisplayName(string displayName)
        {
            if (displayName == DataSourceAccessDataSourceDisplayName)
            {
                return ConnectionStringDataSourceType.AccessDataSource;
            }

            if (displayName == DataSourceOdbcDataSourceDisplayName)
            {
                return ConnectionStringDataSourceType.OdbcDataSource;
            }

            if (displayName == DataSourceOracleDataSourceDisplayName)
            {
                return ConnectionStringDataSourceType.OracleDataSource;
            }

            if (displayName == DataSourceSqlDataSourceDisplayName)
            {
                return ConnectionStringDataSourceType.SqlDataSource;
            }

            if (displayName == DataSourceSqlFileDataSourceDisplayName)
            {
                return ConnectionStringDataSourceType.SqlFileDataSource;
            }

            return ConnectionStringDataSourceType.SqlDataSource;
        }

        /// <summary>
        /// Returns the value of the first name in paramNames that the parsed string holds. It
        /// returns empty when none match, when the string is null or empty, or when parsing throws.
        /// Example: "Driver=d;SRVR=h2" is rejected by the SQL Server builder, so the general
        /// builder parses it; of HostParamNames only SRVR is present, which gives "h2".
        /// </summary>
        public static string GetParamValueFromConnectionString(string connectionString, IEnumerable<string> paramNames)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return string.Empty;
            }

            try
            {
                var builder = CreateBuilder(connectionString);

                foreach (var paramName in paramNames)
                {
                    if (builder.TryGetValue(paramName, out var paramValue))
                    {
                        return paramValue.ToString();
                    }
                }

                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True for SQL Server connections, for credential resolvers of the SQL Server kind and for
        /// database groups; null and every other type give false.
        /// </summary>
        public static bool SupportConnectionString(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.CredentialResolver:
                    return connection.Credentials.CredentialType == CredentialResolverConnectionType.SQLServer;
                case ConnectionType.Group:
                    return connection.GroupDetails.GroupType == GroupConnectionType.DataBase;
                case ConnectionType.SQLServer:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Precondition: paramNames has at least one entry, because its first entry picks the
        /// default name. When both inputs are empty the result is an empty string, and a string
        /// holding an encrypted property is returned untouched.
        /// </summary>
        public static string UpdateConnectionStringToNewValue(string connectionString, string[] paramNames, string newValue, ConnectionStringDataProviderType providerType)
        {
            if (string.IsNullOrEmpty(connectionString) && string.IsNullOrEmpty(newValue))
            {
                return string.Empty;
            }

            if (DaldevelHubDataSourceManager.IsPropertyEncrypted(connectionString))
            {
                return connectionString;
            }

            // An existing synonym keeps the string's own key. Example: updating the host of
            // "Uid=u;SRVR=h" with HostParamNames rewrites SRVR instead of adding Server.
            var currentParamName = ConnectionStringManager.GetParamNameInConnectionString(connectionString, paramNames);
            if (string.IsNullOrEmpty(currentParamName))
            {
                // No synonym is present, or parsing failed, so a default name comes from the
                // provider, keyed on the list's first entry.
                currentParamName = ConnectionStringManager.GetDefaultParamNameWithDataProviderTypeAndParamName(providerType, paramNames[0]);
            }
            // A list whose first entry is not Host, User ID or Password yields no default, and the
            // result is then an empty string rather than the input.
            if (string.IsNullOrEmpty(currentParamName))
            {
                return string.Empty;
            }

            return ConnectionStringManager.SetParamValueInConnectionString(connectionString, currentParamName, newValue);
        }

        /// <summary>
        /// A SQL Server string is read with the SQL Server builder (which knows its keyword synonyms); the strings of the
        /// other providers (Provider=, Driver=, Host=...) with the general one.
        /// </summary>
        private static DbConnectionStringBuilder CreateBuilder(string connectionString)
        {
            // The SQL Server builder throws ArgumentException on keywords it does not accept,
            // which selects the general builder instead. Other exceptions reach the callers, which
            // turn them into empty strings.
            try
            {
                return new SqlConnectionStringBuilder(connectionString);
            }
            catch (ArgumentException)
            {
                return new DbConnectionStringBuilder { ConnectionString = connectionString };
            }
        }

        /// <summary>
        /// All four known providers give Server; only any other enum value gives Data Source.
        /// </summary>
        private static string GetDefaultHostParamNameForDataProviderType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.SqlDataProvider:
                case ConnectionStringDataProviderType.OleDBDataProvider:
                case ConnectionStringDataProviderType.OdbcDataProvider:
                case ConnectionStringDataProviderType.OracleDataProvider:
                    return "Server";

                default:
                    return "Data Source";
            }
        }

        /// <summary>
        /// Compares paramName by value with the first entry of each synonym list, so a name of
        /// Host, User ID or Password gets a default and anything else gets an empty string.
        /// Example: "User ID" with OdbcDataProvider gives Uid.
        /// </summary>
        private static string GetDefaultParamNameWithDataProviderTypeAndParamName(ConnectionStringDataProviderType providerType, string paramName)
        {
            if (paramName == ConnectionStringManager.HostParamNames[0])
            {
                return ConnectionStringManager.GetDefaultHostParamNameForDataProviderType(providerType);
            }

            if (paramName == ConnectionStringManager.UserIdParamNames[0])
            {
                return ConnectionStringManager.GetDefaultUserIdParamNameForDataProviderType(providerType);
            }

            if (paramName == ConnectionStringManager.PasswordParamNames[0])
            {
                return ConnectionStringManager.GetDefaultPasswordParamNameForDataProviderType(providerType);
            }

            return string.Empty;
        }

        /// <summary>
        /// Every known provider gets Pwd; only other enum values get Password.
        /// </summary>
        private static string GetDefaultPasswordParamNameForDataProviderType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.SqlDataProvider:
                case ConnectionStringDataProviderType.OleDBDataProvider:
                case ConnectionStringDataProviderType.OdbcDataProvider:
                case ConnectionStringDataProviderType.OracleDataProvider:
                    return "Pwd";

                default:
                    return "Password";
            }
        }

        /// <summary>
        /// SQL Server and Oracle use User Id, OLE DB and ODBC use Uid, and any other value falls
        /// back to User Id.
        /// </summary>
        private static string GetDefaultUserIdParamNameForDataProviderType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.SqlDataProvider:
                case ConnectionStringDataProviderType.OracleDataProvider:
                    return "User Id";

                case ConnectionStringDataProviderType.OleDBDataProvider:
                case ConnectionStringDataProviderType.OdbcDataProvider:
                    return "Uid";

                default:
                    return "User Id";
            }
        }

        /// <summary>
        /// Returns the name as spelled in paramNames, not as spelled in the string, trying names in
        /// list order; the general builder matches keys without regard to case. An empty result
        /// means the parameter is absent or the string could not be parsed.
        /// </summary>
        private static string GetParamNameInConnectionString(string connectionString, IEnumerable<string> paramNames)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return string.Empty;
            }

            try
            {
                var builder = CreateBuilder(connectionString);

                foreach (var paramName in paramNames)
                {
                    if (builder.ContainsKey(paramName))
                    {
                        return paramName;
                    }
                }

                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static string SetParamValueInConnectionString(string connectionString, string paramName, string newValue)
        {
            // The same both-empty shortcut as UpdateConnectionStringToNewValue, taken before any
            // parsing.
            if (string.IsNullOrEmpty(connectionString) && string.IsNullOrEmpty(newValue))
            {
                return string.Empty;
            }

            try
            {
                // The result is the builder's regenerated ConnectionString, so key order, spacing
                // and quoting may differ from the input.
                var builder = CreateBuilder(connectionString);

                // Always add the new value, but if the new value is empty, the parameter will be removed.
                if (builder.ContainsKey(paramName))
                {
                    builder.Remove(paramName);

                    if (!string.IsNullOrEmpty(newValue))
                    {
                        builder.Add(paramName, newValue);
                    }

                    return builder.ConnectionString;
                }

                // When the key is absent and the new value is empty, the string comes back as the
                // builder regenerates it, with nothing added.
                if (!string.IsNullOrEmpty(newValue))
                {
                    builder.Add(paramName, newValue);
                }

                return builder.ConnectionString;
            }
            catch (Exception)
            {
                // A failure while parsing or setting gives an empty string, not the original
                // connection string.
                return string.Empty;
            }
        }
#pragma warning restore IDE1006 // Naming Styles
    }
}
