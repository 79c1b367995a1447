/*
 * Declares three small mutable data holders nested in the Stampe page, each pairing a text with a
 * selection flag; they hold no logic and do not refer to one another.
 */
using System;
using System.Drawing.Printing;
using System.Net.Http;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using GestGareC_Controller;
using GestGareC_Model.Stampe;
using GestGareC_View.Arma;
using MailKit.Search;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.IO.Packaging;
using Colors = System.Windows.Media.Colors;

namespace GestGareC_View
{
    public partial class Stampe : Page
    {
        public class Elemento
        {
            public string Nome { get; set; }
            /// <summary>
            /// Starts unselected, so a new instance reports false until the flag is set.
            /// </summary>
            public bool Selezionato { get; set; } = false;
        }

        public class MyItem
        {
            public string Nome { get; set; }
            /// <summary>
            /// Has no initializer, so it starts false, the bool default.
            /// </summary>
            public Boolean IsSelected { get; set; }
            /// <summary>
            /// Starts at 0; nothing in this class sets it from Nome.
            /// </summary>
            public int Lunghezza { get; set; }
        }

        public class Item
        {
            public bool IsSelected { get; set; } = false;
            public string Description { get; set; }
        }
    }
}
