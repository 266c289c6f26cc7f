namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoToAssistCompany
    {
        public string CompanyId { get; set; }

        public string CompanyName { get; set; }
    }
}
