/*
 * Configures the application at install time and partly undoes it at uninstall. Installer data
 * comes in as one "KEY=value|KEY=value" string and is parsed into a dictionary. That dictionary
 * drives one of two paths: a full configuration, used for a fresh install or for an update with
 * RESET_ADAPTERS=1, or a partial settings update on reinstall. Both write whitelist adapters,
 * adapter categories, rules, password, proxy, debug flag and license key through BridgeChecker
 * database helpers. The uninstall entry stops a running bridgechecker process and, unless an
 * update is under way, can re-enable non-modem adapters. Log and uLog share one once-only logger
 * initialisation, so whichever runs first in a process picks the log file.
 */
using BridgeCheckerService;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace BCInstallerFunctions
{
    /// <summary>
    /// Holds only static members; its one piece of shared mutable state is the loggerInitDone flag
    /// that Log and uLog both read and set.
    /// </summary>
    public class BCInstallerFunctions
    {
        /// <summary>
        /// ANSI import of the Windows Installer property reader; szValueBuf receives the value and
        /// pchValueBuf is passed by reference, so the call can report back a size.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("msi.dll", EntryPoint = "MsiGetProperty", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int MsiGetProperty(
        System.IntPtr hInstall,
        string szName,
        [System.Runtime.InteropServices.Out] StringBuilder szValueBuf,
        ref int pchValueBuf);

        /// <summary>
        /// Base folder for install.log and uninstall.log, built from the common application data
        /// folder plus a forward-slash subpath; it is read only when the first log call of the
        /// process creates the log file.
        /// </summary>
        public static string pathOfAppDataFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
        /// <summary>
        /// Set by the first Log or uLog call; after that neither method deletes or reopens a log
        /// file, so one process writes to exactly one log file.
        /// </summary>
        private static bool loggerInitDone = false;

        /// <summary>
        /// Uninstall entry point. It always returns DialogResult.OK: errors are logged, and for the
        /// outer try also shown in a message box. With null data no update flag or enable flag is
        /// read, so only the process kill runs.
        /// </summary>
        public static DialogResult ProcessUninstallEvent(object data)
        {
            // Because this is the first log call here, uninstall.log is the file chosen; later Log
            // calls from GetPropertyStringValue write into the same file.
            uLog("BC Uninstaller started...  ");
            try
            {
                bool updateInProgress = false;
                bool shouldEnableAllAdapter = false;
                if (data != null)
                {
                    string rawDataString = data == null ? null : data.ToString();
                    if (rawDataString == null)
                    {
                        rawDataString = "";
                    }
                    Dictionary<string, string> properties = convertStringToDictionary(rawDataString);
                    // The dictionary lookup returns "" for a missing key, so Equals never sees
                    // null; only the exact string "1" marks an update.
                    if (GetPropertyStringValue(properties, "BC_INSTALL_IS_A_UPDATE").Equals("1"))
                    {
                        uLog("BCUnInstallFunctions: it's an update to existing installation....");
                        updateInProgress = true;
                    }
                    else
                    {
                        // ENABLE_ALL_ADAPTERS is read only when this is not an update, because an
                        // update never re-enables adapters.
                        String val = GetPropertyStringValue(properties, "ENABLE_ALL_ADAPTERS");
                        if (val.Equals("1"))
                        {
                            shouldEnableAllAdapter = true;
                        }
                        uLog("BCUnInstallFunctions: ENABLE_ALL_ADAPTERS value is - " + val);
                    }
                }
                //Kill the existing process if it's running as well
                foreach (var process in Process.GetProcesses())
                {
                    // Names are compared in lower case, and the loop stops after the first match,
                    // so at most one process is killed. If Kill throws, for example when access is
                    // denied, control jumps to the outer catch and the adapter step is skipped.
                    if (process.ProcessName.ToLower().Equals("bridgechecker"))
                    {
                        process.Kill();
                        break;
                    }
                }
                // During an update the adapters are left as they are, whatever ENABLE_ALL_ADAPTERS
                // says.
                if (!updateInProgress)
                {
                    if (shouldEnableAllAdapter)
                    {
                        uLog("BCUnInstallFunctions: enabling non-whitelisted adapters....");
                        // The using block disposes the adapter helper once the enabling loop
                        // finishes or fails.
                        using (BridgeChecker.ManageSystemAdaptersUtils adapterUtils = new BridgeChecker.ManageSystemAdaptersUtils())
                        {
                            try
                            {
                                // Initialisation runs before the three category lookups below.
                                adapterUtils.initSystemAdapters();
                                System.Collections.ArrayList all_adapter_list = adapterUtils.getAdapterListByCategory(BridgeChecker.BCConstants.CATEGORY_PRIMARY);
                                System.Collections.ArrayList secondary_aList = adapterUtils.getAdapterListByCategory(BridgeChecker.BCConstants.CATEGORY_SECONDARY);
                                System.Collections.ArrayList third_aList = adapterUtils.getAdapterListByCategory(BridgeChecker.BCConstants.CATEGORY_THIRD);
                                // AddRange appends to the list returned for the primary category,
                                // so the loop visits primary adapters first, then secondary, then
                                // third.
                                all_adapter_list.AddRange(secondary_aList);
                                all_adapter_list.AddRange(third_aList);

                                foreach (BridgeChecker.BCNetworkAdapter adapter in all_adapter_list)
                                {
                                    String typeAdapter = adapter.AdapterType;
                                    String adapterName = adapter.AdapterName;
                                    String deviceID = adapter.DeviceID;
                                    // Modem-type adapters are never enabled. The constant is the
                                    // receiver of Equals, so a null AdapterType simply counts as
                                    // non-modem.
                                    if (!BridgeChecker.BCConstants.TYPE_MODEM.Equals(typeAdapter))
                                    {
                                        var networkAdapter = BridgeChecker.BCUtils.GetNetworkAdapterInstance(adapterName, deviceID);
                                        // NetConnectionStatus 2 is treated as an adapter already
                                        // on, so it is not enabled again; an adapter not found is
                                        // skipped.
                                        if (networkAdapter != null && networkAdapter.NetConnectionStatus != 2)
                                        {

                                            // Each adapter has its own try, so one adapter that
                                            // fails to enable does not stop the others.
                                            try
                                            {
                                                uLog("Enabling adapter - " + adapterName);
                                                networkAdapter.Enable();
                                            }
                                            catch (Exception e)
                                            {
                                                uLog("Unable to enable adapter ( " + adapterName + ") Error - " + e.Message);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // This catch covers failures in initialisation or in the category
                                // lookups; in that case no adapter is enabled at all.
                                uLog("Unable to enable adapters, Error - " + e.Message);
                            }
                        }
                    }
                    else
                    {
                        uLog("BCUnInstallFunctions: Adapters will not be enabled as user haven't requested...");
                    }
                }
            }
            catch (Exception es)
            {
                uLog("Got error in uninstaller as : " + es.Message);
                // Only errors outside the adapter block reach here, such as a failed process
                // listing or kill, and only these are shown to the user.
                MessageBox.Show("Uninstall got error - " + es.Message);
            }
            return DialogResult.OK;
        }

        /// <summary>
        /// Install entry point. Null data becomes an empty dictionary, every property reads as "",
        /// BC_INSTALL_IS_A_UPDATE is then not "1", and the fresh-install path runs with all
        /// defaults.
        /// </summary>
        public static DialogResult ProcessUserOptoinsData(object data)
        {
            // As the first log call of the install process, this deletes any old install.log and
            // starts a new one.
            Log("BCInstallFunctions execution started........");
            Log("BCInstallFunctions: installer data received...");
            string rawDataString = data == null ? null : data.ToString();
            if (rawDataString == null)
            {
                rawDataString = "";
            }
            Dictionary<string, string> properties = convertStringToDictionary(rawDataString);
            String isUpdate = GetPropertyStringValue(properties, "BC_INSTALL_IS_A_UPDATE");
            String reSetAdapter = GetPropertyStringValue(properties, "RESET_ADAPTERS");
            if (isUpdate.Equals("1"))
            {
                Log("BCInstallFunctions: it's an update to existing installation....");
                //Here we need to update setting for existing application, as app is being updated.

                if (!string.IsNullOrEmpty(reSetAdapter) && reSetAdapter.Equals("1"))
                {
                    // With RESET_ADAPTERS=1 an update takes the full ConfigureApp path, which
                    // writes defaults for every rule the installer did not pass, unlike
                    // updateAppSettingsOnReinstall.
                    Log("BCInstallFunctions: it's an update but user has asked to reset all adapter so it's just like fresh install...");
                    ConfigureApp(properties);
                }
                else
                {
                    // Any RESET_ADAPTERS value other than "1", including empty, keeps the stored
                    // settings and overwrites only the ones that are supplied.
                    updateAppSettingsOnReinstall(properties);
                }
            }
            else
            {
                Log("BCInstallFunctions: it's an fresh install..." + BridgeChecker.BCUtils.getSystemVersionAndBuild() +
                    " and OS: " + Environment.OSVersion.VersionString);

                // Runs only on a fresh install, before ConfigureApp; an update with
                // RESET_ADAPTERS=1 goes to ConfigureApp without this call.
                BridgeChecker.ManageSystemAdaptersUtils.UpdateSystemAdaptersIfWindowsUpdated();

                //Here we need to configure the app...  
                ConfigureApp(properties);
            }
            return DialogResult.OK;
        }

        /// <summary>
        /// Update path: each setting is written only when its property is non-empty, so settings
        /// the installer did not pass keep their stored values.
        /// </summary>
        private static void updateAppSettingsOnReinstall(Dictionary<string, string> properties)
        {
            Log("BCInstallFunctions: Updated started...");
            // This one instance serves the whitelist, proxy and rule writes; the password and
            // license helpers each create their own BCDBUtils.
            BridgeChecker.BCDBUtils dbUtils = new BridgeChecker.BCDBUtils();

            //Update the password is password is provided
            String Password = GetPropertyStringValue(properties, "PASSWORD");
            // Source routing: a path containing "http" is fetched as a URL; one containing a comma
            // or "////", or starting with a backslash, is read as a network path; anything else,
            // including "", goes to the local-file reader. Example: \\srv\share\pwd.txt,user,pass
            // takes the network branch. With only PASSWORD given, the path is "", so
            // updatePassword skips the file and stores the hash of the password.
            String PasswordFilePath = GetPropertyStringValue(properties, "PASSWORD_FILE_PATH");
            String networkProxy = GetPropertyStringValue(properties, "NETWORK_PROXY");

            // GetPropertyStringValue never returns null, so the Contains and StartsWith calls
            // below are valid even when only the password was supplied.
            if (!string.IsNullOrEmpty(PasswordFilePath) || !string.IsNullOrEmpty(Password))
            {
                if (PasswordFilePath.Contains("http"))
                {
                    updatePasswordUsingHttp(PasswordFilePath, Password, networkProxy);
                }
                else if (PasswordFilePath.Contains(",") || PasswordFilePath.Contains("////") || PasswordFilePath.StartsWith("\\"))
                {
                    updatePasswordFromNetwork(PasswordFilePath, Password);
                }
                else
                {
                    updatePassword(PasswordFilePath, Password);
                }
            }

            //Update license key if provided
            String licenseKey = GetPropertyStringValue(properties, "LICENSE_KEY");
            // Only a non-empty key is saved; updateLicenseKey also ignores keys that are
            // whitespace only.
            if (!string.IsNullOrEmpty(licenseKey))
            {
                updateLicenseKey(licenseKey);
            }


            //Update whitelist adapters if provided.
            String whitelistAdaptersFilePath = GetPropertyStringValue(properties, "WHITELIST_ADAPTERS_FILE_LOCATION");
            String whitelistAdapters = GetPropertyStringValue(properties, "WHITELIST_ADAPTER");
            // Called even when both values are empty; in that case it only logs and inserts
            // nothing. Any HTTP fetch of the list uses the proxy string passed in directly, not
            // one already saved.
            updateWhitelistAdapters(dbUtils, whitelistAdapters, whitelistAdaptersFilePath, networkProxy);
            if (!string.IsNullOrEmpty(networkProxy))
            {
                try
                {
                    // A proxy failure is logged and does not stop the rule updates that follow.
                    dbUtils.SaveNetworkProxy(networkProxy);
                }
                catch (Exception e)
                {
                    Log("Unable to save settings in BC_Settings table.... Reason: " + e.Message);
                }
            }
            //Put all admin setting values into running application...
            try
            {
                // All rule writes share this try, so the first database exception skips every
                // later rule and setupLoggingParam as well.
                String sql = "";
                string rulePrimaryEnable = GetPropertyStringValue(properties, "PRIMARY_ENABLE_DISABLE_SECONDARY");
                if (!string.IsNullOrEmpty(rulePrimaryEnable))
                {
                    // EscapeSqlValue doubles single quotes, so a value such as o'k is written as
                    // o''k inside the literal.
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + EscapeSqlValue(rulePrimaryEnable) + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_PRIMARY_ENABLE_DISABLE_SECONDARY + "'";
                    dbUtils.ExecuteUpdateQuery(sql);
                }

                string rulePrimaryDisable = null;
                string rulePrimaryDisableLV = null;

                // The same variable is reused to hold the PRIMARY_DISABLE_ENABLE_SECONDARY value.
                rulePrimaryEnable = GetPropertyStringValue(properties, "PRIMARY_DISABLE_ENABLE_SECONDARY");
                if (!string.IsNullOrEmpty(rulePrimaryEnable))
                {
                    rulePrimaryDisable = rulePrimaryEnable;
                    // A value of "2" only sets the leave-as-is rule to "1" and does not write the
                    // enable-secondary rule, so that rule keeps its stored value.
                    if (rulePrimaryEnable.Equals("2"))
                    {
                        rulePrimaryDisableLV = "1";
                        sql = "update BCMode_Settings set PROPERTY_VALUE='" + rulePrimaryDisableLV + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS + "'";
                        dbUtils.ExecuteUpdateQuery(sql);
                    } else
                    {
                        // Any other non-empty value, such as "1" or "0", is stored as the
                        // enable-secondary rule; for "1" the leave-as-is rule is left untouched.
                        sql = "update BCMode_Settings set PROPERTY_VALUE='" + EscapeSqlValue(rulePrimaryDisable) + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY + "'";
                        dbUtils.ExecuteUpdateQuery(sql);
                        
                        // With "0" the leave-as-is rule is turned on, as a fresh install does, so
                        // one of the two rules is always "1".
                        if (rulePrimaryDisable.Equals("0"))
                        {
                            rulePrimaryDisableLV = "1";
                            sql = "update BCMode_Settings set PROPERTY_VALUE='" + rulePrimaryDisableLV + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS + "'";
                            dbUtils.ExecuteUpdateQuery(sql);
                        }
                    }
                }

                // Like every rule below, this one is written only when the installer passed a
                // non-empty value; no defaults are applied on update.
                string disableSecondaryOnBootupShutdown = GetPropertyStringValue(properties, "DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN");
                if (!string.IsNullOrEmpty(disableSecondaryOnBootupShutdown))
                {
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + EscapeSqlValue(disableSecondaryOnBootupShutdown) + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN + "'";
                    dbUtils.ExecuteUpdateQuery(sql);
                }

                string releaseIp = GetPropertyStringValue(properties, "RELEASE_IP_ADDRESS");
                if (!string.IsNullOrEmpty(releaseIp))
                {
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + EscapeSqlValue(releaseIp) + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER + "'";
                    dbUtils.ExecuteUpdateQuery(sql);
                }

                string thirdAdapter = GetPropertyStringValue(properties, "ENABLE_TERTIARY_ADAPTER");
                if (!string.IsNullOrEmpty(thirdAdapter))
                {
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + EscapeSqlValue(thirdAdapter) + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED + "'";
                    dbUtils.ExecuteUpdateQuery(sql);
                }
                string usbAdaptersAction = GetPropertyStringValue(properties, "USB_ADAPTER_ACTION");
                if (!string.IsNullOrEmpty(usbAdaptersAction))
                {
                    // The action is lower-cased before it is compared, so "Disable" matches the
                    // same constant as "disable". An unrecognised value is only logged, and the
                    // stored action stays as it was.
                    usbAdaptersAction = usbAdaptersAction.ToLower();
                    if (usbAdaptersAction.Equals(BridgeChecker.BCConstants.USB_ADAPTER_ACTION_DISABLE) || usbAdaptersAction.Equals(BridgeChecker.BCConstants.USB_ADAPTER_ACTION_WHITELIST))
                    {
                        sql = "update BCMode_Settings set PROPERTY_VALUE='" + usbAdaptersAction + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.USB_ADAPTERS_ACTION + "'";
                        dbUtils.ExecuteUpdateQuery(sql);
                    }
                    else
                    {
                        Log("Invalid usb adapter action received..." + usbAdaptersAction);
                    }
                }
                // Here the property name passed by the installer is the BCConstants value itself,
                // the same string that is used as PROPERTY_TYPE in the update.
                string disableAllPrimaryIfAnyConnected = GetPropertyStringValue(properties, BridgeChecker.BCConstants.SUB_RULE_DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED);
                if (!string.IsNullOrEmpty(disableAllPrimaryIfAnyConnected))
                {
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + EscapeSqlValue(disableAllPrimaryIfAnyConnected) + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.SUB_RULE_DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED + "'";
                    dbUtils.ExecuteUpdateQuery(sql);
                }
                // Unlike the rules above, the debug flag is always written: on an update it
                // becomes "0" unless the installer passed exactly "1".
                setupLoggingParam(properties, dbUtils);

                Log("BCInstallFunctions: Update finished...");
            }
            catch (System.Exception dbStrFault)
            {
                // Catches any failure from the rule block above, including one thrown by
                // setupLoggingParam.
                Log("Unable to save settings in BCMode_Settings table.... Reason: " + dbStrFault.Message);
            }
        }

        /// <summary>
        /// Reduces the debug logging property to "1" or "0": only the exact string "1" gives "1",
        /// and empty, "true" or any other value gives "0". The result is always saved through
        /// SavePropertyInBCSetting.
        /// </summary>
        private static void setupLoggingParam(Dictionary<string, string> properties, BridgeChecker.BCDBUtils dbUtils)
        {
            String debugLoggingEnabled = GetPropertyStringValue(properties, BridgeChecker.BCConstants.DEBUG_LOGGING_ENABLED);
            if (!string.IsNullOrEmpty(debugLoggingEnabled) && debugLoggingEnabled.Equals("1"))
            {
                debugLoggingEnabled = "1";
            }
            else
            {
                debugLoggingEnabled = "0";
            }
            Log("Debug logging disabled : " + debugLoggingEnabled);
            dbUtils.SavePropertyInBCSetting(BridgeChecker.BCConstants.DEBUG_LOGGING_ENABLED, debugLoggingEnabled);
        }

        /// <summary>
        /// Full configuration: every rule gets the installer value or a default, then everything is
        /// written in this order: SwitchApp flag, whitelist, proxy, system adapters, password,
        /// named primary and secondary adapters, rules, license. The outer try means a throw that
        /// no inner try catches, such as a failed SwitchApp update, skips every later step.
        /// </summary>
        private static void ConfigureApp(Dictionary<string, string> properties)
        {
            try
            {
                //Get the value for prperties from the msi handler
                String ProductCode = GetPropertyStringValue(properties, "ProductCode");

                String Password = GetPropertyStringValue(properties, "PASSWORD");
                String PrimaryAdapter = GetPropertyStringValue(properties, "PRIMARY_ADAPTER");
                String SecondaryAdapter = GetPropertyStringValue(properties, "SECONDARY_ADAPTER");
                String whitelistadapters = GetPropertyStringValue(properties, "WHITELIST_ADAPTER");

                String disablednadapters = GetPropertyStringValue(properties, "DISABLE_ADAPTER_LIST");
                String whitelistadaptersfilepath = GetPropertyStringValue(properties, "WHITELIST_ADAPTERS_FILE_LOCATION");

                String addIcon = GetPropertyStringValue(properties, "ADD_ICON");
                String addStratupMenuIcon = GetPropertyStringValue(properties, "ADD_BC_STARTMENU_ICON");

                String licenseKey = GetPropertyStringValue(properties, "LICENSE_KEY");

                String adminPwdUrl = GetPropertyStringValue(properties, "PASSWORD_FILE_PATH");


                // The primary-enable rule defaults to "1" and takes any non-empty value unchanged.
                string rulePrimaryEnable = "1";
                string getValue = GetPropertyStringValue(properties, "PRIMARY_ENABLE_DISABLE_SECONDARY");
                if (!string.IsNullOrEmpty(getValue))
                {
                    rulePrimaryEnable = getValue;
                }

                // Mapping of PRIMARY_DISABLE_ENABLE_SECONDARY to (disable, leave-as-is): empty
                // gives ("1","0"), "1" gives ("1","0"), "2" gives ("0","1"), and any other value,
                // such as "0", gives ("0","0"). The later check on rulePrimaryDisable then lifts
                // leave-as-is to "1", so exactly one of the two ends up "1".
                string rulePrimaryDisable = "0";
                string rulePrimaryDisableWithLV = "0";
                getValue = GetPropertyStringValue(properties, "PRIMARY_DISABLE_ENABLE_SECONDARY");
                if (!string.IsNullOrEmpty(getValue))
                {
                    if (getValue.Equals("1"))
                    {
                        rulePrimaryDisable = "1";
                    } else if (getValue.Equals("2"))
                    {
                        rulePrimaryDisableWithLV = "1";
                    }
                }
                else
                {
                    rulePrimaryDisable = "1";
                }

                // Defaults to "0"; any non-empty value is stored unchanged, without checking it.
                string disableSecondaryOnBootupShutdown = "0";
                getValue = GetPropertyStringValue(properties, "DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN");
                if (!string.IsNullOrEmpty(getValue))
                {
                    disableSecondaryOnBootupShutdown = getValue;
                }


                // Defaults to "1", so IP release stays on unless the installer passes another
                // value.
                string releaseIp = "1";
                getValue = GetPropertyStringValue(properties, "RELEASE_IP_ADDRESS");
                if (!string.IsNullOrEmpty(getValue))
                {
                    releaseIp = getValue;
                }

                string thirdAdapter = "0";//by default is will be disabled...
                getValue = GetPropertyStringValue(properties, "ENABLE_TERTIARY_ADAPTER");
                if (!string.IsNullOrEmpty(getValue))
                {
                    thirdAdapter = getValue;
                }
                String networkProxy = GetPropertyStringValue(properties, "NETWORK_PROXY");

                // Defaults to "". Unlike the update path, an invalid action here leads to "" being
                // written to the database, replacing any stored action.
                string usbAdaptersAction = "";
                getValue = GetPropertyStringValue(properties, "USB_ADAPTER_ACTION");
                if (!string.IsNullOrEmpty(getValue))
                {
                    getValue = getValue.ToLower();
                    if (getValue.Equals(BridgeChecker.BCConstants.USB_ADAPTER_ACTION_DISABLE) || getValue.Equals(BridgeChecker.BCConstants.USB_ADAPTER_ACTION_WHITELIST))
                    {
                        usbAdaptersAction = getValue;
                    }
                    else
                    {
                        Log("Invalid usb adapter action received..." + getValue);
                    }
                }

                // Only the exact string "1" makes wireless primary; "true" or "yes" leave wired as
                // primary.
                string makeWifiAsPrimary = "0";
                getValue = GetPropertyStringValue(properties, "MAKE_WIRELESS_PRIMARY");
                if ("1".Equals(getValue))
                {
                    Log("user has choose to make wireless adapter a primary adapter....");
                    makeWifiAsPrimary = "1";
                }
                else
                {
                    Log("Wired adapter will be primary only....");
                }

                // This rule has no default, so a missing property writes an empty value to the
                // rule.
                string disableAllPrimaryIfAnyConnected = GetPropertyStringValue(properties, BridgeChecker.BCConstants.SUB_RULE_DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED);
                
                getValue = GetPropertyStringValue(properties, "SHOW_ADAPTER_CONFIG_WINDOW");
                if (!string.IsNullOrEmpty(getValue))
                {
                    // Converts the value only; "1"/"0" and "true"/"false" are all accepted, so the
                    // value cannot end the configuration.
                    BridgeChecker.BCUtils.ConvertTrueFalseToBinary(getValue);
                }

                //Install the management instrumentation..
                
                String TargetDir = GetPropertyStringValue(properties, "TARGETDIR");
                try
                {

                    // regesterAssambliy catches its own exceptions; this outer catch only adds a
                    // guard, and configuration goes on in either case.
                    regesterAssambliy(TargetDir);
                }
                catch (Exception e)
                {

                    Log("Installer:regesterAssambliy got error but will continue.." + e.Message);
                    Log(e.StackTrace);
                }

                BridgeChecker.BCDBUtils dbUtils = new BridgeChecker.BCDBUtils();
                // This write has no try of its own, so its failure ends ConfigureApp through the
                // outer catch.
                String sql = "update SwitchApp set standalone = '1'";
                dbUtils.ExecuteUpdateQuery(sql);

                //Insert whitelist adapter in the database...
                updateWhitelistAdapters(dbUtils, whitelistadapters, whitelistadaptersfilepath, networkProxy);

                if (!string.IsNullOrEmpty(networkProxy))
                {
                    try
                    {
                        dbUtils.SaveNetworkProxy(networkProxy);
                    }
                    catch (Exception e)
                    {
                        Log("Unable to save settings in BC_Settings table.... Reason: " + e.Message);
                    }
                }

                //Insert default adapter in the database.

                Log("**************** Inserting default settings into BCAdapters table...**************** ");
                // System adapters are inserted before the PRIMARY_ADAPTER and SECONDARY_ADAPTER
                // updates below, which then set the category of the named adapters.
                BridgeChecker.ManageSystemAdaptersUtils.InsertSystemAdaptersInDB(makeWifiAsPrimary.Equals("1"));
                Log("**************** Inserted default settings into BCAdapters table...**************** ");


                // Uses the same URL, network and local-file routing as the update path.
                if (!string.IsNullOrEmpty(adminPwdUrl) || !string.IsNullOrEmpty(Password))
                {
                    if (adminPwdUrl.Contains("http"))
                    {
                        updatePasswordUsingHttp(adminPwdUrl, Password, networkProxy);
                    }
                    else if (adminPwdUrl.Contains(",") || adminPwdUrl.Contains("////") || adminPwdUrl.StartsWith("\\"))
                    {
                        updatePasswordFromNetwork(adminPwdUrl, Password);
                    } else
                    {
                        updatePassword(adminPwdUrl, Password);
                    }
                }

                if (!string.IsNullOrEmpty(PrimaryAdapter))
                {
                    try
                    {
                        // The adapter is matched by exact AdapterName; a name that matches no row
                        // updates nothing, and the predefined-adapter table is still updated next.
                        String sqlCategory = "UPDATE BC_SYSTEM_ADAPTER_LIST SET AdapterCategory='" + BridgeChecker.BCConstants.CATEGORY_PRIMARY + "'where AdapterName='" + EscapeSqlValue(PrimaryAdapter) + "'";
                        dbUtils.ExecuteUpdateQuery(sqlCategory);
                        BridgeChecker.BCManagePredefinedAdaptersDBUtil.updatePredefinedAdapterCategory(PrimaryAdapter, BridgeChecker.BCConstants.CATEGORY_PRIMARY);
                        Log("Updated provided ( " + PrimaryAdapter + ") as primary adapter into system adapter table");
                    }
                    catch (Exception e)
                    {
                        Log("Unable to insert primary adapter into BCAdaptertables reason:" + e.Message);
                    }
                }

                if (!string.IsNullOrEmpty(SecondaryAdapter))
                {
                    try
                    {
                        String sqlCategory = "UPDATE BC_SYSTEM_ADAPTER_LIST SET AdapterCategory='" + BridgeChecker.BCConstants.CATEGORY_SECONDARY + "'where AdapterName='" + EscapeSqlValue(SecondaryAdapter) + "'";
                        dbUtils.ExecuteUpdateQuery(sqlCategory);
                        BridgeChecker.BCManagePredefinedAdaptersDBUtil.updatePredefinedAdapterCategory(SecondaryAdapter, BridgeChecker.BCConstants.CATEGORY_SECONDARY);
                        Log("Updated provided ( " + SecondaryAdapter + ") as secondary adapter into system adapter table");
                    }
                    catch (Exception e)
                    {
                        Log("Unable to insert secondary adapter into BCAdaptertables reason:" + e.Message);
                    }
                }

                //Insert applcation setting in dbs
                try
                {
                    // The rule values computed above are written here in sequence; a throw in one
                    // write skips the rest and setupLoggingParam.
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + EscapeSqlValue(rulePrimaryEnable) + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_PRIMARY_ENABLE_DISABLE_SECONDARY + "'";
                    dbUtils.ExecuteUpdateQuery(sql);

                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + rulePrimaryDisable + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY + "'";
                    dbUtils.ExecuteUpdateQuery(sql);

                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + rulePrimaryDisableWithLV + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS + "'";
                    dbUtils.ExecuteUpdateQuery(sql);

                    // rulePrimaryDisable is "0" for the value "2" and for unrecognised values. For
                    // "2" leave-as-is is already "1" and this rewrites it; for a value such as "0"
                    // it changes leave-as-is from "0" to "1".
                    if (rulePrimaryDisable.Equals("0"))
                    {
                        sql = "update BCMode_Settings set PROPERTY_VALUE='1' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS + "'";
                        dbUtils.ExecuteUpdateQuery(sql);
                    }

                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + EscapeSqlValue(disableSecondaryOnBootupShutdown) + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN + "'";
                    dbUtils.ExecuteUpdateQuery(sql);

                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + EscapeSqlValue(releaseIp) + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER + "'";
                    dbUtils.ExecuteUpdateQuery(sql);

                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + EscapeSqlValue(thirdAdapter) + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED + "'";
                    dbUtils.ExecuteUpdateQuery(sql);

                    // usbAdaptersAction can only be "" or one of the two accepted constants at
                    // this point.
                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + usbAdaptersAction + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.USB_ADAPTERS_ACTION + "'";
                    dbUtils.ExecuteUpdateQuery(sql);

                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + EscapeSqlValue(disableAllPrimaryIfAnyConnected) + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.SUB_RULE_DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED + "'";
                    dbUtils.ExecuteUpdateQuery(sql);

                    sql = "update BCMode_Settings set PROPERTY_VALUE='" + makeWifiAsPrimary + "' where PROPERTY_TYPE='" + BridgeChecker.BCConstants.MAKE_WIRELESS_ADAPTER_PRIMARY + "'";
                    dbUtils.ExecuteUpdateQuery(sql);

                    // The debug flag is written last in this block, so any earlier rule failure
                    // leaves it unwritten.
                    setupLoggingParam(properties, dbUtils);
                }
                catch (System.Exception dbStrFault)
                {
                    Log("Unable to save settings in BCMode_Settings table.... Reason: " + dbStrFault.Message);
                }

                // The license step sits outside the rule try, so the key is still saved when the
                // rule writes failed.
                if (!string.IsNullOrEmpty(licenseKey))
                {
                    updateLicenseKey(licenseKey);
                }
            }
            catch (System.Exception esa)
            {
                // The message and then the full exception text are logged; the caller still
                // returns OK.
                Log("Error: Unable to configure the app.....");
                Log(esa.Message);
                Log(esa.ToString());

            }

        }

        /// <summary>
        /// Merges the inline list, split on commas, with the list from the file, split on newlines.
        /// Example: adapters "A,B" and a file holding "C\nD" give A, B, C, D, and "A,,B" loses its
        /// empty entry through the filter below. Names are not trimmed, so surrounding spaces stay
        /// part of the name.
        /// </summary>
        private static void updateWhitelistAdapters(BridgeChecker.BCDBUtils dbUtils, String adapters, String adaptersFilePath, String networkProxy)
        {
            string[] allWhitelistAdapters = null;
            if (!string.IsNullOrEmpty(adapters))
            {
                allWhitelistAdapters = adapters.Split(',');
            }
            if (!string.IsNullOrEmpty(adaptersFilePath))
            {
                string[] fileAdapters = GetAllWhiteListAdapterFromFilePath(adaptersFilePath, networkProxy);
                if (allWhitelistAdapters == null)
                {
                    // With only a file path, an unreadable or empty file leaves the list null, and
                    // the method logs that no adapters were provided.
                    allWhitelistAdapters = fileAdapters;
                }
                else
                {
                    // Concat keeps names from both sources; fileAdapters is null when the file was
                    // empty or could not be read, and then only the given names are kept.
                    allWhitelistAdapters = allWhitelistAdapters.Concat(fileAdapters ?? new string[0]).ToArray();
                }
            }
            else
            {
                Log("Info: whitelist adapters file path location is not provided...");
            }
            if (allWhitelistAdapters != null && allWhitelistAdapters.Length > 0)
            {
                // Empty entries are dropped only after the length check, so a list made only of
                // empty entries reaches the insert as an empty array.
                allWhitelistAdapters = allWhitelistAdapters.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                try
                {
                    // The logged count is taken after filtering, so it matches what was passed to
                    // the insert.
                    dbUtils.InsertAllWhitelistAdapters(allWhitelistAdapters);
                    Log("Info: inserted (" + allWhitelistAdapters.Length + ") whitelisted adapter in Whitelist adapters table...");
                }
                catch (Exception e)
                {
                    Log("Error: unable to insert whitelisted adaptes (via file) in the database... Reason: " + e.Message);
                    Log(e.ToString());
                }
            }
            else
            {
                Log("Info: no whitelist adapters provided...");
            }
        }

        /// <summary>
        /// Stores the key untrimmed, resets the activation retry counter to "0", and sets the flag
        /// for activation on launch; no activation is attempted here. A key that is whitespace only
        /// is skipped.
        /// </summary>
        private static void updateLicenseKey(System.String key)
        {
            try
            {
                if (string.IsNullOrEmpty(key) || key.Trim().Length == 0)
                {
                    Log("No license key provided so nothing to activate...");
                    return;
                }
                Log("Saving the license key....");
                BridgeChecker.BCDBUtils dbUtils = new BridgeChecker.BCDBUtils();
                dbUtils.SavePropertyInBCSetting(BridgeChecker.BCConstants.LICENSE_KEY, key);
                dbUtils.SavePropertyInBCSetting(BridgeChecker.BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT, "0");
                dbUtils.SavePropertyInBCSetting(BridgeChecker.BCConstants.ACTIVATE_LICENSE_UPON_LAUNCH, "1");
                Log("Saved license key and activation will be performed as soon as service is started....");

            }
            catch (Exception e)
            {
                Log("Installer: unable to activate the license ..." + e.Message);
                Log(e.StackTrace);
            }
        }

        private static string[] GetAllWhiteListAdapterFromFilePath(string filePath, string networkProxy)
        {
            string strAllData = null;
            // Only the part before the first comma is logged, so credentials in a network path
            // stay out of the log.
            Log("Loading whitelist adapters list from path - " + StripCredentials(filePath));

            if (!string.IsNullOrEmpty(filePath))
            {
                if (filePath.ToLower().StartsWith("http"))
                {
                    strAllData = ReadFileDataFromURL(filePath, networkProxy);

                } else if (filePath.Contains(",") || filePath.Contains("////") || filePath.StartsWith("\\"))
                {
                    strAllData = ReadDataFromIntranetURL(filePath);
                } else
                {
                    try
                    {
                        // No comma is present on this branch, so the full path can be logged on
                        // failure below.
                        strAllData = File.ReadAllText(filePath);
                    }
                    catch (Exception e)
                    {
                        Log("Error: unable to read whitelist adapter file from path - " + filePath);
                        Log(e.ToString());
                    }
                }
            }
            // The whole loaded text is logged, even when it is null.
            Log("Info: all loaded whitelist adapters are - " + strAllData);
            if (string.IsNullOrEmpty(strAllData))
            {
                return null;
            }
            // Lines are split on '\n' only.
            return strAllData.Split('\n');
        }

        /// <summary>
        /// The fetched body is stored whole, upper-cased, as the admin password value, so the file
        /// has to hold the value in its stored form. Only when the fetch gives nothing is
        /// PasswordUtil.hashCode(pwd) stored instead. When both are empty, nothing is written.
        /// </summary>
        private static void updatePasswordUsingHttp(string filePath, string pwd, string networkProxy)
        {
            String passwordLine = null;
            BridgeChecker.PasswordUtil pwdUtil = new BridgeChecker.PasswordUtil();
            passwordLine = ReadFileDataFromURL(filePath, networkProxy);

            if (string.IsNullOrEmpty(passwordLine) && !string.IsNullOrEmpty(pwd))
            {
                passwordLine = pwdUtil.hashCode(pwd);
            }
            if (!string.IsNullOrEmpty(passwordLine))
            {
                try
                {
                    // Both the fetched value and the hashed value are upper-cased, so the stored
                    // column is always in upper case.
                    passwordLine = passwordLine.ToUpper();
                    BridgeChecker.BCDBUtils dbUtils = new BridgeChecker.BCDBUtils();
                    String sql = "UPDATE AdminPasswordTable SET AdminPWD='" + EscapeSqlValue(passwordLine) + "'";
                    dbUtils.ExecuteUpdateQuery(sql);
                }
                catch (Exception e)
                {
                    Log(e.ToString());
                }
            }
        }

        /// <summary>
        /// Same fallback order as the URL version, but only the first line of the network file is
        /// used.
        /// </summary>
        private static void updatePasswordFromNetwork(string filePath, string pwd)
        {
            String passwordLine = null;
            BridgeChecker.PasswordUtil pwdUtil = new BridgeChecker.PasswordUtil();
            Log("Updating password using network path - " + StripCredentials(filePath));
            string data = ReadDataFromIntranetURL(filePath);
            if (!string.IsNullOrEmpty(data))
            {
                string[] lines = data.Split('\n');
                if (lines.Length >= 0)
                {
                    // A file with Windows line endings leaves '\r' at the end of the line.
                    passwordLine = lines[0].TrimEnd('\r');
                }
                else
                {
                    passwordLine = data;
                }
            }
            if (string.IsNullOrEmpty(passwordLine) && !string.IsNullOrEmpty(pwd))
            {
                passwordLine = pwdUtil.hashCode(pwd);
            }
            if (!string.IsNullOrEmpty(passwordLine))
            {
                try
                {
                    passwordLine = passwordLine.ToUpper();
                    BridgeChecker.BCDBUtils dbUtils = new BridgeChecker.BCDBUtils();
                    String sql = "UPDATE AdminPasswordTable SET AdminPWD='" + EscapeSqlValue(passwordLine) + "'";
                    dbUtils.ExecuteUpdateQuery(sql);
                }
                catch (Exception e)
                {
                    Log(e.ToString());
                }
            }
        }
        /// <summary>
        /// Reads the first line of a local file; File.ReadAllLines already strips line endings. A
        /// read error is logged and then handled like an empty file, so the PASSWORD hash becomes
        /// the fallback.
        /// </summary>
        private static void updatePassword(string filePath, string pwd)
        {
            String passwordLine = null;
            BridgeChecker.PasswordUtil pwdUtil = new BridgeChecker.PasswordUtil();
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    string[] lines = System.IO.File.ReadAllLines(filePath);
                    if (lines.Length >= 0)
                    {
                        passwordLine = lines[0];
                    }
                }
                catch (Exception e)
                {
                    Log(e.ToString());
                }

            }
            if (string.IsNullOrEmpty(passwordLine) && !string.IsNullOrEmpty(pwd))
            {
                passwordLine = pwdUtil.hashCode(pwd);
            }
            if (!string.IsNullOrEmpty(passwordLine))
            {
                try
                {
                    passwordLine = passwordLine.ToUpper();
                    String sql = "UPDATE AdminPasswordTable SET AdminPWD='" + EscapeSqlValue(passwordLine) + "'";
                    BridgeChecker.BCDBUtils dbUtils = new BridgeChecker.BCDBUtils();
                    dbUtils.ExecuteUpdateQuery(sql);
                }
                catch (Exception e)
                {
                    Log(e.ToString());
                }
            }
        }

        /// <summary>
        /// Reads a network file. The form "path,user,password" reads it under impersonation of that
        /// user; '#' in the user name stands for a space. Without both user and password the file
        /// is read as the current user and its lines are returned joined by '\n'.
        /// </summary>
        private static string ReadDataFromIntranetURL(string filePath)
        {
            // A path without a comma keeps user and password empty and is read without
            // impersonation.
            String strLine = null;
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    String hostname = System.Environment.MachineName;
                    String user = "";
                    String password = "";
                    if (filePath.Contains(","))
                    {
                        int pos = 0;
                        // Only the first three comma-separated parts are used, so the password
                        // itself cannot contain a comma: path,user,pa,ss yields the password "pa".
                        string[] creds = filePath.Split(',');
                        foreach (String p in creds)
                        {
                            if (pos == 0)
                                filePath = p;
                            if (pos == 1)
                            {
                                user = p;
                                if (user != null)
                                {
                                    if (user.Contains("#"))
                                    {
                                        // Example: the user part "first#last" becomes "first
                                        // last".
                                        user = user.Replace("#", " ");
                                    }
                                }
                            }
                            if (pos == 2)
                                password = p;
                            pos++;
                        }
                    }
                    if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
                    {
                        // Reading line by line and joining with '\n' turns "a\r\nb" into "a\nb",
                        // so callers that split on '\n' get clean lines.
                        string[] lines = System.IO.File.ReadAllLines(filePath);
                        if (lines.Length >= 0)
                        {
                            strLine = string.Join("\n", lines);
                        }
                    } else
                    {
                        Log("Using username as (" + user + ") and password as (********)");
                        // The file is read inside the using block, while the Impersonation object
                        // created from the parsed user and password is alive.
                        using (new Impersonation(user, password))
                        {
                            try
                            {
                                // With credentials, the full text is returned as read, including
                                // any '\r' characters, unlike the joined form above.
                                String data = File.ReadAllText(filePath);
                                if (string.IsNullOrEmpty(data)) { 
                                String[] lines = System.IO.File.ReadAllLines(filePath);
                                 if (lines.Length >= 0)
                                    {
                                        strLine = lines[0];
                                    }
                                }
                                else
                                {
                                    strLine = data;
                                }
                            }
                            catch (Exception e)
                            {
                                // This inner catch logs read errors under impersonation and leaves
                                // strLine null.
                                Log(e.ToString());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log("Error: unable to read file from local network path");
                    Log(e.ToString());
                }
            }
            return strLine;
        }

        /// <summary>
        /// Downloads the whole body of a URL as text. A proxy is applied only when BCUtils builds
        /// one from the string. Any failure, including a failure building the proxy, is logged and
        /// returns null.
        /// </summary>
        private static String ReadFileDataFromURL(string filePath, string networkProxy)
        {
            WebProxy proxy = null;
            String strLine = null;
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    proxy = BridgeChecker.BCUtils.GetWebProxyUsingString(networkProxy);
                    // A path containing "https" uses an explicit HttpWebRequest; everything else
                    // goes through WebRequest.Create, which picks the handler from the URI scheme.
                    if (filePath.Contains("https"))
                    {
                        HttpWebRequest mywebRequest1 = (HttpWebRequest)HttpWebRequest.Create(filePath);
                        if (proxy != null)
                        {
                            mywebRequest1.Proxy = proxy;
                        }
                        using (HttpWebResponse myWebResponse1 = (HttpWebResponse)mywebRequest1.GetResponse())
                        using (StreamReader readStream1 = new StreamReader(myWebResponse1.GetResponseStream()))
                        {
                            strLine = readStream1.ReadToEnd();
                        }
                    }
                    else
                    {
                        WebRequest mywebRequest = WebRequest.Create(filePath);
                        if (proxy != null)
                        {
                            mywebRequest.Proxy = proxy;
                        }
                        using (WebResponse myWebResponse = mywebRequest.GetResponse())
                        using (StreamReader readStream = new StreamReader(myWebResponse.GetResponseStream()))
                        {
                            strLine = readStream.ReadToEnd();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log("Error while reading file  from server:" + filePath);
                    Log(e.ToString());
                }
            }
            return strLine;
        }

        /// <summary>
        /// Turns installer data of the form "KEY=value|KEY2=value2" into a dictionary. Each piece
        /// is split at its first '=', so a value may itself contain '='. Surrounding double quotes
        /// are trimmed from values: "PASSWORD=\"ab=c\"" gives key PASSWORD and value ab=c. A piece
        /// with no '=', such as the empty one after a trailing '|', is skipped; a repeated key makes
        /// Add throw, so the input must hold each key once.
        /// </summary>
        private static Dictionary<string, string> convertStringToDictionary(string input)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (string keyValue in input.Split('|'))
            {
                if (keyValue.IndexOf("=") < 0)
                {
                    continue;
                }
                // Keys are taken as they stand, without trimming, and lookups are case-sensitive,
                // so " PASSWORD" and "password" do not match "PASSWORD".
                string key = keyValue.Substring(0, keyValue.IndexOf("="));
                string value = keyValue.Substring(keyValue.IndexOf("=") + 1);
                if (value != null)
                {
                    value = value.Trim(new char[] { '\"' });
                }
                if (value != null)
                {
                    dictionary.Add(key, value);
                }

            }
            return dictionary;
        }

        /// <summary>
        /// Returns "" for a missing key or a null dictionary, never null, so callers can call
        /// Equals and Contains directly. Every lookup is logged, with GetLoggableValue masking
        /// sensitive values.
        /// </summary>
        private static string GetPropertyStringValue(Dictionary<string, String> data, String PropertyName)
        {
            string value = "";
            if (data != null && data.ContainsKey(PropertyName))
            {
                value = data[PropertyName];
            }
            Log("For Key [" + PropertyName + "] value is [" + GetLoggableValue(PropertyName, value) + "]");
            return value;
        }

        /// <summary>
        /// Reads a property straight from an installer handle, with a buffer of capacity 1000. When
        /// the first call returns 234, pBuffSize holds the size that call reported, and the retry
        /// passes one more. Any exception is logged and gives "".
        /// </summary>
        private static string GetPropertyStringValue(IntPtr hInstall, String PropertyName)
        {
            try
            {
                int pBuffSize = 0;
                int result = 0;

                StringBuilder pBuff = new StringBuilder(1000);
                result = MsiGetProperty(hInstall, PropertyName, pBuff, ref pBuffSize);

                //the data is larger then the STRING
                if (234 == result)
                {
                    StringBuilder NewBuff = new StringBuilder();
                    pBuffSize += 1;

                    result = MsiGetProperty(hInstall, PropertyName, NewBuff, ref pBuffSize);
                    pBuff = NewBuff;
                }
                
                Log("For Key [" + PropertyName + "] value is [" + GetLoggableValue(PropertyName, pBuff.ToString()) + "]");
                return pBuff.ToString();
            }
            catch (Exception exc)
            {
                Log(String.Format("{0}: {1}", PropertyName, "failed with ex"));
                Log(String.Format("{0}: {1}", PropertyName, exc.ToString()));
            }
            return string.Empty;
        }

        /// <summary>
        /// PASSWORD and LICENSE_KEY are logged as "********" unless they are empty. The two
        /// file-path properties lose everything from the first comma on. All other values,
        /// NETWORK_PROXY included, are logged as they are.
        /// </summary>
        private static string GetLoggableValue(string propertyName, string value)
        {
            if ("PASSWORD".Equals(propertyName) || "LICENSE_KEY".Equals(propertyName))
            {
                return string.IsNullOrEmpty(value) ? value : "********";
            }
            if ("PASSWORD_FILE_PATH".Equals(propertyName) || "WHITELIST_ADAPTERS_FILE_LOCATION".Equals(propertyName))
            {
                return StripCredentials(value);
            }
            return value;
        }

        /// <summary>
        /// Example: \\srv\share\list.txt,user,pass becomes \\srv\share\list.txt. Null, empty and
        /// comma-free paths are returned unchanged.
        /// </summary>
        private static string StripCredentials(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.Contains(","))
            {
                return path;
            }
            return path.Substring(0, path.IndexOf(','));
        }

        /// <summary>
        /// Null passes through unchanged; otherwise only single quotes are doubled, for use inside
        /// a quoted SQL literal.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''");
        }

        /// <summary>
        /// The first call in a process deletes any existing install.log and starts the logger on
        /// it. Every message goes through LogError. Exceptions from writing are swallowed, but the
        /// deletion and initialisation sit outside the try, so their failures reach the caller.
        /// </summary>
        private static void Log(string strToLog)
        {
            if (!loggerInitDone)
            {
                String filePath = pathOfAppDataFolder + "/install.log";
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                BridgeChecker.Logger.initLoggerWithLogFilePath(filePath);
                loggerInitDone = true;
            }
            try
            {
                BridgeChecker.Logger.LogError(strToLog);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Same as Log but chooses uninstall.log; whichever of the two runs first fixes the log
        /// file for the whole process.
        /// </summary>
        private static void uLog(string strToLog)
        {
            if (!loggerInitDone)
            {
                String filePath = pathOfAppDataFolder + "/uninstall.log";
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                BridgeChecker.Logger.initLoggerWithLogFilePath(filePath);
                loggerInitDone = true;
            }
            try
            {
                BridgeChecker.Logger.LogError(strToLog);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs regasm with no window on the System.Management.Instrumentation reference assembly
        /// under the system drive, with the argument "clean" and TARGETDIR as the working
        /// directory. Failures are logged and not rethrown.
        /// </summary>
        private static void regesterAssambliy(string workingDir)
        {

            String systemDrive = Environment.ExpandEnvironmentVariables("%systemdrive%");
            String commandARg = "regasm";
            String assemblyPath = "\"" + systemDrive + "\\program files\\reference assemblies\\microsoft\\framework\\v3.5\\system.management.instrumentation.dll\"";
            try
            {
                Process process = new System.Diagnostics.Process();
                process.StartInfo.Verb = "runas";
                process.StartInfo.FileName = commandARg;

                process.StartInfo.Arguments = assemblyPath + " clean";
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = workingDir;
                process.Start();
                // Standard output is read to the end before WaitForExit, so regasm cannot block on
                // a full output pipe while this code waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                process.Dispose();
            }
            catch (Exception ed)
            {
                Log("Got exception while registrering assembly: " + ed.Message);
                Log(ed.StackTrace);
            }
        }

        /// <summary>
        /// Console entry that only prints the OS version and build; neither the install nor the
        /// uninstall path uses it.
        /// </summary>
        public static void Main(string[] args)
        {
            Console.WriteLine("OS - " + BridgeChecker.BCUtils.getSystemVersionAndBuild());
        }
    }
}
