/*
 * Reads a competition from the database by year and competition number into DataTables passed by
 * reference. Both methods first resolve the programma Id from Anno and Gara, then load every child
 * table by that Id. A missing competition, a null child table or an exception, which is logged
 * through _99_ScriviErrore, gives false, and any tables already assigned before the failure stay
 * assigned. LeggiGara returns the header and its lists, and LeggiGaraDettagli returns the field
 * layout: rotation per series, field per sequence and field groups.
 */
using System;
using System.Data;

namespace GestGareC_Controller
{
    public partial class UserController
    {
        // Gara (programma) con giorni, categorie, qualifiche, classifiche speciali e gruppi di classifica.
        // false se la gara non esiste.
        public bool LeggiGara(int anno, int gara, ref DataTable dtGara, ref DataTable dtGiorni, ref DataTable dtCategorie,
            ref DataTable dtQualifiche, ref DataTable dtClaSpeciali, ref DataTable dtGruppi)
        {
            try
            {
                // Modalita shows 'Sorteggio' when Sorteggio is 'S' and 'Scorrere' otherwise.
                // Totale_Giorni counts days inclusively, so a competition from the 10th to the
                // 12th gives 2 + 1 = 3.
                dtGara = Seleziona("select p.*, if(p.Sorteggio = 'S', 'Sorteggio', 'Scorrere') Modalita, datediff(p.Data_Fine, p.Data_Inizio) + 1 Totale_Giorni " +
                    "from programma p where Anno = @p0 and Gara = @p1", anno, gara);
                if (dtGara == null || dtGara.Rows.Count == 0) return false;
                // Only the first matching program is used, and its Id keys every child query
                // below.
                int id = Convert.ToInt32(dtGara.Rows[0]["Id"]);
                // Days are ordered by Giorno so that row order follows the competition days.
                dtGiorni = Seleziona("select * from programma_giorni where IdProgramma = @p0 order by Giorno", id);
                dtCategorie = Seleziona("select * from programma_categorie where idProgramma = @p0", id);
                dtQualifiche = Seleziona("select * from programma_qualifiche where idprogramma = @p0", id);
                dtClaSpeciali = Seleziona("select * from programma_claspeciali where idprogramma = @p0", id);
                // Scelte joins each choice as "categoria;qualifica|" with no other separator, e.g.
                // "A;X|B;Y|", which is the format _01C_ScriviGara splits when saving. A group with
                // no choices gets NULL.
                dtGruppi = Seleziona("select Gruppo 'Codice Gruppo', Descrizione, TipoFinale 'Tipo Finale', " +
                    "(select group_concat(concat(Categoria, ';', Qualifica, '|') separator '') from gruppi_catqua c where c.idgruppi = g.id) 'Scelte', " +
                    "Online 'Pubblica Online', GruppoPriorita 'Gruppo Priorità' from gruppi g where IdGara = @p0 order by Gruppo", id);
                // A null child table counts as a failure even though the header was found.
                return dtGiorni != null && dtCategorie != null && dtQualifiche != null && dtClaSpeciali != null && dtGruppi != null;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(0, "UserController", "LeggiGara", ex.Message);
                return false;
            }
        }

        // Rotazione dei campi per serie (colonna 3 = campi "c1|c2|..."), campi della gara (colonne della griglia campi della pagina Programma),
        // gruppi di campi (colonna 5 = gruppo, Campo = campi "c1|c2|...", colonna 8 Prog = sequenze "s1|s2|...")
        public bool LeggiGaraDettagli(string anno, string gara, ref DataTable dtRotazione, ref DataTable dtCampi, ref DataTable dtGruppiCampi)
        {
            try
            {
                DataTable dt = Seleziona("select Id from programma where Anno = @p0 and Gara = @p1", anno, gara);
                // Anno and Gara arrive as strings and are bound as such; when nothing matches, the
                // method returns false.
                if (dt == null || dt.Rows.Count == 0) return false;
                int id = Convert.ToInt32(dt.Rows[0][0]);
                // Campi lists the fields of each series in Progressivo order joined by '|', e.g.
                // "3|1|2".
                dtRotazione = Seleziona("select N_Serie, Giorno, MatPom, " +
                    "(select group_concat(Campo order by Progressivo separator '|') from sequenzacampi_dett d where d.id_sequenzacampi = s.id) 'Campi' " +
                    "from sequenzacampi s where idGara = @p0 order by N_Serie", id);
                dtCampi = Seleziona("select Sequenza 'Progressivo Campo', Campo 'Valore Assegnato' from programma_campi where idprogramma = @p0 order by Sequenza", id);
                // Only the latest seqimpostata of the program (highest id) is read, one row per
                // Grupposequenza. Campo and Prog list fields and sequences in Progressivo order.
                // GROUP_CONCAT skips NULLs, so a sequence without an assigned field appears in
                // Prog but not in Campo.
                dtGruppiCampi = Seleziona("select s.id, s.IdGara, s.Anno, s.Gara, s.SequenzaCampiClass, q.Grupposequenza, s.GruppiCampi, " +
                    "group_concat(c.Campo order by q.Progressivo separator '|') 'Campo', group_concat(q.sequenza order by q.Progressivo separator '|') 'Prog' " +
                    "from seqimpostata s join seqimpostata_sequenza q on q.Id_SeqImpostata = s.id left join programma_campi c on c.idprogramma = s.IdGara and c.Sequenza = q.sequenza " +
                    "where s.id = (select max(id) from seqimpostata where IdGara = @p0) group by q.Grupposequenza order by q.Grupposequenza", id);
                return dtRotazione != null && dtCampi != null && dtGruppiCampi != null;
            }
            catch (Exception ex)
            {
                _99_ScriviErrore(0, "UserController", "LeggiGaraDettagli", ex.Message);
                return false;
            }
        }
    }
}
