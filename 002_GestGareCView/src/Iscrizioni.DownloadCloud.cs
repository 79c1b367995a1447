/*
 * Imports rows from the dtIscrittiIOL grid into gestgaredb.iscrizioni, prints registration lists
 * through an external program, searches shooter records, and bulk-creates placeholder
 * registrations for the current competition. The import validates each row that is not yet
 * imported and derives its next Progressivo. It looks up fees, gun, cartridge, squad and criteria
 * codes, then builds a single INSERT and adds per-day rows to ISCRIZIONI_GIORNI. It then flags the
 * source row through EseguiQueryGenericaRemoto. Every handler works on the year and competition
 * held in MainWindow.glo and goes through MainWindow._controller. The print handlers insert a
 * StampeTestata header and read back the highest id as its key, so that insert must come before
 * the read.
 */
namespace GestGareC_View;

using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GestGare25Utility;
using GestGareC_Controller;
using Microsoft.Win32;

/// <summary>
/// Logica di interazione per Iscrizioni.xaml
/// </summary>
public partial class Iscrizioni : Page, Interface1
{
    /// <summary>
    /// Each row is handled on its own: a row that fails a check shows a message and is skipped, and
    /// the loop goes on to the next one, so a run can import only part of the grid. A birth date
    /// that is not in dd/MM/yyyy format makes ParseExact throw, which ends the whole handler.
    /// </summary>
    private void bDownloadCloud_Click(object sender, RoutedEventArgs e)
    {
        MessageBoxResult messaggio;
        messaggio = MessageBox.Show("Stai procedendo all'importazione degli iscritti online. Sei sicuro di voler continuare??", "ATTENZIONE!", MessageBoxButton.YesNo,MessageBoxImage.Question);
        
        // Answering No returns before any query runs, so nothing is read or written.
        if (messaggio == MessageBoxResult.No) return;

        for (int i = 0; i < dtIscrittiIOL.Rows.Count; i++)
        {
            // Rows whose Importato column is "S" are skipped, so running the import again does not
            // insert them a second time.
            if (dtIscrittiIOL.Rows[i]["Importato"].ToString()!.Trim() == "S") continue;

            // Both ID and Giorno Iscrizione must parse as invariant integers, for example "12"
            // gives 12 while "" or "1a" fails. ID is needed at the end to flag the source row, and
            // Giorno Iscrizione becomes the GiornoIsc value.
            if (!int.TryParse(dtIscrittiIOL.Rows[i]["ID"].ToString()!.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int idIscrizioneIOL) ||
                !int.TryParse(dtIscrittiIOL.Rows[i]["Giorno Iscrizione"].ToString()!.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int giornoIscrizione))
            {
                MessageBox.Show("Dati di iscrizione non validi: " + dtIscrittiIOL.Rows[i]["Tiratore"].ToString()!.Trim() + ", Tessera: " + dtIscrittiIOL.Rows[i]["Tessera"].ToString()!.Trim());
                continue;
            }

            // Progressivo is one more than the highest one already stored for this year and
            // competition, or 1 when there is none. For example, a highest value of 57 gives 58.
            // It is read again for every row, so each insert sees the row inserted before it.
            int progressivo = 1;
            string sQuery = "select Progressivo from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " order by Progressivo desc limit 0,1";
            DataTable? dt = MainWindow._controller.EseguiQuery(sQuery);
            if (dt is { Rows.Count: > 0 })
            {
                progressivo = Convert.ToInt32(dt.Rows[0][0].ToString()!.Trim()) + 1;
            }

            // A Tessera already registered for this year and competition is rejected. The source
            // row is not flagged, so it stays pending and shows up again on the next run.
            sQuery = "select * from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and Tessera = '" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Tessera"].ToString()!.Trim()) + "'";
            DataTable? dt2 = MainWindow._controller.EseguiQuery(sQuery);
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                MessageBox.Show("Tiratore già iscritto: " + dtIscrittiIOL.Rows[i]["Tiratore"].ToString()!.Trim() + ", Tessera: " + dtIscrittiIOL.Rows[i]["Tessera"].ToString()!.Trim());
                continue;
            }
            
            string tp = dtIscrittiIOL.Rows[i]["Data di Nascita"].ToString();
            // The dd/MM/yyyy text is turned into a DateTime so that it can be written as
            // yyyy-MM-dd in the INSERT.
            DateTime t = DateTime.ParseExact(tp!, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            string emailIscritto = "";
            
            // The email is taken from the first iscrizioniparziali row with flagok = 1 for this
            // Tessera, and stays empty when there is no such row or the query returns null.
            sQuery = "select email from gestgareiol.iscrizioniparziali where Tessera = '" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Tessera"].ToString()!.Trim()) + "' and flagok = 1";
            DataTable? dti = MainWindow._controller.EseguiQueryRemoto(sQuery);
            if (dti != null)
            {
                if (dti.Rows.Count != 0)
                {
                    emailIscritto = dti.Rows[0][0].ToString()!.Trim();
                }
            }

            string dataNascita = t.ToString("yyyy-MM-dd");
            
            // The check against stored category and qualification runs only when programma2 has a
            // non-empty CompetitionCode for the year and competition shown in lAnno and lGara.
            sQuery = "Select CompetitionCode from gestgaredb.programma2 where Anno = '" + lAnno.Content?.ToString() + "' AND GARA='" + lGara.Content?.ToString() + "' and CompetitionCode <> '' and CompetitionCode is not null";
            DataTable? dt12 = MainWindow._controller.EseguiQuery(sQuery);
            if (dt12 is { Rows.Count: > 0 })
            {
                sQuery =
                    "SELECT * FROM quariza.tiratoritestata a, \r\n                        quariza.tiratoririga b where a.Tessera = b.Tessera and \r\n                        a.Tessera = '" +
                    MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Tessera"].ToString()!.Trim()) + "' and Specialita = '" + MainWindow.glo.specialita + "'";
                DataTable? dt9 = MainWindow._controller.EseguiQuery(sQuery);
                
                // When no stored record exists for the Tessera and glo.specialita, the row passes
                // without a check. Categoria must match exactly, while Qualifica is compared only
                // when the imported value is not empty. For example, imported "1" and "" against
                // stored "1" and "A" is accepted, but imported "1" and "B" is rejected.
                if (dt9 is { Rows.Count: > 0 })
                {
                    if (dtIscrittiIOL.Rows[i]["Categoria"].ToString()!.Trim() != dt9.Rows[0]["Categoria"].ToString()!.Trim() ||
                        (dtIscrittiIOL.Rows[i]["Qualifica"].ToString()!.Trim() != dt9.Rows[0]["Qualifica"].ToString()!.Trim() && dtIscrittiIOL.Rows[i]["Qualifica"].ToString()!.Trim() != ""))
                    {
                        MessageBox.Show("Categoria e/o Qualifica diverse da quelle memorizzate nel SIF. Impossibile memorizzare il tiratore. Dati registrati nel SIF: Categoria: " + dt9.Rows[0]["Categoria"] + " - Qualifica: " + dt9.Rows[0]["Qualifica"]);
                        continue;
                    }
                }
            }
            
            // The 24 listed columns are filled by the fragments appended below, in this order. Any
            // column added here needs its value appended at the matching point. Reiscrizione is
            // always '0'.
            sQuery = "Insert into gestgaredb.iscrizioni (IdGara, Anno,Gara,Progressivo, Reiscrizione, Cognome_Nome,Tessera,Data_Nascita, Categoria,Qualifica,Importo_Iscrizione,Importo_Rif_Reintegro,Importo_Servizio_Campo,Fucile,Cartucce,Societa,GiornoIsc,Sesso, MatPom, Squadra, Cat_Squadra, Criteri_Squadra, GruppoSorteggio, IndirizzoEmail) values (";
            sQuery += idgara + " , " + MainWindow.glo.anno.ToString() + " , " + MainWindow.glo.gara.ToString() + " , " + progressivo.ToString() + " , '0', ";
            sQuery += "'" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Tiratore"].ToString()!.Trim()) + "', ";
            sQuery += "'" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Tessera"].ToString()!.Trim()) + "', ";
            sQuery += "'" + MainWindow._controller.Safe(dataNascita) + "', ";
            sQuery += "'" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Categoria"].ToString()!.Trim()) + "', ";
            sQuery += "'" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Qualifica"].ToString()!.Trim()) + "', ";

            string sQuery1;
            
            // The fee is the fifth column, by position, of the matching importiiscrizioni row. The
            // comma is replaced by a dot so that "35,50" is written as 35.50.
            // Importo_Rif_Reintegro is always 0.00, and both fees are 0.00 when no row matches.
            sQuery1 = "select * from gestgaredb.importiiscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " +
                      MainWindow.glo.gara.ToString() +
                      " and   Categoria = '" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Categoria"].ToString()!.Trim()) + "' and Qualifica = '" +
                      MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Qualifica"].ToString()!.Trim()) + "'";
            DataTable? dt3 = MainWindow._controller.EseguiQuery(sQuery1);
            if (dt3 is { Rows.Count: > 0 })
            {
                sQuery = sQuery + dt3.Rows[0][4].ToString()!.Trim().Replace(",",".") + " ,0.00, ";
            }
            else
            {
                sQuery += "0.00, 0.00, ";
            }

            // The field service fee comes from programma for this competition, with the same
            // comma-to-dot conversion, and is 0.00 when no row is found.
            sQuery1 = "select Importo_Servizio_Campo from gestgaredb.programma where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();
            dt3 = MainWindow._controller.EseguiQuery(sQuery1);
            if (dt3 is { Rows.Count: > 0 })
            {
                sQuery = sQuery + dt3.Rows[0][0].ToString()!.Trim().Replace(",",".") + " , ";
            }
            else
            {
                sQuery += "0.00, ";
            }

            // The gun description is swapped for the first column of the matching tabfucili row,
            // or '' when the description is not found.
            sQuery1 = "select * from gestgaredb.tabfucili where Descrizione = '" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Fucile"].ToString()!.Trim()) + "'";
            DataTable? dt4 = MainWindow._controller.EseguiQuery(sQuery1);
            if (dt4 is { Rows.Count: > 0 })
            {
                sQuery = sQuery + "'" + dt4.Rows[0][0].ToString()!.Trim() + "' ,";
            }
            else
            {
                sQuery += "'', ";
            }
            // The cartridge description is resolved the same way against tabcartucce.
            sQuery1 = "select * from gestgaredb.tabcartucce where Descrizione = '" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Cartucce"].ToString()!.Trim()) + "'";
            dt4 = MainWindow._controller.EseguiQuery(sQuery1);
            if (dt4 is { Rows.Count: > 0 })
            {
                sQuery = sQuery + "'" + dt4.Rows[0][0].ToString()!.Trim() + "' ,";
            }
            else
            {
                sQuery += "'', ";
            }
            
            sQuery1 = "select * from quariza.societa where Codice = '" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Squadra"].ToString()!.Trim()) + "'";
            DataTable? dt5 = MainWindow._controller.EseguiQuery(sQuery1);
            // The squad keeps its raw code unless quariza.societa has that Codice. In that case
            // ragionesociale is used, cut to its first 50 characters when it is longer. Only names
            // of 50 characters or fewer have their hyphens removed.
            string squadraIscrizione = dtIscrittiIOL.Rows[i]["Squadra"].ToString()!.Trim();
            if (dt5 is { Rows.Count: > 0 })
            {
                if (dt5.Rows[0]["ragionesociale"].ToString()!.Trim().Length > 50)
                {
                    squadraIscrizione = dt5.Rows[0]["ragionesociale"].ToString()!.Trim().Substring(0, 50);
                }
                else
                {
                    squadraIscrizione = dt5.Rows[0]["ragionesociale"].ToString()!.Trim().Replace("-","");
                }
            }

            string categoriaSquadra = dtIscrittiIOL.Rows[i]["Categoria Squadra"].ToString()!.Trim().Replace("-","");
            // The criteria id defaults to "0" and is written unquoted. The prefixed-squads flag
            // takes precedence. Either way, the row with the highest ID for the year and
            // competition supplies the value, from IDCriterio or from Id depending on the table.
            string criterisquadra = "0";

            if (MainWindow.glo.squadrePrefissate == 1)
            {
                sQuery1 = "select * from gestgaredb.criterisquadreprefissate where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by ID DESC limit 0,1";
                DataTable? dt6 = MainWindow._controller.EseguiQuery(sQuery1);
                if (dt6 is { Rows.Count: > 0 })
                {
                    criterisquadra = dt6.Rows[0]["IDCriterio"].ToString()!.Trim();
                }
            }
            else
            {
                if (MainWindow.glo.squadreNonPrefissate == 1)
                {
                    sQuery1 = "select * from gestgaredb.criterisquadre where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by ID DESC limit 0,1";
                    DataTable? dt6 = MainWindow._controller.EseguiQuery(sQuery1);
                    if (dt6 is { Rows.Count: > 0 })
                    {
                        criterisquadra = dt6.Rows[0]["Id"].ToString()!.Trim();
                    }
                }
            }

            // The last nine values follow the column list: society, GiornoIsc, a fixed Sesso 'M',
            // MatPom, squad, squad category, criteria, draw group and email.
            sQuery = sQuery + "'" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Societa"].ToString()!.Trim()) + "', " + 
                              giornoIscrizione.ToString(CultureInfo.InvariantCulture) + " ,'M', '" + 
                              MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["MatPom"].ToString()!.Trim()) + "', '" +
                              MainWindow._controller.Safe(squadraIscrizione) + "', '" + 
                              MainWindow._controller.Safe(categoriaSquadra) + "', " + 
                              criterisquadra + ", '" + 
                              MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Gruppo Sorteggio"].ToString()!.Trim()) + "', '" +
                              MainWindow._controller.Safe(emailIscritto) +
                              "');";
            MainWindow._controller.EseguiQueryGenerica(sQuery);

            // The row with the highest ID for this year and competition is read back, and its
            // first column is taken as the key of the record just inserted. ISCRIZIONI_GIORNI rows
            // are linked to that key.
            sQuery = "select * from gestgaredb.iscrizioni where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " order by ID desc limit 0,1";
            DataTable? dt14 = MainWindow._controller.EseguiQuery(sQuery);
            string codiceiscrizione = dt14!.Rows[0][0].ToString()!.Trim();

            // With scorrere on, the shooter is placed in one batterieonline slot for one day.
            // Otherwise a day row is created for every day of the competition.
            if (MainWindow.glo.scorrere == 1)
            {
                // The slot is matched on the day selected in cGiorno (index plus one), the row's
                // Ora and Campo, and DataCorr equal to the combo's text. When nothing matches, no
                // day row or slot update is made, but the source row is still flagged below.
                int campo = int.Parse(dtIscrittiIOL.Rows[i]["Campo"].ToString()!.Trim(), CultureInfo.InvariantCulture);
                sQuery = "SELECT * FROM gestgaredb.batterieonline where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and \r\n" +
                         "                        Giorno = " + (cGiorno.SelectedIndex + 1) + " and Orario = '" + MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Ora"].ToString()!.Trim()) +
                         "' and Campo = " + campo.ToString(CultureInfo.InvariantCulture) + " and DataCorr = '" + cGiorno.Text + "'";
                DataTable? dt21 = MainWindow._controller.EseguiQuery(sQuery);
                if (dt21!.Rows.Count > 0)
                {
                    int giornoScorrere = int.Parse(dtIscrittiIOL.Rows[i]["Giorno Scorrere"].ToString()!.Trim(), CultureInfo.InvariantCulture);
                    int posizione = int.Parse(dtIscrittiIOL.Rows[i]["Posizione"].ToString()!.Trim(), CultureInfo.InvariantCulture);
                    sQuery = "SELECT * FROM ISCRIZIONI_GIORNI WHERE IdIscrizioni = " + codiceiscrizione + " AND GIORNO=" 
                                + giornoScorrere.ToString(CultureInfo.InvariantCulture);
                    DataTable? dt24 = MainWindow._controller.EseguiQuery(sQuery);
                    // The day row is added only when none exists yet for this key and Giorno
                    // Scorrere, which avoids duplicates.
                    if (dt24!.Rows.Count == 0)
                    {
                        // A one-row table is built with a row added first and a value set after
                        // each column is added. EseguiQueryDT receives it together with the target
                        // table name. Squad, position and pettorale start at 0, and Specifica
                        // starts as "Q".
                        DataTable DTKey1 = new DataTable("DTKey1");

                        DTKey1.Rows.Add();
                        DTKey1.Columns.Add("IdIscrizioni", typeof(int));
                        DTKey1.Rows[0]["IdIscrizioni"] = Convert.ToInt32(codiceiscrizione);
                        DTKey1.Columns.Add("Giorno", typeof(int));
                        DTKey1.Rows[0]["Giorno"] = Convert.ToInt32(dtIscrittiIOL.Rows[i]["Giorno Scorrere"].ToString()!.Trim());
                        DTKey1.Columns.Add("N_Squadra", typeof(int));
                        DTKey1.Rows[0]["N_Squadra"] = 0;
                        DTKey1.Columns.Add("N_Posizione", typeof(int));
                        DTKey1.Rows[0]["N_Posizione"] = 0;
                        DTKey1.Columns.Add("Pettorale", typeof(int));
                        DTKey1.Rows[0]["Pettorale"] = 0;
                        DTKey1.Columns.Add("Specifica", typeof(string));
                        DTKey1.Rows[0]["Specifica"] = "Q";
                        MainWindow._controller.EseguiQueryDT("Iscrizioni_Giorni", DTKey1);
                    }
                    
                    MainWindow._controller._02_AggiornaStatoBatterieGlobale(Convert.ToInt32(idProgramma), Convert.ToInt32(dtIscrittiIOL.Rows[i]["Giorno Scorrere"].ToString()!.Trim()));
                    // The squad number comes from the matched batterieonline row, and the
                    // position, Ora and Giorno come from the imported row.
                    _01_AggiornaBatteriaScorrereIOL(progressivo,"0",Convert.ToInt32(dt21.Rows[0]["Squadra"].ToString()!.Trim()),Convert.ToInt32(dtIscrittiIOL.Rows[i]["Posizione"].ToString()!.Trim()),
                        dtIscrittiIOL.Rows[i]["Ora"].ToString()!.Trim(),dtIscrittiIOL.Rows[i]["Giorno"].ToString()!.Trim());

                    // The slot columns are chosen by position. For example, posizione 3 and
                    // progressivo 58 set Progressivo3 = 58 and Reiscrizione3 = '0' on the matching
                    // battery row.
                    sQuery = "update gestgaredb.batterieonline set Progressivo" + posizione.ToString(CultureInfo.InvariantCulture) + " = " + progressivo.ToString() + ", Reiscrizione" + posizione.ToString(CultureInfo.InvariantCulture) + " = '0'  where anno = " +
                             MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and \r\n                        Giorno = " + (cGiorno.SelectedIndex + 1) + " and Orario = '" +
                             MainWindow._controller.Safe(dtIscrittiIOL.Rows[i]["Ora"].ToString()!.Trim()) +
                             "' and Campo = " + campo.ToString(CultureInfo.InvariantCulture);
                    MainWindow._controller.EseguiQueryGenerica(sQuery);
                }
            }
            else
            {
                // The day count is datediff of end and start plus one, so a competition whose
                // start and end are two days apart gives three days and g runs from 1 to 3.
                sQuery = "select datediff(data_fine,data_inizio) + 1 from gestgaredb.programma where Anno = "+ MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();
                DataTable? dt71 = MainWindow._controller.EseguiQuery(sQuery);
                for (int g = 1; g <= Convert.ToInt32(dt71!.Rows[0][0].ToString()!.Trim()); g++)
                {
                    sQuery = "SELECT * FROM ISCRIZIONI_GIORNI WHERE IdIscrizioni = " + codiceiscrizione + " AND GIORNO=" + g;
                    DataTable? dt41 = MainWindow._controller.EseguiQuery(sQuery);
                    // An existing row for the same key and day is left untouched, and only missing
                    // days are added.
                    if (dt41!.Rows.Count == 0)
                    {
                        DataTable DTKey1 = new DataTable("DTKey1");

                        DTKey1.Rows.Add();
                        DTKey1.Columns.Add("IdIscrizioni", typeof(int));
                        DTKey1.Rows[0]["IdIscrizioni"] = Convert.ToInt32(codiceiscrizione);
                        DTKey1.Columns.Add("Giorno", typeof(int));
                        DTKey1.Rows[0]["Giorno"] = g;
                        DTKey1.Columns.Add("N_Squadra", typeof(int));
                        DTKey1.Rows[0]["N_Squadra"] = 0;
                        DTKey1.Columns.Add("N_Posizione", typeof(int));
                        DTKey1.Rows[0]["N_Posizione"] = 0;
                        DTKey1.Columns.Add("Pettorale", typeof(int));
                        DTKey1.Rows[0]["Pettorale"] = 0;
                        DTKey1.Columns.Add("Specifica", typeof(string));
                        DTKey1.Rows[0]["Specifica"] = "Q";
                        MainWindow._controller.EseguiQueryDT("Iscrizioni_Giorni", DTKey1);
                    }                    
                }
            }
            
            // FlagAgg = 'S' on the source row is what the print query below reads back as
            // Importato, which keeps this row from being imported again. It runs only when the row
            // got past every check above.
            sQuery = "update gestgareiol.iscrizioni set FlagAgg = 'S' where ID = " + idIscrizioneIOL.ToString(CultureInfo.InvariantCulture);
            MainWindow._controller.EseguiQueryGenericaRemoto(sQuery);
        }
        
        // Both grids are reloaded once, after the whole loop, so the new registrations and flags
        // appear together.
        popolaiscritti();
        popolaiscrittiiol();
        MessageBox.Show("Elaborazione completata");
    }

    /// <summary>
    /// The import grid is reloaded for the newly chosen day, and the import also reads cGiorno when
    /// it matches battery slots.
    /// </summary>
    private void cGiorno_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        popolaiscrittiiol();
    }

    private void tCodiceSocieta_TextChanged(object sender, TextChangedEventArgs e)
    {
        // The discount is loaded only on an exact, case-sensitive match with glo.codiceSocieta,
        // and any other text resets it to "0". When the query finds no row, the current text is
        // left as it is.
        if (MainWindow.glo.codiceSocieta == tCodiceSocieta.Text.ToString())
        {
            DataTable? dt = MainWindow._controller.EseguiQuery("SELECT SCONTO_SOCI FROM PROGRAMMA WHERE ID=" + MainWindow.glo.idgara.ToString());
            if (dt is { Rows.Count: > 0 })tScontoSoci.Text = dt.Rows[0][0].ToString()!.Trim();
        }
        else
        {
            tScontoSoci.Text = "0";
        }                
    }

    private void bStampaIscrittiIOL_Click(object sender, RoutedEventArgs e)
    {
        string tipostampa = MainWindow.glo.tipoStampa;
        // The aliases give the same column names that the import reads from dtIscrittiIOL. Gruppo
        // Sorteggio takes the first matching TesseraIscrittore. cbFiltroIOL index 1 keeps only
        // imported rows, index 2 keeps rows with FlagAgg null or 'N', and any other index keeps
        // all rows.
        string sQuery = "SELECT ID," +
                        "                    Cognome_Nome 'Tiratore'," +
                        "                    Tessera," +
                        "                    Societa_tessera 'Societa'," +
                        "                    DATE_FORMAT(Data_Nascita, '%d/%m/%Y') 'Data di Nascita'," +
                        "                    Categoria," +
                        "                    Qualifica," +
                        "                    Squadra," +
                        "                    Cat_Squadra 'Categoria Squadra'," +
                        "                    Fucile," +
                        "                    Cartucce," +
                        "                    Giorno," +
                        "                    Giorno_Scorrere 'Giorno Scorrere'," +
                        "                    Ora," +
                        "                    Campo," +
                        "                    Posizione," +
                        "                    Note, " +
                        "                    FlagAgg 'Importato' ," +
                        "(Select TesseraIscrittore from gestgareiol.iscrizionegruppisorteggio b where b.Anno = " + MainWindow.glo.anno.ToString() + " and b.Gara = " + MainWindow.glo.gara.ToString() + " and Societa = '" + MainWindow.glo.codiceSocieta + "' and b.TesseraIscritto = a.Tessera limit 0,1) 'Gruppo Sorteggio'," +
                        "                    GiornoIsc 'Giorno Iscrizione'," +
                        "                    MatPom" +
                        "                FROM" +
                        "                    gestgareiol.iscrizioni a where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Societa_Gara = '" + MainWindow.glo.codiceSocieta + "' " +
                        (cbFiltroIOL.SelectedIndex == 1 ? " and FlagAgg = 'S' " :cbFiltroIOL.SelectedIndex == 2 ?" and (FlagAgg is null or FlagAgg = 'N') " : "") + "";
        
        // With scorrere on, only rows whose Giorno_Scorrere equals the selected day index plus one
        // are printed.
        if (MainWindow.glo.scorrere == 1)
        {
            sQuery = sQuery + " and Giorno_Scorrere = " + (cGiorno.SelectedIndex + 1).ToString() + " ";
        }

        // The sort depends on cOrdineStampa: name, ID, draw group, squad, or registration day
        // followed by MatPom. Any other index sorts by name.
        switch (cOrdineStampa.SelectedIndex)
        {
            case 0:
                sQuery += "order by Cognome_Nome";
                break;
            case 1:
                sQuery += "order by ID";
                break;
            case 2:
                sQuery = sQuery + "order by (Select TesseraIscrittore from gestgareiol.iscrizionegruppisorteggio b where b.Anno = " + MainWindow.glo.anno.ToString() + " and b.Gara = " + MainWindow.glo.gara.ToString() + " and Societa = '" +
                         MainWindow.glo.codiceSocieta + "' and b.TesseraIscritto = a.Tessera limit 0,1);";
                break;
            case 3:
                sQuery += "order by Squadra";
                break;
            case 4:    
                sQuery += "order by GiornoIsc, MatPom";
                break;
            default:
                sQuery += "order by Cognome_Nome";
                break;
        }

        DataTable? dt2 = MainWindow._controller.EseguiQueryRemoto(sQuery);

        sQuery = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('STAMPA ISCRITTI IOL','iscrittiiol')";
        bool xBool = MainWindow._controller.EseguiQueryGenerica(sQuery);
        // The header id is taken as the highest id in stampetestata, so it must be read after the
        // header insert above.
        DataTable? dt1 = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
        // Each row becomes one stamperiga line, with i as its sequence number. The line is
        // year|competition| followed by every column except ID, with pipes in values turned into
        // spaces, and ends with mnstmp-year-competition|. Single quotes are escaped with a
        // backslash.
        for (int i = 0; i < dt2!.Rows.Count; i++)
        {
            string sValore = "";
            sValore = lAnno.Content?.ToString() + "|" + lGara.Content?.ToString() + "|";
            for (int j = 1; j < dt2.Columns.Count; j++)
            {
                sValore = sValore + dt2.Rows[i][j].ToString()!.Trim().Replace('|', ' ') + "|";
            }
            sValore = sValore + "mnstmp-" + lAnno.Content?.ToString() + "-" + lGara.Content?.ToString() + "|";
            sQuery = "insert into gestgaredb.stamperiga values (" + dt1!.Rows[0][0].ToString()!.Trim() + " , " + i.ToString() + ", '" + sValore.Replace("'", "\\'") + "')";
            xBool = MainWindow._controller.EseguiQueryGenerica(sQuery);
        }
        Process p = new Process();
        // The print program's path and logo are read from the Generale section of
        // gestgarecstampe.ini.
        string pathStampa = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
        string logoPath = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
        p.StartInfo.FileName = pathStampa;
        // The program receives one argument: the Base64 of the UTF-8 text
        // headerId|iscrittiiol|logo||tipoStampa.
        byte[] bytes2 = Encoding.UTF8.GetBytes(dt1!.Rows[0][0].ToString()!.Trim() + "|iscrittiiol|" + logoPath + "||" + tipostampa);
        p.StartInfo.Arguments = Convert.ToBase64String(bytes2);
        p.Start();
        
        // The message appears right after the process starts, without waiting for the print to
        // finish.
        MessageBox.Show("Elaborazione completata");
    }

    private void bStampaMatPom_Click(object sender, RoutedEventArgs e)
    {
        string tipostampa = MainWindow.glo.tipoStampa;
        string sQuery = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('STAMPA ISCRITTI IOL','iscrittiiol')";
        bool xBool = MainWindow._controller.EseguiQueryGenerica(sQuery);
        DataTable? dt1 = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
        // A single line is stored under the new header, with sequence 1 and the competition id as
        // its value.
        sQuery = "insert into gestgaredb.stamperiga values (" + dt1!.Rows[0][0].ToString()!.Trim() + " , 1, '" + MainWindow.glo.idgara.ToString() + "')";
        xBool = MainWindow._controller.EseguiQueryGenerica(sQuery);
        Process p = new Process();
        string pathStampa = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
        string logoPath = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
        p.StartInfo.FileName = pathStampa;
        // The argument starts with the competition id rather than the header id, and names the
        // iscrittimatpomgio function.
        byte[] bytes2 = Encoding.UTF8.GetBytes(MainWindow.glo.idgara.ToString() + "|iscrittimatpomgio|" + logoPath + "||" + tipostampa);
        p.StartInfo.Arguments = Convert.ToBase64String(bytes2);
        p.Start();
        
        MessageBox.Show("Elaborazione completata");        
    }

    private void bCambioPosizione_Click(object sender, RoutedEventArgs e)
    {
        // The registration view is cleared before the squad grid window opens. Show does not wait
        // for that window to close.
        _02_ClearIscritti();
        var s = new SitSquadreGriglia();
        s.Show();
    }

    /// <summary>
    /// The filter choice is read only when the IOL print builds its query, so changing it does
    /// nothing by itself.
    /// </summary>
    private void cbFiltroIOL_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        
    }

     private void cercaTiratore_Click(object sender, RoutedEventArgs e)
    {
        // The result grid is made visible before the query runs and stays visible even when the
        // query returns null.
        dgFiltroTiratori.Visibility = Visibility.Visible;
        // Names match by prefix and Tessera by substring, so empty boxes list every shooter.
        // Category and qualification are the first quariza.tiratoririga rows for
        // codice_specialita, and the region is resolved through comuni and province.
        DataTable? dt = MainWindow._controller.EseguiQuery("select Cognome_Nome 'Tiratore', Tessera,DATE_FORMAT(Data_Nascita,'%d/%m/%Y') 'Data di Nascita', (select Categoria from quariza.tiratoririga b where a.Tessera = b.Tessera and Specialita = '" +
                                                           codice_specialita + "' limit 0,1) 'Categoria', \r\n                (select Qualifica from quariza.tiratoririga b where a.Tessera = b.Tessera and Specialita = '" +
                                                           codice_specialita + "' limit 0,1) 'Qualifica' ,\r\n                a.Societa 'Codice Soc', b.ragionesociale 'Descrizione Soc', (select d.Regione from quariza.comuni c, quariza.province d where c.Provincia = d.codice and \r\n                c.CodiceIstat = b.codiceistat limit 0,1) 'Regione', a.Anno, a.Sesso \r\n                from quariza.tiratoritestata a, quariza.societa b where Cognome_Nome like '" +
                                                           sqlEsc(tCognome_Nome.Text) + "%' and a.Societa = b.codice and a.Tessera like '%" + sqlEsc(tTessera.Text) + "%' order by Cognome_Nome");
        if (dt == null) return;
        dgFiltroTiratori.ItemsSource = dt.DefaultView;
    }

    private void bGeneraIscrittiAnonimi_Click(object sender, RoutedEventArgs e)
    {
        var n = 10;
        // The starting value 10 is replaced by TryParse, and text that is not a number leaves n at
        // 0, which leads to the prompt below.
        xBool = int.TryParse(tNIscrittiCasuali.Text, out n);
        if (n == 0)
        {
            MessageBox.Show("Inserire il numero di iscritti da generare");
            tNIscrittiCasuali.Focus();
        }
        else
        {
            Mouse.OverrideCursor = Cursors.Wait;
            string sQuery = "SELECT * FROM ISCRIZIONI WHERE IDgara=" + MainWindow.glo.idgara.ToString() + " ORDER BY PROGRESSIVO DESC";
            DataTable? dt = MainWindow._controller.EseguiQuery(sQuery);
            int progressivo = 0;
            var cCategoria = cCategoria_Test.Text.Trim();
            // An empty category, or one longer than one character, is replaced by "3".
            if (cCategoria == "" | cCategoria.Length > 1)
            {
                MessageBox.Show("Attenzione, Categoria non indicata.. verrà assunta categoria = 3");
                cCategoria = "3";
            }

            var cQualifica = cQualifica_Test.Text.Trim();
            // A qualification longer than three characters is dropped.
            if (cQualifica.Length > 3) cQualifica = "";
            // Numbering continues from the highest Progressivo of this competition, or from 0 when
            // it has none. For example, with 40 already stored and n = 5, rows 41 to 45 are
            // created as SHOT41/TESS41 through SHOT45/TESS45.
            if (dt!.Rows.Count > 0) progressivo = Convert.ToInt32(dt.Rows[0]["Progressivo"]);
            for (int i = 0; i < n; i++)
            {
                progressivo += 1;
                DataTable DTKey = new DataTable();
                DTKey.Rows.Add();

                DTKey.Columns.Add("IdGara", typeof(int));
                DTKey.Rows[0]["IdGara"] = MainWindow.glo.idgara;

                DTKey.Columns.Add("Anno", typeof(int));
                DTKey.Rows[0]["Anno"] = MainWindow.glo.anno;

                DTKey.Columns.Add("Gara", typeof(int));
                DTKey.Rows[0]["Gara"] = MainWindow.glo.gara;

                DTKey.Columns.Add("Progressivo", typeof(int));
                DTKey.Rows[0]["Progressivo"] = progressivo;

                DTKey.Columns.Add("Reiscrizione", typeof(string));
                DTKey.Rows[0]["Reiscrizione"] = "0";

                DTKey.Columns.Add("Cognome_Nome", typeof(string));
                DTKey.Rows[0]["Cognome_Nome"] = "SHOT" + progressivo.ToString();

                DTKey.Columns.Add("Tessera", typeof(string));
                DTKey.Rows[0]["Tessera"] = "TESS" + progressivo.ToString();

                DTKey.Columns.Add("bibNumber", typeof(int));
                DTKey.Rows[0]["bibNumber"] = 0;

                DTKey.Columns.Add("Codice_Regione_Tessera", typeof(string));
                DTKey.Rows[0]["Codice_Regione_Tessera"] = "PG";

                DTKey.Columns.Add("Categoria", typeof(string));
                DTKey.Rows[0]["Categoria"] = cCategoria;

                DTKey.Columns.Add("Qualifica", typeof(string));
                DTKey.Rows[0]["Qualifica"] = cQualifica;

                DTKey.Columns.Add("Nazione", typeof(string));
                DTKey.Rows[0]["Nazione"] = "ITA";

                DTKey.Columns.Add("Sesso", typeof(string));
                DTKey.Rows[0]["Sesso"] = "M";

                DTKey.Columns.Add("Importo_Iscrizione", typeof(decimal));
                DTKey.Rows[0]["Importo_Iscrizione"] = 0;

                DTKey.Columns.Add("Sconto_Soci", typeof(decimal));
                DTKey.Rows[0]["Sconto_Soci"] = 0;

                DTKey.Columns.Add("Fucile", typeof(string));
                DTKey.Rows[0]["Fucile"] = "";

                DTKey.Columns.Add("Cartucce", typeof(string));
                DTKey.Rows[0]["Cartucce"] = "";

                DTKey.Columns.Add("Importo_Servizio_Campo", typeof(decimal));
                DTKey.Rows[0]["Importo_Servizio_Campo"] = 0;

                DTKey.Columns.Add("Calibro", typeof(decimal));
                DTKey.Rows[0]["Calibro"] = 0;

                DTKey.Columns.Add("Giorni", typeof(int));
                // The day count comes from the page field giorniDiDifferenza.
                DTKey.Rows[0]["Giorni"] = giorniDiDifferenza;                

                DTKey.Columns.Add("Data_Nascita", typeof(string));
                DTKey.Rows[0]["Data_Nascita"] = "1980-01-01";

                DTKey.Columns.Add("Societa", typeof(string));
                DTKey.Rows[0]["Societa"] = "ZZ99";
                
                DTKey.Columns.Add("Squadra", typeof(string));
                DTKey.Rows[0]["Squadra"] = "";
                
                DTKey.Columns.Add("Cat_Squadra", typeof(string));
                DTKey.Rows[0]["Cat_Squadra"] = "";
                
                DTKey.Columns.Add("Criteri_Squadra", typeof(int));
                DTKey.Rows[0]["Criteri_Squadra"] = 1;

                DTKey.Columns.Add("MatPom", typeof(string));
                
                DTKey.Columns.Add("IndirizzoEMail", typeof(string));
                
                // MatPom is filled only when glo.MatPom is set, with "P" when rbPome1 is checked
                // and "M" otherwise, and is left null when the flag is off. IndirizzoEMail is
                // never assigned.
                if (MainWindow.glo.MatPom)
                    if (rbPome1.IsChecked == true)
                        DTKey.Rows[0]["MatPom"] = "P";
                    else
                        DTKey.Rows[0]["MatPom"] = "M";
                
                DTKey.Columns.Add("GiornoIsc", typeof(int));
                DTKey.Rows[0]["GiornoIsc"] = 0;
                
                // GiornoIsc becomes 1 only when glo.Isc_2Giorno is set and rb2giorno is checked,
                // and stays 0 otherwise.
                if (MainWindow.glo.Isc_2Giorno)
                    if (rb2giorno.IsChecked == true)
                        DTKey.Rows[0]["GiornoIsc"] = 1;

                DTKey.Columns.Add("GruppoSorteggio", typeof(string));
                DTKey.Rows[0]["GruppoSorteggio"] = "";

                DTKey.Columns.Add("EscludeReintegro", typeof(string));
                DTKey.Rows[0]["EscludeReintegro"] = "0";
                
                DTKey.Columns.Add("Status", typeof(int));
                DTKey.Rows[0]["Status"] = 0;
                // Each placeholder is written on its own through _02C_ScriviIscrizioni with a
                // fresh one-row table.
                xBool = MainWindow._controller._02C_ScriviIscrizioni(DTKey);
            }

            popolaiscritti();
            // After the refresh, aggiorna_iscritti is set to 1 and the wait cursor set earlier is
            // cleared. The count shown is the last Progressivo, 45 in the example above.
            MainWindow.aggiorna_iscritti = 1;
            Mouse.OverrideCursor = null;
            MessageBox.Show("Operazione completata. In totale ci sono " + progressivo.ToString() + " iscritti");
        }
    }            
}
