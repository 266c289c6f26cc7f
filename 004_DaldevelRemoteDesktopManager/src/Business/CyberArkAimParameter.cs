namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What to ask a CyberArk Central Credential Provider for: the account of an application in a safe, found by its
    /// object name or by its user name and address, or by a query.
    /// </summary>
    public class CyberArkAimParameter
    {
        /// <summary>
        /// The provider's address, e.g. https://ccp.example.com.
        /// </summary>
        public string Url { get; set; }

        public string WebServiceName { get; set; } = "AIMWebService";

        public string ApplicationID { get; set; }

        public string Safe { get; set; }

        public string Folder { get; set; }

        public string ObjectName { get; set; }

        public string UserName { get; set; }

        public string Address { get; set; }

        public string Query { get; set; }
    }
}
