namespace Daldevel.RemoteDesktopManager.Business
{
    public enum GoToAssistOpenSessionModes
    {
        StartWithoutAMachine,
        StartWithAMachine
    }
}
