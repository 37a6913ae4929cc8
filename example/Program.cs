// Signs FILE with the certificate of a PFX and verifies the signature:
//   dotnet run --project example -- FILE PFX PASSWORD
using System.Security.Cryptography.X509Certificates;
using com.renterix;

if (args.Length != 3)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- FILE PFX PASSWORD");
    return 2;
}
string file = args[0];

// What the calling program's machine would have done: the certificate and its key in the personal store.
X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12FromFile(args[1], args[2],
    X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
{
    store.Open(OpenFlags.ReadWrite);
    store.Add(certificate);
}

var signer = new SignerImp();
int set = signer.SetSigner(certificate.GetNameInfo(X509NameType.SimpleName, false), "SHA1");
signer.SetContentPath(file);
int created = signer.Create(4);
string pkcs7 = signer.GetPKCS7();

var verifier = new Verifier();
verifier.SetHeader(pkcs7);
verifier.SetContentPath(file);
int verified = verifier.Verify(4);

Console.WriteLine("SetSigner: " + set);
Console.WriteLine("Create(4): " + created);
Console.WriteLine("Verify(4): " + verified);
Console.WriteLine("Signer: " + verifier.GetSubject());
Console.WriteLine("PKCS#7: " + pkcs7);
return verified == 1 ? 0 : 1;
