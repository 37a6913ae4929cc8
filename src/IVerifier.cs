/*
 * Declares the COM-visible verification contract. Content is set by value or by path, and a header
 * and a time stamp may also be set. Verification runs through Verify, the VerifyInit, VerifyUpdate
 * and VerifyFinal members, a hash check or an XML-DSig check. Successive overloads add a
 * time-stamp verification method, OCSP response paths and a ref stadistics string, and each
 * overload has a numbered twin with the same parameters. The verify members return int, while the
 * subjects, the time and Extract return strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("e47426a4-5a40-11dc-93e3-00037af116c5")]
    public interface IVerifier
    {
        string Extract();

        string GetSubject();

        String GetSubjectTimeStamp();

        String GetTime();

        void SetContent(String content);

        void SetContentPath(String contentPath);

        void SetHeader(String header);

        void SetLDAPConf(String conf);

        void SetTimeStamp(String timeStamp);

        /// <summary>
        /// Este metodo es el mismo que SetTimeStamp, pero devolviendo un codigo de error en lugar de void.
        /// </summary>
        int SetTimeStamp1(String timeStamp);

        int Verify(int verificationMethod);

        int Verify(int verificationMethod, int verificationMethodTimeStamp);

        /// <summary>
        /// Verify and VerifyFinal take two OCSP paths, one for the signature and one for the time
        /// stamp, whereas VerifyXMLDSign takes only the signature path.
        /// </summary>
        int Verify(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS);

        /// <summary>
        /// Because stadistics is passed by ref, the callee can hand a new string back to the
        /// caller, including across COM.
        /// </summary>
        int Verify(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics);

        int VerifyFinal(int verificationMethod);

        int VerifyFinal(int verificationMethod, int verificationMethodTimeStamp);

        int VerifyFinal(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS);

        int VerifyFinal(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics);

        /// <summary>
        /// VerifyInit and VerifyUpdate return int here, unlike the void SignInit and SignUpdate in
        /// ISigner.
        /// </summary>
        int VerifyInit();

        int VerifyUpdate(String content);

        /// <summary>
        /// VerifySignHash takes the algorithm and an int flag, but no hash or content argument.
        /// </summary>
        int VerifySignHash(String algorithm, int flag);

        int VerifySignHash(String algorithm, int flag, int verificationMethodTimeStamp);


        int VerifySignHash(String algorithm, int flag, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS);


        int VerifySignHash(String algorithm, int flag, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics);

        /// <summary>
        /// Overloads of this name are told apart by parameter types. The (string, string, int, int)
        /// form takes xmlDSign and xmlFileInput, while the (string, int, int) and (string, int,
        /// int, string) forms take a signed-file path. Swapping a string and an int therefore
        /// selects a different overload.
        /// </summary>
        int VerifyXMLDSign(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp);

        int VerifyXMLDSign(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp);

        int VerifyXMLDSign(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign);

        int VerifyXMLDSign(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign);

        int VerifyXMLDSign(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, ref String stadistics);

        int VerifyXMLDSign(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, ref String stadistics);

        string GetSubjectXML();


        /// <summary>
        /// Verify1 to 4, VerifyFinal1 to 4 and VerifySignHash1 to 4 mirror their overloads in
        /// declaration order.
        /// </summary>
        int Verify1(int verificationMethod);

        int Verify2(int verificationMethod, int verificationMethodTimeStamp);

        int Verify3(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS);

        int Verify4(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics);

        int VerifyFinal1(int verificationMethod);

        int VerifyFinal2(int verificationMethod, int verificationMethodTimeStamp);

        int VerifyFinal3(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS);

        int VerifyFinal4(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics);

        int VerifySignHash1(String algorithm, int flag);

        int VerifySignHash2(String algorithm, int flag, int verificationMethodTimeStamp);

        int VerifySignHash3(String algorithm, int flag, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS);

        int VerifySignHash4(String algorithm, int flag, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics);

        /// <summary>
        /// VerifyXMLDSign1 to 6 mirror the six overloads in declaration order, so numbers 1, 3 and
        /// 6 take xmlDSign and xmlFileInput, while 2, 4 and 5 take PathxmlFileSigned.
        /// </summary>
        int VerifyXMLDSign1(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp);

        int VerifyXMLDSign2(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp);

        int VerifyXMLDSign3(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign);

        int VerifyXMLDSign4(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign);

        int VerifyXMLDSign5(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, ref String stadistics);

        int VerifyXMLDSign6(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, ref String stadistics);



    }
}
