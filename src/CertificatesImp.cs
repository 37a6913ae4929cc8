/*
 * Counts, lists and inspects X509 certificates from Windows certificate stores chosen by name, and
 * finds single certificates by subject text or by issuer and serial number. Most paths go through
 * getCertificates, which opens the named store read-only, reads its certificates, closes it and
 * filters them by subject text and a private-key mode. Callers then pick an indexed entry or wrap
 * a match in ExtX509Certificate2 to read more details. Each step is logged through WriteEventLog,
 * and failed lookups return 0, null or an empty string instead of throwing.
 */
using com.renterix.security;
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace com.renterix
{
    public class CertificatesImp : BaseImp, ICertificates
    {
        #region ICertificates:  Métodos de descubrimiento y acceso

        /// <summary>
        /// Numbered overloads like this one forward to the matching unnumbered method, filling
        /// store "my" and private-key mode 1 when they are not given.
        /// </summary>
        public int GetNumCertificates1(string filter)
        {
            return this.GetNumCertificates(filter, "my");
        }

        public int GetNumCertificates2(string filter, string store)
        {
            return this.GetNumCertificates(filter, store, 1);
        }

        public int GetNumCertificates3(string filter, string store, int filterHasPrivateKey)
        {
            return this.GetNumCertificates(filter, store, filterHasPrivateKey);
        }

        public int GetNumCertificates(string filter)
        {
            return this.GetNumCertificates(filter, "my");
        }

        public int GetNumCertificates(string filter, string store)
        {
            return this.GetNumCertificates(filter, store, 1);
        }

        /// <summary>
        /// Counts certificates in store whose subject contains filter under private-key mode
        /// filterHasPrivateKey: 0 ignores keys, 1 keeps those with a private key, 2 asks for those
        /// without one. A null collection from getCertificates counts as 0; it comes from an
        /// unknown or unopenable store or one with no certificates. With mode 1 the count matches
        /// the positions that GetCertificate and GetCertificateXMLFormat accept, because they also
        /// filter with mode 1.
        /// </summary>
        public int GetNumCertificates(string filter, string store, int filterHasPrivateKey)
        {
            this.WriteEventLog(GetResult(Mensajes.Literales._600012(store, filter, filterHasPrivateKey)), MethodBase.GetCurrentMethod());

            int numCerts = 0;

            X509Certificate2Collection certificados = this.getCertificates(filter, store, filterHasPrivateKey);

            if (certificados != null)
            {
                numCerts = certificados.Count;
            }
            if (numCerts == 0)
            {
                this.WriteEventLog(GetResult(Mensajes.Literales._600013(store, filter, filterHasPrivateKey)), MethodBase.GetCurrentMethod());
            }
            else
            {
                this.WriteEventLog(GetResult(Mensajes.Literales._600014(store, filter, filterHasPrivateKey, numCerts)), MethodBase.GetCurrentMethod());
            }

            return numCerts;
        }

        /// <summary>
        /// GetCertificate1 to GetCertificate4 forward to GetCertificate (subject only) or
        /// GetCertificateXMLFormat (full details), using store "my" when none is passed.
        /// </summary>
        public string GetCertificate1(string filter, int index)
        {
            return GetCertificate(filter, index, "my");
        }

        public string GetCertificate2(string filter, int index, string store)
        {
            return GetCertificate(filter, index, store);
        }

        public string GetCertificate3(string filter, int index)
        {
            return GetCertificateXMLFormat(filter, index, "my");
        }

        public string GetCertificate4(string filter, int index, string store)
        {
            return GetCertificateXMLFormat(filter, index, store);
        }

        public string GetCertificate(string filter, int index)
        {
            return this.GetCertificate(filter, index, "my");
        }

        /// <summary>
        /// Serializes details of the certificate at zero-based position index among the mode-1
        /// matches, using SerializeObject on a Certificate object. For example, with three matches,
        /// index 2 gives the third and index 3 logs and returns an empty string. The result is also
        /// empty when reading or serializing the chosen certificate throws.
        /// </summary>
        public string GetCertificateXMLFormat(string filter, int index, string store)
        {
            this.WriteEventLog(GetResult(Mensajes.Literales._600015(store, filter, index)), MethodBase.GetCurrentMethod());

            string certificadoSerializado = string.Empty;

            X509Certificate2Collection certificados = this.getCertificates(filter, store);

            // Only the upper bound is checked. A negative index gets past this test, never equals
            // the loop counter, and leaves the initial empty string.
            if (certificados == null || index >= certificados.Count)
            {
                this.WriteEventLog(GetResult(Mensajes.Literales._600016(index)), MethodBase.GetCurrentMethod());
                return string.Empty;
            }

            int i = 0;

            foreach (var certificado in certificados)
            {
                if (i == index)
                {
                    try
                    {
                        Certificate certificadoList = new Certificate();

                        com.renterix.security.ExtX509Certificate2 certExt = new com.renterix.security.ExtX509Certificate2();
                        // The raw DER bytes are imported into a new ExtX509Certificate2, so its
                        // extra getters (hash algorithm, purposes, alternative name) can be read.
                        certExt.Import(certificado.RawData);


                        certificadoList.Version = certExt.Version.ToString();
                        certificadoList.SerialNumber = certExt.SerialNumber;
                        certificadoList.Issuer = certExt.Issuer;
                        // Dates are converted to UTC before ToString, so the time zone of the
                        // machine does not shift them. The text format still follows the current
                        // culture.
                        certificadoList.NotAfter = certExt.NotAfter.ToUniversalTime().ToString();
                        certificadoList.NotBefore = certExt.NotBefore.ToUniversalTime().ToString();
                        certificadoList.CN = certExt.Subject;
                        certificadoList.HashAlgorithm = certExt.GetHashAlgorithm();
                        certificadoList.Hash = certExt.GetCertHashString();

                        certificadoList.Purposes = certExt.GetPurposes();
                        certificadoList.AlternativeName = certExt.GetAlternativeName();

                        certificadoSerializado = this.SerializeObject(certificadoList, typeof(Certificate));
                    }
                    catch { }
                    // The break runs even when the try failed, because the empty catch swallows
                    // the error; the result then stays the empty string.
                    break;
                }
                i++;
            }

            return certificadoSerializado;
        }

        /// <summary>
        /// Returns the full Subject distinguished name of the certificate at position index among
        /// the mode-1 matches. An index past the end returns an empty string. A negative index
        /// passes the check, matches nothing in the loop, and returns null after logging.
        /// </summary>
        public string GetCertificate(string filter, int index, string store)
        {
            this.WriteEventLog(GetResult(Mensajes.Literales._600015(store, filter, index)), MethodBase.GetCurrentMethod());

            string CN = null;

            X509Certificate2Collection certificados = this.getCertificates(filter, store);

            if (certificados == null || index >= certificados.Count)
            {
                this.WriteEventLog(GetResult(Mensajes.Literales._600016(index)), MethodBase.GetCurrentMethod());
                return string.Empty;
            }

            int i = 0;

            foreach (var certificado in certificados)
            {
                if (i == index)
                {
                    CN = certificado.Subject;
                    break;
                }
                i++;
            }
            this.WriteEventLog(GetResult(Mensajes.Literales._600017(CN)), MethodBase.GetCurrentMethod());
            return (CN);
        }

        /// <summary>
        /// Takes the first personal-store certificate that has a private key and whose subject
        /// contains cn, and returns ExtX509Certificate2.IsRecognizedHardwareCertificate for it. If
        /// nothing matches, getCertificate returns null and reading RawData throws; the catch turns
        /// that, and any other error, into 0.
        /// </summary>
        public int IsRecognizedHardwareCertificate(string cn)
        {
            try
            {
                com.renterix.security.ExtX509Certificate2 cert = new com.renterix.security.ExtX509Certificate2();
                cert.Import(this.getCertificate(cn).RawData);

                return cert.IsRecognizedHardwareCertificate();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same check, but the certificate is found by issuer name and serial number, compared
        /// without regard to case. A missing match ends in the catch and gives 0.
        /// </summary>
        public int IsRecognizedHardwareCertificate2(string issuer, string serialNumber)
        {
            try
            {
                com.renterix.security.ExtX509Certificate2 cert = new com.renterix.security.ExtX509Certificate2();
                cert.Import(this.getCertificate(issuer, serialNumber).RawData);

                return cert.IsRecognizedHardwareCertificate();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns ExtX509Certificate2.IsRegisterCertificate for the certificate found by subject
        /// text cn. A result of 1 and any other result log different messages. A failed lookup or
        /// import logs a generic failure and returns 0.
        /// </summary>
        public int IsRegisterCertificate(string cn)
        {
            try
            {
                com.renterix.security.ExtX509Certificate2 cert = new com.renterix.security.ExtX509Certificate2();
                cert.Import(this.getCertificate(cn).RawData);

                this.WriteEventLog(GetResult(Mensajes.Literales._600027(cert.SerialNumber)), MethodBase.GetCurrentMethod());
                int result = cert.IsRegisterCertificate();

                if (result == 1)
                {
                    this.WriteEventLog(GetResult(Mensajes.Literales._600028(cert.SerialNumber)), MethodBase.GetCurrentMethod());
                }
                else
                {
                    this.WriteEventLog(GetResult(Mensajes.Literales._600029(cert.SerialNumber)), MethodBase.GetCurrentMethod());
                }

                return result;
            }
            catch (Exception)
            {
                this.WriteEventLog(GetResult(Mensajes.Literales._600030), MethodBase.GetCurrentMethod());
                return 0;
            }
        }

        /// <summary>
        /// Issuer-and-serial form of IsRegisterCertificate, with the same logging and the same 0 on
        /// any exception.
        /// </summary>
        public int IsRegisterCertificate2(string issuer, string serialNumber)
        {
            try
            {
                com.renterix.security.ExtX509Certificate2 cert = new com.renterix.security.ExtX509Certificate2();
                cert.Import(this.getCertificate(issuer, serialNumber).RawData);

                this.WriteEventLog(GetResult(Mensajes.Literales._600027(cert.SerialNumber)), MethodBase.GetCurrentMethod());

                int result = cert.IsRegisterCertificate();

                if (result == 1)
                {
                    this.WriteEventLog(GetResult(Mensajes.Literales._600028(cert.SerialNumber)), MethodBase.GetCurrentMethod());
                }
                else
                {
                    this.WriteEventLog(GetResult(Mensajes.Literales._600029(cert.SerialNumber)), MethodBase.GetCurrentMethod());
                }

                return result;
            }
            catch (Exception)
            {
                this.WriteEventLog(GetResult(Mensajes.Literales._600030), MethodBase.GetCurrentMethod());
                return 0;
            }
        }


        #endregion

        #region Auxiliares

        
        X509Certificate2Collection getCertificates(string filtro)
        {
            return this.getCertificates(filtro, "my");
        }

        /// <summary>
        /// Devuelve los certificados X509 del almacén indicado
        /// </summary>
        /// <param name="filtro"></param>
        /// <param name="almacen"></param>
        /// <returns></returns>
        X509Certificate2Collection getCertificates(string filtro, string almacen)
        {
            return this.getCertificates(filtro, almacen, 1);
        }

        /// <summary>
        /// Returns null when the store name is unknown, the store cannot be opened, or it holds no
        /// certificates. Otherwise it returns a new collection of the matches, which may be empty.
        /// A filterHasPrivateKey value other than 0, 1 or 2 matches nothing and so gives an empty
        /// collection.
        /// </summary>
        X509Certificate2Collection getCertificates(string filtro, string almacen, int filterHasPrivateKey)
        {
            this.WriteEventLog(GetResult(Mensajes.Literales._600020(almacen)), MethodBase.GetCurrentMethod());

            X509Store store = null;

            X509Certificate2Collection certificados = null;
            X509Certificate2Collection certificadosFiltrados = new X509Certificate2Collection();

            bool personal = false;

            try
            {
                // Names match without regard to case, and both English store names and Spanish
                // labels are accepted; "MY" and "Personal" both open the current user's My store.
                // A null almacen throws here; the catch logs it and the method later returns null.
                switch (almacen.ToLower())
                {
                    case "my":
                    case "personal":
                        store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                        personal = true;
                        break;
                    case "addressbook":
                    case "otras personas":
                        store = new X509Store(StoreName.AddressBook, StoreLocation.CurrentUser);
                        break;
                    case "authroot":
                    case "cas raiz":
                        store = new X509Store(StoreName.AuthRoot, StoreLocation.CurrentUser);
                        break;
                    case "certificateauthority":
                    case "cas intermedias":
                        store = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
                        break;
                    case "disallowed":
                    case "revocados":
                        // Disallowed and Root are read from the local machine location; the other
                        // names use the current user's.
                        store = new X509Store(StoreName.Disallowed, StoreLocation.LocalMachine);
                        break;
                    case "root":
                    case "cas":
                        store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                        break;
                    default:
                        // An unknown name logs and returns before any store is opened. The finally
                        // block still runs but finds store null.
                        this.WriteEventLog(GetResult(Mensajes.Literales._600018(almacen)), MethodBase.GetCurrentMethod());
                        return null;
                }

                // Certificates is read while the store is open; the finally block then closes the
                // store whether or not an error occurred.
                store.Open(OpenFlags.ReadOnly);
                certificados = store.Certificates;
            }
            catch (Exception e)
            {
                this.WriteEventLog(GetResult(Mensajes.Literales._600019(almacen, e.Message)), MethodBase.GetCurrentMethod());
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }

            // filtra certificados
            if (certificados != null && certificados.Count != 0)
            {
                if (filtro == null || filtro == String.Empty)
                {
                    foreach (var cert in certificados)
                    {
                        if (filterHasPrivateKey == 0
                            || ((filterHasPrivateKey == 1 && cert.HasPrivateKey) || ((filterHasPrivateKey == 2 && !cert.HasPrivateKey) && personal != false)))
                        {
                            certificadosFiltrados.Add(cert);
                        }
                    }

                    this.WriteEventLog(GetResult(Mensajes.Literales._600014(almacen, filtro, filterHasPrivateKey, certificadosFiltrados.Count)), MethodBase.GetCurrentMethod());
                    return certificadosFiltrados;
                }
                if (filtro != null && filtro != String.Empty)
                {
                    foreach (var cert in certificados)
                    {
                        // This is an ordinal, case-sensitive substring test on the whole
                        // distinguished name: "Test" matches "CN=Test User, O=Org", but "test"
                        // does not.
                        if (cert.Subject.Contains(filtro))
                        {
                            if (filterHasPrivateKey == 0
                                || (filterHasPrivateKey == 1 && cert.HasPrivateKey || (filterHasPrivateKey == 2 && !cert.HasPrivateKey)))
                            {
                                certificadosFiltrados.Add(cert);
                            }
                        }
                    }

                    this.WriteEventLog(GetResult(Mensajes.Literales._600014(almacen, filtro, filterHasPrivateKey, certificadosFiltrados.Count)), MethodBase.GetCurrentMethod());
                    return certificadosFiltrados;
                }
            }
            // Reached when the store gave no certificates or could not be opened. Both cases
            // return null rather than an empty collection.
            this.WriteEventLog(GetResult(Mensajes.Literales._600013(almacen, filtro, filterHasPrivateKey)), MethodBase.GetCurrentMethod());
            return null;

        }

        /// <summary>
        /// Returns the first personal-store certificate whose subject contains CN and that has a
        /// private key. It returns null when CN is null or empty or when nothing matches.
        /// </summary>
        internal X509Certificate2 getCertificate(string CN)
        {
            X509Certificate2Collection certificados = this.getCertificates(CN);

            if (certificados != null && certificados.Count != 0 && CN != null && CN != String.Empty)
            {
                foreach (var cert in certificados)
                {
                    if (cert.Subject.Contains(CN) && cert.HasPrivateKey)
                    {
                        return cert;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the current user's My store for a certificate whose Issuer and SerialNumber
        /// equal the given strings, ignoring case; serial "0a1b" matches "0A1B", but a partial
        /// string does not. Returns null when nothing matches or when an error is caught and
        /// logged, such as a null argument.
        /// </summary>
        internal X509Certificate2 getCertificate(string issuer, string serialNumber)
        {
            X509Store store = null;

            X509Certificate2 certificado = null;

            try
            {
                // The constructor that takes only a location opens the store named My, the same
                // store that "my" selects in getCertificates.
                store = new X509Store(StoreLocation.CurrentUser);

                store.Open(OpenFlags.ReadOnly);


                foreach (var cert in store.Certificates)
                {
                    if (cert.Issuer.ToUpper() == issuer.ToUpper() && cert.SerialNumber.ToUpper() == serialNumber.ToUpper())
                    {
                        this.WriteEventLog(GetResult(Mensajes.Literales._600026(issuer, serialNumber)), MethodBase.GetCurrentMethod());
                        certificado = cert;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteEventLog(GetResult(Mensajes.Literales._600025(issuer, serialNumber, ex.Message)), MethodBase.GetCurrentMethod());
            }


            return certificado;
        }

        
        /// <summary>
        /// Collects certificates from the current user's My and AuthRoot stores into one
        /// collection, with those from My first. A non-empty filtro keeps only subjects that
        /// contain it (case-sensitive); null or empty keeps them all.
        /// </summary>
        X509Certificate2Collection getCertificatesIssuers(string filtro)
        {
            X509Store store = null;
            X509Store storeAuthRoot = null;

            X509Certificate2Collection certificados = null;
            X509Certificate2Collection certificadosRoot = null;

            X509Certificate2Collection certificadosIssuers = new X509Certificate2Collection();

            try
            {
                // Both stores open inside one try, so a failure on the first skips the second. The
                // finally block closes whichever store was created.
                store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                certificados = store.Certificates;


                storeAuthRoot = new X509Store(StoreName.AuthRoot, StoreLocation.CurrentUser);
                storeAuthRoot.Open(OpenFlags.ReadOnly);
                certificadosRoot = storeAuthRoot.Certificates;

            }
            catch (Exception e)
            {
                this.WriteEventLog(GetResult(Mensajes.Literales._600019("my - root", e.Message)), MethodBase.GetCurrentMethod());

            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }

                if (storeAuthRoot != null)
                {
                    storeAuthRoot.Close();
                }
            }
            // filtra certificados
            if (certificados.Count != 0)
            {
                if (filtro == null || filtro == String.Empty)
                {
                    foreach (var cert in certificados)
                    {
                        certificadosIssuers.Add(cert);
                    }
                }

                if (filtro != null && filtro != String.Empty)
                {
                    foreach (var cert in certificados)
                    {
                        if (cert.Subject.Contains(filtro))
                        {
                            certificadosIssuers.Add(cert);
                        }
                    }
                }
            }
            // filtra certificados
            if (certificadosRoot.Count != 0)
            {
                if (filtro == null || filtro == String.Empty)
                {
                    foreach (var root in certificadosRoot)
                    {
                        certificadosIssuers.Add(root);
                    }
                }

                if (filtro != null && filtro != String.Empty)
                {
                    foreach (var root in certificadosRoot)
                    {
                        if (root.Subject.Contains(filtro))
                        {
                            certificadosIssuers.Add(root);
                        }
                    }
                }
            }

            return certificadosIssuers;

        }

        /// <summary>
        /// Builds a chain for x509 and returns the element whose Subject equals the Issuer of x509,
        /// ignoring case. It returns null when the build throws, the chain is partial, or no
        /// element matches. For a self-signed certificate the first element is x509 itself, whose
        /// Subject equals its Issuer, so the certificate itself is returned.
        /// </summary>
        internal X509Certificate2 getCertificateIssuer(X509Certificate2 x509)
        {
            this.WriteEventLog(GetResult(Mensajes.Literales._600021(x509.SerialNumber)), MethodBase.GetCurrentMethod());

            X509Chain chain = new X509Chain();
            // Revocation is not checked, so building needs no revocation lookups. The bool result
            // of Build is ignored, and only ChainStatus is checked below.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

            try
            {
                chain.Build(x509);
            }
            catch (Exception e)
            {
                this.WriteEventLog(GetResult(Mensajes.Literales._600022(x509.SerialNumber, e.Message)), MethodBase.GetCurrentMethod());
                return null;
            }

            // Only PartialChain stops the search here. Other statuses, such as an untrusted root
            // or an expired certificate, still allow an issuer to be returned.
            for (int i = 0; i < chain.ChainStatus.Length; i++)
            {
                if (chain.ChainStatus[i].Status == X509ChainStatusFlags.PartialChain)
                {
                    this.WriteEventLog(GetResult(Mensajes.Literales._600023(x509.SerialNumber)), MethodBase.GetCurrentMethod());
                    return null;
                }
            }
            X509ChainElementCollection elementos = chain.ChainElements;

            foreach (var item in elementos)
            {
                if (item.Certificate.Subject.ToUpper() == x509.Issuer.ToUpper())
                {
                    this.WriteEventLog(GetResult(Mensajes.Literales._600024(x509.SerialNumber, item.Certificate.SerialNumber, item.Certificate.Subject)), MethodBase.GetCurrentMethod());
                    return item.Certificate;
                }
            }

            this.WriteEventLog(GetResult(Mensajes.Literales._600023(x509.SerialNumber)), MethodBase.GetCurrentMethod());
            return null;

        }
        #endregion
    }
}
