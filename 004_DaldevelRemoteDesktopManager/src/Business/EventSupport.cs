using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ExecuteMacroScriptMode
    {
        ExecuteAll,
        ExecuteSelected
    }

    public enum SecurityRoleRight
    {
        View,
        Edit,
        Execute
    }

    public enum TemporaryAccessResult
    {
        IsValid,
        NotRequested,
        Expired
    }

    /// <summary>
    /// The user cancelled the opening of a session.
    /// </summary>
    public class UserCancelConnectionException : Exception
    {
        public UserCancelConnectionException()
            : base("The opening of the session was cancelled.")
        {
        }
    }
}
