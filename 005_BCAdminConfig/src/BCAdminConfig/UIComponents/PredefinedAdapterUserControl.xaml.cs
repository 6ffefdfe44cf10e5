/*
 * Code-behind for the WPF view that manages the predefined network adapter list: loading, CSV
 * export and import, removal, check or uncheck all, filtering and applying type and category to
 * checked rows. Every handler works on the shared PredefinedAdaptersViewModel.Instance, which is
 * also the control's DataContext, so what the handlers change is what the bindings show. Import
 * turns each CSV line into a BCNetworkAdapter, checks its type and category against fixed lists,
 * and inserts each valid adapter with its own SQL statement. Problems are collected per adapter
 * and shown together in one message box. UIHelper.FindChild is a separate recursive search of the
 * visual tree.
 */
using BridgeChecker;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BCAdminConfig.UIComponents
{
    /// <summary>
    /// Interaction logic for PredefinedAdapterUserControl.xaml
    /// </summary>
    public partial class PredefinedAdapterUserControl : UserControl
    {
        public PredefinedAdapterUserControl()
        {
            InitializeComponent();
            // The DataContext is the same singleton the handlers below use, so bindings and
            // code-behind see one shared state.
            DataContext = PredefinedAdaptersViewModel.Instance;
            Loaded += PredefinedAdapterUserControl_Loaded;
        }
        private void PredefinedAdapterUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the control re-enters the visual tree, so the list
            // is reloaded on every load rather than once in the constructor.
            PredefinedAdaptersViewModel.Instance.LoadPredefinedAdapters();
        }

        private void ExportAdapterListButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            btn.IsEnabled = false;
            try
            {
                // The CSV text is built before the dialog opens, so it is built even when the user
                // cancels.
                string csvText = BCManagePredefinedAdaptersDBUtil.GetCSVOfPredefinedAdapters();
                string fileName = "adapterList.csv";
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.Filter = "csv file|*.csv";
                dialog.Title = "Save Export AdapterList";
                dialog.FileName = fileName;
                // ShowDialog returns a nullable bool, and both false and null count as cancel. The
                // early return still passes through finally, which re-enables the button.
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                if (dialog.FileName != "")
                {
                    System.IO.File.WriteAllText(dialog.FileName, csvText);
                    MainWindowViewModel.Instance.ShowFlyout("Adapters exported successfully.", FlyoutMessageStyle.Info, 3);
                }
                else
                {
                    System.Windows.MessageBox.Show("Unable to save file, please try again.");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // The button is re-enabled on success, cancel and failure alike.
                btn.IsEnabled = true;
            }
        }

        private void ImportAdapterListButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            btn.IsEnabled = false;
            // sb collects one line per adapter that could not be imported, from both parsing and
            // inserting, for the summary shown at the end.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            ArrayList adaptersToBeImported = new ArrayList();
            try
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Filter = "csv file|*.csv";
                dialog.Title = "Import AdapterList";
                // Import uses the Windows Forms dialog, so the result is compared with
                // DialogResult.OK rather than a nullable bool.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string filePath = dialog.FileName;
                    if (dialog.FileName != "")
                    {
                        try
                        {
                            using (System.IO.StreamReader sr = new System.IO.StreamReader(filePath))
                            {
                                String line;
                                // Each line is one adapter with no header handling, so a header
                                // row is parsed like data and is usually rejected for an invalid
                                // type.
                                while ((line = sr.ReadLine()) != null)
                                {
                                    bool isValid = true;
                                    BCNetworkAdapter importAdapter = new BCNetworkAdapter();
                                    // Fields are split on every comma before quotes are removed,
                                    // so a quoted name that contains a comma is split across
                                    // fields. Lines with fewer than two fields are skipped without
                                    // a message.
                                    string[] tokens = line.Split(',');
                                    if (tokens.Length >= 2)
                                    {
                                        // Only fields 0 to 2 are used and any later fields are
                                        // ignored. For "NIC A","Wired","Primary" the quotes are
                                        // stripped to give name NIC A, type Wired and category
                                        // Primary. With exactly two fields the category is left
                                        // unset, and the adapter is still valid.
                                        for (int index = 0; index < tokens.Length; index++)
                                        {
                                            string token = tokens[index];
                                            token = token.Replace("\"", "");
#pragma warning disable S2583 // Conditionally executed code should be reachable
                                            if (index == 0)
                                            {
                                                importAdapter.AdapterName = token;
                                            }
                                            else if (index == 1)
                                            {
                                                // The type must match one of these four strings
                                                // exactly, including case. Because the name was set
                                                // from field 0 first, the error line can include it,
                                                // for example "NIC A:- Invalid Adapter Type".
                                                if (token == "Wired" || token == "Wireless" || token == "Mobile Data Card" || token == "Modem")
                                                {
                                                    importAdapter.AdapterType = token;
                                                }
                                                else
                                                {
                                                    isValid = false;
                                                    string status = importAdapter.AdapterName + ":- Invalid Adapter Type";
                                                    sb.AppendLine(status);
                                                }

                                            }
                                            else if (index == 2)
                                            {
                                                // The category is checked against five exact
                                                // strings. A bad type and a bad category on the same
                                                // line add two error lines for that adapter.
                                                if (token == "Whitelist" || token == "Primary" || token == "Secondary" || token == "Third" || token == "Disable")
                                                {
                                                    importAdapter.AdapterCategory = token;
                                                }
                                                else
                                                {
                                                    isValid = false;
                                                    string status = importAdapter.AdapterName + ":- Invalid Adapter Category";
                                                    sb.AppendLine(status);
                                                }
                                            }
#pragma warning restore S2583 // Conditionally executed code should be reachable

                                        }
                                        if (isValid)
                                        {
                                            adaptersToBeImported.Add(importAdapter);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A read failure shows its message, and adapters parsed before the
                            // failure are still inserted below.
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                        if (adaptersToBeImported != null)
                        {

                            foreach (BCNetworkAdapter importAdapter in adaptersToBeImported)
                            {
                                try
                                {
                                    // Doubling single quotes lets the name sit inside the quoted
                                    // SQL literal, so Bob's NIC becomes Bob''s NIC. Type and
                                    // category need no escaping because only the fixed values
                                    // above can reach this point.
                                    string escapedAdapterName = importAdapter.AdapterName.Replace("'", "''");
                                    // New rows are always inserted with Checked set to false.
                                    string insertAdaptersQuery = "insert into BC_PRE_DEFINED_ADAPTER_LIST (AdapterName,AdapterType,AdapterCategory,Checked) values ('" + escapedAdapterName + "','" + importAdapter.AdapterType + "','" + importAdapter.AdapterCategory + "',false)";
                                    // Each adapter opens its own connection, which is released
                                    // right after its insert succeeds.
                                    BCDBUtils dbUtils = new BCDBUtils();
                                    dbUtils.ExecuteUpdateQuery(insertAdaptersQuery);
                                    dbUtils.ReleaseDBConnection();
                                }
                                catch (Exception)
                                {
                                    // Any exception from the insert is reported as "Already
                                    // Exists" for that adapter, and the loop goes on with the next
                                    // one.
                                    string status = importAdapter.AdapterName + ":- Already Exists";
                                    sb.AppendLine(status);
                                }
                            }
                        }
                        // The summary is shown only if at least one line failed to parse or
                        // insert, with the header and separator placed above the collected lines.
                        if (sb.Length > 0)
                        {
                            System.Text.StringBuilder summary = new System.Text.StringBuilder();
                            string statusHeader = "Status: Following Adapter(s) Can Not Be Imported";
                            string statusSeparator = "............................................................";
                            summary.AppendLine(statusHeader);
                            summary.AppendLine(statusSeparator);
                            summary.Append(sb);
                            System.Windows.MessageBox.Show(summary.ToString());
                        }
                        // This runs after every import that had a file name, even when nothing was
                        // inserted.
                        BCManagePredefinedAdaptersDBUtil.ReInitPredefinedAdapterList();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Unable to import file, please try again.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the inner handlers end the import with their message. The
                // finally block still re-enables the button.
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                btn.IsEnabled = true;
            }
        }

        private void SavePredefinedAdaptersChangesButton_Click(object sender, RoutedEventArgs e)
        {
            // AdapterChanged is cleared only after SaveAdaptersToDB returns, so if the save throws
            // the pending-change flag stays set.
            PredefinedAdaptersViewModel.Instance.SaveAdaptersToDB();
            PredefinedAdaptersViewModel.Instance.AdapterChanged = false;
        }

        private void RemoveFromListButton_Click(object sender, RoutedEventArgs e)
        {
            // ToList takes a snapshot, so the loop below can remove items from PredefinedAdapters
            // while it iterates over the snapshot.
            List<BCNetworkAdapter> checkedAdapter = PredefinedAdaptersViewModel.Instance.PredefinedAdapters.ToList().FindAll(x => x.IsChecked == true);
            if (checkedAdapter.Count == 0)
            {
                return;
            }

            if (MessageBox.Show("Are you sure you want to delete selected adapters from the list?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            BCDBUtils dBUtil = new BCDBUtils();
            try
            {
                // Each adapter is removed from the database before it leaves the collection. If a
                // removal throws, adapters already processed stay removed, the rest remain, and
                // one message is shown.
                foreach (BCNetworkAdapter adapter in checkedAdapter)
                {
                    dBUtil.RemovePredefiendAdapter(adapter);
                    PredefinedAdaptersViewModel.Instance.PredefinedAdapters.Remove(adapter);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to remove the selected adapters, please try again.");
            }
            finally
            {
                // The single connection used for every removal is released whether or not a
                // removal failed.
                dBUtil.ReleaseDBConnection();
            }

            // The view is refreshed even after a partial failure, so it matches the collection.
            PredefinedAdaptersViewModel.Instance.ItemsView.Refresh();
        }

        private void AdapterTypesCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BCNetworkAdapter selectedAdapter = PredefinedAdapterDataGrid.SelectedItem as BCNetworkAdapter;
#pragma warning disable S2583 // Conditionally executed code should be reachable
            // The selection change can fire when no row is selected or the row is not a
            // BCNetworkAdapter. In that case nothing is marked as changed.
            if (selectedAdapter == null)
            {
                return;
            }
#pragma warning restore S2583 // Conditionally executed code should be reachable

            // Setting AdapterChanged records an unsaved edit that the save button later clears.
            PredefinedAdaptersViewModel.Instance.AdapterChanged = true;
            PredefinedAdaptersViewModel.Instance.PredefinedAdapterUpdated(selectedAdapter);
        }

        private void SaveNewAdapter_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            Button btn = sender as Button;
            PredefinedAdaptersViewModel.Instance.AddNewAdapter();
            btn.IsEnabled = true;
        }

        private void CheckUnCheckAll(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) header checkbox takes the else branch and unchecks every
            // adapter.
            bool? isChecked = (sender as CheckBox).IsChecked;
            if (isChecked == true)
            {
                // ToList gives a snapshot to run ForEach over, and each adapter's IsChecked is set
                // in place.
                PredefinedAdaptersViewModel.Instance.PredefinedAdapters.ToList().ForEach(x => x.IsChecked = true);
                return;
            }
            else
            {
                PredefinedAdaptersViewModel.Instance.PredefinedAdapters.ToList().ForEach(x => x.IsChecked = false);
                return;
            }
        }

        private void AdapterSelectionCB_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void FilterListButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag toggles on each click, and the refresh makes the view re-evaluate its items
            // with the new value.
            PredefinedAdaptersViewModel.Instance.IsFilterApplied = !PredefinedAdaptersViewModel.Instance.IsFilterApplied;
            PredefinedAdaptersViewModel.Instance.ItemsView.Refresh();
        }

        private void ApplyToAllButton_Click(object sender, RoutedEventArgs e)
        {
            List<BCNetworkAdapter> checkedAdapter = PredefinedAdaptersViewModel.Instance.PredefinedAdapters.ToList().FindAll(x => x.IsChecked == true);
            // The count is logged before the empty check, so a click with nothing checked still
            // writes a log entry.
            Logger.Log("Checked adapters are : " + checkedAdapter.Count);
            if(checkedAdapter.Count == 0)
            {
                return;
            }
            (sender as Button).IsEnabled = false;
            Button btn = sender as Button;
            // Only the adapters that were checked when the button was clicked receive the type and
            // category.
            PredefinedAdaptersViewModel.Instance.ApplyTypeAndCategoryTo(checkedAdapter);
            btn.IsEnabled = true;
        }
    }

    public class UIHelper
    {
        /// <summary>
        /// Searches parent's visual descendants depth first and returns the first element of type
        /// T, or with a non-empty childName, the first element of type T whose Name matches. It
        /// returns null when parent is null or nothing matches.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;
            int childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int index = 0; index < childrenCount; ++index)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, index);
                // Only elements that are not of type T are searched further down, so the
                // descendants of a T whose name does not match are never visited.
                if ((child as T) == null)
                {
                    // The first match found in a subtree ends the search at every level of
                    // recursion.
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild != null)
                    {
                        break;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(childName))
                    {
                        var frameworkElement = child as FrameworkElement;
                        // If the child's name is set for search
                        if (frameworkElement != null && frameworkElement.Name == childName)
                        {
                            foundChild = child as T;
                            break;
                        }
                    }
                    else
                    {
                        // child element found.
                        foundChild = child as T;
                        break;
                    }
                }
            }

            return foundChild;
        }
    }
}
