namespace com.renterix.security
{
    /// <summary>
    /// The fields of a certificate as CertificatesImp serializes them.
    /// </summary>
    public class Certificate
    {
        public string Version;
        public string SerialNumber;
        public string Issuer;
        public string NotAfter;
        public string NotBefore;
        public string CN;
        public string HashAlgorithm;
        public string Hash;
        public string Purposes;
        public string AlternativeName;
    }
}
