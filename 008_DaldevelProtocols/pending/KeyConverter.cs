// Placeholder for step 1: stands for KeyConverter (src/client.cs), which needs the SSH key classes of issue 5
// [SSH keys]. DaldevelProtocolsHelper.StringFromPublicKeyFile calls it; until then it reports FAIL_NOT_IMPLEMENTED.
// Issue 5 deletes this file when it brings client.cs into the build.
namespace Daldevel.Protocols;

public class KeyConverter : IDisposable
{
    public CompletionCode SetPublic(string keyText) => CompletionCode.FAIL_NOT_IMPLEMENTED;

    public CompletionCode MakePublicBlobText() => CompletionCode.FAIL_NOT_IMPLEMENTED;

    public string GetKeyText() => string.Empty;

    public string GetCommentText() => string.Empty;

    public string GetLogText() => "SSH keys are not in this build yet";

    public void Dispose()
    {
    }
}
