/*
 * Exports one competition (anno and gara) from the GestGare database into an encrypted .gg25 file,
 * can email that file, and provides OLE DB helpers for writing and reading rows. copiagara takes
 * the competition from the text boxes or from a selection dialog. It then queries the controller
 * table by table, writes every result into one XML document, encrypts that document with the
 * controller's CriptaFile, deletes the plain XML and, if an address is given, sends the file. The
 * OLE DB helpers work as a chain: comando_access and parametri_access build a command whose
 * parameter names are column names, and the three-argument esegui_insert_access turns those names
 * into an INSERT with positional placeholders. DoEvents lets WPF process pending dispatcher work
 * while a long job runs on the UI thread.
 */
using GestGareC_Controller;
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Net.Http;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;




using MailKit.Net.Smtp;
using MimeKit;
using System.Windows.Threading;
using System.Security.Policy;
using System.Windows.Interop;
using System.Runtime.InteropServices.ComTypes;
using System.Xml;
using System.Net.NetworkInformation;
using GG25Utility;


namespace GestGareC_View

{
    /// <summary>
    /// Interaction logic for Utilita.xaml
    /// </summary>
    public partial class Utilita : Page
    {
        /// <summary>
        /// Runs a nested dispatcher loop until a Background-priority callback ends it. Every queued
        /// operation of higher priority, such as rendering and input, is handled first, so the
        /// window can repaint (for example the progress bar) before the caller continues.
        /// </summary>
        public static void DoEvents()
        {
            // The frame is passed to the callback as its argument, and setting Continue to false
            // there makes PushFrame return.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,

            new DispatcherOperationCallback(delegate (object f)
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }
            ), frame);
            // Blocks here, still pumping messages, until the posted callback has run.
            Dispatcher.PushFrame(frame);
        }
        private void copiagara()
        {
            // Called first so the UI is refreshed before the long export starts.
            DoEvents();
            XmlWriterSettings settings;
            string xsql;
            DataTable dt;
            string filename;

            // When no year is typed, the anno, gara and denominazione values on GP are cleared,
            // the modal selector is shown, and whatever GP holds after it closes is copied into
            // the form. Clearing first keeps an earlier selection from being carried in. Clearing
            // again afterwards leaves nothing behind for later readers.
            if (tAnno.Text == "")
            {
                GP.anno = "";
                GP.gara = "";
                GP.denominazione = "";

                SelezionaGara sg = new SelezionaGara();
                sg.ShowDialog();
                tAnno.Text = GP.anno;
                tGara.Text = GP.gara;
                lDenominazione.Content = GP.denominazione;
                GP.anno = "";
                GP.gara = "";
                GP.denominazione = "";
            }

            // Checked again because the dialog may have been closed without setting a year.
            if (tAnno.Text == "")
            {
                MessageBox.Show("Prego selezionare la gara");
                return;
            }

            // Both values must parse as integers after trimming, or the export stops with the same
            // message. The parsed numbers are not used further: the queries and the file name use
            // tAnno.Text and tGara.Text.
            if (!int.TryParse(tAnno.Text.Trim(), out int annoNumero) || !int.TryParse(tGara.Text.Trim(), out int garaNumero))
            {
                MessageBox.Show("Prego selezionare la gara");
                return;
            }

            // Indented output makes each table and row appear on its own lines in the XML.
            settings = new XmlWriterSettings();
            settings.Indent = true;
            // The output folder is fixed. It is created on demand, and CreateDirectory on an
            // existing path would not fail either.
            if (!Directory.Exists("C:/GestGare25/CopiaGara"))
            {
                Directory.CreateDirectory("C:/GestGare25/CopiaGara");
            }
            // The first Specialita of the competition's programma row goes into the file name.
            // With no such row the method returns silently and no file is produced.
            xsql = "Select Specialita from gestgaredb.programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text;
            dt = MainWindow._controller.EseguiQuery(xsql);
            if (dt.Rows.Count == 0) return;

            // The name is codiceSocieta-Specialita-anno-gara-timestamp, without an extension. The
            // timestamp format yyyyMMdd_HHmmss makes two exports of the same competition one
            // second apart get different names. The same base name is reused for the .xml and
            // .gg25 files.
            filename = "C:/GestGare25/CopiaGara/" + MainWindow.glo.codiceSocieta + "-" + dt.Rows[0][0].ToString().Trim() + "-" + tAnno.Text + "-" + tGara.Text + "-" + DateTime.Now.ToString("yyyyMMdd_HHmmss");


            // The using block disposes the writer before CriptaFile runs, so the XML is complete
            // and closed when it is encrypted.
            using (XmlWriter writer = XmlWriter.Create(filename + ".xml", settings))
            {
                writer.WriteStartDocument();
                // Everything is written under a single Gara root, with Anno and Gara as the first
                // child elements.
                writer.WriteStartElement("Gara");
                writer.WriteElementString("Anno", tAnno.Text);
                writer.WriteElementString("Gara", tGara.Text);


                // Each block below runs one query and passes the resulting table to
                // ScriviTabellaXml with an element name and the value 2. The order of the blocks
                // is the order of the sections in the file, thirty-nine tables in all.
                DataTable dTable = MainWindow._controller.EseguiQuery("Select * from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                // The bar's range is 34. It starts at 0 and is advanced by 2 before the first
                // table.
                pbAvanzamento.Maximum = 34;
                pbAvanzamento.Value = 0;

                pbAvanzamento.Value += 2;
                ScriviTabellaXml(writer, dTable, "Programma", 2);


                dTable = MainWindow._controller.EseguiQuery("Select * from programma2 where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                ScriviTabellaXml(writer, dTable, "Programma2", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from importiiscrizioni where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                ScriviTabellaXml(writer, dTable, "importiiscrizioni", 2);

                // Child tables that carry no Anno or Gara are selected through the ids of the
                // competition's programma rows. The same pattern is used for idgara and
                // idProgramma throughout.
                dTable = MainWindow._controller.EseguiQuery("Select * from programma_campi where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "programma_campi", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from programma_campi_orari where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "programma_campi_orari", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from programma_categorie where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "programma_categorie", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from programma_claspeciali where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "programma_claspeciali", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from programma_finegara where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "programma_finegara", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from programma_giorni where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "programma_giorni", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from programma_qualifiche where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "programma_qualifiche", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gestgaredb.seqimpostata where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "seqimpostata", 2);

                // Grandchild tables use a two-level subquery: sequence rows belong to seqimpostata
                // rows, which in turn belong to the programma rows of this competition.
                dTable = MainWindow._controller.EseguiQuery("Select * from gestgaredb.seqimpostata_sequenza where id_seqimpostata in (Select id from gestgaredb.seqimpostata where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + "))");
                ScriviTabellaXml(writer, dTable, "seqimpostata_sequenza", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gestgaredb.gruppi where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "gruppi", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gruppi_catqua where idgruppi in (Select id from gestgaredb.gruppi where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + "))");
                ScriviTabellaXml(writer, dTable, "gruppi_catqua", 2);

                // Rows are matched on id against the ids of the competition's gruppi, not on a
                // foreign-key column.
                dTable = MainWindow._controller.EseguiQuery("Select * from gruppi_id_fitav where id in (Select id from gestgaredb.gruppi where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + "))");
                ScriviTabellaXml(writer, dTable, "gruppi_id_fitav", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gestgaredb.iscrizioni where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "iscrizioni", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gestgaredb.iscrizioni_classifichespeciali where idiscrizioni in " +
                    " (Select id from gestgaredb.iscrizioni where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + "))");
                ScriviTabellaXml(writer, dTable, "iscrizioni_classifichespeciali", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gestgaredb.iscrizioni_giorni where idiscrizioni in " +
                    " (Select id from gestgaredb.iscrizioni where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + "))");
                ScriviTabellaXml(writer, dTable, "iscrizioni_giorni", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gestgaredb.batterie where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "batterie", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gestgaredb.batterie_posizione where idbatteria in " +
                    "(Select id from gestgaredb.batterie where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + "))");
                ScriviTabellaXml(writer, dTable, "batterie_posizione", 2);

                // sequenzacampi, criterisquadre, criterisquadreprefissate, premi, gruppisquadre
                // and tracking are filtered directly on Anno and Gara. Their children are then
                // selected through those tables' ids.
                dTable = MainWindow._controller.EseguiQuery("select * from gestgaredb.sequenzacampi where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                ScriviTabellaXml(writer, dTable, "sequenzacampi", 2);

                dTable = MainWindow._controller.EseguiQuery("select * from gestgaredb.sequenzacampi_dett where id_sequenzacampi in ( select id from gestgaredb.sequenzacampi where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "sequenzacampi_dett", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from criterisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                ScriviTabellaXml(writer, dTable, "criterisquadre", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from criteri_catqua_testata where idcriterio in ( Select id from criterisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "criteri_catqua_testata", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from criteri_catqua_righe where idcriterio in ( Select id from criterisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "criteri_catqua_righe", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from criteri_catqua_gruppi where idcriterio in ( Select id from criterisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "criteri_catqua_gruppi", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from criterisquadreprefissate where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                ScriviTabellaXml(writer, dTable, "criterisquadreprefissate", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from criterisquadreprefissate_testata where idcriterio in ( Select id from criterisquadreprefissate where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "criterisquadreprefissate_testata", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from criterisquadreprefissate_gruppi where idcriterio in ( Select id from criterisquadreprefissate where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "criterisquadreprefissate_gruppi", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from criterisquadreprefissate_catqua where idcriterio in ( Select id from criterisquadreprefissate where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "criterisquadreprefissate_catqua", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from premi where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                ScriviTabellaXml(writer, dTable, "premi", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from premi_catqua where IdPremi in ( Select id from premi where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "premi_catqua", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from premi_importi where IdPremi in ( Select id from premi where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "premi_importi", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gruppisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                ScriviTabellaXml(writer, dTable, "gruppisquadre", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gruppisquadre_catqua where idgruppisquadre in ( Select id from gruppisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "gruppisquadre_catqua", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gruppisquadre_dett where idgruppisquadre in ( Select id from gruppisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "gruppisquadre_dett", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gruppisquadre_giorni where idgruppisquadre in ( Select id from gruppisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "gruppisquadre_giorni", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from tracking where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                ScriviTabellaXml(writer, dTable, "tracking", 2);

                dTable = MainWindow._controller.EseguiQuery("Select * from gestgaredb.priorita_campi where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, dTable, "priorita_campi", 2);
                // Closes the Gara root before the document is ended.
                writer.WriteEndElement();



                writer.WriteEndDocument();
            }
            // Encrypts the finished XML into a .gg25 file with the same base name.
            MainWindow._controller.CriptaFile(filename + ".xml", filename + ".gg25", "<file-encryption-password>");
            // The unencrypted XML is removed, so only the .gg25 file stays in the folder. If
            // encryption throws, this line is not reached and the XML remains.
            File.Delete(filename + ".xml");
            MessageBox.Show("Elaborazione completata. Creato il file " + filename + ".gg25 nella cartella c:\\Gestgare25\\CopiaGara");
            // Email is sent only when the address box is non-blank after trimming.
            if (tEmail.Text.Trim() != "")
            {
                // The message box blocks until the user confirms, and only then does sending
                // start.
                MessageBox.Show("Invio copia gara per email, premi 'ok' per procedere");
                string html = "<p>Si inoltra copia gara della societa " + MainWindow.glo.codiceSocieta + " , Gara " + tAnno.Text + " - " + tGara.Text + "</p>";
                html += "<p>Inviato tramite GestGare25</p>";
                // The SMTP account user and password are read from the PostaCopiaGara section of
                // GestGareCMySQL.ini. Port 465 is the implicit-TLS SMTP port, and the encrypted
                // .gg25 file is the attachment.
                InviaEmailConAllegato("smtps.aruba.it", 465, MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "PostaCopiaGara", "Utente"), MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "PostaCopiaGara", "Password"), tEmail.Text, "Invio copia gara", html, filename + ".gg25");
                // The confirmation appears only when _ultimoInvioRiuscito is true after the send
                // call.
                if (_ultimoInvioRiuscito)
                    MessageBox.Show("Invio per email effettuato. Grazie. ");
            }

        }

        /// <summary>
        /// Runs any non-query SQL text on cn. The connection is opened only if it is closed and is
        /// left open afterwards, so the caller keeps ownership of closing it.
        /// </summary>
        private void esegui_insert_access(OleDbConnection cn, string sql)
        {
            try
            {
                OleDbCommand cmd = new OleDbCommand();
                if (cn.State == ConnectionState.Closed) cn.Open();
                cmd.Connection = cn;
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Errors are reported in a message box and not rethrown, so a failing statement
                // does not stop the caller's loop.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A new command for one row of the GestGare archive: Anno and Gara first, then each of colonne with its
        /// value in riga (none when riga is null).
        /// </summary>
        private OleDbCommand comando_access(string anno, int gara, DataRow riga, string[] colonne)
        {
            OleDbCommand cmd = new OleDbCommand();
            cmd.Parameters.AddWithValue("Anno", anno);
            cmd.Parameters.AddWithValue("Gara", gara);
            // The riga != null test sits in the loop condition, so a null row yields a command
            // with only Anno and Gara.
            for (int i = 0; riga != null && i < colonne.Length; i++)
            {
                // Names are trimmed both for the row lookup and for the parameter name. The insert
                // overload uses that parameter name as the column name. Example: colonne {
                // "Cognome", " Nome" } gives the parameters Anno, Gara, Cognome and Nome.
                cmd.Parameters.AddWithValue(colonne[i].Trim(), riga[colonne[i].Trim()]);
            }
            return cmd;
        }

        /// <summary>
        /// Adds to cmd the value of colonna in each of the first massimo rows of righe, as prefisso1, prefisso2, ...
        /// </summary>
        private void parametri_access(OleDbCommand cmd, string prefisso, DataTable righe, string colonna, int massimo)
        {
            // Stops at whichever is smaller, the row count or massimo. Example: prefisso "Giorno",
            // three rows and massimo 2 add Giorno1 and Giorno2 and skip the third row. An empty
            // table adds nothing.
            for (int i = 0; i < righe.Rows.Count && i < massimo; i++)
            {
                cmd.Parameters.AddWithValue(prefisso + (i + 1), righe.Rows[i][colonna]);
            }
        }

        /// <summary>
        /// Inserts one row into tabella on an OLE DB connection: the columns are the names of the command's
        /// parameters and the values their values, in the order they were added (Jet takes the ? placeholders by
        /// position). Errors are shown as by the other overload.
        /// </summary>
        private void esegui_insert_access(OleDbConnection cn, string tabella, OleDbCommand cmd)
        {
            string colonne = "";
            string valori = "";
            try
            {
                // Builds matching column and placeholder lists from the parameters already on cmd.
                // Example: parameters Anno, Gara, Nome give ([Anno], [Gara], [Nome]) and (?, ?,
                // ?). The brackets let column names that are reserved words, or that contain
                // spaces, pass through.
                for (int i = 0; i < cmd.Parameters.Count; i++)
                {
                    colonne = colonne + (i == 0 ? "[" : ", [") + cmd.Parameters[i].ParameterName + "]";
                    valori = valori + (i == 0 ? "?" : ", ?");
                }
                // As in the other overload, the connection is opened only when closed and is not
                // closed here.
                if (cn.State == ConnectionState.Closed) cn.Open();
                cmd.Connection = cn;
                cmd.CommandType = CommandType.Text;
                // The table name is concatenated as given and is not bracketed, unlike the column
                // names.
                cmd.CommandText = "insert into " + tabella + " (" + colonne + ") values (" + valori + ")";
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The table name is prefixed to the error text, so a failure can be traced to the
                // table whose insert failed.
                MessageBox.Show(tabella + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Fills a new DataSet through an OLE DB adapter. The result is a single table named
        /// "tabella", which callers read by that name or by index 0.
        /// </summary>
        private DataSet select_access(OleDbConnection cn, string sql)
        {
            DataSet dt = new DataSet();

            OleDbDataAdapter da = new OleDbDataAdapter();
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = cn;
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            da.SelectCommand = cmd;
            // Fill opens a closed connection itself and closes it again afterwards. There is no
            // try block here, so query errors reach the caller.
            da.Fill(dt, "tabella");
            return dt;

        }
    }
}
