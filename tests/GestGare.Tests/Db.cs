using System.Data;
using GestGareC_Controller;
using MySql.Data.MySqlClient;

namespace GestGare.Tests
{
    // The tests' own SQL: values go in as parameters @p0, @p1, ... on the controller's connection
    // (GestGareCMySQL.ini beside the tests), or on the connection string given to QuerySu.
    static class Db
    {
        static MySqlCommand Comando(string sql, MySqlConnection connessione, object[] valori)
        {
            MySqlCommand comando = new MySqlCommand(sql, connessione);
            for (int i = 0; i < valori.Length; i++) comando.Parameters.AddWithValue("@p" + i, valori[i]);
            return comando;
        }

        // returns the id of the row inserted, if any
        public static long Sql(string sql, params object[] valori)
        {
            using (MySqlConnection connessione = new MySqlConnection(UserController.glo.connectionString))
            {
                connessione.Open();
                MySqlCommand comando = Comando(sql, connessione, valori);
                comando.ExecuteNonQuery();
                return comando.LastInsertedId;
            }
        }

        public static DataTable QuerySu(string stringaConnessione, string sql, params object[] valori)
        {
            using (MySqlConnection connessione = new MySqlConnection(stringaConnessione))
            {
                DataTable tabella = new DataTable();
                new MySqlDataAdapter(Comando(sql, connessione, valori)).Fill(tabella);
                return tabella;
            }
        }

        public static DataTable Query(string sql, params object[] valori)
        {
            return QuerySu(UserController.glo.connectionString, sql, valori);
        }

        public static string Valore(string sql, params object[] valori)
        {
            return Query(sql, valori).Rows[0][0].ToString();
        }

        // the rows of a table joined by separatoreRighe: each its value of colonna, or all its values joined by separatoreValori
        public static string Righe(DataTable tabella, string separatoreRighe, string separatoreValori, string colonna = null)
        {
            string testo = "";
            for (int i = 0; i < tabella.Rows.Count; i++)
            {
                DataRow riga = tabella.Rows[i];
                testo += (i > 0 ? separatoreRighe : "") + (colonna == null ? string.Join(separatoreValori, riga.ItemArray) : riga[colonna].ToString());
            }
            return testo;
        }
    }
}
