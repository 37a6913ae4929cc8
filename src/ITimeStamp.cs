/*
 * Declares the COM-visible time-stamp contract. It requests a stamp from a host and port for a
 * given hash and algorithm, and reads the subject, time and stamp back as strings. It verifies a
 * stamp with an int method and an optional OCSP path and stadistics string. The numbered methods
 * repeat the overload parameter lists, apart from the differences noted below.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace com.renterix
{
    [ComVisible(true)]
    [Guid("b3f28b3f-56dc-11dc-93de-00037af116c5")]
    public interface ITimeStamp
    {
        int CreateTimeStamp(String host, int port, String xsdUrl, string hash, String algorithm);

        /// <summary>
        /// This overload and the next differ only in whether the last argument is int or long. A
        /// call ending in an int such as 5 binds to tipoTSA here, and only a long such as 5L
        /// reaches the flag overload.
        /// </summary>
        int CreateTimeStamp(String host, int port, String xsdUrl, string hash, String algorithm, int tipoTSA);

        int CreateTimeStamp(String host, int port, String xsdUrl, string hash, String algorithm, long flag);

        int CreateTimeStamp(String host, int port, String xsdUrl, string hash, String algorithm, int tipoTSA, int flag, String pathTSAResponse);

        int CreateTimeStamp(String host, int port, String xsdUrl, string hash, String algorithm, int tipoTSA, int flag, String pathTSAResponse, ref String stadistics);

        String GetSubject();

        String GetTime();

        String GetTimeStamp();

        void SetLDAPConf(String conf);

        int VerifyTimeStamp(String content, int verificationMethod);

        /// <summary>
        /// Takes a .NET X509Certificate2 and an LDAP configuration string, and has no numbered
        /// counterpart.
        /// </summary>
        int isRevoqued(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, string xmlConexLDAP);

        int VerifyTimeStamp(String content, int verificationMethod, String pathOCSPResponse);

        int VerifyTimeStamp(String content, int verificationMethod, String pathOCSPResponse, ref String stadistics);

        int CreateTimeStamp1(String host, int port, String xsdUrl, string hash, String algorithm);

        int CreateTimeStamp2(String host, int port, String xsdUrl, string hash, String algorithm, int tipoTSA);

        /// <summary>
        /// CreateTimeStamp3 takes flag as an int, unlike the long flag of its overload, and
        /// CreateTimeStamp4, which takes both tipoTSA and flag, has no overload counterpart.
        /// </summary>
        int CreateTimeStamp3(String host, int port, String xsdUrl, string hash, String algorithm, int flag);

        int CreateTimeStamp4(String host, int port, String xsdUrl, string hash, String algorithm, int tipoTSA, int flag);

        int CreateTimeStamp5(String host, int port, String xsdUrl, string hash, String algorithm, int tipoTSA, int flag, String pathTSAResponse);

        int CreateTimeStamp6(String host, int port, String xsdUrl, string hash, String algorithm, int tipoTSA, int flag, String pathTSAResponse, ref String stadistics);

        int VerifyTimeStamp1(String content, int verificationMethod);

        int VerifyTimeStamp2(String content, int verificationMethod, String pathOCSPResponse);

        int VerifyTimeStamp3(String content, int verificationMethod, String pathOCSPResponse, ref String stadistics);


    }
}
