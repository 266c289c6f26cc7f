namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    public class ConnectionResult
    {
        public ConnectionResult(Connection connection, string originalConnectionID = null)
        {
            Connection = connection;
            OriginalConnectionID = originalConnectionID;
        }

        public Connection Connection { get; }

        /// <summary>
        /// The entry that was opened when <see cref="Connection"/> is a copy made for the session.
        /// </summary>
        public string OriginalConnectionID { get; }
    }
}
