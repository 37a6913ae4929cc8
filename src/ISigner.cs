/*
 * Declares the COM-visible signing contract. It covers signing set content, signing a supplied
 * hash, building XML-DSig signatures, and reading the results back as strings. Successive
 * overloads add an int flag, an OCSP response path and a ref stadistics string. Each overload also
 * appears as a numbered method with the same parameters, and the numbered set adds
 * issuer-and-serial variants that have no overload. When the interface is exported to COM,
 * overloads of one name receive decorated names, while the numbered methods keep plain, distinct
 * names.
 */
using System;
using System.Runtime.InteropServices;

using System.Security.Cryptography.X509Certificates;
using com.renterix;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("b3f28b3c-56dc-11dc-93de-00037af116c5")]
    public interface ISigner
    {
        int Create();
        int Create(int flag);

        int Create(int flag, String pathOCSPResponse);

        /// <summary>
        /// Because stadistics is passed by ref, the callee may replace the caller's string, and
        /// through COM it travels in both directions.
        /// </summary>
        int Create(int flag, String pathOCSPResponse, ref String stadistics);

        int CreateSignHash(string signerCN, string algo, string hashDocumento);

        int CreateSignHash(string signerCN, string algo, string hashDocumento, int flag);

        int CreateSignHash(string signerCN, string algo, string hashDocumento, string pathOCSPResponse);

        int CreateSignHash(string signerCN, string algo, string hashDocumento, int flag, string pathOCSPResponse);

        int CreateSignHash(string signerCN, string algo, string hashDocumento, int flag, string pathOCSPResponse, ref String stadistics);

        string GetPKCS7();

        string GetSignHash(String algorithm);

        void SetContent(String content);

        void SetContentPath(String contentPath);

        /// <summary>
        /// A signer is chosen by CN here and by issuer and serial number in SetSigner1, and both
        /// take the algorithm as a string and return int.
        /// </summary>
        int SetSigner(string cn, String algorithm);

        int isValidNorevoquedSignerCertificate(String trustedTime, string xmlConexLDAP);

        int SetSigner1(String issuer, string serialNumber, String algorithm);

        void SetLDAPConf(String conf);

        void SignFinal();

        void SignFinal(int flag);

        void SignFinal(String pathOCSPResponse);

        void SignFinal(int flag, String pathOCSPResponse);

        void SignFinal(int flag, String pathOCSPResponse, ref String stadistics);

        /// <summary>
        /// SignInit, SignUpdate and every SignFinal overload return void, so none of them reports a
        /// code through its return value.
        /// </summary>
        void SignInit();

        void SignUpdate(String content);

        /// <summary>
        /// The XML-DSig overloads come in pairs, with and without PathxmlFileSigned; when present,
        /// that path comes right after the input path.
        /// </summary>
        int CreateXMLDSign(String PathxmlFileInput, String SignerCN, int Format);

        int CreateXMLDSign(String PathxmlFileInput, string PathxmlFileSigned, String SignerCN, int Format);

        int CreateXMLDSign(String PathxmlFileInput, String SignerCN, int Format, int flag);

        int CreateXMLDSign(String PathxmlFileInput, string PathxmlFileSigned, String SignerCN, int Format, int flag);

        int CreateXMLDSign(String PathxmlFileInput, String SignerCN, int Format, int flag, String pathOCSPResponse);

        int CreateXMLDSign(String PathxmlFileInput, String SignerCN, int Format, int flag, String pathOCSPResponse, ref String stadistics);

        int CreateXMLDSign(String PathxmlFileInput, string PathxmlFileSigned, String SignerCN, int Format, int flag, String pathOCSPResponse);

        int CreateXMLDSign(String PathxmlFileInput, string PathxmlFileSigned, String SignerCN, int Format, int flag, String pathOCSPResponse, ref String stadistics);

        string GetXMLDSign();

        string GetXMLDSignHash(String algorithm);

        /// <summary>
        /// Create1 to Create4 take the same parameters as the four Create overloads, in the same
        /// order.
        /// </summary>
        int Create1();
        int Create2(int flag);

        int Create3(int flag, String pathOCSPResponse);

        int Create4(int flag, String pathOCSPResponse, ref String stadistics);

        /// <summary>
        /// CreateSignHash1 to 5 mirror the five CreateSignHash overloads. CreateSignHash6 has no
        /// overload counterpart and identifies the signer by issuer and serial number instead of
        /// CN.
        /// </summary>
        int CreateSignHash1(string signerCN, string algo, string hashDocumento);

        int CreateSignHash2(string signerCN, string algo, string hashDocumento, int flag);

        int CreateSignHash3(string signerCN, string algo, string hashDocumento, string pathOCSPResponse);

        int CreateSignHash4(string signerCN, string algo, string hashDocumento, int flag, string pathOCSPResponse);

        int CreateSignHash5(string signerCN, string algo, string hashDocumento, int flag, string pathOCSPResponse, ref String stadistics);

        int CreateSignHash6(string issuer, string serialNumber, string algo, string hashDocumento, int flag, string pathOCSPResponse, ref String stadistics);

        /// <summary>
        /// CreateXMLDSign1 to 8 mirror the eight overloads, though not in declaration order. Number
        /// 6 matches the overload with PathxmlFileSigned and an OCSP path, and number 7 the one
        /// with an OCSP path and stadistics but no signed-file path.
        /// </summary>
        int CreateXMLDSign1(String PathxmlFileInput, String SignerCN, int Format);

        int CreateXMLDSign2(String PathxmlFileInput, string PathxmlFileSigned, String SignerCN, int Format);

        int CreateXMLDSign3(String PathxmlFileInput, String SignerCN, int Format, int flag);

        int CreateXMLDSign4(String PathxmlFileInput, string PathxmlFileSigned, String SignerCN, int Format, int flag);

        int CreateXMLDSign5(String PathxmlFileInput, String SignerCN, int Format, int flag, String pathOCSPResponse);

        int CreateXMLDSign6(String PathxmlFileInput, string PathxmlFileSigned, String SignerCN, int Format, int flag, String pathOCSPResponse);

        int CreateXMLDSign7(String PathxmlFileInput, String SignerCN, int Format, int flag, String pathOCSPResponse, ref String stadistics);

        int CreateXMLDSign8(String PathxmlFileInput, string PathxmlFileSigned, String SignerCN, int Format, int flag, String pathOCSPResponse, ref String stadistics);

        /// <summary>
        /// CreateXMLDSign9 and 10 have no overload counterpart and name the signer by issuer and
        /// serial number.
        /// </summary>
        int CreateXMLDSign9(String PathxmlFileInput, String issuer, string serialNumber, int Format, int flag, String pathOCSPResponse, ref String stadistics);

        int CreateXMLDSign10(String PathxmlFileInput, string PathxmlFileSigned, String issuer, string serialNumber, int Format, int flag, String pathOCSPResponse, ref String stadistics);


        /// <summary>
        /// SignFinal1 to 5 mirror the five SignFinal overloads in order.
        /// </summary>
        void SignFinal1();

        void SignFinal2(int flag);

        void SignFinal3(String pathOCSPResponse);

        void SignFinal4(int flag, String pathOCSPResponse);

        void SignFinal5(int flag, String pathOCSPResponse, ref String stadistics);
    }
}
