/*
 * Passes the engine and the parameters straight to the CyberArk AIM manager to obtain a password,
 * and keeps no state.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    public class CyberArkAimService : ICyberArkAimService
    {
        public string ServiceName => nameof(CyberArkAimService);

        public CyberArkAimPassword GetPassword(ConnectionEngine engine, CyberArkAimParameter parameters)
        {
            return CyberArkAimManager.GetPassword(engine, parameters);
        }
    }
}
