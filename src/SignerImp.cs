/*
 * SignerImplXadesEpes.cs
 *
 */

using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;

using com.renterix.security;
using com.renterix.security.InternetTime;

namespace com.renterix
{			
	/// <summary>
	/// This class implements methods and properties to sign information.
	/// The security methods provides confidentiality, integrity and authenticity of signed information
	/// 
	/// </summary>
	public class SignerImp : BaseImp, ISigner
	{
		/*
		 * Events variables
		 */
		public List<StadisticsEvent> eventsCreateSign = new List<StadisticsEvent>();
		/// <summary>
		/// Position of the current top-level statistics event in eventsCreateSign.
		/// StartStadisticsEvent sets it at the start of each Create, CreateSignHash, CreateXMLDSign
		/// and SignFinal call, and every later AddResultStadisticsEvent and EndStadisticsEvent in
		/// that call uses it. SignFinal saves and restores it around its nested Create, so the
		/// event it closes is its own.
		/// </summary>
		private int indexEventCreateSign;
		/*
		 * Convert Base64
		 * */
		private byte[] byteData;
		/*
		 * Streaming Buffer
		 * */
		private StringBuilder dataStreaming;
		/*
		 * Buffer signed data
		 */
		private byte [] signedData;
		/*
		 * Certificate used to sign.
		 */
		private X509Certificate2 SignerCertificate;
		/*
		 * Digest algorithm used to sign.
		 */
		private string algoritmo = string.Empty;
		/*
		 * Connection configuration (LDAP, TSA, NTP).
		 */
		private string xmlLDAPConfig = string.Empty;
		/*
		 * Last XML signature generated.
		 */
		private string xmlSignedData = string.Empty;

		/*
		 * Constructors
		 */
		public SignerImp():base()
		{

		}
	
        /*
         * Delegate Variables
         * */
        private OnSigning signingDelegate;

        /*
         * Delegate Properties
         * */

        public OnSigning SigningDelegate
        {
            // The delegate receives each SignerStatus that informClient reports; leaving it null
            // turns notifications off without changing any signing result.
            get
            {
                return this.signingDelegate;
            }
            set
            {
                this.signingDelegate = value;
            }
        }

        /*
         * 1_parameters
         */
        public void informClient(SignerStatus message)
        {
            // Every status notification in this class goes through here, and with no delegate
            // assigned the status is dropped, so the signing methods behave the same with or
            // without a listener. In methods such as SetContent and SetSigner, the failure paths
            // return before the FinalizedOK notice is sent.
            if (this.SigningDelegate != null)
            {
                this.SigningDelegate(message);
            }
        }

        /// <summary>
        /// Specify convert Base64 string to process to sign
        /// </summary>
        /// <param name="content">Convert Base64 string</param>
        public void SetContent(string content)
        {
        	// Decodes the Base64 text into byteData, the buffer that Create signs and that
        	// CreateSignHashProcess treats as a ready-made digest. byteData is cleared first, so
        	// an empty or undecodable argument leaves no content from an earlier call. Both
        	// failures are logged and not rethrown; callers detect them only by finding byteData
        	// null. Example: "AAEC" decodes to the three bytes 0x00 0x01 0x02.
        	informClient(SignerStatus.CheckingArguments);
        	byteData = null;
        	
            if (content == null || content.Trim().Length == 0)
            {
                WriteEventLog(GetResult(Mensajes.Literales._100011),
                		System.Reflection.MethodBase.GetCurrentMethod());
                return;
            }
            try
            {
                byteData = Convert.FromBase64String(content);
                WriteEventLog(GetResult(Mensajes.Literales._100012),
                		System.Reflection.MethodBase.GetCurrentMethod());
            }
            catch (Exception e)
            {
                byteData = null;
                WriteEventLog(GetResult(Mensajes.Literales._100013(e.Message)),
                		System.Reflection.MethodBase.GetCurrentMethod());
                return;
            }
            
            informClient(SignerStatus.FinalizedOK);
        }
        /// <summary>
        /// Path content on file system
        /// </summary>
        /// <param name="contentPath">the file content path</param>
        public void SetContentPath(string contentPath)
        {
        	// Reads the whole content at contentPath into byteData through AuxFunctions.readFile,
        	// for signing by Create. An empty or blank path is logged but does not return, so the
        	// read is still attempted. Any exception from the read is logged below, leaves
        	// byteData null and skips the FinalizedOK notice.
        	byteData = null;
        	informClient(SignerStatus.CheckingArguments);
        	
            if (contentPath == null || contentPath.Trim().Length == 0)
            {
                WriteEventLog(GetResult(Mensajes.Literales._100014),
                		System.Reflection.MethodBase.GetCurrentMethod());
            }

            try
            {
                AuxFunctions  fileLib = new AuxFunctions();
                byteData = fileLib.readFile(contentPath);
                WriteEventLog(GetResult(Mensajes.Literales._100015(contentPath)),
                		System.Reflection.MethodBase.GetCurrentMethod());
            }
            catch (Exception e)
            {
                WriteEventLog(GetResult(Mensajes.Literales._100016(contentPath, e.Message)),
                		System.Reflection.MethodBase.GetCurrentMethod());
                byteData = null;

                return;
            }
            
            informClient(SignerStatus.FinalizedOK);
        }

        /// <summary>
        /// Specify the certificate and signature algorithm to sign
        /// </summary>
        /// <param name="cn">Certificate Common Name</param>
        /// <param name="algorithm">
        /// Digest signature algorithm, possible values: "SHA1" or "MD5"
        /// </param>
        public int SetSigner(string cn, string algorithm)
        {
        	// Both the algorithm and the certificate are reset before validation. A failing call
        	// therefore leaves the object with no signer, and a later Create reports both as
        	// missing instead of reusing the previous signer. Return values are -2 for a bad
        	// argument, -1 when no certificate matches cn, and 1 on success. CreateSignHash and
        	// CreateXMLDSign turn every value other than 1 into -1.
        	algoritmo = null;
        	SignerCertificate = null;
        	
			informClient(SignerStatus.CheckingArguments);
			
			if ((algorithm == null) || (algorithm == String.Empty) || (algorithm.Trim().Length == 0))
			{
				resultEvent = GetResult(Mensajes.Literales._100018);
				WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());
				return -2;
			}
			// The comparison is exact and case-sensitive: only "SHA1" and "MD5" pass. "sha1" or
			// "SHA256" return -2 here, even though GetSignHash and CheckHashLongitud know the
			// SHA-2 names.
			if(algorithm != "SHA1" && algorithm != "MD5")
			{
				resultEvent = GetResult(Mensajes.Literales._100019(algorithm));
            		WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());					
				return -2;
			}
			if ((cn == null) || (cn == String.Empty) || (cn.Trim().Length == 0))
			{
				resultEvent = GetResult(Mensajes.Literales._100020);
				WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());
				return -2;
			}
			
			// algoritmo is stored before the lookup and cleared again when no certificate is
			// found, so on the -1 path both fields end up empty, just as on the -2 paths.
			algoritmo = algorithm;
			// CertificatesImp resolves the certificate by common name and decides what counts as a
			// match; a null result is the only failure this method checks for.
			SignerCertificate = new CertificatesImp().getCertificate(cn);
			if (SignerCertificate == null)
			{
				resultEvent = GetResult(Mensajes.Literales._100021(cn));
				WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());
				
				SignerCertificate = null;				
				algoritmo = null;
				
				return -1;
			}
			else
			{				
				informClient(SignerStatus.FinalizedOK);
				resultEvent = GetResult(Mensajes.Literales._100017(cn, algorithm));
				WriteEventLog(resultEvent,
            		System.Reflection.MethodBase.GetCurrentMethod());
				return 1;
			}   
        }

        /// <summary>
        /// Specify the certificate and signature algorithm to sign
        /// </summary>
        /// <param name="issuer">Certificate Issuer Property</param>
        /// <param name="serialNumber">Certificate Serial Number Property</param>
        /// <param name="algorithm">
        /// Digest signature algorithm, possible values: "SHA1" or "MD5"
        /// </param>
        public int SetSigner1(string issuer, string serialNumber, string algorithm)
        {
        	// Same contract and return codes as SetSigner, but the certificate is looked up by
        	// issuer and serial number. Only the issuer is checked for emptiness; serialNumber
        	// goes to CertificatesImp as given, and a null result from the lookup gives -1.
        	algoritmo = null;
        	SignerCertificate = null;
        	
			informClient(SignerStatus.CheckingArguments);
			
			if ((algorithm == null) || (algorithm == String.Empty) || (algorithm.Trim().Length == 0))
			{
				resultEvent = GetResult(Mensajes.Literales._100018);
				WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());
				return -2;
			}
			if(algorithm != "SHA1" && algorithm != "MD5")
			{
				resultEvent = GetResult(Mensajes.Literales._100019(algorithm));
            		WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());					
				return -2;
			}
			if ((issuer == null) || (issuer == String.Empty) || (issuer.Trim().Length == 0))
			{
				resultEvent = GetResult(Mensajes.Literales._100055);
				WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());
				return -2;
			}
			
			algoritmo = algorithm;
			SignerCertificate = new CertificatesImp().getCertificate(issuer, serialNumber);
			if (SignerCertificate == null)
			{
				resultEvent = GetResult(Mensajes.Literales._100056(issuer, serialNumber));
				WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());
				
				SignerCertificate = null;				
				algoritmo = null;
				
				return -1;
			}
			else
			{				
				informClient(SignerStatus.FinalizedOK);
				resultEvent = GetResult(Mensajes.Literales._100057(issuer, serialNumber, algorithm));
				WriteEventLog(resultEvent,
            		System.Reflection.MethodBase.GetCurrentMethod());
				return 1;
			}               	        	
        }
        /// <summary>
        /// Check if the certificate still belongs to the date of signing
        /// </summary>
        /// <param name="trustedTime">Time validates, UTC date in the ISO 8601 standards, "yyyy-MM-ddTHH:mm:ssZ". Example "2011-12-23T23:12:05Z"</param>
        /// <param name="xmlConexLDAP">Configuration parameter connection to CRL's server. If the parameter is null value specifies the default configuration are used</param>
        /// <returns>1 => Trusted</returns>
        /// <returns>0 => No trusted</returns>
        public int isValidNorevoquedSignerCertificate(string trustedTime, string xmlConexLDAP)
        {
        	// Returns 1 only when the text parses as a date, the current signer certificate is
        	// inside its validity period at that time with an acceptable chain, and the revocation
        	// check reports 1. Every other outcome, including an unparsable date, returns 0. It
        	// uses the configuration passed in, not the one stored by SetLDAPConf, and passes no
        	// OCSP response path. SetSigner or SetSigner1 must have set SignerCertificate
        	// beforehand.
        	DateTime _trustedTime = new DateTime();
        	TimeStampImp _tmpImp = new TimeStampImp();
			// DateTime.TryParse follows the current culture. A value ending in Z, such as
			// "2011-12-23T23:12:05Z", is read as UTC and converted to local time, the kind of time
			// isValid compares with the certificate dates.
			if (DateTime.TryParse(trustedTime, out _trustedTime))
			{
				// isValid records any rejection as an event in eventsCreateSign; the next signing
				// call clears that list when it starts.
				if (isValid(SignerCertificate, _trustedTime) == true)
				{
					if (_tmpImp.isRevoqued(SignerCertificate, xmlConexLDAP) == 1)
					{
						return 1;
					}
				}
			}            	
            return 0;

        }
        /// <summary>
        /// Specify the connection configuration XML
        /// </summary>
        public void SetLDAPConf(string conf)
        {
        	// Stores the XML configuration that is read later. GetRealTime uses it to pick NTP
        	// when SNTP servers are listed, GetRealTimeFromTSA uses it for the TSA host and port,
        	// and the revocation checks in SignProcess, CreateSignHashProcess and
        	// CreateXMLDSignProcess also use it. The stored value is cleared first, so an empty
        	// argument returns to the defaults: TSA time with the built-in host and port, and an
        	// empty string for revocation. The XML is not parsed here, only when it is used.
        	informClient(SignerStatus.CheckingArguments);
        	xmlLDAPConfig = string.Empty;
        	
        	if ((conf == null) || (conf.Trim().Length == 0))
        	{
        		resultEvent = GetResult(Mensajes.Literales._100022);
        		WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());
				return;
        	}
        	
        	xmlLDAPConfig = conf;
        	resultEvent = GetResult(Mensajes.Literales._100023);
    		WriteEventLog(resultEvent,
        			System.Reflection.MethodBase.GetCurrentMethod());
        	informClient(SignerStatus.FinalizedOK);
        }
        
        /*
         * 2_SignPKCS7
         */
		public int Create1()
		{
			// The numbered wrappers Create1 to Create4 and the shorter overloads all end in
			// Create(flag, pathOCSPResponse, ref stadistics). The default flag is 1, the full
			// check with trusted time, certificate validity and revocation, and the default OCSP
			// path is empty.
			return this.Create(1);
		}
		public int Create2(int flag)
		{
			return this.Create(flag);
		}
		public int Create3(int flag, string pathOCSPResponse)
		{
			return this.Create(flag, pathOCSPResponse);
		}
		public int Create4(int flag, string pathOCSPResponse, ref string stadistics)
		{
			return this.Create(flag,pathOCSPResponse, ref stadistics);
		}
		public int Create()
		{
			return this.Create(1);
		}
		public int Create(int flag)
		{
			return this.Create(flag, string.Empty);
		}
		public int Create(int flag, string pathOCSPResponse)
		{
			// The statistics XML is still built and then discarded here; callers who want it use
			// the ref overload.
			string stadistics = string.Empty;
			return this.Create(flag, pathOCSPResponse, ref stadistics);
		}
        /// <summary>
        /// This method carry out the signing operation of the binary content set.
        /// </summary>
        /// <param name="flag">The signing type: with time stamp, revocation certificate verification and others.
        /// Possible values: 1 = Signing + Tmestamp + Check revocation certificate,
        /// 2 = Signing + Tmestamp ,
        /// 3 = Signing + Check revocation certificate,
        /// 4 = Signing</param>
        /// <returns>int => value equals the operation sign or error code.
        /// <ul>
        /// <li>1 => The sign process finalized correctly</li> 
        /// <li>-2 => The algorithm, the certificate, the content or the sign type are not valid</li>
        /// <li>-1 => Error obtaining the trusted time or the certificate is not valid at that time</li>
        /// <li>100 + code => The revocation check of the certificate failed</li>
        /// <li>-30 => Error when the signature is computed</li>
        ///</ul>
        ///</returns>
        public int Create(int flag,string pathOCSPResponse,ref string stadistics)
        {
			// flagReturn starts at 1, and each failed precondition sets it to -2 without
			// returning. All four checks therefore run, and every problem is logged and recorded:
			// a missing certificate and an out-of-range flag both appear in the statistics. Only
			// when all checks pass does SignProcess run, and its code (1, -1, -30 or 100 +
			// revocation code) becomes the result.
			int flagReturn = 1;

			// The statistics list belongs to the whole object and is cleared on entry, so the
			// returned XML describes this call only. Nested helpers such as isValid,
			// GetRealTimeFromTSA and the revocation check add their events to the same list before
			// it is closed and serialised at the end.
			ClearStadisticsEvent(ref eventsCreateSign);
			stadistics = string.Empty;
				
			indexEventCreateSign = StartStadisticsEvent(ref eventsCreateSign,
                                                StadisticsEventType.CMSSign);

        	resultEvent = GetResult(Mensajes.Literales._100024(flag,pathOCSPResponse));
    		WriteEventLog(resultEvent,
        			System.Reflection.MethodBase.GetCurrentMethod());
			
	        informClient(SignerStatus.CheckingArguments);
	        // These checks read state left by earlier calls: algoritmo and SignerCertificate from
	        // SetSigner or SetSigner1, and byteData from SetContent, SetContentPath or SignFinal.
	        // An empty algorithm string counts as missing, the same value LimpiaDatos leaves.
	        if (algoritmo == null || algoritmo == String.Empty)
	        {
	        	resultEvent = GetResult(Mensajes.Literales._100001);
	        	AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
	            WriteEventLog(resultEvent,
	            			System.Reflection.MethodBase.GetCurrentMethod());
	            flagReturn = -2;
	        }
	        if (SignerCertificate == null)
	       	{
	        	resultEvent = GetResult(Mensajes.Literales._100003);
	        	AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
	            WriteEventLog(resultEvent,
	            			System.Reflection.MethodBase.GetCurrentMethod());
	            flagReturn = -2;
	       	}
	        if (byteData == null)
	        {
	        	resultEvent = GetResult(Mensajes.Literales._100004);
	        	AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
	            WriteEventLog(resultEvent,
	            			System.Reflection.MethodBase.GetCurrentMethod());
	            flagReturn = -2;
	        }	        
	        // The flag selects the checks. Flag 1 does trusted time, certificate validity and
	        // revocation; 2 does time and validity; 3 does revocation only; 4 signs with neither.
	        // Flags 3 and 4 never check the certificate dates.
	        if (flag < 1 || flag > 4)
	        {
            	resultEvent = GetResult(Mensajes.Literales._100005(flag));
            	AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
	            WriteEventLog(resultEvent,
	            			System.Reflection.MethodBase.GetCurrentMethod());	        	
	            flagReturn = -2;
	        }
	
	        if (flagReturn == 1)
	        {
	            flagReturn = SignProcess(flag, pathOCSPResponse);
	            if (flagReturn == 1)
	            {
	            	resultEvent = GetResult(Mensajes.Literales._100006(flag));
	            	AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
	                WriteEventLog(resultEvent,
	            			System.Reflection.MethodBase.GetCurrentMethod());
					informClient(SignerStatus.FinalizedOK);
	            }
	            else
	            {
	            	resultEvent = GetResult(Mensajes.Literales._100007(flag));
	            	AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
	                WriteEventLog(resultEvent,
	            			System.Reflection.MethodBase.GetCurrentMethod());
	            }
	        }
	        // Reached on every path, success or failure, so stadistics always holds a closed event
	        // list. No FinalizedOK is sent to the listener on failure.
	        EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign);
	        stadistics = CreateXMLStatictics(eventsCreateSign);
	        return flagReturn;
		}

        public int CreateSignHash1(string signerCN, string algo, string hashDocumento)
        {
        	// The CreateSignHash1 to CreateSignHash6 wrappers and the short overloads all reach
        	// one of the two full CreateSignHash methods. Those that omit flag use 1, and those
        	// that omit the OCSP path use an empty string.
        	return CreateSignHash(signerCN, algo, hashDocumento, 1);
        }
        public int CreateSignHash2(string signerCN, string algo, string hashDocumento, int flag)
        {
        	return CreateSignHash(signerCN, algo, hashDocumento, flag);
        }
        public int CreateSignHash3(string signerCN, string algo, string hashDocumento, string pathOCSPResponse)
        {
        	return CreateSignHash(signerCN, algo, hashDocumento, 1, pathOCSPResponse);
        }
        public int CreateSignHash4(string signerCN, string algo, string hashDocumento, int flag, string pathOCSPResponse)
        {
        	return CreateSignHash(signerCN, algo, hashDocumento, flag, pathOCSPResponse);
        }
        public int CreateSignHash5(string signerCN, string algo, string hashDocumento, int flag, string pathOCSPResponse, ref string stadistics)
        {
        	return CreateSignHash(signerCN, algo, hashDocumento, flag, pathOCSPResponse, ref stadistics);
        }
        public int CreateSignHash6(string issuer, string serialNumber, string algo, string hashDocumento, int flag, string pathOCSPResponse, ref string stadistics)
        {
        	return CreateSignHash(issuer, serialNumber, algo, hashDocumento, flag, pathOCSPResponse, ref stadistics);
        }
        public int CreateSignHash(string signerCN, string algo, string hashDocumento)
        {
        	return CreateSignHash(signerCN, algo, hashDocumento, 1);
        }
        public int CreateSignHash(string signerCN, string algo, string hashDocumento, string pathOCSPResponse)
        {
        	return CreateSignHash(signerCN, algo, hashDocumento, 1, pathOCSPResponse);
        }
        public int CreateSignHash(string signerCN, string algo, string hashDocumento, int flag)
        {
        	return CreateSignHash(signerCN, algo, hashDocumento, flag, string.Empty);
        }
        public int CreateSignHash(string signerCN, string algo, string hashDocumento, int flag, string pathOCSPResponse)
        {
        	string stadistics = string.Empty;
        	return CreateSignHash(signerCN, algo, hashDocumento, flag, pathOCSPResponse, ref stadistics);
        }

        /// <summary>
        /// Este metodo tiene la misma funcionalidad que el metodo CreateSignHash4, y ademas
        /// devuelve un documento XML con las estadisticas de todos los procesos realizados en la
        /// funcion llamante y todas las llamadas que se realizan desde esta funcion.
        /// </summary>
        public int CreateSignHash(string signerCN, string algo, string hashDocumento,
									int flag, string pathOCSPResponse, ref string stadistics)
        {
			// Signs a digest computed elsewhere instead of content. SetSigner picks the
			// certificate by common name together with the algorithm, then CreateSignHashProcess
			// checks the digest and leaves the PKCS#7 in signedData, to be read with GetPKCS7 or
			// GetSignHash. The statistics list is cleared here, so the returned XML covers only
			// this call, including events added by the nested checks.
			ClearStadisticsEvent(ref eventsCreateSign);
			stadistics = String.Empty;
				
			indexEventCreateSign = StartStadisticsEvent(ref eventsCreateSign,
                                                StadisticsEventType.CMSSign);
			
        	resultEvent = GetResult(Mensajes.Literales._100031(signerCN,algo,hashDocumento,flag,pathOCSPResponse));
			
        	WriteEventLog(resultEvent,
        			System.Reflection.MethodBase.GetCurrentMethod());         	
        	informClient(SignerStatus.CheckingArguments);
        	
        	// Any SetSigner failure, whether a bad argument (-2) or an unknown certificate (-1),
        	// is reported here as -1, and the statistics event is closed with a generic message.
        	// SetSigner also calls informClient, so a listener sees CheckingArguments twice.
        	if (SetSigner(signerCN, algo) != 1)
        	{        		
    			resultEvent = GetResult(Mensajes.Literales._100037);

    			EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign,resultEvent);
        		stadistics = CreateXMLStatictics(eventsCreateSign);
        		return -1;
        	}
        	
        	// Both branches close the event the same way and differ only in the final FinalizedOK
        	// notice. CreateSignHashProcess already sends FinalizedOK on success, so a listener
        	// receives it twice.
        	int returnCode = CreateSignHashProcess(algo, hashDocumento, flag, pathOCSPResponse);
            if (returnCode == 1)
            {

                EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign);

                informClient(SignerStatus.FinalizedOK);
            }
            else
            {

                EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign);
            }
            stadistics = CreateXMLStatictics(eventsCreateSign);
            return returnCode;
        }

        /// <summary>
        /// Este metodo tiene la misma funcionalidad que el metodo CreateSignHash4, y ademas
        /// devuelve un documento XML con las estadisticas de todos los procesos realizados en la
        /// funcion llamante y todas las llamadas que se realizan desde esta funcion.
        /// </summary>
        public int CreateSignHash(string issuer,string serialNumber,string algo, string hashDocumento,
									int flag, string pathOCSPResponse,ref string stadistics)
        {
			// Same flow as the common-name overload, with SetSigner1 finding the certificate by
			// issuer and serial number; the two are joined with a space only for the log message.
			ClearStadisticsEvent(ref eventsCreateSign);
			stadistics = String.Empty;
				
			indexEventCreateSign = StartStadisticsEvent(ref eventsCreateSign,
                                                StadisticsEventType.CMSSign);
			
        	resultEvent = GetResult(Mensajes.Literales._100031(issuer+" "+serialNumber,algo,hashDocumento,flag,pathOCSPResponse));
			
        	WriteEventLog(resultEvent,
        			System.Reflection.MethodBase.GetCurrentMethod());         	
        	informClient(SignerStatus.CheckingArguments);
        	
        	if (SetSigner1(issuer, serialNumber, algo) != 1)
        	{        		
    			resultEvent = GetResult(Mensajes.Literales._100037);

    			EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign,resultEvent);
        		stadistics = CreateXMLStatictics(eventsCreateSign);
        		return -1;
        	}
        	
        	int returnCode = CreateSignHashProcess(algo, hashDocumento, flag, pathOCSPResponse);
            if (returnCode == 1)
            {

                EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign);

                informClient(SignerStatus.FinalizedOK);
            }
            else
            {

                EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign);
            }
            stadistics = CreateXMLStatictics(eventsCreateSign);
            return returnCode;
        }
        
        /// <summary>
        /// This method used to sign externally.
        /// </summary>
        /// <param name="algo">Digest signature algorithm.</param>
        /// <param name="hashDocumento">Digest signature value in Base64.</param>
        /// <returns>
        /// int => 1 if the hash was signed, else the error code
        /// </returns>
        public int CreateSignHashProcess(string algo, string hashDocumento,
        								
        								 int flag, string pathOCSPResponse)
        {
            // Validates the digest, optionally gets trusted time and checks validity and
            // revocation, then signs through SignHashProcess. It depends on SignerCertificate and
            // algoritmo already set by SetSigner or SetSigner1, and on the caller having started
            // the statistics event that indexEventCreateSign points to. Returns -2 for bad
            // arguments, -1 for a time failure, -3 for a certificate outside its validity or with
            // a bad chain, 100 + code for a failed revocation check, otherwise SignHashProcess's
            // code.
            if (algo == null || algo == String.Empty || algo.Trim().Length == 0)
            {  
            	resultEvent = GetResult(Mensajes.Literales._100001);
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
                return -2;
            }
			// Only SHA1 and MD5 are accepted, as in SetSigner, although CheckHashLongitud also
			// lists the SHA-2 lengths.
			if(algo != "SHA1" && algo != "MD5")
			{
            	resultEvent = GetResult(Mensajes.Literales._100019(algo));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
				return -2;

			}
            if (hashDocumento == null || hashDocumento == string.Empty || hashDocumento.Trim().Length == 0)
            {
            	resultEvent = GetResult(Mensajes.Literales._100032);
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
                return -2;
            }
	        if (flag < 1 || flag > 4)
	        {
            	resultEvent = GetResult(Mensajes.Literales._100005(flag));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
	            return -2;
	        }
            try
            {
                // SetContent decodes the Base64 digest into byteData and leaves it null when the
                // text does not decode; the null check below turns that case into -2.
                SetContent(hashDocumento);
            }
            catch (Exception e)
            {
            	resultEvent = GetResult(Mensajes.Literales._100033(e.Message));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
                return -1;
            }

            if(byteData == null)
            {
				resultEvent = GetResult(Mensajes.Literales._100032);
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
                return -2;
            }
            
            // The decoded length must match the algorithm: 16 bytes for MD5, 20 for SHA1. Example:
            // a SHA1 digest is 20 bytes, 28 Base64 characters ending in one '='; a 32-byte digest
            // sent with "SHA1" fails here. The message logs hashDocumento.Length, the Base64
            // length, not the decoded length. When reached through CreateSignHash, algoritmo
            // equals algo because SetSigner just stored it.
            if(CheckHashLongitud(byteData, algoritmo) != 1)
			{
				resultEvent = GetResult(Mensajes.Literales._100034(hashDocumento, hashDocumento.Length, algo));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
				return -2;	
			}

            DateTime trustedTime = new DateTime();
            // For flags 1 and 2, GetRealTime fetches trusted time from NTP or a TSA, and the
            // certificate must be valid at that time. Flags 3 and 4 skip both steps, so no date
            // check happens for them. A validity failure here returns -3, whereas SignProcess
            // returns -1 for the same case.
            if (flag == 2 || flag == 1)
            {
                informClient(SignerStatus.GettingTimeFromTSA);
                int returnFlag = 1;
                returnFlag = GetRealTime(ref trustedTime, flag);
                if (returnFlag != 1)
                {
                	resultEvent = GetResult(Mensajes.Literales._100007(flag));
        			AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                    return -1;
                }

                informClient(SignerStatus.VerifyingCertificate);
                if (!isValid(SignerCertificate, trustedTime))
                {
					resultEvent = GetResult(Mensajes.Literales._100007(flag));
        			AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
					return -3;
                }
            }
            if (flag == 3 || flag == 1)
            {
                informClient(SignerStatus.VerifyingCRL);
                TimeStampImp tmpRev = new TimeStampImp();
                // The revocation check receives the stored configuration and the optional OCSP
                // response path, and its statistics events are merged into this call's list before
                // the result is judged. Any result other than 1 is returned offset by 100: 0
                // becomes 100 and -2 becomes 98.
                int isRevoqued = tmpRev.isRevoqued(SignerCertificate, xmlLDAPConfig, pathOCSPResponse);
                CopyStadisticsEvent(tmpRev.eventsVerifyRevocationCertificate,
                	ref eventsCreateSign);
                
                if (isRevoqued != 1)
                {
                	resultEvent = GetResult(Mensajes.Literales._100007(flag));
        			AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                    return (100 + isRevoqued);
                }
            }

            informClient(SignerStatus.Signing);

            // Only the digest is signed on this path; the content it was computed from never
            // reaches this object.
            int signedValue = SignHashProcess(byteData, algoritmo);

            if (signedValue == 1)
			{
				resultEvent = GetResult(Mensajes.Literales._100006(flag));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
				informClient(SignerStatus.FinalizedOK);
			}
            else
			{
				resultEvent = GetResult(Mensajes.Literales._100007(flag));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
            }

            return signedValue;
        }

        /// <summary>
        /// Sign the hash value with the certificate private key and build the PKCS7
        /// with the resulting signature value.
        /// </summary>
        /// <param name="HashValue">Digest value to sign.</param>
        /// <param name="HashAlgorithm">Digest algorithm.</param>
        /// <returns>1 => OK, -1 => wrong signature length, -30 => sign error</returns>
        private int SignHashProcess(byte[] HashValue, string HashAlgorithm)
        {
        	// Produces a PKCS#7 whose signature value covers the supplied digest directly. The RSA
        	// PKCS#1 formatter signs HashValue as an already computed digest of HashAlgorithm.
        	// SignedCms is then built with the digest as detached content only to get the
        	// surrounding structure, and its own signature bytes are overwritten with the
        	// formatter's value. Returns 1, -1 when the signature length differs from the key size
        	// in bytes, or -30 on any exception.
        	byte[] signatureValue = null;
        	SignedCms signedCms = null;
        	CmsSigner cmsSigner = null;
        	ContentInfo contentInfo = null;
        	try
        	{
        		RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
        		RSAPKCS1SignatureFormatter signatureFormatter = new RSAPKCS1SignatureFormatter(rsaProvider);
        		signatureFormatter.SetHashAlgorithm(HashAlgorithm);
        		signatureFormatter.SetKey(SignerCertificate.PrivateKey);
        		signatureValue = signatureFormatter.CreateSignature(HashValue);
        		
        		// An RSA PKCS#1 signature is as long as the modulus: a 2048-bit key gives 2048 / 8
        		// = 256 bytes. The overwrite below and GetSignHash both use this length to locate
        		// the signature inside the encoded structure.
        		if (signatureValue.Length != SignerCertificate.PrivateKey.KeySize / 8)
        		{
        			resultEvent = GetResult(Mensajes.Literales._100035(signatureValue.Length,
        								SignerCertificate.PrivateKey.KeySize / 8));
        			AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
        			WriteEventLog(resultEvent,
        					System.Reflection.MethodBase.GetCurrentMethod());
        			return -1;
        		}
        		
        		// ToNameToHashOid turns "SHA1" or "MD5" into the digest OID set on the CMS signer,
        		// so the structure names the same digest algorithm the formatter was given.
        		Oid digestOid = new Oid(ToNameToHashOid(HashAlgorithm));
        		contentInfo = new ContentInfo(HashValue);
        		// Detached (true) means the encoding carries no copy of the content, here the
        		// digest, only the signer information and certificate.
        		signedCms = new SignedCms(contentInfo, true);
        		cmsSigner = new CmsSigner(SignerCertificate);
        		cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;
        		cmsSigner.DigestAlgorithm = digestOid;
        		
        		// Passing false allows the platform to prompt the user if the key requires it.
        		// CheckSignature(true) verifies only the signature just computed, not the
        		// certificate chain, and runs before the signature bytes are replaced.
        		signedCms.ComputeSignature(cmsSigner, false);
        		signedCms.CheckSignature(true);
        		
        		// Encode produces the DER structure. With one signer and no unsigned attributes it
        		// ends with the signer's signature octets, which is what lets the next step
        		// overwrite the last signatureValue.Length bytes, the final 256 for a 2048-bit
        		// key.
        		signedData = signedCms.Encode();
        		
        		// Replace the signature value with the one computed over the hash
        		Buffer.BlockCopy(signatureValue, 0, signedData,
        				signedData.Length - signatureValue.Length, signatureValue.Length);
        		return 1;
        	}
        	catch (Exception e)
        	{
        		// Any exception from the formatter, the CMS build or the check ends here as -30,
        		// with its message recorded in the statistics.
        		resultEvent = GetResult(Mensajes.Literales._100036(e.Message));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
        		WriteEventLog(resultEvent,
        				System.Reflection.MethodBase.GetCurrentMethod());
        		return -30;
        	}
        }

        public int CreateXMLDSign1(string PathxmlFileInput, string SignerCN, int Format)
        {
        	// The CreateXMLDSign1 to CreateXMLDSign10 wrappers and the short overloads fill in
        	// defaults: an empty output path, which keeps the signature only in memory; flag 1;
        	// and an empty OCSP path. They then reach one of the two full overloads.
        	return CreateXMLDSign(PathxmlFileInput, string.Empty, SignerCN, Format);
        }
        public int CreateXMLDSign2(string PathxmlFileInput, string PathxmlFileSigned, string SignerCN, int Format)
        {
        	return CreateXMLDSign(PathxmlFileInput, PathxmlFileSigned, SignerCN, Format);
        }
        public int CreateXMLDSign3(string PathxmlFileInput, string SignerCN, int Format, int flag)
        {
        	return CreateXMLDSign(PathxmlFileInput, string.Empty, SignerCN, Format, flag);
        }
        public int CreateXMLDSign4(string PathxmlFileInput, string PathxmlFileSigned, string SignerCN, int Format, int flag)
        {
        	return CreateXMLDSign(PathxmlFileInput, PathxmlFileSigned, SignerCN, Format, flag);
        }
        public int CreateXMLDSign5(string PathxmlFileInput, string SignerCN, int Format, int flag, string pathOCSPResponse)
        {
        	return CreateXMLDSign(PathxmlFileInput, SignerCN, Format, flag, pathOCSPResponse);
        }
        public int CreateXMLDSign6(string PathxmlFileInput, string PathxmlFileSigned, string SignerCN, int Format, int flag, string pathOCSPResponse)
        {
        	return CreateXMLDSign(PathxmlFileInput, PathxmlFileSigned, SignerCN, Format, flag, pathOCSPResponse);
        }
        public int CreateXMLDSign7(string PathxmlFileInput, string SignerCN, int Format, int flag, string pathOCSPResponse, ref string stadistics)
        {
        	return CreateXMLDSign(PathxmlFileInput, SignerCN, Format, flag, pathOCSPResponse, ref stadistics);
        }
        public int CreateXMLDSign8(string PathxmlFileInput, string PathxmlFileSigned, string SignerCN, int Format, int flag, string pathOCSPResponse, ref string stadistics)
        {
        	return CreateXMLDSign(PathxmlFileInput, PathxmlFileSigned, SignerCN, Format, flag, pathOCSPResponse, ref stadistics);
        }
        public int CreateXMLDSign9(string PathxmlFileInput, string issuer, string serialNumber, int Format, int flag, string pathOCSPResponse, ref string stadistics)
        {
        	return CreateXMLDSign(PathxmlFileInput, string.Empty, issuer, serialNumber, Format, flag, pathOCSPResponse, ref stadistics);
        }
        public int CreateXMLDSign10(string PathxmlFileInput, string PathxmlFileSigned, string issuer, string serialNumber, int Format, int flag, string pathOCSPResponse, ref string stadistics)
        {
        	return CreateXMLDSign(PathxmlFileInput, PathxmlFileSigned, issuer, serialNumber, Format, flag, pathOCSPResponse, ref stadistics);
        }
        public int CreateXMLDSign(string PathxmlFileInput, string SignerCN, int Format)
        {
        	return CreateXMLDSign(PathxmlFileInput, string.Empty, SignerCN, Format);
        }
        public int CreateXMLDSign(string PathxmlFileInput, string PathxmlFileSigned, string SignerCN, int Format)
        {
        	return CreateXMLDSign(PathxmlFileInput, PathxmlFileSigned, SignerCN, Format, 1);
        }
        public int CreateXMLDSign(string PathxmlFileInput, string SignerCN, int Format, int flag)
        {
        	return CreateXMLDSign(PathxmlFileInput, string.Empty, SignerCN, Format, flag);
        }
        public int CreateXMLDSign(string PathxmlFileInput, string SignerCN, int Format, int flag, string pathOCSPResponse)
        {
        	return CreateXMLDSign(PathxmlFileInput, string.Empty, SignerCN, Format, flag, pathOCSPResponse);
        }
        public int CreateXMLDSign(string PathxmlFileInput, string SignerCN, int Format, int flag, string pathOCSPResponse, ref string stadistics)
        {
        	return CreateXMLDSign(PathxmlFileInput, string.Empty, SignerCN, Format, flag, pathOCSPResponse, ref stadistics);
        }
        public int CreateXMLDSign(string PathxmlFileInput, string PathxmlFileSigned, string SignerCN, int Format, int flag)
        {
        	return CreateXMLDSign(PathxmlFileInput, PathxmlFileSigned, SignerCN, Format, flag, string.Empty);
        }
        public int CreateXMLDSign(string PathxmlFileInput, string PathxmlFileSigned, string SignerCN, int Format, int flag, string pathOCSPResponse)
        {
        	string stadistics = string.Empty;
        	return CreateXMLDSign(PathxmlFileInput, PathxmlFileSigned, SignerCN, Format, flag, pathOCSPResponse, ref stadistics);
        }

        /// <summary>
        /// Sign an XML file with the certificate found by its common name.
        /// </summary>
        /// <param name="PathxmlFileInput">Path</param>
        /// <param name="PathxmlFileSigned">Path</param>
        /// <param name="SignerCN">Common Name of the certificate.</param>
        /// <param name="Format">100 = DETACHED, 200 = ENVELOPED, 300 = ENVELOPING</param>
        public int CreateXMLDSign(string PathxmlFileInput, string PathxmlFileSigned,
									string SignerCN, int Format, int flag,string pathOCSPResponse, ref string stadistics)
        {
        	// Signs an XML document. SetSigner fixes the algorithm to SHA1 and finds the
        	// certificate by common name. CreateXMLDSignProcess then validates the arguments, runs
        	// the time and revocation checks chosen by flag and builds the signature, which
        	// GetXMLDSign returns afterwards. A SetSigner failure of any kind becomes -1;
        	// otherwise CreateXMLDSignProcess's code is returned, with statistics covering this
        	// call only.
        	int returnFlag = 1;
			ClearStadisticsEvent(ref eventsCreateSign);
			stadistics = string.Empty;

			indexEventCreateSign = StartStadisticsEvent(ref eventsCreateSign,
                                                StadisticsEventType.CMSSign);
			
        	resultEvent = GetResult(Mensajes.Literales._100038(PathxmlFileInput,PathxmlFileSigned,
										SignerCN,Format,flag,pathOCSPResponse));
			
        	WriteEventLog(resultEvent,
        			System.Reflection.MethodBase.GetCurrentMethod());

        	// The "SHA1" passed here satisfies SetSigner and becomes algoritmo. XMLDSignProcess
        	// sets neither a signature method nor a digest method, so SignedXml's defaults decide
        	// those.
        	if (SetSigner(SignerCN, "SHA1") != 1)
        	{        		
    			resultEvent = GetResult(Mensajes.Literales._100037);

    			EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign,resultEvent);
        		stadistics = CreateXMLStatictics(eventsCreateSign);
        		return -1;
        	}
			
			informClient(SignerStatus.Signing);
			returnFlag = CreateXMLDSignProcess(PathxmlFileInput, PathxmlFileSigned, Format,
								flag, pathOCSPResponse);

			if (returnFlag == 1)
			{

                EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign);
				informClient(SignerStatus.FinalizedOK);
			}
			else
			{

                EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign);
			}
			stadistics = CreateXMLStatictics(eventsCreateSign);
			return returnFlag;
        }

        /// <summary>
        /// Sign an XML file with the certificate found by its issuer and serial number.
        /// </summary>
        /// <param name="PathxmlFileInput">Path</param>
        /// <param name="PathxmlFileSigned">Path</param>
        /// <param name="issuer">Certificate Issuer Property</param>
        /// <param name="serialNumber">Certificate Serial Number Property</param>
        /// <param name="Format">100 = DETACHED, 200 = ENVELOPED, 300 = ENVELOPING</param>
        public int CreateXMLDSign(string PathxmlFileInput, string PathxmlFileSigned,
									string issuer, string serialNumber, int Format, int flag,string pathOCSPResponse, ref string stadistics)
        {
        	// Same flow as the common-name overload, with the certificate found by issuer and
        	// serial number through SetSigner1.
        	int returnFlag = 1;
			ClearStadisticsEvent(ref eventsCreateSign);
			stadistics = string.Empty;

			indexEventCreateSign = StartStadisticsEvent(ref eventsCreateSign,
                                                StadisticsEventType.CMSSign);
			
        	resultEvent = GetResult(Mensajes.Literales._100038(PathxmlFileInput,PathxmlFileSigned,
										issuer+" "+serialNumber,Format,flag,pathOCSPResponse));
			
        	WriteEventLog(resultEvent,
        			System.Reflection.MethodBase.GetCurrentMethod());

        	if (SetSigner1(issuer, serialNumber, "SHA1") != 1)
        	{        		
    			resultEvent = GetResult(Mensajes.Literales._100037);

    			EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign,resultEvent);
        		stadistics = CreateXMLStatictics(eventsCreateSign);
        		return -1;
        	}
			
			informClient(SignerStatus.Signing);
			returnFlag = CreateXMLDSignProcess(PathxmlFileInput, PathxmlFileSigned, Format,
								flag, pathOCSPResponse);

			if (returnFlag == 1)
			{

                EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign);
				informClient(SignerStatus.FinalizedOK);
			}
			else
			{

                EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign);
			}
			stadistics = CreateXMLStatictics(eventsCreateSign);
			return returnFlag;
        }

		/// <summary>
		/// Check the arguments, the trusted time and the revocation state and sign the XML file.
		/// </summary>
		/// <param name="PathxmlFileInput">Path of the XML document used to sign</param>
		/// <param name="PathxmlFileSigned">Path where the signed XML is saved, OPTIONAL parameter ""</param>
		/// <param name="Format">100 = DETACHED, 200 = ENVELOPED, 300 = ENVELOPING</param>
		/// <returns> int Flag of the sing process
		/// 1 = SIGNING OK
		/// -1 = Error obtaining the trusted time
		/// -2 = A parameter ERROR has occurs
		/// -3 = The certificate is not valid
		/// 100 + code = The revocation check failed
		/// -30 = An signature ERROR has occurs
		/// </returns>
		public int CreateXMLDSignProcess(string PathxmlFileInput, string PathxmlFileSigned, int Format, int flag, string pathOCSPResponse)
  		{
	        // Checks arguments and trust conditions before XMLDSignProcess builds the signature.
	        // Only the input path is checked for emptiness; whether it exists is found out only
	        // when it is read. Format must be 100, 200 or 300 and flag 1 to 4, otherwise -2. Like
	        // CreateSignHashProcess, it relies on the certificate already being set and on the
	        // statistics event started by the caller.
	        if (PathxmlFileInput == null || PathxmlFileInput == String.Empty || PathxmlFileInput.Trim().Length == 0)
	        {
	        	resultEvent = GetResult(Mensajes.Literales._100039);
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
	            WriteEventLog(resultEvent,
	            			System.Reflection.MethodBase.GetCurrentMethod());	        	
	            return -2;
	        }
  			switch(Format)
  			{
  				case 100:
  				case 200:
	  			case 300:
					break;
  				default:
  					resultEvent = GetResult(Mensajes.Literales._100040(Format));
        			AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
		            WriteEventLog(resultEvent,
		            			System.Reflection.MethodBase.GetCurrentMethod());
  					return -2;  					
  			}
  			if (flag < 1 || flag > 4)
	        {
	        	resultEvent = GetResult(Mensajes.Literales._100005(flag));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
	            WriteEventLog(resultEvent,
	            			System.Reflection.MethodBase.GetCurrentMethod());	        	
	            return -2;
	        }
            DateTime trustedTime = new DateTime();
            // Same time and validity step as in CreateSignHashProcess. Flags 1 and 2 fetch trusted
            // time and return -1 if that fails, or -3 if the certificate is not valid at that
            // time; flags 3 and 4 skip both.
            if (flag == 2 || flag == 1)
            {
                informClient(SignerStatus.GettingTimeFromTSA);
                int returnFlag = 1;
                returnFlag = GetRealTime(ref trustedTime, flag);
                if (returnFlag != 1)
                {
                	resultEvent = GetResult(Mensajes.Literales._100007(flag));
        			AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                    return -1;
                }

                informClient(SignerStatus.VerifyingCertificate);
                if (!isValid(SignerCertificate, trustedTime))
                {
					resultEvent = GetResult(Mensajes.Literales._100007(flag));
        			AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
					return -3;
                }
            }
            // Revocation check for flags 1 and 3. Its events are merged into this call's
            // statistics, and any result other than 1 is returned as 100 plus that result.
            if (flag == 3 || flag == 1)
            {
                informClient(SignerStatus.VerifyingCRL);
                TimeStampImp tmpRev = new TimeStampImp();
                int isRevoqued = tmpRev.isRevoqued(SignerCertificate, xmlLDAPConfig, pathOCSPResponse);
                CopyStadisticsEvent(tmpRev.eventsVerifyRevocationCertificate,
                	ref eventsCreateSign);
                
                if (isRevoqued != 1)
                {
                	resultEvent = GetResult(Mensajes.Literales._100007(flag));
        			AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                    return (100 + isRevoqued);
                }
            }
            informClient(SignerStatus.Signing);


            int signedValue = XMLDSignProcess(PathxmlFileInput, PathxmlFileSigned, Format);
        	if (signedValue == 1)
			{
				resultEvent = GetResult(Mensajes.Literales._100006(flag));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
				informClient(SignerStatus.FinalizedOK);
			}
            else
			{
				resultEvent = GetResult(Mensajes.Literales._100007(flag));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
            }
        	
        	return signedValue;
    	}
  				
        /// <summary>
		/// Build the XML signature of the file and save it if an output path is given.
		/// </summary>
		/// <param name="PathxmlFileInput">Path</param>
		/// <returns> int Flag of the sing process
		/// 1 = SIGNING OK
		/// -30 = SIGN ERROR 
		/// </returns>
    	private int XMLDSignProcess(string PathxmlFileInput, string PathxmlFileSigned, int format)
        {
			// Builds the XML signature in four guarded stages (KeyInfo, Reference, signing key,
			// computation), followed by the optional save. A failure at any stage is logged and
			// returns -30. xmlSignedData is cleared first, so a failure before computation leaves
			// GetXMLDSign nothing to return, while a failure during saving keeps the computed
			// signature in memory.
			xmlSignedData = String.Empty;
            XmlDocument xmlDoc = new XmlDocument();
            SignedXml signedXml = null;
			KeyInfo keyInfo = new KeyInfo();
          	// PreserveWhitespace keeps the document's text exactly as read, so the content
          	// digested for the enveloped and enveloping references matches what is saved later.
          	xmlDoc.PreserveWhitespace = true;
			try
			{
				// Only the signer's end-entity certificate is placed in KeyInfo, not its issuers.
				KeyInfoX509Data KIX509Data = new KeyInfoX509Data(
					         (X509Certificate)SignerCertificate, X509IncludeOption.EndCertOnly);

				keyInfo.AddClause(KIX509Data);
				resultEvent = GetResult(Mensajes.Literales._100041("<KeyInfo>"));
        		WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
			}
			catch(Exception e)
			{
				resultEvent = GetResult(Mensajes.Literales._100042("<KeyInfo>",e.Message));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
				return -30;
			}
			// The reader is opened for every format, but only the enveloped and enveloping cases
			// load from it; the detached case just closes it. XmlResolver is set to null, so
			// reading does not fetch DTDs or other external resources.
			XmlTextReader xmlreader = new XmlTextReader(PathxmlFileInput);
			xmlreader.XmlResolver = null;
			Reference reference;
			DataObject dataObject ;
			XmlDocument _newDoc;
			try
			{
				reference = new Reference();
				switch(format)
				{
					// Enveloped: the empty URI references the whole loaded document, and the
					// enveloped-signature transform excludes the Signature element from the
					// digest, so the signature can be appended inside the document it signs.
					case 200:
						// Enveloped
						reference = new Reference(String.Empty);
						reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
						xmlDoc.Load(xmlreader);
                        signedXml = new SignedXml(xmlDoc);
						signedXml.AddReference(reference);
						break;
					// Detached: the reference URI is the input path itself. SignedXml resolves and
					// digests that resource during ComputeSignature, and nothing is loaded into
					// xmlDoc.
					case 100:
						// Detached
						reference = new Reference(PathxmlFileInput);
						signedXml = new SignedXml();
						signedXml.AddReference(reference);
						break;
					// Enveloping: the content is placed in an Object element with Id
					// DATOS_FIRMADOS, and the reference points to it through a fragment URI.
					// GetElementsByTagName with the root's name returns the root plus any
					// descendant with the same name, and all of them go into the object.
					case 300:
						// Enveloping
						reference = new Reference("#DATOS_FIRMADOS");
                        xmlDoc.Load(xmlreader);
                        signedXml = new SignedXml(xmlDoc);
						dataObject = new DataObject();
    					dataObject.Id = "DATOS_FIRMADOS";
				        dataObject.Data = xmlDoc.GetElementsByTagName(xmlDoc.DocumentElement.Name);
				        signedXml.AddReference(reference);
				    	signedXml.AddObject(dataObject);
						break;
				}
				resultEvent = GetResult(Mensajes.Literales._100041("<Reference>"));
        		WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());    		
				// Close the XML file.
				xmlreader.Close();
			}
			catch(Exception e)
			{
				resultEvent = GetResult(Mensajes.Literales._100042("<Reference>",e.Message));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());

				xmlreader.Close();
				return -30;
			}

			try
			{
				// The key comes from SignerCertificate as set by SetSigner or SetSigner1, and the
				// KeyInfo built above tells a verifier which certificate to use.
				signedXml.KeyInfo = keyInfo;
				signedXml.SigningKey = SignerCertificate.PrivateKey;
				resultEvent = GetResult(Mensajes.Literales._100041("<SigningKey>"));
        		WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
			}
			catch(Exception e)
			{
				resultEvent = GetResult(Mensajes.Literales._100042("<SigningKey>",e.Message));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
				return -30;
			}
		    try
	    	{
	        	// ComputeSignature digests the reference, canonicalises SignedInfo and signs it.
	        	// GetXml returns only the Signature element, which is what xmlSignedData stores
	        	// for all three formats.
	        	signedXml.ComputeSignature();
	        	xmlSignedData = signedXml.GetXml().OuterXml;

				resultEvent = GetResult(Mensajes.Literales._100043);
        		WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());				
	    	}
		    catch(Exception e)
	    	{
				resultEvent = GetResult(Mensajes.Literales._100036(e.Message));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
	        	return -30;
        	}
        	try
        	{
        		// Saving is optional: with a null or blank output path the method returns 1 and
        		// the signature exists only in xmlSignedData. For format 200 the Signature element
        		// is appended as the last child of the loaded root and the whole document is
        		// saved. For 100 and 300 the Signature element alone becomes the saved document,
        		// with the enveloped content inside its Object for 300.
        		if (PathxmlFileSigned != null && PathxmlFileSigned.Trim().Length !=0)
        		{
	    			switch(format)
	    			{
	    				case 200:
	    					xmlDoc.DocumentElement.AppendChild(signedXml.GetXml());
							xmlDoc.Save(PathxmlFileSigned);
	    					break;						
	    				default:
	    					_newDoc = new XmlDocument();
							_newDoc.PreserveWhitespace = true;
							_newDoc.LoadXml(signedXml.GetXml().OuterXml);
							_newDoc.Save(PathxmlFileSigned);
							break;
					}
					resultEvent = GetResult(Mensajes.Literales._100044(PathxmlFileSigned,format));
	        		WriteEventLog(resultEvent,
	            			System.Reflection.MethodBase.GetCurrentMethod());
        		}
        	}
        	catch(Exception e)
        	{
				resultEvent = GetResult(Mensajes.Literales._100045(PathxmlFileSigned,format,e.Message));
        		AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
                WriteEventLog(resultEvent,
            			System.Reflection.MethodBase.GetCurrentMethod());
	        	return -30;
        	}
        	
        	return 1;
        }
        
        /// <summary>
        /// Get XML AdES sign
        /// </summary>
        /// <returns>string => XML AdES</returns>
        public string GetXMLDSign()
        {
			// Returns the Signature element XML from the last successful CreateXMLDSign, or null
			// when none has been computed since the last attempt, because XMLDSignProcess empties
			// the stored value at its start.
			informClient(SignerStatus.CheckingArguments);
			
        	if (xmlSignedData != null && xmlSignedData.Trim() != String.Empty)
        	{
				informClient(SignerStatus.FinalizedOK);
				WriteEventLog(GetResult(Mensajes.Literales._100046),
	            			System.Reflection.MethodBase.GetCurrentMethod());
        		return xmlSignedData;
        	}        	
        	WriteEventLog(GetResult(Mensajes.Literales._100047),
        			System.Reflection.MethodBase.GetCurrentMethod());

        	return null;
        }
		/*
		 * 3_SignStream
		 */
        /// <summary>
        /// Sign flow initialize
        /// </summary>
        public void SignInit()
        {			
			// Starts a streamed signature. The text buffer is recreated with an initial capacity
			// of 1,048,576 characters, and byteData and signedData are cleared so neither old
			// content nor an old PKCS#7 survives. A missing algorithm or certificate is only
			// logged here; Create, run by SignFinal, is where they are rejected. The signer can
			// therefore be set before or after SignInit, as long as it is set before SignFinal.
			informClient(SignerStatus.CleaningBuffers);
			
        	dataStreaming = null;
			dataStreaming = new StringBuilder(1048576);
            byteData = null;
			signedData = null;

			if (algoritmo == null || algoritmo == string.Empty || algoritmo.Trim().Length == 0)
            {
				WriteEventLog(GetResult(Mensajes.Literales._100001),
            			System.Reflection.MethodBase.GetCurrentMethod());
            }
			if(SignerCertificate == null)
			{
				WriteEventLog(GetResult(Mensajes.Literales._100003),
            			System.Reflection.MethodBase.GetCurrentMethod());				
			}
			informClient(SignerStatus.FinalizedOK);			
       	}
        /// <summary>
        /// Update Stream data
        /// </summary>
        /// <param name="content">Content Base64</param>
        public void SignUpdate(string content)
        {
			// Appends one chunk of Base64 content to the stream buffer. Each chunk is decoded on
			// its own, so it must be complete Base64, with a length that is a multiple of four and
			// padding only at the end. Null or empty chunks are ignored. SignInit must run first;
			// otherwise dataStreaming is null, the append fails into the catch, and the error is
			// logged without FinalizedOK.
			WriteEventLog(GetResult(Mensajes.Literales._100048),
            		System.Reflection.MethodBase.GetCurrentMethod());

			informClient(SignerStatus.CheckingArguments);

        	try
			{
                if (content != null && content != String.Empty)
                {
					// Capacity is raised by the chunk's Base64 length once the buffer would fill.
					// Example: with capacity 1,048,576, length 1,048,000 and a 1,000-character
					// chunk, 1,049,000 reaches the capacity, which becomes 1,049,576.
					if (dataStreaming.Capacity <= dataStreaming.Length + content.Length)
					{
						dataStreaming.Capacity += content.Length;
					}
                    // ISO-8859-1 maps each byte from 0 to 255 to exactly one character, so storing
                    // decoded bytes as text loses nothing. The byte 0xE9 becomes one character,
                    // and SignFinal's GetBytes with the same encoding turns it back into 0xE9.
                    dataStreaming.Append(Encoding.GetEncoding("iso-8859-1")
							.GetString(Convert.FromBase64String(content)));
					
					WriteEventLog(GetResult(Mensajes.Literales._100049(content.Length)),
            				System.Reflection.MethodBase.GetCurrentMethod());					
				}
			}
            catch (Exception e)
			{
				WriteEventLog(GetResult(Mensajes.Literales._100050(e.Message)),
            			System.Reflection.MethodBase.GetCurrentMethod());
				return;
			}
			informClient(SignerStatus.FinalizedOK);
        }
        
        public void SignFinal1()
        {
        	// SignFinal1 to SignFinal5 and the shorter overloads default the flag to 1 and the
        	// OCSP path to empty, and all reach SignFinal(flag, pathOCSPResponse, ref stadistics).
        	SignFinal(1);
        }
        public void SignFinal2(int flag)
        {
        	SignFinal(flag);
        }
        public void SignFinal3(string pathOCSPResponse)
        {
        	SignFinal(1, pathOCSPResponse);
        }
        public void SignFinal4(int flag, string pathOCSPResponse)
        {
        	SignFinal(flag, pathOCSPResponse);
        }
        public void SignFinal5(int flag, string pathOCSPResponse, ref string stadistics)
        {
        	SignFinal(flag, pathOCSPResponse, ref stadistics);
        }
        /// <summary>
        /// Do signature of the bytes sent using SignUpdate method.
        /// </summary>
        public void SignFinal()
        {
        	SignFinal(1);
        }
        /// <summary>
        /// Do signature of the bytes sent using SignUpdate method.
        /// </summary>
		/// <param name="flag">Type of sign.</param>
        public void SignFinal(int flag)
        {
        	SignFinal(flag, String.Empty);
        }
        /// <summary>
        /// Do signature of the bytes sent using SignUpdate method.
        /// </summary>
		/// <param name="pathOCSPResponse">Path of the stored ocsp response OPCIONAL parameter.</param>
        public void SignFinal(string pathOCSPResponse)
        {
        	SignFinal(1, pathOCSPResponse);
        }
        /// <summary>
        /// Do signature of the bytes sent using SignUpdate method.
        /// </summary>
		/// <param name="flag">Type of sign.</param>
		/// <param name="pathOCSPResponse">Path of the stored ocsp response OPCIONAL parameter.</param>
        public void SignFinal(int flag, string pathOCSPResponse)
        {
        	string stadistics = String.Empty;
        	SignFinal(flag, pathOCSPResponse, ref stadistics);
        }

        /// <summary>
        /// Do signature of the bytes sent using SignUpdate method.
        /// La diferencia con el metodo SignFinal2 es que la funcion 
        /// devuelve las estadisticas de todos los procesos realizados,
        /// tanto en la propia funcion como en las funciones llamadas.
        /// </summary>
		/// <param name="pathOCSPResponse">Path of the stored ocsp response OPCIONAL parameter.</param>
        public void SignFinal(int flag, string pathOCSPResponse, ref string stadistics)
		{

	        // Turns the accumulated text back into bytes in byteData and runs the normal Create
	        // path, so SetSigner or SetSigner1 must have been called before this. On success
	        // signedData holds the PKCS#7 for GetPKCS7, byteData is released and the stream buffer
	        // is kept. On failure signedData, byteData and the stream buffer are all cleared, so a
	        // new SignInit is needed before retrying. Nothing is returned; the outcome shows in
	        // GetPKCS7 and the statistics.
	        ClearStadisticsEvent(ref eventsCreateSign);
			stadistics = String.Empty;

			indexEventCreateSign = StartStadisticsEvent(ref eventsCreateSign,
                                                StadisticsEventType.CMSSign);
			
			WriteEventLog(GetResult(Mensajes.Literales._100024(flag,pathOCSPResponse)),
	            		System.Reflection.MethodBase.GetCurrentMethod());
			try
			{
		        // The flag is checked before the buffer is converted. An invalid flag returns here
		        // with the stream buffer untouched, so SignFinal can be called again with a
		        // correct flag.
		        if (flag < 1 || flag > 4)
		        {
		        	resultEvent = GetResult(Mensajes.Literales._100005(flag));
                    EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign,resultEvent);
                    stadistics = CreateXMLStatictics(eventsCreateSign);
		            WriteEventLog(resultEvent,
		            			System.Reflection.MethodBase.GetCurrentMethod());
		           	return;
		        }
				// If SignInit never ran, dataStreaming is null and this line throws into the catch
				// below, which reports it as a stream error and clears the buffers.
				byteData = Encoding.GetEncoding("iso-8859-1").
										GetBytes(dataStreaming.ToString());
				
			}
			catch(Exception e)
			{
				resultEvent = GetResult(Mensajes.Literales._100050(e.Message));
				EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign,resultEvent);
				stadistics = CreateXMLStatictics(eventsCreateSign);
				
				WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());

				byteData = null;
				dataStreaming = null;
				return;
			}
			try
			{
				// Create clears and fills the statistics list; its events are added to this call's.
				List<StadisticsEvent> eventsSignFinal = eventsCreateSign;
				// The outer list and index are held in locals while Create works on a fresh list.
				// Create's events are then copied into the outer list and both fields restored, so
				// the EndStadisticsEvent calls below close this method's event rather than
				// Create's, which Create has already closed.
				int indexEventSignFinal = indexEventCreateSign;
				eventsCreateSign = new List<StadisticsEvent>();
				int returnValue  =	this.Create(flag, pathOCSPResponse);
				CopyStadisticsEvent(eventsCreateSign, ref eventsSignFinal);
				eventsCreateSign = eventsSignFinal;
				indexEventCreateSign = indexEventSignFinal;

				// On failure the buffers are dropped. Create's code (-2, -1, -30 or 100 +
				// revocation code) is visible only through the statistics XML.
				if (returnValue != 1)
				{
	                signedData = null;
					byteData = null;
					dataStreaming = null;
	                EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign);
	                stadistics = CreateXMLStatictics(eventsCreateSign);
					return;
				}
                EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign);
                stadistics = CreateXMLStatictics(eventsCreateSign);
				// resultEvent still holds the last message set during Create, so this log entry
				// repeats Create's final outcome under this method's name.
				WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());
				byteData = null;
			}
			catch(Exception e)
			{
				resultEvent = GetResult(Mensajes.Literales._100036(e.Message));
				EndStadisticsEvent(ref eventsCreateSign,indexEventCreateSign,resultEvent);
                stadistics = CreateXMLStatictics(eventsCreateSign);
				WriteEventLog(resultEvent,
	            		System.Reflection.MethodBase.GetCurrentMethod());

				signedData = null;
				byteData = null;
				dataStreaming = null;
			}	
        }

        /// <summary>
        /// Get signature to Convert Base64 string
        /// </summary>
        /// <returns>string => return the convert Base64String. If there are errors then return null</returns>
        public string GetPKCS7()
        {
			// Returns the latest PKCS#7 from Create, SignFinal or CreateSignHash as Base64, or
			// null when there is none. signedData is cleared by SignInit, by SignProcess once
			// trusted time is obtained, and by failed SignFinal calls, so a value from an earlier
			// run can remain after a failure that happens before any of those points.
			informClient(SignerStatus.CheckingArguments);

			if (signedData != null && signedData.Length != 0)
			{
				string signedDataBase64 = string.Empty;
				try
				{
					signedDataBase64 = Convert.ToBase64String(signedData);
					informClient(SignerStatus.FinalizedOK);
					WriteEventLog(GetResult(Mensajes.Literales._100051),
							System.Reflection.MethodBase.GetCurrentMethod());
					return signedDataBase64;
				}
		   	 	catch (Exception e)
		    	{
					WriteEventLog(GetResult(Mensajes.Literales._100052(e.Message)),
            				System.Reflection.MethodBase.GetCurrentMethod());
					return null;
	    		}
			}
			
			WriteEventLog(GetResult(Mensajes.Literales._100047),
            		System.Reflection.MethodBase.GetCurrentMethod());
			return null;
        }

        /*
		 * 4_SignHash.
		 */
        /// <summary>
        /// Get the hash of the signature value of the PKCS7 in Base64
        /// </summary>
        /// <param name="algorithm">Digest algorithm: "SHA1", "MD5", "SHA256", "SHA384" or "SHA512"</param>
        /// <returns>string => Base64 hash or null</returns>
        public string GetSignHash(string algorithm)
        {
        	// Takes the last KeySize / 8 bytes of the encoded PKCS#7, which hold the signer's
        	// signature value, and returns their digest in Base64. Example: with a 2048-bit key
        	// the final 256 bytes are hashed, and with "SHA256" the result is 32 bytes, 44 Base64
        	// characters. SignerCertificate must still be the certificate that produced
        	// signedData, since its key size decides how many bytes are taken.
        	informClient(SignerStatus.CheckingArguments);
        	if (signedData == null)
        	{
        		WriteEventLog(GetResult(Mensajes.Literales._100004),
        				System.Reflection.MethodBase.GetCurrentMethod());
        		return null;
        	}
        	if (algorithm == null || algorithm == String.Empty || algorithm.Trim().Length == 0)
        	{
        		WriteEventLog(GetResult(Mensajes.Literales._100001),
        				System.Reflection.MethodBase.GetCurrentMethod());
        		return null;
        	}
        	// The name check is case-sensitive, and the accepted names, including the SHA-2 ones,
        	// are passed unchanged to AuxFunctions.Hash.
        	if (algorithm != "SHA1" && algorithm != "MD5" && algorithm != "SHA256"
        	    && algorithm != "SHA384" && algorithm != "SHA512")
        	{
        		WriteEventLog(GetResult(Mensajes.Literales._100019(algorithm)),
        				System.Reflection.MethodBase.GetCurrentMethod());
        		return null;
        	}
        	try
        	{
        		informClient(SignerStatus.CalculatingHash);
        		byte[] signatureValue = new byte[SignerCertificate.PublicKey.Key.KeySize / 8];
        		Buffer.BlockCopy(signedData, signedData.Length - signatureValue.Length,
        				signatureValue, 0, signatureValue.Length);
        		AuxFunctions libExtras = new AuxFunctions();
        		byte[] hash = libExtras.Hash(signatureValue, algorithm);
        		string hashBase64 = Convert.ToBase64String(hash);
        		informClient(SignerStatus.FinalizedOK);
        		WriteEventLog(GetResult(Mensajes.Literales._100053(hashBase64, algorithm)),
        				System.Reflection.MethodBase.GetCurrentMethod());
        		return hashBase64;
        	}
        	catch (Exception e)
        	{
        		WriteEventLog(GetResult(Mensajes.Literales._100054(e.Message)),
        				System.Reflection.MethodBase.GetCurrentMethod());
        	}
        	return null;
        }

        /// <summary>
        /// Get the hash of the SignatureValue of the XML signature in Base64
        /// </summary>
        /// <param name="algorithm">Digest algorithm: "SHA1", "MD5", "SHA256", "SHA384" or "SHA512"</param>
        /// <returns>string => Base64 hash or null</returns>
        public string GetXMLDSignHash(string algorithm)
        {
        	// Extracts the Base64 text between the first <SignatureValue> and </SignatureValue>
        	// tags of the stored signature, decodes it and returns its digest in Base64. For
        	// "...<SignatureValue>QUJD</SignatureValue>..." the split gives three parts, and
        	// parts[1] is the Base64 text "QUJD". A tag with a namespace prefix or attributes does
        	// not match; the split then yields one part and the method returns null.
        	informClient(SignerStatus.CheckingArguments);
        	if (xmlSignedData == null || xmlSignedData == String.Empty)
        	{
        		WriteEventLog(GetResult(Mensajes.Literales._100004),
        				System.Reflection.MethodBase.GetCurrentMethod());
        		return null;
        	}
        	if (algorithm == null || algorithm == String.Empty || algorithm.Trim().Length == 0)
        	{
        		WriteEventLog(GetResult(Mensajes.Literales._100001),
        				System.Reflection.MethodBase.GetCurrentMethod());
        		return null;
        	}
        	if (algorithm != "SHA1" && algorithm != "MD5" && algorithm != "SHA256"
        	    && algorithm != "SHA384" && algorithm != "SHA512")
        	{
        		WriteEventLog(GetResult(Mensajes.Literales._100019(algorithm)),
        				System.Reflection.MethodBase.GetCurrentMethod());
        		return null;
        	}
        	try
        	{
        		informClient(SignerStatus.CalculatingHash);
        		string[] parts = new string[] { "<SignatureValue>", "</SignatureValue>" };
        		parts = xmlSignedData.Split(parts, StringSplitOptions.RemoveEmptyEntries);
        		if (parts.Length == 1)
        		{
        			WriteEventLog(GetResult(Mensajes.Literales._100047),
        					System.Reflection.MethodBase.GetCurrentMethod());
        			return null;
        		}
        		AuxFunctions libExtras = new AuxFunctions();
        		// Convert.FromBase64String skips whitespace, so line breaks inside the signature
        		// value do not stop the decoding.
        		byte[] signatureValue = Convert.FromBase64String(parts[1]);
        		byte[] hash = libExtras.Hash(signatureValue, algorithm);
        		string hashBase64 = Convert.ToBase64String(hash);
        		informClient(SignerStatus.FinalizedOK);
        		WriteEventLog(GetResult(Mensajes.Literales._100053(hashBase64, algorithm)),
        				System.Reflection.MethodBase.GetCurrentMethod());
        		return hashBase64;
        	}
        	catch (Exception e)
        	{
        		WriteEventLog(GetResult(Mensajes.Literales._100054(e.Message)),
        				System.Reflection.MethodBase.GetCurrentMethod());
        	}
        	return null;
        }

        private int SignProcess()
        {
            // Parameterless form, the same as flag 1 with no OCSP response path.
            return SignProcess(1, string.Empty);
        }
        /// <summary>
        /// Do the sign process.
        /// </summary>
        private int SignProcess(int flag, string pathOCSPResponse)
        {

            // Builds a detached PKCS#7 over byteData, the content itself, so the CMS signer
            // computes the digest. For flags 1 and 2 trusted time comes first, and a failure there
            // returns GetRealTime's code. signedData is cleared only after that point, so such an
            // early failure leaves any earlier signature in place. Returns 1, -1 for a certificate
            // invalid at the trusted time, 100 + code for a failed revocation check, or -30 for
            // any exception.
            DateTime trustedTime = new DateTime();
            int returnFlag = 1;
            if (flag == 2 || flag == 1)
            {
                informClient(SignerStatus.GettingTimeFromTSA);
                returnFlag = GetRealTime(ref trustedTime, flag);
                if (returnFlag != 1)
                {
                    resultEvent = GetResult(Mensajes.Literales._100010(returnFlag));
            	    WriteEventLog(resultEvent,
            				System.Reflection.MethodBase.GetCurrentMethod());
                    return returnFlag;
                }
            }

			signedData = null;

            try
            {
                ContentInfo contentInfo = new ContentInfo(byteData);
			
			    // Detached: the PKCS#7 carries only the signature and the certificate, not
			    // byteData, so a verifier needs the original content alongside it.
			    bool detached = true;
			
			    SignedCms signedCms = new SignedCms(contentInfo, detached);

                resultEvent = GetResult(Mensajes.Literales._100025(SignerCertificate.SerialNumber));
    		    WriteEventLog(resultEvent,
        					System.Reflection.MethodBase.GetCurrentMethod());
                CmsSigner cmsSigner = new CmsSigner(SignerCertificate);
                
                if (flag == 2 || flag == 1)
                {
                    informClient(SignerStatus.VerifyingCertificate);
                    if (!isValid(SignerCertificate, trustedTime))
                    {
                        return -1;
                    }
                }
                if (flag == 3 || flag == 1)
                {
                    informClient(SignerStatus.VerifyingCRL);
                    TimeStampImp tmpRev = new TimeStampImp();
                    returnFlag = tmpRev.isRevoqued(SignerCertificate, xmlLDAPConfig, pathOCSPResponse);
              		CopyStadisticsEvent(tmpRev.eventsVerifyRevocationCertificate,
              				ref eventsCreateSign);
              				
                    if (returnFlag != 1)
                    {
                        return (100 + returnFlag);
                    }
                }
                informClient(SignerStatus.Signing);
                
                resultEvent = GetResult(Mensajes.Literales._100026(algoritmo));
            	WriteEventLog(resultEvent,
    					System.Reflection.MethodBase.GetCurrentMethod());
                // The digest OID comes from the stored algorithm name, SHA1 or MD5 as SetSigner
                // allows, and the name itself is the OID's friendly name.
                cmsSigner.DigestAlgorithm = new Oid(ToNameToHashOid(algoritmo),
                											algoritmo);

                
                // EndCertOnly embeds the signer certificate without its chain;
                // CheckSignature(true) below verifies only the signature, not the chain.
                cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;
                    
                signedCms.ComputeSignature(cmsSigner, false);
                
                signedCms.CheckSignature(true);

                // Assign the signed data;
                signedData = signedCms.Encode();
                
				resultEvent = GetResult(Mensajes.Literales._100027);
            	WriteEventLog(resultEvent,
    					System.Reflection.MethodBase.GetCurrentMethod());
                return 1;
            }
            catch (Exception e)
            {
				// Exceptions from building, signing or verifying all end here, are logged, and
				// lead to -30.
				resultEvent = GetResult(Mensajes.Literales._100028(e.Message));
            	WriteEventLog(resultEvent,
    					System.Reflection.MethodBase.GetCurrentMethod());
            }
            return -30;
        }

        /// <summary>
        /// This function is verifying:
        /// <ul>
        /// <li>The dates to check if they are valid at the trusted time</li>
        /// <li>The certificate tree</li>
        /// </ul>
        /// Returns true if the certificate is valid, else false.
        /// </summary>
        internal bool isValid(X509Certificate2 certificate, DateTime trustedTime)
        {
        	// Accepts the certificate only when trustedTime lies strictly between NotBefore and
        	// NotAfter and the chain builds with no problem other than time validity. Example:
        	// with NotBefore at 10:00, a trusted time of exactly 10:00 is rejected, since
        	// CompareTo returns 0, which is greater than -1. Each rejection is logged and recorded
        	// as a one-shot CheckCertificateDate event in eventsCreateSign.
        	int stadisticEvent = 0;
        	
            if (certificate.NotBefore.CompareTo(trustedTime) > -1)
            {
            	resultEvent = GetResult(Mensajes.Literales._600008(
            				certificate.SerialNumber,certificate.NotBefore,certificate.NotAfter));
	           	stadisticEvent = StartStadisticsEvent(ref eventsCreateSign,StadisticsEventType.CheckCertificateDate);
	            EndStadisticsEvent(ref eventsCreateSign,stadisticEvent,resultEvent);
            	WriteEventLog(resultEvent,
    					System.Reflection.MethodBase.GetCurrentMethod());

                return false;
            }
            else if (certificate.NotAfter.CompareTo(trustedTime) < 1)
            {
            	resultEvent = GetResult(Mensajes.Literales._600008(
            				certificate.SerialNumber,certificate.NotBefore,certificate.NotAfter));
	           	stadisticEvent = StartStadisticsEvent(ref eventsCreateSign,StadisticsEventType.CheckCertificateDate);
	            EndStadisticsEvent(ref eventsCreateSign,stadisticEvent,resultEvent);
            	WriteEventLog(resultEvent,
    					System.Reflection.MethodBase.GetCurrentMethod());

                return false;
            }

            // The chain is built against the current clock, so IgnoreNotTimeValid stops expiry
            // from counting here; the dates were already checked against the trusted time above.
            // Revocation is not checked while building; the signing methods run their own
            // revocation step for flags 1 and 3.
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;

            try
            {
                // The outcome is judged from ChainStatus below; this catch handles only an
                // exception thrown by Build.
                chain.Build(certificate);
            }
            catch (Exception e)
            {
				resultEvent = GetResult(Mensajes.Literales._600009(certificate.SerialNumber,e.Message));
	           	stadisticEvent = StartStadisticsEvent(ref eventsCreateSign,StadisticsEventType.CheckCertificateDate);
	            EndStadisticsEvent(ref eventsCreateSign,stadisticEvent,resultEvent);
            	WriteEventLog(resultEvent,
    					System.Reflection.MethodBase.GetCurrentMethod());
                return false;
            }

            // Each status entry must be exactly NotTimeValid; any other entry, such as an
            // untrusted root or a partial chain, rejects the certificate. An empty status array,
            // meaning no problems, accepts it.
            for (int index = 0; index < chain.ChainStatus.Length; index++)
            {
                if (chain.ChainStatus[index].Status != X509ChainStatusFlags.NotTimeValid)
                {
					resultEvent = GetResult(Mensajes.Literales._600010(certificate.SerialNumber));
	           		stadisticEvent = StartStadisticsEvent(ref eventsCreateSign,StadisticsEventType.CheckCertificateDate);
		            EndStadisticsEvent(ref eventsCreateSign,stadisticEvent,resultEvent);
            		WriteEventLog(resultEvent,
    					System.Reflection.MethodBase.GetCurrentMethod());
                    return false;
                }
            }
            WriteEventLog(GetResult(Mensajes.Literales._600011(certificate.SerialNumber))
            		,System.Reflection.MethodBase.GetCurrentMethod());

            return true;
        }
		/// <summary>
		/// Maps a digest name to its dotted OID for the CMS signer. Names are case-sensitive, and
		/// any name not listed returns null.
		/// </summary>
		private string ToNameToHashOid(string nameHash)
		{
			switch(nameHash)
			{
				case "SHA1":
					return "1.3.14.3.2.26";
				case "MD2":
					return "1.2.840.113549.2.2";
				case "MD5":
					return "1.2.840.113549.2.5";
				case "SHA256":
					return "2.16.840.1.101.3.4.2.1";
				case "SHA384":
					return "2.16.840.1.101.3.4.2.2";
				case "SHA512":
					return "2.16.840.1.101.3.4.2.3";
			}
			return null;
		}
		/// <summary>
		/// Maps a digest name to the OID for RSA signing with that digest, and returns an empty
		/// string for any name not listed.
		/// </summary>
		private string FromNameToOidAlgorithmForSignature(string nameAlgo)
		{
			string signatureOID = string.Empty;
			switch(nameAlgo)
			{
				case "SHA1":
					signatureOID = "1.2.840.113549.1.1.5";
					break;
				case "MD5":
					signatureOID = "1.2.840.113549.1.1.4";
					break;
				case "SHA256":
					signatureOID = "1.2.840.113549.1.1.11";
					break;
				case "SHA384":
					signatureOID = "1.2.840.113549.1.1.12";
					break;
				case "SHA512":
					signatureOID = "1.2.840.113549.1.1.13";
					break;
			}
			return signatureOID;
		}
		
        /// <summary>
		/// Valid
		/// </summary>
		/// <param name="hash">Resultado del calculo del hash</param>
		/// <param name="algorithm">Algoritmo con el que se calculo el HASH</param>
		/// <returns>
		/// 1: Correcto
		///-1: CODIGO ERROR
		///</returns>
		internal int CheckHashLongitud(byte[] hash, string algorithm)
		{
			// Returns 1 when the digest length matches the algorithm, and -1 for a wrong length or
			// a name not listed, such as "sha1" in lower case. Example: 20 bytes with "SHA1"
			// passes, and 20 bytes with "MD5" fails.
			switch(algorithm)
			{
				case "MD5":
					if(hash.Length != 16)	//HASH, 16 BYTES.
						return -1;
					break;
				case "SHA1":
					if(hash.Length != 20)	//HASH, 20 BYTES.
						return -1;
					break;
				case "SHA256":
					if(hash.Length != 32)	//HASH, 32 BYTES.
		                return -1;	
					break;
				case "SHA384":
					if(hash.Length != 48)	//HASH, 48 BYTES.
						return -1;	
					break;
				case "SHA512":
					if(hash.Length != 64)	//HASH, 64 BYTES.
						return -1;					
					break;
				default:
					return -1;
			}
			return 1;
		}

        /// <summary>
        /// Invalid the current sign CMS
        /// </summary>
		private void LimpiaDatos()
		{
			// Resets all signing state at once. Afterwards Create reports a missing algorithm,
			// certificate and content until SetSigner and SetContent are called again, and
			// GetPKCS7 returns null. algoritmo becomes an empty string, which the checks treat as
			// missing. xmlSignedData is left alone, so GetXMLDSign still returns the last XML
			// signature.
			informClient(SignerStatus.CleaningBuffers);
            byteData = null;
			dataStreaming = null;
			SignerCertificate = null;
			algoritmo = String.Empty;
			signedData = null;
		}
		
        /// <summary>
        /// Get the trusted time from the NTP or the TSA server
        /// </summary>
        internal int GetRealTime(ref DateTime realTime, int flag)
        {
          	// Chooses the time source from the stored configuration: NTP when it lists at least
          	// one SNTP server, otherwise a TSA, even when no configuration is set. The flag is
          	// passed on only to the TSA request.
          	if (IsConfigRealTimeFromNTP(xmlLDAPConfig))
            {
                return GetRealTimeFromNTP(ref realTime);
            }
            return GetRealTimeFromTSA(ref realTime, flag);
        }
        /// <summary>
        /// Check if the configuration comes from a NTP server
        /// </summary>
        internal bool IsConfigRealTimeFromNTP(string xmlConfig)
        {
			// Parses the configuration XML on every call; a null or empty configuration means no
			// NTP. Parse errors from OrganizationParser are not caught here.
			if (xmlConfig != string.Empty && xmlConfig != null)
			{
				OrganizationParser config = new OrganizationParser();
				Organization confOrganizacion = new Organization();
				confOrganizacion = config.parse(xmlConfig);
				
				if (confOrganizacion.SNTP_SERVERS.Count > 0)
				{
					return true;
				}
			}
			return false;
        }
        
        /// <summary>
        /// Get the value UTC from NTP server
        /// </summary>
        /// <param name="realTime">DateTime realTime.</param> 
        internal int GetRealTimeFromNTP(ref DateTime realTime)
        {
            // Tries each configured SNTP server in order and returns the first answer. If the
            // configuration is empty, lists no server, or every server fails, realTime falls back
            // to the local clock's DateTime.Now. Both returns give 1, so on the NTP path the
            // callers' time-failure branch is not taken.
            resultEvent = GetResult(Mensajes.Literales._100058);
			WriteEventLog(resultEvent,
            		System.Reflection.MethodBase.GetCurrentMethod());

			if (xmlLDAPConfig != string.Empty && xmlLDAPConfig != null)
			{
				AuxFunctions libExtras = new AuxFunctions();
				
				OrganizationParser config = new OrganizationParser();
				Organization confOrganizacion = new Organization();
				confOrganizacion = config.parse(xmlLDAPConfig);

				if (confOrganizacion.SNTP_SERVERS.Count > 0)
                {
                	// The timeout is 2000 unless the configuration gives a positive SNTP_TIMEOUT;
                	// zero or negative values keep the default. It is passed to SNTPClient.Connect
                	// unchanged.
                	int timeout = 2000;
					if (confOrganizacion.SNTP_TIMEOUT > 0)
					{
						timeout = confOrganizacion.SNTP_TIMEOUT;
					}
                    foreach (string sntpServer in confOrganizacion.SNTP_SERVERS)
                    {
                        try
                        {
                            
                            SNTPClient sntpClient = new SNTPClient(sntpServer);
                            sntpClient.Connect(false, timeout);
                            // ReceiveTimestamp becomes the trusted time. A failure on one server
                            // is only logged, and the loop moves on to the next.
                            realTime = sntpClient.ReceiveTimestamp;
                            
				            resultEvent = GetResult(Mensajes.Literales._100059(sntpServer));
				            AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
				            WriteEventLog(resultEvent,
            						System.Reflection.MethodBase.GetCurrentMethod());
							return 1;
                        }
                        catch (Exception e)
                        {
							resultEvent = GetResult(Mensajes.Literales._100060(sntpServer, e.Message));
							WriteEventLog(resultEvent,
            						System.Reflection.MethodBase.GetCurrentMethod());
                        }
                    }
                }
            }
			// DateTime.Now is local time, the same kind GetRealTimeFromTSA produces, so isValid
			// compares like with like.
			realTime = DateTime.Now;

				resultEvent = GetResult(Mensajes.Literales._100061);
				AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
				WriteEventLog(resultEvent,
            						System.Reflection.MethodBase.GetCurrentMethod());
			return 1;
        }
        
        /// <summary>
        /// Get the value UTC from TSA server
        /// </summary>
        /// <param name="realTime">DateTime realTime.</param> 
        internal int GetRealTimeFromTSA(ref DateTime realTime, int flag)
        {
			// Requests a time-stamp token from a TSA and returns its time as local time. The
			// request imprint is the SHA1 digest of 16 random bytes, so each request differs and
			// nothing about the signed content is sent. Returns 1 with realTime set, or -1 when
			// the random bytes, the digest, the request or the reply fail. Any exception,
			// including an unparsable TSA_PORT, is caught and returns -1.
			resultEvent = GetResult(Mensajes.Literales._100029);
			WriteEventLog(resultEvent,
            		System.Reflection.MethodBase.GetCurrentMethod());
			
			AuxFunctions libExtras = new AuxFunctions();
			
            TimeStampImp tsaService = new TimeStampImp();

            byte[] requestNonce = new byte[16];
            byte[] requestData = null;
            string hashAlgorithm = "SHA1";
            string xml = string.Empty;
            
            RandomNumberGenerator rgen = RandomNumberGenerator.Create();
            try
            {
                try
                {
                    rgen.GetBytes(requestNonce);
                }
                catch (Exception e)
                {
               		resultEvent = GetResult(Mensajes.Literales._100008(e.Message));
					AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
            		WriteEventLog(resultEvent,
            					System.Reflection.MethodBase.GetCurrentMethod());            		
					return -1;
                }
                
                // SHA1 of 16 bytes gives 20 bytes, sent as 28 Base64 characters.
                requestData = libExtras.Hash(requestNonce, hashAlgorithm);
                if (requestData == null || requestData.Length == 0)
                {
                	resultEvent = GetResult(Mensajes.Literales._100008(string.Empty));
					AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
					WriteEventLog(resultEvent,
            					System.Reflection.MethodBase.GetCurrentMethod());
					return -1;
                }
                
                // Se establece los valores de conexion antes de solicitar la TST
                tsaService.SetLDAPConf(xmlLDAPConfig);
                
                // Se establece TSA por defecto
                string tsaHost = "http://tsa.example";
                // The built-in host and port 80 apply unless the configuration gives TSA_HOST or
                // TSA_PORT; each one overrides only when it is non-empty.
                int tsaPort = 80;
                
                if (xmlLDAPConfig != string.Empty && xmlLDAPConfig != null)
				{
					OrganizationParser parser = new OrganizationParser();
					Organization confOrganizacion = new Organization();
					confOrganizacion = parser.parse(xmlLDAPConfig);

					// Se informa con los datos de TSA del XML
					if (confOrganizacion.TSA_HOST != string.Empty && confOrganizacion.TSA_HOST != null)
					{
						tsaHost = confOrganizacion.TSA_HOST;
					}
					if (confOrganizacion.TSA_PORT != string.Empty && confOrganizacion.TSA_PORT != null)
					{
						// Convert.ToInt32 with base 10 throws a FormatException for a non-numeric
						// port, which the outer catch turns into -1.
						tsaPort = Convert.ToInt32(confOrganizacion.TSA_PORT, 10);
					}
				}
				
				// The TSA service's own statistics events are merged into this call's list
				// whatever the result.
				int result = tsaService.CreateTimeStamp(tsaHost, tsaPort, 
					string.Empty, Convert.ToBase64String(requestData), 
					hashAlgorithm, 10, flag);
				CopyStadisticsEvent(tsaService.eventsCreateTimeStamp, ref eventsCreateSign);
				
				if (result != 1)
                {
                	resultEvent = GetResult(Mensajes.Literales._100009);
					AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
					WriteEventLog(resultEvent,
            					System.Reflection.MethodBase.GetCurrentMethod());
            					
					return -1;
                }
                // GetTime returns the token's time as text. An empty reply falls through to the
                // final -1 without a statistics entry.
                xml = tsaService.GetTime();
				if (xml != null && xml != String.Empty && xml.Trim().Length != 0)
				{
                    DateTime trustedTime = AuxFunctions.DateTimeFromString(xml);
                    // The parsed time is converted with ToLocalTime, matching NotBefore and
                    // NotAfter, which X509Certificate2 reports in local time and isValid compares
                    // against.
                    realTime = trustedTime.ToLocalTime();
                    resultEvent = GetResult(Mensajes.Literales._100030);
					WriteEventLog(resultEvent,
            					System.Reflection.MethodBase.GetCurrentMethod());
            					
                    return 1;
                }
            }  catch (Exception e) {
                resultEvent = GetResult(Mensajes.Literales._100010(e.Message));
				AddResultStadisticsEvent(ref eventsCreateSign, indexEventCreateSign, resultEvent);
				WriteEventLog(resultEvent,
            					System.Reflection.MethodBase.GetCurrentMethod());
                return -1;
            }
            return -1;
        }
    }
}
