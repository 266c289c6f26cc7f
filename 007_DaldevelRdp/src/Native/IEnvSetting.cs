namespace Daldevel.Rdp.Native
{
    internal interface IEnvSetting
    {
        void Unset();
    }
}
