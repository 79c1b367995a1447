/*
 * Runs a parameterised query on an already opened connection and returns the result rows in a new
 * DataTable; each report method here uses it.
 */
using CrystalDecisions.Shared;
using GestGareC_Controller;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Parameter names must match the placeholders in sql; a query with no matches returns an
        /// empty table.
        /// </summary>
        private DataTable queryParametri(string sql, MySqlConnection conn, params MySqlParameter[] parametri)
        {
            DataTable dt = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parametri);
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            return dt;
        }
    }
}
