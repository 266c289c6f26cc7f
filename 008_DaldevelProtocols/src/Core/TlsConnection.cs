/*
 * Adds client TLS on top of another connection. After the wrapped connection connects, the
 * handshake runs at once, or later through DoHandshakeAsync if DelayHandshake was called first;
 * Stream then yields the SslStream instead of the raw stream. A validation callback accepts a
 * clean chain and rejects missing, misnamed or revoked certificates. When revocation status is
 * unknown it tries an OCSP query built with BouncyCastle. A self-signed certificate is checked
 * against a known-hosts file of "host digest" lines, then confirmed through Upper's
 * SslCertificateVerifyAsync, which may append to that file. SendEofAsync sends the TLS close
 * before the TCP half-close.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;

namespace Daldevel.Protocols.Core;

internal class TlsConnection : Connection
{
    public override bool Connected => this.next.Connected;

    /// <summary>
    /// Before the handshake, and again after SendEofAsync disposes the SslStream, this is the
    /// wrapped connection's plain stream.
    /// </summary>
    public override Stream Stream => this.sslStream ?? this.next.Stream;

    /// <summary>
    /// One options object is reused for every handshake. The callback reads TargetHost from it, so
    /// DoHandshakeAsync sets it before authenticating.
    /// </summary>
    private readonly SslClientAuthenticationOptions options = new SslClientAuthenticationOptions();

    private readonly Connection next;

    private bool isDelayedHandshake;

    private SslStream sslStream;

    private readonly Upper upper;

    public TlsConnection(Connection next, Upper upper)
    {
        this.next = next;
        this.upper = upper;
    }

    private static string CertificateDigest(X509Certificate cert)
    {
        // SHA-512 of the DER bytes gives 64 bytes, which Base64 turns into 88 characters ending in
        // "==". It contains no spaces, so it stays one token in a known-hosts line.
        var shaDigest = SHA512.HashData(cert.GetRawCertData());
        return Convert.ToBase64String(shaDigest);
    }

    /// <summary>
    /// Reads every line, skipping lines with fewer than two space-separated tokens or whose second
    /// token differs from the digest. Comparisons are ordinal, so case matters. A matching host
    /// returns KNOWN at once, while the digest under another host only yields KNOWN_HOST_CHANGED,
    /// which a later matching line still overrides. For example, lines "hostB D" then "hostA D"
    /// give KNOWN for hostA. A missing file gives NOT_KNOWN.
    /// </summary>
    private CertificateVerify CertificateIsKnown(string hostName, X509Certificate cert, string knownhostsPath)
    {
        CertificateVerify knownStatus = CertificateVerify.NOT_KNOWN;
        string digest = TlsConnection.CertificateDigest(cert);

        if (!File.Exists(knownhostsPath))
        {
            return knownStatus;
        }

        using var sr = new StreamReader(knownhostsPath);

        while (true)
        {
            string line = sr.ReadLine();

            if (line == null)
            {
                break;
            }

            string[] tokens = line.Split(' '); // 0=hostname: 1=certificate fingerprint

            if (tokens.Length < 2)
            {
                continue;
            }

            if (string.CompareOrdinal(digest, tokens[1]) != 0)
            {
                continue;
            }

            if (string.CompareOrdinal(hostName, tokens[0]) == 0)
            {
                return CertificateVerify.KNOWN;
            }

            knownStatus = CertificateVerify.KNOWN_HOST_CHANGED;
        }

        return knownStatus;
    }
    
    /// <summary>
    /// Returns true only for a chain known to be revoked, and false for a null chain. Any status
    /// flagged Revoked settles it at once. Otherwise the first unknown or offline status leads to
    /// one OCSP query for element 0 against its issuer, element 1. A one-element chain, a failed
    /// query or a non-revoked answer all give false.
    /// </summary>
    private static bool CheckRevocation(X509Chain chain)
    {
        if (chain == null)
        {
            return false;
        }

        // Only trigger the full HTTP OCSP fallback logic if the status is ambiguous (e.g., the inability to contact the server was encountered), but the
        // operating system might have reported a hard failure because it lacks the capability to fetch the CRL.

        foreach (X509ChainStatus status in chain.ChainStatus)
        {
            if (status.Status.HasFlag(X509ChainStatusFlags.Revoked))
            {
                return true;
            }
        }

        foreach (X509ChainStatus status in chain.ChainStatus)
        {
            if (status.Status.HasFlag(X509ChainStatusFlags.RevocationStatusUnknown) ||
                status.Status.HasFlag(X509ChainStatusFlags.OfflineRevocation))
            {
                if (chain.ChainElements.Count < 2)
                {
                    return false;
                }

                bool revoked;
                try
                {
                    // The validation callback is synchronous, so the OCSP exchange is waited on
                    // here and the handshake blocks until it ends.
                    revoked = TlsConnection.IsOcspRevokedAsync(chain.ChainElements[0].Certificate, chain.ChainElements[1].Certificate).GetAwaiter().GetResult();
                }
                catch (Exception)
                {
                    revoked = false; // responder unreachable: the status stays unknown
                }

                if (!revoked)
                {
                    break;
                }

                return true;
            }
        }

        return false;
    }

    private static Org.BouncyCastle.X509.X509Certificate DotNetToBouncy(X509Certificate2 cert)
    {
        var parser = new X509CertificateParser();
        return parser.ReadCertificate(cert.RawData);
    }

    private static OcspReq GenerateOcspRequest(Org.BouncyCastle.X509.X509Certificate issuerCert, BigInteger serialNumber)
    {
        // The certificate ID hashes the issuer's name and key with SHA-256 and pairs them with the
        // leaf serial. The request carries this single entry.
        var algID = new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(NistObjectIdentifiers.IdSha256, DerNull.Instance);
        var certID = new CertificateID(algID, issuerCert, serialNumber);
        var ocspGen = new OcspReqGenerator();
        ocspGen.AddRequest(certID);
        return ocspGen.Generate();
    }

    private static string GetOcspUrl(Org.BouncyCastle.X509.X509Certificate cert)
    {
        // Uses only the first OCSP entry of the Authority Information Access extension. No
        // extension or no OCSP entry gives null.
        var extVal = cert.GetExtensionValue(X509Extensions.AuthorityInfoAccess);

        if (extVal == null)
        {
            return null;
        }

        var asn1Object = Asn1Object.FromByteArray(extVal.GetOctets());
        var aia = Asn1Sequence.GetInstance(asn1Object);

        foreach (var obj in aia)
        {
            var accessDescription = AccessDescription.GetInstance(obj);

            if (accessDescription.AccessMethod.Equals(AccessDescription.IdADOcsp))
            {
                // The URI form of a GeneralName is an implicitly tagged IA5String, hence the cast
                // to a tagged object and explicit set to false.
                var ocspUrl = DerIA5String.GetInstance((Asn1TaggedObject)accessDescription.AccessLocation.ToAsn1Object(), false);

                return ocspUrl.GetString();
            }
        }

        return null;
    }

    private static async Task<bool> IsOcspRevokedAsync(X509Certificate2 leafCert, X509Certificate2 issuerCert)
    {
        Org.BouncyCastle.X509.X509Certificate leaf = TlsConnection.DotNetToBouncy(leafCert);
        Org.BouncyCastle.X509.X509Certificate issuer = TlsConnection.DotNetToBouncy(issuerCert);
        string ocspUrl = TlsConnection.GetOcspUrl(leaf);

        if (ocspUrl == null)
        {
            return false;
        }

        var ocspReq = TlsConnection.GenerateOcspRequest(issuer, leaf.SerialNumber);

        using var client = new HttpClient();
        var content = new ByteArrayContent(ocspReq.GetEncoded());
        content.Headers.ContentType = new MediaTypeHeaderValue("application/ocsp-request");

        // Posts the DER request as the body. Any failure here propagates to CheckRevocation, which
        // then treats the certificate as not revoked.
        var response = await client.PostAsync(ocspUrl, content);
        var ocspResp = new OcspResp(await response.Content.ReadAsByteArrayAsync());

        if (ocspResp.Status != OcspRespStatus.Successful)
        {
            return false;
        }

        var basicOcspResp = (BasicOcspResp)ocspResp.GetResponseObject();

        // Only the first answer whose serial matches the leaf decides. Any status other than
        // revoked counts as not revoked, and no match gives false.
        foreach (SingleResp resp in basicOcspResp.Responses)
        {
            if (!resp.GetCertID().SerialNumber.Equals(leaf.SerialNumber))
            {
                continue;
            }

            var status = resp.GetCertStatus();

            if (status is RevokedStatus)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs its checks in a fixed order, and each check that applies ends the decision. No errors
    /// accepts; a missing certificate, a name mismatch or an unset TargetHost rejects; a revocation
    /// found by CheckRevocation rejects. Chain errors only about revocation status accept. A
    /// non-self-signed certificate with other chain errors is rejected, with one logged line per
    /// status. A self-signed one goes to the known-hosts file and the user. Any exception rejects.
    /// </summary>
    private bool RemoteCertificateValidationCallback(
        object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
    {
        if (this.upper.VerboseLevel > 0)
        {
            this.upper.LogVerbose("TLS certificate validation");
        }

        try
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable) ||
                certificate == null)
            {
                this.upper.LogMessage("Server has not provided a TLS certificate");
                return false;
            }

            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch) ||
                this.options.TargetHost == null)
            {
                this.upper.LogMessage("The certificate name does not match the host name");
                return false;
            }

            if (TlsConnection.CheckRevocation(chain))
            {
                this.upper.LogMessage("The certificate has been revoked");
                return false;
            }

            // Revocation that could not be determined does not refuse a certificate with no other fault.
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors && chain != null &&
                chain.ChainStatus.All(s => (s.Status & ~(X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation)) == 0))
            {
                return true;
            }

            if (!TlsConnection.IsSelfSigned(certificate))
            {
                if (chain == null)
                {
                    this.upper.LogMessage("No chain error");
                    return false;
                }

                var messages = new List<string> { "Certificate validation failed:" };

                foreach (X509ChainStatus status in chain.ChainStatus)
                {
                    // The switch matches whole flag values only, so a status with several flags
                    // combined falls to the system's own text.
                    string statusInfo = status.Status switch
                    {
                        X509ChainStatusFlags.NotTimeValid => "The certificate is expired or not yet valid",
                        X509ChainStatusFlags.RevocationStatusUnknown => "The revocation status could not be determined",
                        X509ChainStatusFlags.OfflineRevocation => "Revocation check failed (offline)",
                        X509ChainStatusFlags.Revoked => "The certificate has been revoked",
                        X509ChainStatusFlags.UntrustedRoot => "The certificate was issued by an untrusted authority",
                        X509ChainStatusFlags.PartialChain => "The certificate chain is incomplete",
                        X509ChainStatusFlags.CtlNotTimeValid => "A certificate trust list is expired or not yet valid",
                        _ => status.StatusInformation.Trim(),
                    };

                    messages.Add("- " + statusInfo);
                }

                this.upper.LogMessage(string.Join(Environment.NewLine, messages));
                return false;
            }

            // Stays NOT_KNOWN unless the file lists this digest under a different host.
            SslCertificateVerifyCode verifyCode = SslCertificateVerifyCode.SSL_CERTIFICATE_NOT_KNOWN;
            string sslCertificateKnownHostsPath = DaldevelProtocols.SslCertificateKnownHostsPath;
            bool verify;

            if (!string.IsNullOrEmpty(sslCertificateKnownHostsPath))
            {
                if (this.upper.VerboseLevel > 0)
                {
                    this.upper.LogVerbose("TLS certificate: verify with user acknowledged list");
                }

                CertificateVerify knownStatus = this.CertificateIsKnown(this.options.TargetHost, certificate, sslCertificateKnownHostsPath);

                if (knownStatus == CertificateVerify.KNOWN)
                {
                    if (this.upper.VerboseLevel > 0)
                    {
                        this.upper.LogVerbose("TLS certificate: match with user acknowledged list");
                    }
                    return true;
                }

                verify = true;

                if (knownStatus == CertificateVerify.KNOWN_HOST_CHANGED)
                {
                    verifyCode = SslCertificateVerifyCode.SSL_CERTIFICATE_HOST_CHANGED;
                }
            }
            else
            {
                this.upper.LogMessage("TLS certificate: no user acknowledged file provided");
                verify = true;
            }

            if (verify)
            {
                // The callback must return a bool, so it blocks on the asynchronous prompt until
                // the answer arrives.
                SslCertificateVerifyResponse response = this.upper.SslCertificateVerifyAsync(certificate, verifyCode).GetAwaiter().GetResult();

                // Only ABORT rejects; ONE_TIME, REMEMBER or any other answer reaches the final
                // acceptance.
                if (response == SslCertificateVerifyResponse.SSL_CERTIFICATE_ABORT)
                {
                    if (this.upper.VerboseLevel > 0)
                    {
                        this.upper.LogVerbose("TLS certificate: user refused certificate");
                    }

                    return false;
                }

                if (response == SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME)
                {
                    if (this.upper.VerboseLevel > 0)
                    {
                        this.upper.LogVerbose("TLS certificate: user accepted certificate one time only");
                    }
                }
                else if (response == SslCertificateVerifyResponse.SSL_CERTIFICATE_REMEMBER)
                {
                    if (!string.IsNullOrEmpty(sslCertificateKnownHostsPath))
                    {
                        if (this.upper.VerboseLevel > 0)
                        {
                            this.upper.LogVerbose("TLS certificate: adding certificate to user acknowledged list");
                        }

                        if (!File.Exists(sslCertificateKnownHostsPath))
                        {
                            if (this.upper.VerboseLevel > 0)
                            {
                                this.upper.LogVerbose("TLS certificate: creating user acknowledged list");
                            }

                            using (_ = File.Create(sslCertificateKnownHostsPath))
                            {
                            }
                        }

                        string digest = CertificateDigest(certificate);

                        using var sw = new StreamWriter(sslCertificateKnownHostsPath, true, System.Text.Encoding.UTF8);

                        // Appends one "host digest" line in the form CertificateIsKnown reads, so
                        // later checks for this TargetHost find it as KNOWN.
                        sw.WriteLine(this.options.TargetHost + " " + digest);
                    }
                    else
                    {
                        this.upper.LogMessage("TLS certificate: no path to user acknowledged list, unable to remember certificate");
                    }
                }
            }
        }
        catch (Exception exception)
        {
            this.upper.LogMessage("Exception validating certificate: " + exception.Message);
            return false;
        }

        return true;
    }

    public override void Close()
    {
        if (this.sslStream != null)
        {
            this.sslStream.Dispose();
            this.sslStream = null;
        }

        this.next.Close();
    }

    /// <summary>
    /// With the handshake delayed, connecting reaches only the wrapped connection, and the caller
    /// runs DoHandshakeAsync later.
    /// </summary>
    private async Task ConnectAsync(CancellationToken cancellationToken)
    {
        if (this.isDelayedHandshake)
        {
            return;
        }

        await this.DoHandshakeAsync(cancellationToken);
    }

    public override async Task ConnectAsync(string host, int port, NetworkFamilyHint hint, CancellationToken cancellationToken)
    {
        await this.next.ConnectAsync(host, port, hint, cancellationToken);
        await this.ConnectAsync(cancellationToken);
    }

    public override async Task ConnectAsync(EndPoint address, CancellationToken cancellationToken)
    {
        await this.next.ConnectAsync(address, cancellationToken);
        await this.ConnectAsync(cancellationToken);
    }

    /// <summary>
    /// Has no effect once an SslStream exists. To stop the handshake running during connect, it
    /// must be called before ConnectAsync.
    /// </summary>
    public void DelayHandshake()
    {
        if (this.sslStream != null)
        {
            return;
        }

        this.isDelayedHandshake = true;
    }

    public async Task<Stream> DoHandshakeAsync(CancellationToken cancellationToken)
    {
        // The name checked against the certificate comes from the HOST_NAME property, not from the
        // host given to ConnectAsync. When it is null, the callback rejects any certificate with a
        // policy error.
        this.options.TargetHost = this.upper.String(CommonProperty.HOST_NAME, 0);
        this.options.RemoteCertificateValidationCallback = this.RemoteCertificateValidationCallback;
        // Online mode lets the system fetch revocation data while building the chain, and the
        // result reaches the callback as chain status flags.
        this.options.CertificateRevocationCheckMode = X509RevocationMode.Online;
        this.options.AllowTlsResume = false;
        this.sslStream = new SslStream(this.next.Stream);

        try
        {
            // A rejection by the callback surfaces as AuthenticationException and is reported as
            // an untrusted certificate. Other errors, such as cancellation, pass through
            // unchanged.
            await this.sslStream.AuthenticateAsClientAsync(this.options, cancellationToken);
        }
        catch (AuthenticationException)
        {
            throw new FailException(CompletionCode.FAIL_CERTIFICATE_UNTRUSTED);
        }

        return this.sslStream;
    }

    public override EndPoint GetPeerEndpoint()
    {
        return this.next.GetPeerEndpoint();
    }

    public override Socket GetSocket()
    {
        return this.next.GetSocket();
    }

    /// <summary>
    /// Builds a fresh chain with revocation off and validity dates ignored. The certificate counts
    /// as self-signed only when the chain has one element and its issuer and subject names are
    /// equal.
    /// </summary>
    public static bool IsSelfSigned(X509Certificate cert)
    {
        using var chain = new X509Chain();

        chain.ChainPolicy = new X509ChainPolicy()
        {
            RevocationMode = X509RevocationMode.NoCheck,
            VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid,
        };

        chain.Build(new X509Certificate2(cert));

        return chain.ChainElements.Count == 1 && cert.Issuer == cert.Subject;
    }

    public override async Task SendEofAsync(CancellationToken cancellationToken)
    {
        // After disposal, Stream falls back to the wrapped connection's stream, and a later call
        // goes straight to the wrapped end of data.
        if (this.sslStream != null)
        {
            // The TLS end of data (close_notify), which servers such as vsftpd wait for before the TCP end.
            await this.sslStream.ShutdownAsync();
            await this.sslStream.DisposeAsync();
            this.sslStream = null;
        }

        await this.next.SendEofAsync(cancellationToken);
    }
}
