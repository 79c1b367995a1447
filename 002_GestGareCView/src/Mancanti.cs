// Tipi e spazi dei nomi che i file della View importano o nominano e che nessun file definiva.

namespace GestGareC_View
{
    /// <summary>Sostituto di MessageBox: i file ne usano solo i tipi dei pulsanti (alias in Risultati.Piattelli).</summary>
    public static class WpfMessageBox
    {
        public enum StandardButton { OK, Cancel, Yes, No }
        public enum MessageBoxButton { OK, OKCancel, YesNo, YesNoCancel }
    }

    /// <summary>Destinazione di un "using static" (Programma.Inizializzazione): nessun membro è usato.</summary>
    public static class Pagina_iniziale1_11Gare { }
}

namespace GestGare25 { public static class Modulo_Comune { } }
namespace GestGareC_Utility { public static class GestGareC_Utility { } }

// Spazi dei nomi importati dai file ma senza tipi usati.
namespace GestGareC_View.Miei { }
namespace GestGareC_View.Presentazione { }
namespace GestGareC_View.MyUserControl { }
namespace GestGareC_View.resx { }
namespace GestGareC_View.GestioneEventi { }
namespace GestGareC_View.Classi { }
namespace GestGareC_View.Userconrol { }
namespace GestGareC_View.Arma { }
namespace Controller { }
namespace DatabaseManager { }
namespace GestGareU { }
namespace GG25Utility { }
namespace Utility { }

