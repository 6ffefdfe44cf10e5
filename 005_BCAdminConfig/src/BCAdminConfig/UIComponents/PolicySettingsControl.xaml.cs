/*
 * Code-behind for a WPF user control that edits policy options and the system adapter list held by
 * the shared MainWindowViewModel.Instance. Its handlers write into that view model's PolicyData
 * and SystemAdapters, set AdapterSettingsChanged to mark unsaved adapter edits, and hand saving
 * and reloading back to the view model. Reordering swaps Order values between the selected grid
 * row and its neighbour, then asks the view model to reorder the collection. Adding to the
 * predefined list inserts a row through BCDBUtils and, if the insert throws, offers to update that
 * row's type and category instead.
 */
using BridgeChecker;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BCAdminConfig.UIComponents
{


    /// <summary>
    /// Interaction logic for PolicySettingsControl.xaml
    /// </summary>
    public partial class PolicySettingsControl : UserControl
    {
        /// <summary>
        /// Command value passed to MainWindowViewModel.Instance.SendCommand after
        /// BC_PRE_DEFINED_ADAPTER_LIST is written; PredefinedAdaptersViewModel declares the same
        /// value.
        /// </summary>
        private const int RequestPredefinedAdapterList = 143;

        public PolicySettingsControl()
        {

            InitializeComponent();
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null, and the callers' string concatenation turns it into
        /// nothing between the quotes.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Any selection change in the adapter combo box marks adapter settings as changed;
        /// SaveSystemAdaptersChangesButton_Click clears the flag after saving.
        /// </summary>
        private void SystemAdapterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MainWindowViewModel.Instance.AdapterSettingsChanged = true;
        }

        /// <summary>
        /// Shared by both radio buttons: the one named AutoEnableSecondaryRadioButton sets the
        /// enable-secondary flag to "1" and leave-as-is to "0", and any other named sender does the
        /// reverse, so exactly one of the two string flags ends up "1".
        /// </summary>
        private void AutoEnableSecondaryRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            var name = radioButton.Name;
            if (radioButton != null && !string.IsNullOrEmpty(name))
            {
                if (name.Equals("AutoEnableSecondaryRadioButton"))
                {
                    MainWindowViewModel.Instance.PolicyData.ifPrimaryDisableEnableSecondary = "1";
                    MainWindowViewModel.Instance.PolicyData.ifPrimaryDisableLeaveSecondaryAsIs = "0";
                }
                else
                {
                    MainWindowViewModel.Instance.PolicyData.ifPrimaryDisableEnableSecondary = "0";
                    MainWindowViewModel.Instance.PolicyData.ifPrimaryDisableLeaveSecondaryAsIs = "1";
                }
            }
        }

        /// <summary>
        /// The clicked button stays disabled while SavePolicySettings runs and is enabled again
        /// once it returns.
        /// </summary>
        private void SavePolicySettingsButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            var button = (sender as Button);
            MainWindowViewModel.Instance.SavePolicySettings();
            button.IsEnabled = true;
        }

        /// <summary>
        /// The database write comes first, so if UpdateSystemAdaptersInDB throws, the changed flag
        /// is still set.
        /// </summary>
        private void SaveSystemAdaptersChangesButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel.Instance.UpdateSystemAdaptersInDB();
            MainWindowViewModel.Instance.AdapterSettingsChanged = false;
        }

        /// <summary>
        /// The adapter table is refreshed through ManageSystemAdaptersUtils, which the using block
        /// disposes, before LoadSystemAdapters reads it back into the view model.
        /// </summary>
        private void ReloadSystemAdaptersButton_Click(object sender, RoutedEventArgs e)
        {
            using (var adapterUtils = new ManageSystemAdaptersUtils())
            {
                adapterUtils.RefreshSystemAdapterInDB(false);
            }
            MainWindowViewModel.Instance.LoadSystemAdapters();
        }

        /// <summary>
        /// The sender's name picks the direction: MoveUpButton moves the selected adapter up, and
        /// any other name moves it down.
        /// </summary>
        private void ChangeAdapterOrderButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }
            var name = button.Name;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            var selectedAdapter = SystemAdapterDataGrid.SelectedItem as BCNetworkAdapter;
            if (selectedAdapter == null)
            {
                return;
            }

            var selectedIndex = MainWindowViewModel.Instance.SystemAdapters.IndexOf(selectedAdapter);
            var fromOrder = selectedAdapter.Order;

            // Moving up is refused when the selection is first in the collection or its Order is
            // already 0; moving down is refused when it is the last item.
            if (selectedIndex == 0 || fromOrder == 0)
            {
                if (name.Equals("MoveUpButton"))
                {
                    return; //return if the first one
                }
            }
            if (selectedIndex + 1 == MainWindowViewModel.Instance.SystemAdapters.Count && name.Equals("MoveDownButton"))
            {
                return; //return if it's the last one
            }

            if (name.Equals("MoveUpButton"))
            {
                selectedIndex--;
            }
            else
            {
                selectedIndex++;
            }
            // Example: selection at index 2 with Order 5 and index 1 with Order 3; MoveUpButton
            // gives the selected adapter 3 and its neighbour 5. Only Order values change here, and
            // ReorderSystemAdapters rearranges the collection afterwards.
            var adjacentAdapter = MainWindowViewModel.Instance.SystemAdapters[selectedIndex];

            var toOrder = adjacentAdapter.Order;
            adjacentAdapter.Order = fromOrder;
            selectedAdapter.Order = toOrder;
            Logger.Log("New Order is: " + toOrder.ToString() + " and adjacent adapter order is: " + fromOrder.ToString());

            MainWindowViewModel.Instance.AdapterSettingsChanged = true;
            MainWindowViewModel.Instance.ReorderSystemAdapters();
        }

        /// <summary>
        /// Copies the selected grid adapter into the predefined table with Checked set to false;
        /// the finally block re-enables the button on every path past the null check.
        /// </summary>
        private void AddToPredefinedListButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            BCNetworkAdapter adapter = SystemAdapterDataGrid.SelectedItem as BCNetworkAdapter;
            if (adapter == null)
            {
                return;
            }

            var adapterName = adapter.AdapterName;
            var adapterType = adapter.AdapterType;
            var adapterCategory = adapter.AdapterCategory;

            button.IsEnabled = false;

            try
            {
                var query = "insert into BC_PRE_DEFINED_ADAPTER_LIST (AdapterName,AdapterType,AdapterCategory,Checked) values ('" + EscapeSqlValue(adapterName) + "','" + EscapeSqlValue(adapterType) +
                                            "','" + EscapeSqlValue(adapterCategory) + "',false)";

                var bcDBUtils = new BCDBUtils();
                bcDBUtils.ExecuteUpdateQuery(query);
                MainWindowViewModel.Instance.ShowFlyout("Added to Predefined adapter list.", FlyoutMessageStyle.Info, 3);
                // Asks for the predefined list again now that the table holds the new row.
                MainWindowViewModel.Instance.SendCommand(RequestPredefinedAdapterList);
            }
            catch (Exception ex)
            {
                // Any exception from the insert is taken to mean the name is already in the table;
                // on Yes, only AdapterType and AdapterCategory are overwritten on the row whose
                // AdapterName matches.
                Logger.LogError(ex.ToString());
                if (MessageBox.Show(adapterName + ", already present in predefined adapter list? Would you like to just override the Type and Category of it?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    var query = "update BC_PRE_DEFINED_ADAPTER_LIST set AdapterType='" + EscapeSqlValue(adapterType) + "',AdapterCategory='" + EscapeSqlValue(adapterCategory) +
                                                "' where AdapterName='" + EscapeSqlValue(adapterName) + "'";
                    var bcDBUtils = new BCDBUtils();
                    bcDBUtils.ExecuteUpdateQuery(query);
                    MainWindowViewModel.Instance.ShowFlyout("Updated to Predefined adapter list.", FlyoutMessageStyle.Info, 3);
                    MainWindowViewModel.Instance.SendCommand(RequestPredefinedAdapterList);
                }
            }
            finally
            {
                button.IsEnabled = true;
            }
        }
    }
}
