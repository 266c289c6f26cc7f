// Placeholder for step 1: the members of SshAlgorithms that Upper.SetSshAlgorithms calls. The class (the user's
// choice of SSH algorithms, over the names in Ssh.cs) is written by issue 6 [SSH and SFTP], which replaces this file.
namespace Daldevel.Protocols;

public abstract class SshAlgorithms
{
    public abstract string MakeSshCipherList();
    public abstract string MakeSshHostKeyList();
    public abstract string MakeSshKexList();
    public abstract string MakeSshMacList();
}
