/*
 * Process-wide settings are kept as public static fields on the partial App class, so any window
 * or board can read or overwrite them without holding a reference. Each field is a plain mutable
 * global with the default shown here. Nothing in this class loads, checks or synchronises them, so
 * whatever code runs last decides their value.
 */
using System.Data;
using System.Windows;

namespace GestGare25_VS
{
    // La classe base (Application) viene da App.xaml: così i tabelloni WinForms leggono queste
    // impostazioni anche dove WPF non c'è (test sotto Mono).
    public partial class App
    {
        public static string APP_PATH = "";
        public static string APP_TEST = "N";
        public static string APP_TEST_DATA = "";
        public static string APP_TEST_DATA_QUERY = "";
        public static string APP_ANNO = "";
        public static string APP_LOG = "N";
        public static string APP_STATUS_DATA = "";
        public static string APP_STATUS_MONITOR = "";
        public static int DbLetto = 2;
        public static int USER_LEVEL = -1;
        public static long USER_ID = 0L;
        public static string USER_NAME = "";
        public static string USER_LEVEL_NAME = "";
        public static string USER_LOGIN_NAME = "";
        public static string PATH_GEST_GARE = "";
        public static string PATH_GEST_GARE_DEFAULT = "";
        public static string PATH_GEST_GARE_DEFAULT_RETE = "";
        public static string PATH_VIS_GARE = "";
        public static string PATH_GEST_GARE_COMPLETE = "";
        public static string PATH_VIS_GARE_COMPLETE = "";
        public static string DB_PROVIDER = "";
        public static string DB_PASSWORD = "";
        /// <summary>
        /// This field starts with the same text as DB_NOME_GEST_GARE_CLASSICO, but it is a separate
        /// field, so assigning a new name to one leaves the other unchanged.
        /// </summary>
        public static string DB_NOME_GEST_GARE = "gestgare.mdb";
        public static string DB_NOME_VIS_GARE = "VisGareVS.mdb";
        public static string DB_NOME_GEST_GARE_CLASSICO = "gestgare.mdb";
        public static string DB_NOME_GEST_GARE_NUOVO = "gestgareCLA.mdb";
        public static string DB_VERSIONE = "C";
        public static string DB_CERCA_DB_INTERNO = "";
        /// <summary>
        /// The DataSet and the DataView are created empty and are not linked here: the view has no
        /// Table, so it yields no rows until a table is assigned to it.
        /// </summary>
        public static DataSet dsLingua = new DataSet();
        public static DataView dataViewLingua = new DataView();
        public static int iLingua = 4;
        public static string APP_FONT_CLASSIFICA = "M";
        public static string APP_FONT_ORDINE_TIRO = "M";
    }
}
