/*
 * Checks a certificate's revocation status over OCSP. VerificaCertificadoEnCRL reads host and
 * proxy settings from an organization XML. MakeLDAPRequestOCSP hand-builds a DER OCSPRequest with
 * a SHA-1 CertID and a random nonce, ocspHTTPSRequest posts it and keeps the body as a code page
 * 1252 string, and AnalizaLDAPResponse turns the reply into a result code. A reply counts only
 * when VerificaRespuestaOCSP, using EsResponderOCSP and VerificaFirma, finds a matching nonce and
 * a signature by the issuer or by an OCSP-signing certificate the issuer signed. CertID and Nonce
 * are instance state written while the request is built and read while the reply is analysed, so
 * building must precede analysis on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using com.renterix.security;
using Literales = com.renterix.security.Mensajes.Literales;

namespace com.renterix

{
    /// <summary>
    /// Derives from BaseImp, which supplies WriteEventLog, GetResult, resultEvent and the
    /// statistics-event helpers used throughout.
    /// </summary>
    class OCSPCommunication : BaseImp
    {
        /// <summary>
        /// Index returned by StartStadisticsEvent for the current check; every End and Add call
        /// passes it back to address that same event.
        /// </summary>
        private int indexEventOCSPCommunication;
        /// <summary>
        /// Public so callers can read the events of the last check; VerificaCertificadoEnCRL clears
        /// it at the start of each call.
        /// </summary>
        public List<StadisticsEvent> eventsOCSPCommunication = new List<StadisticsEvent>();

        /// <summary>
        /// Filled only when the reply marks the certificate revoked, and reset to empty before each
        /// request so an earlier revocation does not carry over.
        /// </summary>
        private string revocationTime = String.Empty;
        public string RevocationTime
        {
            get { return revocationTime; }
        }
        /// <summary>
        /// DER CertID SEQUENCE built by MakeLDAPRequestOCSP; AnalizaLDAPResponse searches the reply
        /// for these exact bytes followed by a status tag.
        /// </summary>
        private byte[] CertID;
        /// <summary>
        /// The 64 random bytes sent as the request nonce; VerificaRespuestaOCSP rejects a reply
        /// whose nonce extension differs.
        /// </summary>
        private byte[] Nonce;
        private string pathOCSPResponse = String.Empty;

        /// <summary>
        /// Passed as the full request URI to WebRequest.Create, so it must hold a scheme and path,
        /// not only a host name.
        /// </summary>
        private string host;
        public string Host
        {
            get { return host; }
            set { host = value; }
        }

        /// <summary>
        /// Parsed from the XML and passed to log messages; the request itself goes to the URI held
        /// in host.
        /// </summary>
        private long port;
        public long Port
        {
            get { return port; }
            set { port = value; }
        }

        private string proxyHost;
        public string ProxyHost
        {
            get { return proxyHost; }
            set { proxyHost = value; }
        }

        private long proxyPort;
        public long ProxyPort
        {
            get { return proxyPort; }
            set { proxyPort = value; }
        }

        private string proxyUsername;
        public string ProxyUsername
        {
            get { return proxyUsername; }
            set { proxyUsername = value; }
        }

        /// <summary>
        /// Empty or whitespace values are replaced in ocspHTTPSRequest by the default network
        /// credentials, and the replacement stays in the field for later calls.
        /// </summary>
        private string proxyPassword;
        public string ProxyPassword
        {
            get { return proxyPassword; }
            set { proxyPassword = value; }
        }

        /// <summary>
        /// Set from the HTTP response; VerificaCertificadoEnCRL treats any value other than "OK" as
        /// failure.
        /// </summary>
        private string statusDescription;
        public string StatusDescription
        {
            get { return statusDescription; }
            set { statusDescription = value; }
        }

        /// <summary>
        /// Raw reply body decoded with code page 1252; VerificaCertificadoEnCRL and
        /// SaveOCSPResponse encode it back with the same code page before use.
        /// </summary>
        private string response;

        private string Response
        {
            get { return response; }
            set { response = value; }
        }

        /// <summary>
        /// When set, each reply body that arrives is also written to this path by SaveOCSPResponse.
        /// </summary>
        public string PathOCSPResponse
        {
            get { return pathOCSPResponse; }
            set { pathOCSPResponse = value; }
        }

        /// <summary>
        /// Send request to the OCSP responder.
        /// </summary>
        private void ocspHTTPSRequest(byte[] reqData)
        {

            WriteEventLog(GetResult(Literales._400012(host, port)),
                       MethodInfo.GetCurrentMethod());

            // Allows exactly one retry: the first exception is logged and the loop repeats, the
            // second is rethrown to the caller.
            bool esPrimeraVez = true;
            while (true)
            {
                // The proxy is obtained again on each pass, so the retry builds its request from
                // scratch.
                IWebProxy wp = GetProxyOfCall(host);

                // Falls back to the process's default network credentials when no proxy user is
                // configured; the assignment writes the field, so later calls reuse it.
                if (proxyUsername == null || proxyUsername == String.Empty || proxyUsername.Trim().Length == 0)
                    proxyUsername = CredentialCache.DefaultNetworkCredentials.UserName;
                if (proxyPassword == null || proxyPassword == String.Empty || proxyPassword.Trim().Length == 0)
                    proxyPassword = CredentialCache.DefaultNetworkCredentials.Password;
                wp.Credentials = new NetworkCredential(proxyUsername, proxyPassword);

                try
                {
                    HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(host);
                    request.Proxy = wp;
                    request.Method = "POST";
                    request.ContentType = "application/ocsp-request";
                    // Content length must equal the DER request size, since the whole array is
                    // written in one call below.
                    request.ContentLength = reqData.Length;

                    Stream dataStream = request.GetRequestStream();
                    dataStream.Write(reqData, 0, reqData.Length);
                    dataStream.Close();

                    // This local shadows the response field, so the body is stored through
                    // this.response; GetResponse throws on error statuses and network errors,
                    // which the catch turns into the retry.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    this.statusDescription = response.StatusDescription;

                    Stream responseStream = response.GetResponseStream();
                    // The same code page is used for the reverse conversion, keeping the string's
                    // characters in step with the reply's bytes.
                    Encoding encode = System.Text.Encoding.GetEncoding(1252);
                    StreamReader readStream = new StreamReader(responseStream, encode);
                    this.response = readStream.ReadToEnd();
                    response.Close();
                    responseStream.Close();
                    readStream.Close();
                    break;
                }
                catch (Exception e)
                {
                    if (esPrimeraVez)
                    {
                        esPrimeraVez = false;
                        WriteEventLog(GetResult(Literales._400013(host, port)),
                                   MethodInfo.GetCurrentMethod());
                        continue;
                    }
                    else
                        throw e;
                }
            }

            // Reached only after a successful attempt, since a rethrown exception leaves the
            // method first.
            SaveOCSPResponse();
        }

        private void SaveOCSPResponse()
        {
            // Skips saving when no path is set or the body is empty; a write failure is only
            // logged, so it never changes the check's result.
            if (pathOCSPResponse != String.Empty && pathOCSPResponse != null && Response != null && Response.Length > 0)
            {
                try
                {
                    AuxFunctions af = new AuxFunctions();

                    af.writeFile(System.Text.Encoding.GetEncoding(1252).GetBytes(Response), pathOCSPResponse);
                    
                    WriteEventLog(GetResult(Literales._400014(pathOCSPResponse)),
                    MethodInfo.GetCurrentMethod());
                }
                catch (Exception exc)
                {                    
                    WriteEventLog(GetResult(Literales._400015(pathOCSPResponse,exc.Message)),
                    MethodInfo.GetCurrentMethod());
                }
                
            }
        }

        /// <summary>
        /// This method executes the OCSPCommunication process with the OCSP Server.
        /// </summary>
        internal int VerificaCertificadoEnCRL(string xml, X509Certificate2 certificado,
             X509Certificate2 certIssuer)
        {
            // Result codes: 1 means good, -6 revoked (from AnalizaLDAPResponse), -1 every failure,
            // including any exception caught below.
            byte[] resLdap = null;
            int result = 1;

            // Each call starts a fresh statistics list with one processing event, which every exit
            // path ends.
            ClearStadisticsEvent(ref eventsOCSPCommunication);

            indexEventOCSPCommunication =
                StartStadisticsEvent(ref eventsOCSPCommunication,
                StadisticsEventType.ProcessingEvent);
            try
            {
                OrganizationParser op = new OrganizationParser();
                Organization orga = op.parse(xml);



                this.Host = orga.LDAP_HOST;
                // Convert.ToInt64 with base 10 throws on a non-numeric port, which the catch turns
                // into -1.
                this.Port = Convert.ToInt64(op.parse(xml).LDAP_PORT, 10);
                //Proxy no está implementado en C#
                this.proxyHost = orga.PROXY_HOST;
                // Proxy port stays 0 when the XML gives none.
                this.proxyPort = 0;
                if (op.parse(xml).PROXY_PORT != null && op.parse(xml).PROXY_PORT != String.Empty)
                    this.proxyPort = Convert.ToInt64(op.parse(xml).PROXY_PORT, 10);
                this.proxyUsername = orga.PROXY_USER;
                this.proxyPassword = orga.PROXY_PASSWORD;

                revocationTime = String.Empty;

                // Builds the request and sets CertID and Nonce, read later by AnalizaLDAPResponse
                // and VerificaRespuestaOCSP; null means the inputs were rejected or encoding
                // failed, already logged there.
                byte[] reqLDAP = MakeLDAPRequestOCSP(xml, certificado, certIssuer);
                if (reqLDAP == null)
                {
                    this.resultEvent = GetResult(Literales._400001);

                    EndStadisticsEvent(ref eventsOCSPCommunication,
                                               indexEventOCSPCommunication,
                                               this.resultEvent);
                    WriteEventLog(this.resultEvent,
                               MethodInfo.GetCurrentMethod());
                    return -1;
                }

                // Throws after a second failed attempt; the catch below logs it and the result
                // becomes -1.
                ocspHTTPSRequest(reqLDAP);

                if (this.StatusDescription != "OK")
                {
                    this.resultEvent = GetResult(Literales._400002(this.StatusDescription));

                    EndStadisticsEvent(ref eventsOCSPCommunication,
                                           indexEventOCSPCommunication,
                                           this.resultEvent);
                    WriteEventLog(this.resultEvent,
                               MethodInfo.GetCurrentMethod());
                    return -1;
                }

                WriteEventLog(GetResult(Literales._400016(host, port)), MethodInfo.GetCurrentMethod());

                // Under five characters cannot hold the outer tag and length plus the status tag,
                // length and value the parser indexes, so such a reply is rejected first.
                if (this.Response.Length < 5)
                {
                    this.resultEvent = GetResult(Literales._400003(host, port));

                    EndStadisticsEvent(ref eventsOCSPCommunication,
                                           indexEventOCSPCommunication,
                                           this.resultEvent);
                    WriteEventLog(this.resultEvent,
                               MethodInfo.GetCurrentMethod());
                    return -1;
                }

                // Same code page as the reader, so the parser sees the reply's bytes.
                resLdap = Encoding.GetEncoding(1252).GetBytes(this.Response);

                result = AnalizaLDAPResponse(resLdap, certIssuer);
            }
            catch (Exception e)
            {
                WriteEventLog(GetResult(Literales._400017(host, port, e.Message)),
                           MethodInfo.GetCurrentMethod());
                result = -1;
            }


            // On success the event is closed with the result text; on other results the analysing
            // methods may already have added theirs, so the event is closed without one.
            if (result == 1)
            {
                this.resultEvent = GetResult(Literales._400004(host, port));

                EndStadisticsEvent(ref eventsOCSPCommunication,
                                       indexEventOCSPCommunication,
                                       this.resultEvent);
                WriteEventLog(this.resultEvent,
                           MethodInfo.GetCurrentMethod());
            }
            else
            {
                EndStadisticsEvent(ref eventsOCSPCommunication,
                                       indexEventOCSPCommunication);
            }

            return result;
        }


        /// <summary>
        /// This method creates the Request for the OCSP Server.
        /// </summary>
        /// <returns>The OCSP Request.</returns>
        private byte[] MakeLDAPRequestOCSP(string xml,
            X509Certificate2 certToCheck, X509Certificate2 certIssuer)
        {
            WriteEventLog(GetResult(Literales._400018(certToCheck.SerialNumber,certIssuer.SerialNumber)),
                       MethodInfo.GetCurrentMethod());

            AuxFunctions af = new AuxFunctions();

            // Empty or whitespace XML and missing certificates end the statistics event here and
            // return null, which the caller reports again.
            if (xml == String.Empty || xml.Trim().Length == 0)
            {
                this.resultEvent = GetResult(Literales._400005);

                EndStadisticsEvent(ref eventsOCSPCommunication,
                                           indexEventOCSPCommunication,
                                           this.resultEvent);
                WriteEventLog(this.resultEvent,
                           MethodInfo.GetCurrentMethod());
                return null;
            }

            if (certToCheck == null || certIssuer == null)
            {
                this.resultEvent = GetResult(Literales._400006);

                EndStadisticsEvent(ref eventsOCSPCommunication,
                                           indexEventOCSPCommunication,
                                           this.resultEvent);
                WriteEventLog(this.resultEvent,
                           MethodInfo.GetCurrentMethod());
                return null;
            }

            try
            {
                // Copied unchanged as the first CertID field; it must name the hash used for the
                // two digests below.
                byte[] objHashAlgorithm = { 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00 }; //SHA-1
                // Each hash field is an OCTET STRING: tag 4, length 20, then the 20-byte SHA-1
                // digest, 22 bytes in all.
                byte[] issueNameHash = new byte[22]; issueNameHash[0] = 4; issueNameHash[1] = 20;

                X500DistinguishedName distinguishedName;
                // The issuer name comes from the checked certificate's IssuerName, and its DER
                // bytes are hashed as they are.
                distinguishedName = certToCheck.IssuerName;
                byte[] subject = distinguishedName.RawData;
                byte[] subjectHash = af.Hash(subject, "SHA1");
                subjectHash.CopyTo(issueNameHash, 2);

                byte[] publicKeyHash = new byte[22]; publicKeyHash[0] = 4; publicKeyHash[1] = 20;

                // GetPublicKey returns the key bytes without the algorithm wrapper, which is the
                // value the CertID key hash covers.
                byte[] issuePK = certIssuer.GetPublicKey();
                byte[] issuePKHash = af.Hash(issuePK, "SHA1");
                issuePKHash.CopyTo(publicKeyHash, 2);

                byte[] serialNumber = new byte[] { 0x02, 0x00 }; // inicializacion (veremos a continuacion)
                // SerialNumber is a hex string, two characters per byte; for example "0A1B"
                // becomes bytes 0x0A, 0x1B.
                string sn = certToCheck.SerialNumber;
                byte[] anySerial = new byte[sn.Length / 2];

                //Convierte los valores del numero de serie del certificado en su valor hexadecimal.
                for (int i = 0; i < sn.Length; i = i + 2)
                {
                    anySerial[i / 2] = Convert.ToByte(sn.Substring(i, 2), 16);
                }
                // INTEGER encoding: tag 0x02, one length byte, then the serial bytes; an 8-byte
                // serial gives 10 bytes.
                byte[] serialNumberHash = new byte[anySerial.Length + 2];
                serialNumber[0] = 0x02;
                serialNumber[1] = (byte)(anySerial.Length);
                serialNumber.CopyTo(serialNumberHash, 0);
                anySerial.CopyTo(serialNumberHash, 2);

                // Fixed prefix, kept as given, for the extension block that carries the nonce
                // appended after it.
                byte[] nonceHeader = new byte[] { 0xa2, 0x51, 0x30, 0x4f, 0x30, 0x4d, 0x06, 0x09, 0x2b, 0x06, 0x01, 0x05, 0x05, 0x07, 0x30, 0x01, 0x02, 0x04, 0x40 };
                byte[] nonce = new byte[64];

                // A fresh cryptographic random nonce per request, kept in Nonce for comparison
                // with the reply.
                RandomNumberGenerator rng = RandomNumberGenerator.Create();
                rng.GetBytes(nonce);
                byte[] externalFieldRequest = new byte[nonce.Length + nonceHeader.Length];
                // concatenar los dos arrays
                nonceHeader.CopyTo(externalFieldRequest, 0);
                nonce.CopyTo(externalFieldRequest, nonceHeader.Length);
                Nonce = nonce;
                
                

                CertID = null;
                // Each level below is a SEQUENCE (0x30) with one length byte before its content.
                // For an 8-byte serial: CertID content 11 + 22 + 22 + 10 = 65, CertID 67 bytes,
                // SingleRequest 69, requestList 71.
                CertID = new byte[2 + objHashAlgorithm.Length + issueNameHash.Length + publicKeyHash.Length + serialNumberHash.Length];

                CertID[0] = 0x30;
                CertID[1] = (byte)(objHashAlgorithm.Length + issueNameHash.Length + publicKeyHash.Length + serialNumberHash.Length);
                objHashAlgorithm.CopyTo(CertID, 2);
                issueNameHash.CopyTo(CertID, 2 + objHashAlgorithm.Length);
                publicKeyHash.CopyTo(CertID, 2 + objHashAlgorithm.Length + issueNameHash.Length);
                serialNumberHash.CopyTo(CertID, 2 + objHashAlgorithm.Length + issueNameHash.Length + publicKeyHash.Length);

                byte[] SingleRequest = new byte[2 + CertID.Length];
                SingleRequest[0] = 0x30;
                SingleRequest[1] = (byte)CertID.Length;
                CertID.CopyTo(SingleRequest, 2);

                byte[] requestList = new byte[2 + SingleRequest.Length];
                requestList[0] = 0x30;
                requestList[1] = (byte)SingleRequest.Length;
                SingleRequest.CopyTo(requestList, 2);

                byte[] TBS = null;
                // Continuing that example with the 83-byte nonce block (19 + 64), TBS is 3 + 71 +
                // 83 = 157 bytes, and the length byte after 0x81 is 154.
                int l = (byte)(3 + requestList.Length + externalFieldRequest.Length);

                TBS = new Byte[l];
                TBS[0] = 0x30;
                TBS[1] = 0x81;
                TBS[2] = (byte)(requestList.Length + externalFieldRequest.Length);
                requestList.CopyTo(TBS, 3);
                externalFieldRequest.CopyTo(TBS, 3 + requestList.Length);

                byte[] TBSRequest = null;

                // The outer SEQUENCE wraps TBS the same way, giving 160 bytes with length byte
                // 157; this is the whole OCSPRequest posted, carrying no optionalSignature.
                TBSRequest = new Byte[3 + TBS.Length];
                TBSRequest[0] = 0x30;
                TBSRequest[1] = 0x81;
                TBSRequest[2] = (byte)TBS.Length;
                TBS.CopyTo(TBSRequest, 3);

                return TBSRequest;
            }
            catch (Exception exc)
            {
                // Encoding errors add a result to the event, leaving it open for the caller to
                // end, and fall through to return null.
                this.resultEvent = GetResult(Literales._400007(exc.Message));

                AddResultStadisticsEvent(ref eventsOCSPCommunication,
                                              indexEventOCSPCommunication,
                                              this.resultEvent);
                WriteEventLog(this.resultEvent,
                           MethodInfo.GetCurrentMethod());
            }
            WriteEventLog(GetResult(Literales._400019(certToCheck.SerialNumber,certIssuer.SerialNumber)),
                       MethodInfo.GetCurrentMethod());
            return null;
        }


        private int AnalizaLDAPResponse(byte[] resLDAP, X509Certificate2 certIssuer)
        {
            WriteEventLog(GetResult(Literales._400020),
                             MethodInfo.GetCurrentMethod());
            AuxFunctions af = new AuxFunctions();
            int p = 0;
            int offsetAux = 0;
            // Only the size of the outer length field is needed; p then points at the
            // responseStatus tag, e.g. 30 82 xx xx gives offsetAux 3 and p = 4.
            CalculaLongitudASN(resLDAP, p, ref offsetAux);
            p = p + offsetAux + 1;

            // p moves to the last content byte of responseStatus: for 0A 01 00 at position 4,
            // length 1 and one length byte give p = 6, the status value.
            int longitud = CalculaLongitudASN(resLDAP, p, ref offsetAux);
            p = p + longitud + offsetAux;

            // Status 0 means successful; any other value is logged. The p++ and --p cancel out, so
            // estado is that same byte.
            if (resLDAP[p++] != 0x00)
            {
                int estado = resLDAP[--p];
                this.resultEvent = GetResult(Literales._400008(host,port,estado));

                AddResultStadisticsEvent(ref eventsOCSPCommunication,
                                              indexEventOCSPCommunication,
                                              this.resultEvent);
                WriteEventLog(this.resultEvent,
                           MethodInfo.GetCurrentMethod());
                return -1;
            }

            // Only a response signed for the issuer, that returns the request's nonce if it
            // returns one, gives a status.
            if (!VerificaRespuestaOCSP(resLDAP, certIssuer))
            {
                this.resultEvent = GetResult(Literales._400011);

                AddResultStadisticsEvent(ref eventsOCSPCommunication,
                                              indexEventOCSPCommunication,
                                              this.resultEvent);
                WriteEventLog(this.resultEvent,
                           MethodInfo.GetCurrentMethod());
                return -1;
            }
            // A good status is [0] NULL, bytes 80 00, right after the CertID in the matching
            // SingleResponse, so the search looks for CertID followed by those two bytes.
            byte[] fieldStatus = new byte[2]; fieldStatus[0] = 0x80;

            byte[] esPublico = new byte[CertID.Length + 2];
            Buffer.BlockCopy(CertID, 0, esPublico, 0, CertID.Length);
            Buffer.BlockCopy(fieldStatus, 0, esPublico, CertID.Length, fieldStatus.Length);
            // Both sides become strings so an ordinal substring search can find the byte pattern.
            string sESPublico = af.FromBytesToString(esPublico);
            string res = af.FromBytesToString(resLDAP);

            if (res.IndexOf(sESPublico, StringComparison.Ordinal) != -1)
            {
                this.resultEvent = GetResult(Literales._400009);

                AddResultStadisticsEvent(ref eventsOCSPCommunication,
                                              indexEventOCSPCommunication,
                                              this.resultEvent);

                WriteEventLog(this.resultEvent,
                                MethodInfo.GetCurrentMethod());

                return 1;
            }

            // Revoked is [1] constructed, tag 0xA1, after the CertID; only the tag is matched
            // because its length varies.
            byte[] badFieldStatus = new byte[1]; badFieldStatus[0] = 0xa1;

            esPublico = new byte[CertID.Length + 1];
            Buffer.BlockCopy(CertID, 0, esPublico, 0, CertID.Length);
            Buffer.BlockCopy(badFieldStatus, 0, esPublico, CertID.Length, badFieldStatus.Length);
            sESPublico = af.FromBytesToString(esPublico);
            if (res.Contains(sESPublico))
            {
                p = res.IndexOf(sESPublico, StringComparison.Ordinal);
                // The three skipped positions are the [1] length byte and the GeneralizedTime tag
                // and length; the 15 taken are its YYYYMMDDHHMMSSZ text.
                revocationTime = res.Substring(p + sESPublico.Length + 3, 15);
                this.resultEvent = GetResult(Literales._400010(revocationTime));

                AddResultStadisticsEvent(ref eventsOCSPCommunication,
                                              indexEventOCSPCommunication,
                                              this.resultEvent);

                WriteEventLog(this.resultEvent,
                                MethodInfo.GetCurrentMethod());
                return -6;
            }

            // Neither pattern found, such as an unknown status or a reply for another CertID,
            // counts as failure.
            this.resultEvent = GetResult(Literales._400011);

            AddResultStadisticsEvent(ref eventsOCSPCommunication,
                                              indexEventOCSPCommunication,
                                              this.resultEvent);
            WriteEventLog(this.resultEvent,
                               MethodInfo.GetCurrentMethod());
            return -1;
        }

        /// <summary>
        /// Checks the BasicOCSPResponse: signed by the issuer, or by a certificate in the response
        /// that the issuer signed for OCSP signing (id-kp-OCSPSigning), and its nonce, if any,
        /// equal to the request's.
        /// </summary>
        private bool VerificaRespuestaOCSP(byte[] resLDAP, X509Certificate2 certIssuer)
        {
            try
            {
                // Walks OCSPResponse: skips responseStatus, enters [0] responseBytes, skips the
                // responseType OID and takes the BasicOCSPResponse DER from the OCTET STRING.
                AsnReader response = new AsnReader(resLDAP, AsnEncodingRules.BER).ReadSequence();
                response.ReadEnumeratedBytes();
                AsnReader responseBytes = response.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0, true)).ReadSequence();
                responseBytes.ReadObjectIdentifier();
                byte[] basic = responseBytes.ReadOctetString();

                AsnReader basicResponse = new AsnReader(basic, AsnEncodingRules.BER).ReadSequence();
                // ResponseData starts with an optional [0] version, skipped when present.
                AsnReader data = basicResponse.ReadSequence();
                if (data.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0, true)))
                {
                    data.ReadEncodedValue();
                }
                // responderID, producedAt and responses; then the response extensions, if any.
                data.ReadEncodedValue();
                data.ReadEncodedValue();
                data.ReadEncodedValue();
                // A present [1] extension list is checked: a missing nonce extension is accepted,
                // a different nonce fails.
                if (data.HasData)
                {
                    AuxFunctions af = new AuxFunctions();
                    foreach (X509Extension extension in ASN1Fields.Extensions(data.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 1, true))))
                    {
                        if (extension.Oid.Value == "1.3.6.1.5.5.7.48.1.2" && !af.IsEqualByteArray(extension.RawData, Nonce))
                        {
                            return false;
                        }
                    }
                }

                // Accepts the issuer signing the response directly; basic is passed whole because
                // VerificaFirma reads data, algorithm and signature from it.
                if (VerificaFirma(basic, certIssuer))
                {
                    return true;
                }
                // Skips signatureAlgorithm and signature to reach the optional [0] certs list.
                basicResponse.ReadEncodedValue();
                basicResponse.ReadEncodedValue();
                if (basicResponse.HasData)
                {
                    AsnReader certs = basicResponse.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0, true)).ReadSequence();
                    // Each certificate is tried in turn; the first with the OCSP-signing usage
                    // that the issuer signed and that signed the response gives true, and none
                    // gives false.
                    while (certs.HasData)
                    {
                        byte[] der = certs.ReadEncodedValue().ToArray();
                        X509Certificate2 responder = X509CertificateLoader.LoadCertificate(der);
                        if (EsResponderOCSP(responder) && VerificaFirma(der, certIssuer) && VerificaFirma(basic, responder))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any parse or cryptographic exception is logged and treated as an unverified
                // response.
                WriteEventLog(GetResult(Literales._400017(host, port, exc.Message)),
                           MethodInfo.GetCurrentMethod());
            }
            return false;
        }

        private bool EsResponderOCSP(X509Certificate2 certificado)
        {
            // No Enhanced Key Usage extension means the certificate is not accepted as a delegated
            // responder.
            X509EnhancedKeyUsageExtension usos = certificado.Extensions["2.5.29.37"] as X509EnhancedKeyUsageExtension;
            if (usos == null)
            {
                return false;
            }
            foreach (Oid uso in usos.EnhancedKeyUsages)
            {
                if (uso.Value == "1.3.6.1.5.5.7.3.9")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the signature of SEQUENCE { data, AlgorithmIdentifier, BIT STRING }, a
        /// certificate or a BasicOCSPResponse, with the RSA or ECDSA key of the certificate.
        /// </summary>
        private bool VerificaFirma(byte[] firmado, X509Certificate2 firmante)
        {
            // datos keeps the tag and length of the first element, because the signature covers
            // its full DER encoding.
            AsnReader reader = new AsnReader(firmado, AsnEncodingRules.BER).ReadSequence();
            byte[] datos = reader.ReadEncodedValue().ToArray();
            string algoritmo = reader.ReadSequence().ReadObjectIdentifier();
            int unused;
            byte[] firma = reader.ReadBitString(out unused);

            HashAlgorithmName hash;
            // Each hash groups its RSA PKCS#1 and its ECDSA signature OIDs; any other algorithm
            // gives false without verifying.
            switch (algoritmo)
            {
                case "1.2.840.113549.1.1.5":
                case "1.2.840.10045.4.1":
                    hash = HashAlgorithmName.SHA1;
                    break;
                case "1.2.840.113549.1.1.11":
                case "1.2.840.10045.4.3.2":
                    hash = HashAlgorithmName.SHA256;
                    break;
                case "1.2.840.113549.1.1.12":
                case "1.2.840.10045.4.3.3":
                    hash = HashAlgorithmName.SHA384;
                    break;
                case "1.2.840.113549.1.1.13":
                case "1.2.840.10045.4.3.4":
                    hash = HashAlgorithmName.SHA512;
                    break;
                default:
                    return false;
            }

            // RSA keys are tried first; a certificate with neither key type gives false.
            RSA rsa = firmante.GetRSAPublicKey();
            if (rsa != null)
            {
                return rsa.VerifyData(datos, firma, hash, RSASignaturePadding.Pkcs1);
            }
            ECDsa ecdsa = firmante.GetECDsaPublicKey();
            if (ecdsa != null)
            {
                // ECDSA signatures in certificates and OCSP are DER SEQUENCEs of r and s, hence
                // the Rfc3279DerSequence format.
                return ecdsa.VerifyData(datos, firma, hash, DSASignatureFormat.Rfc3279DerSequence);
            }
            return false;
        }

        /// <summary>
        /// Reads the DER length after the tag at offset and sets indice to the count of length
        /// bytes: 0x81 takes one more byte (30 81 9C gives 156, indice 2), 0x82 two more read by
        /// FromBytesToInt (indice 3), anything else is the short-form length itself (indice 1).
        /// </summary>
        private int CalculaLongitudASN(byte[] cadena, int offset, ref int indice)
        {
            AuxFunctions af = new AuxFunctions();

            int longitud = 0;
            switch (cadena[offset + 1])
            {
                case 0x81:
                    {
                        longitud = cadena[offset + 2];
                        indice = 2;
                    }
                    break;
                case 0x82:
                    {
                        byte[] lengthBytes = new byte[2];
                        lengthBytes[0] = cadena[offset + 2];
                        lengthBytes[1] = cadena[offset + 3];
                        longitud = af.FromBytesToInt(lengthBytes, 0, 2);
                        indice = 3;
                    }
                    break;
                default:
                    {
                        longitud = cadena[offset + 1];
                        indice = 1;
                    }
                    break;
            }
            return longitud;
        }
    }
}
