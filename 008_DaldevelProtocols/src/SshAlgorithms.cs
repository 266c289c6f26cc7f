using Daldevel.Protocols.Core;

namespace Daldevel.Protocols;

// The SSH algorithms a client offers, in order of preference. A list left null offers the defaults; the complete
// lists hold every algorithm the code knows, to tell the user what to enable when nothing matches the server.
public class SshAlgorithms
{
    private static readonly string[] defaultCiphers =
    [
        Ssh.k_chacha20_poly1305_openssh_com, Ssh.k_aes128_ctr, Ssh.k_aes192_ctr, Ssh.k_aes256_ctr,
        Ssh.k_aes128_gcm_openssh_com, Ssh.k_aes256_gcm_openssh_com
    ];

    private static readonly string[] otherCiphers =
    [
        Ssh.k_aes128_cbc, Ssh.k_aes192_cbc, Ssh.k_aes256_cbc, Ssh.k_rijndael_cbc_lysator_liu_se, Ssh.k_3des_cbc,
        Ssh.k_des_cbc, Ssh.k_arcfour
    ];

    private static readonly string[] defaultHostKeys =
    [
        Ssh.k_ssh_ed25519_cert_v01_openssh_com, Ssh.k_ecdsa_sha2_nistp256_cert_v01_openssh_com,
        Ssh.k_ecdsa_sha2_nistp384_cert_v01_openssh_com, Ssh.k_ecdsa_sha2_nistp521_cert_v01_openssh_com,
        Ssh.k_rsa_sha2_512_cert_v01_openssh_com, Ssh.k_rsa_sha2_256_cert_v01_openssh_com,
        Ssh.k_ssh_ed25519, Ssh.k_ecdsa_sha2_nistp256, Ssh.k_ecdsa_sha2_nistp384, Ssh.k_ecdsa_sha2_nistp521,
        Ssh.k_rsa_sha2_512, Ssh.k_rsa_sha2_256
    ];

    private static readonly string[] otherHostKeys =
    [
        Ssh.k_ssh_rsa_cert_v01_openssh_com, Ssh.k_ssh_dss_cert_v01_openssh_com, Ssh.k_ssh_rsa, Ssh.k_ssh_dss,
        Ssh.k_x509v3_sign_rsa, Ssh.k_x509v3_sign_rsa_sha256_ssh_com
    ];

    private static readonly string[] defaultKex =
    [
        Ssh.k_curve25519_sha256, Ssh.k_curve25519_sha256_libssh_org, Ssh.k_ecdh_sha2_nistp256,
        Ssh.k_ecdh_sha2_nistp384, Ssh.k_ecdh_sha2_nistp521, Ssh.k_diffie_hellman_group_exchange_sha256,
        Ssh.k_diffie_hellman_group16_sha512, Ssh.k_diffie_hellman_group18_sha512, Ssh.k_diffie_hellman_group14_sha256
    ];

    private static readonly string[] otherKex =
    [
        Ssh.k_diffie_hellman_group14_sha1, Ssh.k_diffie_hellman_group_exchange_sha1, Ssh.k_diffie_hellman_group1_sha1
    ];

    private static readonly string[] defaultMacs =
    [
        Ssh.k_hmac_sha2_256_etm_openssh_com, Ssh.k_hmac_sha2_512_etm_openssh_com, Ssh.k_hmac_sha1_etm_openssh_com,
        Ssh.k_hmac_sha2_256, Ssh.k_hmac_sha2_512, Ssh.k_hmac_sha1
    ];

    private static readonly string[] otherMacs =
    [
        Ssh.k_hmac_sha1_96_etm_openssh_com, Ssh.k_hmac_md5_etm_openssh_com, Ssh.k_hmac_md5_96_etm_openssh_com,
        Ssh.k_hmac_sha1_96, Ssh.k_hmac_md5, Ssh.k_hmac_md5_96
    ];

    public string[]? Ciphers { get; set; }

    public string[]? HostKeys { get; set; }

    public string[]? KeyExchanges { get; set; }

    public string[]? Macs { get; set; }

    public static string MakeCompleteCipherList() => string.Join(",", defaultCiphers.Concat(otherCiphers));

    public static string MakeCompleteHostKeyList() => string.Join(",", defaultHostKeys.Concat(otherHostKeys));

    public static string MakeCompleteKexList() => string.Join(",", defaultKex.Concat(otherKex));

    public static string MakeCompleteMacList() => string.Join(",", defaultMacs.Concat(otherMacs));

    public string MakeSshCipherList() => string.Join(",", Ciphers ?? defaultCiphers);

    public string MakeSshHostKeyList() => string.Join(",", HostKeys ?? defaultHostKeys);

    public string MakeSshKexList() => string.Join(",", KeyExchanges ?? defaultKex);

    public string MakeSshMacList() => string.Join(",", Macs ?? defaultMacs);
}
