/*
 * Builds a throwaway PKI once per test run and shares it with every class in the "pki" collection.
 * It creates a self-signed root and four certificates issued from it, writes PEM copies for
 * openssl, and adds the certificates to the current user's Root and My stores. Every CN carries an
 * eight-character random Id, so store lookups find only this run's certificates. Dispose stops the
 * helper hosts, takes the certificates out of both stores and deletes the PEM folder.
 */
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

// The certificate stores, the log settings and the test hosts are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests;

/// <summary>
/// A small PKI for the tests: a root trusted in CurrentUser\Root; a signer, a revoked signer and a
/// qualified signer with their keys in CurrentUser\My; a TSA certificate (public part in My too),
/// and PEM files of the root and the TSA for openssl. All is removed again at the end.
/// </summary>
public sealed partial class Pki : IDisposable
{
    /// <summary>
    /// The first eight hex digits of a new GUID, appended to every CN.
    /// </summary>
    public readonly string Id = Guid.NewGuid().ToString("N")[..8];
    public readonly string Dir = Directory.CreateTempSubdirectory("pki").FullName;
    public readonly X509Certificate2 Root, Signer, Revoked, Qualified, Tsa;

    public string SignerCN => "Security Test Signer " + Id;
    public string RevokedCN => "Security Test Revoked " + Id;
    public string QualifiedCN => "Security Test Qualified " + Id;

    public Pki()
    {
        RSA rootKey = RSA.Create(2048);
        var rootRequest = new CertificateRequest("CN=Security Test Root " + Id, rootKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // A critical CA constraint with no path-length limit.
        rootRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        rootRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        rootRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(rootRequest.PublicKey, false));
        // The root's validity starts two days back, before the issued certificates' one day back,
        // so every child lies inside the root's period.
        Root = rootRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-2), DateTimeOffset.UtcNow.AddYears(1));

        Signer = Issue(SignerCN);
        Revoked = Issue(RevokedCN);
        // QcStatements value: a SEQUENCE of two inner SEQUENCEs, each holding only a statement OID
        // with no statement info.
        var qcStatements = new AsnWriter(AsnEncodingRules.DER);
        using (qcStatements.PushSequence())
        {
            foreach (string statement in new[] { "0.4.0.1862.1.1", "0.4.0.1862.1.4" })
            {
                using (qcStatements.PushSequence()) qcStatements.WriteObjectIdentifier(statement);
            }
        }
        // 1.3.6.1.5.5.7.1.3 is the qcStatements extension, added as non-critical.
        Qualified = Issue(QualifiedCN, new X509Extension("1.3.6.1.5.5.7.1.3", qcStatements.Encode(), false));
        // A critical extended key usage limited to time stamping.
        Tsa = Issue("Security Test TSA " + Id, new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.8") }, true));

        File.WriteAllText(Path.Combine(Dir, "ca.crt"), Root.ExportCertificatePem());
        File.WriteAllText(Path.Combine(Dir, "ca.key"), rootKey.ExportPkcs8PrivateKeyPem());
        File.WriteAllText(Path.Combine(Dir, "tsa.crt"), Tsa.ExportCertificatePem());
        File.WriteAllText(Path.Combine(Dir, "tsa.key"), Tsa.GetRSAPrivateKey().ExportPkcs8PrivateKeyPem());
        File.WriteAllText(Path.Combine(Dir, "signer.crt"), Signer.ExportCertificatePem());
        File.WriteAllText(Path.Combine(Dir, "revoked.crt"), Revoked.ExportCertificatePem());

        Change(StoreName.Root, s => s.Add(Root));
        // LoadCertificate on the raw bytes carries no key, so My gets the TSA's public part only;
        // its key exists only as tsa.key.
        Change(StoreName.My, s => s.AddRange(new X509Certificate2Collection { Signer, Revoked, Qualified, X509CertificateLoader.LoadCertificate(Tsa.RawData) }));
    }

    /// <summary>
    /// A certificate issued by the root, with its key.
    /// </summary>
    public X509Certificate2 Issue(string cn, params X509Extension[] extra)
    {
        using RSA key = RSA.Create(2048);
        var request = new CertificateRequest("CN=" + cn + ", O=Security Tests", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(Root, true, false));
        foreach (X509Extension extension in extra) request.CertificateExtensions.Add(extension);
        // Eight random bytes with the top bit cleared and 0x10 set keep the DER serial positive
        // with no leading zero byte; for example 0x8A becomes 0x1A.
        byte[] serial = RandomNumberGenerator.GetBytes(8);
        serial[0] = (byte)(serial[0] & 0x7F | 0x10);
        using X509Certificate2 issued = request.Create(Root, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), serial);
        // Round trip through PFX: PersistKeySet gives a persisted key that is not tied to the RSA
        // object disposed here, and Exportable lets the key be exported to PEM later.
        return X509CertificateLoader.LoadPkcs12(issued.CopyWithPrivateKey(key).Export(X509ContentType.Pfx), null,
            X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
    }

    public string PemPath(string name) => Path.Combine(Dir, name);

    /// <summary>
    /// Opens a current-user store read-write for a single change and closes it when done.
    /// </summary>
    static void Change(StoreName name, Action<X509Store> change)
    {
        using var store = new X509Store(name, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        change(store);
    }

    public void Dispose()
    {
        // Hosts stop first; then the same certificate objects that were added are removed from My
        // and Root.
        StopHosts();
        Change(StoreName.My, s => s.RemoveRange(new X509Certificate2Collection { Signer, Revoked, Qualified, Tsa }));
        Change(StoreName.Root, s => s.Remove(Root));
        Directory.Delete(Dir, true);
    }
}

/// <summary>
/// Binds the name "pki" to one Pki instance that xUnit creates before the first test of the
/// collection and disposes after the last.
/// </summary>
[CollectionDefinition("pki")]
public class PkiCollection : ICollectionFixture<Pki> { }
