/*
 * Declares COM-visible certificate lookups by filter and index, counts by filter, and checks that
 * identify a certificate either by CN or by issuer and serial number. The overloads add an
 * optional store name and, for counts, an int private-key filter.
 */
using System.Runtime.InteropServices;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("b3f28b3a-56dc-11dc-93de-00037af116c5")]
    public interface ICertificates
    {

        string GetCertificate(string filter, int index);
        string GetCertificate(string filter, int index, string store);

        int GetNumCertificates(string filter);
        int GetNumCertificates(string filter, string store);
        int GetNumCertificates(string filter, string store, int filterHasPrivateKey);

        int IsRecognizedHardwareCertificate(string cn);
        int IsRecognizedHardwareCertificate2(string issuer, string serialNumber);

        int IsRegisterCertificate(string cn);
        int IsRegisterCertificate2(string issuer, string serialNumber);

        /// <summary>
        /// Four numbered lookups cover two overload shapes: GetCertificate1 and 3 take a filter and
        /// an index, while 2 and 4 also take a store.
        /// </summary>
        string GetCertificate1(string filter, int index);
        string GetCertificate2(string filter, int index, string store);
        string GetCertificate3(string filter, int index);
        string GetCertificate4(string filter, int index, string store);

        int GetNumCertificates1(string filter);
        int GetNumCertificates2(string filter, string store);
        int GetNumCertificates3(string filter, string store, int filterHasPrivateKey);
    }
}
