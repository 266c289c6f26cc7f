using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A web site: the entry keeps the whole URL; host and port are read from it and written into it.
    /// </summary>
    public class WebBrowserConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public WebBrowserConnectionTypeDescriptor()
            : base(ConnectionType.WebBrowser, "Web Browser (http/https)", 443, "https")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportNavigateTo = true;
            SupportKeepTabOpenedOnDisconnect = true;
        }

        private static Uri ParseUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }
            url = url.Trim();
            if (!url.Contains("://", StringComparison.Ordinal))
            {
                url = "https://" + url;
            }
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri : null;
        }

        public override string GetHost(Connection connection) => ParseUrl(connection.Url)?.Host ?? string.Empty;

        public override int GetHostPort(Connection connection) => ParseUrl(connection.Url)?.Port ?? GetDefaultPort(connection);

        public override string GetHostWithPort(Connection connection)
        {
            Uri uri = ParseUrl(connection.Url);
            return uri is null ? string.Empty : uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
        }

        public override string GetHostUrl(Connection connection) => ParseUrl(connection.Url)?.ToString() ?? string.Empty;

        public override string GetHostUrlMain(Connection connection) => ParseUrl(connection.Url)?.GetLeftPart(UriPartial.Authority) ?? string.Empty;

        public override void SetHost(Connection connection, string host)
        {
            Uri uri = ParseUrl(connection.Url);
            connection.Url = uri is null ? host : new UriBuilder(uri) { Host = host }.Uri.ToString();
        }

        public override void SetHostPort(Connection connection, int port)
        {
            Uri uri = ParseUrl(connection.Url);
            if (uri != null)
            {
                connection.Url = new UriBuilder(uri) { Port = port > 0 ? port : -1 }.Uri.ToString();
            }
        }

        public override void SetHostWithPort(Connection connection, string hostWithPort)
        {
            SplitHost(hostWithPort, out string host, out int port);
            SetHost(connection, host);
            if (port > 0)
            {
                SetHostPort(connection, port);
            }
        }

        public override void SetHostFull(Connection connection, string host)
        {
            connection.Url = host;
        }

        public override void SetHostUrl(Connection connection, string url)
        {
            connection.Url = url;
        }
    }
}
