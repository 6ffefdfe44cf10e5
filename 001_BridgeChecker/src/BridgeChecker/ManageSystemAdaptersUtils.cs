/*
 * Keeps a settings table of the machine's network adapters in step with what Windows reports, and
 * loads that table back into memory grouped by category. InsertSystemAdaptersInDB empties and
 * rebuilds the table, and RefreshSystemAdapterInDB only adds and renames rows. Both walk WMI
 * network adapters and then modems, and classify each device in a fixed order: first a predefined
 * list, then GetTypeOfAdapter's name and interface-type rules, then fallback heuristics. Each
 * device becomes a row with a category, type, physical flag, DeviceID and an increasing order. An
 * instance opens one OLE DB connection in its constructor, shares it across its queries and closes
 * it in Dispose. UpdateSystemAdaptersIfWindowsUpdated triggers a rebuild whenever the stored OS
 * version text differs from the current one.
 */
using BCCommon;
using BCCommon.Classes;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;

namespace BridgeChecker
{
    /// <summary>
    /// Holds an open database connection for its whole lifetime, so create it in a using block or
    /// call Dispose; the category collections stay empty until initSystemAdapters runs on the
    /// instance.
    /// </summary>
    public class ManageSystemAdaptersUtils : IDisposable
    {

        /// <summary>
        /// Created once by SetupConnection and shared by every instance query (initSystemAdapters,
        /// RefreshSystemAdapterInDB and the get methods); the static update and rebuild methods use
        /// their own connection or BCDBUtils instead.
        /// </summary>
        private OleDbConnection myConnection;
        /// <summary>
        /// Maps a category to the first adapter row read with that category; only primary,
        /// secondary and third are stored, and later rows of the same category never replace the
        /// first one.
        /// </summary>
        private Hashtable keyAdapters = new Hashtable();
        /// <summary>
        /// Primary rows keyed by name, an underscore and DeviceID, e.g. name "Ethernet 2" with
        /// DeviceID "7" gives the key "Ethernet 2_7"; adding the same key twice makes Hashtable.Add
        /// throw.
        /// </summary>
        private Hashtable primaryAdaptersList = new Hashtable();
        /// <summary>
        /// Keyed the same way as the primary table, holding secondary rows.
        /// </summary>
        private Hashtable secondaryAdaptersList = new Hashtable();
        /// <summary>
        /// Third, whitelist and disable rows are kept in plain lists in reader order, so repeated
        /// adapters are allowed there.
        /// </summary>
        private ArrayList thirdAdaptersList = new ArrayList();
        private ArrayList whitelistAdaptersList = new ArrayList();
        private ArrayList disableAdapterList = new ArrayList();
        /// <summary>
        /// pathOfDB is built from this value only during type initialization; assigning a new
        /// folder later does not move pathOfDB unless initilizeParameters finds one of the two
        /// fields null and rebuilds both.
        /// </summary>
        public static string pathOfAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
        public static string pathOfDB = ManageSystemAdaptersUtils.pathOfAppDataFolder + "/settings.mdb";

        /// <summary>
        /// Opens the database immediately, so the settings file must exist and be openable when the
        /// object is constructed; any failure surfaces from the constructor.
        /// </summary>
        public ManageSystemAdaptersUtils()
        {
            SetupConnection();
        }

        public void SetupConnection()
        {
            // Rebuilds a nulled static path before it goes into the connection string.
            initilizeParameters();
            // The connection object is created once and reused: after CleanupConnection closes it,
            // calling SetupConnection again reopens the same object, while calling it on an
            // already open connection makes Open throw.
            if (myConnection == null)
            {
                myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
            }
            myConnection.Open();
        }

        public void Dispose()
        {
            // Only closes the connection; the adapter collections keep their contents.
            CleanupConnection();
            GC.SuppressFinalize(this);
        }

        public void CleanupConnection()
        {
            // Close errors are logged and swallowed, so Dispose does not throw from here.
            try
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            catch (Exception exp)
            {
                Logger.LogError("AdapterUtils: unable to close connection..." + exp.Message);
            }
        }

        /// <summary>
        /// These properties hand out the live collections, so a caller that adds or removes items
        /// changes this instance's state directly.
        /// </summary>
        public Hashtable KeyAdapters
        {
            get { return keyAdapters; }
        }

        public Hashtable PrimaryAdaptersList
        {
            get { return primaryAdaptersList; }
        }

        public Hashtable SecondaryAdaptersList
        {
            get { return secondaryAdaptersList; }
        }

        public ArrayList ThirdAdaptersList
        {
            get { return thirdAdaptersList; }
        }

        public ArrayList WhitelistAdaptersList
        {
            get { return whitelistAdaptersList; }
        }

        public ArrayList DisableAdapterList
        {
            get { return disableAdapterList; }
        }

        /// <summary>
        /// Looks up the first adapter stored for the category by initSystemAdapters; when none was
        /// stored it returns a new empty BCNetworkAdapter, so callers never get null and must check
        /// its fields instead. Only primary, secondary and third categories can ever be found here.
        /// </summary>
        public BCNetworkAdapter GetAdapterByCategory(string category)
        {
            if (keyAdapters[category] != null)
            {
                return (BCNetworkAdapter)keyAdapters[category];
            }
            return new BCNetworkAdapter();
        }



        // initialize local data structures with adapters
        public void initSystemAdapters()
        {

            Logger.Log("initSystemAdapters: Loading connected adapter list from app database");
            var localAdaptersList = new ArrayList();
            OleDbDataReader myReader = null;
            // Rows are appended without clearing the collections first, so a second call on the
            // same instance re-adds the same name and DeviceID keys and the primary or secondary
            // Hashtable.Add throws ArgumentException.
            try
            {
                OleDbCommand myCommand = new OleDbCommand("SELECT * FROM BC_SYSTEM_ADAPTER_LIST ", myConnection);

                myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    // Each column is located by name with GetOrdinal, so the table's column order
                    // does not matter in this method; isPhysical must read as True or False in any
                    // case, otherwise Convert.ToBoolean throws and the whole load stops.
                    BCNetworkAdapter systemAdapter = new BCNetworkAdapter();

                    // read category
                    systemAdapter.AdapterCategory = myReader.GetValue(myReader.GetOrdinal("AdapterCategory")).ToString();

                    // read name of adapter
                    string adapterName = myReader.GetValue(myReader.GetOrdinal("AdapterName")).ToString();
                    systemAdapter.AdapterName = adapterName;

                    // read adapter type
                    systemAdapter.AdapterType = myReader.GetValue(myReader.GetOrdinal("AdapterType")).ToString();

                    // read physical bool
                    systemAdapter.IsPhysical = Convert.ToBoolean(myReader.GetValue(myReader.GetOrdinal("isPhysical")).ToString());
                    // DeviceID completes the name plus DeviceID key used by the primary and
                    // secondary tables below.
                    systemAdapter.DeviceID = myReader.GetValue(myReader.GetOrdinal("DeviceID")).ToString();


                    // Only the three ranked categories feed keyAdapters, and the Contains check
                    // keeps the first row per category in the order the unsorted SELECT returns
                    // them; a category matching none of the five constants is read but stored
                    // nowhere.
                    if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_PRIMARY
                        || systemAdapter.AdapterCategory == BCConstants.CATEGORY_SECONDARY
                        || systemAdapter.AdapterCategory == BCConstants.CATEGORY_THIRD
                        )
                    {
                        if (!keyAdapters.Contains(systemAdapter.AdapterCategory))
                        {
                            keyAdapters.Add(systemAdapter.AdapterCategory, systemAdapter);

                        }
                    }

                    // as adapter arrive add them to local collection
                    if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_PRIMARY)
                    {
                        primaryAdaptersList.Add(systemAdapter.AdapterName + "_" + systemAdapter.DeviceID, systemAdapter);
                    }
                    if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_SECONDARY)
                    {
                        secondaryAdaptersList.Add(systemAdapter.AdapterName + "_" + systemAdapter.DeviceID, systemAdapter);
                    }
                    if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_THIRD)
                    {
                        thirdAdaptersList.Add(systemAdapter);
                    }
                    if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_WHITELIST)
                    {
                        whitelistAdaptersList.Add(systemAdapter);
                    }
                    if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_DISABLE)
                    {
                        disableAdapterList.Add(systemAdapter);
                    }
                }
            }
            catch (Exception exp)
            {
                // Any read error goes back to the caller, and the collections keep whatever rows
                // were added before the failure.
                throw exp;
            }
            finally
            {
                // The connection is shared with the instance's later commands, so the reader is
                // closed here.
                if (myReader != null)
                {
                    myReader.Close();
                }
                // Sits in finally, so this line is logged even when the load failed.
                Logger.Log("initSystemAdapters: Loaded connected adapter list");
            }
        }


        /// <summary>
        /// Returns one of Wired, Wireless, Mobile, Modem, EVirtual, WVirtual or Default, which the
        /// rebuild and refresh methods map to a category and type. Name keywords decide first; then
        /// the .NET interface type of the NIC whose Description equals the name, ignoring case,
        /// selects which keyword order applies. Default means no rule matched and the caller must
        /// apply its own fallback.
        /// </summary>
        public static string GetTypeOfAdapter(string AdapterName, string pnp)
        {
            string netWorkType = "";
            // Interfaces are enumerated on every call; AdapterName must not be null, because
            // ToLower on it throws.
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            string lowerCaseAdapterName = AdapterName.ToLower();
            // A name containing pangp, virtual or vpn returns EVirtual before any interface
            // lookup, so the later virtual and vpn tests can only match the suffix added for root
            // PNP ids.
            if (lowerCaseAdapterName.Contains("pangp") ||
                lowerCaseAdapterName.Contains("virtual") ||
                lowerCaseAdapterName.Contains("vpn")
                )
            {
                return "EVirtual";
            }

            // When no Description matches, netWorkType stays empty, which sends the name through
            // the name-only branch below.
            foreach (NetworkInterface adapter in nics)
            {
                string Description = adapter.Description;   //adapter name
                string adpType = adapter.NetworkInterfaceType.ToString();

                if (Description.ToLower() == AdapterName.ToLower())
                {
                    netWorkType = adpType;
                    break;
                }
            }
            // A PNP id containing root in any case gets the virtual suffix on the local name, so
            // later tests treat the device as virtual. Example: name Loopback Adapter, pnp
            // ROOT\NET\0000 and no matching NIC give an empty type, the name becomes Loopback
            // Adaptervirtual, and the method returns EVirtual.
            if (!string.IsNullOrEmpty(pnp) && pnp.IndexOf(@"root", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                AdapterName = AdapterName + "virtual";
            }

            // this ignores mobile cards showing as wired and modem showing as widfi

            if (netWorkType.ToLower().IndexOf("thernet") > 0)
            {

                if (AdapterName.ToLower().IndexOf("mobile") >= 0)
                {
                    return "Mobile";
                }
                else if (AdapterName.ToLower().IndexOf("modem") >= 0)
                {
                    return "Modem";
                }
                else if (AdapterName.ToLower().IndexOf("virtual") >= 0 || AdapterName.ToLower().IndexOf("vpn") >= 0)
                {
                    return "EVirtual";
                }
                else if (AdapterName.ToLower().IndexOf("wireless") >= 0 || AdapterName.ToLower().IndexOf("wi-fi") >= 0)
                {
                    return "Wireless";
                }else
                {
                    return "Wired";
                }
                
            } else if (netWorkType.IndexOf("ireless") > 0)
            {
                if (AdapterName.ToLower().IndexOf("virtual") >= 0 || AdapterName.ToLower().IndexOf("vpn") >= 0)
                {
                    return "WVirtual";
                }
                else
                {
                    return "Wireless";
                }
            }
            else if (netWorkType == "")
            {
                if (AdapterName.ToLower().IndexOf("virtual") >= 0 || AdapterName.ToLower().IndexOf("vpn") >= 0)
                {
                    return "EVirtual";
                } else if (AdapterName.ToLower().IndexOf("mobile") >= 0)
                {
                    return "Mobile";
                } else if (AdapterName.ToLower().IndexOf("modem") >= 0)
                {
                    return "Modem";
                } else if (AdapterName.ToLower().IndexOf("wireless") >= 0)
                {
                    return "Wireless";
                } else if (AdapterName.ToLower().IndexOf("thernet") >= 0)
                {
                    return "Wired";
                }
            }
            // Reached for other interface types such as Loopback, Ppp or Tunnel and for an empty
            // type whose name had no keyword.
            if (AdapterName.ToLower().IndexOf("virtual") >= 0 || AdapterName.ToLower().IndexOf("vpn") >= 0)
            {
                return "EVirtual";
            }
            else if (AdapterName.ToLower().IndexOf("mobile") >= 0)
            {
                return "Mobile";
            }
            else if (AdapterName.ToLower().IndexOf("modem") >= 0)
            {
                return "Modem";
            } 
            else if (AdapterName.ToLower().IndexOf("wireless") >= 0)
            {
                return "Wireless";
            }
            else if (AdapterName.ToLower().IndexOf("thernet") >= 0)
            {
                return "Wired";
            }

            return "Default";
        }

        /// <summary>
        /// Returns the largest Ordering in the table. It returns 0 when the table is empty, because
        /// MAX then yields DBNull, or when the query fails, in which case the error is only logged.
        /// Callers add 1 before each insert, so an empty table produces orders 1, 2, 3 and so on.
        /// </summary>
        static int GetMaxAdapterOrder (OleDbConnection myConnection)
        {
            int returnOrder = 0;
            OleDbDataReader myReader = null;
            try
            {
                OleDbCommand myCommand = new OleDbCommand("select max(Ordering) as cn from BC_SYSTEM_ADAPTER_LIST", myConnection);
                myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    var orderObject = myReader.GetValue(0);
                    if ( ! (orderObject is DBNull))
                    {
                        if (orderObject != null)
                        {
                            // Convert.ToInt32 accepts whichever numeric type the provider returns
                            // for MAX.
                            returnOrder = Convert.ToInt32(orderObject);
                        }
                        Logger.Log("GetMaxAdapterOrder: previous maximum order is: ..." + returnOrder.ToString());
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.LogError("GetMaxAdapterOrder: unable to fetch maximum adapter order from database. - " + exp.Message);
                Logger.LogError(exp.ToString());
            }
            finally
            {
                if (myReader != null) {
                    myReader.Close();
                }
            }
            return returnOrder;
        }

        /// <summary>
        /// Writes category and type through a separate BCDBUtils connection, matching rows by name
        /// OR DeviceID, so every row sharing either value is changed. Errors are logged and not
        /// thrown, so callers cannot tell whether a row was updated; the helper's connection is
        /// released in finally either way.
        /// </summary>
        public static void UpdatedAdapterCategoryAndType(BCNetworkAdapter adapter)
        {
            BCDBUtils objDBUtil = new BCDBUtils();
            String adapterName = adapter.AdapterName;
            String deviceID = adapter.DeviceID;
            
            try 
            {
                objDBUtil.ExecuteUpdateQuery("update BC_SYSTEM_ADAPTER_LIST set AdapterCategory='" + EscapeSqlValue(adapter.AdapterCategory) + "', AdapterType='" + EscapeSqlValue(adapter.AdapterType) + "' where (AdapterName='" + EscapeSqlValue(adapterName) + "' OR  DeviceID='" + EscapeSqlValue(deviceID) + "')");
            }
            catch (Exception exp)
            {
                Logger.LogError("UpdatedAdapterCategoryAndType: unable to update adapter in database. - " + exp.Message);
                Logger.LogError(exp.ToString());
            }
            finally
            {
                if (objDBUtil != null) {
                    objDBUtil.ReleaseDBConnection();
                }
            }
        }

        /// <summary>
        /// Uses the same name-or-DeviceID matching and log-only error handling as
        /// UpdatedAdapterCategoryAndType; the new order goes into Ordering as a quoted literal.
        /// </summary>
        public static void UpdatedAdapterOrderInDBForAdapter(string name, string deviceID, int newORder)
        {
            BCDBUtils objDBUtil = new BCDBUtils();
            
            try
            {
                objDBUtil.ExecuteUpdateQuery("update BC_SYSTEM_ADAPTER_LIST set Ordering='" + newORder.ToString() + "' where (AdapterName='" + EscapeSqlValue(name) + "' OR  DeviceID='" + EscapeSqlValue(deviceID) + "')");
            }
            catch (Exception exp)
            {
                Logger.LogError("UpdatedAdapterOrderInDBForAdapter: unable to update order in database. - " + exp.Message);
                Logger.LogError(exp.ToString());
            }
            finally
            {
                if (objDBUtil != null)
                {
                    objDBUtil.ReleaseDBConnection();
                }
            }

        }
        // must be called on start of application so that we are up to date about adapters
        public void RefreshSystemAdapterInDB(bool forceFulRefresh)
        {
            // Adds rows for adapters and modems the table does not yet hold and renames known
            // ones; unlike InsertSystemAdaptersInDB it never deletes rows and never changes an
            // existing category, type or order. Any error is logged and rethrown, and rows
            // inserted before it stay in the table.
            Logger.Log("RefreshSystemAdapterInDB: Refreshing connected adapter list");
            try
            {
                string AdapterCategory = "";
                string AdapterType = "";
                bool isPhysicalAdapter = false;
                string adapterName = "";

                // app setting
                ManagementObjectSearcher myManagementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionID IS NOT NULL");
                BCSettingsInfo objBCSettingsInfo = BCSettingsInfo.LoadBCSettings();
                // Both settings are read once per refresh, and only the exact text "1" turns
                // either one on; makeWirelessPrimary swaps the default roles so wireless becomes
                // primary and wired secondary.
                string autoDisableSetting = objBCSettingsInfo.GetRuleValueByType(BCConstants.AUTO_DISABLE_NEW_ADAPTER);
                bool makeWirelessPrimary = "1".Equals(objBCSettingsInfo.GetRuleValueByType(BCConstants.MAKE_WIRELESS_ADAPTER_PRIMARY));
                // Read once here. Each new adapter or modem takes the next value, so with an
                // existing maximum of 4, two new devices get 5 and 6.
                int currentMaximumOrder = GetMaxAdapterOrder(myConnection);

                foreach (ManagementObject currentAdapter in myManagementObjectSearcher.Get())
                {

                    adapterName = (string)currentAdapter["Name"];
                    // Never null here, because the WMI query excludes adapters without a
                    // NetConnectionID; the wireless fallback below lower-cases it.
                    string cpName = (string)currentAdapter["NetConnectionID"];
                    string Manufacturer = (string)currentAdapter["Manufacturer"];
                    string pnp = (string)currentAdapter["PNPDeviceID"];
                    string DeviceID = (string)currentAdapter["DeviceID"];
                    string GUID = (string)currentAdapter["GUID"];
                    string AdpTypeFromAPI = (string)currentAdapter["AdapterType"];
                    string Caption = (string)currentAdapter["Caption"];

                    // A row matches on name or DeviceID, so a device that was renamed but keeps
                    // its DeviceID still counts as known.
                    OleDbCommand myCommand1 = new OleDbCommand("select * from BC_SYSTEM_ADAPTER_LIST where AdapterName='" + EscapeSqlValue(adapterName) + "' OR DeviceID='" + EscapeSqlValue(DeviceID) + "'", myConnection);
                    Logger.Log("Got adapter as: name=" + adapterName + " cpanel name=" + adapterName + " isPhysical=" + isPhysicalAdapter + " Chosen Category=" + AdapterCategory + "  DeviceID=" + DeviceID + " GUID=" + GUID + " caption=" + Caption + " AdpTypeFromAPI=" + AdpTypeFromAPI );
                    OleDbDataReader myReader = myCommand1.ExecuteReader();


                    // The reader is used only for HasRows; no matching row means the adapter is
                    // new and is classified below.
                    if (!myReader.HasRows)
                    {
                        // determine the type of adapter from adapter name
                        string AdapterTypeNeededToInsert = ManageSystemAdaptersUtils.GetTypeOfAdapter(adapterName, pnp);
                        Logger.Log("It's newly discovered adapter and determined type is : " + AdapterTypeNeededToInsert);

                        // most of services are over-writing classes with there naming scheme to make it more readable to user
                        BCNetworkAdapter adapterFromPredefinedList = BCManagePredefinedAdaptersDBUtil.GetAdapterByName(adapterName);
                        bool isAdapterFoundInList = false;
                        if (adapterFromPredefinedList != null)
                        {
                            AdapterCategory = adapterFromPredefinedList.AdapterCategory;
                            AdapterType = adapterFromPredefinedList.AdapterType;
                            if (makeWirelessPrimary && ! BCConstants.CATEGORY_WHITELIST.Equals(AdapterCategory))
                            {
                                if (AdapterType.Equals(BCConstants.TYPE_WIRELESS))
                                {
                                    AdapterCategory = BCConstants.CATEGORY_PRIMARY;
                                } else if  (AdapterType.Equals(BCConstants.TYPE_WIRED))
                                {
                                    AdapterCategory = BCConstants.CATEGORY_SECONDARY;
                                }
                            }
                            isPhysicalAdapter = adapterFromPredefinedList.IsPhysical;
                            isAdapterFoundInList = true;
                        }
                        else if (AdapterTypeNeededToInsert != "Default")
                        {
                            // Maps GetTypeOfAdapter's result: Wired becomes primary (secondary
                            // with wireless-primary), Wireless becomes secondary (primary with
                            // wireless-primary), Mobile becomes third and Modem disabled; EVirtual
                            // and WVirtual become whitelisted and non-physical, with wired or
                            // wireless type.
                            if (AdapterTypeNeededToInsert == "Wired")
                            {
                                AdapterCategory = BCConstants.CATEGORY_PRIMARY;
                                if (makeWirelessPrimary)
                                {
                                    AdapterCategory = BCConstants.CATEGORY_SECONDARY;
                                }
                                AdapterType = BCConstants.TYPE_WIRED;
                                isPhysicalAdapter = true;
                            }
                            else if (AdapterTypeNeededToInsert == "Wireless")
                            {
                                AdapterCategory = BCConstants.CATEGORY_SECONDARY;
                                if (makeWirelessPrimary)
                                {
                                    AdapterCategory = BCConstants.CATEGORY_PRIMARY;
                                }
                                AdapterType = BCConstants.TYPE_WIRELESS;
                                isPhysicalAdapter = true;
                            }
                            else if (AdapterTypeNeededToInsert == "Mobile")
                            {
                                AdapterCategory = BCConstants.CATEGORY_THIRD;
                                AdapterType = BCConstants.TYPE_MOBILE_DATA_CARD;
                                isPhysicalAdapter = true;
                            }
                            else if (AdapterTypeNeededToInsert == "Modem")
                            {
                                AdapterCategory = BCConstants.CATEGORY_DISABLE;
                                AdapterType = BCConstants.TYPE_MODEM;
                                isPhysicalAdapter = true;
                            }
                            else if (AdapterTypeNeededToInsert == "EVirtual")
                            {
                                AdapterCategory = BCConstants.CATEGORY_WHITELIST;
                                AdapterType = BCConstants.TYPE_WIRED;
                                isPhysicalAdapter = false;
                            }
                            else if (AdapterTypeNeededToInsert == "WVirtual")
                            {
                                AdapterCategory = BCConstants.CATEGORY_WHITELIST;
                                AdapterType = BCConstants.TYPE_WIRELESS;
                                isPhysicalAdapter = false;
                            }
                        }

                        // if nothing found like above
                        else
                        {
                                // Fallback for Default. Wireless in the connection or device name,
                                // plus a PNP id containing ROOT\ (matched case-sensitively) or
                                // Microsoft as manufacturer, marks a software wireless device,
                                // which is disabled. Wireless with a non-root PNP id becomes a
                                // physical secondary. Anything else is stored as a physical wired
                                // primary.
                                int connectionNameWirelessIndex = cpName.ToLower().IndexOf("wireless");
                                
                                int adapterNameWirelessIndex = adapterName.ToLower().IndexOf("wireless");
                                if (
                                    
                                    (adapterNameWirelessIndex > -1 || connectionNameWirelessIndex > -1) &&
                                    !string.IsNullOrEmpty(pnp) &&
                                    (
                                    pnp.IndexOf("ROOT\\") > -1 ||
                                    "Microsoft".Equals(Manufacturer))
                                   )
                                {
                                    AdapterCategory = BCConstants.CATEGORY_DISABLE;
                                    AdapterType = BCConstants.TYPE_WIRELESS;
                                    isPhysicalAdapter = false;
                                }
                                else if ((adapterNameWirelessIndex > -1 || connectionNameWirelessIndex > -1) && !string.IsNullOrEmpty(pnp) && pnp.IndexOf("ROOT\\") <= -1)
                                {

                                    AdapterCategory = BCConstants.CATEGORY_SECONDARY;
                                    AdapterType = BCConstants.TYPE_WIRELESS;
                                    isPhysicalAdapter = true;
                                }
                                else
                                {
                                    AdapterCategory = BCConstants.CATEGORY_PRIMARY;
                                    AdapterType = BCConstants.TYPE_WIRED;
                                    isPhysicalAdapter = true;
                                }
                            }

                            // Incremented only for new adapters and just before the insert, so the
                            // value written is the new row's order.
                            currentMaximumOrder++;
                        
                        // Auto-disable overrides the category only for adapters missing from the
                        // predefined list, where a predefined entry keeps its category. Example:
                        // with the setting at "1", an unknown wired NIC is first classified
                        // primary and then stored as disabled. Both branches run the same INSERT.
                        if ( autoDisableSetting.Equals("1") && ! isAdapterFoundInList)
                        {
                            AdapterCategory = BCConstants.CATEGORY_DISABLE;
                            Logger.Log("User has choose to automatically disable any newly discovered adapter so above new adapter will have 'Disabled' category....");
                            OleDbCommand myCommand2 = new OleDbCommand("INSERT INTO BC_SYSTEM_ADAPTER_LIST (AdapterName,AdapterType,isPhysical,AdapterCategory,Checked,DeviceID,Ordering)  VALUES('" + EscapeSqlValue(adapterName) + "','" + EscapeSqlValue(AdapterType) + "'," + isPhysicalAdapter + ",'" + EscapeSqlValue(AdapterCategory) + "',False,'" + EscapeSqlValue(DeviceID) + "'," + currentMaximumOrder.ToString() + ")", myConnection);
                            myCommand2.ExecuteNonQuery();
                        } else
                        {
                            Logger.Log("Either auto disable new adapter is not checked (" + autoDisableSetting + ") or adapter was already present in predefiend or system adapter list ");
                            OleDbCommand myCommand2 = new OleDbCommand("INSERT INTO BC_SYSTEM_ADAPTER_LIST (AdapterName,AdapterType,isPhysical,AdapterCategory,Checked,DeviceID,Ordering)  VALUES('" + EscapeSqlValue(adapterName) + "','" + EscapeSqlValue(AdapterType) + "'," + isPhysicalAdapter + ",'" + EscapeSqlValue(AdapterCategory) + "',False,'" + EscapeSqlValue(DeviceID) + "'," + currentMaximumOrder.ToString() + ")", myConnection);
                            myCommand2.ExecuteNonQuery();
                        }
                        // A new adapter not taken from the predefined list is written there with
                        // the category stored here, including a forced Disable, and with the same
                        // order.
                        if ( ! isAdapterFoundInList)
                        {
                            BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(new BCNetworkAdapter()
                                 { AdapterName = adapterName, AdapterType = AdapterType, AdapterCategory= AdapterCategory, IsPhysical = isPhysicalAdapter, DeviceID=DeviceID, Order= currentMaximumOrder });
                        }

                        

                    }
                    else
                    {
                        // For a known adapter only the name is rewritten to the current WMI name,
                        // matched by name or DeviceID; category, type and order stay as they were.
                        string query = "update BC_SYSTEM_ADAPTER_LIST set AdapterName='" + EscapeSqlValue(adapterName) + "' where (AdapterName='" + EscapeSqlValue(adapterName) + "' OR  DeviceID='" + EscapeSqlValue(DeviceID) + "') ";
                        OleDbCommand myCommand2 = new OleDbCommand(query, myConnection);
                        myCommand2.ExecuteNonQuery();
                        Logger.Log("Updated adapter in database with query as (" + query + ")");
                    }
                    // Closed before the next device's query runs on the shared connection.
                    myReader.Close();
                }

                // now use the WMI

                string query1 = "select * from Win32_POTSModem ";
                // The adapter searcher is disposed and replaced, so modems from Win32_POTSModem go
                // through the same lookup, classify and insert flow.
                myManagementObjectSearcher.Dispose();
                myManagementObjectSearcher = new ManagementObjectSearcher(query1);


                int firstFound = 0;
                foreach (ManagementObject modemAdapter in myManagementObjectSearcher.Get())
                {
                    if (modemAdapter != null)
                    {
                        adapterName = (string)modemAdapter["Name"];
                        string pnp = (string)modemAdapter["PNPDeviceID"];
                        string DeviceID = (string)modemAdapter["DeviceID"];

                        // Modems are looked up by name only, although the rename below matches on
                        // name or DeviceID.
                        OleDbCommand myCommand3 = new OleDbCommand("select * from BC_SYSTEM_ADAPTER_LIST where AdapterName='" + EscapeSqlValue(adapterName) + "'", myConnection);
                        OleDbDataReader myReader = myCommand3.ExecuteReader();
                        Logger.Log("Got modem as name=" + adapterName + " isPhysical=" + isPhysicalAdapter + " Chosen Category=" + AdapterCategory);
                        if (!myReader.HasRows)
                        {
                            // Modems use the same type mapping but get neither the
                            // wireless-primary swap nor auto-disable.
                            string AdapterTypeNeeded = ManageSystemAdaptersUtils.GetTypeOfAdapter(adapterName, pnp);
                            BCNetworkAdapter adapterFromPredefinedList = BCManagePredefinedAdaptersDBUtil.GetAdapterByName(adapterName);
                            if (adapterFromPredefinedList != null)
                            {
                                AdapterCategory = adapterFromPredefinedList.AdapterCategory;
                                AdapterType = adapterFromPredefinedList.AdapterType;
                                isPhysicalAdapter = adapterFromPredefinedList.IsPhysical;
                            }
                            else if (AdapterTypeNeeded != "Default")
                            {
                                if (AdapterTypeNeeded == "Wired")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_PRIMARY;
                                    AdapterType = BCConstants.TYPE_WIRED;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "Wireless")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_SECONDARY;
                                    AdapterType = BCConstants.TYPE_WIRELESS;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "Mobile")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_THIRD;
                                    AdapterType = BCConstants.TYPE_MOBILE_DATA_CARD;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "Modem")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_DISABLE;
                                    AdapterType = BCConstants.TYPE_MODEM;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "EVirtual")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_WHITELIST;
                                    AdapterType = BCConstants.TYPE_WIRED;
                                    isPhysicalAdapter = false;
                                }
                                else if (AdapterTypeNeeded == "WVirtual")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_WHITELIST;
                                    AdapterType = BCConstants.TYPE_WIRELESS;
                                    isPhysicalAdapter = false;
                                }
                            }
                            else
                            {
                                //suggest modem as third by default
                                // take only One
                                if (firstFound == 0)
                                {
                                    // Only the first modem that reaches this fallback becomes
                                    // third; firstFound counts only this branch, so later fallback
                                    // modems are disabled. Example: two unknown modems become
                                    // third and then disabled.
                                    AdapterCategory = BCConstants.CATEGORY_THIRD;
                                }
                                else
                                {
                                    AdapterCategory = BCConstants.CATEGORY_DISABLE;
                                }
                                firstFound++;
                                AdapterType = BCConstants.TYPE_MODEM;
                                isPhysicalAdapter = true;
                            }
                            // Modems draw from the same counter, so their orders follow those
                            // given to new network adapters in this run.
                            currentMaximumOrder++;
                            OleDbCommand myCommand2 = new OleDbCommand("INSERT INTO BC_SYSTEM_ADAPTER_LIST (AdapterName,AdapterType,isPhysical,AdapterCategory,Checked,DeviceID,Ordering)  VALUES('" + EscapeSqlValue(adapterName) + "','" + EscapeSqlValue(AdapterType) + "'," + isPhysicalAdapter + ",'" + EscapeSqlValue(AdapterCategory) + "',False,'" + EscapeSqlValue(DeviceID) + "'," + currentMaximumOrder + ")", myConnection);
                            myCommand2.ExecuteNonQuery();

                            // As with adapters, only modems without a predefined entry are added
                            // to the predefined list.
                            if (adapterFromPredefinedList == null)
                            {
                                BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(new BCNetworkAdapter()
                                { AdapterName = adapterName, AdapterType = AdapterType, AdapterCategory = AdapterCategory, IsPhysical = isPhysicalAdapter, DeviceID = DeviceID, Order = currentMaximumOrder });

                            }
                        }
                        else
                        {
                            OleDbCommand myCommand2 = new OleDbCommand("update BC_SYSTEM_ADAPTER_LIST set AdapterName='" + EscapeSqlValue(adapterName) + "' where (AdapterName='" + EscapeSqlValue(adapterName) + "' OR  DeviceID='" + EscapeSqlValue(DeviceID) + "') ", myConnection);
                            myCommand2.ExecuteNonQuery();
                        }
                        myReader.Close();
                    }

                }
                // Skipped if an exception is thrown above.
                myManagementObjectSearcher.Dispose();

            }
            catch (Exception exp)
            {
                Logger.LogError("RefreshSystemAdapterInDB: unable to refresh adapters - " + exp.Message);
                throw exp;
            }
            Logger.Log("RefreshSystemAdapterInDB: Refreshed connected adapter list");
        }

        /// <summary>
        /// Empties the adapter table and rebuilds it from WMI on a private connection, so it needs
        /// no instance. makeWirelessPrimaryInput can only turn the wireless-primary rule on, never
        /// off, because it is ORed with the stored setting.
        /// </summary>
        public static void InsertSystemAdaptersInDB(bool makeWirelessPrimaryInput = false)
        {
            OleDbConnection myConnection1 = null;
            try
            {
                initilizeParameters();
                // app setting
                BCSettingsInfo objBCSettingsInfo = BCSettingsInfo.LoadBCSettings();
                // The non-short-circuit | reads the stored setting even when the argument is
                // already true.
                bool makeWirelessPrimary = "1".Equals(objBCSettingsInfo.GetRuleValueByType(BCConstants.MAKE_WIRELESS_ADAPTER_PRIMARY))  | makeWirelessPrimaryInput;

                myConnection1 = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                myConnection1.Open();
                // The delete takes effect before any insert, so if a later step throws, the table
                // is left empty or only partly rebuilt.
                OleDbCommand deleteQuery = new OleDbCommand("DELETE FROM BC_SYSTEM_ADAPTER_LIST", myConnection1);
                deleteQuery.ExecuteNonQuery();
                myConnection1.Close();
                myConnection1.Open();

                string AdapterCategory = "";
                string AdapterType = "";
                bool isPhysicalAdapter = false;
                string adapterName = "";

                // Unlike the refresh, adapters are selected by NetConnectionStatus codes 0, 2, 4,
                // 5 and 7 rather than by a non-null NetConnectionID, so an adapter with any other
                // status is left out of the rebuilt table.
                ManagementObjectSearcher myManagementObjectSearcher =
                          new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionStatus='0' OR NetConnectionStatus='2' OR NetConnectionStatus='7' OR NetConnectionStatus='5' OR NetConnectionStatus='4'");
                ManagementObjectCollection myManagementObjectCollection = myManagementObjectSearcher.Get();
                // The table was just emptied, so this normally returns 0 and the rebuilt rows are
                // numbered from 1.
                int currentMaximumOrder = GetMaxAdapterOrder(myConnection1);

                // Every selected adapter gets a new row; after the delete there is no existing-row
                // lookup or rename step.
                foreach (ManagementObject currentAdapter in myManagementObjectCollection)
                {


                    {
                        adapterName = (string)currentAdapter["Name"];
                        string cpName = (string)currentAdapter["NetConnectionID"];
                        string Manufacturer = (string)currentAdapter["Manufacturer"];
                        string pnp = (string)currentAdapter["PNPDeviceID"];
                        string DeviceID = (string)currentAdapter["DeviceID"];
                        string GUID = (string)currentAdapter["GUID"];


                        // most of services are over-writing classes with there naming scheme to make it more readable to user
                        BCNetworkAdapter adapterFromPredefinedList = BCManagePredefinedAdaptersDBUtil.GetAdapterByName(adapterName);
                        // The predefined entry is checked first, with the same wireless-primary
                        // swap as in the refresh; unlike the refresh, no auto-disable setting is
                        // applied during a rebuild.
                        if (adapterFromPredefinedList != null)
                        {
                            AdapterCategory = adapterFromPredefinedList.AdapterCategory;
                            AdapterType = adapterFromPredefinedList.AdapterType;
                            if (makeWirelessPrimary && ! BCConstants.CATEGORY_WHITELIST.Equals(AdapterCategory))
                            {
                                if (AdapterType.Equals(BCConstants.TYPE_WIRELESS))
                                {
                                    AdapterCategory = BCConstants.CATEGORY_PRIMARY;
                                }
                                else if (AdapterType.Equals(BCConstants.TYPE_WIRED))
                                {
                                    AdapterCategory = BCConstants.CATEGORY_SECONDARY;
                                }
                            }
                            isPhysicalAdapter = adapterFromPredefinedList.IsPhysical;
                        }
                        else {
                            // Uses the same type-to-category mapping as RefreshSystemAdapterInDB,
                            // including the wireless-primary swap for Wired and Wireless.
                            string AdapterTypeNeeded = ManageSystemAdaptersUtils.GetTypeOfAdapter(adapterName, pnp);
                            if (AdapterTypeNeeded != "Default")
                            {
                                if (AdapterTypeNeeded == "Wired")
                                {
                                    if (makeWirelessPrimary)
                                    {
                                                                AdapterCategory = BCConstants.CATEGORY_SECONDARY;
                                    } else
                                    {
                                        AdapterCategory = BCConstants.CATEGORY_PRIMARY;
                                    }
                                    AdapterType = BCConstants.TYPE_WIRED;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "Wireless")
                                {
                                    if (makeWirelessPrimary)
                                    {
                                        AdapterCategory = BCConstants.CATEGORY_PRIMARY;
                                    }
                                    else
                                    {
                                        AdapterCategory = BCConstants.CATEGORY_SECONDARY;
                                    }
                                    AdapterType = BCConstants.TYPE_WIRELESS;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "Mobile")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_THIRD;
                                    AdapterType = BCConstants.TYPE_MOBILE_DATA_CARD;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "Modem")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_DISABLE;
                                    AdapterType = BCConstants.TYPE_MODEM;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "EVirtual")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_WHITELIST;
                                    AdapterType = BCConstants.TYPE_WIRED;
                                    isPhysicalAdapter = false;
                                }
                                else if (AdapterTypeNeeded == "WVirtual")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_WHITELIST;
                                    AdapterType = BCConstants.TYPE_WIRELESS;
                                    isPhysicalAdapter = false;
                                }
                            }

                            // if nothing found like above
                            else
                            {
                                // Unlike the refresh method, only the connection name is checked
                                // for "wireless" here, not the device name.
                                // cpName comes from NetConnectionID, which is not filtered for
                                // null in this query; a null value throws here and aborts the
                                // rebuild.
                                int connectionNameWirelessIndex = cpName.ToLower().IndexOf("wireless");
                                if (connectionNameWirelessIndex > -1 &&  
                                    ! string.IsNullOrEmpty (pnp) &&
                                    (
                                    pnp.IndexOf("ROOT\\") > -1 ||
                                    "Microsoft".Equals(Manufacturer) ))
                                {
                                    AdapterCategory = BCConstants.CATEGORY_DISABLE;
                                    AdapterType = BCConstants.TYPE_WIRELESS;
                                    isPhysicalAdapter = false;
                                }
                                else if (connectionNameWirelessIndex > -1 && ! string.IsNullOrEmpty(pnp) && pnp.IndexOf("ROOT\\") <= -1)
                                {
                                    AdapterCategory = BCConstants.CATEGORY_SECONDARY;
                                    AdapterType = BCConstants.TYPE_WIRELESS;
                                    isPhysicalAdapter = true;
                                }
                                else
                                {
                                    AdapterCategory = BCConstants.CATEGORY_PRIMARY;
                                    AdapterType = BCConstants.TYPE_WIRED;
                                    isPhysicalAdapter = true;
                                }
                            }
                        }

                        currentMaximumOrder++;

                        // isPhysicalAdapter is concatenated as the text True or False that
                        // bool.ToString produces.
                        string insertSQL = "INSERT INTO BC_SYSTEM_ADAPTER_LIST (AdapterName,AdapterType,isPhysical,AdapterCategory,Checked,DeviceID,Ordering)  VALUES('" + EscapeSqlValue(adapterName) + "','" + EscapeSqlValue(AdapterType) + "'," + isPhysicalAdapter + ",'" + EscapeSqlValue(AdapterCategory) + "',False,'" + EscapeSqlValue(DeviceID) + "'," + currentMaximumOrder.ToString() + ")";
                        Logger.Log("InsertSystemAdapter - Adapter: Insert SQL is \n[" + insertSQL + "] and GUID=" + GUID);
                        OleDbCommand myCommand2 = new OleDbCommand(insertSQL, myConnection1);
                        myCommand2.ExecuteNonQuery();



                 
                        // Only adapters classified without a predefined entry are added to that
                        // list, with the order just assigned.
                        if (adapterFromPredefinedList == null)
                        {
                            BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(new BCNetworkAdapter()
                            { AdapterName = adapterName, AdapterType = AdapterType, AdapterCategory = AdapterCategory, IsPhysical = isPhysicalAdapter, DeviceID = DeviceID, Order = currentMaximumOrder });
                        }



                    }
                }
                // now use the WMI
                ManagementObjectSearcher myManagementObjectSearcher1 = new ManagementObjectSearcher("select * from Win32_POTSModem");
                ManagementObjectCollection col = myManagementObjectSearcher1.Get();
                int firstFound = 0;
                // Modems are inserted after all adapters and continue the same order count.
                foreach (ManagementObject modemAdapter in col)
                {
                    if (modemAdapter != null)
                    {
                        string adapterName1 = (string)modemAdapter["Name"];
                        string pnp = (string)modemAdapter["PNPDeviceID"];
                        string DeviceID = (string)modemAdapter["DeviceID"];

                        // most of services are over-writing classes with there naming scheme to make it more readable to user
                        BCNetworkAdapter adapterFromPredefinedList = BCManagePredefinedAdaptersDBUtil.GetAdapterByName(adapterName1);

                        // A predefined modem entry keeps its category exactly; the
                        // wireless-primary swap does not apply to modems.
                        if (adapterFromPredefinedList != null)
                        {
                            AdapterCategory = adapterFromPredefinedList.AdapterCategory;
                            AdapterType = adapterFromPredefinedList.AdapterType;
                            isPhysicalAdapter = adapterFromPredefinedList.IsPhysical;
                        }
                        else
                        {
                            string AdapterTypeNeeded = ManageSystemAdaptersUtils.GetTypeOfAdapter(adapterName1, pnp);
                            if (AdapterTypeNeeded != "Default")
                            {
                                if (AdapterTypeNeeded == "Wired")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_PRIMARY;
                                    AdapterType = BCConstants.TYPE_WIRED;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "Wireless")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_SECONDARY;
                                    AdapterType = BCConstants.TYPE_WIRELESS;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "Mobile")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_THIRD;
                                    AdapterType = BCConstants.TYPE_MOBILE_DATA_CARD;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "Modem")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_DISABLE;
                                    AdapterType = BCConstants.TYPE_MODEM;
                                    isPhysicalAdapter = true;
                                }
                                else if (AdapterTypeNeeded == "EVirtual")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_WHITELIST;
                                    AdapterType = BCConstants.TYPE_WIRED;
                                    isPhysicalAdapter = false;
                                }
                                else if (AdapterTypeNeeded == "WVirtual")
                                {
                                    AdapterCategory = BCConstants.CATEGORY_WHITELIST;
                                    AdapterType = BCConstants.TYPE_WIRELESS;
                                    isPhysicalAdapter = false;
                                }
                            }
                            else
                            {
                                //suggest modem as third by default
                                // take only One
                                if (firstFound == 0)
                                {
                                    AdapterCategory = BCConstants.CATEGORY_THIRD;
                                }
                                else
                                {
                                    AdapterCategory = BCConstants.CATEGORY_DISABLE;
                                }
                                AdapterType = BCConstants.TYPE_MODEM;
                                isPhysicalAdapter = true;
                            }
                            // Here firstFound counts every modem without a predefined entry, not
                            // just fallback ones. Example: a modem whose name contains modem comes
                            // first and is disabled, so a following unknown modem is also disabled
                            // rather than made third.
                            firstFound++;
                        }

                        currentMaximumOrder++;

                        string insertSQL = "INSERT INTO BC_SYSTEM_ADAPTER_LIST (AdapterName,AdapterType,isPhysical,AdapterCategory,Checked,DeviceID,Ordering)  VALUES('" + EscapeSqlValue(adapterName1) + "','" + EscapeSqlValue(AdapterType) + "'," + isPhysicalAdapter + ",'" + EscapeSqlValue(AdapterCategory) + "',False,'" + EscapeSqlValue(DeviceID) + "'," + currentMaximumOrder.ToString() + ")";
                        Logger.Log("InsertSystemAdapter - Modem: Insert SQL is \n[" + insertSQL + "]");
                        // A failed modem insert is logged and skipped so the remaining modems
                        // still load; the predefined list below is updated even when the insert
                        // failed.
                        try
                        {
                            OleDbCommand myCommand2 = new OleDbCommand(insertSQL, myConnection1);
                            myCommand2.ExecuteNonQuery(); 
                        }
                        catch (Exception exp)
                        {
                            Logger.Log("InsertSystemAdapter: Error for above SQL is [" + exp.Message + "]");

                        }

                        if (adapterFromPredefinedList == null)
                        {
                            BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(new BCNetworkAdapter()
                            { AdapterName = adapterName1, AdapterType = AdapterType, AdapterCategory = AdapterCategory, IsPhysical = isPhysicalAdapter, DeviceID = DeviceID, Order = currentMaximumOrder });

                        }
                    }

                }
            }
            catch (System.Exception exp)
            {
                // Any other error is logged with its stack trace and rethrown; finally still
                // closes the private connection.
                Logger.Log("InsertSystemAdapter: Exception is [" + exp.Message  + "] - " + exp.StackTrace);
                throw exp;
            }
            finally
            {
                if ( myConnection1 != null) {
                    myConnection1.Close();
                }
            }
        }


        /// <summary>
        /// Returns one category's rows sorted by Ordering ascending. A query failure is logged and
        /// returns the rows gathered so far, possibly none.
        /// </summary>
        public ArrayList getAdapterListByCategory(string category)
        {
            ArrayList adapters = new ArrayList();

            try
            {
                OleDbCommand myCommand1 = new OleDbCommand("select * from BC_SYSTEM_ADAPTER_LIST where AdapterCategory='" + EscapeSqlValue(category) + "' ORDER BY Ordering ASC", myConnection);

                OleDbDataReader myReader = myCommand1.ExecuteReader();

                while (myReader.Read())
                {

                    {
                        BCNetworkAdapter adapter = new BCNetworkAdapter();
                        try
                        {
                            // Columns are read by position (0 name, 1 type, 5 DeviceID), the same
                            // layout getAdaptersListByType assumes. A DBNull in any of them, or in
                            // Ordering, which Convert.ToInt32 cannot convert, throws inside this
                            // try, so that row is logged and skipped.
                            adapter.AdapterName = myReader.GetString(0);
                            adapter.AdapterType = myReader.GetString(1);
                            adapter.AdapterCategory = category;
                            adapter.DeviceID = myReader.GetString(5);
                            var orderObject = myReader.GetValue(myReader.GetOrdinal("Ordering")); 
                            if (orderObject != null)
                            {
                                adapter.Order = Convert.ToInt32(orderObject);
                            }
                            else
                            {
                                adapter.Order = 0;
                            }
                            adapters.Add(adapter);
                        }catch (Exception exp)
                        {
                            Logger.LogError("Unable to load adapter: (" + adapter + ") and reason is :" + exp.Message);
                         
                        }
                    }
                }
                myReader.Close();

            }
            catch (Exception exp)
            {
                Logger.LogError("GetAdapterListByCategory: unable to load adapter - " + exp.Message);
            }
            return adapters;
        }


        /// <summary>
        /// Reads like getAdapterListByCategory but filters on type, takes the category from column
        /// 3 and has no ORDER BY. There is no per-row catch, so a DBNull name, category, DeviceID
        /// or Ordering throws and the error goes back to the caller.
        /// </summary>
        public ArrayList getAdaptersListByType(string type)
        {
            ArrayList adapters = new ArrayList();

            try
            {
                OleDbCommand myCommand1 = new OleDbCommand("select * from BC_SYSTEM_ADAPTER_LIST where AdapterType='" + EscapeSqlValue(type) + "'", myConnection);

                OleDbDataReader myReader = myCommand1.ExecuteReader();

                while (myReader.Read())
                {

                    {
                        BCNetworkAdapter adapter = new BCNetworkAdapter();
                        adapter.AdapterName = myReader.GetString(0);
                        adapter.AdapterType = type;
                        adapter.AdapterCategory = myReader.GetString(3);
                        adapter.DeviceID = myReader.GetString(5);
                        var orderObject = myReader.GetValue(myReader.GetOrdinal("Ordering"));
                        if (orderObject != null)
                        {
                            adapter.Order = Convert.ToInt32(orderObject);
                        } else
                        {
                            adapter.Order = 0;
                        }
                        adapters.Add(adapter);
                    }
                }

                myReader.Close();
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return adapters;
        }

        /// <summary>
        /// Returns only the names (column 0) of all rows; errors are logged and the names read so
        /// far are returned.
        /// </summary>
        public ArrayList getSystemAdapterList()
        {
            ArrayList adapters = new ArrayList();
            try
            {
                OleDbCommand myCommand1 = new OleDbCommand("select * from BC_SYSTEM_ADAPTER_LIST ", myConnection);

                OleDbDataReader myReader = myCommand1.ExecuteReader();

                while (myReader.Read())
                {

                    {
                        adapters.Add(myReader.GetString(0));
                    }
                }

                myReader.Close();

            }
            catch (Exception exp)
            {
                Logger.LogError("Error: AdapterUtil-: unable to load system adapter list..." + exp.Message);
            }

            return adapters;
        }

        /// <summary>
        /// The path fields are public and can be set to null from outside; if either is null, both
        /// are recomputed from the common application-data folder.
        /// </summary>
        private static void initilizeParameters()
        {

            if (pathOfDB == null || pathOfAppDataFolder == null)
            {
                pathOfAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
                pathOfDB = pathOfAppDataFolder + "/settings.mdb";

            }
        }

        // doubles single quotes so a value can sit inside a quoted SQL literal
        private static string EscapeSqlValue(string value)
        {
            // Example: Lab's Wi-Fi becomes Lab''s Wi-Fi, which the database reads back as Lab's
            // Wi-Fi; null is passed through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Compares the OS version text stored in the app settings with the current one. On the
        /// first run it only stores the version; when the text changes it rebuilds the adapter
        /// table and then saves the new version.
        /// </summary>
        public static void UpdateSystemAdaptersIfWindowsUpdated()
        {
            BCDBUtils objDBUtil = new BCDBUtils();
            String savedWindowsVersion = (String) objDBUtil.GetBCAppSettings()["OS_VERSION"];
            string currentWindowsVersion = BCUtils.getSystemVersionAndBuild();
            if (String.IsNullOrEmpty(savedWindowsVersion))
            {
                Logger.Log("System version not found in database, it's first time execution, inserting OS Version and nothing to do.....");
                objDBUtil.SavePropertyInBCSetting("OS_VERSION", currentWindowsVersion);
                Logger.Log("Updated system version to current one - " + currentWindowsVersion);

            } else
            {
                // Both versions are lower-cased, so only a change of the version text rebuilds.
                if (!savedWindowsVersion.ToLower().Equals ( currentWindowsVersion.ToLower()))
                {
                    Logger.Log("");
                    Logger.Log("********************************************");
                    Logger.Log("System versions are not matching, need to restore adapter settings....");
                    Logger.Log("Old Version - " + savedWindowsVersion);
                    Logger.Log("New Version - " + currentWindowsVersion);
                    // The rebuild runs before the new version is saved, so if it throws, the old
                    // version stays stored and the next call tries the rebuild again.
                    InsertSystemAdaptersInDB();
                    Logger.Log("Done restoring adapters....");
                    objDBUtil.SavePropertyInBCSetting("OS_VERSION", currentWindowsVersion);
                    Logger.Log("Updated system version to current one -" + currentWindowsVersion);
                    Logger.Log("********************************************");
                    Logger.Log("");
                }
                else
                {
                    Logger.Log("System version (" + currentWindowsVersion + ") is same so nothing to do....");
                }
            }
            
        }

}
    }
