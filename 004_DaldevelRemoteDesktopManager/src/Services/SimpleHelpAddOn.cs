/*
 * External-only session add-on for a remote-support tool. It offers no editor and no embedded
 * mode. It keeps its settings as XML in the connection parameters. ConnectExternal builds a launch
 * URL from the stored technician link and credentials and hands it to the macOS "open" command.
 * SetUserName and SetPassword each parse the XML, change one field and return the re-serialized
 * XML.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Web;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class SimpleHelpAddOn : BaseSessionAddOnOptional
    {
        public const string ADDON_ID = "{3679BF98-CA60-4ABB-9F6F-105F24AAD501}";
        private const string APPLICATION_NAME = "SimpleHelp";

        public override string AddOnDescription => "Simple Help AddOn";

        /// <summary>
        /// A new Guid is parsed from the braced constant on every read; Guid parsing accepts the
        /// braces.
        /// </summary>
        public override Guid AddOnID => new Guid(ADDON_ID);
        public override string AddOnVersion => this.GetType().Assembly.GetName().Version.ToString();

        public override ConnectionCategory ConnectionCategory => ConnectionCategory.None;

        public override string Name => APPLICATION_NAME;

        public override string SvgName => APPLICATION_NAME;

        public override bool SupportCredentialRepository => true;

        public override bool SupportCredentials => true;

        public override bool SupportEmbedded => false;

        public override ISessionEditorUserControl? CreateEditor()
        {
            return null;
        }

        public override Process? ConnectExternal(string parameters)
        {
            // The null-forgiving operator means the parameters are expected to always parse into a
            // configuration.
            var simpleHelpConfiguration = SimpleHelpConfiguration.FromXml(parameters)!;
            // The user name and password are URL-encoded before being appended as query
            // parameters, so characters such as '&' or spaces cannot break the URL. The technician
            // link itself is used as stored and must already contain a query string for the
            // leading '&' to fit.
            var launchpadURL = $"{simpleHelpConfiguration.TechnicianLink}&JW_technician={HttpUtility.UrlEncode(simpleHelpConfiguration.Username)}&JW_password={HttpUtility.UrlEncode(simpleHelpConfiguration.Password)}";
            var startInfo = new ProcessStartInfo("open");
            // ArgumentList passes the whole URL to "open" as a single argument, with no shell
            // quoting involved.
            startInfo.ArgumentList.Add(launchpadURL);
            return Process.Start(startInfo);
        }

        public override string? SetPassword(string? parameters, string? password, Connection connection)
        {
            // The given password replaces the stored one even when it is null; everything else is
            // kept as parsed.
            var simpleHelpConfiguration = SimpleHelpConfiguration.FromXml(parameters)!;
            simpleHelpConfiguration.Password = password;
            return simpleHelpConfiguration.ToXml();
        }

        public override string? SetUserName(string? parameters, string? userName, Connection connection)
        {
            var simpleHelpConfiguration = SimpleHelpConfiguration.FromXml(parameters)!;
            simpleHelpConfiguration.Username = userName;
            return simpleHelpConfiguration.ToXml();
        }
    }
}
