/*
 * Plain data holder for a discovery result: a found flag plus optional ids for a form and its user
 * name, password and submit controls.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public class HtmlDiscoverResult
    {
        public bool Discovered { get; set; }

        public string? FormId { get; set; }

        public string? PasswordControlId { get; set; }

        public string? SubmitControlId { get; set; }

        public string[]? SubmitControlIds { get; set; }

        public string? UserNameControlId { get; set; }
    }
}
