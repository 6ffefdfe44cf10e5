/*
 * Acts as the single shared view model of the admin window, covering licensing, network adapters,
 * policy settings, debug logging and the app password. Values come from the database through
 * BCDBUtils and go back to it the same way. After changes to settings or adapters, SendCommand
 * sends a custom command to the Windows service so it reloads them. License state comes from
 * LexLicenseCheck, which is set up in the constructor and read again three seconds later on a
 * background thread. Activation runs on a background thread and reports through ShowFlyout, which
 * marshals to the UI thread and needs Application.Current.MainWindow to be a MainWindow.
 */
using BCCommon.Classes;
using BridgeChecker;
using Cryptlex;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceProcess;
using System.Windows;

namespace BCAdminConfig
{
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on first access to Instance; the private constructor makes every caller share
        /// this one object.
        /// </summary>
        private static MainWindowViewModel sharedInstance;
        /// <summary>
        /// Read by SystemTrayManager to show, hide and restore the window from the tray.
        /// </summary>
        public MainWindow MainWindow { get; set; }

        private string _loginErrorMessage;
        private string networkProxy;
        private List<BCNetworkAdapter> systemAdaptersList;
        private BCSettingsInfo policyData;
        private bool adapterSettingsChanged;
        private ObservableCollection<BCNetworkAdapter> systemAdapters;
        private bool _debugLoggingEnabled;
        private int flyoutDismissInterval;
        private string licenseOwnerInfo;
        /// <summary>
        /// Set by PopulateLicenseInfo, ProcessLicenseActivationResponse, SaveLicenseInfo and
        /// DeactivateLicense.
        /// </summary>
        private bool haveLicense;
        /// <summary>
        /// Read by StartLicensing (trimmed) and replaced with a mask after a successful check or
        /// activation, so the real key is not shown.
        /// </summary>
        private string userEnteredlicenseKey;
        /// <summary>
        /// Holds the value read by BCDBUtils.GetAppPassword at creation, and later the hash written
        /// by UpdatedAppPasswordTo.
        /// </summary>
        private string _appPassword;

        public bool HaveLicense
        {
            get { return haveLicense; }
            set { Set(ref haveLicense, value); }
        }
        public string LicenseOwnerInfo {
            get { return licenseOwnerInfo;} 
            set { Set(ref licenseOwnerInfo, value); } 
        }

        public string UserEnteredlicenseKey
        {
            get { return userEnteredlicenseKey; }
            set { Set(ref userEnteredlicenseKey, value); }
        }

        public int FlyoutDismissInterval
        {
            get { return flyoutDismissInterval; }
            set { Set(ref flyoutDismissInterval, value); }
        }

        public bool DebugLoggingEnabled
        {
            get { return _debugLoggingEnabled; }
            set { Set(ref _debugLoggingEnabled, value); }
        }

        public bool AdapterSettingsChanged
        {
            get { return adapterSettingsChanged; }
            set { Set(ref adapterSettingsChanged, value); }
        }

        public BCSettingsInfo PolicyData
        {
            get { return policyData; }
            set { Set(ref policyData, value); }
        }

        /// <summary>
        /// Fixed option lists; LoadSystemAdapters raises change notifications for them so the
        /// bindings refresh.
        /// </summary>
        public List<string> AdapterTypesList { get; set; } = new List<string> { "Wired", "Wireless", "Mobile Data Card", "Modem" };
        public List<string> AdapterCategoryTypesList { get; set; } = new List<string> { "Whitelist", "Primary", "Secondary", "Third", "Disable" };
        public ObservableCollection<BCNetworkAdapter> SystemAdapters
        {
            get { return systemAdapters; }
            set { Set(ref systemAdapters, value); }
        }

        public string LoginErrorMessage
        {
            get { return _loginErrorMessage; }
            set
            {
                Set(ref _loginErrorMessage, value);
            }
        }

        public string NetworkProxy {
            get { return networkProxy; }
            set { Set(ref networkProxy, value); }
        }

        /// <summary>
        /// The setter skips Set, so changing the password raises no property change notification.
        /// </summary>
        public string AppPassword { get => _appPassword;
            set
            {
                _appPassword = value;
            } }

        public static MainWindowViewModel Instance
        {
            get
            {
                if (sharedInstance == null)
                {
                    sharedInstance = new MainWindowViewModel();
                    // The password is loaded only once, when the singleton is created.
                    sharedInstance.AppPassword = BCDBUtils.GetAppPassword();
                }
                return sharedInstance;
            }
        }

        private MainWindowViewModel() {
            // initLex runs before any license query. The delayed PopulateLicenseInfo runs on a
            // thread-pool thread, so its property setters raise notifications off the UI thread.
            LexLicenseCheck.initLex();
            System.Threading.Tasks.Task.Delay(3000).ContinueWith(t => {
                PopulateLicenseInfo();
            });
        }

        private void PopulateLicenseInfo() {
            try
            {
                // Set before the check, so the text stays "Not Registered" if the check throws.
                LicenseOwnerInfo = "Not Registered"; 
                if (LexLicenseCheck.isValidProduct())
                {
                    String licenseeName = LexLicenseCheck.GetLexNameLicenseData();
                    String licenseeEmail = LexLicenseCheck.GetLexEmailLicenseData();
                    // The name is preferred and the email is the fallback. For example, an empty
                    // name with email a@b gives "Registered To: a@b".
                    LicenseOwnerInfo = "Registered To: " + (!String.IsNullOrEmpty(licenseeName) ? licenseeName : licenseeEmail);
                    Logger.LogError("App " + LicenseOwnerInfo);
                    HaveLicense = true;
                    UserEnteredlicenseKey = "XXXX-XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";
                }
                else
                {
                    HaveLicense = false;
                    Logger.LogError("Application is not registered...");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Hashes the new password with PasswordUtil.hashCode and stores it. The cached AppPassword
        /// changes only when the database update reports success, so the cache matches the stored
        /// value.
        /// </summary>
        public bool UpdatedAppPasswordTo(String newPass)
        {
            PasswordUtil helper = new PasswordUtil();
            String hash = helper.hashCode(newPass);
            bool success = BCDBUtils.UpdateAppPassword(hash);
            if (success)
            {
                this.AppPassword = hash;
            }
            return success;
        }


        public void LoadSystemAdapters()
        {
            systemAdaptersList = BCDBUtils.GetSystemNetworkAdapters(false);
            // Assigning a new collection raises the SystemAdapters change, so the bound view
            // rebinds to the fresh list.
            SystemAdapters = new ObservableCollection<BCNetworkAdapter>(systemAdaptersList);
            PolicyData = BCSettingsInfo.LoadBCSettings();
            OnPropertyChanged("AdapterCategoryTypesList");
            OnPropertyChanged("AdapterTypesList");
            // The stored setting string is converted to a boolean for the toggle.
            this.DebugLoggingEnabled = BCUtils.ConvertStringToBoolean(BCDBUtils.GetAppSettingsFor(BCConstants.DEBUG_LOGGING_ENABLED));
        }

        public void ToggleDebugLogging() {
            // Flips the value in memory first, so the database write stores the new value.
            this.DebugLoggingEnabled = !this.DebugLoggingEnabled;
            new BCDBUtils().SavePropertyInBCSetting(BCConstants.DEBUG_LOGGING_ENABLED, BCUtils.ConvertTrueFalseToBinary(this.DebugLoggingEnabled));
        }

        public void ReorderSystemAdapters()
        {
            // Needs LoadSystemAdapters to have run, or systemAdaptersList is null. OrderBy is a
            // stable sort, so adapters with equal Order keep their current relative position.
            systemAdaptersList = systemAdaptersList.OrderBy(network => network.Order).ToList();
            SystemAdapters = new ObservableCollection<BCNetworkAdapter>(systemAdaptersList);
        }

        /// <summary>
        /// Writes each policy flag in its own try block, so one failed update does not stop the
        /// others. All writes share one BCDBUtils instance, whose connection is released in the
        /// finally block. The service is told to reload once, after all writes.
        /// </summary>
        public void SavePolicySettings()
        {
            BCDBUtils dbUtils = new BCDBUtils();
            try
            {
                String sqlQuery = "";
                try
                {
                    // Each row is chosen by its PROPERTY_TYPE constant, and the boolean is stored
                    // through ConvertTrueFalseToBinary.
                    sqlQuery = "update BCMode_Settings set PROPERTY_VALUE='" + BCUtils.ConvertTrueFalseToBinary(PolicyData.ifPrimaryEnabledDisableSecondary) + "' where PROPERTY_TYPE='" + BCConstants.RULE_PRIMARY_ENABLE_DISABLE_SECONDARY + "'";
                    dbUtils.ExecuteUpdateQuery(sqlQuery);
                }
                catch (Exception)
                {
                    Logger.Log("Unable to save setting ifPrimaryEnabledDisableSecondary with value as : " + PolicyData.ifPrimaryEnabledDisableSecondary);
                }

                try
                {
                    sqlQuery = "update BCMode_Settings set PROPERTY_VALUE='" + BCUtils.ConvertTrueFalseToBinary(PolicyData.ifPrimaryDisableEnableSecondary) + "' where PROPERTY_TYPE='" + BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY + "'";
                    dbUtils.ExecuteUpdateQuery(sqlQuery);
                }
                catch (Exception)
                {
                    Logger.Log("Unable to save setting ifPrimaryDisableEnableSecondary with value as : " + PolicyData.ifPrimaryDisableEnableSecondary);
                }

                try
                {
                    sqlQuery = "update BCMode_Settings set PROPERTY_VALUE='" + BCUtils.ConvertTrueFalseToBinary(PolicyData.ifPrimaryDisableLeaveSecondaryAsIs) + "' where PROPERTY_TYPE='" + BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS + "'";
                    dbUtils.ExecuteUpdateQuery(sqlQuery);
                }
                catch (Exception)
                {
                    Logger.Log("Unable to save setting ifPrimaryDisableLeaveSecondaryAsIs with value as : " + PolicyData.ifPrimaryDisableLeaveSecondaryAsIs);
                }

                try
                {
                    sqlQuery = "update BCMode_Settings set PROPERTY_VALUE='" + BCUtils.ConvertTrueFalseToBinary(PolicyData.disableSecondayOnBootupShutdown) + "' where PROPERTY_TYPE='" + BCConstants.RULE_DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN + "'";
                    dbUtils.ExecuteUpdateQuery(sqlQuery);
                }
                catch (Exception)
                {
                    Logger.Log("Unable to save setting disableSecondayOnBootupShutdown with value as : " + PolicyData.disableSecondayOnBootupShutdown);
                }

                try
                {
                    sqlQuery = "update BCMode_Settings set PROPERTY_VALUE='" + BCUtils.ConvertTrueFalseToBinary(PolicyData.enableThirdAdapter) + "' where PROPERTY_TYPE='" + BCConstants.RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED + "'";
                    dbUtils.ExecuteUpdateQuery(sqlQuery);
                }
                catch (Exception)
                {
                    Logger.Log("Unable to save setting enableThirdAdapter with value as : " + PolicyData.enableThirdAdapter);
                }

                try
                {
                    sqlQuery = "update BCMode_Settings set PROPERTY_VALUE='" + BCUtils.ConvertTrueFalseToBinary(PolicyData.releaseIpAddress) + "' where PROPERTY_TYPE='" + BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER + "'";
                    dbUtils.ExecuteUpdateQuery(sqlQuery);
                }
                catch (Exception)
                {
                    Logger.Log("Unable to save setting releaseIpAddress with value as : " + PolicyData.releaseIpAddress);
                }

                try
                {
                    sqlQuery = "update BCMode_Settings set PROPERTY_VALUE='" + BCUtils.ConvertTrueFalseToBinary(PolicyData.disableAllUSBAdapters) + "' where PROPERTY_TYPE='" + BCConstants.USB_ADAPTERS_ACTION + "'";
                    dbUtils.ExecuteUpdateQuery(sqlQuery);
                }
                catch (Exception)
                {
                    Logger.Log("Unable to save setting disableAllUSBAdapters with value as : " + PolicyData.disableAllUSBAdapters);
                }

                try
                {
                    sqlQuery = "update BCMode_Settings set PROPERTY_VALUE='" + BCUtils.ConvertTrueFalseToBinary(PolicyData.autoDisableNewAdapters) + "' where PROPERTY_TYPE='" + BCConstants.AUTO_DISABLE_NEW_ADAPTER + "'";
                    dbUtils.ExecuteUpdateQuery(sqlQuery);
                }
                catch (Exception)
                {
                    Logger.Log("Unable to save setting autoDisableNewAdapters with value as : " + PolicyData.autoDisableNewAdapters);
                }

                try
                {
                    sqlQuery = "update BCMode_Settings set PROPERTY_VALUE='" + BCUtils.ConvertTrueFalseToBinary(PolicyData.disableAllOtherPrimaryIfAnyFirstIsConnected) + "' where PROPERTY_TYPE='" + BCConstants.SUB_RULE_DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED + "'";
                    dbUtils.ExecuteUpdateQuery(sqlQuery);
                }
                catch (Exception)
                {
                    Logger.Log("Unable to save setting disableAllOtherPrimaryIfAnyFirstIsConnected with value as : " + PolicyData.disableAllOtherPrimaryIfAnyFirstIsConnected);
                }

                try
                {
                    sqlQuery = "update BCMode_Settings set PROPERTY_VALUE='" + BCUtils.ConvertTrueFalseToBinary(PolicyData.makeWirelessPrimary) + "' where PROPERTY_TYPE='" + BCConstants.MAKE_WIRELESS_ADAPTER_PRIMARY + "'";
                    dbUtils.ExecuteUpdateQuery(sqlQuery);
                }
                catch (Exception ex)
                {
                    // Unlike the other settings, a failure here is shown to the user in a message
                    // box with the stack trace instead of being logged.
                    MessageBox.Show("Unable to save makeWirelessPrimary. Reason: " + ex.StackTrace);
                }

                // Sent even if some of the updates above failed. If SendCommand throws, the outer
                // catch shows the error.
                SendCommand((int)BridgeCheckerServiceCommands.UPDATE_LATEST_SETTINGS);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.StackTrace);
                MessageBox.Show("Unable to save settings. Reason: " + ex.StackTrace);
            }
            finally
            {
                // Runs even if SendCommand throws.
                dbUtils.ReleaseDBConnection();
            }
        }

        /// <summary>
        /// For each adapter, this writes its category and type, its order and its entry in the
        /// predefined adapter list, then sends two commands to the service.
        /// </summary>
        public void UpdateSystemAdaptersInDB()
        {
            try
            {
                foreach (BCNetworkAdapter adapter in SystemAdapters)
                {
                    Logger.Log("Updating adapter as: " + adapter.ToString());
                    ManageSystemAdaptersUtils.UpdatedAdapterCategoryAndType(adapter);
                    ManageSystemAdaptersUtils.UpdatedAdapterOrderInDBForAdapter(adapter.AdapterName, adapter.DeviceID, adapter.Order);
                    BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(adapter);
                }
                // IS_ADAPTERS_UPDATED goes first; ADAPTER_CHANGED follows about one second later
                // on a thread-pool thread, where ShowFlyout still works because it marshals
                // through the dispatcher.
                SendCommand((int)BridgeCheckerServiceCommands.IS_ADAPTERS_UPDATED);
                System.Threading.Tasks.Task.Delay(1000).ContinueWith(t =>
                {
                    SendCommand((int)BridgeCheckerServiceCommands.ADAPTER_CHANGED);
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            } 
            // Outside the try block, so the predefined list is rebuilt even when the loop threw.
            BCManagePredefinedAdaptersDBUtil.ReInitPredefinedAdapterList();
        }

        public void SendCommand(int command ) {
            // Only for these two adapter commands is the predefined adapter list reloaded in this
            // process before the service is contacted.
            if(command == (int)BridgeCheckerServiceCommands.ADAPTER_CHANGED ||  command == (int)BridgeCheckerServiceCommands.IS_ADAPTERS_UPDATED )
            {
                BCManagePredefinedAdaptersDBUtil.ReInitPredefinedAdapterList();
            }
            // Refresh fetches the current status. If no service with this name is installed,
            // reading Status throws and the exception goes to the caller.
            ServiceController controller = new ServiceController("BridgeCheckerservice");
            controller.Refresh();
            if (controller.Status == ServiceControllerStatus.Running)
            {
                // The service receives the code through its custom command handler; Windows
                // accepts only custom codes from 128 to 255.
                controller.ExecuteCommand(command); 
            }
            else
            {
                // By this point the database already holds the changes; only the service is not
                // told, so the user sees a seven-second notice.
                ShowFlyout("Changes saved but BridgeChecker service is not running, please start to apply changes.", UIComponents.FlyoutMessageStyle.Error,7);
            }

            try 
            {
                controller.Dispose();
            }
            catch (Exception)
            {
            }
        }

        public void StartLicensing() {
            // The short delay moves activation off the UI thread. If the key is null, Trim throws,
            // and the exception is caught and logged below.
            System.Threading.Tasks.Task.Delay(10).ContinueWith(t => {
                try
                {
                    LicenseInfo licenseInfo = LexLicenseCheck.ActivateProductNew(this.userEnteredlicenseKey.Trim(), null, false);
                    // A status code of 1 triggers exactly one more attempt after 200 ms; whatever
                    // the second call returns is then processed.
                    if (licenseInfo.statusCode == 1) { //retry one more time
                        Logger.Log("First attempt received failed response, might be some temporary issue so let's try one more time.......");
                        try
                        {
                            System.Threading.Thread.Sleep(200);
                        }
                        catch { }
                        licenseInfo = LexLicenseCheck.ActivateProductNew(this.userEnteredlicenseKey.Trim(), null, false);
                    }
                    ProcessLicenseActivationResponse(licenseInfo);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.ToString());
                }
            });
        }

        /// <summary>
        /// Status 0 means success: the license is saved and the stored key and retry-count settings
        /// are removed. Any other status sets LoginErrorMessage and shows a flyout. Status -100
        /// gets a fixed "already registered" text; every other code shows the returned error
        /// message or a fallback.
        /// </summary>
        private void ProcessLicenseActivationResponse(LicenseInfo licenseInfo) {
            try
            {
                int statusCode = licenseInfo.statusCode;
                if (licenseInfo.statusCode != 0)
                {
                    Logger.LogError("LicenseCheck: Error activating the product (status code=" + licenseInfo.statusCode + "): " + licenseInfo.errorMessage);
                    // Used when the response carries no error message.
                    String licenseFailerResponse = !String.IsNullOrEmpty(licenseInfo.errorMessage) ? licenseInfo.errorMessage : "Unable to activate, please make sure Product key is valid and Internet is rechable.. ";
                    if (statusCode == -100)
                    {  //already activated. 
                        String errMsg = "Bridgechecker is already registered to different License key. Please deactivate first using Deactivate button to process further.";
                        ShowFlyout(errMsg, UIComponents.FlyoutMessageStyle.Error, 10);
                        this.LoginErrorMessage = errMsg;
                    }
                    else if (statusCode == -101)
                    {
                        this.LoginErrorMessage = licenseFailerResponse;
                        ShowFlyout(licenseFailerResponse, UIComponents.FlyoutMessageStyle.Error, 7);
                    }
                    else
                    {
                        this.LoginErrorMessage = licenseFailerResponse;
                        ShowFlyout(licenseFailerResponse, UIComponents.FlyoutMessageStyle.Error, 7);
                    }

                    return;
                }
                else
                {
                    Logger.Log("Product Activation Successful...");
                    Logger.Log("Got license owner name as :" + licenseInfo.ownerName);
                    HaveLicense = true;
                    this.SaveLicenseInfo(licenseInfo);
                    BCDBUtils bCDBUtils2 = new BCDBUtils();
                    // After a successful activation, the stored retry count and stored key are
                    // removed from the settings.
                    System.Collections.ArrayList list = new System.Collections.ArrayList();
                    list.Add(BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT);
                    list.Add(BCConstants.LICENSE_KEY);
                    bCDBUtils2.removeSettings(list);
                }

            }
            catch (Exception ex)
            {
                Logger.LogError("Got exception during activation: " + ex.Message);
                Logger.LogError(ex.StackTrace);
                ShowFlyout("Unable to process activation. Please try again or contact support.", UIComponents.FlyoutMessageStyle.Error, 10);
                this.LoginErrorMessage = "Unable to process activation. Please try again or contact support.";
            }
        }


        /// <summary>
        /// Chooses the owner name, then the email, then "Not Registered", shows it, and writes it
        /// into LicenseTable.
        /// </summary>
        private void SaveLicenseInfo(LicenseInfo infoToSave)
        {
            try
            {
                String keyOwnerName = !String.IsNullOrEmpty(infoToSave.ownerName) ? infoToSave.ownerName : infoToSave.email;
                if (String.IsNullOrEmpty(keyOwnerName))
                {
                    keyOwnerName = "Not Registered";
                }
                LicenseOwnerInfo = "Registered To: " + keyOwnerName;
                HaveLicense = true;
                // Single quotes are doubled so the name fits inside the SQL literal; for example,
                // O'Neil becomes O''Neil. With no WHERE clause, every row is updated, and the
                // other columns are set to empty strings.
                String updateQuery = "UPDATE LicenseTable SET ownName = '" + keyOwnerName.Replace("'", "''") + "', expDate = '', verType = '', licType = ''";
                BCDBUtils dbUtils = new BCDBUtils();
                dbUtils.ExecuteUpdateQuery(updateQuery);
                ShowFlyout("Key registered successfully!", UIComponents.FlyoutMessageStyle.Info, 10);
                this.UserEnteredlicenseKey = "XXXX-XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";
            }
            catch (Exception ex)
            {
                // This handler also catches failures from the flyout and the key mask after the
                // database update.
                MessageBox.Show("Unable to update key information. Reason: " + (ex.Message));
            }
        }

        /// <summary>
        /// Returns true only when DeactivateProduct returns 0. LoginErrorMessage is cleared first,
        /// so an earlier error does not stay on screen after success.
        /// </summary>
        public bool DeactivateLicense() {
            try
            {
                this.LoginErrorMessage = "";
                int status = LexLicenseCheck.DeactivateProduct();
                if (status == 0)
                {
                    LicenseOwnerInfo = "Not Registered";
                    UserEnteredlicenseKey = "";
                    HaveLicense = false;
                    ShowFlyout("License deactivated successfully.", UIComponents.FlyoutMessageStyle.Info, 7);
                    return true;
                }
                else
                {
                    ShowFlyout("Unable to deactivate, may be deactivation count is exhausted. Please contact support.", UIComponents.FlyoutMessageStyle.Error, 10);
                    this.LoginErrorMessage = "Unable to deactivate, may be deactivation count is exhausted. Please contact support.";
                    return false;
                }
            }
            catch (LexActivatorException licenseEx)
            {
                Logger.LogError("LexActivatorException: Code - " + licenseEx.Code.ToString() + " message: " + licenseEx.Message);
                ShowFlyout((licenseEx.Message), UIComponents.FlyoutMessageStyle.Error, 10);
                this.LoginErrorMessage = "Unable to deactivate, may be deactivation count is exhausted. Please contact support.";
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError((ex.ToString()));
                ShowFlyout((ex.Message), UIComponents.FlyoutMessageStyle.Error, 10);
                this.LoginErrorMessage = "Unable to deactivate, may be deactivation count is exhausted. Please contact support.";
                return false;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the calling thread until the flyout is toggled; the cast throws
        /// if the application's main window is not a MainWindow.
        /// </summary>
        public void ShowFlyout(String message, UIComponents.FlyoutMessageStyle level, int interval = 3) {
            Application.Current.Dispatcher.Invoke(() => ((MainWindow)Application.Current.MainWindow).ToggleFlyout(message, level, interval));
        }
    }
}
