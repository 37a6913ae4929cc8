namespace com.renterix.security
{
    /// <summary>
    /// The fields of a certificate as CertificatesImp serializes them.
    /// </summary>
    public class Certificate
    {
        public string Version { get; set; }
        public string SerialNumber { get; set; }
        public string Issuer { get; set; }
        public string NotAfter { get; set; }
        public string NotBefore { get; set; }
        public string CN { get; set; }
        public string HashAlgorithm { get; set; }
        public string Hash { get; set; }
        public string Purposes { get; set; }
        public string AlternativeName { get; set; }
    }
}
