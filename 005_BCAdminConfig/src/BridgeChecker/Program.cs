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
            MainForm mainForm = new MainForm();
            // The tray icon is the only entry point: Run shows the form once Load returns, and
            // Load recreates the handle when it changes ShowInTaskbar, so the form is kept out of
            // the taskbar from the start and hidden as soon as it is shown.
            mainForm.ShowInTaskbar = false;
            mainForm.Shown += (sender, e) => mainForm.Hide();
            Application.Run(mainForm);
        }
    }
}
