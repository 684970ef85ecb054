using System;
using System.Windows.Forms;

namespace SuiteFirmadoresVELRILOR
{
    static class Program
    {
        /// <summary>
        /// Punto de entrada principal de la aplicación.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain(args.Length > 0 ? args[0] : ""));
        }
    }
}
