/*
 * Singleton view model, reached through Instance, for the predefined adapter table
 * BC_PRE_DEFINED_ADAPTER_LIST. LoadPredefinedAdapters reads the rows through BCDBUtils into an
 * ObservableCollection and exposes its default collection view, filtered by IsFilterApplied,
 * FilterCBValue and FilterText. Edits are written as per-row SQL statements keyed by AdapterName:
 * AddNewAdapter inserts the form's NewAdapter, SaveAdaptersToDB writes the adapters recorded by
 * PredefinedAdapterUpdated, and ApplyTypeAndCategoryTo sets type and/or category on a batch. After
 * a write, each path sends RequestPredefinedAdapterList through MainWindowViewModel.
 * LoadPredefinedAdapters has to run before either AddNewAdapter overload, since both add to
 * PredefinedAdapters.
 */
using BCCommon.Classes;
using BridgeChecker;


using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace BCAdminConfig.UIComponents
{
    public class PredefinedAdaptersViewModel : ViewModelBase
    {
        private const int RequestPredefinedAdapterList = 143;

        /// <summary>
        /// Created on the first read of Instance; the private constructor keeps other code from
        /// making more instances.
        /// </summary>
        private static PredefinedAdaptersViewModel sharedInstance;
        /// <summary>
        /// Object the add form edits; after a successful insert it is replaced by a fresh
        /// BCNetworkAdapter.
        /// </summary>
        private BCNetworkAdapter newAdapter;
        private ObservableCollection<BCNetworkAdapter> predefinedAdapters;

        /// <summary>
        /// Adapters edited since the last save, each held once; SaveAdaptersToDB empties it after
        /// its write loop.
        /// </summary>
        private List<BCNetworkAdapter> updatedAdapters = new List<BCNetworkAdapter>();

        /// <summary>
        /// SaveAdaptersToDB sets this to true in its finally block whenever it had anything to
        /// save, even if writes failed; nothing here sets it back to false.
        /// </summary>
        private bool adapterChanged;

        /// <summary>
        /// When false, Filter accepts every item, whatever FilterCBValue and FilterText hold.
        /// </summary>
        private bool isFilterApplied;
        public bool IsFilterApplied
        {
            get { return isFilterApplied; }
            set
            {
                Set(ref isFilterApplied, value);
            }
        }

        private ICollectionView itemsView;

        public ICollectionView ItemsView
        {
            get { return itemsView; }
            set { Set(ref itemsView, value); }
        }

        private string filterText;
        public string FilterText
        {
            get { return filterText; }
            set
            {
                Set(ref filterText, value);
            }
        }

        private string filterCBValue;
        public string FilterCBValue
        {
            get { return filterCBValue; }
            set
            {
                Set(ref filterCBValue, value);
            }
        }

        private string applyToAllCategory;
        public string ApplyToAllCategory
        {
            get { return applyToAllCategory; }
            set
            {
                Set(ref applyToAllCategory, value);
            }
        }

        private string applyToAllType;
        public string ApplyToAllType
        {
            get { return applyToAllType; }
            set
            {
                Set(ref applyToAllType, value);
            }
        }

        /// <summary>
        /// The type filter list starts with "All", which Filter treats the same as an empty value,
        /// meaning no type restriction.
        /// </summary>
        public List<string> FilterAdapterTypesList { get; set; } = new List<string>() { "All", "Wired", "Wireless", "Mobile Data Card", "Modem" };
        public List<string> AdapterTypesList { get; set; } = new List<string>() { "Wired", "Wireless", "Mobile Data Card", "Modem" };
        public List<string> AdapterCategoryTypesList { get; set; } = new List<string>() { "Whitelist", "Primary", "Secondary", "Third", "Disable" };
        /// <summary>
        /// The leading empty string in both apply-to-all lists lets the user leave that field out;
        /// ApplyTypeAndCategoryTo skips empty values.
        /// </summary>
        public List<string> ApplyToAllAdapterTypesList { get; set; } = new List<string>() { "", "Wired", "Wireless", "Mobile Data Card", "Modem" };
        public List<string> ApplyToAllAdapterCategoryTypesList { get; set; } = new List<string>() { "", "Whitelist", "Primary", "Secondary", "Third", "Disable" };


        public bool AdapterChanged {
            get { return adapterChanged; }
            set
            {
                Set(ref adapterChanged, value);
            }
        }

        public BCNetworkAdapter NewAdapter
        {
            set
            {
                Set(ref newAdapter, value);
            }
            get
            {
                return newAdapter;
            }
        }

        public ObservableCollection<BCNetworkAdapter> PredefinedAdapters
        {
            get { return predefinedAdapters; }
            set { Set(ref predefinedAdapters, value); }
        }

        public static PredefinedAdaptersViewModel Instance
        {
            get
            {
                if (sharedInstance == null)
                {
                    sharedInstance = new PredefinedAdaptersViewModel();
                }
                return sharedInstance;
            }
        }

        private PredefinedAdaptersViewModel()
        {
            NewAdapter = new BCNetworkAdapter();
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, e.g. O'Neil becomes O''Neil;
        /// null passes through unchanged.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Each call builds a new collection, so ItemsView and its filter are rebuilt for it;
        /// GetDefaultView returns the view that WPF bindings share for that collection.
        /// </summary>
        public void LoadPredefinedAdapters()
        {
            var adapters = BCDBUtils.GetAllPredefinedAdapters();
            PredefinedAdapters = new ObservableCollection<BCNetworkAdapter>(adapters);
            this.ItemsView = CollectionViewSource.GetDefaultView(PredefinedAdapters);
            itemsView.Filter = o => Filter(o as BCNetworkAdapter);
        }


        /// <summary>
        /// Example: type "Wireless" and text "wifi" accept a Wireless adapter whose name contains
        /// WiFi in any case. With empty text only the type is checked, and with "All" or an empty
        /// type plus empty text everything passes.
        /// </summary>
        private bool Filter(BCNetworkAdapter bCNetworkAdapter)
        {
            if (!isFilterApplied)
            {
                return true;
            }

            bool matchesType = false;


            if (string.IsNullOrEmpty(FilterCBValue) || FilterCBValue.Equals("All"))
            {
                matchesType = true;
            }
            else
            if (bCNetworkAdapter.AdapterType.Equals(FilterCBValue))
            {
                matchesType = true;
            }
            else
            {
                matchesType = false;
            }


            if (string.IsNullOrEmpty(FilterText))
            {
                return matchesType;
            }

            bool matchesName = false;
            // Both sides are lowercased, so the name test is a case-insensitive substring match.
            if (bCNetworkAdapter.AdapterName.ToLower().Contains(FilterText.ToLower()))
            {
                matchesName = true;
            }
            else
            {
                matchesName = false;
            }


            return matchesType && matchesName;
        }

        /// <summary>
        /// Returns silently when there is no name. When the insert fails, the error is only logged
        /// and NewAdapter is kept, so the form still holds the entry.
        /// </summary>
        public void AddNewAdapter()
        {
            if (newAdapter == null || string.IsNullOrEmpty(newAdapter.AdapterName))
            {

                return;
            }

            try
            {
                Logger.Log("New Adapter is: " + NewAdapter.ToString());
                string query = "insert into BC_PRE_DEFINED_ADAPTER_LIST (AdapterName,AdapterType,AdapterCategory,Checked) values ('" + EscapeSqlValue(newAdapter.AdapterName) + "','" + EscapeSqlValue(newAdapter.AdapterType) +
                                            "','" + EscapeSqlValue(newAdapter.AdapterCategory) + "',false)";
                var bcDBUtils = new BCDBUtils();
                bcDBUtils.ExecuteUpdateQuery(query);
                // The bound object itself joins the list, and the form then gets a new instance,
                // so later form edits don't change the row just added.
                PredefinedAdapters.Add(NewAdapter);
                NewAdapter = new BCNetworkAdapter();
                MainWindowViewModel.Instance.SendCommand(RequestPredefinedAdapterList);
            }
            catch (Exception e)
            {
                Logger.LogError(e.ToString());

            }
        }

        /// <summary>
        /// Adds to the in-memory collection only: no database write and no command.
        /// </summary>
        public void AddNewAdapter(BCNetworkAdapter adapter)
        {
            PredefinedAdapters.Add(adapter);
        }

        /// <summary>
        /// List.Contains decides duplicates with the adapter type's Equals, so an adapter edited
        /// several times is saved once.
        /// </summary>
        public void PredefinedAdapterUpdated(BCNetworkAdapter adapter)
        {
            if(updatedAdapters.Contains(adapter))
            {
                return;
            }
            updatedAdapters.Add(adapter);
        }

        /// <summary>
        /// Each row's update has its own try, so a failing row is logged and the rest still run.
        /// The list is cleared even if some rows failed, and the connection is released in finally.
        /// </summary>
        public void SaveAdaptersToDB()
        {
            if (updatedAdapters.Count == 0)
            {
                return;
            }
            BCDBUtils bcDBUtils = new BCDBUtils();
            try
            {
                foreach (BCNetworkAdapter adapter in updatedAdapters)
                {
                    try
                    {
                        string query = "update BC_PRE_DEFINED_ADAPTER_LIST set AdapterType='" + EscapeSqlValue(adapter.AdapterType) + "', AdapterCategory='" + EscapeSqlValue(adapter.AdapterCategory) + "' where AdapterName='" + EscapeSqlValue(adapter.AdapterName) + "'";
                        bcDBUtils.ExecuteUpdateQuery(query);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e.Message);
                    }
                }
                // Written, so the next save starts from an empty list.
                updatedAdapters.Clear();
                MainWindowViewModel.Instance.SendCommand(RequestPredefinedAdapterList);

            }
            catch (Exception e)
            {
                Logger.LogError(e.ToString());
            }
            finally
            {
                bcDBUtils.ReleaseDBConnection();
                AdapterChanged = true;
            }
        }

        /// <summary>
        /// Builds one SET clause from the non-empty apply-to-all values and runs it for each
        /// adapter by AdapterName; returns early when both are empty. Example: "Wired" and empty
        /// gives AdapterType = 'Wired', and "Wired" and "Primary" give AdapterType = 'Wired',
        /// AdapterCategory = 'Primary'.
        /// </summary>
        public void ApplyTypeAndCategoryTo(List<BCNetworkAdapter> adapters)
        {
            if(string.IsNullOrEmpty(ApplyToAllType) && string.IsNullOrEmpty(ApplyToAllCategory))
            {
                return;
            }

            BCDBUtils bcDBUtils = new BCDBUtils();
            try
            {
                string updateStatement = "";

                if(!string.IsNullOrEmpty(ApplyToAllType))
                {
                    updateStatement = "AdapterType = '" + EscapeSqlValue(ApplyToAllType) + "'";
                }
                if(!string.IsNullOrEmpty(ApplyToAllCategory))
                {
                    if(!string.IsNullOrEmpty(updateStatement))
                    {
                        updateStatement += ", ";
                    }
                    updateStatement += "AdapterCategory = '" + EscapeSqlValue(ApplyToAllCategory) + "'";
                }

            
                foreach (BCNetworkAdapter adapter in adapters)
                {
                    try
                    {
                        string query = "update BC_PRE_DEFINED_ADAPTER_LIST set " + updateStatement + " where AdapterName='" + EscapeSqlValue(adapter.AdapterName) + "'";
                        // The in-memory adapter is changed only after its update returns, so a row
                        // whose statement throws keeps its old values in the list.
                        bcDBUtils.ExecuteUpdateQuery(query);
                        if(!string.IsNullOrEmpty(ApplyToAllType))
                        {
                            adapter.AdapterType = ApplyToAllType;
                        }
                        if (!string.IsNullOrEmpty(ApplyToAllCategory))
                        {
                            adapter.AdapterCategory = ApplyToAllCategory;
                        }

                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e.Message);
                    }
                }
                // Sent once after the loop, even when some rows failed.
                MainWindowViewModel.Instance.SendCommand(RequestPredefinedAdapterList);

            }
            catch (Exception e)
            {
                Logger.LogError(e.ToString());

            }
            finally
            {
                bcDBUtils.ReleaseDBConnection();
            }
        }

    }
}
