/*
 * Picks which full score sheet to print from the competition's specialty. It reads the first
 * stamperiga row for the current id, takes year and race from the '|'-separated third column, and
 * looks up Specialita in programma. It then calls the skeet, FIDASC or trap printer. Missing rows
 * show a message and stop, and other errors are logged.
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
        private void StampaStatinoInBaseASpecialita()
        {
            string sql = "";
            string specialita = "";
            // These locals hide any same-named fields, so the values read here serve only the
            // query and the log inside this method.
            string anno = "";
            string gara = "";

            var iniFile = new IniFile("GestGareCMySQL.ini");
            string mysqlConnection = "server=" + AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";database=gestgaredb";
            mysqlConnection += ";uid=" + AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";port=" + AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";UseCompression=True;Pwd=" + AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER") + ";";
            var SSLMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            if (SSLMode == "S" | SSLMode == "") { mysqlConnection += "SslMode=Required;"; }

            try
            {
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(mysqlConnection))
                {
                    conn.Open();

                    sql = "SELECT * FROM gestgaredb.stamperiga WHERE id = @id ORDER BY Progressivo";
                    DataTable risultati = queryParametri(sql, conn, new MySqlParameter("@id", id));

                    // Stops with a message when nothing is queued; the using block still closes
                    // the connection.
                    if (risultati.Rows.Count == 0)
                    {
                        MessageBox.Show("Nessun dato trovato per l'ID specificato.");
                        return;
                    }

                    // Only the first queued row is read, so later rows do not affect the choice of
                    // sheet.
                    string[] valori = risultati.Rows[0][2].ToString().Trim().Split('|');


                    anno = valori[0];
                    gara = valori[1];

                    sql = "SELECT Specialita FROM gestgaredb.programma WHERE Anno = @anno AND Gara = @gara";
                    DataTable risultatiGara = queryParametri(sql, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    if (risultatiGara.Rows.Count == 0)
                    {
                        MessageBox.Show("Nessuna gara trovata per l'anno e la gara specificati.");
                        return;
                    }

                    specialita = risultatiGara.Rows[0]["Specialita"].ToString().Trim();
                    // Matching is exact after trimming: SK goes to skeet, PC to the FIDASC
                    // printer, and any other code, including an empty one, to trap.
                    switch (specialita)
                    {
                        case "SK":
                            // The chosen printer runs while this connection is still open, because
                            // the call sits inside the using block.
                            StatinoSkeetCompleto();
                            break;
                        case "PC":
                            StatinoFidascCompleto_New();
                            break;
                        default:
                            StatinoFossaCompleto();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa per specialità.");
            }
        }


    }
}
