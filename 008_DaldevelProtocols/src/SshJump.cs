namespace Daldevel.Protocols;

// A jump host that the SSH connection goes through, in the order of SftpClient.Jumps.
public class SshJump
{
    public string? Host { get; set; }
    public int Port { get; set; } = 22;
    public string? User { get; set; }
    public SecretString? Password { get; set; }
    public string? KeyData { get; set; }
    public string? KeyFilePath { get; set; }
    public SecretString? KeyFilePassword { get; set; }
    public string? CertificateData { get; set; }
}
