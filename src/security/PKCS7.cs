using System.Collections.Generic;
using System.Security.Cryptography.Pkcs;

namespace com.renterix.security
{
    /// <summary>
    /// A decoded PKCS#7 SignedData and its signers' signature values.
    /// </summary>
    public class PKCS7
    {
        public List<PKCS7SignerInfo> SignerInfos = new List<PKCS7SignerInfo>();

        public PKCS7(byte[] der)
        {
            SignedCms signedCms = new SignedCms();
            signedCms.Decode(der);
            foreach (SignerInfo signer in signedCms.SignerInfos)
            {
                SignerInfos.Add(new PKCS7SignerInfo(signer.GetSignature()));
            }
        }
    }

    public class PKCS7SignerInfo
    {
        /// <summary>
        /// The signer's signature value.
        /// </summary>
        public byte[] BinayEncryptedDigest;

        public PKCS7SignerInfo(byte[] signature)
        {
            BinayEncryptedDigest = signature;
        }
    }
}
