using System;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// User names with a domain, written DOMAIN\user or user@domain.
    /// </summary>
    public static class DomainManager
    {
        public static bool ContainsDomain(string username)
        {
            return SplitDomainAndUserName(username, out _, out _);
        }

        /// <summary>
        /// Puts the domain before a user name that has none (DOMAIN\user).
        /// </summary>
        public static string EnsureDomain(string userName, string domain)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(domain) || ContainsDomain(userName))
                return userName;

            return domain + "\\" + userName;
        }

        public static string GetDomain(string userName)
        {
            SplitDomainAndUserName(userName, out _, out string domain);
            return domain;
        }

        /// <summary>
        /// The user's full name as the system's user database (getent passwd) gives it, or an empty string.
        /// </summary>
        public static string GetUserFullName(string domain, string username)
        {
            if (string.IsNullOrEmpty(username))
                return string.Empty;

            string name = TrimDomain(username);
            foreach (string candidate in string.IsNullOrEmpty(domain) ? new[] { name } : new[] { domain + "\\" + name, name })
            {
                try
                {
                    var startInfo = new ProcessStartInfo("getent") { RedirectStandardOutput = true, UseShellExecute = false };
                    startInfo.ArgumentList.Add("passwd");
                    startInfo.ArgumentList.Add(candidate);
                    using (Process process = Process.Start(startInfo))
                    {
                        string line = process.StandardOutput.ReadLine();
                        process.WaitForExit();
                        string[] fields = line?.Split(':');
                        if (process.ExitCode == 0 && fields != null && fields.Length > 4)
                            return fields[4].Split(',')[0];
                    }
                }
                catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException)
                {
                    LogManager.LogDebug(ex);
                    break;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// True when the name has a domain: DOMAIN\user or user@domain. Otherwise the user name is the whole name and
        /// the domain is empty.
        /// </summary>
        public static bool SplitDomainAndUserName(string userName, out string splitUserName, out string splitDomain)
        {
            splitUserName = userName ?? string.Empty;
            splitDomain = string.Empty;
            if (string.IsNullOrEmpty(userName))
                return false;

            int index = userName.IndexOf('\\');
            if (index > 0 && index < userName.Length - 1)
            {
                splitDomain = userName.Substring(0, index);
                splitUserName = userName.Substring(index + 1);
                return true;
            }

            index = userName.LastIndexOf('@');
            if (index > 0 && index < userName.Length - 1)
            {
                splitUserName = userName.Substring(0, index);
                splitDomain = userName.Substring(index + 1);
                return true;
            }

            return false;
        }

        public static string TrimDomain(string userName)
        {
            SplitDomainAndUserName(userName, out string splitUserName, out _);
            return splitUserName;
        }
    }
}
