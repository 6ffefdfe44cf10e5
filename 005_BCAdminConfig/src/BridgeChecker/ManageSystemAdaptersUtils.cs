/*
 * Keeps a Jet database table of network adapters and modems in step with what Windows reports
 * through WMI, and loads that table into in-memory groups by category. An instance opens one
 * shared OleDb connection in its constructor. initSystemAdapters, RefreshSystemAdapterInDB and the
 * list queries all run on that connection, so the instance must be constructed, or SetupConnection
 * called, before them and disposed after. A new adapter gets its category, type and physical flag
 * from the predefined-adapter lookup first, then from GetTypeOfAdapter's guess, then from name and
 * PNP checks. Each insert takes the next Ordering after the table's current maximum. The static
 * InsertSystemAdaptersInDB rebuilds the whole table on its own connection, and
 * UpdateSystemAdaptersIfWindowsUpdated runs that rebuild when the stored OS version differs from
 * the current one.
 */
using System;
using System.Collections;
using System.Text;
using Microsoft.Win32;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Management;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Data.OleDb;

namespace BridgeChecker
{
    /**
     * Class to mange adapters data in memory
     */

    public class ManageSystemAdaptersUtils : IDisposable
    {

        /// <summary>
        /// Both paths are public static and built once when the type loads. initilizeParameters
        /// rebuilds them only if other code has set either one to null.
        /// </summary>
        public static String pathOfAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
        public static String pathOfDB = pathOfAppDataFolder + "/settings.mdb";

        /// <summary>
        /// Checked is fixed to False for every new row. CreateInsertAdapterCommand fills the six
        /// question marks, in the order of the column list.
        /// </summary>
        private const String INSERT_ADAPTER_SQL = "INSERT INTO BC_SYSTEM_ADAPTER_LIST (AdapterName,AdapterType,isPhysical,AdapterCategory,Checked,DeviceID,Ordering)  VALUES(?,?,?,?,False,?,?)";

        /// <summary>
        /// SetupConnection opens this once and every instance method shares it. The static methods
        /// open and close their own connections instead.
        /// </summary>
        private OleDbConnection myConnection;

    
        /// <summary>
        /// Holds only the first adapter read for each of the primary, secondary and third
        /// categories, keyed by the category string. Later rows of the same category are left out
        /// of this table.
        /// </summary>
        private System.Collections.Hashtable keyAdapters = new System.Collections.Hashtable();
        /// <summary>
        /// Keyed by AdapterName + "_" + DeviceID, so name "Eth A" with device ID "3" gives the key
        /// "Eth A_3". Hashtable.Add throws ArgumentException when two rows give the same key.
        /// </summary>
        private System.Collections.Hashtable primaryAdaptersList = new System.Collections.Hashtable();
        private System.Collections.Hashtable secondaryAdaptersList = new System.Collections.Hashtable();
        /// <summary>
        /// Third-category, whitelist and disabled adapters go into plain lists without keys.
        /// Duplicates are kept, and entries stay in the order the reader returned them.
        /// </summary>
        private System.Collections.ArrayList thirdAdaptersList = new System.Collections.ArrayList();

        private System.Collections.ArrayList whitelistAdaptersList = new System.Collections.ArrayList();

        private System.Collections.ArrayList disableAdapterList = new System.Collections.ArrayList();
    

        /// <summary>
        /// Opens the database during construction, so a failed open comes out of the constructor as
        /// an exception and no instance is returned.
        /// </summary>
        public ManageSystemAdaptersUtils()
        {
            SetupConnection();
        }


        /// <summary>
        /// Calling this while the connection is already open makes OleDbConnection.Open throw
        /// InvalidOperationException. After CleanupConnection has closed the connection, calling
        /// this again reopens the same connection object rather than creating a new one.
        /// </summary>
        public void SetupConnection()
        {
            initilizeParameters();

            if (myConnection == null)
            {
                // The connection object is created only on the first call. Later calls reuse it
                // with the path that was current at that time.
                myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
            }
            myConnection.Open();

        }


        /// <summary>
        /// Only closes the connection through CleanupConnection. Any error while closing is logged,
        /// not thrown, so Dispose itself does not fail because of the database.
        /// </summary>
        public void Dispose()
        {
            CleanupConnection();
            GC.SuppressFinalize(this);
        }

        public void CleanupConnection()
        {

            // Close errors are logged and swallowed, so callers never see a failure from this
            // method.
            try
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("AdapterUtils: unable to close connection..." + e.Message);
            }
        }

        /// <summary>
        /// This and the following properties return the live collections that initSystemAdapters
        /// fills, so any change a caller makes is seen by this instance too.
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
        /// The Hashtable indexer gives null for a missing key. In that case a fresh default
        /// BCNetworkAdapter is returned, so callers never receive null and must check its fields to
        /// tell a real adapter from the placeholder.
        /// </summary>
        public BCNetworkAdapter GetAdapterByCategory(string category)
        {
            if (keyAdapters[category] != null)
            {
                return (BCNetworkAdapter)keyAdapters[category];
            }
            return new BCNetworkAdapter();
        }


        /*
         * Method basically called durign application launch
         * Need to load into memeory list of adapter from database
         * 
         */

        public void initSystemAdapters()
        {
            // Reads every row of BC_SYSTEM_ADAPTER_LIST on the shared connection and sorts each
            // row into the in-memory collections by its AdapterCategory. The collections are not
            // cleared first. A second call on the same instance therefore repeats the list entries
            // and throws at the first primary or secondary key that is already present.
            Logger.Log("initSystemAdapters: Loading connected adapter list from app database");
          
                ArrayList adapterBuffer = new ArrayList();
            OleDbDataReader reader = null;
            try
            {

                String sqlQuery = "SELECT * FROM BC_SYSTEM_ADAPTER_LIST ";

                OleDbCommand myCommand = new OleDbCommand(sqlQuery, myConnection);

                reader = myCommand.ExecuteReader();
                while (reader.Read())
                {
                    BCNetworkAdapter systemAdapter = new BCNetworkAdapter();
                    // Looks up columns by name with GetOrdinal, so this method does not depend on
                    // the table's column order, unlike the list queries further down.
                    int pos = reader.GetOrdinal("AdapterCategory");
                    systemAdapter.AdapterCategory = reader.GetValue(pos).ToString();

                    pos = reader.GetOrdinal("AdapterName");
                    String tempAdpaterName = reader.GetValue(pos).ToString();
                  
                    systemAdapter.AdapterName = tempAdpaterName;

                    pos = reader.GetOrdinal("AdapterType");
                    systemAdapter.AdapterType = reader.GetValue(pos).ToString();

                    pos = reader.GetOrdinal("isPhysical");
                    // Turns the stored flag into text and parses it with Convert.ToBoolean. That
                    // call accepts "True" or "False" in any case and throws FormatException for
                    // any other text, including the empty text that a null field gives.
                    systemAdapter.IsPhysical = Convert.ToBoolean(reader.GetValue(pos).ToString());

                    pos = reader.GetOrdinal("DeviceID");
                    systemAdapter.DeviceID = reader.GetValue(pos).ToString();

                    
                    // Only the first row of each of these three categories becomes the key
                    // adapter. If two primary rows are read as A then B, keyAdapters keeps A,
                    // while both A and B go into primaryAdaptersList below.
                    if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_PRIMARY || 
                        systemAdapter.AdapterCategory == BCConstants.CATEGORY_SECONDARY ||
                        systemAdapter.AdapterCategory == BCConstants.CATEGORY_THIRD )
                    {
                        if (!keyAdapters.Contains(systemAdapter.AdapterCategory))
                        {
                            keyAdapters.Add(systemAdapter.AdapterCategory, systemAdapter);
                        }
                    }

                    // Each row lands in at most one collection. A category that matches none of
                    // the five constants is read but stored nowhere.
                    if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_PRIMARY)
                    {
                        primaryAdaptersList.Add(systemAdapter.AdapterName + "_" + systemAdapter.DeviceID, systemAdapter);
                    }
                    else if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_SECONDARY)
                    {
                        secondaryAdaptersList.Add(systemAdapter.AdapterName + "_" + systemAdapter.DeviceID, systemAdapter);
                    }
                    else if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_THIRD)
                    {
                        thirdAdaptersList.Add( systemAdapter);
                    }
                    else if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_WHITELIST)
                    {
                        whitelistAdaptersList.Add( systemAdapter);
                    }
                    else if (systemAdapter.AdapterCategory == BCConstants.CATEGORY_DISABLE)
                    {
                        disableAdapterList.Add( systemAdapter);
                    }

                    
                }//end of outer while()

            }
            finally
            {
                // The reader is closed so the shared connection can run later commands.
                if (reader != null)
                {
                    reader.Close();
                }
                // Because this sits in the finally block, the line is also logged when reading
                // failed and the exception is passing to the caller.
                Logger.Log("initSystemAdapters: Loaded connected adapter list");
            }
        }

        /// <summary>
        /// Guesses a coarse kind for an adapter: Wired, Wireless, Mobile, Modem, EVirtual, WVirtual
        /// or Default. It first looks for a live network interface whose Description equals the
        /// name, ignoring case, and takes the text of its NetworkInterfaceType. Keywords in the
        /// name then refine that kind. The insert paths map each result to a category and type.
        /// </summary>
        public static string GetTypeOfAdapter(String AdapterName, String pnp)
        {
            string strType = "";
            
            IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            // Stops at the first interface whose description matches. If none matches, strType
            // stays empty and only the name keywords decide.
            foreach (NetworkInterface adapter in nics)
            {
                IPInterfaceProperties properties = adapter.GetIPProperties();
                string description = adapter.Description;
                string name = adapter.Name;   
                System.Net.NetworkInformation.PhysicalAddress pysically = adapter.GetPhysicalAddress();
                byte[] addressbytes = pysically.GetAddressBytes();
                StringBuilder sb = new StringBuilder();


                String nicType = adapter.NetworkInterfaceType.ToString();

                // Compares against the interface Description, not its connection name, so the WMI
                // adapter name has to equal the description text.
                if (description.ToLower() == AdapterName.ToLower())
                {
                    strType = nicType;
                    break;
                }

            }

            // A PNP device ID that contains "root" in any case marks the adapter as
            // software-created. The method then appends "virtual" to its local copy of the name so
            // that the keyword checks below treat it as virtual. For example, "Tap Adapter" with
            // PNP "ROOT\NET\0000" becomes "Tap Adaptervirtual".
            if (!String.IsNullOrEmpty(pnp) && pnp.IndexOf("root", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                AdapterName += "virtual";
            }



            // Type texts such as "Ethernet" or "GigabitEthernet" contain "thernet" after index 0
            // and enter this branch. The name then picks Mobile, Modem or EVirtual, checked in
            // that order, and anything else is Wired.
            if (strType.ToLower().IndexOf("thernet") > 0)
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

                // For example, "PCIe GbE Controller" on an Ethernet interface with a non-root PNP
                // ID matches none of the keywords and returns Wired.
                return "Wired";
            }
            else if (strType.IndexOf("ireless") > 0)
            {
                // This is the branch for type text containing "ireless"; Wireless80211 has it at
                // index 1, so the case-sensitive search still matches. Virtual or VPN names,
                // including those marked by a root PNP ID above, return WVirtual. Every other name
                // returns Wireless.
                if (AdapterName.ToLower().IndexOf("virtual") >= 0 || AdapterName.ToLower().IndexOf("vpn") >= 0)
                {
                    return "WVirtual";
                }

                return "Wireless";
            }
            else if (strType == "")
            {
                // No interface description matched, so only the name decides. Virtual or VPN wins
                // over mobile, then modem, then wireless, then "thernet", which also matches names
                // containing "Ethernet".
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

                // Default sends the callers to their own name and PNP checks, which choose the
                // category when the guess gives nothing.
                return "Default";
            }
            else
            {
                // Any other interface type text, such as "Ppp" or "Tunnel", uses the same
                // name-only order as the empty case above.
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
        }

        /// <summary>
        /// Returns the highest Ordering in the adapter table. If the orders are 1, 2 and 5, it
        /// returns 5, and the caller gives the next inserted adapter 6. It returns 0 when the table
        /// is empty, when the maximum is null, or when the query fails.
        /// </summary>
        private static int GetMaxAdapterOrder(OleDbConnection myConnection)
        {
            int ordering = 0;
            OleDbDataReader reader = null;
            try
            {
                OleDbCommand cmd = new OleDbCommand("select max(Ordering) as cn from BC_SYSTEM_ADAPTER_LIST", myConnection);

                reader = cmd.ExecuteReader();


                if (reader.Read())
                {
                    Object obj = reader.GetValue(0);
                    // On an empty table MAX still returns one row, holding DBNull, so this check,
                    // not Read, is what handles the empty case.
                    if (!(obj is DBNull))
                    {
                        if (obj != null)
                        {
                            ordering = Convert.ToInt32(obj);
                        }
                        Logger.Log("GetMaxAdapterOrder: previous maximum order is: ..." + ordering);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is logged and 0 is returned, so callers then number new rows from 1
                // even if rows with those orders already exist.
                Logger.LogError("GetMaxAdapterOrder: unable to fetch maximum adapter order from database. - " + e.Message);
                Logger.LogError(e.ToString());
            }
            finally
            {
                // Closed whether or not the read succeeded. The connection belongs to the caller
                // and stays open for the inserts that follow.
                if (reader != null)
                {
                    reader.Close();

                }
            }


            return ordering;

        }

        /// <summary>
        /// Builds the insert for one adapter on the given connection without running it, storing
        /// null strings as empty text. OleDb binds question-mark parameters by position and ignores
        /// their names, so these lines must stay in the column order of INSERT_ADAPTER_SQL;
        /// reordering them would write values into the wrong columns.
        /// </summary>
        private static OleDbCommand CreateInsertAdapterCommand(OleDbConnection connection, String adapterName, String type, bool isPhysical, String category, String deviceID, int order)
        {
            OleDbCommand cmd = new OleDbCommand(INSERT_ADAPTER_SQL, connection);
            cmd.Parameters.AddWithValue("@AdapterName", adapterName ?? "");
            cmd.Parameters.AddWithValue("@AdapterType", type ?? "");
            cmd.Parameters.AddWithValue("@isPhysical", isPhysical);
            cmd.Parameters.AddWithValue("@AdapterCategory", category ?? "");
            cmd.Parameters.AddWithValue("@DeviceID", deviceID ?? "");
            cmd.Parameters.AddWithValue("@Ordering", order);
            return cmd;
        }

        /// <summary>
        /// Sets Ordering on every row whose name or device ID matches, so one call can change
        /// several rows. With name "A" and device ID "7", both a row named "A" and a row with
        /// device ID "7" are updated. It opens and closes its own connection, so it needs no
        /// instance. Errors are only logged, and the caller gets no sign of a failed update.
        /// </summary>
        public static void UpdatedAdapterOrderInDBForAdapter(String name, String deviceID, int newORder)
        {
            OleDbConnection myConnection = null;
            try
            {
                myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                myConnection.Open();

                // The parameters below are added in placeholder order: new order, then name, then
                // device ID.
                OleDbCommand cmd = new OleDbCommand("update BC_SYSTEM_ADAPTER_LIST set Ordering=? where (AdapterName=? OR  DeviceID=?)", myConnection);
                cmd.Parameters.AddWithValue("@Ordering", newORder);
                cmd.Parameters.AddWithValue("@AdapterName", name ?? "");
                cmd.Parameters.AddWithValue("@DeviceID", deviceID ?? "");

                cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Logger.LogError("UpdatedAdapterOrderInDBForAdapter: unable to update order in database. - " + e.Message);
                Logger.LogError(e.ToString());
            }
            finally
            {
                // Close and Dispose run on success and on failure alike, so each call leaves no
                // connection open.
                if (myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();

                }
            }

        }

        /*
         * Adds newly discovered adapters and modems to the database
         * and refreshes the ones already known
         */
        public void RefreshSystemAdapterInDB(bool forceFulRefresh)
        {
            // Brings the table in line with the adapters WMI reports, using the shared connection.
            // Each adapter with a connection name is looked up by name or device ID. An unknown
            // adapter is classified, inserted with the next order and written to the predefined
            // list. A known adapter gets its stored name set to the current one. Modems from
            // Win32_POTSModem are then handled the same way, but are looked up by name only.
            Logger.Log("RefreshSystemAdapterInDB: Refreshings connected adapter list");
            try
            {

                // These values carry over between loop passes. Every classification branch below
                // sets all three before the insert, so a new row never takes values from the
                // previous adapter.
                String choosenCategory = "";
                String type = "";
                String AdapterName = "";
                bool isPhysical = false;

              

                    String query = "SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionStatus='0' OR NetConnectionStatus='2' OR NetConnectionStatus='7' OR NetConnectionStatus='5' OR NetConnectionStatus='4'";

                    // The query that actually runs lists every adapter that has a connection name,
                    // whatever its connection status.
                    query = "SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionID IS NOT NULL";



                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

                    // The auto-disable setting is read once per refresh, and only the exact text
                    // "1" turns it on.
                    string newAdapterDiableSetting = BCSettingsInfo.LoadBCSettings().GetRuleValueByType(BCConstants.AUTO_DISABLE_NEW_ADAPTER);
                    

                    // The maximum is read once before both loops and then raised by one for each
                    // inserted adapter or modem, so one refresh gives its new rows consecutive
                    // orders. With a maximum of 4 and two new adapters, they get 5 and 6. Rows
                    // that already exist keep their orders.
                    int maxOrder = GetMaxAdapterOrder(myConnection);

                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        AdapterName = (String)queryObj["Name"];             //name
                        // The query's IS NOT NULL filter is what allows the Default branch below
                        // to call ToLower on this connection name without a null check.
                        String name1 = (String)queryObj["NetConnectionID"];

                        String manufacturer = (string)queryObj["Manufacturer"];
                    

                        String pnp = (String)queryObj["PNPDeviceID"];       //pnpdeviceid

                        String deviceid = (String)queryObj["DeviceID"];     //deviceid
                        String GUID = (String)queryObj["GUID"];
                        String AdapterType = (String)queryObj["AdapterType"];
                        String caption = (string)queryObj["Caption"];


                        // A row counts as known when either its name or its device ID matches, so
                        // an adapter that was renamed but keeps its device ID is still found.
                        OleDbCommand cmd = new OleDbCommand("select * from BC_SYSTEM_ADAPTER_LIST where AdapterName=? OR DeviceID=?", myConnection);
                        cmd.Parameters.AddWithValue("@AdapterName", AdapterName ?? "");
                        cmd.Parameters.AddWithValue("@DeviceID", deviceid ?? "");

                        Logger.Log("Got adapter as: name=" + AdapterName + " cpanel name=" + AdapterName + " isPhysical=" + isPhysical + " Chosen Category=" + choosenCategory + "  DeviceID=" + deviceid + " GUID=" + GUID + " caption=" + caption + " AdpTypeFromAPI=" + AdapterType);


                        // Only HasRows is used from this reader. The values in the matching rows
                        // are never read.
                        OleDbDataReader reader = cmd.ExecuteReader();




                        if (!reader.HasRows)
                        {

                            // The guess is computed for every new adapter but is only used when
                            // the predefined lookup below returns null.
                            String predictValue = GetTypeOfAdapter(AdapterName, pnp);

                            Logger.Log("It's newly discovered adapter and determined type is : " + predictValue);
                            //It seems user is using new adapter....this is because name is not coming inside predefined adapter list or system adapter list.
                            //Now we need to predefined type and category of this adapter

                            BCNetworkAdapter predifinedData = BCManagePredefinedAdaptersDBUtil.GetAdapterByName(AdapterName);

                            bool isAdapterAvaialbeInPredefindedList = false;

                            // Predefined data takes precedence over the guess and also exempts the
                            // adapter from the auto-disable step further down.
                            if (predifinedData != null)
                            {
                                 choosenCategory = predifinedData.AdapterCategory;
                                 type = predifinedData.AdapterType;
                                 isPhysical = predifinedData.IsPhysical;

                                isAdapterAvaialbeInPredefindedList = true;

                            }
                            else//This adapter is nowhere in our predefined list
                            {

                                // The guess maps as follows. Wired becomes primary wired and
                                // Wireless becomes secondary wireless. Mobile becomes a
                                // third-category mobile data card, and Modem becomes a disabled
                                // modem. EVirtual and WVirtual become whitelisted, non-physical
                                // wired or wireless adapters.
                                if (predictValue != "Default")
                                {
                                    if(predictValue == "Wired")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_PRIMARY;
                                        type = BCConstants.TYPE_WIRED;
                                        isPhysical = true;
                                    }
                                    else if(predictValue == "Wireless")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_SECONDARY;
                                        type = BCConstants.TYPE_WIRELESS;
                                        isPhysical = true;
                                    }
                                    else if(predictValue == "Mobile")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_THIRD;
                                        type = BCConstants.TYPE_MOBILE_DATA_CARD;
                                        isPhysical = true;
                                    }
                                    else if(predictValue == "Modem")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_DISABLE;
                                        type = BCConstants.TYPE_MODEM;
                                        isPhysical = true;
                                    }
                                    else if(predictValue == "EVirtual")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_WHITELIST;
                                        type = BCConstants.TYPE_WIRED;
                                        isPhysical = false;
                                    }
                                    else if(predictValue == "WVirtual")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_WHITELIST;
                                        type = BCConstants.TYPE_WIRELESS;
                                        isPhysical = false;
                                    }
                                    
                                }
                                else
                                {
                                   //Main code here of detemin type and  category of new adpater
                                   int pos = -1;
                                    int pos1 = -1;

                                    // Searches both the connection name and the adapter name for
                                    // "wireless", so a match in either one is enough.
                                    pos1 = name1.ToLower().IndexOf("wireless");

                                    pos = AdapterName.ToLower().IndexOf("wireless");



                                    // any adapter -coming from pnp deviceid and having "root" comming in between those text need to consider as virtual network then
                                    //so disable it form computer itself.
                                    if ((pos > -1 || pos1 > -1) && !string.IsNullOrEmpty(pnp) && (pnp.IndexOf(@"ROOT\") > -1 || "Microsoft".Equals(manufacturer)))
                                    {
                                        // Reached when a wireless name comes with a PNP ID
                                        // containing upper-case "ROOT\" or a manufacturer exactly
                                        // equal to "Microsoft". The adapter is then stored as
                                        // disabled, non-physical wireless.
                                        choosenCategory = BCConstants.CATEGORY_DISABLE;
                                        type = BCConstants.TYPE_WIRELESS;
                                        isPhysical = false;
                                    }
                                    else if (pos1 > -1 || pos > -1)
                                    {

                                        // A wireless name with a non-empty PNP ID that lacks
                                        // "ROOT\" becomes a physical secondary wireless adapter.
                                        // An empty or missing PNP ID sends it to the primary wired
                                        // branch instead.
                                        if (!string.IsNullOrEmpty(pnp) && pnp.IndexOf(@"ROOT\") <= -1)
                                        {
                                            choosenCategory = BCConstants.CATEGORY_SECONDARY;
                                          
                                            type = BCConstants.TYPE_WIRELESS;
                                            isPhysical = true;
                                        }
                                        else
                                        {

                                            choosenCategory = BCConstants.CATEGORY_PRIMARY;
                                            type = BCConstants.TYPE_WIRED;
                                            isPhysical = true;
                                        }
                                    }
                                    else
                                    {
                                        // Names without "wireless" fall back to a physical primary
                                        // wired adapter.
                                        choosenCategory = BCConstants.CATEGORY_PRIMARY;
                                        type = BCConstants.TYPE_WIRED;
                                        isPhysical = true;
                                    }
                                }

                            }//end of else for checking all predifined adapter list

                            // incremented by 1 to get the maxordeing +1
                            maxOrder = maxOrder + 1;

                            //Auto-disable of newly detected adapters
                            if (newAdapterDiableSetting.Equals("1") && isAdapterAvaialbeInPredefindedList == false)
                            {
                                // With auto-disable on and no predefined entry, only the category
                                // is forced to disabled. The type and physical flag chosen above
                                // are kept in the row.
                                choosenCategory = BCConstants.CATEGORY_DISABLE;
                                Logger.Log("User has choose to automatically disable any newly discovered adapter so above new adapter will have 'Disabled' category....");
                               
                                    OleDbCommand cmd2 = CreateInsertAdapterCommand(myConnection, AdapterName, type, isPhysical, choosenCategory, deviceid, maxOrder);
                                    cmd2.ExecuteNonQuery();
                            }
                            else
                            {

                                Logger.Log("Either auto disable new adapter is not checked (" + newAdapterDiableSetting + ") or adapter was already present in predefiend or system adapter list ");

                                // Runs the same insert as the auto-disable branch. The two
                                // branches differ only in the category and the log line.
                                OleDbCommand cmd2 = CreateInsertAdapterCommand(myConnection, AdapterName, type, isPhysical, choosenCategory, deviceid, maxOrder);
                                cmd2.ExecuteNonQuery();
                            }

                            // Adapters classified in this method are written to the predefined
                            // list with their final category, including a forced disabled one.
                            // Adapters that came from the predefined list are not written back.
                            if (!isAdapterAvaialbeInPredefindedList)
                            {
                                BCNetworkAdapter adpter = new BCNetworkAdapter();
                                adpter.AdapterName = AdapterName;
                                adpter.AdapterType = type;
                                adpter.AdapterCategory = choosenCategory;
                                adpter.IsPhysical = isPhysical;
                                adpter.DeviceID = deviceid;
                                adpter.Order = maxOrder;

                                BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(adpter);
                            }

                        }
                        else
                        {

                            // For a known adapter only the name column changes: rows matched by
                            // device ID take the current WMI name. A row "Old Name" with device ID
                            // "7" becomes "New Name" when WMI reports that name for device "7". A
                            // row matched by name is set to the same value. Category, type and
                            // order stay unchanged.
                            String updateSQl = "update BC_SYSTEM_ADAPTER_LIST set AdapterName=? where (AdapterName=? OR  DeviceID=?) ";
                            OleDbCommand cmd1 = new OleDbCommand(updateSQl, myConnection);
                            // The first two values are both the current WMI name, because the new
                            // name and the name to match on are the same value here.
                            cmd1.Parameters.AddWithValue("@NewAdapterName", AdapterName ?? "");
                            cmd1.Parameters.AddWithValue("@AdapterName", AdapterName ?? "");
                            cmd1.Parameters.AddWithValue("@DeviceID", deviceid ?? "");
                            cmd1.ExecuteNonQuery();

                            Logger.Log("Updated adapter in database with query as (" + updateSQl + ")");

                        }

                        // Closes the lookup reader for this adapter before the loop moves to the
                        // next adapter.
                        reader.Close();

                   
                }//end of while for windows 32 loop


                // Modems are listed from Win32_POTSModem. They are found in the table by name
                // only, while the rename below matches by name or by device ID.
                query = "select * from Win32_POTSModem ";



                // The first searcher is disposed before the variable is reused for the modem
                // query.
                searcher.Dispose();

                searcher = new ManagementObjectSearcher(query);

                // Counts modems that reached the Default guess. Only the first of them gets the
                // third category, and later ones are disabled. Two unknown Default-guessed modems
                // become third and then disabled. A modem guessed as Modem becomes disabled and
                // does not raise the count.
                int mobileAdapterCount = 0;

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj != null)
                    {
                        AdapterName = (String)queryObj["Name"];             //name                     

                        String pnp = (String)queryObj["PNPDeviceID"];       //pnpdeviceid

                        String deviceid = (String)queryObj["DeviceID"];     //deviceid




                        OleDbCommand cmd = new OleDbCommand("select * from BC_SYSTEM_ADAPTER_LIST where AdapterName=?", myConnection);
                        cmd.Parameters.AddWithValue("@AdapterName", AdapterName ?? "");

                        OleDbDataReader reader = cmd.ExecuteReader();

                        Logger.Log("Got modem as name=" + AdapterName + " isPhysical=" + isPhysical + " Choosen Category=" + choosenCategory);
                        if (!reader.HasRows)
                        {
                            String type1 = GetTypeOfAdapter(AdapterName, pnp);



                                // Modems follow the same precedence as adapters: predefined data
                                // first, then the guess. The auto-disable setting is not applied
                                // to modems.
                                BCNetworkAdapter predifinedData = BCManagePredefinedAdaptersDBUtil.GetAdapterByName(AdapterName);

                                if (predifinedData != null)
                                {
                                    choosenCategory = predifinedData.AdapterCategory;
                                    type = predifinedData.AdapterType;
                                    isPhysical = predifinedData.IsPhysical;
                                }
                                else
                                {


                                    if (type1 != "Default")
                                    {
                                        if(type1 == "Wired")
                                        {
                                            choosenCategory = BCConstants.CATEGORY_PRIMARY;
                                            type = BCConstants.TYPE_WIRED;
                                            isPhysical = true;
                                        }
                                        else if(type1 == "Wireless")
                                        {
                                            choosenCategory = BCConstants.CATEGORY_SECONDARY;
                                            type = BCConstants.TYPE_WIRELESS;
                                            isPhysical = true;
                                        }
                                        else if(type1 == "Mobile")
                                        {
                                            choosenCategory = BCConstants.CATEGORY_THIRD;
                                            type = BCConstants.TYPE_MOBILE_DATA_CARD;
                                            isPhysical = true;
                                        }
                                        else if(type1 == "Modem")
                                        {
                                            choosenCategory = BCConstants.CATEGORY_DISABLE;
                                            type = BCConstants.TYPE_MODEM;
                                            isPhysical = true;
                                        }
                                        else if(type1 == "EVirtual")
                                        {
                                            choosenCategory = BCConstants.CATEGORY_WHITELIST;
                                            type = BCConstants.TYPE_WIRED;
                                            isPhysical = false;
                                        }
                                        else if(type1 == "WVirtual")
                                        {
                                            choosenCategory = BCConstants.CATEGORY_WHITELIST;
                                            type = BCConstants.TYPE_WIRELESS;
                                            isPhysical = false;
                                        }
                                        
                                    }
                                    else
                                    {


                                        if (mobileAdapterCount == 0)
                                        {
                                            choosenCategory = BCConstants.CATEGORY_THIRD;
                                        }
                                        else
                                        {
                                            choosenCategory = BCConstants.CATEGORY_DISABLE;
                                        }
                                        mobileAdapterCount++;

                                        type = BCConstants.TYPE_MODEM;
                                        isPhysical = true;
                                    }
                                }

                            // Modems continue the same order sequence as the adapters inserted in
                            // the loop above.
                            maxOrder = maxOrder + 1;



                            OleDbCommand cmd2 = CreateInsertAdapterCommand(myConnection, AdapterName, type, isPhysical, choosenCategory, deviceid, maxOrder);

                            cmd2.ExecuteNonQuery();

                            // Only modems that were not in the predefined list are written there,
                            // with the order just assigned.
                            if (predifinedData == null)
                            {
                                BCNetworkAdapter adpter = new BCNetworkAdapter();
                                adpter.AdapterName = AdapterName;
                                adpter.AdapterType = type;
                                adpter.AdapterCategory = choosenCategory;
                                adpter.IsPhysical = isPhysical;
                                adpter.DeviceID = deviceid;
                                adpter.Order = maxOrder;

                                BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(adpter);
                            }

                        }
                        else
                        {

                            String updateSQl = "update BC_SYSTEM_ADAPTER_LIST set AdapterName=? where (AdapterName=? OR  DeviceID=?) ";
                            OleDbCommand cmd1 = new OleDbCommand(updateSQl, myConnection);
                            cmd1.Parameters.AddWithValue("@NewAdapterName", AdapterName ?? "");
                            cmd1.Parameters.AddWithValue("@AdapterName", AdapterName ?? "");
                            cmd1.Parameters.AddWithValue("@DeviceID", deviceid ?? "");
                            cmd1.ExecuteNonQuery();

                        }

                        reader.Close();
                    }
                }

                searcher.Dispose();
            }
            catch (Exception e)
            {
                // Every failure is logged and thrown again to the caller. The completion log line
                // below is then skipped.
                Logger.LogError("RefreshSystemAdapterInDB: unable to refresh adapaters - " + e.Message);
                throw e;

            }

            Logger.Log("RefreshSystemAdapterInDB: Refreshed connected adapter list");

        }


        /// <summary>
        /// Rebuilds the adapter table from scratch on its own connection. It deletes every row,
        /// then inserts each adapter with one of the listed NetConnectionStatus values, followed by
        /// each modem. Numbering starts at 1 because the emptied table makes GetMaxAdapterOrder
        /// return 0. Classification uses the predefined list first and the guess second, with no
        /// auto-disable step. There is no transaction, so an exception after the delete leaves only
        /// the rows inserted up to that point.
        /// </summary>
        public static void InsertSystemAdaptersInDB()
        {
            OleDbConnection myConnection = null;
        
            try
            {
                // Restores the static paths if they were set to null, because this static method
                // can run without any instance having been built.
                initilizeParameters();

                myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                myConnection.Open();

                OleDbCommand cmd1 = new OleDbCommand("DELETE FROM BC_SYSTEM_ADAPTER_LIST", myConnection);
                
                cmd1.ExecuteNonQuery();

                // The delete has already taken effect, and all inserts below run on the reopened
                // connection.
                myConnection.Close();
                myConnection.Open();


                String choosenCategory = "";
                String type = "";
                String AdapterName = "";
                bool isPhysical = false;

                // This query filters on connection status instead of on NetConnectionID, unlike
                // the refresh query, so adapters in other states are missing from the rebuilt
                // table.
                String query = "SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionStatus='0' OR NetConnectionStatus='2' OR NetConnectionStatus='7' OR NetConnectionStatus='5' OR NetConnectionStatus='4'";

                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

                ManagementObjectCollection fb = searcher.Get();

                // Returns 0 on the emptied table, so the first inserted adapter gets order 1, the
                // next gets 2, and so on.
                int maxOrder = GetMaxAdapterOrder(myConnection);


                foreach (ManagementObject queryObj in fb)
                {
                               
                    AdapterName = (String)queryObj["Name"];             //name
                    String name1 = (String)queryObj["NetConnectionID"];

                    String manufacturer = (string)queryObj["Manufacturer"] ;   

                    String pnp = (String)queryObj["PNPDeviceID"];       //pnpdeviceid

                    String deviceid = (String)queryObj["DeviceID"];     //deviceid

                    String GUID = (String)queryObj["GUID"];             //GUID


                    // Looks up the predefined list first. GetTypeOfAdapter is called only when
                    // that lookup returns null.
                    BCNetworkAdapter adapterData = BCManagePredefinedAdaptersDBUtil.GetAdapterByName(AdapterName);

                    if (adapterData != null)
                    {
                        choosenCategory = adapterData.AdapterCategory;
                        type = adapterData.AdapterType;
                        isPhysical = adapterData.IsPhysical;
                    }
                    else
                    {

                        String predictValue = GetTypeOfAdapter(AdapterName, pnp);

                        // Maps each guess to the same category, type and physical flag as
                        // RefreshSystemAdapterInDB does.
                        if (predictValue != "Default")
                        {
                            if(predictValue == "Wired")
                            {
                                choosenCategory = BCConstants.CATEGORY_PRIMARY;
                                type = BCConstants.TYPE_WIRED;
                                isPhysical = true;
                            }
                            else if(predictValue == "Wireless")
                            {
                                choosenCategory = BCConstants.CATEGORY_SECONDARY;
                                type = BCConstants.TYPE_WIRELESS;
                                isPhysical = true;
                            }
                            else if(predictValue == "Mobile")
                            {
                                choosenCategory = BCConstants.CATEGORY_THIRD;
                                type = BCConstants.TYPE_MOBILE_DATA_CARD;
                                isPhysical = true;
                            }
                            else if(predictValue == "Modem")
                            {
                                choosenCategory = BCConstants.CATEGORY_DISABLE;
                                type = BCConstants.TYPE_MODEM;
                                isPhysical = true;
                            }
                            else if(predictValue == "EVirtual")
                            {
                                choosenCategory = BCConstants.CATEGORY_WHITELIST;
                                type = BCConstants.TYPE_WIRED;
                                isPhysical = false;
                            }
                            else if(predictValue == "WVirtual")
                            {
                                choosenCategory = BCConstants.CATEGORY_WHITELIST;
                                type = BCConstants.TYPE_WIRELESS;
                                isPhysical = false;
                            }
                            
                        }
                        else
                        {
                            int pos = -1;
                           
                            // Only the connection name is searched for "wireless" here. The
                            // adapter name is not searched, unlike in the refresh path.
                            pos = name1.ToLower().IndexOf("wireless");

                            // any adapter -coming from pnp deviceid and having "root" comming in between those text need to consider as virtual network then
                            //so disable it form computer itself.
                            if (pos > -1 && !string.IsNullOrEmpty(pnp) && (pnp.IndexOf(@"ROOT\") > -1 || "Microsoft".Equals(manufacturer)))
                            {
                                // A wireless name together with an upper-case "ROOT\" PNP ID or
                                // the manufacturer "Microsoft" is stored as disabled, non-physical
                                // wireless.
                                choosenCategory = BCConstants.CATEGORY_DISABLE;
                                type = BCConstants.TYPE_WIRELESS;
                                isPhysical = false;
                            }
                            else if (pos > -1 && !string.IsNullOrEmpty(pnp) && pnp.IndexOf(@"ROOT\") <= -1)
                            {
                                // A wireless name with a non-empty PNP ID that lacks "ROOT\"
                                // becomes physical secondary wireless.
                                choosenCategory = BCConstants.CATEGORY_SECONDARY;
                                type = BCConstants.TYPE_WIRELESS;
                                isPhysical = true;
                            }
                            else
                            {
                                // Every other case, including a wireless name with an empty PNP
                                // ID, is stored as physical primary wired.
                                choosenCategory = BCConstants.CATEGORY_PRIMARY;
                                type = BCConstants.TYPE_WIRED;
                                isPhysical = true;
                            }
                        }
                    }//else 


                   

                    maxOrder = maxOrder + 1;

                    String sqlQuery = INSERT_ADAPTER_SQL;

                    // Logs only the statement text and the GUID. The values are bound later by
                    // CreateInsertAdapterCommand.
                    Logger.Log("InsertSystemAdapter - Adapter: Insert SQL is \n[" + sqlQuery + "] and GUID=" + GUID);

                    OleDbCommand cmd = CreateInsertAdapterCommand(myConnection, AdapterName, type, isPhysical, choosenCategory, deviceid, maxOrder);
                    

                    // A failed adapter insert is not caught here, so it ends the whole rebuild
                    // through the outer catch.
                    cmd.ExecuteNonQuery();

                    if (adapterData == null)
                    {
                        BCNetworkAdapter adpter = new BCNetworkAdapter();
                        adpter.AdapterName = AdapterName;
                        adpter.AdapterType = type;
                        adpter.AdapterCategory = choosenCategory;
                        adpter.IsPhysical = isPhysical;
                        adpter.DeviceID = deviceid;
                        adpter.Order = maxOrder;

                        BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(adpter);
                    }
                }//foreach


                

                //For the modem
                query = "select * from Win32_POTSModem";

                searcher = new ManagementObjectSearcher(query);

                fb = searcher.Get();

                // Counts every modem missing from the predefined list, whatever its guess, so a
                // Default-guessed modem becomes third only if it is the first such modem. If the
                // first unknown modem is guessed Modem and the second Default, the count is 1 when
                // the second arrives, and it is disabled. The refresh path counts only Default
                // guesses.
                int modemAdapterCount = 0;

                foreach (ManagementObject queryObj in fb)
                {
                    if (queryObj != null)
                    {
                        AdapterName = (String)queryObj["Name"];             //name                  

                        String pnp = (String)queryObj["PNPDeviceID"];       //pnpdeviceid

                        String deviceid = (String)queryObj["DeviceID"];     //deviceid


                            BCNetworkAdapter predifinedData = BCManagePredefinedAdaptersDBUtil.GetAdapterByName(AdapterName);

                            if (predifinedData != null)
                            {
                                choosenCategory = predifinedData.AdapterCategory;
                                type = predifinedData.AdapterType;
                                isPhysical = predifinedData.IsPhysical;
                            }
                            else
                            {

                                String predict = GetTypeOfAdapter(AdapterName, pnp);

                                if (predict != "Default")
                                {
                                    if(predict == "Wired")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_PRIMARY;
                                        type = BCConstants.TYPE_WIRED;
                                        isPhysical = true;
                                    }
                                    else if(predict == "Wireless")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_SECONDARY;
                                        type = BCConstants.TYPE_WIRELESS;
                                        isPhysical = true;
                                    }
                                    else if(predict == "Mobile")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_THIRD;
                                        type = BCConstants.TYPE_MOBILE_DATA_CARD;
                                        isPhysical = true;
                                    }
                                    else if(predict == "Modem")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_DISABLE;
                                        type = BCConstants.TYPE_MODEM;
                                        isPhysical = true;
                                    }
                                    else if(predict == "EVirtual")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_WHITELIST;
                                        type = BCConstants.TYPE_WIRED;
                                        isPhysical = false;
                                    }
                                    else if(predict == "WVirtual")
                                    {
                                        choosenCategory = BCConstants.CATEGORY_WHITELIST;
                                        type = BCConstants.TYPE_WIRELESS;
                                        isPhysical = false;
                                    }
                                    
                                }
                                else
                                {


                                    if (modemAdapterCount == 0)
                                    {
                                        choosenCategory = BCConstants.CATEGORY_THIRD;
                                    }
                                    else
                                    {
                                        choosenCategory = BCConstants.CATEGORY_DISABLE;
                                    }

                                    type = BCConstants.TYPE_MODEM;
                                    isPhysical = true;
                                }
                                // The counter rises for every modem that is not predefined, not
                                // just for the Default ones.
                                modemAdapterCount++;



                            }

                            maxOrder = maxOrder + 1;

                            String sqlQuery = INSERT_ADAPTER_SQL;

                            Logger.Log("InsertSystemAdapter - Modem: Insert SQL is \n[" + sqlQuery + "]");


                            // Each modem insert is guarded on its own. A failure is logged, the
                            // loop continues, and the predefined list is still updated for that
                            // modem below.
                            try
                            {
                                OleDbCommand cmd = CreateInsertAdapterCommand(myConnection, AdapterName, type, isPhysical, choosenCategory, deviceid, maxOrder);
                                cmd.ExecuteNonQuery();
                            }
                            catch (System.Exception e)
                            {
                                Logger.Log("InsertSystemAdapter: Error for above SQL is [" + e.Message + "]");
                            }
                            if (predifinedData == null)
                            {
                                BCNetworkAdapter adpter = new BCNetworkAdapter();
                                adpter.AdapterName = AdapterName;
                                adpter.AdapterType = type;
                                adpter.AdapterCategory = choosenCategory;
                                adpter.IsPhysical = isPhysical;
                                adpter.DeviceID = deviceid;
                                adpter.Order = maxOrder;

                                BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(adpter);
                            }

                    }//if
                }//for

            } 
            catch (Exception e)
            {
                // Logged with the stack trace and thrown again. The finally block still closes the
                // connection.
                Logger.Log("InsertSystemAdapter: Exception is [" + e.Message + "] - " + e.StackTrace);
                throw e;

            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
               
        }


        /// <summary>
        /// Returns the adapters of one category sorted by Ordering, ascending. The category is
        /// copied from the argument, and IsPhysical is left at its default. A row that fails to
        /// read is logged and skipped. A failing query is logged and returns the list built so far,
        /// so callers always get a list, never null.
        /// </summary>
        public ArrayList getAdapterListByCategory(String category)
        {
            ArrayList arrayList = null;
           

            arrayList = new ArrayList();
            try
            {

                // Runs on the shared instance connection, so the instance must still be set up and
                // open.
                OleDbCommand cmd = new OleDbCommand("select * from BC_SYSTEM_ADAPTER_LIST where AdapterCategory=? ORDER BY Ordering ASC", myConnection);
                cmd.Parameters.AddWithValue("@AdapterCategory", category ?? "");

                OleDbDataReader reader = cmd.ExecuteReader();
                

                while (reader.Read())
                {
                    BCNetworkAdapter adapter = new BCNetworkAdapter();

                    try
                    {


                        // Reads fields by position: 0 is the name, 1 the type and 5 the device ID.
                        // The method therefore relies on the table keeping that column order.
                        // GetString throws InvalidCastException on a null field, and the catch for
                        // this row turns that into a skipped adapter.
                        adapter.AdapterName = reader.GetString(0);                      

                        adapter.AdapterType = reader.GetString(1);

                        adapter.AdapterCategory = category;

                        adapter.DeviceID = reader.GetString(5);
                        // Ordering is looked up by column name rather than by position, unlike the
                        // fields above.
                        object maxOrderedObj = reader.GetValue(reader.GetOrdinal("Ordering"));
                        if (maxOrderedObj != null)
                        {
                            adapter.Order = Convert.ToInt32(maxOrderedObj);
                        }
                        else
                        {
                            adapter.Order = 0;
                        }



                        arrayList.Add(adapter);

                        

                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Unable to load adpater : (" + adapter + ") and reason is :" + e.Message);
                    }
                }
                reader.Close();

                
            }
            catch (Exception e)
            {
                Logger.LogError("GetAdapterListByCategory: unable to load adapter - " + e.Message);

            }
            return arrayList;
        }


        /// <summary>
        /// Returns every row of the given type, unsorted. The type comes from the argument, the
        /// category from position 3, and the name and device ID from positions 0 and 5. There is no
        /// catch for single rows, so one unreadable row ends the whole call. Query errors are
        /// rethrown, unlike in getAdapterListByCategory.
        /// </summary>
        public ArrayList getAdaptersListByType(String type)
        {
            ArrayList arrayList = null;

            arrayList = new ArrayList();
            try
            {

                OleDbCommand cmd = new OleDbCommand("select * from BC_SYSTEM_ADAPTER_LIST where AdapterType=?", myConnection);
                cmd.Parameters.AddWithValue("@AdapterType", type ?? "");

                OleDbDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {

                    BCNetworkAdapter adapter = new BCNetworkAdapter();
                    adapter.AdapterName = reader.GetString(0);

                    adapter.AdapterType = type;

                    adapter.AdapterCategory = reader.GetString(3);

                    adapter.DeviceID = reader.GetString(5);
                    object maxOrderedObj = reader.GetValue(reader.GetOrdinal("Ordering"));
                    if (maxOrderedObj != null)
                    {
                        adapter.Order = Convert.ToInt32(maxOrderedObj);
                    }
                    else
                    {
                        adapter.Order = 0;

                    }
                    arrayList.Add(adapter);

                  
                }
                reader.Close();
               
            }
            catch (Exception e)
            {

                throw e;
            }
            return arrayList;
        }


        // Function to get all the system adapters
        public ArrayList getSystemAdapterList()
        {
            // Lists only the stored names from column 0, in reader order. An error is logged and
            // the names read up to that point are returned.
            ArrayList arrayList = null;

            arrayList = new ArrayList();
            try
            {

                OleDbCommand cmd = new OleDbCommand("select * from BC_SYSTEM_ADAPTER_LIST ", myConnection);

                OleDbDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {

                    String adapterName = reader.GetString(0);

                    arrayList.Add(adapterName);
                }
                reader.Close();
               
            }
            catch (Exception e)
            {
                Logger.LogError("Error: AdapterUtil-: unable to load system adapter list..." + e.Message);
            }
            return arrayList;
        }


        /// <summary>
        /// Restores both default paths when either one is null. Otherwise it leaves both paths
        /// alone, including values other code has set.
        /// </summary>
        private static void initilizeParameters()
        {
            if (pathOfDB == null || pathOfAppDataFolder == null)
            {
                pathOfAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
                pathOfDB = pathOfAppDataFolder + "/settings.mdb";
            }
        }


        /// <summary>
        /// Compares the OS version stored under OS_VERSION with the current value to decide whether
        /// the adapter table must be rebuilt. With no stored value, the current one is saved and
        /// the table is not touched. If the two differ, InsertSystemAdaptersInDB rebuilds the table
        /// and then the new version is saved. If they are equal, nothing happens. The stored value
        /// is lower-cased before being compared with the current text.
        /// </summary>
        public static void UpdateSystemAdaptersIfWindowsUpdated()
        {
            BCDBUtils utils = new BCDBUtils();
            Hashtable appSettings = utils.GetBCAppSettings();

            String systemVersion = (String)appSettings["OS_VERSION"];

            String currentSystemVersion = BCUtils.getSystemVersionAndBuild();

            // On the first run only the version is recorded, so the adapter table keeps whatever
            // rows it already had.
            if (System.String.IsNullOrEmpty(systemVersion))
            {
                Logger.Log("System version not found in database, it's first time execution, inserting OS Version and nothing to do.....");
                
                utils.SavePropertyInBCSetting("OS_VERSION", currentSystemVersion);

                Logger.Log("Updated system version to current one - "+currentSystemVersion);
                return;
            }
            else if (!systemVersion.ToLower().Equals(currentSystemVersion))
            {
                Logger.Log("");
                Logger.Log("********************************************");
                Logger.Log("System versions are not matching, need to restore adapter settings....");

                Logger.Log("Old Version - " + systemVersion);

                Logger.Log("New Version - " + currentSystemVersion);

                // The new version is saved only after the rebuild returns. If
                // InsertSystemAdaptersInDB throws, the old version stays stored and the next call
                // tries the rebuild again.
                InsertSystemAdaptersInDB();

                Logger.Log("Done restoring adapters....");

                utils.SavePropertyInBCSetting("OS_VERSION", currentSystemVersion);

                Logger.Log("Updated system version to current one -" + currentSystemVersion);
                Logger.Log("********************************************");
                Logger.Log("");

                return;
            }
            else
            {
                Logger.Log("System version (" + currentSystemVersion + ") is same so nothing to do....");
            }



        }


    }
}
