// Placeholder for step 2: the ssh-agent message numbers of Ssh (src/Core/Ssh.cs), which OpenSshAgentClient and
// OpenSshAgentManager use (`using static`). The SSH client is brought in by issue 6 [SSH and SFTP], which deletes this file.
namespace Daldevel.Protocols.Core;

internal class Ssh
{
    public const int SSH_AGENTC_REQUEST_IDENTITIES = 11;
    public const int SSH_AGENTC_SIGN_REQUEST = 13;
    public const int SSH_AGENTC_ADD_IDENTITY = 17;
    public const int SSH_AGENTC_REMOVE_IDENTITY = 18;
    public const int SSH_AGENTC_REMOVE_ALL_IDENTITIES = 19;
    public const int SSH_AGENT_SUCCESS = 6;
    public const int SSH_AGENT_IDENTITIES_ANSWER = 12;
    public const int SSH_AGENT_SIGN_RESPONSE = 14;
}
