using System;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A session add-on: a session type that is opened by the add-on itself. What an add-on does not override, it
    /// does not support.
    /// </summary>
    public abstract class BaseSessionAddOnOptional : ISessionAddOn
    {
        public abstract string AddOnDescription { get; }

        public abstract Guid AddOnID { get; }

        public abstract string AddOnVersion { get; }

        public virtual ConnectionCategory ConnectionCategory => ConnectionCategory.None;

        public virtual int DefaultPort => 0;

        public abstract string Name { get; }

        public virtual string SvgName => Name;

        public virtual bool SupportCredentialRepository => false;

        public virtual bool SupportCredentials => false;

        public virtual bool SupportEmbedded => false;

        public virtual ISessionEditorUserControl? CreateEditor()
        {
            return null;
        }

        /// <summary>
        /// Opens the session outside the program from the entry's add-on settings (XML); returns the process started.
        /// </summary>
        public virtual Process? ConnectExternal(string parameters)
        {
            return null;
        }

        /// <summary>
        /// Returns the add-on settings with the password set.
        /// </summary>
        public virtual string? SetPassword(string? parameters, string? password, Connection connection)
        {
            return parameters;
        }

        /// <summary>
        /// Returns the add-on settings with the user name set.
        /// </summary>
        public virtual string? SetUserName(string? parameters, string? userName, Connection connection)
        {
            return parameters;
        }
    }
}
