using System;
using System.Data;
using GestGareC_Controller;

namespace GestGare25_VS.Class
{
    /// <summary>
    /// Accesso al database visgare per le finestre di configurazione.
    /// </summary>
    public static class clsDB
    {
        /// <summary>
        /// Numero di righe della tabella che soddisfano la condizione (sWhere comincia con WHERE).
        /// </summary>
        public static int SelectCountTable(string sTabella, string sWhere)
        {
            UserController.ConnessioneDB_VS();
            DataTable dt = UserController.EseguiQuery_VS("SELECT COUNT(*) FROM " + sTabella + " " + sWhere);
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        /// <summary>
        /// Esegue l'istruzione DELETE ricevuta.
        /// </summary>
        public static void DeleteRecord(string sSQL)
        {
            UserController.ConnessioneDB_VS();
            UserController.EseguiQueryGenerica_VS(sSQL);
        }
    }
}
