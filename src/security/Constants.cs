namespace com.renterix.security
{
    /// <summary>
    /// Result codes of the verifier and the signature types it checks.
    /// </summary>
    public static class MyConstantsSign
    {
        public const int Valid = 1;
        public const int NotValid_BadArguments_Input = -1;
        public const int NotValid_BadSign = -2;
        public const int NotValid_Certificate = -3;
        public const int NotValid_TimeStamp = -107;
        public const int PKCS7_SIGN = 1;
        public const int XMLDSIG_SIGN = 2;
    }

    /// <summary>
    /// Result codes of the archive manager.
    /// </summary>
    public enum ErrorCodes
    {
        OPERACION_CORRECTA = 1,
        ERR_GENERIC_ERROR = -1,
        NO_VALID_SIGN = -2,
        ERR_IN_PARAM_NO_INFORMADO = -3,
        ERR_READING_FILE = -4,
        ERR_OPEN_DATAS = -5
    }

    /// <summary>
    /// Verification methods of a timestamp.
    /// </summary>
    public enum Permission
    {
        EnVigor = 1,
        DiasPermitidos = 2,
        EnCRL = 3,
        Todos = 4
    }

    /// <summary>
    /// The data that can be taken out of a PKCS#7.
    /// </summary>
    public enum DatosPKCS7
    {
        CertificateData = 10,
        TimeData = 20
    }
}
