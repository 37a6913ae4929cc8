using System;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.Pkcs;
using System.Collections.Generic;
using System.Text;

using System.Xml;


using com.renterix.security;

using System.Reflection;

using Literales = com.renterix.security.Mensajes.Literales;

namespace com.renterix {
	/// <summary>
	/// Setters load the content, header, timestamp and LDAP configuration into fields, and the
	/// Verify methods read them. Each verification clears eventsVerifySign and
	/// indexEventVerifySign, so calls on one instance share those fields.
	/// </summary>
	public class VerifierImp: BaseImp, IVerifier {

		#region INTERNAL ATTRIBUTES

		/// <summary>
		/// index of verify event 
		/// </summary>
		private int indexEventVerifySign;

		/// <summary>
		/// list of events 
		/// </summary>
		public List<StadisticsEvent> eventsVerifySign = new List<StadisticsEvent>();

		/// <summary>
		/// source data  for verification
		/// </summary>
		private byte[] byteData;

		/// <summary>
		/// source data for streaming signture
		/// </summary>
		private System.Text.StringBuilder dataStreaming ;  

		/// <summary>
		/// header of signature in base64
		/// </summary>
		private byte[] headerP7_B64;

		/// <summary>
		/// header of signature in binary
		/// </summary>
		private byte[] headerP7;

		/// <summary>
		/// Subject of the signer of pkcs7
		/// </summary>
		private string pkcs7_Subject = string.Empty;

		/// <summary>
		/// Subject of the signer of xmldsig signature
		/// </summary>
		private string xml_Subject = string.Empty;

		/// <summary>
		/// digest signature in XML
		/// </summary>
		private byte[] xml_EncryptedDigest;

		/// <summary>
		/// value in base64 of timeStamp
		/// </summary>
		private byte[] TimeStamp_B64;

		/// <summary>
		/// value in binary of timeStamp
		/// </summary>
		private byte[] TimeStamp;

		/// <summary>
		/// Subject of tiemstamp
		/// </summary>
		private string TimeStamp_Subject = string.Empty;

		/// <summary>
		/// time of timestamp
		/// </summary>
		private string TimeStamp_Time = string.Empty;

		/// <summary>
		/// X509 certificate of timng autho
		/// </summary>
		private X509Certificate2 certificateTimeStamp;

		/// <summary>
		/// X509Certifcate of signer of pkcs7
		/// </summary>
		private X509Certificate2 certificateSigner;

		/// <summary>
		/// X509Certifcate of signer of xmldsig
		/// </summary>
		private X509Certificate2 certificateSignerXML;

		/// <summary>
		/// bool indicating if exit timesatamp for verification
		/// </summary>
		private bool VerificarTimeStamp = false;

		/// <summary>
		/// bool indicating error in setTimeStamp 
		/// </summary>
		private bool FalloEnSetTimeStamp = false;

		/// <summary>
		/// value in wich is stored the xml.ldap congiguration file in cadena
		/// </summary>
		private string xmlLDAPConfig = string.Empty;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// Verification delegate.
		/// </summary>
		private OnVerifying verifierDelegate = null;
		public OnVerifying VerifierDelegate
		{
			set
			{
				verifierDelegate = value;
			}
			get
			{
				return verifierDelegate;
			}
		}

		#endregion

		#region CUSTOM METHODS

		/// <summary>
		/// This does nothing when no delegate is set. The entry points send CheckingArguments first
		/// and FinalizedOK only on success.
		/// </summary>
		public void informClient(VerifierStatus message)
		{
			if (null != VerifierDelegate)
			{
				VerifierDelegate(message);
			}
		}	

		#endregion 

		#region INTERFACE FUNCTIONS

		public void SetContent(string content)
		{
			informClient(VerifierStatus.CheckingArguments);

			// Blank input returns before byteData is reset, so content from an earlier call stays
			// loaded.
			if (content == string.Empty || content == null || content.Trim().Length == 0)
			{
				WriteEventLog(GetResult(Literales._200020), MethodBase.GetCurrentMethod());
				return;
			}

			byteData = null;
			try
			{
				byteData = Convert.FromBase64String(content);
				WriteEventLog(GetResult(Literales._200021), MethodBase.GetCurrentMethod());

			}
			catch (Exception e)
			{
				byteData = null;
				WriteEventLog(GetResult(Literales._200022(e.Message)), MethodBase.GetCurrentMethod());
				return;
			}
			informClient(VerifierStatus.FinalizedOK);
		}

		/// <summary>
		/// set content of content file but with path
		/// </summary>
		/// <param name="contentPath">path of the file with the content</param>
		public void SetContentPath(string contentPath)
		{
            informClient(VerifierStatus.CheckingArguments);

			// As in SetContent, a blank path returns before byteData is reset and keeps the
			// earlier content.
			if (contentPath == null || contentPath == string.Empty || contentPath.Trim().Length == 0)
			{
				WriteEventLog(GetResult(Literales._200023), MethodBase.GetCurrentMethod());
				return;
			}

			byteData = null;
			try
			{// put it in data
                AuxFunctions aux = new AuxFunctions();
                byteData = aux.readFile(contentPath);
				WriteEventLog(GetResult(Literales._200024(contentPath)), MethodBase.GetCurrentMethod());
			}
			catch (Exception e)
			{
				WriteEventLog(GetResult(Literales._200025(contentPath, e.Message)), MethodBase.GetCurrentMethod());
				byteData = null;
				return;
			}
			informClient(VerifierStatus.FinalizedOK);
		}

		/// <summary>
		/// set Header
		/// </summary>
		/// <param name="header">header</param>
		public void SetHeader(string header)
		{
			// The previous header and signer are cleared first, so a blank or undecodable header
			// leaves no earlier signer in place.
			headerP7_B64 = null;
			headerP7 = null;
			pkcs7_Subject = string.Empty;
			certificateSigner = null;
            informClient(VerifierStatus.CheckingArguments);
            
			if (header == null || header == string.Empty || header.Trim().Length == 0)
			{
				WriteEventLog(GetResult(Literales._200026), MethodBase.GetCurrentMethod());
				return;
			}
			try
			{
				headerP7_B64 = Encoding.GetEncoding("iso-8859-1").GetBytes(header);
				headerP7 = Convert.FromBase64String(header);
			}
			catch (Exception)
			{
				try
				{
					headerP7_B64 = Encoding.ASCII.GetBytes(header);
					headerP7 = Convert.FromBase64String(header);
				}
				catch (Exception e)
				{
					WriteEventLog(GetResult(Literales._200027(e.Message)), MethodBase.GetCurrentMethod());
					return;
				}
			}

			try
			{
				TimeStampImp signer = new TimeStampImp();
				// If extraction throws, headerP7 stays set while certificateSigner stays null. A
				// non-null headerP7 therefore does not prove that certificateSigner is set.
				certificateSigner = signer.ExtractCertificateFromPkcs7(headerP7);
				pkcs7_Subject = certificateSigner.Subject;
				WriteEventLog(GetResult(Literales._200028), MethodBase.GetCurrentMethod());
			}
			catch (Exception e)
			{
				WriteEventLog(GetResult(Literales._200029(e.Message)), MethodBase.GetCurrentMethod());
				return;
			}
			informClient(VerifierStatus.FinalizedOK);
		}

		/// <summary>
		/// Set TimeStamp
		/// </summary>
		/// <param name="timeStamp">cadena containg the timeStamp in Base64 format</param>
		public void SetTimeStamp(string timeStamp)
		{
			int ret = auxSetTimeStamp(timeStamp);
			// The outcome is kept for auxVerify, which refuses to verify while it is true.
			// SetTimeStamp1 does the same and also returns the code.
			FalloEnSetTimeStamp = (ret != MyConstantsSign.Valid);
		}

		/// <summary>
		/// Set TimeStamp returning the result
		/// </summary>
		/// <param name="timeStamp">cadena containg the timeStamp in Base64 format</param>
		/// <return>return -1 if it's fail and 1 if it's well</return>
		public int SetTimeStamp1(string timeStamp)
		{
			int ret = auxSetTimeStamp(timeStamp);
			FalloEnSetTimeStamp = (ret != MyConstantsSign.Valid);
			return ret;
		}

		/// <summary>
		/// Returns the loaded pkcs7 header as a string
		/// </summary>
		/// <returns></returns>
		public string Extract()
		{
            informClient(VerifierStatus.CheckingArguments);
			if (headerP7 == null)
			{
				WriteEventLog(GetResult(Literales._200009), MethodBase.GetCurrentMethod());
				return string.Empty;
			}

			if (byteData == null)
			{
				WriteEventLog(GetResult(Literales._200011), MethodBase.GetCurrentMethod());
				return string.Empty;
			}

			try
			{
				// The header bytes are returned one char per byte through iso-8859-1, not as
				// Base64. Decode only confirms that the header parses as CMS and throws otherwise.
				// Content must be loaded too, although it is not read here.
				string Firma = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(headerP7);

                SignedCms signedMessage = null;
                signedMessage = new SignedCms();
               
                // Decodifica el mensaje.
                signedMessage.Decode(headerP7);
               
             
				WriteEventLog(GetResult(Literales._200028), MethodBase.GetCurrentMethod());
				informClient(VerifierStatus.FinalizedOK);
				return Firma;
			}
			catch (Exception e)
			{
				WriteEventLog(GetResult(Literales._200029(e.Message)), MethodBase.GetCurrentMethod());
			}
			return string.Empty;
		}

		/// <summary>
		/// Set LDAP configuration file
		/// </summary>
		/// <param name="conf">cadena with ldap configuration file in XML format</param>
		public void SetLDAPConf(String conf)
		{
            informClient(VerifierStatus.CheckingArguments);

			xmlLDAPConfig = string.Empty;
			if (conf == null || conf == string.Empty || conf.Trim().Length == 0)
			{
				WriteEventLog(GetResult(Literales._200034), MethodBase.GetCurrentMethod());
				return;
			}
			// The stored configuration is passed to SignerImp and TimeStampImp on every later
			// verification.
			xmlLDAPConfig = conf;
			WriteEventLog(GetResult(Literales._200035), MethodBase.GetCurrentMethod());
			informClient(VerifierStatus.FinalizedOK);
		}

		/// <summary>
		/// gett time of timestamp
		/// </summary>
		/// <return>hora</return>
		public string GetTime()
		{
			// TimeStamp_Time is empty, not null, when no timestamp is loaded, so this returns an
			// empty string without logging in that case.
			if (TimeStamp_Time == null)
			{
				WriteEventLog(GetResult(Literales._200036), MethodBase.GetCurrentMethod());
				return string.Empty;
			}
			informClient(VerifierStatus.FinalizedOK);
			return TimeStamp_Time;
		}

		/// <summary>
		/// gett distintive name of timestamp
		/// </summary>
		/// <return>cadena con el subject del TimeStamp</return>
		public string GetSubjectTimeStamp()
		{
			if (TimeStamp_Subject == null)
			{
				WriteEventLog(GetResult(Literales._200037), MethodBase.GetCurrentMethod());
				return string.Empty;
			}
			informClient(VerifierStatus.FinalizedOK);
			return TimeStamp_Subject;
		}

		/// <summary>
		/// Getter of distintive name of loading pkcs7
		/// </summary>
		/// <return>cadena with the subject of pkcs7</return>
		public string GetSubject()
		{
			if (pkcs7_Subject == null || pkcs7_Subject == string.Empty)
			{
				WriteEventLog(GetResult(Literales._200038), MethodBase.GetCurrentMethod());
				return string.Empty;
			}
			informClient(VerifierStatus.FinalizedOK);
			return pkcs7_Subject;
		}

		/// <summary>
		/// Getter of distintive name of loading xmldsig
		/// </summary>
		/// <return>Cadena con el subject del XMLDSIG</return>
		public string GetSubjectXML()
		{
			if (xml_Subject == null || xml_Subject == string.Empty)
			{
				WriteEventLog(GetResult(Literales._200038), MethodBase.GetCurrentMethod());
				return string.Empty;
			}
			informClient(VerifierStatus.FinalizedOK);
			return xml_Subject;
		}

		/// <summary>
		/// Verifying Signature with Hash. 
		/// Only need the Header loaded.
		/// </summary>
		/// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
		/// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
		public int Verify1(int verificationMethod)
		{
			return Verify(verificationMethod, 2) ;
		}

		/// <summary>
		/// Verifying Signature with Hash. 
		/// Only need the Header loaded.
		/// </summary>
		/// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
		/// <param name="verificationMethodTimeStamp">Int. Verify Time Stamp Automatic or Verify Time Stamp To Doc (just if TimeStamp is in header) </param>
		/// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
		public int Verify2(int verificationMethod, int verificationMethodTimeStamp)
		{
			return Verify(verificationMethod, verificationMethodTimeStamp);
		}

		public int Verify3(int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, string pathOCSPResponseTS)
		{
			return Verify(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS);
		}

        public int Verify4(int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, string pathOCSPResponseTS, ref string stadistics)
		{
            return Verify(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistics);
		}


		/// <summary>
		/// Verifying Signature with Hash. 
		/// Only need the Header loaded.
		/// </summary>
		/// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
		/// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
		public int Verify(int verificationMethod) 
		{
		    // The default timestamp mode 2 hashes the content when a loaded timestamp is matched
		    // against the signature.
		    return Verify(verificationMethod, 2);
        }

        /// <summary>
        /// Verifying Signature with Hash. 
        /// Only need the Header loaded.
        /// </summary>
        /// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
        /// <param name="verificationMethodTimeStamp">Int. Verify Time Stamp Automatic or Verify Time Stamp To Doc (just if TimeStamp is in header) </param>
        /// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
        public int Verify(int verificationMethod, int verificationMethodTimeStamp)
        {
            return Verify(verificationMethod, verificationMethodTimeStamp,string.Empty,string.Empty);
        }

        public int Verify(int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, string pathOCSPResponseTS)
        {
            string stadistic = string.Empty;
            return Verify(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistic);
        }

        public int Verify(int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, string pathOCSPResponseTS, ref string stadistics)
        {
            ClearStadisticsEvent(ref eventsVerifySign);
            stadistics = string.Empty;
            indexEventVerifySign = StartStadisticsEvent(ref eventsVerifySign, StadisticsEventType.Hash);

            WriteEventLog(GetResult(Literales._200039(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS)), MethodBase.GetCurrentMethod());

            bool headerAttached = false;

            informClient(VerifierStatus.CheckingArguments);

            // Check that byteData have data

            if (byteData == null)
            {
                resultEvent = GetResult(Literales._200001);
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return MyConstantsSign.NotValid_BadArguments_Input;
            }

            // Check that headerP7 have data

            if (headerP7 == null)
            {
                resultEvent = GetResult(Literales._200002);
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return MyConstantsSign.NotValid_BadArguments_Input;
            }

            // auxVerify runs before the cryptographic check, so flag, timestamp and certificate
            // failures are reported with their own codes, even when the signature itself would
            // also fail.
            int retCode = auxVerify(certificateSigner, verificationMethod, verificationMethodTimeStamp, MyConstantsSign.PKCS7_SIGN, pathOCSPResponseSign,pathOCSPResponseTS);

            if (retCode != MyConstantsSign.Valid)
            {
                resultEvent = GetResult(Literales._200003);
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return retCode;
            }

            // gett signedCms sign which is going to be verified
            AuxFunctions aux = new AuxFunctions();
            informClient(VerifierStatus.VerifyingSignature);
            ClearStadisticsEvent(ref aux.eventsAux);
            // headerAttached is false, so the content is supplied separately from the header.
            // byteData is passed by ref, so the call can replace the stored content.
            bool resultVerifySignature = aux.VerifySignature(headerP7, ref byteData, headerAttached);

            if (resultVerifySignature == false)
            {
                // Statistics collected by aux are copied only when the signature check fails.
                CopyStadisticsEvent(aux.eventsAux, ref eventsVerifySign);
                resultEvent = GetResult(Literales._200003);
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return MyConstantsSign.NotValid_BadSign;
            }
            resultEvent = GetResult(Literales._200004);
            EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
            stadistics = CreateXMLStatictics(eventsVerifySign);
            WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
            informClient(VerifierStatus.FinalizedOK);

            return MyConstantsSign.Valid;
        }

		/// <summary>
		/// initialize the buffer for Verify using streaming
		/// </summary>
		/// <returns>int: 1=OK, -1=Fail </returns>
		public int VerifyInit()
		{
			informClient(VerifierStatus.CleaningBuffers);
			dataStreaming = null;
			// The buffer starts at 1048576 chars and holds one char per decoded byte. byteData is
			// cleared so a later VerifyFinal cannot fall back on content from SetContent.
			dataStreaming = new System.Text.StringBuilder(1048576);
			byteData = null;
			informClient(VerifierStatus.FinalizedOK);
			return MyConstantsSign.Valid;
		}

		/// <summary>
		/// update the buffer for Verify using streaming
		/// </summary>
		/// <param name="content">content in base64</param>
		/// <returns>int: 1=OK, -1=Fail </returns>
		public int VerifyUpdate(string content)
		{
			WriteEventLog(GetResult(Literales._200040), MethodBase.GetCurrentMethod());
			informClient(VerifierStatus.CheckingArguments);
			// Before VerifyInit, dataStreaming is null and the resulting exception is reported as
			// NotValid_BadArguments_Input. Null or empty content is skipped and still returns
			// Valid.
			try
			{
				if (content != null && content != string.Empty)
				{
					// Capacity grows by the Base64 length, which is never less than the number of
					// chars appended. For example, 4 Base64 chars decode to 3 bytes, which become
					// 3 chars.
					if (dataStreaming.Capacity <= (dataStreaming.Length + content.Length))
					{
						dataStreaming.Capacity  += content.Length;
					}
					// iso-8859-1 maps every byte 0 to 255 to exactly one char and back, so
					// VerifyFinal's GetBytes restores the original bytes; for example, byte 0xE9
					// becomes 'é' and returns as 0xE9.
					dataStreaming.Append(Encoding.GetEncoding("iso-8859-1").GetString(Convert.FromBase64String(content)));
					WriteEventLog(GetResult(Literales._200041(content.Length)), MethodBase.GetCurrentMethod());
				}
			}
			catch (Exception e)
			{
				WriteEventLog(GetResult(Literales._200042(e.Message)), MethodBase.GetCurrentMethod());
				return MyConstantsSign.NotValid_BadArguments_Input;
			}
			informClient(VerifierStatus.FinalizedOK);
			return MyConstantsSign.Valid;
		}

		/// <summary>
		/// Verifying Signature with streaming data and Hash
		/// Only need the Header loaded.
		/// </summary>
		/// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
		/// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
		public int VerifyFinal1(int verificationMethod) 
		{
			return VerifyFinal(verificationMethod, 2);
		}

		/// <summary>
		/// Verifying Signature with streaming data and Hash
		/// Only need the Header loaded.
		/// </summary>
		/// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
		/// <param name="verificationMethodTimeStamp">Int. Verify Time Stamp Automatic or Verify Time Stamp To Doc (just if TimeStamp is in header) </param>
		/// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
		public int VerifyFinal2(int verificationMethod, int verificationMethodTimeStamp)
		{
			return VerifyFinal(verificationMethod, verificationMethodTimeStamp);
		}

		public int VerifyFinal3(int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, string pathOCSPResponseTS)
		{
			return VerifyFinal(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS);
		}

		public int VerifyFinal4(int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, string pathOCSPResponseTS, ref string stadistics)
		{
			return VerifyFinal(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistics);
		}
		
		/// <summary>
		/// Verifying Signature with streaming data and Hash
		/// Only need the Header loaded.
		/// </summary>
		/// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
		/// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
		public int VerifyFinal(int verificationMethod) 
		{
			return VerifyFinal(verificationMethod, 2);
		}

		/// <summary>
		/// Verifying Signature with streaming data and Hash
		/// Only need the Header loaded.
		/// </summary>
		/// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
		/// <param name="verificationMethodTimeStamp">Int. Verify Time Stamp Automatic or Verify Time Stamp To Doc (just if TimeStamp is in header) </param>
		/// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
		public int VerifyFinal(int verificationMethod, int verificationMethodTimeStamp)
		{
            return VerifyFinal(verificationMethod, verificationMethodTimeStamp, string.Empty, string.Empty);
		}

        public int VerifyFinal(int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, string pathOCSPResponseTS)
        {
            string stadistic = string.Empty;
            return VerifyFinal(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistic);
        }

        public int VerifyFinal(int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, string pathOCSPResponseTS, ref string stadistics)
        {
            ClearStadisticsEvent(ref eventsVerifySign);
            stadistics = string.Empty;
            indexEventVerifySign = StartStadisticsEvent(ref eventsVerifySign, StadisticsEventType.Hash);

            WriteEventLog(GetResult(Literales._200039(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS)), MethodBase.GetCurrentMethod());

            try
            {
                // Without VerifyInit, dataStreaming is null, ToString throws, and the call returns
                // NotValid_BadArguments_Input.
                byteData = Encoding.GetEncoding("iso-8859-1").GetBytes(dataStreaming.ToString());
            }
            catch (Exception e)
            {
                resultEvent = GetResult(Literales._200042(e.Message));
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                dataStreaming = null;
                byteData = null;
                return MyConstantsSign.NotValid_BadArguments_Input;
            }

            int ret;
            try
            {
                // Verify clears eventsVerifySign and starts its own event, so the event started
                // above is dropped and the statistics come from that call. Verify reads the
                // byteData set just above.
                ret = Verify(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS);
                if (ret != MyConstantsSign.Valid)
                {
                    stadistics = CreateXMLStatictics(eventsVerifySign);
                    WriteEventLog(GetResult(Literales._200003), MethodBase.GetCurrentMethod());
                    // Only failures discard dataStreaming. After success the buffer remains, so
                    // another VerifyFinal without VerifyInit checks the same data again.
                    dataStreaming = null;
                }
                else
                {
                    stadistics = CreateXMLStatictics(eventsVerifySign);
                    WriteEventLog(GetResult(Literales._200004), MethodBase.GetCurrentMethod());
                }
                // byteData is always cleared afterwards, so the streamed content is not picked up
                // by a later Verify.
                byteData = null;
                return ret;
            }
            catch (Exception e)
            {
                resultEvent = GetResult(Literales._200005(e.Message));
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                byteData = null;
                dataStreaming = null;
            }
            return MyConstantsSign.NotValid_BadArguments_Input;
        }

        /// <summary>
		/// Verifying Signature with Hash MD5. 
		/// Only need the Header loaded.
		/// </summary>
		/// <param name="algorithm">algorithm of hash.MD5 or SHA1</param>
		/// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
		/// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
		public int VerifySignHash1(string algorithm, int flag)
		{
			return VerifySignHash(algorithm, flag, 2);
		}

		/// <summary>
		/// Verifying Signature with Hash MD5. 
		/// Only need the Header loaded.
		/// </summary>
		/// <param name="algorithm">algorithm of hash.MD5 or SHA1</param>
		/// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
		/// <param name="verificationMethodTimeStamp">Int. Verify Time Stamp Automatic or Verify Time Stamp To Doc (just if TimeStamp is in header) </param>
		/// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
		public int VerifySignHash2(string algorithm, int flag, int verificationMethodTimeStamp)
		{
			return VerifySignHash(algorithm, flag, verificationMethodTimeStamp);
		}

		public int VerifySignHash3(string algorithm, int flag, int verificationMethodTimeStamp, string pathOCSPResponseSign, string pathOCSPResponseTS)
		{
			return VerifySignHash(algorithm, flag, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS);
		}

		public int VerifySignHash4(string algorithm, int flag, int verificationMethodTimeStamp, string pathOCSPResponseSign, string pathOCSPResponseTS, ref string stadistics)
		{
            return VerifySignHash(algorithm, flag, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistics);
		}
		
		/// <summary>
		/// Verifying Signature with Hash MD5. 
		/// Only need the Header loaded.
		/// </summary>
		/// <param name="algorithm">algorithm of hash.MD5 or SHA1</param>
		/// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
		/// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
		public int VerifySignHash(string algorithm, int flag)
		{
			return VerifySignHash(algorithm, flag, 2);
		}

		/// <summary>
		/// Verifying Signature with Hash MD5. 
		/// Only need the Header loaded.
		/// </summary>
		/// <param name="algorithm">algorithm of hash.MD5 or SHA1</param>
		/// <param name="verificationMethod">Rigorous, NoOCSP or NoCRL</param>
		/// <param name="verificationMethodTimeStamp">Int. Verify Time Stamp Automatic or Verify Time Stamp To Doc (just if TimeStamp is in header) </param>
		/// <return>int: 1=OK, -1=Fail, -2=Signature don't check, -3=Certitficate Fail, -101.. -111 = FAIL TimeStamp Validation</return>
		public int VerifySignHash(string algorithm, int flag, int verificationMethodTimeStamp)
		{
            return VerifySignHash(algorithm, flag, verificationMethodTimeStamp,string.Empty,string.Empty);
		}

		public int VerifySignHash(string algorithm, int flag, int verificationMethodTimeStamp , string pathOCSPResponseSign, string pathOCSPResponseTS)
		{
            string stadistics = string.Empty;
            return VerifySignHash(algorithm, flag, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistics);
		}

        public int VerifySignHash(string algorithm, int flag, int verificationMethodTimeStamp, string pathOCSPResponseSign, string pathOCSPResponseTS, ref string stadistics)
        {
            ClearStadisticsEvent(ref eventsVerifySign);
            stadistics = string.Empty;
            indexEventVerifySign = StartStadisticsEvent(ref eventsVerifySign, StadisticsEventType.Hash);

            WriteEventLog(GetResult(Literales._200043(algorithm, flag, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS)), MethodBase.GetCurrentMethod());

            informClient(VerifierStatus.CheckingArguments);

            // Check that byteData have data

            if (byteData == null)
            {
                resultEvent = GetResult(Literales._200001);
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return MyConstantsSign.NotValid_BadArguments_Input;
            }

            // Check that headerP7 have data

            if (headerP7 == null)
            {
                resultEvent = GetResult(Literales._200002);
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return MyConstantsSign.NotValid_BadArguments_Input;
            }

            // check Algorithm of hash

            if (algorithm != "SHA1" && algorithm != "MD5")
            {
                resultEvent = GetResult(Literales._200044(algorithm));
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return MyConstantsSign.NotValid_BadArguments_Input;
            }

            SignerImp signer = new SignerImp();
            // The loaded content must pass CheckHashLongitud for the chosen algorithm, because it
            // is used as a digest below.
            if (signer.CheckHashLongitud(byteData, algorithm) != MyConstantsSign.Valid)
            {
                resultEvent = GetResult(Literales._200045(byteData, byteData.Length, algorithm));
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return MyConstantsSign.NotValid_BadArguments_Input;
            }

            // flag takes the role of verificationMethod and must be 1 to 4, as checkFlags
            // requires.
            int retCode = auxVerify(certificateSigner, flag, verificationMethodTimeStamp, MyConstantsSign.PKCS7_SIGN, pathOCSPResponseSign, pathOCSPResponseTS);

            if (retCode != MyConstantsSign.Valid)
            {
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(GetResult(Literales._200003), MethodBase.GetCurrentMethod());
                return retCode;
            }

            try
            {
                informClient(VerifierStatus.VerifyingSignature);

                // In this path byteData holds a precomputed digest, not the document.
                // VerifySignature checks the signature against that digest directly, so nothing is
                // hashed here. The key passed to the constructor is replaced by SetKey.
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSAPKCS1SignatureDeformatter RSADeformatter = new RSAPKCS1SignatureDeformatter(RSA);

                RSADeformatter.SetHashAlgorithm(algorithm);
                RSADeformatter.SetKey(certificateSigner.PublicKey.Key);
                byte[] rgbSignatureData = new byte[certificateSigner.PublicKey.Key.KeySize / 8];

                // The signature value is taken as the last KeySize/8 bytes of the header; with a
                // 2048-bit key that is the final 256 bytes. This depends on the signature value
                // being the last element of the encoded header, and CheckTimeStampWithSignature
                // mode 1 cuts the same bytes.
                Buffer.BlockCopy(headerP7, headerP7.Length - rgbSignatureData.Length, rgbSignatureData, 0, rgbSignatureData.Length);

                if (RSADeformatter.VerifySignature(byteData, rgbSignatureData) == false)
                {
                    resultEvent = GetResult(Literales._200003);
                    EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                    stadistics = CreateXMLStatictics(eventsVerifySign);
                    WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                    return MyConstantsSign.NotValid_BadSign;
                }

            }
            catch (Exception e)
            {
                resultEvent = GetResult(Literales._200005(e.Message));
                EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
                stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
                return MyConstantsSign.NotValid_BadSign;
            }

            resultEvent = GetResult(Literales._200004);
            EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
            stadistics = CreateXMLStatictics(eventsVerifySign);
            WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
            informClient(VerifierStatus.FinalizedOK);

            return MyConstantsSign.Valid;
        }

		/// <summary>
		/// Check Time stamp with current time
		/// </summary>
		/// <param name="DateTimeStamp">Date of timeStamp</param>
		/// <param name="DateTimeRev">Date of Certificado Revocated</param>
		/// <returns>true=all OK; false=not valid</returns>
		internal bool CheckTimeWithTime(string DateTimeStamp, string DateTimeRev) {
			WriteEventLog(GetResult(Literales._200055), MethodBase.GetCurrentMethod());

			try {
				DateTime dTimeStamp = AuxFunctions.DateTimeFromString(DateTimeStamp);
				DateTime dRevocated = AuxFunctions.DateTimeFromString(DateTimeRev);

				if (dTimeStamp > dRevocated) {
					resultEvent = GetResult(Literales._200018(DateTimeStamp,DateTimeRev));
					AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
					WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
					return false;
				}

			} catch (Exception e) {
				resultEvent = GetResult(Literales._200019(DateTimeStamp, DateTimeRev, e.Message));
				AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
				WriteEventLog(resultEvent,MethodBase.GetCurrentMethod());
				return false;
			}

			WriteEventLog(GetResult(Literales._200056), MethodBase.GetCurrentMethod());
			return true;
		}

		/// <summary>
		/// check that certificate of TSA corresponds aor the right one with the signature
		/// </summary>
		/// <param name="verificationTimeStamp">VerificationTimeStamp</param>
		/// <return>true=OK; false=not compolian</return>
		private bool CheckTimeStampWithSignature(int verificationTimeStamp, int typeSignature)
		{
			byte[] hashData = null;
			string algorithm = string.Empty;

			//check if we can verify time stmp because it's PAdESEE or MRTD
			if (verificationTimeStamp == 0)
			{
				// Mode 0 returns true without matching the token to the signature. A loaded token
				// is still verified later in auxVerify.
				WriteEventLog(GetResult(Literales._200052(verificationTimeStamp)), MethodBase.GetCurrentMethod());
				return true; //to don't exit in verify
			}

			//check that exist Data to Verify
			switch (typeSignature)
			{
				// PKCS7 needs the header, the token and the content, because mode 1 hashes part of
				// the header and mode 2 hashes the content. XML needs only the signature value set
				// by GetSignedXmlFromFiles. Any other typeSignature returns false.
				case MyConstantsSign.PKCS7_SIGN:
					if (headerP7 == null)
					{
						resultEvent = GetResult(Literales._200009);
						AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
						WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
						return false;
					}

					if (TimeStamp == null)
					{
						resultEvent = GetResult(Literales._200010);
						AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
						WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
						return false;
					}

					if (byteData == null)
					{
						resultEvent = GetResult(Literales._200011);
						AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
						WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
						return false;
					}
					break;
				case MyConstantsSign.XMLDSIG_SIGN:
					if (xml_EncryptedDigest == null)
					{
						resultEvent = GetResult(Literales._200012);
						AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
						WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
						return false;
					}
					break;
				default:
					return false;
			}

			//start logic of method
			AuxFunctions auxFunctions = new AuxFunctions();
			try
			{
				// MD5/SHA256/384/512/SHA1
				byte[] hashMD5 = new byte[] {0x06,0x08,0x2a,0x86,0x48,0x86,0xf7,0x0d,0x02,0x05,0x05,0x00};
				byte[] hashSHA1 = new byte[] {0x06,0x05,0x2b,0x0e,0x03,0x02,0x1a,0x05,0x00};
				byte[] hashSHA256 = new byte[] {0x06,0x09,0x60,0x86,0x48,0x01,0x65,0x03,0x04,0x02,0x01,0x05,0x00};
				byte[] hashSHA384 = new byte[] {0x06,0x09,0x60,0x86,0x48,0x01,0x65,0x03,0x04,0x02,0x02,0x05,0x00};
				byte[] hashSHA512 = new byte[] {0x06,0x09,0x60,0x86,0x48,0x01,0x65,0x03,0x04,0x02,0x03,0x05,0x00};

				// The token and each pattern are compared as strings from FromBytesToString, and
				// Contains finds a pattern anywhere in the token. The patterns are tried in the
				// order written and the first hit decides. Reordering the chain can change the
				// chosen algorithm when a token contains more than one pattern. No hit returns
				// false.
				string token = auxFunctions.FromBytesToString(TimeStamp);
				if (token.Contains(auxFunctions.FromBytesToString(hashMD5)))
				{
					algorithm = "MD5";
				}
				else if (token.Contains(auxFunctions.FromBytesToString(hashSHA256)))
				{
					algorithm = "SHA256";
				}
				else if (token.Contains(auxFunctions.FromBytesToString(hashSHA384)))
				{
					algorithm = "SHA384";
				}
				else if (token.Contains(auxFunctions.FromBytesToString(hashSHA512)))
				{
					algorithm = "SHA512";
				}
				else if (token.Contains(auxFunctions.FromBytesToString(hashSHA1)))
				{
					algorithm = "SHA1";
				}
				else
				{
					return false;
				}

				if (typeSignature == MyConstantsSign.PKCS7_SIGN)
				{
					switch (verificationTimeStamp)
					{
						case 1: //VFL_VERIFY_TIMESTAMP_WITH_ENCRYPTEDDIGEST (CERTIFICATE OF SIGNER)
							// Mode 1 hashes the trailing KeySize/8 bytes of the header, the same
							// bytes VerifySignHash treats as the signature value. Mode 2 hashes
							// the whole content.
							byte[] signature = new byte[certificateSigner.PublicKey.Key.KeySize / 8];
							Buffer.BlockCopy(headerP7, headerP7.Length - signature.Length, signature, 0, signature.Length);
							hashData = auxFunctions.Hash(signature, algorithm);
							WriteEventLog(GetResult(Literales._200053(verificationTimeStamp)), MethodBase.GetCurrentMethod());
							break;

						case 2: //VFL_VERIFY_TIMESTAMP_WITH_DATA (DATA)
							hashData = auxFunctions.Hash(byteData, algorithm);
							WriteEventLog(GetResult(Literales._200054(verificationTimeStamp)), MethodBase.GetCurrentMethod());
							break;

						default:
							return false;
					}
				}
				// For XML, both modes hash xml_EncryptedDigest, so 1 and 2 give the same result
				// here.
				if (typeSignature == MyConstantsSign.XMLDSIG_SIGN)
				{
					switch (verificationTimeStamp)
					{
						case 1: //VFL_VERIFY_TIMESTAMP_WITH_ENCRYPTEDDIGEST (CERTIFICATE OF SIGNER)
							hashData = auxFunctions.Hash(xml_EncryptedDigest, algorithm);
							WriteEventLog(GetResult(Literales._200053(verificationTimeStamp)), MethodBase.GetCurrentMethod());
							break;

						case 2: //VFL_VERIFY_TIMESTAMP_WITH_DATA (DATA)
							hashData = auxFunctions.Hash(xml_EncryptedDigest, algorithm);
							WriteEventLog(GetResult(Literales._200054(verificationTimeStamp)), MethodBase.GetCurrentMethod());
							break;

						default:
							return false;
					}
				}

				// The computed hash is searched as a substring of the whole token, not at a fixed
				// position. For PKCS7 only, a miss leads to a second attempt that parses the
				// message imprint and compares bytes. XML signatures get no second attempt.
				bool CheckHash = token.Contains(auxFunctions.FromBytesToString(hashData));

				//se verifica de otra forma si es PAdESEE o MRTD
				if (typeSignature == MyConstantsSign.PKCS7_SIGN && !CheckHash)
				{
					if (verificationTimeStamp == 1) // PAdESEE
					{
						CheckHash = CheckTimeStampWithHashEncryptedDigest();
					}
					else if (verificationTimeStamp == 2) //MRTD
					{
						CheckHash = CheckTimeStampWithHashData();
					}
				}

				if (!CheckHash)
				{
					resultEvent = GetResult(Literales._200008(verificationTimeStamp));
					AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
					WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
					return false;
				}

			}
			catch (Exception e)
			{
				resultEvent = GetResult(Literales._200013(e.Message));
				AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
				WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
				return false;
			}

			resultEvent = GetResult(Literales._200014(verificationTimeStamp));
			AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
			WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
			return true;
		}

		/// <summary>
		/// check that certificate of TSA corresponds aor the right one with the signature
		/// </summary>
		/// <return>true=OK; false=not compolian</return>
		private bool CheckTimeStampWithHashEncryptedDigest()
		{
			bool ret = false;

			PKCS7 pkcs7Sign = null;
			TimeStampToken tst = null;
			AuxFunctions auxFunctions = null;

			try
			{
				auxFunctions = new AuxFunctions();

				pkcs7Sign = new PKCS7(headerP7);
				tst = new TimeStampToken(TimeStamp);

				// Only the first SignerInfo is used. The algorithm name comes from the token's
				// message imprint and is upper-cased, so "sha256" becomes "SHA256". Any exception,
				// including a missing SignerInfo, leaves ret false.
				byte[] hashData = auxFunctions.Hash(pkcs7Sign.SignerInfos[0].BinayEncryptedDigest, tst.MessageImprint.HashAlgorithm.ToUpper());
				ret = auxFunctions.IsEqualByteArray(tst.MessageImprint.BinaryHashedMessage, hashData);
			}
			catch
			{ }

			return ret;
		}

		/// <summary>
		/// check that certificate of TSA corresponds aor the right one with the signature
		/// </summary>
		/// <return>true=OK; false=not compolian</return>
		private bool CheckTimeStampWithHashData()
		{
			bool ret = false;

			TimeStampToken tst = null;
			AuxFunctions auxFunctions = null;

			try
			{
				auxFunctions = new AuxFunctions();

				tst = new TimeStampToken(TimeStamp);

				// Same comparison as above, but the content itself is hashed with the imprint's
				// algorithm; any exception gives false.
				byte[] hashData = auxFunctions.Hash(byteData, tst.MessageImprint.HashAlgorithm.ToUpper());
				ret = auxFunctions.IsEqualByteArray(tst.MessageImprint.BinaryHashedMessage, hashData);
			}
			catch
			{ }

			return ret;
		}

		/// <summary>
		/// Set TimeStamp function
		/// </summary>
		/// <param name="timeStamp">cadena containg the timeStamp in Base64 format</param>
		/// <return>return -1 if it's fail and 1 if it's well</return>
		private int auxSetTimeStamp(string timeStamp)
		{
			// Every timestamp field is reset before parsing, so a failed or blank call never
			// leaves an earlier timestamp in use.
			TimeStamp_B64 = null;
			TimeStamp = null;
			TimeStamp_Subject = string.Empty;
			TimeStamp_Time = string.Empty;
			VerificarTimeStamp = false;
			certificateTimeStamp = null;
			informClient(VerifierStatus.CheckingArguments);
			if (timeStamp == null || timeStamp == string.Empty || timeStamp.Trim().Length == 0)
			{
				WriteEventLog(GetResult(Literales._200010), MethodBase.GetCurrentMethod());
				return MyConstantsSign.NotValid_BadArguments_Input;
			}

			try
			{
				TimeStamp_B64 = Encoding.GetEncoding("iso-8859-1").GetBytes(timeStamp);
				TimeStamp = Convert.FromBase64String(timeStamp);
			}
			catch (Exception)
			{
				try
				{
					TimeStamp_B64 = Encoding.ASCII.GetBytes(timeStamp);
					TimeStamp = Convert.FromBase64String(timeStamp);
				}
				catch (Exception e)
				{
					WriteEventLog(GetResult(Literales._200030(e.Message)), MethodBase.GetCurrentMethod());
					return MyConstantsSign.NotValid_BadArguments_Input;
				}
			}

			try
			{
				WriteEventLog(GetResult(Literales._200031), MethodBase.GetCurrentMethod());
				// VerificarTimeStamp is set before extraction. The catch below clears it and the
				// buffers again, so it stays true only when the certificate and the time were both
				// read.
				VerificarTimeStamp = true;
				TimeStampImp tsImp = new TimeStampImp();
				certificateTimeStamp = tsImp.ExtractCertificateFromPkcs7(TimeStamp);
				TimeStamp_Subject = certificateTimeStamp.Subject;

				TimeStamp_Time = tsImp.ExtractDataFromPkcs7(TimeStamp, (int)DatosPKCS7.TimeData, null);

				WriteEventLog(GetResult(Literales._200032), MethodBase.GetCurrentMethod());
			}
			catch (Exception e)
			{
				// This repeats the reset from the top because TimeStamp, TimeStamp_B64 and
				// VerificarTimeStamp are already filled by the time extraction fails.
				WriteEventLog(GetResult(Literales._200033(e.Message)), MethodBase.GetCurrentMethod());
				informClient(VerifierStatus.CleaningBuffers);
				TimeStamp_B64 = null;
				TimeStamp = null;
				TimeStamp_Subject = string.Empty;
				TimeStamp_Time = string.Empty;
				VerificarTimeStamp = false;
				certificateTimeStamp = null;
				return MyConstantsSign.NotValid_BadArguments_Input;
			}
			informClient(VerifierStatus.FinalizedOK);
			return MyConstantsSign.Valid;
		}

		#endregion

		#region XMLDSign

		public int VerifyXMLDSign2(string PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp) {
			return VerifyXMLDSign(PathxmlFileSigned, verificationMethod, verificationMethodTimeStamp);
		}

		public int VerifyXMLDSign3(string xmlDSign, string xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign) 
		{ 
			return VerifyXMLDSign(xmlDSign, xmlFileInput, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign);
		}

		public int VerifyXMLDSign4(string PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign) { 
			return VerifyXMLDSign(PathxmlFileSigned, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign);
		}

		public int VerifyXMLDSign5(string PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, ref string stadistics)
		{
			return VerifyXMLDSign(PathxmlFileSigned,verificationMethod,verificationMethodTimeStamp,pathOCSPResponseSign,ref stadistics);
		}

		public int VerifyXMLDSign6(string xmlDSign, string xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, ref string stadistics)
		{
			return VerifyXMLDSign(xmlDSign, xmlFileInput, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, ref stadistics);
		}

		/// <summary>
		/// Verify a signature XMLDSig whitout certificate and with original document in binary file
		/// </summary>
		/// <param name="PathxmlFileSigned">path of xml file with signature</param>
		/// <param name="verificationMethod">method of verification</param>
		/// <param name="verificationMethodTimeStamp">Method OF Verificación TimeStamp</param>
		public int VerifyXMLDSign(string PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp)
		{
			return VerifyXMLDSign(PathxmlFileSigned, verificationMethod, verificationMethodTimeStamp, string.Empty);
		}

		public int VerifyXMLDSign(string PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign){
			string stadistics = string.Empty;
			return VerifyXMLDSign(PathxmlFileSigned,verificationMethod,verificationMethodTimeStamp,pathOCSPResponseSign,ref stadistics);
		}

		public int VerifyXMLDSign(string PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, ref string stadistics)
		{
            
            this.ClearStadisticsEvent(ref eventsVerifySign);
			stadistics = string.Empty;
            this.indexEventVerifySign = StartStadisticsEvent(ref eventsVerifySign, StadisticsEventType.Hash);
			
			WriteEventLog(GetResult(Literales._200057(PathxmlFileSigned,verificationMethod,verificationMethodTimeStamp,pathOCSPResponseSign)), MethodBase.GetCurrentMethod());
                      
			int ret = MyConstantsSign.Valid;
			SignedXml signedXml = new SignedXml();

            informClient(VerifierStatus.CheckingArguments);

			if (PathxmlFileSigned == null || PathxmlFileSigned.Trim() == string.Empty) {
				resultEvent = GetResult(Literales._200058);
				this.EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
				stadistics = CreateXMLStatictics(eventsVerifySign);
				WriteEventLog(resultEvent,MethodBase.GetCurrentMethod());
				return MyConstantsSign.NotValid_BadArguments_Input;
			}

			// Mode 2 is rejected for XML, so only 0 and 1 reach auxVerify through these entry
			// points.
			if (verificationMethodTimeStamp == 2) {
				resultEvent = GetResult(Literales._200059(verificationMethodTimeStamp));
				this.EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
				stadistics = CreateXMLStatictics(eventsVerifySign);
				WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
				return MyConstantsSign.NotValid_BadArguments_Input;
			}

			try {
				// The path goes in as the third argument; the empty xmlDSign and xmlFileInput
				// select the file-with-signature branch of GetSignedXmlFromFiles.
				ret = IVerifyXMLDSign(string.Empty, string.Empty, PathxmlFileSigned, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign);
			}catch(Exception e){
				resultEvent = GetResult(Literales._200005(e.Message));
				this.EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
				stadistics = CreateXMLStatictics(eventsVerifySign);
				WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
				return MyConstantsSign.NotValid_BadArguments_Input;
			}
			
			if (ret != MyConstantsSign.Valid) {
				resultEvent = GetResult(Literales._200003);
			}else {
				resultEvent = GetResult(Literales._200004);
			}
				
			this.EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
			stadistics = this.CreateXMLStatictics(this.eventsVerifySign);
			
			return ret;	
		}

		public int VerifyXMLDSign1(string xmlDSign, string xmlFileInput, int verificationMethod, int verificationMethodTimeStamp) { 
			return VerifyXMLDSign(xmlDSign, xmlFileInput, verificationMethod, verificationMethodTimeStamp) ;
		}

		/// <summary>
		/// Verify a signature XMLDSig whitout certificate in xmlDSign and with document signed in XmlFileInput
		/// </summary>
		/// <param name="xmlDSign">firma en formato xmlDSignature</param>
		/// <param name="xmlFileInput">fichero con archivo xml origen</param>
		/// <param name="verificationMethod">metodo de verificacion</param>
		/// <param name="verificationMethodTimeStamp">Method OF Verificación TimeStamp, the number of bytes for full verification (VFL_DONT_VERIFY_TIMESTAMP) is an error in this function</param>
		public int VerifyXMLDSign(string xmlDSign,string xmlFileInput, int verificationMethod, int verificationMethodTimeStamp)
		{
            return VerifyXMLDSign(xmlDSign, xmlFileInput, verificationMethod, verificationMethodTimeStamp, string.Empty);
		}

        public int VerifyXMLDSign(string xmlDSign, string xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign)
        {
			string stadistics = string.Empty;
			return VerifyXMLDSign(xmlDSign,xmlFileInput, verificationMethod, verificationMethodTimeStamp,pathOCSPResponseSign, ref stadistics);
        }

		public int VerifyXMLDSign(string xmlDSign,string xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign, ref string stadistics)
		{
            this.ClearStadisticsEvent(ref eventsVerifySign);
			stadistics = string.Empty;
			this.indexEventVerifySign = this.StartStadisticsEvent(ref eventsVerifySign, StadisticsEventType.Hash);

			WriteEventLog(GetResult(Literales._200060(verificationMethod,verificationMethodTimeStamp,pathOCSPResponseSign)), MethodBase.GetCurrentMethod());

			int ret = MyConstantsSign.Valid;

            informClient(VerifierStatus.CheckingArguments);

			if (xmlDSign == null || xmlDSign.Trim() == string.Empty) {
				resultEvent = GetResult(Literales._200061);
				this.EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
				stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
				return MyConstantsSign.NotValid_BadArguments_Input;
			}

			if (xmlFileInput == null || xmlFileInput.Trim() == string.Empty) {
				resultEvent = GetResult(Literales._200058);
				this.EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
				stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
				return MyConstantsSign.NotValid_BadArguments_Input;
			}

			// Same rule as the path-based entry point: mode 2 is refused for XML.
			if (verificationMethodTimeStamp == 2) {
				resultEvent = GetResult(Literales._200059(verificationMethodTimeStamp));
				this.EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
				stadistics = CreateXMLStatictics(eventsVerifySign);
                WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
				return MyConstantsSign.NotValid_BadArguments_Input;
			}

			        	    			
			try {
				ret = IVerifyXMLDSign(xmlDSign, xmlFileInput, string.Empty, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign);
            }catch(Exception e){
				resultEvent = GetResult(Literales._200005(e.Message));
				this.EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
				stadistics = CreateXMLStatictics(eventsVerifySign);
				WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
				return MyConstantsSign.NotValid_BadArguments_Input;
			}
			
			if (ret != MyConstantsSign.Valid) {
				resultEvent = GetResult(Literales._200003);
			}else {
				resultEvent = GetResult(Literales._200004);
			}
				
			this.EndStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);			
			stadistics = this.CreateXMLStatictics(this.eventsVerifySign);			
			return ret;		
		}

		/// <summary>
		/// Verify a signature XMLDSign
		/// </summary>
		/// <param name="xmlDSign">firma en formato xmlDSignature</param>
		/// <param name="xmlFileInput">fichero con archivo xml origen</param>
		/// <param name="PathxmlFileSigned">path of xml file with signature</param>
		/// <param name="verificationMethod">metodo de verificacion</param>
		/// <param name="verificationMethodTimeStamp">Method OF Verificación TimeStamp, the number of bytes for full verification (VFL_DONT_VERIFY_TIMESTAMP) is an error in this function</param>
		private int IVerifyXMLDSign(string xmlDSign,string xmlFileInput, string PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp)
		{
            return IVerifyXMLDSign(xmlDSign, xmlFileInput, PathxmlFileSigned, verificationMethod, verificationMethodTimeStamp, string.Empty);
		}

        private int IVerifyXMLDSign(string xmlDSign, string xmlFileInput, string PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, string pathOCSPResponseSign)
        {
			int ret = MyConstantsSign.Valid;

			informClient(VerifierStatus.CleaningBuffers);
			// These are cleared first, so a failed load leaves no subject or certificate from an
			// earlier XML.
			xml_Subject = string.Empty;
			certificateSignerXML=null;
			SignedXml signedXml = new SignedXml();
			signedXml = GetSignedXmlFromFiles(xmlDSign,xmlFileInput,PathxmlFileSigned);
			if (signedXml == null){
				resultEvent = GetResult(Literales._200062);
				AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);	
				WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
				return MyConstantsSign.NotValid_BadArguments_Input;
			}
						
			// auxVerify must come after GetSignedXmlFromFiles, because that call fills
			// certificateSignerXML and xml_EncryptedDigest. The certificate checked is the one
			// embedded in the signature.
			ret = auxVerify(certificateSignerXML, verificationMethod, verificationMethodTimeStamp, MyConstantsSign.XMLDSIG_SIGN, pathOCSPResponseSign, string.Empty);
			if (ret != MyConstantsSign.Valid) {
				return ret;
			}
			
			informClient(VerifierStatus.VerifyingSignature);
			ret = VerifyXMLDSignProcess(certificateSignerXML, signedXml);
            if (ret == MyConstantsSign.Valid)
            {
                informClient(VerifierStatus.FinalizedOK);
            }
			return ret;		
		}

		/// <summary>
		/// load an xmlDSig in a SignedXml
		/// </summary>
		/// <param name="xmlSig">firma en formato xmlDSignature</param>
		/// <param name="xmlFileOriginal">path del fichero origen firmado</param>
		/// <param name="xmlFileWithSignature">path del archivo si esta con firma</param>
		/// <return>un SignedXml</return>
		private SignedXml GetSignedXmlFromFiles(string xmlSig, string xmlFileOriginal, string xmlFileWithSignature)
		{
			// There are two modes. A signature string plus the original XML file (xmlSig and
			// xmlFileOriginal), or a single file that holds both (xmlFileWithSignature). If all
			// three are given, the second block runs last and its result replaces the first.
			SignedXml xmlSigned = null;
			XmlNodeList xmlNodeList = null;
			try {
				if (xmlSig.Trim() != String.Empty && xmlSig != null) {
					// first load signature
					XmlDocument xmlDoc = new XmlDocument();
					// Whitespace is part of what the references digest, so dropping it would
					// change the canonical output and make valid signatures fail.
					xmlDoc.PreserveWhitespace = true;
					// With no resolver, external DTDs and entities are not fetched while the
					// signature is parsed.
					xmlDoc.XmlResolver = null;
					xmlDoc.LoadXml(xmlSig);

					xmlNodeList = xmlDoc.GetElementsByTagName("Signature");

					if (xmlFileOriginal.Trim() != String.Empty && xmlFileOriginal != null) {
						XmlDocument doc1 = new XmlDocument();
						doc1.PreserveWhitespace = true;

						// second load doc original xml without verificaction of data type
						XmlTextReader xtr = new XmlTextReader(xmlFileOriginal);
						// The same resolver rule applies to the original document read from disk.
						xtr.XmlResolver = null;
						try {
							doc1.Load(xtr);
							xtr.Close();
						} catch (System.Exception inst) {
							WriteEventLog(GetResult(Literales._200063(inst.Message)), MethodBase.GetCurrentMethod());
							xtr.Close();
							return null;
						}
						// If the signature contains an element named like the root of the original
						// document, or holds a Transforms node, the original document is given to
						// SignedXml so that its references resolve against it. Otherwise the
						// signature is loaded on its own.
						if (xmlDoc.GetElementsByTagName(doc1.DocumentElement.Name).Count !=0) { //no generated xmldsig --> find Root name in Signature
							xmlSigned = new SignedXml(doc1);
							// Only the first Signature element is used. With none, LoadXml
							// receives null and throws, and the outer catch returns null.
							xmlSigned.Signature.LoadXml((XmlElement)xmlNodeList[0]);
							WriteEventLog(GetResult(Literales._200064), MethodBase.GetCurrentMethod());
						}
						else if (xmlDoc.GetElementsByTagName("Transforms").Count !=0) { //Remote Signature and generated with TorroMex and detached --> Find node Transforms
							xmlSigned = new SignedXml(doc1);
							xmlSigned.Signature.LoadXml((XmlElement)xmlNodeList[0]);
							WriteEventLog(GetResult(Literales._200065), MethodBase.GetCurrentMethod());
						}
						else { // no reference to input file --> Remote Signature
							xmlSigned = new SignedXml();
							xmlSigned.Signature.LoadXml((XmlElement)xmlNodeList[0]);
							WriteEventLog(GetResult(Literales._200066), MethodBase.GetCurrentMethod());
						}
					}
					else { // only load xmldsig
						// A signature string without the original file is not supported and
						// returns null.
						WriteEventLog(GetResult(Literales._200067), MethodBase.GetCurrentMethod());
						return null;
					}
				}

				if (xmlFileWithSignature.Trim() != String.Empty && xmlFileWithSignature != null) {
					XmlDocument doc2 = new XmlDocument();
					doc2.PreserveWhitespace = true;
					XmlTextReader xtr = new XmlTextReader(xmlFileWithSignature);
					xtr.XmlResolver = null;
					try
					{
						// verity filre is a xml doc without any type of data
						doc2.Load(xtr);
						xtr.Close();
					}
					catch (Exception e)
					{
						WriteEventLog(GetResult(Literales._200068(e.Message)), MethodBase.GetCurrentMethod());
						xtr.Close();
						return null;
					}

					xmlNodeList = doc2.GetElementsByTagName("Signature");

					// A Transforms node under a root other than Signature means the signature is
					// embedded in the document. A root that is itself Signature with an Object
					// child means the data is inside the signature. Anything else is loaded
					// without a document.
					if (doc2.GetElementsByTagName("Transforms").Count != 0  && doc2.DocumentElement.Name != "Signature") { //file signed with detached -> search Transforms node
						xmlSigned = new SignedXml(doc2);
						xmlSigned.Signature.LoadXml((XmlElement)xmlNodeList[0]);
						WriteEventLog(GetResult(Literales._200064), MethodBase.GetCurrentMethod());
					}
					else if (doc2.GetElementsByTagName("Object").Count != 0 && doc2.DocumentElement.Name == "Signature") { // attached TorroMex --> search xades node
						xmlSigned = new SignedXml(doc2);
						xmlSigned.Signature.LoadXml((XmlElement)xmlNodeList[0]);
						WriteEventLog(GetResult(Literales._200065), MethodBase.GetCurrentMethod());
					}
					else { // remote file attached
						xmlSigned = new SignedXml();
						xmlSigned.Signature.LoadXml((XmlElement)xmlNodeList[0]);
						WriteEventLog(GetResult(Literales._200066), MethodBase.GetCurrentMethod());
					}
				}
			} catch (Exception e) {
                WriteEventLog(GetResult(Literales._200069(e.Message)), MethodBase.GetCurrentMethod());
				return null;
			}

			try
			{ 
				//keyinfo extract public key
				//give values to X509Certificate and value of signature
				xmlNodeList = xmlSigned.GetXml().GetElementsByTagName("X509Certificate");
				certificateSignerXML = new X509Certificate2(Convert.FromBase64String(xmlNodeList.Item(0).InnerText));
				xml_Subject = certificateSignerXML.Subject;
				xmlNodeList = xmlSigned.GetXml().GetElementsByTagName("SignatureValue");
				// xml_EncryptedDigest is the input that CheckTimeStampWithSignature hashes for XML
				// timestamps.
				xml_EncryptedDigest = Convert.FromBase64String(xmlNodeList.Item(0).InnerText);
				WriteEventLog(GetResult(Literales._200070), MethodBase.GetCurrentMethod());
			} catch (Exception e) {
                WriteEventLog(GetResult(Literales._200071(e.Message)), MethodBase.GetCurrentMethod());
				return null;
			}
						
			return xmlSigned;
		}

		#endregion

		#region AUXILIAR FUNCTIONS

		/// <summary>
		/// check that message is valid
		/// </summary>
		/// <param name="certToVerify">Certificado a verificar</param>
		/// <param name="verificationMethod">flag to verify method</param>
		/// <param name="verificationMethodTimeStamp">Method OF Verificación TimeStamp</param>
		/// <param name="typeOfSignature">type of signature</param>
		/// <returns>1 if everithing is ok or other value if error was occured</returns>
		private int auxVerify(X509Certificate2 certToVerify, int verificationMethod, int verificationMethodTimeStamp, int typeOfSignature) 
		{
			return auxVerify(certToVerify, verificationMethod, verificationMethodTimeStamp, typeOfSignature, string.Empty, string.Empty);
		}

		/// <summary>
		/// The steps run in a fixed order: flags, an earlier SetTimeStamp failure, the
		/// timestamp-to-signature match, the trusted time, the certificate, and then the timestamp
		/// token itself. The first failing step decides the return code. A failed GetRealTime is
		/// reported as NotValid_BadArguments_Input, not with its own code.
		/// </summary>
		private int auxVerify(X509Certificate2 certToVerify, int verificationMethod, int verificationMethodTimeStamp, int typeOfSignature, string pathOCSPResponseSign, string pathOCSPResponseTS)
		{
			WriteEventLog(GetResult(Literales._200047), MethodBase.GetCurrentMethod());

			int ret = MyConstantsSign.Valid;

			informClient(VerifierStatus.CheckingArguments);
			ret = checkFlags(verificationMethod, verificationMethodTimeStamp);
			if (ret != MyConstantsSign.Valid)
			{
				return ret;
			}

			// After a failed SetTimeStamp, every later verification returns NotValid_TimeStamp
			// until some SetTimeStamp call succeeds. A blank string also counts as a failed call.
			if (FalloEnSetTimeStamp)
			{
				return MyConstantsSign.NotValid_TimeStamp;
			}

			if (VerificarTimeStamp)
			{
				WriteEventLog(GetResult(Literales._200048), MethodBase.GetCurrentMethod());
				// The timestamp is matched against the signature before GetRealTime and the
				// certificate checks run, so a token over other data is rejected first.
				if (!CheckTimeStampWithSignature(verificationMethodTimeStamp, typeOfSignature))
				{
					return MyConstantsSign.NotValid_TimeStamp;
				}
			}

			// contact TSA to take the time
			DateTime nowTrusted = new DateTime();

			if ((verificationMethod == 2) || (verificationMethod == 1))
			{
				informClient(VerifierStatus.GettingTimeFromTSA);
				SignerImp timestamp = new SignerImp();
				timestamp.SetLDAPConf(xmlLDAPConfig);
				ret = timestamp.GetRealTime(ref nowTrusted, verificationMethod);
				CopyStadisticsEvent(timestamp.eventsCreateSign, ref eventsVerifySign);
				if (ret != MyConstantsSign.Valid)
                {
					return MyConstantsSign.NotValid_BadArguments_Input;
				}
			}

			WriteEventLog(GetResult(Literales._200049), MethodBase.GetCurrentMethod());
			//the Second: check certificate if CRL or OCSP
			//if we verify fisrt time stamp by now call checkCertificate with time stemp

			ret = checkCertificateForVerification(verificationMethod, certToVerify, nowTrusted, pathOCSPResponseSign);

			if (ret != MyConstantsSign.Valid)
			{
				return ret;
			}

			if (VerificarTimeStamp)
			{
				informClient(VerifierStatus.VerifyingTimeStamp);
				WriteEventLog(GetResult(Literales._200050), MethodBase.GetCurrentMethod());
				TimeStampImp timeStampImp = new TimeStampImp();
				timeStampImp.SetLDAPConf(xmlLDAPConfig);
				// TimeStamp_B64 holds the Base64 text as iso-8859-1 bytes, and decoding with the
				// same encoding gives back the string passed to SetTimeStamp.
				ret = timeStampImp.VerifyTimeStamp(Encoding.GetEncoding("iso-8859-1").GetString(TimeStamp_B64), verificationMethod, pathOCSPResponseTS);
				CopyStadisticsEvent(timeStampImp.eventsVerifyTimeStamp, ref eventsVerifySign);
				if (ret != MyConstantsSign.Valid)
				{
					return ret;
				}
			}

			WriteEventLog(GetResult(Literales._200051), MethodBase.GetCurrentMethod());

			return MyConstantsSign.Valid;
		}

		#endregion

		#region PRIVATE FUNCTIONS

		/// <summary>
		/// Check flags
		/// </summary>
		/// <param name="verificationMethod">verificationMethod</param>
		/// <param name="verificationMethodTimeStamp">verificationMethodTimeStamp</param>
		/// <returns>MyConstantsSign.Valid if everythink is right, and another value if there is a mistake in flags</returns>
		private int checkFlags(int verificationMethod, int verificationMethodTimeStamp)
		{
			switch (verificationMethod)
			{
				case 1:
				case 2:
				case 3:
				case 4:
					break;
				default:
					resultEvent = GetResult(Literales._200006(verificationMethod));
					AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
					WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
					return MyConstantsSign.NotValid_BadArguments_Input;
			}

			switch (verificationMethodTimeStamp)
			{
				case 0:
				case 1:
				case 2:
					WriteEventLog(GetResult(Literales._200046), MethodBase.GetCurrentMethod());
					return MyConstantsSign.Valid;

				default:
					resultEvent = GetResult(Literales._200007(verificationMethodTimeStamp));
					AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
					WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
					return MyConstantsSign.NotValid_BadArguments_Input;
			}
		}
    
		/// <summary>
		/// Verification process of XMLDSig
		/// </summary>
		private int VerifyXMLDSignProcess(X509Certificate2 cert,SignedXml xmlSigned) {
			try
			{
			    //verify signature. RFC 3275 § 6
				bool puede = xmlSigned.CheckSignature(cert, /*VerifySignatureOnly=*/ true);
				if (puede) {
					WriteEventLog(GetResult(Literales._200004), MethodBase.GetCurrentMethod());
					return MyConstantsSign.Valid;
				}
			}catch(Exception e){
				resultEvent = GetResult(Literales._200005(e.Message));
				AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
				WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
				return MyConstantsSign.NotValid_BadArguments_Input;
			}

			WriteEventLog(GetResult(Literales._200003), MethodBase.GetCurrentMethod());
			return MyConstantsSign.NotValid_BadSign;
		}

		/// <summary>
		/// Check if certificate is valid or not using OCSP or CRL
		/// </summary>
		/// <param name="verificationMethod">flage to check certificate with: CP_CHECK_READONLY, CP_CHECK_IN_OCSP, CP_CHECK_IN_CRLS.</param>
		/// <param name="certToBeVerify">cerificate of signer</param>
		/// <param name="nowTrusted">date when check</param>
		/// <return>1 if everything it's OK and an error code in other way</return>
		internal int checkCertificateForVerification(int verificationMethod, X509Certificate2 certToBeVerify, DateTime nowTrusted) {
			return checkCertificateForVerification(verificationMethod, certToBeVerify, nowTrusted, string.Empty);
		}

		internal int checkCertificateForVerification(int verificationMethod, X509Certificate2 certToBeVerify, DateTime nowTrusted, string pathOCSPResponse) {
			
			int ret = MyConstantsSign.Valid;

			//check validity
			switch (verificationMethod){
				case 1:
				case 2:

					informClient(VerifierStatus.VerifyingCertificate);

					SignerImp signerImp = new SignerImp();

					bool devolver = signerImp.isValid(certToBeVerify, nowTrusted);

					CopyStadisticsEvent(signerImp.eventsCreateSign, ref eventsVerifySign);
					// If the certificate is not valid at the trusted current time, a loaded
					// timestamp gives a second try at TimeStamp_Time. A certificate that has since
					// expired still passes if it was valid at the stamped time. Without a
					// timestamp the failure is final.
					if (!devolver) { //no ok validate with time timeStamp
						if (VerificarTimeStamp) {						
							//check validate time
							if (!signerImp.isValid(certToBeVerify, AuxFunctions.DateTimeFromString(TimeStamp_Time))) {
								return MyConstantsSign.NotValid_Certificate;
							}
						}
						else {
							return MyConstantsSign.NotValid_Certificate;
						}
					}
					break;
				default:
					break;
			}

			//check if revoquation
			switch (verificationMethod) {
				case 1:
				case 3:
					informClient(VerifierStatus.VerifyingCRL);
					TimeStampImp timeStampImp = new TimeStampImp();
					ret = timeStampImp.isRevoqued(certToBeVerify, xmlLDAPConfig, pathOCSPResponse);

                    CopyStadisticsEvent(timeStampImp.eventsVerifyRevocationCertificate, ref eventsVerifySign);

					if (ret != MyConstantsSign.Valid) {
						// With a timestamp loaded, a -106 result from isRevoqued gets a second
						// check against the revocation time. The certificate is accepted when
						// TimeStamp_Time is not later than timeStampImp.RevocationTime, and the
						// switch then falls through to Valid. Any other code, or no timestamp,
						// fails.
						if (VerificarTimeStamp && ret == -106) {
							try {
								if (!CheckTimeWithTime(TimeStamp_Time, timeStampImp.RevocationTime)) {
									// Failures from the revocation check are returned shifted by
									// 100, so -106 reaches the caller as -6. All three failure
									// exits in this switch apply the same shift.
									return 100 + ret;
								}

							} catch (Exception e) {
								resultEvent = GetResult(Literales._200016(verificationMethod, e.Message));
								AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
								WriteEventLog(resultEvent,MethodBase.GetCurrentMethod());
								return 100 + ret;
							}
						}
						else {
							resultEvent = GetResult(Literales._200017(verificationMethod));
							AddResultStadisticsEvent(ref eventsVerifySign, indexEventVerifySign, resultEvent);
							WriteEventLog(resultEvent, MethodBase.GetCurrentMethod());
							return 100 + ret;
						}
					}
					break;
				default:
					break;
			}
			return MyConstantsSign.Valid;
		}
		#endregion

	}
}
