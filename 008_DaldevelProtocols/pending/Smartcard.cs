// Placeholder for step 3: the smartcard key source (src/Core/Smartcard.cs, over PKCS#11 and CAPI) that SshKeyChain
// asks for keys. It belongs to issue 7 [SSH security devices], which deletes this file; until then a provider fails
// and Ssh goes on without smartcard keys.
namespace Daldevel.Protocols.Core;

internal class Smartcard
{
    public Smartcard(Upper upper)
    {
    }

    public void AddProvider(string provider)
        => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, "Smartcards are not in this build yet");

    public PublicKey[] GetKeys() => [];
}
