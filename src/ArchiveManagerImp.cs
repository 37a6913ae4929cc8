/*
 * Unpacks signed archive files and, on request, checks their signatures and signing time. Each
 * input file is text holding a base64 PKCS#7 block between BEGIN and END PKCS7 markers, followed
 * by the signed payload. VerifyArchive splits the ';'-separated list, decodes the block, and
 * writes the payload's files to the output folder through the TAR and gzip helpers. For flags 2
 * and 4 it also verifies the signature and checks the time carried in a signed XML attribute
 * against the signers' certificates. GetSignersData reuses the same parsing but only gathers that
 * XML per file. Per-call state lives in three instance fields that both public methods reset
 * first, and progress is reported through an optional delegate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Compression;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using com.renterix.security;
using System.Reflection;

namespace com.renterix
{
    /// <summary>
    /// Keeps its working state in instance fields, so a call started on the same object while
    /// another is running resets and overwrites the other call's folder and buffers.
    /// </summary>
    public class ArchiveManagerImp : BaseImp, IArchiveManager
    {
        /// <summary>
        /// Output folder for the current VerifyArchive call, read by the temp-file step, the TAR
        /// writer and the path check; it stays empty during GetSignersData, which writes no files.
        /// </summary>
        private string folderOutput = string.Empty;
        /// <summary>
        /// Decoded PKCS#7 bytes of the file currently being processed; replaced on each pass of the
        /// file loop and passed to the signature, signer and timestamp checks.
        /// </summary>
        private byte[] ArchivePkcs7 = default(byte[]);
        /// <summary>
        /// Signed payload of the current file as produced by ExtractDataToBeVerifier; stays null
        /// when a file carries no payload after the end marker, and is passed by reference into the
        /// signature check.
        /// </summary>
        private byte[] DataToBeVerifier = default(byte[]);
    
        /// <summary>
        /// Backing field for the optional progress callback; while it is null, statuses are
        /// silently dropped.
        /// </summary>
        private OnArchiveManager archivemanagerDelegate;

        /// <summary>
        /// Propiedad que controla los mensajes que va generando el fichero 
        /// que esta  en proceso de firma.Estos mensajes serán traducidos a los diferentes idiomas por los que se ha adaptado RENTERIX Archive Manager
        /// slito usar en control presinando barra de progreso
        /// </summary>
        public OnArchiveManager ArchiveManagerDelegate
        {
            get
            {
                return this.archivemanagerDelegate;
            }
            set
            {
                this.archivemanagerDelegate = value;
            }
        }

        /// <summary>
        /// El metodo recibe un mensaje del tipo  ArchiveManagerStatus
        /// si la aplicacion cliente informo  la propiedad ArchiveManagerDelegate del objeto ArchiveManagerImp
        /// se ejecutara su metodo correspondiente
        /// </summary>
        /// <param name="message"></param>
        public void informClient(ArchiveManagerStatus message)
        {            
            // The callback runs synchronously on the calling thread, so a slow handler delays the
            // operation, and an exception from it propagates unless the report sits inside one of
            // the callers' try blocks.
            if (ArchiveManagerDelegate != null)
            {
                ArchiveManagerDelegate(message);
            }
        }

        /// <summary>
        /// Extrae los ficheros firmados contenidos en cada fichero pasado por parametro (separados por ";")
        /// y los crea en la ruta pasada por parametro.
        /// Si el flag es 4 o 2 ademas verifica la firma y la vigencia de los certificados de los firmantes.
        /// Devuelve 1 si todo es correcto.
        /// </summary>
        /// <param name="FileInput">Ruta y nombre del fichero firmado a verificar</param>
        /// <param name="FolderOutput">Ruta donde se croaran los ficheros  </param>
        /// <param name="flag">0 solo extraccion, 2 o 4 extraccion y verificacion</param>
        /// <returns>
        ///  -1   si hay algún error en tiempo de ejecucion
        ///  -2   si la firma es incorrecta
        ///  -5   si no se pueden abrir los datos firmados
        /// </returns>
        public int VerifyArchive(string FileInput, string FolderOutput, int flag)
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900001(FileInput, FolderOutput, flag)), MethodBase.GetCurrentMethod());
            AuxFunctions aux = new AuxFunctions();
            // Statuses are reported in this order: CleaningBuffers, then CheckingArguments, then
            // for each file AnalysingPkcs7 and CreatingFiles. When verifying, VerifyingSignature
            // and VerifyingCertificate follow, and FinalizedOK is sent only on full success.
            informClient(ArchiveManagerStatus.CleaningBuffers);
            //Limpieza de datos en memoria
            byte[] fileArchiveTemp = null;
            string fileName =string.Empty;

            // Fields are cleared before the argument checks, so a call that fails validation does
            // not leave the previous call's folder or buffers in place.
            this.folderOutput = string.Empty;
            this.ArchivePkcs7 = null;
            this.DataToBeVerifier = null;
            informClient(ArchiveManagerStatus.CheckingArguments);
            //Comprueba los parametros de entrada

            if (FileInput == null || FileInput.Trim().Length == 0)//*
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900002), MethodBase.GetCurrentMethod());
                return (int)ErrorCodes.ERR_IN_PARAM_NO_INFORMADO;
            }

            if (FolderOutput == null || FolderOutput.Trim().Length == 0)//*
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900003), MethodBase.GetCurrentMethod());
                return (int)ErrorCodes.ERR_IN_PARAM_NO_INFORMADO;
            }

            // Only 0, 2 and 4 are accepted, and 2 and 4 take the same verification path below; any
            // other value returns the same code as a missing argument.
            switch (flag)
            {
                case 0: case 2: case 4: break;
                default: 
                    {
                        this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900004(flag)), MethodBase.GetCurrentMethod());
                        return (int)ErrorCodes.ERR_IN_PARAM_NO_INFORMADO;
                    }
            }

            //fin de comprobacion de errores
         
            this.folderOutput = FolderOutput;
            int fileArchivePos = 0;
            // Consumes the list one ';'-separated name at a time: for "a.p7;b.p7" the first pass
            // takes "a.p7" and leaves "b.p7", and the second finds no ';' and empties the string.
            // A trailing ';' simply ends the loop. Any failing file returns at once, leaving files
            // already extracted from earlier entries on disk.
            while (FileInput.Length != 0)
            {
                fileArchivePos = FileInput.IndexOf(";");
                if (fileArchivePos != -1)
                {
                    fileName = FileInput.Substring(0, fileArchivePos);
                    FileInput = FileInput.Remove(0, fileArchivePos + 1);
                }
                else
                {
                    fileName = FileInput;
                    FileInput = string.Empty;
                }

                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900005), MethodBase.GetCurrentMethod());
                try
                {
                    fileArchiveTemp = null;
                    fileArchiveTemp = aux.readFile(fileName); //Leer Fichero
                    // Files under 10 bytes are rejected as unreadable; the same 10-byte floor is
                    // applied to the decoded signature below.
                    if (fileArchiveTemp == null || fileArchiveTemp.Length < 10)
                    {
                        this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900006), MethodBase.GetCurrentMethod());
                        return (int)ErrorCodes.ERR_READING_FILE;
                    }
                }
                catch (Exception exc)
                {
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900007(exc.Message)), MethodBase.GetCurrentMethod());
                    return (int)ErrorCodes.ERR_READING_FILE;
                }

                informClient(ArchiveManagerStatus.AnalysingPkcs7);

                try
                {
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900008), MethodBase.GetCurrentMethod());
                    // The signature and the payload come from the same file bytes: the signature
                    // lies between the PKCS7 markers and the payload after the end marker.
                    this.ArchivePkcs7 = ExtractSignatureFromFile(fileArchiveTemp);
                    if (this.ArchivePkcs7 == null || this.ArchivePkcs7.Length < 10)
                    {
                        this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900009), MethodBase.GetCurrentMethod());
                        return (int)ErrorCodes.ERR_OPEN_DATAS;
                    }

                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900010), MethodBase.GetCurrentMethod());
                    informClient(ArchiveManagerStatus.CreatingFiles);
                    
                    // This step also writes the payload's files into the output folder, so
                    // extraction happens before any verification; with flag 0 it is the only work
                    // done per file. Only a result of 1 counts as success here.
                    int result = ExtractDataToBeVerifier(fileArchiveTemp, out this.DataToBeVerifier); // Extrae los datos firmados y crea los ficheros

                    if (result != 1) //Guarda el contenido que se firmo
                    {
                        this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900011), MethodBase.GetCurrentMethod());
                        return (int)ErrorCodes.ERR_OPEN_DATAS;
                    }

                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900012), MethodBase.GetCurrentMethod());
                }
                catch (Exception exc)
                {
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900013(exc.Message)), MethodBase.GetCurrentMethod());
                    return (int)ErrorCodes.ERR_OPEN_DATAS;
                }

                //verificacion
                if (flag == 4 || flag == 2)
                {
                    informClient(ArchiveManagerStatus.VerifyingSignature);
                    bool DontValidate = false;
                    // DataToBeVerifier is passed by reference, so the check may replace it; the
                    // third argument is the local flag, which is always false here.
                    if (!aux.VerifySignature(this.ArchivePkcs7, ref this.DataToBeVerifier, DontValidate))
                    {
                        this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900014), MethodBase.GetCurrentMethod());
                        return (int)ErrorCodes.NO_VALID_SIGN;
                    }

                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900015), MethodBase.GetCurrentMethod());
                    informClient(ArchiveManagerStatus.VerifyingCertificate);
                    // The signers' certificates are read from the same PKCS#7; an empty or
                    // unreadable set is reported as unopenable data rather than as a bad
                    // signature.
                    X509Certificate2Collection certsSignersCol = ExtractSignersInfoFromSignature(this.ArchivePkcs7);
                    if (certsSignersCol == null || certsSignersCol.Count == 0)
                    {
                        this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900016), MethodBase.GetCurrentMethod());
                        return (int)ErrorCodes.ERR_OPEN_DATAS;
                    }

                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900017(certsSignersCol.Count)), MethodBase.GetCurrentMethod());

                    // The signing time from the signed XML must fall inside every signer
                    // certificate's validity window, otherwise the file counts as badly signed.
                    if (!CheckTimeStamp(this.ArchivePkcs7, certsSignersCol))
                    {
                        this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900018), MethodBase.GetCurrentMethod());
                        return (int)ErrorCodes.NO_VALID_SIGN;
                    }
                }
             }

            // Reached only after every listed file has been extracted and, when asked, verified.
            informClient(ArchiveManagerStatus.FinalizedOK);
            return (int)ErrorCodes.OPERACION_CORRECTA;
        }

        /// <summary>
        /// Obtiene el print  de todos los firmantes del fichero firmado
        /// </summary>
        /// <param name="FileInput">Ruta y nombre del firchero a consultar este la informacion de su fimante</param>
        /// <param name="BufferOutput">Puntero al tipo string donde se recibira en xml 
        ///como print del firmante
        /// </param>
        /// <returns>
        ///  -1 si hay algún error en tiempo de ejecucion
        ///   -5  si el archivo no esta firmado
        /// </returns>
        public int GetSignersData(string FileInput, ref string BufferOutput)
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900019), MethodBase.GetCurrentMethod());
            AuxFunctions aux = new AuxFunctions();
            informClient(ArchiveManagerStatus.CleaningBuffers);
            //Limpieza de datos en memoria
            byte[] fileArchiveTemp = null;
            string fileName = string.Empty;
            this.ArchivePkcs7 = null;
            this.DataToBeVerifier = null;
            this.folderOutput = string.Empty;
            BufferOutput = string.Empty;
            // Collects one XML block per input file, joined with ';' in input order, so the output
            // list lines up with the input list.
            StringBuilder xmlOutput = new StringBuilder();
            informClient(ArchiveManagerStatus.CheckingArguments);
            //Comprueba los parametros de entrada
            if (FileInput == null || FileInput.Trim().Length == 0)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900020), MethodBase.GetCurrentMethod());
                return (int)ErrorCodes.ERR_IN_PARAM_NO_INFORMADO;
            }

            if (BufferOutput == null)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900021), MethodBase.GetCurrentMethod());
                return (int)ErrorCodes.ERR_IN_PARAM_NO_INFORMADO;
            }//esto no seria necesario comprobar

            //fin de comprobacion de errores
            int fileArchivePos = 0;
            // Same list splitting as VerifyArchive; the first failing file returns at once, and
            // BufferOutput stays empty because it is assigned only after the loop.
            while (FileInput.Length != 0)
            {
                fileArchivePos = FileInput.IndexOf(";");
                if (fileArchivePos != -1)
                {
                    fileName = FileInput.Substring(0, fileArchivePos);
                    FileInput = FileInput.Remove(0, fileArchivePos + 1);
                }
                else
                {
                    fileName = FileInput;
                    FileInput = string.Empty;
                }


                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900022), MethodBase.GetCurrentMethod());

                try
                {
                    fileArchiveTemp = null;
                    fileArchiveTemp = aux.readFile(fileName);
                    if (fileArchiveTemp == null || fileArchiveTemp.Length < 10)
                    {
                        this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900023), MethodBase.GetCurrentMethod());
                        return (int)ErrorCodes.ERR_READING_FILE;
                    }
                }
                catch (Exception exc)
                {
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900024(exc.Message)), MethodBase.GetCurrentMethod());
                    return (int)ErrorCodes.ERR_READING_FILE;
                }

                informClient(ArchiveManagerStatus.AnalysingPkcs7);

                try
                {
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900025), MethodBase.GetCurrentMethod());
                    this.ArchivePkcs7 = ExtractSignatureFromFile(fileArchiveTemp);
                    if (this.ArchivePkcs7 == null || this.ArchivePkcs7.Length < 10)
                    {
                        this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900026), MethodBase.GetCurrentMethod());
                        return (int)ErrorCodes.ERR_OPEN_DATAS;
                    }
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900027), MethodBase.GetCurrentMethod());

                    // No files are written here, only the signed XML attribute is read; a file
                    // whose signers carry none yields an empty string and is rejected.
                    string xmlTemp = ExtractXMLdataFromSignature(this.ArchivePkcs7);
                    if (xmlTemp == null || xmlTemp == String.Empty)
                    {
                        this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900028), MethodBase.GetCurrentMethod());
                        return (int)ErrorCodes.ERR_OPEN_DATAS;
                    }
                    // The separator goes before every block except the first, so two files give
                    // "xml1;xml2".
                    if (xmlOutput.ToString().Length != 0) 
                        xmlOutput.Append(";");

                    xmlOutput.Append(xmlTemp); ;
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900029), MethodBase.GetCurrentMethod());
                }
                catch (Exception exc)
                {
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900030(exc.Message)), MethodBase.GetCurrentMethod());
                    return (int)ErrorCodes.ERR_OPEN_DATAS;
                }
            }

            BufferOutput = xmlOutput.ToString();
            informClient(ArchiveManagerStatus.FinalizedOK);
            return (int)ErrorCodes.OPERACION_CORRECTA;
        }

        /// <summary>
        /// Extrae la firma del fichero firma
        /// </summary>
        /// <param name="fileInput"></param>
        /// <returns></returns>
        private byte[] ExtractSignatureFromFile(byte[] fileInput)
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900031), MethodBase.GetCurrentMethod());
            AuxFunctions aux = new AuxFunctions();

            int inicio = 0;
            int fin = 0;

            // The markers are searched in the text form of the whole file as produced by the
            // helper, and the first occurrence of each is used.
            string fileString = aux.FromBytesToString(fileInput);

            if (!fileString.Contains("-----BEGIN PKCS7-----") || !fileString.Contains("-----END PKCS7-----"))
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900032), MethodBase.GetCurrentMethod());
                return null;
            }

            inicio = fileString.IndexOf("-----BEGIN PKCS7-----") + "-----BEGIN PKCS7-----".Length;
            fin = fileString.IndexOf("-----END PKCS7-----");

            // The start points just past the begin marker, so for "-----BEGIN
            // PKCS7-----AB\r\nCD-----END PKCS7-----" the substring is "AB\r\nCD". If the end
            // marker came first, the length would be negative and Substring would throw outside
            // the try, which the caller's catch reports as unopenable data.
            string pkcs7B64 = fileString.Substring(inicio, fin - inicio);
            // Every CR/LF pair is removed so wrapped base64 lines decode as one block, giving
            // "ABCD" in the example above.
            pkcs7B64 = this.DeleteReturnCode(pkcs7B64, true);

            byte[] pkcs7Binary = null;
            try
            {
                // Invalid base64 throws and is logged here, returning null, which the callers
                // report as unopenable data.
                pkcs7Binary = System.Convert.FromBase64String(pkcs7B64);
                if (pkcs7Binary.Length < 10)
                {
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900033), MethodBase.GetCurrentMethod());
                    return null;
                }
            }
            catch (Exception exc)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900034(exc.Message)), MethodBase.GetCurrentMethod());
                return null;
            }

            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900035), MethodBase.GetCurrentMethod());
            return pkcs7Binary;
        }

        /// <summary>
        /// Metodo que extrae los certificados de los firmantes del fichero firmado
        /// </summary>
        /// <returns>
        /// los certificados de los firmantes.
        /// </returns>
        private X509Certificate2Collection ExtractSignersInfoFromSignature(byte[] signaturePkcs7)
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900036), MethodBase.GetCurrentMethod());
            X509Certificate2Collection certsSignersColl = new X509Certificate2Collection();
            SignedCms pkcs7Signed = null;
            pkcs7Signed = new SignedCms();

            try
            {
                // Decode parses the CMS structure and CheckHash only checks message digests, not
                // signatures or certificates; either failure logs and returns null.
                pkcs7Signed.Decode(signaturePkcs7);
                pkcs7Signed.CheckHash();
            }
            catch (Exception exc)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900037(exc.Message)), MethodBase.GetCurrentMethod());
                return null;
            }

            try
            {
                SignerInfoCollection signers = pkcs7Signed.SignerInfos;
                int count = signers.Count;

                // One certificate is added per SignerInfo, in signer order; this collection is
                // what CheckTimeStamp later walks.
                foreach (SignerInfo signer in signers)
                {
                    certsSignersColl.Add(signer.Certificate);
                }//fin de for each

                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900038), MethodBase.GetCurrentMethod());
                return certsSignersColl;

            }
            catch (Exception exc)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900039(exc.Message)), MethodBase.GetCurrentMethod());
            }//fin del catch

            // Reached only when reading the signers threw; the caller treats null like an empty
            // set.
            return null;
        }

        /// <summary>
        /// Metodo que extrae informacion en xml de la firma del firmante
        /// </summary>
        /// <param name="signaturePkcs7"></param>
        /// <returns></returns>
        private string ExtractXMLdataFromSignature(byte[] signaturePkcs7)
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900040), MethodBase.GetCurrentMethod());
            AuxFunctions aux = new AuxFunctions();
            SignedCms pkcs7Signed = null;
            pkcs7Signed = new SignedCms();

            try
            {
                pkcs7Signed.Decode(signaturePkcs7);
                pkcs7Signed.CheckHash();
            }
            catch (Exception exc)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900041(exc.Message)), MethodBase.GetCurrentMethod());
                return null;
            }

            try
            {
                SignerInfoCollection signers = pkcs7Signed.SignerInfos;
                int count = signers.Count;
                string xmlInfo = string.Empty;

                foreach (SignerInfo signer in signers)
                {
                    // The attribute is matched on its OID string, compared with object.Equals, so
                    // an attribute with no OID value simply fails to match.
                    Oid oidEmpresa = new Oid("1.9.999.9");

                    CryptographicAttributeObjectCollection signedAttrs = signer.SignedAttributes;
                    foreach (CryptographicAttributeObject attribute in signedAttrs)
                    {
                        if (object.Equals(attribute.Oid.Value, oidEmpresa.Value))
                        {
                            AsnEncodedDataCollection asns = attribute.Values;
                            AsnEncodedData[] sequenceAsn = new AsnEncodedData[asns.Count];
                            asns.CopyTo(sequenceAsn, 0);
                            // Only the first value of the matching attribute is used; its raw
                            // bytes become text and are merged into xmlInfo, which accumulates
                            // across signers.
                            ComponerXMLInformation(ref xmlInfo, aux.FromBytesToString(sequenceAsn[0].RawData));
                            if (xmlInfo != string.Empty)
                            {
                                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900042), MethodBase.GetCurrentMethod());
                            }
                            // The break leaves only the attribute loop, so each signer contributes
                            // at most one block while several signers still add one block each.
                            break; //solo ponemos una informacion, salimos.


                        }//fin de if que comprueba que el atributo es "1.9.999.9"

                    }//fin de foreach que recupera atributos.


                }//fin de for each

                // When no signer has the attribute, an empty string is returned rather than null;
                // both callers reject either.
                if (xmlInfo == string.Empty)
                {
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900043), MethodBase.GetCurrentMethod());
                }
                return xmlInfo;
            }
            catch (Exception exc)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900044(exc.Message)), MethodBase.GetCurrentMethod());
            }//fin del catch

            return null;
        }

        /// <summary>
        /// Merges one signer's XML text into the accumulated string, keeping a single declaration
        /// and one FILEDATAS element around all blocks.
        /// </summary>
        private void ComponerXMLInformation(ref string xml, string RawData)
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900045), MethodBase.GetCurrentMethod());
            int pos = 0;
            // The first four characters of the attribute's raw encoding are dropped before the
            // text is used, and then the last NUL, if present, is removed.
            RawData = RawData.Remove(0, 4);
            pos = RawData.LastIndexOf('\0');//El ultimo caracter de la informacion es un caracter nulo
            if (pos != -1)
            {
                RawData = RawData.Remove(pos, 1);
            }//fin de if que elimina caracter nulo
            
            // For later signers the existing FILEDATAS close tag is removed, the new block loses
            // its declaration and is appended, and the close tag is added back. With "<?xml
            // ...?>\r\n<FILEDATAS>\r\n<A/>\r\n</FILEDATAS>" and "<B/>" the result ends
            // "<A/>\r\n<B/>\r\n</FILEDATAS>".
            if (xml != string.Empty && xml != null)
            {
                pos = xml.IndexOf("<FILEDATAS>\r\n");
                if (pos == -1) //si no existe
                {
                    // The open tag is inserted at an offset equal to the declaration's length, the
                    // place where it would follow a leading declaration.
                    xml = xml.Insert("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\r\n".Length, "<FILEDATAS>\r\n");
                }
                else
                {
                    pos = xml.IndexOf("\r\n</FILEDATAS>"); //existe por lo que 
                    if (pos != -1)
                    {
                        xml = xml.Remove(pos, "\r\n</FILEDATAS>".Length);
                    }//elimino 
                }

                pos = RawData.IndexOf("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\r\n"); //Elimino la informacion que añade automaticamente como info del xml
                if (pos != -1)
                {
                    RawData = RawData.Remove(pos, "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\r\n".Length);
                }//fin de if eliminar informacion que añade automaticamente

                xml = xml + "\r\n" + RawData;

                xml = xml + "\r\n</FILEDATAS>"; //Cierro <FILEDATAS> 
            }//parte del if que indica que existe informacion en xml y solo se ha de añadir
            else //parte del else que indica que no exite informacion en xml  de registro y añadimos la informacion
            {
                // For the first signer the text is taken as is and, when it contains the
                // declaration, FILEDATAS is opened right after it and closed at the end. "<?xml
                // ...?>\r\n<A/>" becomes "<?xml ...?>\r\n<FILEDATAS>\r\n<A/>\r\n</FILEDATAS>".
                xml = RawData;
                pos = xml.IndexOf("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\r\n");
                // Text without the declaration is kept unwrapped.
                if (pos == -1)
                {
                    return;
                }//no tiene ese encabezado
                xml = xml.Insert(pos + "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\r\n".Length, "<FILEDATAS>\r\n");
                xml = xml.Insert(xml.Length, "\r\n</FILEDATAS>"); //Cierro <FILEDATAS> 
            }
        }

        /// <summary>
        /// Returns the text after the first end marker with leading CR/LF pairs stripped. It
        /// returns null when either marker is missing, when fewer than five characters follow, or
        /// when an exception occurs.
        /// </summary>
        private string ExtractFile(byte[] fileInput) //Extrae el texto del fichero
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900046), MethodBase.GetCurrentMethod());
            try
            {
                AuxFunctions aux = new AuxFunctions();
                int inicio = 0;

                string fileString = aux.FromBytesToString(fileInput);

                if (!fileString.Contains("-----BEGIN PKCS7-----") || !fileString.Contains("-----END PKCS7-----"))
                {
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900047), MethodBase.GetCurrentMethod());
                    return null;
                }

                inicio = fileString.IndexOf("-----END PKCS7-----") + "-----END PKCS7-----".Length;

                fileString = fileString.Substring(inicio, fileString.Length - inicio);
                if (fileString.Length < 5)
                {
                    return null;
                }
                return (DeleteReturnCode(fileString, false));
            }
            catch (Exception exc)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900048(exc.Message)), MethodBase.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Metodo que extrae los datos firmados
        /// </summary>
        /// <param name="fileInput"></param>
        /// <param name="dataSigned"></param>
        /// <returns></returns>
        private int ExtractDataToBeVerifier(byte[] fileInput, out byte[] dataSigned)
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900049), MethodBase.GetCurrentMethod());
            int error = (int)ErrorCodes.ERR_GENERIC_ERROR;
            dataSigned = default(byte[]);
            // The payload text can take three forms: raw TAR text, which is not valid base64;
            // base64 of raw TAR; or base64 of gzip data holding a TAR.
            string fileDataB64 = this.ExtractFile(fileInput);

            // A file with no payload counts as success and leaves dataSigned null, so nothing is
            // written for it.
            if (fileDataB64 == null || fileDataB64 == string.Empty)
            {
                error = (int)ErrorCodes.OPERACION_CORRECTA;
                return error;
            }

            // isTARfile returns true only for text that is not valid base64 yet contains a TAR
            // marker; everything else is decoded as base64 here.
            if (!this.isTARfile(fileDataB64)) //Si no es un fichero TAR
            {
                fileDataB64 = this.DeleteReturnCode(fileDataB64, true);
                try
                {
                    dataSigned = System.Convert.FromBase64String(fileDataB64);
                    // ISO-8859-1 maps every byte to one character and back, so character offsets
                    // in the TAR parser equal byte offsets and file contents survive the round
                    // trip.
                    string fileFORMAT = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(dataSigned);
                    // A TAR marker in the decoded text means plain TAR; in that case dataSigned
                    // keeps the decoded payload rather than the extracted contents.
                    if (fileFORMAT.ToLower().Contains("ustar" ) || fileFORMAT.ToLower().Contains("gnutar"))
                    {
                        this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900050), MethodBase.GetCurrentMethod());
                        if (this.ExtractFilesToFolderFromTAR(fileFORMAT) == null) //Empaquetate
                            error = (int)ErrorCodes.ERR_GENERIC_ERROR;
                        else
                            error = (int)ErrorCodes.OPERACION_CORRECTA;
                    }
                    else
                    {
                        // Anything else is treated as a gzip-compressed TAR.
                        error = ExtractFilesToFolder(dataSigned);
                    }
                }
                catch (Exception exc)
                {
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900051(exc.Message)), MethodBase.GetCurrentMethod());
                    // On a decode or extraction exception the payload already assigned is reset,
                    // so the caller sees null with the error code.
                    dataSigned = default(byte[]);
                    error = (int)ErrorCodes.ERR_GENERIC_ERROR;
                }
            }//End of if that indicates file  that is not a file TAR
            else //File TAR
            {
                // For raw TAR text, dataSigned becomes the concatenated contents of the extracted
                // files.
                dataSigned = this.ExtractFilesToFolderFromTAR(fileDataB64); //Create files TAR
                if (dataSigned == null)
                    error = (int)ErrorCodes.ERR_GENERIC_ERROR;
                else
                    error = (int)ErrorCodes.OPERACION_CORRECTA;
            }//End of else that indicates a file TAR

            return error;
        }

        /// <summary>
        /// Extrae los ficheros firmados en carpeta de salida 
        /// </summary>
        /// <param name="fileData"></param>
        private int ExtractFilesToFolder(byte[] fileData)
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900052), MethodBase.GetCurrentMethod());
            int error = (int)ErrorCodes.ERR_GENERIC_ERROR;
            FileStream fs;
            byte[] fileSaveData;
            // The compressed payload is staged in a fixed-name file inside the output folder;
            // FileMode.Create overwrites any existing file of that name.
            string path = this.folderOutput + "\\tmp00Z.tmp";
            try
            {
                fs = new FileStream(path, FileMode.Create, FileAccess.Write);
                BufferedStream bufferedFile = new BufferedStream(fs);
                bufferedFile.Write(fileData, 0, fileData.Length);
                bufferedFile.Close();
                fs.Close();
            }
            catch (Exception exc)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900053(exc.Message)), MethodBase.GetCurrentMethod());
                return (int)ErrorCodes.ERR_GENERIC_ERROR;
            }

            try
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900054), MethodBase.GetCurrentMethod());
                fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                GZipStream stGZip = new GZipStream(fs, CompressionMode.Decompress);
                int cantTotal = 0, incremento = 0;
                byte[] buffer = new byte[100];

                // The first pass only measures the decompressed length, reading 100-byte chunks
                // until Read returns 0, because a GZipStream cannot report its length.
                while (true)
                {
                    incremento = stGZip.Read(buffer, 0, 100);
                    if (incremento == 0)
                    {
                        break;
                    }
                    cantTotal += incremento;
                }
                stGZip.Close();
                fs.Close();

                // The second pass reopens the file and fills a buffer of exactly the measured
                // length; a read that returns 0 ends it early.
                fileSaveData = new byte[cantTotal];
                fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                stGZip = new GZipStream(fs, CompressionMode.Decompress);
                int cantLeida = 0;
                while (cantLeida < cantTotal)
                {
                    incremento = stGZip.Read(fileSaveData, cantLeida, cantTotal - cantLeida);
                    if (incremento == 0)
                        break;
                    cantLeida += incremento;
                }
                stGZip.Close();
                fs.Close();
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900055), MethodBase.GetCurrentMethod());
                // The decompressed bytes are turned into text with ISO-8859-1 for the TAR parser,
                // whose null result means failure.
                if (this.ExtractFilesToFolderFromTAR(System.Text.Encoding.GetEncoding("iso-8859-1").GetString(fileSaveData)) == null)
                    error = (int)ErrorCodes.ERR_GENERIC_ERROR;
                else
                    error = (int)ErrorCodes.OPERACION_CORRECTA;

            }
            catch (Exception exc)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900056(exc.Message)), MethodBase.GetCurrentMethod());
                fs.Close();
                error = (int)ErrorCodes.ERR_GENERIC_ERROR;
            }
            // Whenever this point is reached the temp file is deleted, and a failed delete turns
            // an otherwise successful extraction into ERR_GENERIC_ERROR.
            try
            {
                System.IO.File.Delete(path);
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900057), MethodBase.GetCurrentMethod());
            }
            catch (Exception exc)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900058(exc.Message)), MethodBase.GetCurrentMethod());
                error = (int)ErrorCodes.ERR_GENERIC_ERROR;
            }
            return error;
        }

        /// <summary>
        /// Creates the files in output folder
        /// </summary>
        /// <param name="dataFile"></param>
        /// <returns></returns>
        private byte[] ExtractFilesToFolderFromTAR(string dataFile)
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900059), MethodBase.GetCurrentMethod());
            AuxFunctions aux = new AuxFunctions();
            System.Text.ASCIIEncoding ascEnc = new System.Text.ASCIIEncoding();
            string infoOfFile = String.Empty, nombreFile = String.Empty, szTemp = String.Empty, archOriginal = String.Empty;
            StringBuilder archRecuperados = new StringBuilder();
            long cantBytes = 0;
            long cantFiles = 0;
            int pos = 0;

            if (dataFile == null || dataFile == String.Empty || dataFile.Trim().Length == 0)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900060), MethodBase.GetCurrentMethod());
                return null;
            }

            string dataFile2 = dataFile;
          //El formato de un fichero tar es el siguiente:
        //    [cabecera] [fichero] [cabecera] [fichero] ...
          //  La estructura de la cabecera es la siguiente:
          //    100 bytes Nombre del 1er. fichero
          //    8 bytes Modo de acceso
          //    8 bytes UID del propietario
          //    8 bytes GID del propietario
          //    12 bytes Tamaño del fichero en bytes
          //    12 bytes Fecha de última modificación
          //    8 bytes Checksum para comprobación
          //    100 bytes Enlace simbólico (en el caso de enlaces)
          //    Relleno con ceros hasta 512 bytes
          //    El archivo se almacena detrás de la cabecera y rellenado hasta que su longitud
          //    total sea múltiplo de 512 bytes.

            try
            {
                // The entry count comes from counting TAR markers. When the text is valid base64
                // the count is 0, the loop is skipped and an empty array is returned, which
                // callers take as success.
                long totalFiles = NumFilesInFileTAR(dataFile);
                for (cantFiles = 0; cantFiles < totalFiles; cantFiles++)
                {
                    dataFile2 = this.DeleteReturnCode(dataFile2, false);
                    // Each pass takes the next 512-character header off the front of the remaining
                    // text.
                    infoOfFile = dataFile2.Substring(0, 512); //Elimina informacion del fichero del fichero total.
                    pos = dataFile2.LastIndexOf(infoOfFile);
                    if (pos != -1)
                    {
                        dataFile2 = dataFile2.Remove(pos, infoOfFile.Length);
                    }

                    // The name is the first 100 header characters, trimmed and cut at the first
                    // NUL.
                    nombreFile = infoOfFile.Substring(0, 100);
                    // The size field is the 12 characters at offset 124. After trimming and
                    // cutting at NUL it is parsed as octal, so "00000002000" gives 1024.
                    szTemp = infoOfFile.Substring(124, 12);
                    nombreFile = nombreFile.Trim();
                    pos = nombreFile.IndexOf('\0');
                    if (pos != -1)
                    {
                        nombreFile = nombreFile.Remove(pos);
                    }

                    szTemp = szTemp.Trim();
                    pos = szTemp.IndexOf('\0');
                    if (pos != -1)
                    {
                        szTemp = szTemp.Remove(pos);
                    }
                    cantBytes = System.Convert.ToInt64(szTemp, 8);

                    // The next cantBytes characters are the file's contents; an ordinal search
                    // finds them at the front of the text, where they are removed.
                    archOriginal = dataFile2.Substring(0, (int)cantBytes);
                    pos = dataFile2.IndexOf(archOriginal, StringComparison.Ordinal);
                    if (pos != -1)
                    {
                        dataFile2 = dataFile2.Remove(pos, archOriginal.Length);
                    }

                    if (dataFile2.Length != 0)
                    {
                        // Leading NUL and space characters, the padding that rounds each entry up
                        // to 512 bytes, are skipped so the next pass starts at a header. Non-ASCII
                        // characters encode as '?' and stop this loop.
                        while (ascEnc.GetBytes(dataFile2)[0] == 0 || ascEnc.GetBytes(dataFile2)[0] == 32)//Delete 'space' and 'null' of between TAR files 
                        {
                            dataFile2 = dataFile2.Remove(0, 1);
                            if (dataFile2.Length == 0)
                                break;
                        }
                    }

                    // A name that is empty, rooted or resolves outside the output folder aborts
                    // the whole extraction; entries written before it stay on disk.
                    if (!this.IsInsideOutputFolder(nombreFile))
                    {
                        return null;
                    }

                    // The helper must return 1 for each file; any other result aborts the
                    // remaining entries.
                    if (aux.creaFile(this.folderOutput, nombreFile, archOriginal) != 1)
                    {
                        return null;
                    }
                    else
                    {
                        archRecuperados.Append(archOriginal);
                    }
                }//End of for that exams all files that are in file
                
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900061), MethodBase.GetCurrentMethod());
                // The result is the contents of all extracted files concatenated in archive order,
                // turned back into bytes with ISO-8859-1.
                return (System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(archRecuperados.ToString()));
            }
            catch (Exception exc)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900062(exc.Message)), MethodBase.GetCurrentMethod());
            }

            return null;
        }

        /// <summary>
        /// Comprueba que el nombre del fichero queda dentro de la carpeta de salida
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsInsideOutputFolder(string fileName)
        {
            // Empty names and rooted names such as "C:\x" or "\x" are refused outright.
            if (string.IsNullOrEmpty(fileName) || Path.IsPathRooted(fileName))
                return false;
            string baseFolder = Path.GetFullPath(this.folderOutput);
            // The trailing separator keeps a sibling folder such as "C:\out2" from passing the
            // prefix test for "C:\out".
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFolder += Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments, so with base "C:\out\" the name "..\x.txt"
            // resolves to "C:\x.txt" and fails, while "sub\x.txt" passes. The prefix comparison
            // ignores case.
            string target = Path.GetFullPath(Path.Combine(baseFolder, fileName));
            return target.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Verify if file is TAR file
        /// </summary>
        /// <param name="dataFile"></param>
        /// <returns></returns>
        private bool isTARfile(string dataFile)
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900063), MethodBase.GetCurrentMethod());
            bool isTarServiceFile = false;
            if (dataFile == null || dataFile == String.Empty || dataFile.Trim().Length == 0)
            {
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900060), MethodBase.GetCurrentMethod());
                return false;
            }
            try
            {
                // Text that parses as base64 is never treated as TAR, even if it contains a
                // marker.
                System.Convert.FromBase64String(dataFile);
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900064), MethodBase.GetCurrentMethod());
            }
            catch (Exception)
            {
                // The marker match is case-insensitive here, unlike the count in
                // NumFilesInFileTAR.
                if (dataFile.ToLower().Contains("ustar") || dataFile.ToLower().Contains("gnutar")) //\0ustar or gnutar
                {
                    isTarServiceFile = true;
                    this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900065), MethodBase.GetCurrentMethod());
                }
            }
            return isTarServiceFile;
        }

        /// <summary>
        /// Search how many files are in TAR file
        /// </summary>
        /// <param name="dataFile"></param>
        /// <returns></returns>
        private int NumFilesInFileTAR(string dataFile)
        {
            int cont = 0;
            int posIn = 0;
            // Each occurrence of either marker counts as one entry; the first marker includes a
            // leading NUL and a trailing space, and both are matched case-sensitively.
            string tarFile1 = "\0ustar ";
            string tarFile2 = "gnutar";

            try
            {
                // As in isTARfile, text that is valid base64 yields a count of 0.
                System.Convert.FromBase64String(dataFile);
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900066), MethodBase.GetCurrentMethod());
            }
            catch (Exception)
            {
                posIn = dataFile.IndexOf(tarFile1);
                while (posIn != -1)
                {
                    cont++;
                    posIn = dataFile.IndexOf(tarFile1, posIn + tarFile1.Length);
                }

                posIn = dataFile.IndexOf(tarFile2);
                while (posIn != -1)
                {
                    cont++;
                    posIn = dataFile.IndexOf(tarFile2, posIn + tarFile2.Length);
                }

                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900067(cont)), MethodBase.GetCurrentMethod());
            }
            return cont;
        }

        private string DeleteReturnCode(string cadena,bool posicion) //Elimina el salto de carro
        {
            this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900068), MethodBase.GetCurrentMethod());
            int pos = 0;
            string strPkcs7B64 = string.Empty;

            // With false, only leading CR/LF pairs are removed, so "\r\n\r\nabc\r\n" becomes
            // "abc\r\n"; with true, every pair is removed, giving "abc".
            if (posicion == false)
            {
                strPkcs7B64 = cadena;
                pos = strPkcs7B64.IndexOf("\r\n");
                while (pos == 0)
                {
                    strPkcs7B64 = strPkcs7B64.Remove(pos, "\r\n".Length);
                    pos = strPkcs7B64.IndexOf("\r\n");
                }
            }

            if (posicion == true)//Si es true indica que se eliminaran los carácteres dentro de la cadena
            {
                strPkcs7B64 = cadena.Replace("\r\n", string.Empty);
            }
            return strPkcs7B64;
        }

        /// <summary>
        /// Reads the signing time from the TIMEASCII element of the signed XML and requires it to
        /// lie within every signer certificate's validity period.
        /// </summary>
        private bool CheckTimeStamp(byte[] pkcs7, X509Certificate2Collection certsSignersColl)
        {
            //pkcs7 mensaje que contiene la firma
            //certsSignersColl: certificados que firman el mensaje

            DateTime timeStamp;
            string[] arrTemp = new string[2];
            arrTemp[0] = "<TIMEASCII>";
            arrTemp[1] = "</TIMEASCII>";
            string xmlSigned;
            try
            {
                xmlSigned = this.ExtractXMLdataFromSignature(pkcs7);
                if (xmlSigned == null || xmlSigned == String.Empty)
                    return false;
                // Splitting on both tags with empty entries removed puts the text between the
                // first open and close tag at index 1, provided some text such as the declaration
                // precedes the open tag.
                arrTemp = xmlSigned.Split(arrTemp, StringSplitOptions.RemoveEmptyEntries);
                // A single piece means no tag was found. The time string is parsed with
                // Convert.ToDateTime, which uses the current culture, and a parse failure is
                // caught and returns false.
                if (arrTemp.Length == 1)
                    return false;
                else
                    timeStamp = System.Convert.ToDateTime(arrTemp[1]);
            }
            catch (Exception exc) { this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900069(exc.Message)), MethodBase.GetCurrentMethod()); return false;}

            try
            {
                foreach (X509Certificate2 cert in certsSignersColl)
                {
                    // The bounds use strict comparisons, so a time equal to NotBefore or NotAfter
                    // passes; the first certificate out of range fails the whole check.
                    if (timeStamp > cert.NotAfter)
                    {
                        return false;
                    }
                    if (timeStamp < cert.NotBefore)
                    {
                        return false;
                    }
                }
                this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900070), MethodBase.GetCurrentMethod());
                return true;
            }
            catch (Exception exc) {this.WriteEventLog(BaseImp.GetResult(Mensajes.Literales._900071(exc.Message)),MethodBase.GetCurrentMethod()); }
            return false;
        }
    }
}
