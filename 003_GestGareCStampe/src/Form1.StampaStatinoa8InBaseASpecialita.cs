/*
 * Chooses the ISSF 26 score sheet by specialty, using the anno and gara fields as already set
 * instead of reading stamperiga. FO, FU and SP print the trap sheet and SK prints the skeet sheet.
 * PC and unknown codes only show a message, and exceptions are logged with the last SQL text.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using GestGareC_Controller;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        private void StampaStatinoa8InBaseASpecialita()
        {
            string sql = "";
            string specialita = "";

            var iniFile = new IniFile("GestGareCMySQL.ini");
            string mysqlConnection = "server=" + AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";database=gestgaredb";
            mysqlConnection += ";uid=" + AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";port=" + AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";UseCompression=True;Pwd=" + AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER") + ";";
            var SSLMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // Encryption is required when SSLMode is "S" or an empty string.
            if (SSLMode == "S" | SSLMode == "") { mysqlConnection += "SslMode=Required;"; }


            try
            {
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(mysqlConnection))
                {
                    conn.Open();

                    // Query per ottenere la specialità in base ad anno e gara
                    sql = "SELECT Specialita FROM gestgaredb.programma WHERE Anno = @anno AND Gara = @gara";
                    // The anno and gara fields must be set before this method is called; empty
                    // values simply find no race and show the message below.
                    DataTable specialitaDt = queryParametri(sql, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    if (specialitaDt.Rows.Count == 0)
                    {
                        MessageBox.Show("Nessuna gara trovata per l'anno e la gara specificati.");
                        return;
                    }

                    specialita = specialitaDt.Rows[0]["Specialita"].ToString().Trim();

                    // Comparisons are exact after trimming, so a lower-case or unlisted code falls
                    // through to the unrecognised branch.
                    if (specialita == "FO" || specialita == "FU" || specialita == "SP")
                    {
                        StatinoIssfFossa26_Completo();
                    }
                    else if (specialita == "SK")
                    {
                        StatinoIssfSkeet26_Completo();
                    }
                    else if (specialita == "PC")
                    {
                        // PC produces no sheet on this path; the user sees the same text as the
                        // catch shows on failure.
                        MessageBox.Show("Errore durante l'elaborazione della stampa per specialità.");
                    }
                    else
                    {
                        // Caso di default o specialità non supportata
                        MessageBox.Show("Specialità non riconosciuta: " + specialita);
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the current field values, with 0 substituted for empty
                // ones.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa per specialità.");
            }
        }


    }
}
