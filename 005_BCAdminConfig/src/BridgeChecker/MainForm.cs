/*
 * Runs as a tray-only WinForms app whose hidden main form opens a password form, a settings form,
 * an About box and a license form, keeping one of each and reusing it across tray-menu clicks. The
 * constructor copies the settings database from the install folder into the common application
 * data folder on first run, opens an OLE DB connection to the copy, and checks the license. On
 * load it exits if another instance is running, otherwise goes straight into the settings flow and
 * hides itself. Each time the settings form gains focus, a ten-minute timer is restarted; when it
 * elapses, the settings form is closed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;
using System.ServiceProcess;
using System.Windows.Forms.Design;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Timers;
using Microsoft.Win32;

namespace BridgeChecker
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Assigned in the constructor only if the database copy succeeds; stays null when an
        /// exception is caught first.
        /// </summary>
        OleDbConnection myConnection;
        /// <summary>
        /// Null whenever no logout countdown is running; resetLogOutTimer stops and disposes it
        /// before setupLogoutTimer makes a new one.
        /// </summary>
        public static System.Timers.Timer sessionLogOutTimer;

        BindingSource bs = new BindingSource();
        public static string DSL_SUFFIX = "-Modem";
        /// <summary>
        /// Set just before the password form is shown, to "Settings", "Exit" or "switch" depending
        /// on the menu item, so code reading it while that form runs sees which action led there.
        /// </summary>
        public static string FormPassword = "";
        public static string pathOfAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
        /// <summary>
        /// Same folder as pathOfAppDataFolder plus the file name, so the directory created in the
        /// constructor is the one File.Copy writes into.
        /// </summary>
        public static string pathOfDB = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker/settings.mdb";

        private static csdlite.CSDial csd = null;
        /// <summary>
        /// Stays 0 unless the load handler sees Windows major version 5 or 6.
        /// </summary>
        public static int verifOS = 0;

        /// <summary>
        /// Starts as "Admin" and becomes "BridgeCheck" once the load handler finds no other
        /// instance.
        /// </summary>
        public static string currentOperationMode = "Admin";
       
        /// <summary>
        /// Kept across clicks so repeated tray clicks reuse one form instead of opening duplicates;
        /// replaced when a call on it throws ObjectDisposedException.
        /// </summary>
        AdminPassword myAdminPassword;
        About myAbout;
        LicenseKey myLicenseKey;

        public MainForm()
        {
            //Get a copy of the file
            String pathToExistingDB = "";
            
            String programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            try
            {
                //Don't forget to initialize the loggers
                Logger.initLoggerWithLogFilePath(pathOfAppDataFolder + "/bcuidebug.log");

                // The ProgramFiles(x86) variable exists only on 64-bit Windows; there the database
                // is looked for under Program Files (x86) on the drive taken from the first
                // character of the Program Files path, e.g. "C:\Program Files" gives "C:/Program
                // Files (x86)/MireTor/BridgeChecker/settings.mdb".
                if (Environment.GetEnvironmentVariable("ProgramFiles(x86)") != null)    //64bit systems
                {
                    string systemDrive = programFilesFolder.Substring(0, 1);
                    pathToExistingDB = systemDrive + ":/Program Files (x86)/MireTor/BridgeChecker/settings.mdb";
                }
                else
                {
                    pathToExistingDB = programFilesFolder + "/MireTor/BridgeChecker/settings.mdb";
                }

                //Next, copy the file from program folder to appdata folder
                if (!File.Exists(pathOfDB))
                {
                    System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker");
                    File.Copy(pathToExistingDB, pathOfDB);
                }
                
                myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=YOUR_DB_PASSWORD;");
            }
            catch (Exception e)
            {
                // Any failure here, such as the source database being absent, is only reported;
                // construction continues and the form is still built.
                MessageBox.Show("Sorry unable to initialize settings. Reason: " + e.Message);
            }

            InitializeComponent();

            // If the license library cannot start, the validity check and activation retry are
            // skipped entirely.
            bool isSuccessfulLexInit = LexLicenseCheck.initLex();

            if (!isSuccessfulLexInit)
            {
                Logger.LogError("Unable to initialize lex...");
                return;
            }

            if (!LexLicenseCheck.isValidProduct())
            {
                LexLicenseCheck.retryForActivationIfNeeded();
            }
        }

        /// <summary>
        /// Compares names case-insensitively and needs at least two matches: when this executable
        /// carries the given name it counts itself, so one match alone means no other instance.
        /// </summary>
        public bool IsProcessOpen(string name)
        {
            int counter = 0;
            foreach (Process clsProcess in Process.GetProcesses())
            {
                string processName = clsProcess.ProcessName.ToLower();
                if (processName.Equals(name.ToLower()))
                {
                    counter++;
                }
            }


            if (counter < 2)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            if (IsProcessOpen("BridgeChecker"))
            {
                MessageBox.Show("Program is already running!");
                Application.Exit();
                return;
            }
            else
            {
                currentOperationMode = "BridgeCheck";
            }

            //Get Windows version..
            System.OperatingSystem osInfo = System.Environment.OSVersion;
            int majorVersion = osInfo.Version.Major;

            // Maps major version 5 to 5 and 6 to 6; any other version, e.g. 10, leaves verifOS
            // unchanged.
            if (majorVersion == 5) //XP
            {
                verifOS = 5;
            }
            else if (majorVersion == 6) //win7
            {
                verifOS = 6;
            }
           
            // Opens the settings flow at start-up as if the tray item had been clicked, then hides
            // the main form so only the tray icon remains.
            adminToolStripMenuItem_Click(sender, e);
           
            this.Hide();
            ShowInTaskbar = false;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hWnd, int showcmd);

        private void resetLogOutTimer()
        {
            if (sessionLogOutTimer != null)
            {
                sessionLogOutTimer.Stop();
                sessionLogOutTimer.Dispose();
                sessionLogOutTimer = null;

                Logger.Log("resetted session logout timer..");

            }

        }

        private void setupLogoutTimer()
        {
            // 10 * 60 * 1000 = 600000 ms; with AutoReset it keeps firing every ten minutes until
            // reset.
            sessionLogOutTimer = new System.Timers.Timer(10 * 60 * 1000);    //10 minutes
            // Hook up the Elapsed event for the timer. 
            sessionLogOutTimer.Elapsed += new System.Timers.ElapsedEventHandler(HandleLogoutTimerElapsedEvent);
            // Have the timer fire repeated events (true is the default)
            sessionLogOutTimer.AutoReset = true;
            // Elapsed is raised on this form's UI thread, which owns the settings form it closes.
            sessionLogOutTimer.SynchronizingObject = this;
            // Start the timer
            sessionLogOutTimer.Enabled = true;
        }

        /// <summary>
        /// Raised on the UI thread through the timer's SynchronizingObject, so the settings form is
        /// closed from the thread that created it.
        /// </summary>
        private void HandleLogoutTimerElapsedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            Logger.Log("Session timeout event received....");

            //Check if there is an admin settings form, close and reset it
            if (myAdminPassword != null && myAdminPassword.GetAdminSettings() != null)
            {
                    myAdminPassword.GetAdminSettings().Close();
                    myAdminPassword.resetAdminSetting();
                    Logger.Log("Closed settings form as it was ideal for last 6hours....");

            }
        }

        private void adminToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //get OS version
            Logger.Log("********OS is: (" + System.Environment.OSVersion.VersionString + ") and derived OS is: ("+ BCUtils.getSystemVersionAndBuild() + ")*********");

            // Records the action before the password form can be shown below.
            FormPassword = "Settings";
            try
            {
                if (myAdminPassword == null)
                {
                    // The creation event is subscribed only here, once per AdminPassword instance,
                    // so each settings form it creates gets the focus handler.
                    myAdminPassword = new AdminPassword();
                    myAdminPassword.DidCreatedAdminSettingsFormEvent += new AdminPassword.DidCreatedAdminSettingsForm(MainForm_DidCreatedAdminSettingsFormEvent);
                }

                //Check if there is an admin settings form, show or focus it
                if (myAdminPassword.GetAdminSettings() != null)
                {
                    if (!myAdminPassword.GetAdminSettings().Visible)
                    {
                        myAdminPassword.GetAdminSettings().Visible = true;
                    }
                    else
                    {
                        myAdminPassword.GetAdminSettings().Focus();
                        if (myAdminPassword.Visible)
                        {
                            myAdminPassword.Visible = false;
                           
                        }

                        if (myAdminPassword.GetAdminSettings().WindowState == FormWindowState.Minimized)
                        {
                            myAdminPassword.GetAdminSettings().WindowState = FormWindowState.Normal;
                        }
                    }
                }
                else
                {
                    if (myAdminPassword.Visible)
                    {
                        myAdminPassword.BringToFront();
                    }
                    else
                    {
                        // ShowDialog is modal, so this click handler does not return until the
                        // password form closes.
                        myAdminPassword.ShowDialog();
                    }
                }
                
            }
            catch (ObjectDisposedException)
            {
                // A disposed password form cannot be reused, so a fresh one is built, the creation
                // event hooked again, and shown modally.
                myAdminPassword = new AdminPassword();
                myAdminPassword.DidCreatedAdminSettingsFormEvent += new AdminPassword.DidCreatedAdminSettingsForm(MainForm_DidCreatedAdminSettingsFormEvent);
                myAdminPassword.ShowDialog();
            }
        }

        private void exitToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            // Recorded before the password form appears, as in the other menu handlers.
            FormPassword = "Exit";
            try
            {
                // The first use creates and shows the form modally; later uses only make the
                // existing form visible and raise it.
                if (myAdminPassword == null)
                {
                    myAdminPassword = new AdminPassword();
                    myAdminPassword.ShowDialog();
                }
                else
                {
                    if (!myAdminPassword.Visible)
                    {
                        myAdminPassword.Visible = true;
                        myAdminPassword.BringToFront();
                    }
                    else
                    {
                        myAdminPassword.BringToFront();
                    }

                }
            }
            catch (ObjectDisposedException)
            {
                myAdminPassword = new AdminPassword();
                myAdminPassword.ShowDialog();
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The first click shows a new About box modally; later clicks refresh its license
            // details first, then show it again if hidden or raise it if open.
            if (myAbout == null)
            {
                myAbout = new About();
                myAbout.BringToFront();
                myAbout.ShowDialog();
            }
            else
            {
                //before bringingtofront, let us refresh license for any changes that may have occured...
                myAbout.refreshLicenseInfo();

                if (!myAbout.Visible)
                {
                    myAbout.ShowDialog();
                    myAbout.BringToFront();
                }
                else
                {
                    myAbout.BringToFront();
                }
            }
        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void licenseMenuItem_Click(object sender, EventArgs e)
        {
            // Same pattern as the About box: create and show modally once, then reshow if hidden
            // or bring to front if visible.
            if (myLicenseKey == null)
            {
                myLicenseKey = new LicenseKey();
                myLicenseKey.ShowDialog();
            }
            else
            {
                if (!myLicenseKey.Visible)
                {
                    myLicenseKey.ShowDialog();
                    myLicenseKey.BringToFront();
                }
                else
                {
                    myLicenseKey.BringToFront();
                }
            }
        }

        private void switchToAgentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Follows the same show-or-raise path as the exit handler, with the action recorded as
            // "switch".
            FormPassword = "switch";
            try
            {
                if (myAdminPassword == null)
                {
                    myAdminPassword = new AdminPassword();
                    myAdminPassword.ShowDialog();
                }
                else
                {
                    if (!myAdminPassword.Visible)
                    {
                        myAdminPassword.Visible = true;
                        myAdminPassword.BringToFront();
                    }
                    else
                    {
                        myAdminPassword.BringToFront();
                    }

                }
            }
            catch (ObjectDisposedException)
            {
                myAdminPassword = new AdminPassword();
                myAdminPassword.ShowDialog();
            }
        }

        //AdminPassword-AdminSettings form events
        void MainForm_DidCreatedAdminSettingsFormEvent()
        {
            // Raised by the password form once it has created a settings form; hooking its focus
            // event here ties the logout countdown to that form.
            if (myAdminPassword.GetAdminSettings() != null)
            {
                myAdminPassword.GetAdminSettings().AdminSettingsFromDidReceiveFocusEvent += new AdminSettings.AdminSettingsFromDidReceiveFocus(MainForm_AdminSettingsFromDidReceiveFocusEvent);
                Logger.Log("Done setting up event handler...");
            }
        }

        void MainForm_AdminSettingsFromDidReceiveFocusEvent()
        {
            Logger.Log("MainForm: AdminSettingsFromDidReceiveFocusEvent...");
            // Disposing the old timer before creating the new one keeps a single countdown, so
            // each focus restarts the full ten minutes rather than adding another timer.
            resetLogOutTimer();
            setupLogoutTimer();
        }
        /// <summary>
        /// The override hides the form and removes the tray icon; the icon is disposed and set to
        /// null so that a second call skips it. The designer's components and the form go after it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.Hide();
            ShowInTaskbar = false;

            if (notifyIcon1 != null)
            {
                notifyIcon1.Visible = false;
                notifyIcon1.Dispose();
                notifyIcon1 = null;
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
