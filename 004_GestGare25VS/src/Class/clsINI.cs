using System.Collections.Generic;

namespace GestGare25_VS.Class
{
    /// <summary>
    /// Impostazioni condivise del programma: l'elenco dei monitor collegati, caricato da MainWindow.
    /// </summary>
    public static class clsINI
    {
        /// <summary>
        /// Un monitor: ID parte da 1 nell'ordine di Screen.AllScreens; ALERT 0 escluso, 1 classifica,
        /// 2 ordine di tiro, 3 messaggistica.
        /// </summary>
        public class ListaScreen
        {
            public int ID { get; set; }
            public string DEVICE_NAME { get; set; }
            public string BOUNDS { get; set; }
            public string TYPE { get; set; }
            public string PRIMAY_SCREEN { get; set; }
            public string STATUS { get; set; }
            public int ALERT { get; set; }
            // immagine di stato della griglia (clsFunction.SetImageAlert16)
            public object STATO { get; set; }
            public string FONT_BOLD_T { get; set; }
            public string FONT_COLOR_T { get; set; }
            public int WIDTH { get; set; }
            public int HEIGHT { get; set; }
        }

        public static List<ListaScreen> lstListaScreen = new List<ListaScreen>();
    }
}
