/*
 * Turns message codes into the text the library records. A constant member is the bare six-digit
 * code. A method member passes its code and its arguments to Mensaje, which appends the arguments
 * after a colon. The codes come in series by leading digit, each numbered upward from 001.
 */
using System;

namespace com.renterix.security.Mensajes
{
    /// <summary>
    /// The library's messages by code. The message texts are not part of this source: each
    /// member yields its code, followed by its arguments when it takes any.
    /// </summary>
    public static class Literales
    {
        /// <summary>
        /// For example, _100002("cert.cer", 3) gives "100002: cert.cer, 3". With no arguments, args
        /// is an empty array, so the result is "100002: " with a trailing space. A null element
        /// becomes empty text: _100002(null, 5) gives "100002: , 5". Each argument is formatted by
        /// its ToString, so numbers follow the current culture.
        /// </summary>
        private static string Mensaje(string codigo, object[] args)
        {
            return codigo + ": " + string.Join(", ", args);
        }

        /// <summary>
        /// A const is copied into every caller when it compiles, so changing its text reaches other
        /// assemblies only when they are rebuilt. A constant's text never contains the colon that
        /// every formatting member adds.
        /// </summary>
        public const string _100001 = "100001";
        public static string _100002(params object[] args) { return Mensaje("100002", args); }
        public const string _100003 = "100003";
        public const string _100004 = "100004";
        public static string _100005(params object[] args) { return Mensaje("100005", args); }
        public static string _100006(params object[] args) { return Mensaje("100006", args); }
        public static string _100007(params object[] args) { return Mensaje("100007", args); }
        public static string _100008(params object[] args) { return Mensaje("100008", args); }
        public const string _100009 = "100009";
        public static string _100010(params object[] args) { return Mensaje("100010", args); }
        public const string _100011 = "100011";
        public const string _100012 = "100012";
        public static string _100013(params object[] args) { return Mensaje("100013", args); }
        public const string _100014 = "100014";
        public static string _100015(params object[] args) { return Mensaje("100015", args); }
        public static string _100016(params object[] args) { return Mensaje("100016", args); }
        public static string _100017(params object[] args) { return Mensaje("100017", args); }
        public const string _100018 = "100018";
        public static string _100019(params object[] args) { return Mensaje("100019", args); }
        public const string _100020 = "100020";
        public static string _100021(params object[] args) { return Mensaje("100021", args); }
        public const string _100022 = "100022";
        public const string _100023 = "100023";
        public static string _100024(params object[] args) { return Mensaje("100024", args); }
        public static string _100025(params object[] args) { return Mensaje("100025", args); }
        public static string _100026(params object[] args) { return Mensaje("100026", args); }
        public const string _100027 = "100027";
        public static string _100028(params object[] args) { return Mensaje("100028", args); }
        public const string _100029 = "100029";
        public const string _100030 = "100030";
        public static string _100031(params object[] args) { return Mensaje("100031", args); }
        public const string _100032 = "100032";
        public static string _100033(params object[] args) { return Mensaje("100033", args); }
        public static string _100034(params object[] args) { return Mensaje("100034", args); }
        public static string _100035(params object[] args) { return Mensaje("100035", args); }
        public static string _100036(params object[] args) { return Mensaje("100036", args); }
        public const string _100037 = "100037";
        public static string _100038(params object[] args) { return Mensaje("100038", args); }
        public const string _100039 = "100039";
        public static string _100040(params object[] args) { return Mensaje("100040", args); }
        public static string _100041(params object[] args) { return Mensaje("100041", args); }
        public static string _100042(params object[] args) { return Mensaje("100042", args); }
        public const string _100043 = "100043";
        public static string _100044(params object[] args) { return Mensaje("100044", args); }
        public static string _100045(params object[] args) { return Mensaje("100045", args); }
        public const string _100046 = "100046";
        public const string _100047 = "100047";
        public const string _100048 = "100048";
        public static string _100049(params object[] args) { return Mensaje("100049", args); }
        public static string _100050(params object[] args) { return Mensaje("100050", args); }
        public const string _100051 = "100051";
        public static string _100052(params object[] args) { return Mensaje("100052", args); }
        public static string _100053(params object[] args) { return Mensaje("100053", args); }
        public static string _100054(params object[] args) { return Mensaje("100054", args); }
        public const string _100055 = "100055";
        public static string _100056(params object[] args) { return Mensaje("100056", args); }
        public static string _100057(params object[] args) { return Mensaje("100057", args); }
        public const string _100058 = "100058";
        public static string _100059(params object[] args) { return Mensaje("100059", args); }
        public static string _100060(params object[] args) { return Mensaje("100060", args); }
        public const string _100061 = "100061";
        /// <summary>
        /// Whether a code is a constant or a method changes from one member to the next, so callers
        /// must use each member as declared. Turning one into the other breaks every call site at
        /// compile time.
        /// </summary>
        public const string _200001 = "200001";
        public const string _200002 = "200002";
        public const string _200003 = "200003";
        public const string _200004 = "200004";
        public static string _200005(params object[] args) { return Mensaje("200005", args); }
        public static string _200006(params object[] args) { return Mensaje("200006", args); }
        public static string _200007(params object[] args) { return Mensaje("200007", args); }
        public static string _200008(params object[] args) { return Mensaje("200008", args); }
        public const string _200009 = "200009";
        public const string _200010 = "200010";
        public const string _200011 = "200011";
        public const string _200012 = "200012";
        public static string _200013(params object[] args) { return Mensaje("200013", args); }
        public static string _200014(params object[] args) { return Mensaje("200014", args); }
        public static string _200016(params object[] args) { return Mensaje("200016", args); }
        public static string _200017(params object[] args) { return Mensaje("200017", args); }
        public static string _200018(params object[] args) { return Mensaje("200018", args); }
        public static string _200019(params object[] args) { return Mensaje("200019", args); }
        public const string _200020 = "200020";
        public const string _200021 = "200021";
        public static string _200022(params object[] args) { return Mensaje("200022", args); }
        public const string _200023 = "200023";
        public static string _200024(params object[] args) { return Mensaje("200024", args); }
        public static string _200025(params object[] args) { return Mensaje("200025", args); }
        public const string _200026 = "200026";
        public static string _200027(params object[] args) { return Mensaje("200027", args); }
        public const string _200028 = "200028";
        public static string _200029(params object[] args) { return Mensaje("200029", args); }
        public static string _200030(params object[] args) { return Mensaje("200030", args); }
        public const string _200031 = "200031";
        public const string _200032 = "200032";
        public static string _200033(params object[] args) { return Mensaje("200033", args); }
        public const string _200034 = "200034";
        public const string _200035 = "200035";
        public const string _200036 = "200036";
        public const string _200037 = "200037";
        public const string _200038 = "200038";
        public static string _200039(params object[] args) { return Mensaje("200039", args); }
        public const string _200040 = "200040";
        public static string _200041(params object[] args) { return Mensaje("200041", args); }
        public static string _200042(params object[] args) { return Mensaje("200042", args); }
        public static string _200043(params object[] args) { return Mensaje("200043", args); }
        public static string _200044(params object[] args) { return Mensaje("200044", args); }
        public static string _200045(params object[] args) { return Mensaje("200045", args); }
        public const string _200046 = "200046";
        public const string _200047 = "200047";
        public const string _200048 = "200048";
        public const string _200049 = "200049";
        public const string _200050 = "200050";
        public const string _200051 = "200051";
        public static string _200052(params object[] args) { return Mensaje("200052", args); }
        public static string _200053(params object[] args) { return Mensaje("200053", args); }
        public static string _200054(params object[] args) { return Mensaje("200054", args); }
        public const string _200055 = "200055";
        public const string _200056 = "200056";
        public static string _200057(params object[] args) { return Mensaje("200057", args); }
        public const string _200058 = "200058";
        public static string _200059(params object[] args) { return Mensaje("200059", args); }
        public static string _200060(params object[] args) { return Mensaje("200060", args); }
        public const string _200061 = "200061";
        public const string _200062 = "200062";
        public static string _200063(params object[] args) { return Mensaje("200063", args); }
        public const string _200064 = "200064";
        public const string _200065 = "200065";
        public const string _200066 = "200066";
        public const string _200067 = "200067";
        public static string _200068(params object[] args) { return Mensaje("200068", args); }
        public static string _200069(params object[] args) { return Mensaje("200069", args); }
        public const string _200070 = "200070";
        public static string _200071(params object[] args) { return Mensaje("200071", args); }
        /// <summary>
        /// _300009 through _300015 and _300017 all take arguments, so their messages always carry
        /// the colon.
        /// </summary>
        public const string _300001 = "300001";
        public static string _300002(params object[] args) { return Mensaje("300002", args); }
        public static string _300003(params object[] args) { return Mensaje("300003", args); }
        public const string _300004 = "300004";
        public static string _300005(params object[] args) { return Mensaje("300005", args); }
        public const string _300006 = "300006";
        public const string _300007 = "300007";
        public const string _300008 = "300008";
        public static string _300009(params object[] args) { return Mensaje("300009", args); }
        public static string _300010(params object[] args) { return Mensaje("300010", args); }
        public static string _300011(params object[] args) { return Mensaje("300011", args); }
        public static string _300012(params object[] args) { return Mensaje("300012", args); }
        public static string _300013(params object[] args) { return Mensaje("300013", args); }
        public static string _300014(params object[] args) { return Mensaje("300014", args); }
        public static string _300015(params object[] args) { return Mensaje("300015", args); }
        public static string _300017(params object[] args) { return Mensaje("300017", args); }
        public const string _300018 = "300018";
        public const string _300019 = "300019";
        /// <summary>
        /// _400012 through _400019 all take arguments.
        /// </summary>
        public const string _400001 = "400001";
        public static string _400002(params object[] args) { return Mensaje("400002", args); }
        public static string _400003(params object[] args) { return Mensaje("400003", args); }
        public static string _400004(params object[] args) { return Mensaje("400004", args); }
        public const string _400005 = "400005";
        public const string _400006 = "400006";
        public static string _400007(params object[] args) { return Mensaje("400007", args); }
        public static string _400008(params object[] args) { return Mensaje("400008", args); }
        public const string _400009 = "400009";
        public static string _400010(params object[] args) { return Mensaje("400010", args); }
        public const string _400011 = "400011";
        public static string _400012(params object[] args) { return Mensaje("400012", args); }
        public static string _400013(params object[] args) { return Mensaje("400013", args); }
        public static string _400014(params object[] args) { return Mensaje("400014", args); }
        public static string _400015(params object[] args) { return Mensaje("400015", args); }
        public static string _400016(params object[] args) { return Mensaje("400016", args); }
        public static string _400017(params object[] args) { return Mensaje("400017", args); }
        public static string _400018(params object[] args) { return Mensaje("400018", args); }
        public static string _400019(params object[] args) { return Mensaje("400019", args); }
        public const string _400020 = "400020";
        /// <summary>
        /// _500017 through _500025 are all bare codes, so their text is just the six digits.
        /// </summary>
        public const string _500001 = "500001";
        public static string _500002(params object[] args) { return Mensaje("500002", args); }
        public const string _500003 = "500003";
        public static string _500004(params object[] args) { return Mensaje("500004", args); }
        public static string _500005(params object[] args) { return Mensaje("500005", args); }
        public const string _500006 = "500006";
        public static string _500007(params object[] args) { return Mensaje("500007", args); }
        public const string _500008 = "500008";
        public const string _500009 = "500009";
        public static string _500010(params object[] args) { return Mensaje("500010", args); }
        public static string _500011(params object[] args) { return Mensaje("500011", args); }
        public const string _500012 = "500012";
        public const string _500013 = "500013";
        public static string _500014(params object[] args) { return Mensaje("500014", args); }
        public static string _500015(params object[] args) { return Mensaje("500015", args); }
        public static string _500016(params object[] args) { return Mensaje("500016", args); }
        public const string _500017 = "500017";
        public const string _500018 = "500018";
        public const string _500019 = "500019";
        public const string _500020 = "500020";
        public const string _500021 = "500021";
        public const string _500022 = "500022";
        public const string _500023 = "500023";
        public const string _500024 = "500024";
        public const string _500025 = "500025";
        /// <summary>
        /// In this series, only _600006 and _600030 are bare codes; every other member takes
        /// arguments.
        /// </summary>
        public static string _600001(params object[] args) { return Mensaje("600001", args); }
        public static string _600002(params object[] args) { return Mensaje("600002", args); }
        public static string _600003(params object[] args) { return Mensaje("600003", args); }
        public static string _600004(params object[] args) { return Mensaje("600004", args); }
        public static string _600005(params object[] args) { return Mensaje("600005", args); }
        public const string _600006 = "600006";
        public static string _600007(params object[] args) { return Mensaje("600007", args); }
        public static string _600008(params object[] args) { return Mensaje("600008", args); }
        public static string _600009(params object[] args) { return Mensaje("600009", args); }
        public static string _600010(params object[] args) { return Mensaje("600010", args); }
        public static string _600011(params object[] args) { return Mensaje("600011", args); }
        public static string _600012(params object[] args) { return Mensaje("600012", args); }
        public static string _600013(params object[] args) { return Mensaje("600013", args); }
        public static string _600014(params object[] args) { return Mensaje("600014", args); }
        public static string _600015(params object[] args) { return Mensaje("600015", args); }
        public static string _600016(params object[] args) { return Mensaje("600016", args); }
        public static string _600017(params object[] args) { return Mensaje("600017", args); }
        public static string _600018(params object[] args) { return Mensaje("600018", args); }
        public static string _600019(params object[] args) { return Mensaje("600019", args); }
        public static string _600020(params object[] args) { return Mensaje("600020", args); }
        public static string _600021(params object[] args) { return Mensaje("600021", args); }
        public static string _600022(params object[] args) { return Mensaje("600022", args); }
        public static string _600023(params object[] args) { return Mensaje("600023", args); }
        public static string _600024(params object[] args) { return Mensaje("600024", args); }
        public static string _600025(params object[] args) { return Mensaje("600025", args); }
        public static string _600026(params object[] args) { return Mensaje("600026", args); }
        public static string _600027(params object[] args) { return Mensaje("600027", args); }
        public static string _600028(params object[] args) { return Mensaje("600028", args); }
        public static string _600029(params object[] args) { return Mensaje("600029", args); }
        public const string _600030 = "600030";
        public static string _800001(params object[] args) { return Mensaje("800001", args); }
        public const string _800002 = "800002";
        public static string _800003(params object[] args) { return Mensaje("800003", args); }
        public const string _800004 = "800004";
        public const string _800005 = "800005";
        public static string _800006(params object[] args) { return Mensaje("800006", args); }
        public static string _800007(params object[] args) { return Mensaje("800007", args); }
        public const string _800008 = "800008";
        public const string _800009 = "800009";
        public const string _800010 = "800010";
        public static string _800011(params object[] args) { return Mensaje("800011", args); }
        public static string _800012(params object[] args) { return Mensaje("800012", args); }
        public const string _800013 = "800013";
        public static string _800014(params object[] args) { return Mensaje("800014", args); }
        public const string _800015 = "800015";
        /// <summary>
        /// _900008 to _900012 and _900014 to _900016 are runs of bare codes within a series that
        /// otherwise alternates between the two kinds.
        /// </summary>
        public static string _900001(params object[] args) { return Mensaje("900001", args); }
        public const string _900002 = "900002";
        public const string _900003 = "900003";
        public static string _900004(params object[] args) { return Mensaje("900004", args); }
        public const string _900005 = "900005";
        public const string _900006 = "900006";
        public static string _900007(params object[] args) { return Mensaje("900007", args); }
        public const string _900008 = "900008";
        public const string _900009 = "900009";
        public const string _900010 = "900010";
        public const string _900011 = "900011";
        public const string _900012 = "900012";
        public static string _900013(params object[] args) { return Mensaje("900013", args); }
        public const string _900014 = "900014";
        public const string _900015 = "900015";
        public const string _900016 = "900016";
        public static string _900017(params object[] args) { return Mensaje("900017", args); }
        public const string _900018 = "900018";
        public const string _900019 = "900019";
        public const string _900020 = "900020";
        public const string _900021 = "900021";
        public const string _900022 = "900022";
        public const string _900023 = "900023";
        public static string _900024(params object[] args) { return Mensaje("900024", args); }
        public const string _900025 = "900025";
        public const string _900026 = "900026";
        public const string _900027 = "900027";
        public const string _900028 = "900028";
        public const string _900029 = "900029";
        public static string _900030(params object[] args) { return Mensaje("900030", args); }
        public const string _900031 = "900031";
        public const string _900032 = "900032";
        public const string _900033 = "900033";
        public static string _900034(params object[] args) { return Mensaje("900034", args); }
        public const string _900035 = "900035";
        public const string _900036 = "900036";
        public static string _900037(params object[] args) { return Mensaje("900037", args); }
        public const string _900038 = "900038";
        public static string _900039(params object[] args) { return Mensaje("900039", args); }
        public const string _900040 = "900040";
        public static string _900041(params object[] args) { return Mensaje("900041", args); }
        public const string _900042 = "900042";
        public const string _900043 = "900043";
        public static string _900044(params object[] args) { return Mensaje("900044", args); }
        public const string _900045 = "900045";
        public const string _900046 = "900046";
        public const string _900047 = "900047";
        public static string _900048(params object[] args) { return Mensaje("900048", args); }
        public const string _900049 = "900049";
        public const string _900050 = "900050";
        public static string _900051(params object[] args) { return Mensaje("900051", args); }
        public const string _900052 = "900052";
        public static string _900053(params object[] args) { return Mensaje("900053", args); }
        public const string _900054 = "900054";
        public const string _900055 = "900055";
        public static string _900056(params object[] args) { return Mensaje("900056", args); }
        public const string _900057 = "900057";
        public static string _900058(params object[] args) { return Mensaje("900058", args); }
        public const string _900059 = "900059";
        public const string _900060 = "900060";
        public const string _900061 = "900061";
        public static string _900062(params object[] args) { return Mensaje("900062", args); }
        public const string _900063 = "900063";
        public const string _900064 = "900064";
        public const string _900065 = "900065";
        public const string _900066 = "900066";
        public static string _900067(params object[] args) { return Mensaje("900067", args); }
        public const string _900068 = "900068";
        public static string _900069(params object[] args) { return Mensaje("900069", args); }
        public const string _900070 = "900070";
        /// <summary>
        /// A new formatting member follows the same one-line pattern. Nothing checks that the
        /// string passed to Mensaje equals the digits in the member's name, so the two must be kept
        /// equal by hand.
        /// </summary>
        public static string _900071(params object[] args) { return Mensaje("900071", args); }
    }
}
