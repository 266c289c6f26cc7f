namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoToAssistMachine
    {
        public string MachineName { get; set; }

        public string MachineUuid { get; set; }

        public string MachineStatus { get; set; }
    }
}
