/*
 * Reads the Pki fixture's certificates back through CertificatesImp. It covers counts and subjects
 * found by a name filter, optionally narrowed by a store name and a number, and the XML summary of
 * one certificate. It also covers the checks that read the qualified certificate's QcStatements.
 * Filtering on the run's random Id keeps the counts free of other certificates in the stores.
 */
using System.Xml.Linq;
using com.renterix;
using Xunit;

namespace Security.Tests;

[Collection("pki")]
public class CertificatesTests(Pki pki)
{
    [Fact]
    public void CountsAndReadsStoreCertificatesByFilter()
    {
        var certificates = new CertificatesImp();

        Assert.Equal(1, certificates.GetNumCertificates(pki.SignerCN));
        // Id is in the CN of all four certificates Pki adds to My; here "my" with 1 leaves three,
        // "personal" with 0 counts four, and "my" with 2 leaves one.
        Assert.Equal(3, certificates.GetNumCertificates(pki.Id, "my", 1));
        Assert.Equal(4, certificates.GetNumCertificates(pki.Id, "personal", 0));
        Assert.Equal(1, certificates.GetNumCertificates(pki.Id, "my", 2));
        Assert.Equal(pki.Signer.Subject, certificates.GetCertificate(pki.SignerCN, 0));
        // Index 1 is past the single match and yields an empty string rather than an exception.
        Assert.Equal("", certificates.GetCertificate(pki.SignerCN, 1));

        XElement xml = XElement.Parse(certificates.GetCertificate3(pki.SignerCN, 0));
        Assert.Equal(pki.Signer.Subject, (string)xml.Element("CN"));
        Assert.Equal(pki.Signer.SerialNumber, (string)xml.Element("SerialNumber"));
        Assert.Equal(pki.Signer.Thumbprint, (string)xml.Element("Hash"));
        // Purposes lists the key usages that Pki.Issue puts on every issued certificate.
        Assert.Equal("NonRepudiation, DigitalSignature", (string)xml.Element("Purposes"));

        Assert.Equal(0, certificates.GetNumCertificates(pki.Id, "no such store"));
        Assert.Equal("", certificates.GetCertificate(pki.Id, 0, "no such store"));
    }

    [Fact]
    public void ReadsQcStatementsOfQualifiedCertificates()
    {
        var certificates = new CertificatesImp();

        // Only the qualified certificate carries the QcStatements extension, so the plain signer
        // and an unknown name give 0.
        Assert.Equal(1, certificates.IsRecognizedHardwareCertificate(pki.QualifiedCN));
        Assert.Equal(1, certificates.IsRegisterCertificate(pki.QualifiedCN));
        Assert.Equal(1, certificates.IsRegisterCertificate2(pki.Qualified.Issuer, pki.Qualified.SerialNumber));
        Assert.Equal(0, certificates.IsRecognizedHardwareCertificate(pki.SignerCN));
        Assert.Equal(0, certificates.IsRegisterCertificate(pki.SignerCN));
        Assert.Equal(0, certificates.IsRegisterCertificate("no such certificate"));
    }
}
