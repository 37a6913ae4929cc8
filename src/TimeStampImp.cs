/*
 * Obtains a signed PKCS #7 time-stamp token for a Base64 hash from a time-stamp server, and checks
 * tokens handed back in for verification. CreateTimeStamp checks its arguments, falling back to
 * the host and port in the XML configuration stored by SetLDAPConf. It fetches the token over a
 * binary or an XML channel, checks the token's CMS signature, and then, depending on a flag,
 * checks the signer certificate's validity at the stamped time and its revocation status.
 * VerifyTimeStamp decodes a Base64 token, extracts the signer certificate and time, hands the
 * certificate check to VerifierImp and then checks the signature. Both runs keep the token, the
 * signer subject and the time in instance fields that GetTimeStamp, GetSubject and GetTime read
 * back, so one instance holds only the outcome of its most recent run. Each run also records a
 * statistics event list and returns 1 on success or another code on failure.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Net.Security;

using com.renterix.security;

namespace com.renterix
{
    /// <summary>
    /// Implementa la Interfaz <b>"ITimeStamp"</b>
    /// </summary>
    public class TimeStampImp : BaseImp, ITimeStamp
    {
        /// <summary>
        /// Event lists for the three operations; each run clears its own list, appends its own
        /// events and those copied from the helper objects it calls, and serializes the list into
        /// the caller's statistics string.
        /// </summary>
        public List<StadisticsEvent> eventsVerifyRevocationCertificate = new List<StadisticsEvent>();
        public List<StadisticsEvent> eventsCreateTimeStamp = new List<StadisticsEvent>();
        public List<StadisticsEvent> eventsVerifyTimeStamp = new List<StadisticsEvent>();

        /// <summary>
        /// The revocationTime
        /// </summary>
        private string revocationTime = string.Empty;

        /// <summary>
        /// revocationTime's Property
        /// </summary>
        public string RevocationTime
        {
            // Filled only on the revoked path of isRevoqued; a later check that passes leaves the
            // earlier value here.
            get { return revocationTime; }
            set { revocationTime = value; }
        }

        /// <summary>
        /// The timeStampDataIndex... Used for getting statistics
        /// </summary>
        private int indexEventVerifyRevocationCertificate;
        /// <summary>
        /// Each index is the slot that StartStadisticsEvent returned for the current run, and it is
        /// passed back whenever a result is added to that run or the run is ended.
        /// </summary>
        private int indexEventCreateTimeStamp;
        private int indexEventVerifyTimeStamp;


        /// <summary>
        /// "_TimeStampImp":TimeStamp_B64
        /// </summary>
        private string TimeStamp_B64 = string.Empty;

        /// <summary>
        /// "_TimeStampImp":TimeStamp.
        /// </summary>
        private byte[] TimeStamp;

        /// <summary>
        /// "_TimeStampImp":TimeStamp_Subject.
        /// </summary>
        private string TimeStamp_Subject = string.Empty;

        /// <summary>
        /// "_TimeStampImp":certificateTimeStamp.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate2 certificateTimeStamp;

        /// <summary>
        /// "_TimeStampImp":TimeStamp_Time.
        /// </summary>
        private string TimeStamp_Time = string.Empty;

        /// <summary>
        /// "_TimeStampImp":xmlLDAPConfig.
        /// </summary>
        private string xmlLDAPConfig = string.Empty;

        /// <summary>
        /// TimestampingDelegate's attribute.
        /// </summary>
        private OnTimestamping timestampingDelegate;

        /// <summary>
        /// TimestampingDelegate's Property
        /// </summary>
        public OnTimestamping TimestampingDelegate
        {
            get { return timestampingDelegate; }
            set { timestampingDelegate = value; }
        }


        /// <summary>
        /// Inform client with delegates, when it is fired each step.
        /// </summary>
        /// <param name="message"></param>
        public void informClient(TimeStampStatus message)
        {
            // Progress is reported only when a handler is set; with none, every status
            // notification is dropped.
            if (TimestampingDelegate != null)
                TimestampingDelegate(message);
        }


        /// <summary>
        /// Last version implement without months and days of validity.
        /// </summary>
        public int CreateTimeStamp1(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm)
        {
            // Forwards with the binary channel (tipoTSA 10) and flag 1, which runs both the
            // validity check and the revocation check.
            return CreateTimeStamp(host,
                                    port,
                                    xsdUrl,
                                    hash,
                                    algorithm,
                                    10,
                                    1);
        }


        /// <summary>
        /// Last version, including TSA type, with months and days of validity
        /// </summary>
        public int CreateTimeStamp2(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm,
                                    int tipoTSA)
        {
            // Same as the first variant, but the caller chooses the channel; flag stays at 1.
            return CreateTimeStamp(host,
                                    port,
                                    xsdUrl,
                                    hash,
                                    algorithm,
                                    tipoTSA,
                                    1);
        }


        /// <summary>
        /// Last version without days of validity.
        /// </summary>
        public int CreateTimeStamp3(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm,
                                    int flag)
        {
            // Binary channel, with the caller choosing which certificate checks run.
            return CreateTimeStamp(host,
                                    port,
                                    xsdUrl,
                                    hash,
                                    algorithm,
                                    10,
                                    flag);
        }


        /// <summary>
        /// Last version, including TSA type
        /// </summary>
        public int CreateTimeStamp4(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm,
                                    int tipoTSA,
                                    int flag)
        {
            // Caller chooses both the channel and the flag; no response path and no statistics are
            // passed on.
            return CreateTimeStamp(host,
                                    port,
                                    xsdUrl,
                                    hash,
                                    algorithm,
                                    tipoTSA,
                                    flag);
        }


        /// <summary>
        /// Last version, including TSA type, and path to TSA response
        /// </summary>
        public int CreateTimeStamp5(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm,
                                    int tipoTSA,
                                    int flag,
                                    string pathTSAResponse)
        {
            // Adds the path passed to the binary channel for its response; the statistics string
            // is discarded.
            return CreateTimeStamp(host,
                                    port,
                                    xsdUrl,
                                    hash,
                                    algorithm,
                                    tipoTSA,
                                    flag,
                                    pathTSAResponse);
        }


        /// <summary>
        /// Last version, including TSA type, path to TSA response, and statistics
        /// </summary>
        public int CreateTimeStamp6(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm,
                                    int tipoTSA,
                                    int flag,
                                    string pathTSAResponse,
                                    ref string stadistics)
        {
            // Full form under a distinct name; the statistics XML is written back through the ref
            // argument.
            return CreateTimeStamp(host,
                                    port,
                                    xsdUrl,
                                    hash,
                                    algorithm,
                                    tipoTSA,
                                    flag,
                                    pathTSAResponse,
                                    ref stadistics);
        }


        /// <summary>
        /// Last version implement without months and days of validity.
        /// </summary>
        public int CreateTimeStamp(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm)
        {
            // Overload form of CreateTimeStamp1: binary channel and flag 1.
            return CreateTimeStamp(host,
                                    port,
                                    xsdUrl,
                                    hash,
                                    algorithm,
                                    10,
                                    1);
        }


        /// <summary>
        /// Last version, including TSA type, with months and days of validity
        /// </summary>
        public int CreateTimeStamp(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm,
                                    int tipoTSA)
        {
            // Overload form of CreateTimeStamp2; a call with an int sixth argument binds here as
            // the TSA type, not as the flag.
            return CreateTimeStamp(host,
                                    port,
                                    xsdUrl,
                                    hash,
                                    algorithm,
                                    tipoTSA,
                                    1);
        }


        /// <summary>
        /// Last version without days of validity.
        /// </summary>
        public int CreateTimeStamp(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm,
                                    long flag)
        {
            // A long sixth argument selects this overload, so the value is read as the flag, not
            // the TSA type, and is narrowed to int before the flag check.
            return CreateTimeStamp(host,
                                    port,
                                    xsdUrl,
                                    hash,
                                    algorithm,
                                    10,
                                    (int)flag);
        }


        /// <summary>
        /// Last version, including TSA type
        /// </summary>
        public int CreateTimeStamp(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm,
                                    int tipoTSA,
                                    int flag)
        {
            // An empty response path is passed on to the full overload.
            return CreateTimeStamp(host,
                                    port,
                                    xsdUrl,
                                    hash,
                                    algorithm,
                                    tipoTSA,
                                    flag,
                                    string.Empty);
        }


        /// <summary>
        /// Last version, including TSA type, and path to TSA response
        /// </summary>
        public int CreateTimeStamp(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm,
                                    int tipoTSA,
                                    int flag,
                                    string pathTSAResponse)
        {
            // The statistics produced by the full overload are collected here and dropped.
            string stadistics = string.Empty;
            return CreateTimeStamp(host,
                                    port,
                                    xsdUrl,
                                    hash,
                                    algorithm,
                                    tipoTSA,
                                    flag,
                                    pathTSAResponse,
                                    ref stadistics);
        }


        /// <summary>
        /// Last version, including TSA type, path to TSA response, and statistics
        /// </summary>
        public int CreateTimeStamp(string host,
                                    int port,
                                    string xsdUrl,
                                    string hash,
                                    string algorithm,
                                    int tipoTSA,
                                    int flag,
                                    string pathTSAResponse,
                                    ref string stadistics)
        {
            // Resets the create-event list so that the statistics returned describe this call
            // only, and blanks the output before any exit path can fill it.
            ClearStadisticsEvent(ref eventsCreateTimeStamp);
            stadistics = string.Empty;

            // Opens the single top-level event of this run; every exit below ends it through
            // EndStadisticsEvent with the run's final result.
            indexEventCreateTimeStamp = StartStadisticsEvent(ref eventsCreateTimeStamp, StadisticsEventType.CreateTimeStamp);

            WriteEventLog(GetResult(Mensajes.Literales._500018), MethodBase.GetCurrentMethod());

            byte[] regTSA;
            OrganizationParser organizationParser = new OrganizationParser();
            Organization orga = new Organization();

            // Without a stored configuration, orga stays a fresh Organization, and host and port
            // then have no configured fallback beyond its defaults.
            if (xmlLDAPConfig != null && xmlLDAPConfig != string.Empty && xmlLDAPConfig.Trim().Length > 0)
                orga = organizationParser.parse(xmlLDAPConfig);

            //Default TSA parameters:
            string TSA_HOST_byXML_ORG = orga.TSA_HOST;
            // Parses the configured port as base 10; text that is not a number throws here, before
            // any argument check runs.
            int TSA_PORT_byXML_ORG = Convert.ToInt32(orga.TSA_PORT, 10);

            string PROXY_HOST_XML = orga.PROXY_HOST;
            // A missing or empty proxy port stays 0; only the XML channel receives the proxy host
            // and port.
            long PROXY_PORT_XML = 0;
            if (orga.PROXY_PORT != null && orga.PROXY_PORT != string.Empty)
                PROXY_PORT_XML = Convert.ToInt64(orga.PROXY_PORT, 10);
            string PROXY_USER_XML = orga.PROXY_USER;
            string PROXY_PASSWORD_XML = orga.PROXY_PASSWORD;

            // Clears the previous run's results up front, so that every early return below leaves
            // the getters returning empty values.
            TimeStamp = null;
            TimeStamp_B64 = string.Empty;
            TimeStamp_Subject = string.Empty;
            TimeStamp_Time = string.Empty;

            informClient(TimeStampStatus.CheckingArguments);

            // Comprobamos y valoramos host, port usados para la conexión:
            if (host == null || host == string.Empty || host.Trim().Length == 0)
            {
                // A blank host falls back to the configured host; if that is blank too, the run
                // ends with -2, the code used by every argument failure.
                if (TSA_HOST_byXML_ORG == null || TSA_HOST_byXML_ORG == string.Empty || TSA_HOST_byXML_ORG.Trim().Length == 0)
                {
                    resultEvent = GetResult(Mensajes.Literales._500001);

                    EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                    stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                    return -2;
                }
                else
                {
                    // Falls back to the configured host, records the substitution as a result on
                    // the open event, and continues.
                    host = TSA_HOST_byXML_ORG;

                    resultEvent = GetResult(Mensajes.Literales._500002(host));

                    AddResultStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                }
            }
            // Port 0 means "use the configured port"; for example, with port 0 and a configured
            // port of 318, the request goes to 318, while a configured 0 gives -2.
            if (port == 0)
            {
                if (TSA_PORT_byXML_ORG == 0)
                {
                    resultEvent = GetResult(Mensajes.Literales._500003);

                    EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                    stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                    return -2;
                }
                else
                {
                    port = TSA_PORT_byXML_ORG;

                    resultEvent = GetResult(Mensajes.Literales._500004(port));

                    AddResultStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                }
            }
            // Only 10 (binary channel) and 20 (XML channel) are accepted; any other value gives
            // -2.
            if (tipoTSA != 20 && tipoTSA != 10)
            {
                resultEvent = GetResult(Mensajes.Literales._500005(tipoTSA));

                EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return -2;
            }

            if (tipoTSA == 20)
            {
                // The XML channel needs a schema address; null or whitespace gives -2.
                if (xsdUrl == null || xsdUrl.Trim().Length == 0)
                {
                    resultEvent = GetResult(Mensajes.Literales._500006);

                    EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                    stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                    return -2;
                }
                // The address must match this exact text, with no trimming or case folding;
                // anything else gives -2.
                if (xsdUrl != "http://www.land-registry.example/schema/TimeStamp/RENTERIX_eTimeStamp.xsd")
                {
                    resultEvent = GetResult(Mensajes.Literales._500007(xsdUrl));

                    EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                    stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                    return -2;
                }
            }

            // The hash must be non-blank Base64; its decoded bytes are what the server stamps.
            if (hash == null || hash == string.Empty || hash.Trim().Length == 0)
            {
                resultEvent = GetResult(Mensajes.Literales._500008);

                EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return -2;
            }

            if (algorithm == null || algorithm == string.Empty || algorithm.Trim().Length == 0)
            {
                resultEvent = GetResult(Mensajes.Literales._500009);

                EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return -2;
            }

            // Flag 1 runs both certificate checks, 2 only the validity check, 3 only the
            // revocation check, and 4 neither; any other value gives -2.
            if (flag != 1 && flag != 2 && flag != 3 && flag != 4)
            {
                resultEvent = GetResult(Mensajes.Literales._500010(flag));

                EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return -2;
            }

            try
            {
                // Malformed Base64 throws and ends the run with -2, with the same message as the
                // null check below.
                regTSA = Convert.FromBase64String(hash);
            }
            catch
            {
                resultEvent = GetResult(Mensajes.Literales._500011(hash));

                EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                stadistics = CreateXMLStatictics(eventsCreateTimeStamp);
                return -2;
            }

            if (regTSA == null)
            {
                resultEvent = GetResult(Mensajes.Literales._500011(hash));

                EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                stadistics = CreateXMLStatictics(eventsCreateTimeStamp);
                return -2;
            }

            informClient(TimeStampStatus.CommunicatingWithTSA);

            // Every value other than 10 or 20 was rejected above, so one of the two cases always
            // runs and TimeStamp is non-null after the switch.
            switch (tipoTSA)
            {

                case 10:
                    // The binary channel gets the host, port, proxy credentials and the response
                    // path, and it exposes its own event list for copying.
                    TSACommunication tsaCommunication = new TSACommunication();

                    tsaCommunication.PathTSAResponse = pathTSAResponse;

                    tsaCommunication.Host = host;
                    tsaCommunication.Port = port;
                    
                    tsaCommunication.Proxy_Username = PROXY_USER_XML;
                    tsaCommunication.proxy_Password = PROXY_PASSWORD_XML;
                    
                    TimeStamp = tsaCommunication.GetTimeStampFromTSA(regTSA, algorithm);

                    // Merges the channel's events into this run's list before the null check, so a
                    // failed exchange still shows its steps in the statistics.
                    CopyStadisticsEvent(tsaCommunication.Events, ref eventsCreateTimeStamp);

                    // No token from the server ends the run with -1, the code used only for
                    // channel failures.
                    if (TimeStamp == null)
                    {
                        resultEvent = GetResult(Mensajes.Literales._500012);

                        EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                        stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                        WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                        return -1;
                    }
                    break;


                case 20:
                    // The XML channel also gets the proxy host and port and the schema address
                    // checked above; its events are not merged into the statistics.
                    TSACommunicationXML tsaCommunicationXML = new TSACommunicationXML();
                    tsaCommunicationXML.Host = host;
                    tsaCommunicationXML.Port = port;
                    tsaCommunicationXML.ProxyHostXML = PROXY_HOST_XML;
                    tsaCommunicationXML.ProxyPortXML = PROXY_PORT_XML;
                    tsaCommunicationXML.Proxy_UsernameXML = PROXY_USER_XML;
                    tsaCommunicationXML.proxy_PasswordXML = PROXY_PASSWORD_XML;
                    tsaCommunicationXML.Esquema = xsdUrl;
                    TimeStamp = tsaCommunicationXML.GetTimeStampFromTSA(regTSA, algorithm);

                    if (TimeStamp == null)
                    {
                        resultEvent = GetResult(Mensajes.Literales._500012);

                        EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                        stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                        WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                        return -1;
                    }
                    break;
            }

            // Everything from here on runs inside one try block, so an unexpected exception in
            // parsing or checking ends the run with -105 and clears the stored data.
            try
            {
                WriteEventLog(GetResult(Mensajes.Literales._500019), MethodBase.GetCurrentMethod());

                informClient(TimeStampStatus.AnalysingTimestamp);

                // Checks the token's content digest and signature before anything from it is
                // trusted; -105 means the token did not decode or the digest check failed, and
                // -102 means the signature check failed.
                int resultadoVerificacion = VerificarTimeStamp(TimeStamp);

                // A token with a bad signature is not kept: the data is cleared and the check's
                // own code is returned.
                if (resultadoVerificacion != 1)
                {
                    resultEvent = GetResult(Mensajes.Literales._500013);

                    EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                    stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                    LimpiaDatos();

                    return resultadoVerificacion;
                }

                // Stored only after the signature check passed; GetTimeStamp returns this text.
                TimeStamp_B64 = System.Convert.ToBase64String(TimeStamp);

                // A token that does not decode, or that has other than exactly one signer, yields
                // null, and reading Subject then throws into the catch below (-105).
                certificateTimeStamp = ExtractCertificateFromPkcs7(TimeStamp);
                TimeStamp_Subject = certificateTimeStamp.Subject;
                // Passes the decoded hash bytes as the detached content while reading the stamped
                // time out of the token.
                TimeStamp_Time = ExtractDataFromPkcs7(TimeStamp, (int)DatosPKCS7.TimeData, regTSA);

                // Flags 1 and 2 check that the stamping certificate was valid at the stamped time,
                // not at the current time.
                if (flag == 2 || flag == 1) // days of validities
                {
                    informClient(TimeStampStatus.GettingTimeFromTSA);

                    // A time that is missing or cannot be parsed throws here and ends the run with
                    // -105.
                    DateTime timestampTime = AuxFunctions.DateTimeFromString(TimeStamp_Time);

                    WriteEventLog(GetResult(Mensajes.Literales._500020), MethodBase.GetCurrentMethod());

                    informClient(TimeStampStatus.VerifyingCertificate);

                    SignerImp signerImp = new SignerImp();

                    // Validity is judged at the time read from the token.
                    bool validar = signerImp.isValid(certificateTimeStamp, timestampTime);

                    // The signer's create-sign events are merged so that the statistics show the
                    // certificate check.
                    CopyStadisticsEvent(signerImp.eventsCreateSign, ref eventsCreateTimeStamp);

                    if (!validar)
                    {
                        resultEvent = GetResult(Mensajes.Literales._500014(certificateTimeStamp.SerialNumber));

                        EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                        stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                        WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                        LimpiaDatos();
                        // A certificate that is not valid at the stamped time gives -103 and
                        // clears the stored data.
                        return -103;
                    }

                }

                // Flags 1 and 3 check revocation; isRevoqued returns -101 when no configuration is
                // stored, so these flags need SetLDAPConf to have been called first.
                if (flag == 3 || flag == 1)     // Valid certificate in time?
                {
                    informClient(TimeStampStatus.VerifyingCRL);

                    int isRv = isRevoqued(certificateTimeStamp, xmlLDAPConfig);
                    if (isRv != 1)
                    {
                        resultEvent = GetResult(Mensajes.Literales._500015(certificateTimeStamp.SerialNumber));

                        EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                        stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                        WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                        LimpiaDatos();

                        // Any revocation result other than 1 is returned as is, for example -104
                        // when the revocation source could not be reached or -106 when the
                        // certificate is revoked.
                        return isRv;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from parsing, date conversion and the certificate checks alike;
                // all of them map to -105.
                resultEvent = GetResult(Mensajes.Literales._500016(ex.Message));

                EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
                stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                LimpiaDatos();
                return -105;
            }

            // Success ends the top-level event, and TimeStamp_B64, TimeStamp_Subject and
            // TimeStamp_Time stay filled for the getters.
            resultEvent = GetResult(Mensajes.Literales._500017);

            EndStadisticsEvent(ref eventsCreateTimeStamp, indexEventCreateTimeStamp, resultEvent);
            WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
            stadistics = CreateXMLStatictics(eventsCreateTimeStamp);

            informClient(TimeStampStatus.FinalizedOK);

            return 1;
        }


        /// <summary>
        /// Get the TimeStamp in Base64
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            // Returns the token from the last successful run, or an empty string after a failure,
            // a clearing, or before any run; FinalizedOK is reported either way.
            informClient(TimeStampStatus.FinalizedOK);
            if (TimeStamp_B64 == String.Empty)
            {
                WriteEventLog(GetResult(Mensajes.Literales._500021), MethodBase.GetCurrentMethod());
                return String.Empty;
            }
            return TimeStamp_B64;
        }

        /// <summary>
        /// Get the TimeStamp Subject
        /// </summary>
        /// <returns></returns>
        public string GetSubject()
        {
            // Returns the subject of the token's signer certificate under the same rules as
            // GetTimeStamp.
            informClient(TimeStampStatus.FinalizedOK);
            if (TimeStamp_Subject == String.Empty)
            {
                WriteEventLog(GetResult(Mensajes.Literales._500022), MethodBase.GetCurrentMethod());
                return String.Empty;
            }
            return TimeStamp_Subject;
        }

        /// <summary>
        /// Get the TimeStamp Time
        /// </summary>
        /// <returns></returns>
        public string GetTime()
        {
            // Returns the stamped time text under the same rules; it is empty after a failed run.
            informClient(TimeStampStatus.FinalizedOK);
            if (TimeStamp_Time == String.Empty)
            {
                WriteEventLog(GetResult(Mensajes.Literales._500023), MethodBase.GetCurrentMethod());
                return String.Empty;
            }
            return TimeStamp_Time;
        }

        /// <summary>
        /// If we aren't using the General Configuration, we have to set it with this method.
        /// </summary>
        /// <param name="conf">LDAP XML configuration</param>
        public void SetLDAPConf(string conf)
        {
            informClient(TimeStampStatus.CheckingArguments);

            // A blank configuration is logged and ignored, so any previously stored configuration
            // stays in force.
            if (conf == null || conf == string.Empty || conf.Trim().Length == 0)
            {
                WriteEventLog(GetResult(Mensajes.Literales._500024), MethodBase.GetCurrentMethod());
                return;
            }

            // Stored configuration feeds the host and port fallbacks, the revocation check in
            // CreateTimeStamp, and the VerifierImp used by VerifyTimeStamp.
            xmlLDAPConfig = conf;

            WriteEventLog(GetResult(Mensajes.Literales._500025), MethodBase.GetCurrentMethod());

            informClient(TimeStampStatus.FinalizedOK);
        }

        /// <summary>
        /// Check Timestamp, new version
        /// </summary>
        public int VerifyTimeStamp1(string content,
                                    int verificationMethod)
        {
            // Forwards with no OCSP response path and discards the statistics.
            return VerifyTimeStamp(content,
                                    verificationMethod);
        }


        /// <summary>
        /// Check Timestamp, new version, including path to OCSP response
        /// </summary>
        public int VerifyTimeStamp2(string content,
                                    int verificationMethod,
                                    string pathOCSPResponse)
        {
            // Forwards the OCSP response path; the statistics are discarded.
            return VerifyTimeStamp(content,
                                    verificationMethod,
                                    pathOCSPResponse);
        }


        /// <summary>
        /// Check Timestamp, new version, including statistics
        /// </summary>
        public int VerifyTimeStamp3(string content,
                                    int verificationMethod,
                                    string pathOCSPResponse,
                                    ref string stadistics)
        {
            // Full form under a distinct name; the statistics XML is returned through the ref
            // argument.
            return VerifyTimeStamp(content,
                                    verificationMethod,
                                    pathOCSPResponse,
                                    ref stadistics);
        }

        /// <summary>
        /// Check Timestamp, new version
        /// </summary>
        public int VerifyTimeStamp(string content,
                                    int verificationMethod)
        {
            // An empty OCSP response path is passed on.
            return VerifyTimeStamp(content,
                                    verificationMethod,
                                    string.Empty);
        }
        
        
        /// <summary>
        /// Check Timestamp, new version, including path to OCSP response
        /// </summary>
        public int VerifyTimeStamp(string content,
                                    int verificationMethod,
                                    string pathOCSPResponse )
        {
            // The statistics produced by the full overload are collected here and dropped.
            string stadistics = string.Empty;
            return VerifyTimeStamp(content,
                                    verificationMethod,
                                    pathOCSPResponse,
                                    ref stadistics);
        }

        /// <summary>
        /// Check Timestamp, new version, including statistics
        /// </summary>
        public int VerifyTimeStamp(string content,
                                    int verificationMethod,
                                    string pathOCSPResponse,
                                    ref string stadistics)
        {
            // Resets the verify-event list and blanks the output, so that the statistics describe
            // this call only.
            ClearStadisticsEvent(ref eventsVerifyTimeStamp);
            stadistics = string.Empty;

            // Opens the top-level verify event; every exit ends it with the run's final result.
            indexEventVerifyTimeStamp = StartStadisticsEvent(ref eventsVerifyTimeStamp, StadisticsEventType.VerifyTimeStamp);

            WriteEventLog(GetResult(Mensajes.Literales._800001(verificationMethod, pathOCSPResponse)), MethodBase.GetCurrentMethod());

            informClient(TimeStampStatus.CheckingArguments);

            // A blank token ends the run with -101, the code used here for every input or parsing
            // failure.
            if (content == null || content == string.Empty || content.Trim().Length == 0)
            {
                resultEvent = GetResult(Mensajes.Literales._800002);

                EndStadisticsEvent(ref eventsVerifyTimeStamp, indexEventVerifyTimeStamp, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifyTimeStamp);

                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return -101;
            }
            // Only the four listed Permission values are accepted, and each is passed unchanged to
            // VerifierImp as the verification method; any other value falls to the default case.
            switch (verificationMethod)
            {
                case ((int)Permission.EnVigor):
                case ((int)Permission.DiasPermitidos):
                case ((int)Permission.EnCRL):
                case ((int)Permission.Todos):
                    // The incoming text is stored as the token before it is decoded.
                    TimeStamp_B64 = content;
                    try
                    {
                        // Malformed Base64 ends the run with -101.
                        TimeStamp = Convert.FromBase64String(content);
                    }
                    catch
                    {
                        resultEvent = GetResult(Mensajes.Literales._800004);

                        EndStadisticsEvent(ref eventsVerifyTimeStamp, indexEventVerifyTimeStamp, resultEvent);
                        stadistics = CreateXMLStatictics(eventsVerifyTimeStamp);

                        WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                        return -101;
                    }
                    // Holds the stamped time; it is assigned only inside the try block, so the
                    // code below runs only after a successful parse.
                    DateTime fecha = new DateTime();
                    try
                    {
                        WriteEventLog(GetResult(Mensajes.Literales._800005), MethodBase.GetCurrentMethod());

                        informClient(TimeStampStatus.AnalysingTimestamp);

                        // Certificate and time are both extracted before any check. A token
                        // without exactly one signer, or without a readable time, throws inside
                        // this block and ends the run with -101.
                        certificateTimeStamp = ExtractCertificateFromPkcs7(TimeStamp);

                        TimeStamp_Subject = certificateTimeStamp.Subject;

                        // No detached content is available when verifying, so null is passed and
                        // the token's own encapsulated content is used.
                        TimeStamp_Time = ExtractDataFromPkcs7(TimeStamp, (int)DatosPKCS7.TimeData, null);

                        informClient(TimeStampStatus.GettingTimeFromTSA);

                        fecha = AuxFunctions.DateTimeFromString(TimeStamp_Time);
                    }
                    catch (Exception ex)
                    {
                        resultEvent = GetResult(Mensajes.Literales._800006(ex.Message));

                        EndStadisticsEvent(ref eventsVerifyTimeStamp, indexEventVerifyTimeStamp, resultEvent);
                        stadistics = CreateXMLStatictics(eventsVerifyTimeStamp);

                        WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                        LimpiaDatos();
                        return -101;
                    }

                    // A fresh verifier gets the same stored configuration, so its revocation
                    // lookups use the same settings as this instance.
                    VerifierImp verifier = new VerifierImp();
                    verifier.SetLDAPConf(xmlLDAPConfig);

                    // The certificate is checked against the stamped time, not the current time;
                    // the OCSP response path is passed on as given.
                    int resVerif = verifier.checkCertificateForVerification(verificationMethod, certificateTimeStamp, fecha, pathOCSPResponse);

                    // Verifier events are merged before the result is examined, so failures also
                    // carry the verifier's steps.
                    CopyStadisticsEvent(verifier.eventsVerifySign, ref eventsVerifyTimeStamp);

                    if (resVerif != 1)
                    {
                        resultEvent = GetResult(Mensajes.Literales._800007(certificateTimeStamp.SerialNumber));

                        EndStadisticsEvent(ref eventsVerifyTimeStamp, indexEventVerifyTimeStamp, resultEvent);
                        stadistics = CreateXMLStatictics(eventsVerifyTimeStamp);

                        WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                        informClient(TimeStampStatus.VerifyingCertificate);
                        // Certificate failures are shifted by 100 into this method's range; for
                        // example, a verifier result of -3 is returned as -103. This path leaves
                        // the stored data in place.
                        return (resVerif - 100);
                    }

                    informClient(TimeStampStatus.VerifyingSignature);

                    // On this path the signature is checked after the certificate. A signature
                    // failure returns -105 or -102 and clears the stored data.
                    resVerif = VerificarTimeStamp(TimeStamp);

                    if (resVerif != 1)
                    {
                        resultEvent = GetResult(Mensajes.Literales._800008);

                        EndStadisticsEvent(ref eventsVerifyTimeStamp, indexEventVerifyTimeStamp, resultEvent);
                        stadistics = CreateXMLStatictics(eventsVerifyTimeStamp);

                        WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                        LimpiaDatos();
                        return resVerif;
                    }

                    // Both checks passed, so the token, subject and time stay available to the
                    // getters.
                    resultEvent = GetResult(Mensajes.Literales._800009);

                    EndStadisticsEvent(ref eventsVerifyTimeStamp, indexEventVerifyTimeStamp, resultEvent);
                    stadistics = CreateXMLStatictics(eventsVerifyTimeStamp);

                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                    informClient(TimeStampStatus.FinalizedOK);

                    return 1;
                // An unsupported verification method gives -101 without touching the stored data.
                default:
                    resultEvent = GetResult(Mensajes.Literales._800003(verificationMethod));

                    EndStadisticsEvent(ref eventsVerifyTimeStamp, indexEventVerifyTimeStamp, resultEvent);
                    stadistics = CreateXMLStatictics(eventsVerifyTimeStamp);

                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                    return -101;
            }
        }

        /// <summary>
        /// Clear Data
        /// </summary>
        private void LimpiaDatos()
        {
            // Clears the token text, the certificate, the subject and the time, so that the
            // getters return empty after a failure; the raw token bytes in TimeStamp are not
            // cleared.
            informClient(TimeStampStatus.CleaningBuffers);
            TimeStamp_B64 = string.Empty;
            certificateTimeStamp = null;
            TimeStamp_Subject = string.Empty;
            TimeStamp_Time = string.Empty;
        }

        /// <summary>
        /// Check Signature
        /// </summary>
        private int VerificarTimeStamp(byte[] pkcs7_Sello)
        {
            // Shared signature check used by both CreateTimeStamp and VerifyTimeStamp; it returns
            // 1, -105 or -102.
            WriteEventLog(GetResult(Mensajes.Literales._800010), MethodBase.GetCurrentMethod());

            SignedCms signedCms = new SignedCms();

            try
            {
                // Decode failures and digest mismatches share the same catch and both give -105.
                signedCms.Decode(pkcs7_Sello);

                // CheckHash compares each signer's signed message digest with the digest of the
                // encapsulated content.
                signedCms.CheckHash();
            }
            catch (Exception ex)
            {
                resultEvent = GetResult(Mensajes.Literales._800011(ex.Message));

                // The result is added to the verify-event list under the verify index, whichever
                // operation called this method.
                AddResultStadisticsEvent(ref eventsVerifyTimeStamp, indexEventVerifyTimeStamp, resultEvent);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                return -105;
            }

            try
            {
                // Passing true verifies the signatures only; the signer certificate is not
                // validated here, because the callers check it separately.
                signedCms.CheckSignature(true);
            }
            catch (Exception ex)
            {
                resultEvent = GetResult(Mensajes.Literales._800012(ex.Message));

                AddResultStadisticsEvent(ref eventsVerifyTimeStamp, indexEventVerifyTimeStamp, resultEvent);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                // A signature that does not verify gives -102, which the callers return unchanged.
                return -102; 
            }

            WriteEventLog(GetResult(Mensajes.Literales._800013), MethodBase.GetCurrentMethod());

            return 1;
        }

        /// <summary>
        /// Returns the contents of the data included in the digital signature PCKS #7
        /// </summary>
        /// <param name="pkcs7Data">Digital signature PKCS #7</param>
        /// <param name="dato">Type of data to be returned in plain text</param>
        /// <param name="hashedData">Signed content when it is detached from the signature, or null.</param>
        /// <returns>Data type "dato" as string</returns>
        internal string ExtractDataFromPkcs7(byte[] pkcs7Data, int dato, byte[] hashedData)
        {
            // Returns the requested item as text, or null when decoding fails, the requested item
            // is not found, or dato is neither of the handled kinds.
            AuxFunctions auxFunctions = new AuxFunctions();
            ContentInfo contentInfo = null;
            SignedCms signedCms = null;

            #region Declaraciones Interdatos
            // The ASN.1 universal tag for GeneralizedTime, and the 15-byte length of its
            // YYYYMMDDHHMMSSZ form.
            byte generalizedTimeTag = 24;//0x18; //24
            byte generalizedTimeLength = 15;// 0x0F

            #endregion

            SignerInfoCollection nsignerInfos;
            SignerInfo[] signerInfos = new SignerInfo[1];
            try
            {
                // With hashedData, the token is decoded as a detached signature over those bytes;
                // without it, the token's own content is used.
                if (hashedData != null)
                {
                    contentInfo = new ContentInfo(hashedData);
                    signedCms = new SignedCms(contentInfo, true);
                }
                else
                {
                    // A B64 string is a different way of PKCS7 binary format. 
                    signedCms = new SignedCms();
                }
                signedCms.Decode(pkcs7Data);
                // A digest mismatch throws here, is logged in the catch, and yields null.
                signedCms.CheckHash();

                nsignerInfos = signedCms.SignerInfos;

                nsignerInfos.GetEnumerator();
                // Copies into a one-slot array, so only a single-signer token gets past this line;
                // with more signers the copy throws, and with none the slot stays null and the
                // access below throws.
                nsignerInfos.CopyTo(signerInfos, 0);

                switch (dato)
                {

                    case (int)DatosPKCS7.CertificateData:
                        // Also stores the first signer's certificate in certificateTimeStamp as a
                        // side effect of the lookup.
                        certificateTimeStamp = signerInfos[0].Certificate;
                        WriteEventLog(GetResult(Mensajes.Literales._800015), MethodBase.GetCurrentMethod());
                        return certificateTimeStamp.Subject;

                    case (int)DatosPKCS7.TimeData:
                        //OCTET STRING Primer Octet string= 24 15 50 48 +FECHA EN FORMATO YYYYMMMDDHHMMSS

                        for (int i = 0; i + 2 + generalizedTimeLength <= pkcs7Data.Length; i++)
                        {
                            // Scans the raw token bytes for the first GeneralizedTime of length 15
                            // whose value starts with "20", which keeps the search to years
                            // 2000–2099 and skips other tagged values. The first such value in
                            // byte order wins, which need not be the signing time.
                            if (pkcs7Data[i] == generalizedTimeTag
                                && pkcs7Data[i + 1] == generalizedTimeLength
                                && pkcs7Data[i + 2] == 0x32
                                && pkcs7Data[i + 3] == 0x30)
                            {
                                // The buffer is generalizedTimeLength bytes long because the length byte matched
                                // above is always 15. For example, with a match at i = 100, bytes
                                // 102..116 are copied.
                                byte[] generalizedTime = new byte[generalizedTimeLength];
                                Buffer.BlockCopy(pkcs7Data, i + 2, generalizedTime, 0, generalizedTimeLength);
                                WriteEventLog(GetResult(Mensajes.Literales._800015), MethodBase.GetCurrentMethod());

                                // Converts the 15 copied bytes, including the trailing zone
                                // character, into the string that the callers pass to
                                // AuxFunctions.DateTimeFromString.
                                return auxFunctions.FromBytesToString(generalizedTime);
                            }
                        }

                        // No match leaves the switch and returns null.
                        break;

                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown, so callers see only the null result.
                WriteEventLog(GetResult(Mensajes.Literales._800014(ex.Message)), MethodBase.GetCurrentMethod());
            }

            return null;
        }

        /// <summary>
        /// Extract certificate
        /// </summary>
        /// <param name="pkcs7Data">Digital signature PKCS #7</param>
        /// <returns>Certificate</returns>
        internal X509Certificate2 ExtractCertificateFromPkcs7(byte[] pkcs7Data)
        {
            // Returns the first signer's certificate only after the content digest checks out, or
            // null on any failure.
            WriteEventLog(GetResult(Mensajes.Literales._600006), MethodBase.GetCurrentMethod());
            try
            {
                SignedCms signedCms = null;

                signedCms = new SignedCms();
                // Decodes the token with its encapsulated content; no detached data is supplied
                // here.
                signedCms.Decode(pkcs7Data);
                signedCms.CheckHash();
                SignerInfoCollection nsignerInfos = signedCms.SignerInfos;
                nsignerInfos.GetEnumerator();
                SignerInfo[] signerInfos = new SignerInfo[1];
                // Only a single-signer token yields a certificate: more signers make this copy
                // throw, and none leaves the slot null so that the next line throws; both cases
                // return null.
                nsignerInfos.CopyTo(signerInfos, 0);
                return signerInfos[0].Certificate;
            }
            catch (Exception ex)
            {
                WriteEventLog(GetResult(Mensajes.Literales._600007(ex.Message)), MethodBase.GetCurrentMethod());
                // A null result makes the callers fail when they read the subject, which their own
                // catch blocks then handle.
                return null;
            }
        }


        /// <summary>
        /// Check if a certificate is revoqued or no
        /// </summary>
        /// <param name="certificate">X509Certificate2 certificate</param>
        /// <param name="xmlConexLDAP">LDAP XML configuration (intranet)</param>
        /// <returns>EnVigor = 1<br></br>EnRevocado = -106<br></br>ProblemasConexLDAP = -104<br></br>NoCertValido = -101<br></br></returns>
        public int isRevoqued(X509Certificate2 certificate, string xmlConexLDAP)
        {
            // Forwards with an empty OCSP response path.
            return isRevoqued(certificate, xmlConexLDAP, string.Empty);
        }

        /// <summary>
        /// Check if a certificate is revoqued or no, with OCSP response
        /// </summary>
        /// <param name="certificate">X509Certificate2 certificate</param>
        /// <param name="xmlConexLDAP">LDAP XML configuration (intranet)</param>
        /// <param name="pathOCSPResponse">Path to the file to save OCSP response</param>
        /// <returns>EnVigor = 1<br></br>EnRevocado = -106<br></br>ProblemasConexLDAP = -104<br></br>NoCertValido = -101<br></br></returns>
        public int isRevoqued(X509Certificate2 certificate, string xmlConexLDAP, string pathOCSPResponse)
        {
            // Returns 1 when the check passes; -101 when the issuer is unknown or no configuration
            // is given; -104 when the checker reports -1; -106 when it reports -6; and any other
            // checker result unchanged.
            int valida = 1;

            // Clears the revocation event list on every call, so it holds only this check's
            // events.
            ClearStadisticsEvent(ref eventsVerifyRevocationCertificate);

            // Reads certificate.Subject before the null checks below.
            WriteEventLog(GetResult(Mensajes.Literales._600005(certificate.Subject)), MethodBase.GetCurrentMethod());

            X509Certificate2 certificateIssuer;
            CertificatesImp certsImp = new CertificatesImp();

            //Obtenemos el certificado emisor
            certificateIssuer = certsImp.getCertificateIssuer(certificate);
            // An issuer that cannot be found gives -101, because the revocation lookup needs both
            // the certificate and its issuer.
            if (certificateIssuer == null || certificate == null)
            {
                resultEvent = GetResult(Mensajes.Literales._100002(certificate.GetSerialNumberString()));
                valida = -101;

                // Each failure path opens and immediately closes one event carrying its result;
                // the passing path records no event of its own.
                indexEventVerifyRevocationCertificate = StartStadisticsEvent(ref eventsVerifyRevocationCertificate, StadisticsEventType.VerifyRevocationCertificate);
                EndStadisticsEvent(ref eventsVerifyRevocationCertificate, indexEventVerifyRevocationCertificate, resultEvent);

                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                return valida;
            }

            // A null or whitespace configuration gives -101 before any network work is done.
            if (xmlConexLDAP == null || xmlConexLDAP.Trim().Length == 0)
            {
                resultEvent = GetResult(Mensajes.Literales._600001(certificate.GetSerialNumberString()));
                valida = -101;

                indexEventVerifyRevocationCertificate = StartStadisticsEvent(ref eventsVerifyRevocationCertificate, StadisticsEventType.VerifyRevocationCertificate);
                EndStadisticsEvent(ref eventsVerifyRevocationCertificate, indexEventVerifyRevocationCertificate, resultEvent);

                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return valida;
            }

            OCSPCommunication ocspcomm = new OCSPCommunication();
            // An empty path is passed through as is when the caller gave none.
            ocspcomm.PathOCSPResponse = pathOCSPResponse;

            valida = 1;
            //Vamos obteniendo las CRL de las ACs y nos comprobadamos si el Certificado se encuentra en ella.
            valida = ocspcomm.VerificaCertificadoEnCRL(xmlConexLDAP, certificate, certificateIssuer);

            // The checker's events are merged before its result is examined, so every outcome
            // carries its lookup steps.
            CopyStadisticsEvent(ocspcomm.eventsOCSPCommunication, ref eventsVerifyRevocationCertificate);
            // -1 from the checker becomes -104.
            if (valida == -1)
            {
                resultEvent = GetResult(Mensajes.Literales._600002(certificate.GetSerialNumberString()));
                valida = -104;

                indexEventVerifyRevocationCertificate = StartStadisticsEvent(ref eventsVerifyRevocationCertificate, StadisticsEventType.VerifyRevocationCertificate);
                EndStadisticsEvent(ref eventsVerifyRevocationCertificate, indexEventVerifyRevocationCertificate, resultEvent);

                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                return valida;
            }
            // -6 from the checker becomes -106; the revocation time is taken from the checker
            // first so that the message and RevocationTime both carry it.
            if (valida == -6)
            {
                RevocationTime = ocspcomm.RevocationTime;
                resultEvent = GetResult(Mensajes.Literales._600003(certificate.GetSerialNumberString(),revocationTime));
                valida = -106;

                indexEventVerifyRevocationCertificate = StartStadisticsEvent(ref eventsVerifyRevocationCertificate, StadisticsEventType.VerifyRevocationCertificate);
                EndStadisticsEvent(ref eventsVerifyRevocationCertificate, indexEventVerifyRevocationCertificate, resultEvent);

                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

                return valida;
            }

            // Reached for every checker result other than -1 or -6, including failures, which are
            // logged with the same message as a pass and returned as is.
            resultEvent = GetResult(Mensajes.Literales._600004(certificate.GetSerialNumberString()));

            WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());

            return valida;
        }

    }
}
