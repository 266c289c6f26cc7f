// Stand-in for the PasswordManagerAccess library: the 1Password client's questions to the program's UI.
namespace PasswordManagerAccess.OnePassword.Ui
{
    public class Passcode
    {
        public static readonly Passcode Cancel = new Passcode("cancel", false);

        public Passcode(string code, bool rememberMe)
        {
            Code = code;
            RememberMe = rememberMe;
        }

        public string Code { get; }

        public bool RememberMe { get; }
    }

    public interface IUi
    {
        Passcode ProvideGoogleAuthPasscode();

        Passcode ProvideWebAuthnRememberMe();
    }
}
