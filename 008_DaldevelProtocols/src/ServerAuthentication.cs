using System.Security.Cryptography.X509Certificates;

namespace Daldevel.Protocols;

public enum SshServerAuthenticationCode
{
    SSH_SERVER_AUTHENTICATION_NOT_KNOWN,
    SSH_SERVER_AUTHENTICATION_CHANGED
}

public enum SshServerAuthenticationResponse
{
    SSH_SERVER_AUTHENTICATION_ABORT,
    SSH_SERVER_AUTHENTICATION_ONE_TIME,
    SSH_SERVER_AUTHENTICATION_REMEMBER,
    ACCEPT_ToFileNoUpdate = SSH_SERVER_AUTHENTICATION_ONE_TIME
}

public delegate SshServerAuthenticationResponse SshServerAuthenticationHandler(object sender,
    SshServerAuthenticationCode code, string fingerPrint);

// The answer of the client to a host key that known_hosts does not hold; UNKNOWN lets the code go on.
internal enum SshIsServerKnownResponse
{
    UNKNOWN = 0,
    ACCEPTED,
    DENIED
}

public enum SslCertificateVerifyCode
{
    SSL_CERTIFICATE_NOT_KNOWN,
    SSL_CERTIFICATE_HOST_CHANGED
}

public enum SslCertificateVerifyResponse
{
    SSL_CERTIFICATE_ABORT,
    SSL_CERTIFICATE_ONE_TIME,
    SSL_CERTIFICATE_REMEMBER,
    ABORT = SSL_CERTIFICATE_ABORT
}

public delegate SslCertificateVerifyResponse SslCertificateVerifyHandler(object sender, SslCertificateVerifyCode code,
    X509Certificate certificate);
