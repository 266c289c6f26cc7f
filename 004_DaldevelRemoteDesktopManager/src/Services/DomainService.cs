/*
 * Forwards user-name and domain string helpers to the static domain manager, including checking
 * for, adding, extracting, trimming and splitting a domain, and keeps no state of its own.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Managers;
    public class DomainService : IDomainService
    {
        public string ServiceName => nameof(DomainService);

        public bool ContainsDomain(string username)
        {
            return DomainManager.ContainsDomain(username);
        }

        public string EnsureDomain(string userName, string domain)
        {
            return DomainManager.EnsureDomain(userName, domain);
        }

        public string GetDomain(string userName)
        {
            return DomainManager.GetDomain(userName);
        }

        public string GetUserFullName(string domain, string username)
        {
            return DomainManager.GetUserFullName(domain, username);
        }

        /// <summary>
        /// The split parts come back through the out parameters, which the manager assigns before
        /// returning; the return value is the manager's boolean result.
        /// </summary>
        public bool SplitDomainAndUserName(string userName, out string splitUserName, out string splitDomain)
        {
            return DomainManager.SplitDomainAndUserName(userName, out splitUserName, out splitDomain);
        }

        public string TrimDomain(string userName)
        {
            return DomainManager.TrimDomain(userName);
        }
    }
}
