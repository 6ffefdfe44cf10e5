using System;
using System.Windows.Forms;

namespace BridgeChecker
{
    static class Program
    {
        /// <summary>
        /// Starts the tray program: MainForm puts the icon in the tray and opens the password window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
