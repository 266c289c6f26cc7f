using PasswordManagerAccess.Duo;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Core
{
    public interface ISharePasswordResult
    {
        bool Canceled { get; }

        string Passphrase { get; }
    }

    public interface IPasscodeResult
    {
        bool Canceled { get; }

        string Result { get; }

        bool Remember { get; }
    }

    public interface IDuo2FAResult
    {
        bool Canceled { get; }

        DuoDevice DuoDevice { get; }

        DuoFactor DuoFactor { get; }

        bool Remember { get; }
    }

    public interface ISelectOnePasswordEntryResult
    {
        bool Canceled { get; }

        string UuId { get; }
    }

    public interface ITwoFactorConfigurationResult
    {
        bool Canceled { get; }

        TwoFactorInfo Info { get; }
    }
}
