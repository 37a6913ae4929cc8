/*
 * Exercises the ASN.1 readers on certificates, CMS signatures, timestamp tokens, TSA responses and
 * OCSP responses made by the shared Pki fixture and its TSA. Each getter's output is compared with
 * values computed independently through .NET's own cryptography classes. The tests expect 1 for
 * success, -1 for failure and uppercase hex for byte values, built here with Convert.ToHexString.
 * Each test writes its input files into its own temporary directory, which Dispose deletes.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using com.renterix;
using Xunit;

namespace Security.Tests;

/// <summary>
/// xUnit gives every class in the "pki" collection the same Pki instance and runs them one after
/// another. A new ASN1Tests instance, and so a new directory, is made for each test.
/// </summary>
[Collection("pki")]
public class ASN1Tests(Pki pki) : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("asn1").FullName;

    /// <summary>
    /// Times are converted to UTC and printed to the second with a literal Z, the form the readers'
    /// date getters are compared against. A local 14:30:05 at UTC+2 yields a value ending in
    /// T12:30:05Z.
    /// </summary>
    static string Iso(DateTime time) => time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss'Z'");

    string Write(string name, byte[] data)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, data);
        return path;
    }

    /// <summary>
    /// The TSA stand-in's TimeStampResp for a SHA-256 or an MD5 request.
    /// </summary>
    byte[] TsaResponse(Rfc3161TimestampRequest request)
    {
        using var http = new HttpClient();
        var body = new ByteArrayContent(request.Encode());
        body.Headers.ContentType = new("application/timestamp-query");
        // The request is posted as application/timestamp-query and the body is returned as is.
        // .Result blocks until the HTTP call completes, and the status code is not checked.
        return http.PostAsync(pki.TsaUrl, body).Result.Content.ReadAsByteArrayAsync().Result;
    }

    static Rfc3161TimestampRequest Request(HashAlgorithmName algorithm, byte[] hash) =>
        Rfc3161TimestampRequest.CreateFromHash(hash, algorithm, nonce: new byte[] { 0x12, 0x34, 0x56, 0x78 }, requestSignerCertificates: true);

    [Fact]
    public void CertificateReaderReadsEveryField()
    {
        // A CRL distribution point and a non-CA basic constraints extension are added, so
        // GetCertCRLDistritution and GetCertBases have values to report.
        X509Certificate2 cert = pki.Issue("Security Test Reader " + pki.Id,
            CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(new[] { "http://crl.example/root.crl" }),
            new X509BasicConstraintsExtension(false, false, 0, true));
        var reader = new ASN1CertificateX509();

        // Both the PEM and the DER form must decode. The getters below read the DER one, because
        // it was decoded last.
        Assert.Equal(1, reader.DecodeByPath(Write("cert.pem", Encoding.ASCII.GetBytes(cert.ExportCertificatePem()))));
        Assert.Equal(1, reader.DecodeByPath(Write("cert.der", cert.RawData)));
        Assert.Equal("3", reader.GetCertVersion());
        Assert.Equal(cert.SerialNumber, reader.GetCertSerialNumber());
        Assert.Equal("sha256RSA", reader.GetCertSignatureAlgorithm());
        Assert.Equal(pki.Root.Subject, reader.GetCertIssuer());
        Assert.Equal(Iso(cert.NotBefore), reader.GetCertNotBefore());
        Assert.Equal(Iso(cert.NotAfter), reader.GetCertNotAfter());
        Assert.Equal("Security Test Reader " + pki.Id, reader.GetCertCN());
        Assert.Equal("RSA", reader.GetCertPublicKeyAlgorithm());
        Assert.Equal(Convert.ToHexString(cert.PublicKey.EncodedKeyValue.RawData), reader.GetCertRSAPublicKey());
        Assert.Equal(cert.Thumbprint, reader.GetCertHash());
        // The signature BIT STRING ends the certificate, so its last 256 bytes are the signature
        // when the issuer signs with a 2048-bit RSA key.
        Assert.Equal(Convert.ToHexString(cert.RawData[^256..]), reader.GetCertSignature());
        Assert.Equal("NonRepudiation, DigitalSignature", reader.GetCertPurposes());
        Assert.Equal("http://crl.example/root.crl", reader.GetCertCRLDistritution());
        Assert.Equal("CA=0", reader.GetCertBases());
        Assert.Equal(cert.Subject + "; " + pki.Root.Subject, reader.GetCertRoute());
        // Four extensions are expected, with index 0 being a critical key usage.
        Assert.Equal(4, reader.GetCertNumExts());
        Assert.Equal("2.5.29.15", reader.GetCertExtOID(0));
        Assert.Equal("X509v3 Key Usage", reader.GetCertExtName(0));
        Assert.Equal(1, reader.GetCertExtCritical(0));
        Assert.Contains("Digital Signature", reader.GetCertExtValue(0));
        // An index out of range yields an empty string rather than an exception.
        Assert.Equal("", reader.GetCertExtOID(-1));
        Assert.Equal(0, reader.IsRecognizedHardwareCertificate());

        string exported = Path.Combine(dir, "exported.cer");
        Assert.Equal(1, reader.Export((int)X509ContentType.Cert, "", exported));
        Assert.Equal(cert.Thumbprint, X509CertificateLoader.LoadCertificateFromFile(exported).Thumbprint);

        // Five bytes that are not a certificate must fail with -1. They must also clear the
        // earlier result, so the getters fall back to "" and -1.
        Assert.Equal(-1, reader.DecodeBase64(Convert.ToBase64String(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 })));
        Assert.Equal("", reader.GetCertCN());
        Assert.Equal(-1, reader.GetCertNumExts());
    }

    [Fact]
    public void PKCS7ReaderReadsDetachedAndAttachedSignedData()
    {
        byte[] content = Encoding.ASCII.GetBytes("signed content");
        // Ticks are cut to whole seconds because the signing time is compared through Iso, which
        // prints seconds only. At 10,000,000 ticks per second, a time 0.25 s past a whole second
        // loses 2,500,000 ticks.
        DateTime signingTime = DateTime.UtcNow.AddTicks(-(DateTime.UtcNow.Ticks % TimeSpan.TicksPerSecond));
        byte[] Sign(bool detached)
        {
            var cms = new SignedCms(new ContentInfo(content), detached);
            var signer = new CmsSigner(pki.Signer);
            signer.SignedAttributes.Add(new Pkcs9SigningTime(signingTime));
            cms.ComputeSignature(signer);
            return cms.Encode();
        }
        byte[] detachedCms = Sign(true);
        var reader = new ASN1PKCS7();

        Assert.Equal(1, reader.DecodeBase64(Convert.ToBase64String(detachedCms)));
        Assert.Equal(1, reader.GetIsDetached());
        Assert.Equal("1.2.840.113549.1.7.1", reader.GetOIDContentType());
        Assert.Equal("pkcs7-data", reader.GetNameContentType());
        Assert.Equal(1, reader.GetNumSignersInfo());
        Assert.Equal(1, reader.GetSignerVersion(0));
        Assert.Equal("2.16.840.1.101.3.4.2.1", reader.GetOIDDigestAlgorithm(0));
        Assert.Equal("sha256", reader.GetNameDigestAlgorithm(0));
        Assert.Equal("1.2.840.113549.1.1.1", reader.GetOIDDigestEncryptionAlgorithm(0));
        Assert.Equal("RSA", reader.GetNameDigestEncryptionAlgorithm(0));
        var decoded = new SignedCms();
        decoded.Decode(detachedCms);
        Assert.Equal(Convert.ToHexString(decoded.SignerInfos[0].GetSignature()), reader.GetEncryptedDigest(0));
        Assert.Equal(1, reader.GetSubjectIdentifierType(0));

        // Three signed attributes are expected: contentType and messageDigest, which CmsSigner
        // adds, and the signingTime added here. They are looked up by name so the test does not
        // depend on their order.
        Assert.Equal(3, reader.GetNumSignedAttributes(0));
        var attributes = Enumerable.Range(0, 3).ToDictionary(i => reader.GetNameSignedAttribute(0, i), i => reader.GetValueSignedAttribute(0, i));
        Assert.Equal("1.2.840.113549.1.7.1", attributes["contentType"]);
        Assert.Equal(Iso(signingTime), attributes["signingTime"]);
        // messageDigest must be the SHA-256 of the content in hex, matching the digest algorithm
        // reported above.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(content)), attributes["messageDigest"]);
        Assert.Equal("1.2.840.113549.1.9.5", reader.GetOIDSignedAttribute(0, Enumerable.Range(0, 3).First(i => reader.GetNameSignedAttribute(0, i) == "signingTime")));
        Assert.Equal(0, reader.GetNumUnSignedAttributes(0));

        // The detached signature verifies only with its original content; a single unrelated byte
        // gives 0.
        Assert.Equal(1, reader.GetVerifyGlobalSignatureWithContent(Write("content.txt", content)));
        Assert.Equal(0, reader.GetVerifyGlobalSignatureWithContent(Write("other.txt", new byte[] { 1 })));
        Assert.Equal(pki.SignerCN, reader.GetSignerCertCN(0));
        Assert.Equal(pki.Signer.SerialNumber, reader.GetSignerCertSerialNumber(0));
        Assert.Equal(pki.Signer.Thumbprint, reader.GetSignerCertHash(0));
        Assert.Equal(1, reader.GetNumCertificates());
        Assert.Equal(pki.SignerCN, reader.GetCertCN(0));
        string exported = Path.Combine(dir, "signer.cer");
        Assert.Equal(1, reader.ExportSignerCert(0, (int)X509ContentType.Cert, "", exported));
        Assert.Equal(pki.Signer.Thumbprint, X509CertificateLoader.LoadCertificateFromFile(exported).Thumbprint);

        byte[] attachedCms = Sign(false);
        Assert.Equal(1, reader.DecodeBase64(Convert.ToBase64String(attachedCms)));
        Assert.Equal(0, reader.GetIsDetached());
        Assert.Equal(1, reader.GetVerifyGlobalSignature());
        // With attached content the file argument makes no difference, and verification still
        // succeeds with unrelated bytes.
        Assert.Equal(1, reader.GetVerifyGlobalSignatureWithContent(Write("other.txt", new byte[] { 1 })));
        // SignerInfos end the SignedData, and with no unsigned attributes the signature value ends
        // the SignerInfo. Flipping a bit of the last byte therefore corrupts the signature while
        // the structure still decodes.
        attachedCms[^1] ^= 1;
        Assert.Equal(1, reader.DecodeBase64(Convert.ToBase64String(attachedCms)));
        Assert.Equal(0, reader.GetVerifyGlobalSignature());
    }

    [Fact]
    public void TimeStampTokenReaderReadsTheTSTInfo()
    {
        byte[] hash = SHA256.HashData(Encoding.ASCII.GetBytes("stamped"));
        Rfc3161TimestampRequest request = Request(HashAlgorithmName.SHA256, hash);
        // ProcessResponse checks the response against the request, including nonce and hash, and
        // yields the token the reader decodes.
        Rfc3161TimestampToken token = request.ProcessResponse(TsaResponse(request), out _);
        var reader = new ASN1TimeStampToken();

        Assert.Equal(1, reader.DecodeBase64(Convert.ToBase64String(token.AsSignedCms().Encode())));
        Assert.Equal("1.2.840.113549.1.9.16.1.4", reader.GetOIDIdentifier());
        Assert.Equal("id-smime-ct-TSTInfo", reader.GetOIDNameIdentifier());
        Assert.Equal(1, reader.GetVersion());
        Assert.Equal("1.2.3.4.1", reader.GetPolicy());
        Assert.Equal("SHA256", reader.GethashAlgorithm());
        Assert.Equal(Convert.ToHexString(hash), reader.GethashedMessage());
        Assert.Equal(Convert.ToHexString(token.TokenInfo.GetSerialNumber().ToArray()), reader.GetSerialNumber());
        Assert.Equal(Iso(token.TokenInfo.Timestamp.UtcDateTime), reader.GetGenTime());
        // The expected accuracy of 1500000 is 1.5 seconds counted in microseconds.
        Assert.Equal("1500000", reader.GetAccuracy());
        Assert.Equal(1, reader.GetOrdering());
        Assert.Equal("12345678", reader.GetNonce());
        // The TSA name is expected to equal the subject of the TSA certificate.
        Assert.Equal(pki.Tsa.Subject, reader.GetGeneralName());
        Assert.Equal(0, reader.GetNumExts());
    }

    [Fact]
    public void TSAResponseReaderReadsGrantedAndRejectedResponses()
    {
        byte[] hash = SHA256.HashData(Encoding.ASCII.GetBytes("granted"));
        var reader = new ASN1TSAResponse();

        Assert.Equal(1, reader.DecodeBase64(Convert.ToBase64String(TsaResponse(Request(HashAlgorithmName.SHA256, hash)))));
        Assert.Equal(0, reader.GetStatus());
        Assert.Equal("", reader.GetStatusString());
        Assert.Equal(0, reader.GetStatusPKIFailureInfo());
        Assert.Equal(Convert.ToHexString(hash), reader.GethashedMessage());

        // MD5.HashData gives the 16 bytes an MD5 request needs. The test expects this request to
        // be refused with status 2, the RFC 3161 rejection value, with a status text and no
        // message imprint.
        Assert.Equal(1, reader.DecodeBase64(Convert.ToBase64String(TsaResponse(Request(HashAlgorithmName.MD5, MD5.HashData(hash))))));
        Assert.Equal(2, reader.GetStatus());
        Assert.Equal("Message digest algorithm is not supported.", reader.GetStatusString());
        Assert.Equal(1, reader.GetStatusPKIFailureInfo());
        Assert.Equal("", reader.GethashedMessage());
    }

    [Fact]
    public void OCSPResponseReaderReadsGoodAndRevokedResponses()
    {
        var reader = new ASN1OCSPResponse();

        Assert.Equal(1, reader.DecodeBase64(Convert.ToBase64String(pki.OcspResponse("signer.crt"))));
        Assert.Equal(0, reader.GetStatus());
        Assert.Equal("1.3.6.1.5.5.7.48.1.1", reader.GetOIDIdentifier());
        Assert.Equal("Basic OCSP Response", reader.GetOIDNameIdentifier());
        Assert.Equal(1, reader.GetVersion());
        Assert.Equal(1, reader.GetNumExtsResponderID());
        Assert.Equal("2.5.4.3", reader.GetExtOIDResponderID(0));
        Assert.Equal("CN", reader.GetExtNameResponderID(0));
        Assert.Equal(0, reader.GetExtCriticalResponderID(0));
        Assert.Equal(pki.Root.GetNameInfo(X509NameType.SimpleName, false), reader.GetExtValueResponderID(0));
        // The production time is only checked to lie within five minutes of now, which leaves room
        // for clock skew and test duration.
        Assert.InRange(DateTime.Parse(reader.GetProducedAt()).ToUniversalTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
        Assert.Equal(1, reader.GetNumResponses());
        Assert.Equal("SHA1", reader.GetRespCertIDHashAlgorithm(0));
        // A CertID's issuer name hash is the SHA-1 of the issuer's DER-encoded name, which the
        // reader must give as hex.
        Assert.Equal(Convert.ToHexString(SHA1.HashData(pki.Signer.IssuerName.RawData)), reader.GetRespCertIDIssuerNameHash(0));
        Assert.Equal(pki.Signer.SerialNumber, reader.GetRespCertIDSerialNumber(0));
        Assert.Equal(0, reader.GetRespCertStatus(0));
        Assert.Equal("", reader.GetRespCertStatusRevTime(0));
        Assert.NotEqual("", reader.GetRespCertThisUpdate(0));
        Assert.NotEqual("", reader.GetRespCertNextUpdate(0));
        Assert.Equal(1, reader.GetNumExts());
        Assert.Equal("OCSP Nonce", reader.GetExtName(0));
        Assert.Equal("1.2.840.113549.1.1.11", reader.GetSignRespHashOID());
        Assert.Equal("sha256RSA", reader.GetSignRespHashName());
        // 512 characters is the hex length of a 256-byte signature.
        Assert.Equal(512, reader.GetSignatureResponse().Length);
        Assert.Equal(1, reader.GetNumCertificates());
        // The single certificate in the response is expected to be the root's, matching the
        // responder name checked above.
        Assert.Equal(pki.Root.Thumbprint, reader.GetCertHash(0));

        Assert.Equal(1, reader.DecodeBase64(Convert.ToBase64String(pki.OcspResponse("revoked.crt"))));
        Assert.Equal(pki.Revoked.SerialNumber, reader.GetRespCertIDSerialNumber(0));
        Assert.Equal(1, reader.GetRespCertStatus(0));
        // For the revoked certificate, the test expects status 1, the revocation time at second
        // precision and reason 1.
        Assert.Equal(Iso(pki.RevokedAt), reader.GetRespCertStatusRevTime(0));
        Assert.Equal(1, reader.GetRespCertStatusRevReason(0));
    }

    [Fact]
    public void UtilTellsEachFileType()
    {
        var request = Request(HashAlgorithmName.SHA256, SHA256.HashData(new byte[] { 1 }));
        byte[] response = TsaResponse(request);
        var cms = new SignedCms(new ContentInfo(new byte[] { 1 }));
        cms.ComputeSignature(new CmsSigner(pki.Signer));
        var util = new ASN1Util();

        // Each file kind maps to a code from 1 to 5. Text that is none of them gives 0, and a
        // missing path gives -1.
        Assert.Equal(1, util.GetFileType(Write("cert.pem", Encoding.ASCII.GetBytes(pki.Signer.ExportCertificatePem()))));
        Assert.Equal(2, util.GetFileType(Write("signed.p7s", cms.Encode())));
        Assert.Equal(3, util.GetFileType(Write("token.tst", request.ProcessResponse(response, out _).AsSignedCms().Encode())));
        Assert.Equal(4, util.GetFileType(Write("response.tsr", response)));
        Assert.Equal(5, util.GetFileType(Write("response.ocsp", pki.OcspResponse("signer.crt"))));
        Assert.Equal(0, util.GetFileType(Write("text.txt", Encoding.ASCII.GetBytes("plain text"))));
        Assert.Equal(-1, util.GetFileType(Path.Combine(dir, "missing")));
    }

    /// <summary>
    /// Deletes the directory and everything the test wrote into it.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);
}
