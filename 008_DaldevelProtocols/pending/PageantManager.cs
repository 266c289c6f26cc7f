// Placeholder for step 2: the Pageant key manager that DAgent chooses on Windows when SshAgentType is PAGEANT.
// It belongs to the Windows-only paths of issue 7 [SSH security devices] (with PageantClient), which replaces this file.
namespace Daldevel.Protocols.Core;

internal class PageantManager : OpenSshAgentManager
{
    public PageantManager(Upper upper)
        : base(upper)
    {
        throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, "Pageant is not in this build yet");
    }
}
