/*
 * Installs, commits and uninstalls the Windows service and its shared settings. Install saves the
 * installer's command-line parameters as KEY=VALUE lines in a text file under common application
 * data. OnCommitted reads that file back through moveSettingsFile, copies the shipped settings
 * database beside it, and writes adapter rules, the admin password and the licence into it. It
 * then creates shortcuts and starts the service. OnAfterUninstall kills matching processes,
 * deletes the service, its shortcuts and both folders. initVariousPaths fills the static and
 * instance paths from Context, so each entry point calls it before it uses those paths.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.ComponentModel;
using System.Diagnostics;
using System.Configuration.Install;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using System.Runtime;
using System.ServiceProcess;
using BridgeChecker;
namespace BridgeCheckerService
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling find and run this class during setup; the
    /// overridden Install, Uninstall, OnCommitted and OnAfterUninstall hooks are where all the work
    /// happens.
    /// </summary>
    [RunInstaller(true)]
    public class ServInstaller : ServiceInstaller
    {
        
        /// <summary>
        /// Target of the settings database copy; moveSettingsFile deletes any file already here and
        /// copies the shipped database over it on every commit.
        /// </summary>
        public string pathToCopyDBFile = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker/settings.mdb";
        /// <summary>
        /// Shared app-data folder holding the parameter file, the error file, install.log and the
        /// database copy; OnAfterUninstall deletes it as a whole.
        /// </summary>
        public static string pathOfAppDataFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
        /// <summary>
        /// Hand-off file between the two install phases: saveInputParams writes it during Install
        /// and moveSettingsFile reads it during OnCommitted.
        /// </summary>
        public static string pathOfTempFile = pathOfAppDataFolder + "/inputparams.txt";
        /// <summary>
        /// Each failed password read rewrites this file through a fresh StreamWriter, so it holds
        /// only the most recent error text.
        /// </summary>
        public static string pathOferrorFile = pathOfAppDataFolder + "/GotError.txt";

        /// <summary>
        /// These three stay empty until initVariousPaths runs; File.Copy in moveSettingsFile and
        /// the shortcut targets depend on them being set first.
        /// </summary>
        static string shippedDBFile = "";
        static string workingDir = "";
        static string rootProgramFilesDir = "";
        /// <summary>
        /// Defaults only: moveSettingsFile overwrites these from the parameter file before
        /// createShortCut reads them, and any value other than "0" or "1" creates no shortcut of
        /// that kind.
        /// </summary>
        private string addDesktopIcon = "1";
        private string addStartMenuIcon = "0";
        private string showAdapterConfigWindow = "0";
        /// <summary>
        /// Starts true; Install sets it to false when UILevel is 5, and nothing shown sets it back.
        /// </summary>
        public static bool silentinstall = true;
        /// <summary>
        /// WriteEntry needs Source set first, which initVariousPaths, Install and OnCommitted do
        /// before their logging.
        /// </summary>
        EventLog eventLog = new EventLog();
        /// <summary>
        /// Built with the default constructor rather than the copied database path; OnCommitted,
        /// updateLicenseKey and the final write of updatePasswordFromNetwork go through this
        /// instance.
        /// </summary>
        private BCDBUtils dbUtils = new BCDBUtils();

        /// <summary>
        /// The installer's ServiceName must equal the running service's name so that OnCommitted
        /// can start it by that same name.
        /// </summary>
        public ServInstaller()
        {
            ServiceName = BCWindowsService.SERVICE_NAME;
        }
        /// <summary>
        /// desktopFolder and commonStartMenuFolder are written by initVariousPaths and read when
        /// shortcuts are created or deleted.
        /// </summary>
        private string desktopFolder = "";

        private string commonStartMenuFolder = "";

        /// <summary>
        /// Lets Log clear and set up install.log only on its first call in this installer instance.
        /// </summary>
        private bool loggerInitialized = false;

        /// <summary>
        /// Recomputes every path from the OS version and the TARGETDIR parameter. It needs
        /// this.Context, so it works only inside an install, commit or uninstall hook. A missing
        /// TARGETDIR makes Trim throw.
        /// </summary>
        private void initVariousPaths()
        {

            eventLog.Source = "BridgeChecker";
            int version = Environment.OSVersion.Version.Major;
            string OsDesciption = Environment.OSVersion.VersionString;
            // A major version below 6 uses the all-users desktop lookup. Both branches for newer
            // versions call GetSharedDesktop, so the "7" check on the version string does not
            // change the result.
            if (version < 6)
            {
                desktopFolder = GetDesktopPath.GetAllUsersDesktopFolderPath();
            }
            else
            {
                if (OsDesciption.Contains("7"))
                {
                    desktopFolder = GetDesktopPath.GetSharedDesktop();
                }
                else
                {
                    desktopFolder = GetDesktopPath.GetSharedDesktop();
                }
            }

            rootProgramFilesDir = this.Context.Parameters["TARGETDIR"].Trim();

            // The start-menu path is built with forward slashes; Windows file APIs accept them
            // mixed with the backslashes that callers append.
            commonStartMenuFolder = GetDesktopPath.GetCommonStartMenuFolderPath() + "/Programs/BridgeChecker";


            // Both branches give shippedDBFile and workingDir the same values, so the presence of
            // ProgramFiles(x86) does not change the result; systemDriveLetter stays local and
            // feeds nothing.
            string systemDrive = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (Environment.GetEnvironmentVariable("ProgramFiles(x86)") != null)
            {

                string systemDriveLetter = systemDrive.Substring(0, 1);

                shippedDBFile = rootProgramFilesDir + "/settings.mdb";
                workingDir = rootProgramFilesDir;
            }
            else
            {
                shippedDBFile = rootProgramFilesDir + "/settings.mdb";
                workingDir = rootProgramFilesDir;
            }
        }
        /// <summary>
        /// Looks up the installed product's code and runs msiexec /x with /q, waiting for it to
        /// finish. When no product is found, the Process is disposed without being started. Any
        /// exception, including a missing registry key, goes to the event log.
        /// </summary>
        public void Check()
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = "msiexec.exe";
                string pid = GetUninstallCommandFor("BridgeChecker");
                // The argument string is built even for an empty pid, but it is only used when the
                // product was found.
                proc.StartInfo.Arguments = "/x" + pid + " /q";
                if (!string.IsNullOrEmpty(pid))
                {
                    proc.Start();
                    proc.WaitForExit();
                }
                else
                {
                    proc.Dispose();
                }
            }
            catch (Exception exp)
            {
                eventLog.WriteEntry("Install-->Check method-->" + exp.ToString());
            }
        }
        /// <summary>
        /// Walks the per-product installer keys under the LocalSystem account (S-1-5-18) and
        /// returns a value derived from the first product whose DisplayName contains the given
        /// text. It returns "" when none match. If the Products key itself is missing, OpenSubKey
        /// returns null and GetSubKeyNames throws, which the caller must catch.
        /// </summary>
        public string GetUninstallCommandFor(string productDisplayName)
        {            
            RegistryKey localMachine = Registry.LocalMachine;
            string productsRoot =
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";

            RegistryKey products = localMachine.OpenSubKey(productsRoot);
            var productKeys = products.GetSubKeyNames();

            foreach (var p in productKeys)
            {
                // Products without an InstallProperties subkey are skipped rather than treated as
                // errors.
                RegistryKey installProperties = products.OpenSubKey(p + @"\InstallProperties");
                if (installProperties != null)
                {
                    string displayName = (string)installProperties.GetValue("DisplayName");
                    // Contains is an ordinal, case-sensitive substring test, so a search for "Abc"
                    // also matches a product named "Abc Helper", and the registry's enumeration
                    // order decides which match comes first.
                    if ((displayName != null) && displayName.Contains(productDisplayName))
                    {

                        string uninstallCommand =
                           (string)installProperties.GetValue("UninstallString");
                        // Drops the first 14 characters of UninstallString and returns the rest,
                        // which Check appends after /x; a shorter string makes Remove throw
                        // ArgumentOutOfRangeException.
                        uninstallCommand = uninstallCommand.Remove(0, 14);

                        return uninstallCommand;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Runs the base install first, then forces STANDALONE to "1" and reads UILevel.
        /// saveInputParams writes the parameter file here because OnCommitted only reads it back.
        /// </summary>
        public override void Install(System.Collections.IDictionary savedState)
        {
            eventLog.Source = "BridgeChecker";
            base.Install(savedState);
            this.Context.Parameters["STANDALONE"] = "1";
            // Convert.ToInt64 turns a missing (null) UILevel into 0, which keeps silentinstall
            // true; a non-numeric value throws FormatException and fails Install.
            if (Convert.ToInt64(this.Context.Parameters["UILevel"]) == 5)
            {
                silentinstall = false;
            }            
            initVariousPaths();
            saveInputParams(savedState);            
        }
        /// <summary>
        /// Reads details.txt from the installer's SourceDir and picks the value after the first '='
        /// on lines starting with PROFILEID or PROFILEKEY, ignoring case. Later matching lines
        /// overwrite earlier ones. A line with no '=' gives IndexOf -1, so Substring(0) returns the
        /// whole line; "ProfileId=42" gives pid "42". Any read error leaves both outputs empty.
        /// </summary>
        public void readPIDandKey(out string pid, out string pkey)
        {
            pid = "";
            pkey = "";
            string pathToInstallerFile = this.Context.Parameters["SourceDir"] + "\\details.txt";
            try
            {
                string[] readText = File.ReadAllLines(pathToInstallerFile);
                foreach (string s in readText)
                {
                    if (s.Length > 0)
                    {
                        if (s.StartsWith("PROFILEID", StringComparison.OrdinalIgnoreCase))
                        {
                            pid = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("PROFILEKEY", StringComparison.OrdinalIgnoreCase))
                        {
                            pkey = s.Substring(s.IndexOf("=") + 1);
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Each cleanup step has its own try block, so a failure in one does not stop the later
        /// ones. The order runs: shortcuts, processes, service entry, install folder, app-data
        /// folder, base handler.
        /// </summary>
        protected override void OnAfterUninstall(IDictionary savedState)
        {
            try
            {
                // Paths are not kept in savedState, so they are rebuilt from Context before any
                // shortcut or folder is removed.
                initVariousPaths();
                //Delete Desktop Icon of BridgeChecker
                if (System.IO.File.Exists(desktopFolder + "\\Wireless on-off.lnk"))
                {
                    System.IO.File.Delete(desktopFolder + "\\Wireless on-off.lnk");
                }

                if (System.IO.File.Exists(desktopFolder + "\\BridgeChecker.lnk"))
                {
                    System.IO.File.Delete(desktopFolder + "\\BridgeChecker.lnk");
                }

                // Directory.Delete with recursive true removes the start-menu folder along with
                // anything else inside it.
                if (System.IO.Directory.Exists(commonStartMenuFolder))
                {
                    if (System.IO.File.Exists(commonStartMenuFolder + "\\BridgeChecker.lnk"))
                    {
                        System.IO.File.Delete(commonStartMenuFolder + "\\BridgeChecker.lnk");
                    }
                    System.IO.Directory.Delete(commonStartMenuFolder, true);
                }
            }
            catch
            {
            }
            try
            {

                // Kills every process whose lowercased name contains the fixed name. An exception
                // from any one process (for example access denied) leaves the loop through the
                // outer catch, so later processes are not killed.
                foreach (Process p in System.Diagnostics.Process.GetProcesses())
                {
                    string name = p.ProcessName.ToLower();
                    if (name.Contains("bridgechecker"))
                    {
                        p.Kill();
                    }
                }

            }
            catch { }
            try
            {
                // Deletes the service entry through sc via a hidden cmd window. Start does not
                // wait, so the deletion may still be running while the folders below are removed.
                Process process = new Process();
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.FileName = "cmd.exe";
                processStartInfo.Arguments = "/c sc delete BridgeCheckerservice";
                process.StartInfo = processStartInfo;
                process.Start();
            }
            catch (Exception e)
            {
                try
                {
                    eventLog.WriteEntry(e.Message, EventLogEntryType.Error);
                }
                catch { }
            }

            try
            {
                //Delete the BridgeChecker folder
                if (System.IO.Directory.Exists(rootProgramFilesDir))
                {
                    // Removes the install folder taken from TARGETDIR.
                    BCUtils.DeleteDirectory(rootProgramFilesDir);

                }
            }
            catch (Exception)
            {
                // ignore - folder might be in use due to some other software is open               
            }
            try
            {
                //delete the application data folder
                BCUtils.DeleteDirectory(pathOfAppDataFolder);
            }
            catch (Exception)
            {
                // ignore - folder might be in use due to some other software is open               
            }

            try
            {
                // The base handler runs last and its failures are ignored, so uninstall never
                // fails from this method.
                base.OnAfterUninstall(savedState);
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Kills only the first process whose lowercased name exactly equals the fixed name, then
        /// runs the base uninstall. Any exception, including one from base.Uninstall, is swallowed,
        /// so uninstall carries on.
        /// </summary>
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            try
            {
                foreach (Process p in System.Diagnostics.Process.GetProcesses())
                {
                    string name = p.ProcessName.ToLower();
                    if (name.Equals("bridgechecker"))
                    {
                        p.Kill();
                        break;
                    }
                }

                base.Uninstall(savedState);

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Executed after installation
        /// </summary>
        /// <param name="savedState"></param>
        protected override void OnCommitted(System.Collections.IDictionary savedState)
        {
            // Order matters here. initVariousPaths must come before moveSettingsFile, which needs
            // shippedDBFile, and before createShortCut, which needs workingDir and the folders.
            // moveSettingsFile rethrows on failure, so in that case no shortcuts are made, the
            // standalone flag is not written and the service is not started.
            base.OnCommitted(savedState);
            eventLog.Source = "BridgeChecker";
            try
            {
                // The registration step's own failures are already caught and logged inside it;
                // this catch only covers anything that escapes.
                regesterAssambliy();
            }
            catch (Exception e)
            {
                //ignore
                Log("Installer:regesterAssambliy got error but will continue.." + e.Message);
                Log(e.StackTrace);
            }

            initVariousPaths();
            moveSettingsFile(savedState);
            createShortCut();
            // STANDALONE is forced to "1" right before it is normalised, so standaloneInput is
            // always "1". The update below runs whatever these values are, and the SHOW value is
            // read but decides nothing.
            this.Context.Parameters["STANDALONE"] = "1";
            String standaloneInput = normalizeParamValue(this.Context.Parameters["STANDALONE"]);
            String show = normalizeParamValue(this.Context.Parameters["SHOW"]);
            if (standaloneInput.Equals("1"))
            {
            }
            // Runs outside any try, so a database error here fails the commit before the service
            // start is attempted.
            String str = "update SwitchApp set standalone = '1'";
            dbUtils.ExecuteUpdateQuery(str);
            try
            {
                // The service is started by the same name the constructor gave the installer; a
                // start failure is logged and does not fail the commit.
                ServiceController sc = new ServiceController(BCWindowsService.SERVICE_NAME);
                sc.Start();
            }
            catch (Exception e)
            {
                Log("Installer: got error but will continue.." + e.Message);
                Log(e.StackTrace);
            }
        }
        /// <summary>
        /// Runs regasm on a fixed reference-assembly path under the system drive with the extra
        /// argument "clean", from workingDir with no window. Output is read and discarded. Failures
        /// are logged only.
        /// </summary>
        void regesterAssambliy()
        {
            String regPath = "\"" + Environment.ExpandEnvironmentVariables("%systemdrive%") + "\\program files\\reference assemblies\\microsoft\\framework\\v3.5\\system.management.instrumentation.dll\"";
            try
            {
                Process myProcess = new Process();
                myProcess.StartInfo.Verb = "runas";
                myProcess.StartInfo.FileName = "regasm";
                myProcess.StartInfo.Arguments = regPath + " clean";
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.StartInfo.UseShellExecute = false;
                myProcess.StartInfo.WorkingDirectory = workingDir;
                myProcess.Start();

                // Reading standard output to the end before WaitForExit keeps the child from
                // blocking on a full pipe buffer.
                string output = myProcess.StandardOutput.ReadToEnd();
                myProcess.WaitForExit();
                myProcess.Dispose();
            }
            catch (Exception e)
            {
                Log("Got exception while registrering assembly: " + e.Message);
                Log(e.StackTrace);
            }            
        }


        /// <summary>
        /// The first call in this instance deletes any old install.log and points Logger at a new
        /// one; later calls append. The delete and init are outside the try, so a failure there
        /// propagates to the caller. Only write failures fall back to the event log.
        /// </summary>
        private void Log(String strToLog)
        {
            if (!loggerInitialized)
            {
                // delete the earlier file if exists so that every time fresh content goes in.
                if (System.IO.File.Exists(pathOfAppDataFolder + "/install.log"))
                {
                    System.IO.File.Delete(pathOfAppDataFolder + "/install.log");
                }
                Logger.initLoggerWithLogFilePath(pathOfAppDataFolder + "/install.log");
                loggerInitialized = true;
            }
            try
            {
                Logger.LogError(strToLog);
            }
            catch (Exception e)
            {
                eventLog.WriteEntry("Bridgechecker: unable to write in install log file..." + e.Message);
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal: "O'Neil" becomes
        /// "O''Neil". A null passes through, and concatenating null into the SQL string gives an
        /// empty literal ''.
        /// </summary>
        private static string escapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// creates required settings for other processes in db i.e. settings.mdb
        /// </summary>
        private void moveSettingsFile(System.Collections.IDictionary savedState)
        {
            try
            {
                string[] readText = File.ReadAllLines(pathOfTempFile);
                string pwd = null;
                string mode = null;
                string primaryAdp = null;
                string secAdp = null;
                string licenseKey = null;
                string whitelistAdapter = null;
                string listOfAdapterToDisable = null;
                string passwordFilePath = null;

                // These defaults apply only when the file lacks the matching key; a key written
                // with an empty value sets the value to "".
                string primaryToSec = "1";
                string secondaryToPrimary = "1";
                string disableSecondaryOnBootUpShutDown = "1";
                string releaseIPAndDisableAdapter = "1";
                string enableTertiaryIfBothAreDisconnectedStr = "0";
                string networkProxy = "";
                string usbAdapterActionStr = "";
                string subRuleDisableAllPriamrInTestIfAnyPrimaryRequired = "";
                // Each non-empty line is matched by case-sensitive prefix in an else-if chain, so
                // the first matching prefix wins. Its value is everything after the first '='; for
                // example "MODE=2" gives "2".
                foreach (string s in readText)
                {
                    if (s.Length > 0)
                    {
                        // Only non-empty values are decrypted, so "PASSWORD=" leaves pwd as "".
                        if (s.StartsWith("PASSWORD"))
                        {
                            pwd = s.Substring(s.IndexOf("=") + 1);
                            if (!string.IsNullOrEmpty(pwd))
                            {
                                pwd = CryptorEngine.Decrypt(pwd, true);
                            }
                        }
                        else if (s.StartsWith("MODE"))
                        {
                            mode = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("PRIMARY_ADAPTER"))
                        {
                            primaryAdp = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("SECONDARY_ADAPTER"))
                        {
                            secAdp = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("WHITELIST_ADAPTER"))
                        {
                            whitelistAdapter = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("DISABLE_ADAPTER_LIST"))
                        {
                            listOfAdapterToDisable = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("ADD_ICON"))
                        {
                            addDesktopIcon = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("PRIMARY_ENABLE_DISABLE_SECONDARY"))
                        {
                            primaryToSec = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("PRIMARY_DISABLE_ENABLE_SECONDARY"))
                        {
                            secondaryToPrimary = s.Substring(s.IndexOf("=") + 1);

                        }
                        else if (s.StartsWith("DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN"))
                        {
                            disableSecondaryOnBootUpShutDown = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("RELEASE_IP_ADDRESS"))
                        {
                            releaseIPAndDisableAdapter = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("ADD_BC_STARTMENU_ICON"))
                        {
                            addStartMenuIcon = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("SHOW_ADAPTER_CONFIG_WINDOW"))
                        {
                            // The installer's own SHOW_ADAPTER_CONFIG_WINDOW parameter takes
                            // priority over the file. Convert.ToBoolean treats null as false but
                            // throws on anything other than true or false (such as "1"), and that
                            // exception aborts the whole method through the outer catch.
                            if (Convert.ToBoolean(this.Context.Parameters["SHOW_ADAPTER_CONFIG_WINDOW"]))
                            {
                                showAdapterConfigWindow = "1";
                            }
                            else
                            {
                                showAdapterConfigWindow = s.Substring(s.IndexOf("=") + 1);
                            }

                        }
                        else if (s.StartsWith("LICENSE_KEY"))
                        {
                            licenseKey = s.Substring(s.IndexOf("=") + 1);
                            if (!string.IsNullOrEmpty(licenseKey))
                            {
                                licenseKey = CryptorEngine.Decrypt(licenseKey, true);
                            }
                        }

                        else if (s.StartsWith("FILE_PATH_PASSWORD"))
                        {
                            // The path may include a user and password after commas, which is why
                            // it is stored encrypted and decrypted here.
                            passwordFilePath = s.Substring(s.IndexOf("=") + 1);
                            if (!string.IsNullOrEmpty(passwordFilePath))
                            {
                                passwordFilePath = CryptorEngine.Decrypt(passwordFilePath, true);
                            }
                        }
                        else if (s.StartsWith("ENABLE_TERTIARY_ADAPTER"))
                        {
                            enableTertiaryIfBothAreDisconnectedStr = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("NETWORK_PROXY"))
                        {
                            networkProxy = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith(BCConstants.SUB_RULE_DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED))
                        {                            
                            subRuleDisableAllPriamrInTestIfAnyPrimaryRequired = s.Substring(s.IndexOf("=") + 1);
                        }
                        else if (s.StartsWith("USB_ADAPTER_ACTION"))
                        {

                            // Lowercases the value and keeps it only if it equals one of the two
                            // allowed action constants; any other non-empty value is logged and
                            // the action stays "".
                            string usbAdapterValue = s.Substring(s.IndexOf("=") + 1);
                            if (!string.IsNullOrEmpty(usbAdapterValue))
                            {
                                usbAdapterValue = usbAdapterValue.ToLower();
                                if (usbAdapterValue.Equals(BCConstants.USB_ADAPTER_ACTION_DISABLE)
                                    || usbAdapterValue.Equals(BCConstants.USB_ADAPTER_ACTION_WHITELIST))
                                {
                                    usbAdapterActionStr = usbAdapterValue;
                                }
                                else
                                {
                                    Log("Invalid usb adapter action received..." + usbAdapterValue);
                                }
                            }
                        }
                    }
                }
                //Copy db file               
                //delete the earlier file if existed
                if (System.IO.File.Exists(pathToCopyDBFile))
                {
                    System.IO.File.Delete(pathToCopyDBFile);
                }

                // CreateDirectory does nothing when the folder already exists, so this is harmless
                // when saveInputParams made it earlier.
                System.IO.Directory.CreateDirectory(pathOfAppDataFolder);
                File.Copy(shippedDBFile, pathToCopyDBFile);
                // update password in db
                BCDBUtils bcdbUtil = new BCDBUtils(pathToCopyDBFile);

                Log("Inserting default settings into BCAdapters table...");
                ManageSystemAdaptersUtils.InsertSystemAdaptersInDB();
                Log("Inserted default settings into BCAdapters table...");
                // The proxy is saved only when given; updatePasswordUsingHttp receives the same
                // string and builds its WebProxy from it.
                if (!string.IsNullOrEmpty(networkProxy))
                {
                    try
                    {
                        bcdbUtil.SaveNetworkProxy(networkProxy);
                    }
                    catch (Exception e)
                    {
                        Log("Unable to save settings in BC_Settings table.... Reason: " + e.Message);
                    }
                }
                // Picks a password source from the path text. Any "http" substring means a web
                // download. A comma or the literal "////" means a network read with optional
                // credentials, as in "\\srv\share\p.txt,user,pass". Anything else is read as a
                // local file. Each path falls back to hashing pwd when the source yields nothing.
                if (!string.IsNullOrEmpty(passwordFilePath) || !string.IsNullOrEmpty(pwd))
                {
                    if (passwordFilePath.Contains("http"))

                    {
                        updatePasswordUsingHttp(passwordFilePath, pwd, networkProxy);
                    }
                    else if (passwordFilePath.Contains(",") || passwordFilePath.Contains("////"))
                    {
                        updatePasswordFromNetwork(passwordFilePath, pwd);
                    }
                    else
                    {
                        updatePassword(passwordFilePath, pwd);
                    }
                }


                // Both adapters must be given, but only the primary adapter's row is updated,
                // setting its category to the primary constant.
                if (!string.IsNullOrEmpty(primaryAdp) && !string.IsNullOrEmpty(secAdp))
                {
                    try
                    {
                        string sql = "UPDATE BC_SYSTEM_ADAPTER_LIST SET AdapterCategory='" + BCConstants.CATEGORY_PRIMARY + "'"
                            + "where AdapterName='" + escapeSqlValue(primaryAdp) + "'";
                        bcdbUtil.ExecuteUpdateQuery(sql);
                        Log("Inserted ito bc adapter tables");
                    }
                    catch (Exception e)
                    {
                        Log("Unable to insert into BCAdaptertables reason:" + e.Message);
                    }
                }


                // Each comma-separated name gets its own insert and its own try, so one failure is
                // logged and the rest still run; "A,,B" issues three inserts, the middle one with
                // ''.
                if (!string.IsNullOrEmpty(whitelistAdapter))
                {
                    foreach (string s in whitelistAdapter.Split(new char[] { ',' }))
                    {
                        try
                        {

                            String sql = "INSERT INTO WhiteListedAdaptersTable VALUES('" + escapeSqlValue(s) + "')";

                            bcdbUtil.ExecuteUpdateQuery(sql);

                        }
                        catch (Exception e)
                        {

                            Log("WhiteListedAdaptersTable (" + s + "):Unable to update database. Reason: " + e.Message);

                        }
                    }
                }
                // All rule updates share one try, so a failure on one statement skips every update
                // after it.
                try
                {
                    string sql = "update BCMode_Settings set PROPERTY_VALUE='" + escapeSqlValue(primaryToSec) + "' where PROPERTY_TYPE='" + BCConstants.RULE_PRIMARY_ENABLE_DISABLE_SECONDARY + "'";
                    bcdbUtil.ExecuteUpdateQuery(sql);
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + escapeSqlValue(secondaryToPrimary) + "' where PROPERTY_TYPE='" + BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY + "'";
                    bcdbUtil.ExecuteUpdateQuery(sql);
                    // in case primary to sec is 0 i.e. unchecked(default) then we must set disable and do nothing to true
                    //otherwise all will show as uncheck .
                    if (secondaryToPrimary.Equals("0"))
                    {
                        sql = "update BCMode_Settings set PROPERTY_VALUE='1' where PROPERTY_TYPE='" + BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS + "'";
                        bcdbUtil.ExecuteUpdateQuery(sql);
                    }
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + escapeSqlValue(disableSecondaryOnBootUpShutDown) + "' where PROPERTY_TYPE='" + BCConstants.RULE_DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN + "'";
                    bcdbUtil.ExecuteUpdateQuery(sql);
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + escapeSqlValue(releaseIPAndDisableAdapter) + "' where PROPERTY_TYPE='" + BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER + "'";
                    bcdbUtil.ExecuteUpdateQuery(sql);
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + escapeSqlValue(enableTertiaryIfBothAreDisconnectedStr) + "' where PROPERTY_TYPE='" + BCConstants.RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED + "'";
                    bcdbUtil.ExecuteUpdateQuery(sql);
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + escapeSqlValue(usbAdapterActionStr) + "' where PROPERTY_TYPE='" + BCConstants.USB_ADAPTERS_ACTION + "'";
                    bcdbUtil.ExecuteUpdateQuery(sql);
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + escapeSqlValue(subRuleDisableAllPriamrInTestIfAnyPrimaryRequired) + "' where PROPERTY_TYPE='" + BCConstants.SUB_RULE_DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED + "'";
                    bcdbUtil.ExecuteUpdateQuery(sql);
                }
                catch (Exception e)
                {
                    Log("Unable to save settings in BCMode_Settings table.... Reason: " + e.Message);
                }
                // Activation is attempted only when a decrypted key is present; updateLicenseKey
                // re-checks for blank keys itself.
                if (!string.IsNullOrEmpty(licenseKey))
                {
                    updateLicenseKey(licenseKey);
                }

            }
            catch (Exception e)
            {
                Log("Error occured ->" + e.Message);
                if (eventLog != null)
                {
                    eventLog.WriteEntry("Got exception while registrering assembly: " + e.Message);
                }
                throw e;

            }
        }
        /// <summary>
        /// Downloads the whole response body from filePath, through the proxy if one was given, and
        /// uses it as the stored value. If that yields nothing, it falls back to
        /// pwdUtil.hashCode(pwd). The https and plain branches differ only in the request type they
        /// cast to.
        /// </summary>
        private void updatePasswordUsingHttp(String filePath, String pwd, String networkProxy)
        {

            String passwordToPut = null;
            PasswordUtil pwdUtil = new PasswordUtil();
            BCDBUtils dbUtils = new BCDBUtils(pathToCopyDBFile);
            System.Net.WebProxy webProxy = null;
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    webProxy = BCUtils.GetWebProxyUsingString(networkProxy);
                    if (filePath.Contains("https"))
                    {
                        System.Net.HttpWebRequest myHttpWebRequest = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(filePath);

                        if (webProxy != null)
                        {
                            myHttpWebRequest.Proxy = webProxy;
                        }

                        using (System.Net.HttpWebResponse myHttpWebResponse = (System.Net.HttpWebResponse)myHttpWebRequest.GetResponse())
                        using (System.IO.StreamReader readStream = new System.IO.StreamReader(myHttpWebResponse.GetResponseStream()))
                        {
                            passwordToPut = readStream.ReadToEnd();
                        }


                    }
                    else
                    {
                        System.Net.WebRequest myHttpWebRequest = System.Net.WebRequest.Create(filePath);
                        if (webProxy != null)
                        {
                            myHttpWebRequest.Proxy = webProxy;
                        }
                        using (System.Net.WebResponse myHttpWebResponse = myHttpWebRequest.GetResponse())
                        using (System.IO.StreamReader readStream = new System.IO.StreamReader(myHttpWebResponse.GetResponseStream()))
                        {
                            passwordToPut = readStream.ReadToEnd();
                        }
                    }


                }
                catch (Exception e)
                {
                    // Download failures are recorded in the error file, not logged, and the method
                    // carries on to the fallback.
                    System.IO.TextWriter tw = new StreamWriter(pathOferrorFile);
                    tw.Write("Error while reading file from server:" + e.ToString());
                    tw.Close();
                }
            }

            // Content from the source wins over the PASSWORD parameter; only the fallback passes
            // through hashCode, while downloaded text is stored as received apart from
            // uppercasing.
            if (string.IsNullOrEmpty(passwordToPut) && !string.IsNullOrEmpty(pwd))
            {
                passwordToPut = pwdUtil.hashCode(pwd);
            }

            if (!string.IsNullOrEmpty(passwordToPut))
            {
                try
                {
                    // Both sources are uppercased before storage, so "ab12" is stored as "AB12"; a
                    // failed update is silently ignored.
                    passwordToPut = passwordToPut.ToUpper();
                    String sql = "UPDATE AdminPasswordTable SET AdminPWD='" + escapeSqlValue(passwordToPut) + "'";
                    dbUtils.ExecuteUpdateQuery(sql);
                }
                catch (Exception)
                {

                }
            }

        }
        /// <summary>
        /// Splits "path,user,pass" into its parts, reads the file while impersonating that account,
        /// and keeps the first line. A path with no commas uses empty credentials. A fourth or
        /// later comma field is ignored, and a missing field stays "".
        /// </summary>
        private void updatePasswordFromNetwork(String filePath, String pwd)
        {

            String passwordToPut = null;
            PasswordUtil pwdUtil = new PasswordUtil();
            BCDBUtils dbUtil = new BCDBUtils(pathToCopyDBFile);
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    string username = "", password = "";

                    if (filePath.Contains(","))
                    {
                        int i = 0;
                        foreach (string s in filePath.Split(','))
                        {
                            if (i == 0)
                            {
                                filePath = s;
                            }
                            if (i == 1)
                            {
                                username = s;
                            }
                            if (i == 2)
                            {
                                password = s;
                            }
                            i++;
                        }
                    }
                    using (new Impersonation(username, password))
                    {

                        try
                        {
                            string fileText = System.IO.File.ReadAllText(filePath);
                            // An empty file also gives zero lines from ReadAllLines, so
                            // passwordToPut stays null and the pwd fallback below applies.
                            if (string.IsNullOrEmpty(fileText))
                            {
                                string[] readText = System.IO.File.ReadAllLines(filePath);
                                if (readText.Length > 0)
                                {
                                    passwordToPut = readText[0];
                                }
                            }
                            else
                            {
                                // The first line, without the line ending, as from ReadAllLines.
                                passwordToPut = fileText.Split('\n')[0].TrimEnd('\r');
                            }
                        }
                        catch (Exception e)
                        {
                            // Read errors inside the impersonated block go to the error file;
                            // failures creating the Impersonation itself are swallowed by the
                            // outer catch with no record.
                            System.IO.TextWriter tw = new StreamWriter(pathOferrorFile);
                            tw.Write(e.ToString());
                            tw.Close();
                        }
                    }



                }
                catch
                {

                }
            }



            if (string.IsNullOrEmpty(passwordToPut) && !string.IsNullOrEmpty(pwd))
            {
                passwordToPut = pwdUtil.hashCode(pwd);
            }

            if (!string.IsNullOrEmpty(passwordToPut))
            {
                try
                {
                    passwordToPut = passwordToPut.ToUpper();
                    String sql = "UPDATE AdminPasswordTable SET AdminPWD='" + escapeSqlValue(passwordToPut) + "'";
                    // The update goes through the dbUtils field, not the dbUtil local created at
                    // the top of this method.
                    dbUtils.ExecuteUpdateQuery(sql);
                }
                catch (Exception)
                {
                    //ignore
                }
            }

        }
        /// <summary>
        /// Reads the first line of a local file as the stored value, falling back to the hashed pwd
        /// when the file is missing, empty or unreadable.
        /// </summary>
        private void updatePassword(String filePath, String pwd)
        {

            String passwordToPut = null;
            PasswordUtil pwdUtil = new PasswordUtil();
            BCDBUtils dbUtils = new BCDBUtils(pathToCopyDBFile);
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    string[] readText = File.ReadAllLines(filePath);
                    if (readText.Length > 0)
                    {
                        passwordToPut = readText[0];
                    }
                }
                catch (Exception e)
                {
                    System.IO.TextWriter tw = new StreamWriter(pathOferrorFile);
                    tw.Write(e.ToString());
                    tw.Close();
                }
            }

            if (string.IsNullOrEmpty(passwordToPut) && !string.IsNullOrEmpty(pwd))
            {
                passwordToPut = pwdUtil.hashCode(pwd);
            }

            if (!string.IsNullOrEmpty(passwordToPut))
            {
                try
                {
                    passwordToPut = passwordToPut.ToUpper();
                    String sql = "UPDATE AdminPasswordTable SET AdminPWD='" + escapeSqlValue(passwordToPut) + "'";
                    dbUtils.ExecuteUpdateQuery(sql);
                }
                catch (Exception)
                {
                    //ignore.. no change

                }
            }
        }

        /// <summary>
        /// Reads a file with two alternating buffers so that the write of one chunk into a
        /// MemoryStream overlaps the read of the next chunk. It then feeds the stream to a
        /// StreamReader. FileShare.None makes the open fail if another handle has the file open;
        /// every exception is rethrown.
        /// </summary>
        private String ReadFromNetwork(String fullPath)
        {
            try
            {
                String sLine = "";



                List<String> arrText = new List<String>();
                int BUFFER_SIZE = 60 * 1024;
                byte[] readBufferRemote = new byte[BUFFER_SIZE];
                byte[] readBufferRemote1 = new byte[BUFFER_SIZE];
                byte[] tempBuffer = new byte[BUFFER_SIZE];
                MemoryStream buffer = new MemoryStream();

                FileStream fsSource = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.None, BUFFER_SIZE, FileOptions.SequentialScan);
                int bytesRead;
                var readResult = fsSource.BeginRead(readBufferRemote,
                                                0,
                                                readBufferRemote.Length,
                                                null,
                                                null);
                IAsyncResult writeResult;
                do
                {
                    // EndRead returns 0 at end of file, which ends the loop after that last empty
                    // write.
                    bytesRead = fsSource.EndRead(readResult);
                    writeResult = buffer.BeginWrite(readBufferRemote,
                                                        0,
                                                        bytesRead,
                                                        null,
                                                        null);
                    tempBuffer = readBufferRemote;
                    if (bytesRead > 0)    // usual loop exit
                    {
                        readResult = fsSource.BeginRead(readBufferRemote1,
                                                            0,
                                                            readBufferRemote1.Length,
                                                            null,
                                                            null);
                        // Interlocked.Exchange swaps the buffers: readBufferRemote now points at
                        // the buffer the new read is filling and readBufferRemote1 at the one
                        // being written. The next pass therefore writes the fresh data and reads
                        // into the buffer whose write has finished at EndWrite.
                        readBufferRemote1 = System.Threading.Interlocked.Exchange(ref readBufferRemote, readBufferRemote1);
                    }

                    buffer.EndWrite(writeResult);
                } while (bytesRead > 0);
                StreamReader sr = new StreamReader(buffer);
                while ((sLine = sr.ReadLine()) != null)
                {
                    arrText.Add(sLine);
                }
                fsSource.Flush();
                fsSource.Close();
                buffer.Flush();
                buffer.Close();
                return arrText[0];
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Activates the trimmed key. On status 0 it records the owner, or the email, or "Not
        /// Available", in LicenseTable, leaving the date and type fields empty. On any failure
        /// except a non-existent key, it saves the key with a retry count of "0" for later
        /// attempts. A null result throws at the first status check and is logged by the outer
        /// catch.
        /// </summary>
        private void updateLicenseKey(String key)
        {
            try
            {
                if (string.IsNullOrEmpty(key) || key.Trim().Length == 0)
                {
                    Log("No license key provided so nothing to activate...");
                    return;
                }
                Log("Trying to register the license key....");
                LexLicenseCheck.initLex();
                LicenseInfo lf = LexLicenseCheck.ActivateProductNew(key.Trim(), null,false);
                // The failure message is logged here; the else branch below separately decides
                // whether a retry is worth recording.
                if (lf.statusCode != 0)
                {
                    if (lf.statusCode == ((int)(BCConstants.ACTIVATION_CODES.AP_KeyRegisteredOnAnotherComputer)))
                    {
                        Log("BridgeChecker-Error: unable to activate using provided license key as application is already registered on this system using some different license key.");
                    }
                    else
                    {
                        Log("Installer: activation failed reason [" + lf.errorMessage + "]");
                    }
                }
                if (lf != null && lf.statusCode == 0)
                {                    
                        Log("Installer: done activation and copy registered to [" + lf.ownerName + "]");
                        try
                        {

                            String ownerName = (!String.IsNullOrEmpty(lf.ownerName)) ? lf.ownerName : lf.email;
                            if (String.IsNullOrEmpty(ownerName))
                            {
                                ownerName = "Not Available";
                            }
                            String expDate = "";
                            String verType = "";
                            String licType = "";

                            String sql = "UPDATE LicenseTable SET ownName = '" + escapeSqlValue(ownerName) + "', expDate = '" + expDate + "', verType = '" + verType + "', licType = '" + licType + "'";
                            dbUtils.ExecuteUpdateQuery(sql);
                            Log("Product Key registered successfully!");
                        }
                        catch (Exception e1)
                        {
                            Log("Installer: unable to save license info in local database..." + e1.Message);
                            Log(e1.StackTrace);

                        }
                    
                   
                    
                }
                else
                {
                    //if the failure was NOT due to wrong key then let backgroud process 
                    //do retry
                    if (lf.statusCode != ((int)(BCConstants.ACTIVATION_CODES.AP_KeyDoesnotExists)))
                    {
                        Log("Installer: activation failed and license key is valid (at least format), BC will try 3 more times to reactivate automatically when service or UI starts...");
                        // This local BCDBUtils, also from the default constructor, shadows the
                        // field for the two retry settings.
                        BCDBUtils dbUtils = new BCDBUtils();
                        dbUtils.SavePropertyInBCSetting(BCConstants.LICENSE_KEY, key);
                        dbUtils.SavePropertyInBCSetting(BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT, "0");
                    }
                }
            }
            catch (Exception e)
            {
                Log("Installer: unable to activate the license ..." + e.Message);
                Log(e.StackTrace);
            }
        }

        /// <summary>
        /// Creates the desktop shortcut to the wireless utility and the start-menu shortcut to the
        /// configuration app through the WSH COM library, each only when its flag is exactly "1".
        /// Both share one try, so a desktop failure also skips the start-menu shortcut; the error
        /// goes to the event log.
        /// </summary>
        private void createShortCut()
        {
            try
            {

                // With both flags "0" nothing is created, and the COM shell object is never built.
                if (addDesktopIcon.Equals("0") && addStartMenuIcon.Equals("0"))
                {
                    return;
                }

                if (addDesktopIcon.Equals("1"))
                {
                    IWshRuntimeLibrary.WshShellClass shell = new IWshRuntimeLibrary.WshShellClass();

                    // Create a shortcut object on the desktop
                    IWshRuntimeLibrary.IWshShortcut myShortcut = null;
                    myShortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(desktopFolder + "\\Wireless on-off.lnk");

                    // Set properties. Set the description - this is the tooltip that the user sees when the cursor hovers over a shortcut.
                    myShortcut.TargetPath = workingDir + "\\Wireless on-off.exe";
                    myShortcut.Description = "Launches wireless on-off utility of BridgeChecker";

                    // Set the location of the icon used for the shortcut.
                    myShortcut.IconLocation = workingDir + "\\wifi-on-off-64-green.ico";

                    // Set the starting directory.
                    myShortcut.WorkingDirectory = workingDir;

                    // Finally call "save" on the object to save it to the desktop.
                    myShortcut.Save();
                }
                if (addStartMenuIcon.Equals("1"))
                {
                    IWshRuntimeLibrary.WshShellClass shell = new IWshRuntimeLibrary.WshShellClass();

                    // Create a shortcut object in the start menu
                    IWshRuntimeLibrary.IWshShortcut myShortcut = null;
                    // The start-menu folder is created first because Save fails when the
                    // shortcut's folder does not exist.
                    System.IO.Directory.CreateDirectory(commonStartMenuFolder);
                    myShortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(commonStartMenuFolder + "\\" + "BridgeChecker.lnk");

                    // Set properties. Set the description - this is the tooltip that the user sees when the cursor hovers over a shortcut.
                    myShortcut.TargetPath = workingDir + "\\BridgeChecker.exe";
                    myShortcut.Description = "Launches BridgeChecker configuration utility";

                    // Set the location of the icon used for the shortcut.
                    myShortcut.IconLocation = workingDir + "\\icon.ico";

                    // Set the starting directory.
                    myShortcut.WorkingDirectory = workingDir;

                    // Finally call "save" on the object to save it to the start menu.
                    myShortcut.Save();
                }

            }
            catch (Exception e)
            {


                eventLog.WriteEntry(e.Message);
            }

        }
        /// <summary>
        /// Runs during Install. It makes sure the app-data folder exists and removes the old
        /// parameter file. It moves a status file from the parent folder into the app folder and
        /// rewrites its message while keeping its unique id. It then settles each parameter and
        /// writes one KEY=VALUE line per setting. Any failure only reaches the event log, leaving
        /// OnCommitted to fail on the missing file.
        /// </summary>
        public void saveInputParams(System.Collections.IDictionary savedState)
        {
            try
            {

                if (!System.IO.Directory.Exists(pathOfAppDataFolder))
                {
                    System.IO.Directory.CreateDirectory(pathOfAppDataFolder);
                }
                if (System.IO.File.Exists(pathOfTempFile))
                {
                    System.IO.File.Delete(pathOfTempFile);
                }
                try
                {
                    BCManager bcManager = new BCManager();
                    string serializedStatusFile = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\MireTor\\BridgeChecker\\serializedx.txt";
                    string oldSerializedStatusFile = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\MireTor\\serializedx.txt";
                    // File.Copy throws if the new location already has the file; the empty catch
                    // then leaves both files untouched, because the delete comes only after a
                    // successful copy.
                    if (System.IO.File.Exists(oldSerializedStatusFile))
                    {
                        File.Copy(oldSerializedStatusFile, serializedStatusFile);
                        File.Delete(oldSerializedStatusFile);
                        string status = "";
                        bool isConnected = false;
                        bool isRegistered = false;
                        bool removeStation = false;
                        string uniqueId = "";

                        bcManager.readSerialize(out status, out isConnected, out isRegistered, out removeStation, out uniqueId);
                        // The unique id read from the old file is carried over while the status
                        // and the three flags are reset.
                        bcManager.createSerialize("Will send request shortly...", false, false, false,uniqueId);
                    }
                }
                catch
                { }

                // Most switches follow one pattern: use the main parameter normalised, or if it is
                // empty use the "1"-suffixed alternate normalised. For example, ADD_ICON empty and
                // ADD_ICON1 "False" give "0", and ADD_ICON "yes" gives "1".
                string addIcon = this.Context.Parameters["ADD_ICON"];
                String _AddIcon = normalizeParamValue(this.Context.Parameters["ADD_ICON1"]);
                if (string.IsNullOrEmpty(addIcon))
                {
                    addIcon = _AddIcon;
                }
                else
                {
                    addIcon = normalizeParamValue(addIcon);
                }
                // The start-menu shortcut and IP release default to "1" when their parameter is
                // absent, unlike the switches that fall back to an alternate.
                string addStartMenuIcon1 = this.Context.Parameters["ADD_BC_STARTMENU_ICON"];
                if (string.IsNullOrEmpty(addStartMenuIcon1))
                {
                    addStartMenuIcon1 = "1";
                }
                else
                {
                    addStartMenuIcon1 = normalizeParamValue(addStartMenuIcon1);
                }
                string primaryToSecAsString = this.Context.Parameters["PRIMARY_ENABLE_DISABLE_SECONDARY"];
                String _primaryToSec = normalizeParamValue(this.Context.Parameters["PRIMARY_ENABLE_DISABLE_SECONDARY1"]);
                if (string.IsNullOrEmpty(primaryToSecAsString))
                {
                    primaryToSecAsString = _primaryToSec;
                }
                else
                {
                    primaryToSecAsString = normalizeParamValue(primaryToSecAsString);
                }
                string sec_To_primaryAsString = this.Context.Parameters["PRIMARY_DISABLE_ENABLE_SECONDARY"];
                String _sec_To_primaryAsString = normalizeParamValue(this.Context.Parameters["PRIMARY_DISABLE_ENABLE_SECONDARY1"]);
                if (string.IsNullOrEmpty(sec_To_primaryAsString))
                {
                    sec_To_primaryAsString = _sec_To_primaryAsString;
                }
                else
                {
                    sec_To_primaryAsString = normalizeParamValue(sec_To_primaryAsString);
                }
                string disableSecondaryOnBootUpShutDown = this.Context.Parameters["DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN"];
                String _disableSecondaryOnBootUpShutDown = normalizeParamValue(this.Context.Parameters["DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN1"]);
                if (string.IsNullOrEmpty(disableSecondaryOnBootUpShutDown))
                {
                    disableSecondaryOnBootUpShutDown = _disableSecondaryOnBootUpShutDown;
                }
                else
                {
                    disableSecondaryOnBootUpShutDown = normalizeParamValue(disableSecondaryOnBootUpShutDown);
                }
                string releaseIP = this.Context.Parameters["RELEASE_IP_ADDRESS"];
                if (string.IsNullOrEmpty(releaseIP))
                {
                    releaseIP = "1";
                }
                else
                {
                    releaseIP = normalizeParamValue(releaseIP);
                }

                // Always written as "0"; at commit, moveSettingsFile can still set it to "1" from
                // the installer's own parameter.
                String showConfigScreen = "0";
                // The licence key is not normalised, since it is text, not a switch; only
                // LICENSE_KEY1 serves as its fallback.
                string licenseKey = this.Context.Parameters["LICENSE_KEY"];
                String _licenseKey = this.Context.Parameters["LICENSE_KEY1"];
                if (string.IsNullOrEmpty(licenseKey))
                {
                    licenseKey = _licenseKey;
                }

                string passwordFilePath = this.Context.Parameters["PASSWORD_FILE_PATH"];

                string enableTertiary = this.Context.Parameters["ENABLE_TERTIARY_ADAPTER"];
                String _enableTertiary = normalizeParamValue(this.Context.Parameters["ENABLE_TERTIARY_ADAPTER1"]);
                if (string.IsNullOrEmpty(enableTertiary))
                {
                    enableTertiary = _enableTertiary;
                }
                else
                {
                    enableTertiary = normalizeParamValue(enableTertiary);
                }

                // Proxy, USB action and the sub-rule default to "" so that "KEY=" lines are
                // written and the commit keeps its own defaults or empty values.
                string networkProxy = this.Context.Parameters["NETWORK_PROXY"];
                if (string.IsNullOrEmpty(networkProxy))
                {
                    networkProxy = "";
                }
                string usbAdapterAction = this.Context.Parameters["USB_ADAPTER_ACTION"];
                if (string.IsNullOrEmpty(usbAdapterAction))
                {
                    usbAdapterAction = "";
                }
                string subRuleDisableAllPriamrInTestIfAnyPrimaryRequired = this.Context.Parameters["DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED"];
                if (string.IsNullOrEmpty(subRuleDisableAllPriamrInTestIfAnyPrimaryRequired))
                {
                    subRuleDisableAllPriamrInTestIfAnyPrimaryRequired = "";
                }
                string pwd = this.Context.Parameters["PASSWORD"];
                CryptorEngine ce = new CryptorEngine();

                // These raw values may be null, and concatenating null writes "KEY=" with an empty
                // value.
                String mode = this.Context.Parameters["MODE"];
                String primaryAdp = this.Context.Parameters["PRIMARY_ADAPTER"];
                String secAdp = this.Context.Parameters["SECONDARY_ADAPTER"];
                String whitelistAdp = this.Context.Parameters["WHITELIST_ADAPTER"];

                String listOfAdapterToDisable = this.Context.Parameters["DISABLE_ADAPTER_LIST"];
                // StreamWriter creates or truncates the file, so the content always comes from
                // this run only.
                TextWriter tw = new StreamWriter(pathOfTempFile);
                // Password and licence key are encrypted with the same CryptorEngine settings that
                // moveSettingsFile decrypts with.
                tw.WriteLine("PASSWORD=" + ce.Encrypt(pwd, true));
                tw.WriteLine("MODE=" + mode);
                tw.WriteLine("PRIMARY_ADAPTER=" + primaryAdp);
                tw.WriteLine("SECONDARY_ADAPTER=" + secAdp);
                tw.WriteLine("WHITELIST_ADAPTER=" + whitelistAdp);
                tw.WriteLine("DISABLE_ADAPTER_LIST=" + listOfAdapterToDisable);
                tw.WriteLine("ADD_BC_STARTMENU_ICON=" + addStartMenuIcon1);
                tw.WriteLine("ADD_ICON=" + addIcon);
                tw.WriteLine("PRIMARY_ENABLE_DISABLE_SECONDARY=" + primaryToSecAsString);
                tw.WriteLine("PRIMARY_DISABLE_ENABLE_SECONDARY=" + sec_To_primaryAsString);
                tw.WriteLine("DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN=" + disableSecondaryOnBootUpShutDown);
                tw.WriteLine("RELEASE_IP_ADDRESS=" + releaseIP);
                tw.WriteLine("ENABLE_TERTIARY_ADAPTER=" + enableTertiary);
                tw.WriteLine("SHOW_ADAPTER_CONFIG_WINDOW=" + showConfigScreen);
                tw.WriteLine("LICENSE_KEY=" + ce.Encrypt(licenseKey, true));
                // The path may carry a network user and password after commas, so it is kept
                // encrypted like the password and the licence key.
                tw.WriteLine("FILE_PATH_PASSWORD=" + (string.IsNullOrEmpty(passwordFilePath) ? "" : ce.Encrypt(passwordFilePath, true)));
                tw.WriteLine("NETWORK_PROXY=" + networkProxy);
                tw.WriteLine("USB_ADAPTER_ACTION=" + usbAdapterAction);
                // The key written here must match what moveSettingsFile tests against its constant
                // for this sub-rule, or the value is not read back.
                tw.WriteLine("DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED=" + subRuleDisableAllPriamrInTestIfAnyPrimaryRequired);
                tw.Close();
            }
            catch (Exception e)
            {
                if (eventLog != null)
                {
                    eventLog.WriteEntry("Got exception saveInputParams: " + e.Message);
                }
            }
        }
        /// <summary>
        /// Turns a switch into "0" or "1". Null, empty, "false" in any case and exactly "0" give
        /// "0"; everything else gives "1", so "no", "off" and " 0" all become "1".
        /// </summary>
        private string normalizeParamValue( string paramValue)
        {
            if (paramValue == null || paramValue.Length==0|| paramValue.ToLower().Equals("false") || paramValue.Equals("0")) 
            {
                return "0";
            }                       
            
                return "1";                        
        }
    }
}
