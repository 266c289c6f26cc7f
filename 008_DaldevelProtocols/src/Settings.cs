namespace Daldevel.Protocols;

public enum SshAgentType
{
    OPENSSH,
    PAGEANT,
    OpenSSHAgent = OPENSSH
}

public enum SetSmartCardCertificateMethod
{
    UNSET,
    AUTO,
    CAPI,
    PKCS
}

public enum ServerType
{
    AUTO = 0,
    NONE,
    UNIX,
    WINDOWS,
    UNKNOWN = AUTO
}
