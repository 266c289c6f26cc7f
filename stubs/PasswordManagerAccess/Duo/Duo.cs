// Stand-in for the PasswordManagerAccess library: the shapes of its Duo second factor that the program's UI supplies.
namespace PasswordManagerAccess.Duo
{
    public enum DuoFactor
    {
        Push,
        Call,
        Passcode,
        SendPasscodesBySms
    }

    public enum DuoStatus
    {
        Success,
        Error,
        Info
    }

    public class DuoDevice
    {
        public DuoDevice(string id, string name, DuoFactor[] factors)
        {
            Id = id;
            Name = name;
            Factors = factors;
        }

        public string Id { get; }

        public string Name { get; }

        public DuoFactor[] Factors { get; }
    }

    public class DuoChoice
    {
        public DuoChoice(DuoDevice device, DuoFactor factor, bool rememberMe)
        {
            Device = device;
            Factor = factor;
            RememberMe = rememberMe;
        }

        public DuoDevice Device { get; }

        public DuoFactor Factor { get; }

        public bool RememberMe { get; }
    }

    public interface IDuoUi
    {
        DuoChoice ChooseDuoFactor(DuoDevice[] devices);

        string ProvideDuoPasscode(DuoDevice device);

        void UpdateDuoStatus(DuoStatus status, string text);
    }
}
