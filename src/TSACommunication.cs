using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Security.Principal;
using System.Reflection;
using com.renterix.security;
using com.renterix.security.Exceptions;
using com.renterix.security.Mensajes;

namespace com.renterix
{
/* ---------------------------------------------------------------------
 * Class: TSACommunication
 *
 * Request a TSA for sending a timestamp of a data 
 * introduced in a requets
 *---------------------------------------------------------------------*/

    public class TSACommunication : com.renterix.security.BaseImp
    {

        #region <Variables>
        private List<StadisticsEvent> events = new List<StadisticsEvent>();
        /// <summary>
        /// Set when GetTimeStampFromTSA opens its event. MakeTSARequest and AnalizaTSAResponse
        /// close that same event on failure, so they depend on it being set first.
        /// </summary>
        private int indexEventTSACommunication;

        private String pathTSAResponse = String.Empty;
        /// <summary>
        /// Written by the RequestTSAfor* builders and read by AnalizaTSAResponse. One instance must
        /// therefore not run two requests at the same time.
        /// </summary>
        private byte[] messageImprintReqTSA;
        private String host;
        /// <summary>
        /// Used only in log messages; the request itself goes to Host.
        /// </summary>
        private long port;
        private String proxy_username;
        private String proxy_password;
        private String statusDescription;
        private String response;

        #endregion

        #region <Propiedades>

        /// <summary>
        /// Passed to WebRequest.Create, so it must be an absolute URL that already includes any
        /// port.
        /// </summary>
        public String Host
        {
            get { return host; }
            set { host = value; }
        }

        public long Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// A blank value is replaced by the default network user on the first request and stays
        /// replaced.
        /// </summary>
        public String Proxy_Username
        {
            get { return proxy_username; }
            set { proxy_username = value; }
        }

        public String proxy_Password
        {
            get { return proxy_password; }
            set { proxy_password = value; }
        }

        public String StatusDescription
        {
            get { return statusDescription; }
            set { statusDescription = value; }
        }

        /// <summary>
        /// Body of the last TSA reply, read as code page 1252 text, one char per byte, so char
        /// offsets match byte offsets.
        /// </summary>
        public String Response
        {
            get { return response; }
            set { response = value; }
        }

        public System.Collections.Generic.List<StadisticsEvent> Events
        {
            get { return events; }
            set { events = value; }
        }

        public String PathTSAResponse
        {
            get { return pathTSAResponse; }
            set { pathTSAResponse = value; }
        }

        #endregion



        #region <HTTP TSA>

        /******************************************************************
        * Method name tsaHTTPRequest 
        * Icoming Params
        *   - ReqData.-   Timestamp request
        * 
        * This method sends the request to the TSA Host and keeps
        * the answer of the TSA in 'Response'.
        * The type of thins contents a HTTP request.
        * The HTTP  header will by POST.
        * Content type will be : application/timestamp-query
        * Content length will be the request length
        * The body wiil content the request
        * If the first try fails, the request is sent once more.
        ******************************************************************/

        private void tsaHTTPRequest(Byte[] reqData)
        {
            WriteEventLog(GetResult(Literales._300011(host, port)),MethodBase.GetCurrentMethod());

            // At most two attempts. The first failure is logged and retried; the second is
            // rethrown to the caller.
            bool isFirst = true;
            while (true)
            {
                try
                {

                    // ----------------------------------------
                    // PROPIEDADES DE PROXY
                    // ----------------------------------------

                    IWebProxy proxyWeb = GetProxyOfCall(host);

                    // The fallback writes into the field, so later requests on this instance reuse
                    // the value instead of checking again.
                    if (proxy_username == null || proxy_username == string.Empty || proxy_username.Trim().Length == 0)
                    {
                        // este 'if' es para computadoras que tengan el User de la red.
                        proxy_username = CredentialCache.DefaultNetworkCredentials.UserName;
                    }

                    if (proxy_password == null || proxy_password == string.Empty || proxy_password.Trim().Length == 0)
                    {
                        // este 'if' es para computadoras que tengan el pass de la red.
                        proxy_password = CredentialCache.DefaultNetworkCredentials.Password;
                    }

                    // Set even when the fallback produced empty strings.
                    proxyWeb.Credentials = new NetworkCredential(proxy_username, proxy_password);


                    HttpWebRequest reqTSA = WebRequest.Create(host) as HttpWebRequest;

                    reqTSA.Proxy = proxyWeb;
                    reqTSA.Method = "POST";
                    reqTSA.ContentType = "application/timestamp-query";
                    // Must be set before GetRequestStream. The body is exactly the request bytes.
                    reqTSA.ContentLength = reqData.Length;

                    Stream stOut = reqTSA.GetRequestStream();
                    stOut.Write(reqData, 0, reqData.Length);
                    stOut.Close();

                    // Error status codes surface as a WebException from GetResponse and count as a
                    // failed attempt.
                    HttpWebResponse responseTSA = reqTSA.GetResponse() as HttpWebResponse;
                    statusDescription = responseTSA.StatusDescription;
                    Stream stIn = responseTSA.GetResponseStream();

                    //NOTA: La respuesta de la TSA se lee con la codificacion 1252
                    //      para conservar cada byte como un caracter.
                    Encoding encoding = Encoding.GetEncoding(1252);
                    StreamReader sr = new StreamReader(stIn, encoding);

                    response = sr.ReadToEnd();
                    responseTSA.Close();
                    stIn.Close();
                    sr.Close();
                    // The loop is left only after a full read; otherwise the catch chooses between
                    // retry and rethrow.
                    break;
                }
                catch (Exception e)
                {
                    //si error retry y segundo error lanza el error 
                    if (isFirst)
                    {
                        isFirst = false;
                        WriteEventLog(GetResult(Literales._300012(host, port)), MethodBase.GetCurrentMethod());

                    }
                    else
                    {
                        throw e;
                    }
                }
            }

            // Runs only after a successful attempt, because a rethrown failure skips it.
            SaveTSAResponse();

        }

        /// <summary>
        /// Writes Response to PathTSAResponse as 1252 bytes. It is skipped when the path or the
        /// response is empty, and write errors are only logged, never passed to the caller.
        /// </summary>
        private void SaveTSAResponse()
        {
            
            if (pathTSAResponse != String.Empty && pathTSAResponse != null)
            {
                if (Response != null && Response.Length > 0)
                {
                    try
                    {
                        AuxFunctions aux = new AuxFunctions();
                        aux.writeFile(Encoding.GetEncoding(1252).GetBytes(Response), pathTSAResponse);
                        WriteEventLog(GetResult(Literales._300013(pathTSAResponse)), MethodBase.GetCurrentMethod());
                    }
                    catch (Exception ex)
                    {
                        WriteEventLog(GetResult(Literales._300014(pathTSAResponse, ex.Message)), MethodBase.GetCurrentMethod());
                    }
                }
            }
        }

        #endregion


        #region <TSA>

        /******************************************************************
         * Method name: GetTimeStampFromTSA 
         *
         * Icoming Params
         *   - algo.- The hashing algorithm
         *   - dataToBeSigned.- Data to be signed
         * Outgoing Params
         *   - Sign .- This data contains the token of the 
         *             data signed by the TSA.
         * 
         * This method returns the bytes that describes
         * the moment of the signing.
         * Sending a data to an TSA means that 
         * a certified entity came to signing 
         * the data introduced in the request
         ******************************************************************/
        public byte[] GetTimeStampFromTSA(byte[] dataToBeSigned, String algo)
        {
          
            // Each failure branch below closes this event with its own result and returns null.
            indexEventTSACommunication = StartStadisticsEvent(ref events, BaseImp.StadisticsEventType._7_RequestTsa);
            byte[] TSAResp = null;
            byte[] Sign = null;

            try
            {
                byte[] TSAReq = MakeTSARequest(dataToBeSigned, algo);
                if (TSAReq == null)
                {

                    resultEvent = GetResult(Literales._300001);
                    EndStadisticsEvent(ref events, indexEventTSACommunication, resultEvent);
                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                    return null;
                }

                // Throws after two failed attempts. The catch below then turns that into null.
                tsaHTTPRequest(TSAReq);

                // Exact match on the reason phrase, so a reply with any other wording is rejected.
                if (StatusDescription != "OK")
                {
                    resultEvent = GetResult(Literales._300002(StatusDescription));
                    EndStadisticsEvent(ref events, indexEventTSACommunication, resultEvent);
                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                    return null;
                }

                WriteEventLog(GetResult(Literales._300015(host, port)), MethodBase.GetCurrentMethod());

                //Si la respuesta es menor a 25 quiere decir que o hay un problema en la TSA o que el servidor
                //es un firewall que ha bloqueado la llamada
                if (Response.Length < 25)
                {
                    
                    resultEvent = GetResult(Literales._300003(host, port));
                    EndStadisticsEvent(ref events, indexEventTSACommunication, resultEvent);
                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                    return null;

                }

                // Turns the text back into bytes with the same code page used to read it.
                TSAResp = Encoding.GetEncoding(1252).GetBytes(Response);

                // Returns null when the reply lacks the request's imprint, and that null is passed
                // on to the caller.
                Sign = AnalizaTSAResponse(TSAResp);          
                resultEvent = GetResult(Literales._300004);
                EndStadisticsEvent(ref events, indexEventTSACommunication, resultEvent);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return Sign;
            }
            catch (Exception ex)
            {
                
                resultEvent = GetResult(Literales._300005(ex.Message));
                EndStadisticsEvent(ref events, indexEventTSACommunication, resultEvent);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

            }

            return null;


        }



        /******************************************************************
         * Method name: analizaTSAResponse
         *
         * Icoming Params
         *   - TSAResp.- Bytes with the answer of the TSA
         * Outgoing Params
         *   - TSAResp .- This data contains the hashed bytes needed in the signer
         * 
         * This method returns the answer of the TSA query.
         ******************************************************************/
        internal byte[] AnalizaTSAResponse(byte[] TSAResp)
        {
            // Requires MakeTSARequest to have run on this instance, since it compares against the
            // imprint that call stored.
            WriteEventLog(GetResult(Literales._300019), MethodBase.GetCurrentMethod());

            AuxFunctions aux = new AuxFunctions();

            String messageImprintText = aux.FromBytesToString(messageImprintReqTSA);
            String responseText = aux.FromBytesToString(TSAResp);


            // Substring search over the whole reply, so the imprint may sit at any position.
            if (!responseText.Contains(messageImprintText))
            {
                
                resultEvent = GetResult(Literales._300006);
                EndStadisticsEvent(ref events, indexEventTSACommunication, resultEvent);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return null;
            }


            char[] tokenChar = null;
            // el '4' son: '02 58 00 00'
            int tokenLength = aux.FromBytesToInt(TSAResp, 11, 2) + 4;
            tokenChar = new char[tokenLength];
            // The reply must hold at least 9 + tokenLength chars. A shorter one throws
            // ArgumentOutOfRangeException, which GetTimeStampFromTSA turns into null.
            responseText.CopyTo(9, tokenChar, 0, tokenLength);

            //NOTA: Se fuerza la codificacion iso-8859-1 al pasar de caracteres a binario
            return Encoding.GetEncoding("iso-8859-1").GetBytes(tokenChar);



        }

        #endregion



        #region <TSA request>
        /******************************************************************
         * Method name: MakeTSARequest
         *
         * Icoming Params
         *   - algoritmo.- The hashing algorithm
         *   - dataToBeSigned.- Data to be signed
         * Outgoing Params
         *   - data .- This data contains the hashed bytes needed in the request
         * 
         * This method returns the hashed bytes needed in the request to the TSA.
         ******************************************************************/
        internal byte[] MakeTSARequest(byte[] dataToBeSigned, String algoritmo)
        {

            // dataToBeSigned is copied verbatim into the hash slot of the request, so callers pass
            // an already computed hash, not raw data.
            WriteEventLog(GetResult(Literales._300017(algoritmo,dataToBeSigned)), MethodBase.GetCurrentMethod());

            SignerImp tsasigner = new SignerImp();
          
            // Null or empty input returns null before the algorithm or length checks.
            if (dataToBeSigned == null || dataToBeSigned.Length == 0)
            {
               
                resultEvent = GetResult(Literales._300007);
                EndStadisticsEvent(ref events, indexEventTSACommunication, resultEvent);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return null;
            }

            if (algoritmo == String.Empty || algoritmo == null || algoritmo.Trim().Length == 0)
            {

                resultEvent = GetResult(Literales._300008);
                EndStadisticsEvent(ref events, indexEventTSACommunication, resultEvent);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return null;
            }

            // Any result other than 1 is treated as a length mismatch for the named algorithm.
            if (tsasigner.CheckHashLongitud(dataToBeSigned, algoritmo) != 1)
            {
               
                resultEvent = GetResult(Literales._300009(dataToBeSigned.Length, algoritmo));
                EndStadisticsEvent(ref events, indexEventTSACommunication, resultEvent);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return null;
            }

            try
            {
                // Names match exactly and are case-sensitive. An unlisted name falls through to
                // null, which GetTimeStampFromTSA reports as a failed request.
                switch (algoritmo)
                {

                    case "MD5":
                        return RequestTSAforMD5(dataToBeSigned);

                    case "SHA1":
                        return RequestTSAforSHA1(dataToBeSigned);

                    case "SHA256":
                        return RequestTSAforSHA256(dataToBeSigned);

                    case "SHA384":
                        return RequestTSAforSHA384(dataToBeSigned);

                    case "SHA512":
                        return RequestTSAforSHA512(dataToBeSigned);

                }
            }
            catch (Exception ex)
            {
                resultEvent = GetResult(Literales._300010(ex.Message));
                EndStadisticsEvent(ref events, indexEventTSACommunication, resultEvent);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
            }

            return null;


        }


        /******************************************************************
         * Method name: RequestTSAforMD5 
         *
         * Icoming Params
         *   - hashMD5.- Hasing to sign bytes array
         * Outgoing Params
         *   - idData .- This data contains the needed data to the TSA request
         *              with the MD5 hash algorithm
         * 
         * This method returns the needed data to the TSA request
         * with the MD5 hash algorithm
         ******************************************************************/
        private byte[] RequestTSAforMD5(byte[] hashMD5)
        {
            //Estas secuencias de numeros que viene aqui son los famosos OID ,elementos que tienen un significado concreto, propios de X.509=PKI
            Byte[] Ver = { 0x02, 0x01, 0x01 };
            Byte[] CertReq = {0x01,0x01,0xff};

            // Fixed at 2 + 3 + 18 + 16 + 3 = 42, so the hash must be 16 bytes. A longer hash makes
            // CopyTo throw; a shorter one leaves zeros at the end. The size is not derived from
            // the pieces, so changing any piece means changing it by hand.
            Byte[] TSARequestHead = new byte [42];
          
           
            Byte[] messageImprintTag = { 0x30, 0x20, 0x30, 0x0C, 0x06, 0x08, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x02, 0x05, 0x05, 0x00, 0x04, 0x10 };
            Byte[] idData = new byte[2] { 0x30, 0x28 };

            // Pieces are written back to back in this order; each offset is the sum of the lengths
            // before it.
            idData.CopyTo(TSARequestHead, 0);
            Ver.CopyTo(TSARequestHead, idData.Length);
            messageImprintTag.CopyTo(TSARequestHead, idData.Length + Ver.Length);
            hashMD5.CopyTo(TSARequestHead, idData.Length + Ver.Length + messageImprintTag.Length);
            CertReq.CopyTo(TSARequestHead, idData.Length + Ver.Length + messageImprintTag.Length + hashMD5.Length);
            
            // Stores tag plus hash as the imprint that AnalizaTSAResponse later searches for, so
            // it must follow any change to the tag.
            messageImprintReqTSA = null;
            messageImprintReqTSA = new byte[messageImprintTag.Length + hashMD5.Length];
            messageImprintTag.CopyTo(messageImprintReqTSA, 0);
            hashMD5.CopyTo(messageImprintReqTSA, messageImprintTag.Length);

           
            WriteEventLog(GetResult(Literales._300018), MethodBase.GetCurrentMethod());
           
            return TSARequestHead;
        }

        /******************************************************************
         * Method name: RequestTSAforSHA1 
         *
         * Icoming Params
         *   - hashSHA1.- Hasing to sign bytes array
         * Outgoing Params
         *   - idData .- This data contains the needed data to the TSA request
         *              with the SHA-1 hash algorithm
         * 
         * This method returns the needed data to the TSA request
         * with the SHA-1 hash algorithm
         ******************************************************************/
        private byte[] RequestTSAforSHA1(byte[] hashSHA1)
        {
            Byte[] Ver = { 0x02, 0x01, 0x01 };
            Byte[] CertReq = { 0x01, 0x01, 0xff };
            // Fixed at 2 + 3 + 15 + 20 + 3 = 43, so the hash must be 20 bytes.
            Byte[] TSARequestHead = new byte[43];
         
            
            Byte[] messageImprintTag = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2B, 0x0E, 0x03, 0x02, 0x1A, 0x05, 0x00, 0x04, 0x14 };
            

            Byte[] idData = new byte[2] { 0x30, 0x29 };

            idData.CopyTo(TSARequestHead, 0);
            Ver.CopyTo(TSARequestHead, idData.Length);
            messageImprintTag.CopyTo(TSARequestHead, idData.Length + Ver.Length);
            hashSHA1.CopyTo(TSARequestHead, idData.Length + Ver.Length + messageImprintTag.Length);
            CertReq.CopyTo(TSARequestHead, idData.Length + Ver.Length + messageImprintTag.Length + hashSHA1.Length);

            // Same imprint rule as the MD5 builder.
            messageImprintReqTSA = null;
            messageImprintReqTSA = new byte[messageImprintTag.Length + hashSHA1.Length];
            messageImprintTag.CopyTo(messageImprintReqTSA, 0);
            hashSHA1.CopyTo(messageImprintReqTSA, messageImprintTag.Length);

          
            WriteEventLog(GetResult(Literales._300018), MethodBase.GetCurrentMethod());

            return TSARequestHead;
        }

        /******************************************************************
         * Method name: RequestTSAforSHA256 
         *
         * Icoming Params
         *   - hashSHA256.- Hasing to sign bytes array
         * Outgoing Params
         *   - idData .- This data contains the needed data to the TSA request
         *              with the SHA-256 hash algorithm
         * 
         * This method returns the needed data to the TSA request
         * with the SHA-256 hash algorithm
         ******************************************************************/
        private byte[] RequestTSAforSHA256(byte[] hashSHA256)
        {
            Byte[] Ver = { 0x02, 0x01, 0x01 };
            Byte[] CertReq = { 0x01, 0x01, 0xff };
            // Fixed at 2 + 3 + 19 + 32 + 3 = 59, so the hash must be 32 bytes.
            Byte[] TSARequestHead = new byte[59];
          
            
            Byte[] messageImprintTag = { 0x30, 0x31, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
           
            Byte[] idData = new byte[2] { 0x30, 0x39 };

            idData.CopyTo(TSARequestHead, 0);
            Ver.CopyTo(TSARequestHead, idData.Length);
            messageImprintTag.CopyTo(TSARequestHead, idData.Length + Ver.Length);
            hashSHA256.CopyTo(TSARequestHead, idData.Length + Ver.Length + messageImprintTag.Length);
            CertReq.CopyTo(TSARequestHead, idData.Length + Ver.Length + messageImprintTag.Length + hashSHA256.Length);

            // Same imprint rule as the MD5 builder.
            messageImprintReqTSA = null;
            messageImprintReqTSA = new byte[messageImprintTag.Length + hashSHA256.Length];
            messageImprintTag.CopyTo(messageImprintReqTSA, 0);
            hashSHA256.CopyTo(messageImprintReqTSA, messageImprintTag.Length);


            WriteEventLog(GetResult(Literales._300018), MethodBase.GetCurrentMethod());

           
            return TSARequestHead;

        }

        /******************************************************************
         * Method name: RequestTSAforSHA384 
         *
         * Icoming Params
         *   - hashSHA384.- Hasing to sign bytes array
         * Outgoing Params
         *   - idData .- This data contains the needed data to the TSA request
         *              with the SHA-384 hash algorithm
         * 
         * This method returns the needed data to the TSA request
         * with the SHA-384 hash algorithm
         ******************************************************************/
        private byte[] RequestTSAforSHA384(byte[] hashSHA384)
        {
            Byte[] Ver = { 0x02, 0x01, 0x01 };
            
            Byte[] CertReq = { 0x01, 0x01, 0xff };
            // Fixed at 2 + 3 + 19 + 48 + 3 = 75, so the hash must be 48 bytes.
            Byte[] TSARequestHead = new byte [75];
           
            
            Byte[] messageImprintTag = { 0x30, 0x41, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30 };
           
            Byte[] idData = new byte[2] { 0x30, 0x49 };

            idData.CopyTo(TSARequestHead, 0);
            Ver.CopyTo(TSARequestHead, idData.Length);
            messageImprintTag.CopyTo(TSARequestHead, idData.Length + Ver.Length);
            hashSHA384.CopyTo(TSARequestHead, idData.Length + Ver.Length + messageImprintTag.Length);
            CertReq.CopyTo(TSARequestHead, idData.Length + Ver.Length + messageImprintTag.Length + hashSHA384.Length);

            // Same imprint rule as the MD5 builder.
            messageImprintReqTSA = null;
            messageImprintReqTSA = new byte[messageImprintTag.Length + hashSHA384.Length];
            messageImprintTag.CopyTo(messageImprintReqTSA, 0);
            hashSHA384.CopyTo(messageImprintReqTSA, messageImprintTag.Length);


            WriteEventLog(GetResult(Literales._300018), MethodBase.GetCurrentMethod());

            return TSARequestHead;

        }

        /******************************************************************
         * Method name: RequestTSAforSHA512 
         *
         * Icoming Params
         *   - hashSHA512.- Hasing to sign bytes array
         * Outgoing Params
         *   - idData .- This data contains the needed data to the TSA request
         *              with the SHA-512 hash algorithm
         * 
         * This method returns the needed data to the TSA request
         * with the SHA-512 hash algorithm
         ******************************************************************/
        private byte[] RequestTSAforSHA512(byte[] hashSHA512)
        {
            Byte[] Ver = { 0x02, 0x01, 0x01 };
            Byte[] CertReq = { 0x01, 0x01, 0xff };
            // Fixed at 2 + 3 + 19 + 64 + 3 = 91, so the hash must be 64 bytes.
            Byte[] TSARequestHead = new byte[91];
          
            
            Byte[] messageImprintTag = { 0x30, 0x51, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40 };
           
            Byte[] idData = new byte[2] { 0x30, 0x59};

            idData.CopyTo(TSARequestHead, 0);
            Ver.CopyTo(TSARequestHead, idData.Length);
            messageImprintTag.CopyTo(TSARequestHead, idData.Length + Ver.Length);
            hashSHA512.CopyTo(TSARequestHead, idData.Length + Ver.Length + messageImprintTag.Length);
            CertReq.CopyTo(TSARequestHead, idData.Length + Ver.Length + messageImprintTag.Length + hashSHA512.Length);

            // Same imprint rule as the MD5 builder.
            messageImprintReqTSA = null;
            messageImprintReqTSA = new byte[messageImprintTag.Length + hashSHA512.Length];
            messageImprintTag.CopyTo(messageImprintReqTSA, 0);
            hashSHA512.CopyTo(messageImprintReqTSA, messageImprintTag.Length);


            WriteEventLog(GetResult(Literales._300018), MethodBase.GetCurrentMethod());

            return TSARequestHead;

        }




        #endregion
    }
}
