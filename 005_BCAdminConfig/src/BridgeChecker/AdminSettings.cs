/*
 * Loads the system's network adapters into a grid where type and category can be edited, along
 * with one checkbox per policy rule and a USB adapter action, all read from the settings database
 * when the form is built. Saving commits the grid edit and writes each bound adapter back through
 * the adapter utilities. It then updates one BCMode_Settings row per rule and one for the USB
 * action. Finally it sends three commands to the running service, stopping at the first that
 * cannot be sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Windows.Forms;
using BCCommon.Classes;

namespace BridgeChecker
{
    /// <summary>
    /// The admin settings: the system adapters with their type and category, and the policy
    /// rules. Save writes them to the settings database and tells the running service.
    /// </summary>
    public partial class AdminSettings : Form
    {
        /// <summary>
        /// Raised each time the form is activated, so listeners learn that the settings window came
        /// to the front.
        /// </summary>
        public delegate void AdminSettingsFromDidReceiveFocus();
        public event AdminSettingsFromDidReceiveFocus AdminSettingsFromDidReceiveFocusEvent;

        /// <summary>
        /// Keyed by the rule's PROPERTY_TYPE, which is used both to read and to update its row.
        /// Dictionary.Add throws on a duplicate key, so each rule can be added only once.
        /// </summary>
        private readonly Dictionary<string, CheckBox> ruleCheckBoxes = new Dictionary<string, CheckBox>();
        /// <summary>
        /// Bound to the grid, so edits in the type and category columns land in these adapter
        /// objects, which saveButton_Click then reads.
        /// </summary>
        private BindingList<BCNetworkAdapter> systemAdapters;

        public AdminSettings()
        {
            InitializeComponent();
            // A combo column needs every bound value among its items; a value that is not there
            // raises DataError, which adaptersGridView_DataError suppresses.
            typeColumn.Items.AddRange(BCConstants.TYPE_WIRED, BCConstants.TYPE_WIRELESS, BCConstants.TYPE_MOBILE_DATA_CARD, BCConstants.TYPE_MODEM);
            categoryColumn.Items.AddRange(BCConstants.CATEGORY_WHITELIST, BCConstants.CATEGORY_PRIMARY, BCConstants.CATEGORY_SECONDARY, BCConstants.CATEGORY_THIRD, BCConstants.CATEGORY_DISABLE);
            // The empty item stands for no USB action, and it matches the empty string that saving
            // writes when nothing is selected.
            usbActionComboBox.Items.AddRange(new object[] { "", BCConstants.USB_ADAPTER_ACTION_DISABLE, BCConstants.USB_ADAPTER_ACTION_WHITELIST });
            // Rules must be added before LoadSettings, which sets only the checkboxes already in
            // ruleCheckBoxes. The order of these calls is the top-down order in the panel.
            AddRule(BCConstants.RULE_PRIMARY_ENABLE_DISABLE_SECONDARY, "Disable secondary adapters when a primary adapter connects");
            AddRule(BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY, "Enable secondary adapters when the primary adapter disconnects");
            AddRule(BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS, "Leave secondary adapters as they are when the primary disconnects");
            AddRule(BCConstants.RULE_DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN, "Disable secondary adapters on startup and shutdown");
            AddRule(BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER, "Release the IP address before disabling an adapter");
            AddRule(BCConstants.RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED, "Enable third adapters when primary and secondary are disconnected");
            AddRule(BCConstants.AUTO_DISABLE_NEW_ADAPTER, "Disable newly discovered adapters");
            AddRule(BCConstants.SUB_RULE_DISABLE_ALL_PRIMARY_IF_ANY_FIRST_PRIMARY_CONNECTED, "Disable the other primary adapters when the first one connects");
            AddRule(BCConstants.MAKE_WIRELESS_ADAPTER_PRIMARY, "Make the wireless adapter primary");
            LoadSettings();
        }

        private void AddRule(string ruleType, string text)
        {
            CheckBox checkBox = new CheckBox { Text = text, AutoSize = true };
            rulesPanel.Controls.Add(checkBox);
            ruleCheckBoxes.Add(ruleType, checkBox);
        }

        private void LoadSettings()
        {
            systemAdapters = new BindingList<BCNetworkAdapter>(BCDBUtils.GetSystemNetworkAdapters());
            adaptersGridView.DataSource = systemAdapters;
            BCSettingsInfo settings = BCSettingsInfo.LoadBCSettings();
            foreach (KeyValuePair<string, CheckBox> rule in ruleCheckBoxes)
            {
                // A rule is checked only when its stored value is exactly "1"; null or any other
                // text leaves it unchecked.
                rule.Value.Checked = "1".Equals(settings.GetRuleValueByType(rule.Key));
            }
            // A stored value that is not one of the items leaves the selection as it was, which
            // right after construction is none.
            usbActionComboBox.SelectedItem = settings.GetRuleValueByType(BCConstants.USB_ADAPTERS_ACTION);
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // Commits a cell still being edited, so its change is in the bound adapter before the
            // loop reads it.
            adaptersGridView.EndEdit();
            foreach (BCNetworkAdapter adapter in systemAdapters)
            {
                ManageSystemAdaptersUtils.UpdatedAdapterCategoryAndType(adapter);
                BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(adapter);
            }
            // Called once, after every adapter has been updated or inserted.
            BCManagePredefinedAdaptersDBUtil.ReInitPredefinedAdapterList();

            BCDBUtils dbUtils = new BCDBUtils();
            // An UPDATE changes only existing rows, so a rule with no row in BCMode_Settings is
            // not stored.
            string updateRule = "update BCMode_Settings set PROPERTY_VALUE=? where PROPERTY_TYPE=?";
            foreach (KeyValuePair<string, CheckBox> rule in ruleCheckBoxes)
            {
                dbUtils.ExecuteUpdateQuery(updateRule, BCUtils.ConvertTrueFalseToBinary(rule.Value.Checked), rule.Key);
            }
            dbUtils.ExecuteUpdateQuery(updateRule, usbActionComboBox.SelectedItem ?? "", BCConstants.USB_ADAPTERS_ACTION);
            Logger.Log("AdminSettings: saved adapters and rules");

            // The && chain stops at the first false, so the later commands are skipped. The
            // database is already written either way, and every failure, including an exception,
            // shows the "not running" text.
            string status = SendCommand(BridgeCheckerServiceCommands.UPDATE_LATEST_SETTINGS)
                && SendCommand(BridgeCheckerServiceCommands.IS_ADAPTERS_UPDATED)
                && SendCommand(BridgeCheckerServiceCommands.ADAPTER_CHANGED)
                ? "Settings saved." : "Settings saved but BridgeChecker service is not running...";
            MessageBox.Show(status, "BridgeChecker");
        }

        /// <summary>
        /// Sends a command to the service; false when the service is not running.
        /// </summary>
        private static bool SendCommand(BridgeCheckerServiceCommands command)
        {
            try
            {
                // Status and ExecuteCommand throw for a service that is not installed; the catch
                // below turns that into false.
                using (ServiceController service = new ServiceController("BridgeCheckerservice"))
                {
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        return false;
                    }
                    service.ExecuteCommand((int)command);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("AdminSettings: unable to send " + command + " to the service - " + ex.Message);
                return false;
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void AdminSettings_Activated(object sender, EventArgs e)
        {
            // Does nothing when no one has subscribed.
            AdminSettingsFromDidReceiveFocusEvent?.Invoke();
        }

        private void adaptersGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Stops the grid from raising its default error dialog for a value it cannot show or
            // parse.
            e.ThrowException = false;
        }
    }
}
