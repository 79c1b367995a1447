using System;
using System.Data;
using System.Windows;
using System.Windows.Media;
using GestGareC_Controller;
using GestGareC_Model;

namespace GestGare25_VS.Class
{
    /// <summary>
    /// Funzioni di servizio comuni a finestre e tabelloni.
    /// </summary>
    public static class clsFunction
    {
        /// <summary>
        /// Colore salvato come testo "A;R;G;B;" (già diviso sul ';'). Senza separatori resta nero.
        /// </summary>
        public static System.Drawing.Color EstraiColore(string[] ColoreParts)
        {
            if (ColoreParts.Length > 1)
                return System.Drawing.Color.FromArgb(Convert.ToByte(ColoreParts[0]), Convert.ToByte(ColoreParts[1]), Convert.ToByte(ColoreParts[2]), Convert.ToByte(ColoreParts[3]));
            return System.Drawing.Color.Black;
        }

        /// <summary>
        /// Testo dello stato del monitor (0 escluso, 1 classifica, 2 ordine di tiro, 3 messaggistica);
        /// lingua 4 italiano, altrimenti inglese.
        /// </summary>
        public static string SetStatusMonitor(int st, int lingua)
        {
            string[] it = { "ESCLUSO", "CLASSIFICA", "ORDINE DI TIRO", "MESSAGGISTICA" };
            string[] en = { "EXCLUDED", "RANKING", "SHOOTING ORDER", "MESSAGING" };
            return lingua == 4 ? it[st] : en[st];
        }

        /// <summary>
        /// Icona 16x16 dello stato (un ImageSource): rossa se escluso, verde se il monitor mostra qualcosa.
        /// </summary>
        public static object SetImageAlert16(int st)
        {
            Brush colore = st > 0 ? Brushes.LimeGreen : Brushes.Red;
            DrawingImage img = new DrawingImage(new GeometryDrawing(colore, null, new EllipseGeometry(new Point(8, 8), 8, 8)));
            img.Freeze();
            return img;
        }

        /// <summary>
        /// Codice della specialità dalla descrizione (gestgaredb.tabspecialita); un codice resta com'è.
        /// </summary>
        public static string CodSpe(string Specialita)
        {
            DataTable dt = UserController.EseguiQuery_VS("select Codice, Descrizione from gestgaredb.tabspecialita");
            foreach (DataRow r in dt.Rows)
                if (r["Descrizione"].ToString().Trim() == Specialita.Trim()) return r["Codice"].ToString().Trim();
            return Specialita;
        }

        /// <summary>
        /// Descrizione della specialità dal codice (gestgaredb.tabspecialita); senza riga resta il codice.
        /// </summary>
        public static string DesSpe(string CodiceSpecialita)
        {
            DataTable dt = UserController.EseguiQuery_VS("select Codice, Descrizione from gestgaredb.tabspecialita");
            foreach (DataRow r in dt.Rows)
                if (r["Codice"].ToString().Trim() == CodiceSpecialita.Trim()) return r["Descrizione"].ToString().Trim();
            return CodiceSpecialita;
        }

        /// <summary>
        /// Salva nel file GestGare25VS.ini accanto al programma le dimensioni carattere scelte
        /// (App.APP_FONT_CLASSIFICA, App.APP_FONT_ORDINE_TIRO).
        /// </summary>
        public static void WriteINI(bool bFont)
        {
            if (!bFont) return;
            IniFile ini = new IniFile(AppDomain.CurrentDomain.BaseDirectory + "/GestGare25VS.ini");
            ini.Write("FONT_CLASSIFICA", App.APP_FONT_CLASSIFICA, "Impostazioni");
            ini.Write("FONT_ORDINE_TIRO", App.APP_FONT_ORDINE_TIRO, "Impostazioni");
        }
    }
}
