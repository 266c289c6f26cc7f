using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class GitHubSource
    {
        public GitHubSource()
        {
        }

        public GitHubSource(string owner, string repository, string branch)
        {
            Owner = owner;
            Repository = repository;
            Branch = branch;
        }

        public string Owner { get; set; }

        public string Repository { get; set; }

        public string Branch { get; set; }
    }
}
