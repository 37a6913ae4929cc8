using System;
using System.IO;

namespace com.renterix.security
{
    /// <summary>
    /// Tells which structure a file holds.
    /// </summary>
    public class ASN1Util
    {
        /// <summary>
        /// 1 certificate, 2 PKCS#7 SignedData, 3 timestamp token, 4 TSA response, 5 OCSP response,
        /// 0 none of these, -1 unreadable file.
        /// </summary>
        public int GetFileType(string path)
        {
            if (!File.Exists(path))
            {
                return -1;
            }
            if (new ASN1CertificateX509().DecodeByPath(path) == 1) return 1;
            if (new ASN1TSAResponse().DecodeByPath(path) == 1) return 4;
            if (new ASN1OCSPResponse().DecodeByPath(path) == 1) return 5;
            if (new ASN1TimeStampToken().DecodeByPath(path) == 1) return 3;
            if (new ASN1PKCS7().DecodeByPath(path) == 1) return 2;
            return 0;
        }
    }
}
