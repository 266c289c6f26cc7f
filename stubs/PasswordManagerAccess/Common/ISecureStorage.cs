// Stand-in for the PasswordManagerAccess library (1Password, Zoho Vault and Duo clients), which can't be had here:
// where the client keeps what a sign-in remembers (remembered devices, sessions); the program supplies it.
namespace PasswordManagerAccess.Common
{
    public interface ISecureStorage
    {
        string LoadString(string name);

        void StoreString(string name, string value);
    }
}
