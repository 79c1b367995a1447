using System;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    static class Program
    {
        /// <summary>
        /// Started by GestGareC with one argument: Base64 of UTF-8 "id|layout|logo||modo[|...]".
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(args.Length > 0 ? args[0] : ""));
        }
    }
}
