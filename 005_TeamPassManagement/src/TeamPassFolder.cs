/*
 * Plain data holder for one shared folder: GetFolderInformation fills Title, PersonalFolder,
 * RenewalPeriod, ParentID and Path, while GetFolders fills ID, Title, Level and AccessType.
 */
namespace TeamPassManagement
{
    /// <summary>
    /// Class that handle TeamPass folder
    /// </summary>
    public class TeamPassFolder
    {
        /// <summary>
        /// Values keep the server's string form, and properties that the request building the
        /// object does not fill stay null.
        /// </summary>
        public string AccessType
        {
            get;
            set;
        }

        public string ID
        {
            get;
            set;
        }

        public string Level
        {
            get;
            set;
        }

        public string ParentID
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public string PersonalFolder
        {
            get;
            set;
        }

        public string RenewalPeriod
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }
    }
}
