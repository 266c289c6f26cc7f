namespace Daldevel.RemoteDesktopManager.Business
{
    public class BatchActionResult
    {
        public BatchActionResultStatus Status { get; set; }

        public string Message { get; set; }
    }
}
