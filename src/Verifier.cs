/*
 * Exposes verification calls to COM clients as a thin facade over one VerifierImp, which every
 * method calls with its arguments unchanged. The only state held here is the callback delegate,
 * which is copied into the Imp whenever it is set. Every call goes to the same VerifierImp
 * instance, so anything a Set or VerifyInit call leaves in that object is seen only by later calls
 * on this same Verifier. The numbered methods repeat the overload sets under distinct names.
 */
using System;
using System.Runtime.InteropServices;

namespace com.renterix
{
 /// <summary>
 /// ClassInterfaceType.None means COM reaches this class only through IVerifier, so a public method
 /// added here is not callable from COM until it is also declared on that interface; the Guid must
 /// stay fixed for registered clients.
 /// </summary>
 [ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("e47426a5-5a40-11dc-93e3-00037af116c5")]
 public class Verifier : IVerifier
	{
		/// <summary>
		/// Created once per Verifier and never replaced, so all calls on one COM object share it.
		/// </summary>
		private VerifierImp verifier = new VerifierImp();
		/// <summary>
		/// Kept beside the Imp's copy, so the getter can return it without reading back from
		/// VerifierImp.
		/// </summary>
		private OnVerifying verifyingDelegate = null;

		public OnVerifying VerifyingDelegate
		{
			get { return verifyingDelegate; }
			// Stores the value locally, then passes the same value, null included, to
			// VerifierImp.VerifierDelegate; because the Imp field is private, this setter is the
			// only place the Imp's delegate is set from this class.
			set
			{
				verifyingDelegate = value;
				verifier.VerifierDelegate = value;
			}
		}

		/// <summary>
		/// Extract and the Get methods below compute nothing; each returns VerifierImp's string
		/// unchanged, null included.
		/// </summary>
		public String Extract() 
		{
			return verifier.Extract();
		}

		public String GetSubject() 
		{
			return verifier.GetSubject();
		}

		public String GetSubjectTimeStamp() 
		{
			return verifier.GetSubjectTimeStamp();
		}

		public String GetTime() 
		{
			return verifier.GetTime();
		}

		public void SetContent(String content) 
		{
			verifier.SetContent(content);
		}

		/// <summary>
		/// Forwards to a different Imp method than SetContent; neither checks its argument here.
		/// </summary>
		public void SetContentPath(String contentPath) 
		{
			verifier.SetContentPath(contentPath);
		}

		public void SetHeader(String header) 
		{
			verifier.SetHeader(header);
		}

		public void SetLDAPConf(String conf) 
		{
			verifier.SetLDAPConf(conf);
		}

		public void SetTimeStamp(String timeStamp) 
		{
			verifier.SetTimeStamp(timeStamp);
		}

		/// <summary>
		/// Unlike the void SetTimeStamp, this variant returns the int that
		/// VerifierImp.SetTimeStamp1 gives.
		/// </summary>
		public int SetTimeStamp1(String timeStamp) 
		{
			return verifier.SetTimeStamp1(timeStamp);
		}

		public int Verify(int verificationMethod) 
		{
			return verifier.Verify(verificationMethod);
		}

		public int Verify(int verificationMethod, int verificationMethodTimeStamp) 
		{
			return verifier.Verify(verificationMethod, verificationMethodTimeStamp);
		}

		/// <summary>
		/// Supplies a local empty string for the Imp's ref parameter, so any statistics the Imp
		/// writes there are dropped; callers who want them use the overload below.
		/// </summary>
		public int Verify(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS) 
		{
			String strOut = String.Empty;
			return verifier.Verify(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref strOut);
		}

		/// <summary>
		/// Passes the caller's variable by ref straight through, so whatever VerifierImp writes
		/// into stadistics is what the caller sees afterwards.
		/// </summary>
		public int Verify(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics) 
		{
			return verifier.Verify(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistics);
		}

		public int VerifyFinal(int verificationMethod) 
		{
			return verifier.VerifyFinal(verificationMethod);
		}

		public int VerifyFinal(int verificationMethod, int verificationMethodTimeStamp) 
		{
			return verifier.VerifyFinal(verificationMethod, verificationMethodTimeStamp);
		}

		/// <summary>
		/// Unlike the matching Verify overload, this one adds no placeholder string and calls the
		/// Imp's four-argument VerifyFinal directly.
		/// </summary>
		public int VerifyFinal(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS) 
		{
			return verifier.VerifyFinal(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS);
		}

		public int VerifyFinal(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics) 
		{
			return verifier.VerifyFinal(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistics);
		}

		/// <summary>
		/// VerifyInit, VerifyUpdate and VerifyFinal keep no state in this wrapper, so any order
		/// they need is enforced, if at all, by VerifierImp.
		/// </summary>
		public int VerifyInit() 
		{
			return verifier.VerifyInit();
		}

		public int VerifyUpdate(String content) 
		{
			return verifier.VerifyUpdate(content);
		}

		public int VerifySignHash(String algorithm, int flag) 
		{
			return verifier.VerifySignHash(algorithm, flag);
		}

		public int VerifySignHash(String algorithm, int flag, int verificationMethodTimeStamp) 
		{
			return verifier.VerifySignHash(algorithm, flag, verificationMethodTimeStamp);
		}

		public int VerifySignHash(String algorithm, int flag, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS) 
		{
			return verifier.VerifySignHash(algorithm, flag, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS);
		}

		public int VerifySignHash(String algorithm, int flag, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics) 
		{
			return verifier.VerifySignHash(algorithm, flag, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistics);
		}

		/// <summary>
		/// There are two parameter shapes: xmlDSign with xmlFileInput, or a single
		/// PathxmlFileSigned. C# tells the string, string, int, int form from the string, int, int
		/// form by argument count alone.
		/// </summary>
		public int VerifyXMLDSign(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp) 
		{
			return verifier.VerifyXMLDSign(xmlDSign,xmlFileInput, verificationMethod, verificationMethodTimeStamp);
		}

		public int VerifyXMLDSign(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp)
		{
			return verifier.VerifyXMLDSign(PathxmlFileSigned, verificationMethod, verificationMethodTimeStamp);
		}

		public int VerifyXMLDSign(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign) 
		{
			return verifier.VerifyXMLDSign(xmlDSign, xmlFileInput, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign);
		}

		public int VerifyXMLDSign(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign) 
		{
			return verifier.VerifyXMLDSign(PathxmlFileSigned, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign);
		}

		public int VerifyXMLDSign(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, ref String stadistics) 
		{
			return verifier.VerifyXMLDSign(PathxmlFileSigned, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, ref stadistics);
		}

		public int VerifyXMLDSign(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, ref String stadistics) 
		{
			return verifier.VerifyXMLDSign(xmlDSign, xmlFileInput, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, ref stadistics);
		}

		public String GetSubjectXML()
		{
			return verifier.GetSubjectXML();
		}

		/// <summary>
		/// Verify1 to Verify4 match the four Verify overloads by parameter list, one distinct name
		/// each, so a COM client that cannot choose an overload by signature can still reach every
		/// form; they call the Imp's numbered methods, not its overloads.
		/// </summary>
		public int Verify1(int verificationMethod)
		{
			return verifier.Verify1(verificationMethod);
		}

		public int Verify2(int verificationMethod, int verificationMethodTimeStamp)
		{
			return verifier.Verify2(verificationMethod, verificationMethodTimeStamp);
		}

		/// <summary>
		/// Forwards straight to VerifierImp.Verify3, without the local placeholder string that the
		/// four-argument Verify overload supplies.
		/// </summary>
		public int Verify3(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS)
		{
			return verifier.Verify3(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS);
		}

        public int Verify4(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics)
		{
			return verifier.Verify4(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistics);
		}

        /// <summary>
        /// VerifyFinal1 to VerifyFinal4 mirror the VerifyFinal overloads in the same order, with
        /// one parameter group added per step.
        /// </summary>
        public int VerifyFinal1(int verificationMethod)
		{
			return verifier.VerifyFinal1(verificationMethod);
		}

        public int VerifyFinal2(int verificationMethod, int verificationMethodTimeStamp)
		{
			return verifier.VerifyFinal2(verificationMethod, verificationMethodTimeStamp);
		}

        public int VerifyFinal3(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS)
		{
			return verifier.VerifyFinal3(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS);
		}

        public int VerifyFinal4(int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics)
		{
			return verifier.VerifyFinal4(verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistics);
		}

        /// <summary>
        /// VerifySignHash1 to VerifySignHash4 follow the same pattern: 1 takes algorithm and flag,
        /// 2 adds verificationMethodTimeStamp, 3 adds both OCSP paths, and 4 adds the ref
        /// stadistics.
        /// </summary>
        public int VerifySignHash1(String algorithm, int flag)
		{
			return verifier.VerifySignHash1(algorithm, flag);
		}

        public int VerifySignHash2(String algorithm, int flag, int verificationMethodTimeStamp)
		{
			return verifier.VerifySignHash2(algorithm, flag, verificationMethodTimeStamp);
		}

        public int VerifySignHash3(String algorithm, int flag, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS)
		{
			return verifier.VerifySignHash3(algorithm, flag, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS);
		}

        public int VerifySignHash4(String algorithm, int flag, int verificationMethodTimeStamp, String pathOCSPResponseSign, String pathOCSPResponseTS, ref String stadistics)
		{
			return verifier.VerifySignHash4(algorithm, flag, verificationMethodTimeStamp, pathOCSPResponseSign, pathOCSPResponseTS, ref stadistics);
		}

        /// <summary>
        /// The numbering follows the order of the VerifyXMLDSign overloads above: 1 is xmlDSign
        /// plus xmlFileInput, 2 is a PathxmlFileSigned, 3 and 4 are those two shapes with one OCSP
        /// path, 5 is the path form with stadistics, and 6 is the xmlDSign form with stadistics.
        /// </summary>
        public int VerifyXMLDSign1(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp)
		{
			return verifier.VerifyXMLDSign1(xmlDSign, xmlFileInput, verificationMethod, verificationMethodTimeStamp);
		}

        public int VerifyXMLDSign2(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp)
		{
			return verifier.VerifyXMLDSign2(PathxmlFileSigned, verificationMethod, verificationMethodTimeStamp);
		}

        public int VerifyXMLDSign3(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign)
		{
			return verifier.VerifyXMLDSign3(xmlDSign, xmlFileInput, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign);
		}

        public int VerifyXMLDSign4(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign)
		{
			return verifier.VerifyXMLDSign4(PathxmlFileSigned, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign);
		}

        public int VerifyXMLDSign5(String PathxmlFileSigned, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, ref String stadistics)
		{
			return verifier.VerifyXMLDSign5(PathxmlFileSigned, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, ref stadistics);
		}

        /// <summary>
        /// Like the ref overloads above, this passes the caller's string by ref, so anything
        /// VerifierImp writes into it reaches the caller.
        /// </summary>
        public int VerifyXMLDSign6(String xmlDSign, String xmlFileInput, int verificationMethod, int verificationMethodTimeStamp, String pathOCSPResponseSign, ref String stadistics)
		{
			return verifier.VerifyXMLDSign6(xmlDSign, xmlFileInput, verificationMethod, verificationMethodTimeStamp, pathOCSPResponseSign, ref stadistics);
		}

		

	}
}
