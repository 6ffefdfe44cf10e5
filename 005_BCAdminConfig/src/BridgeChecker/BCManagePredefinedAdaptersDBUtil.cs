/*
 * Keeps a static in-memory copy of the BC_PRE_DEFINED_ADAPTER_LIST rows, keyed by adapter name.
 * The copy is loaded on the first read and reloaded on the next read after
 * ReInitPredefinedAdapterList. The write methods look adapters up in that copy, then run
 * parameterized statements through a BCDBUtils instance and log database errors from those
 * statements. They do not refresh the copy themselves, so reads keep returning the old rows until
 * ReInitPredefinedAdapterList is called.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Collections;
namespace BridgeChecker
{
    public class BCManagePredefinedAdaptersDBUtil
    {
        /// <summary>
        /// Loads use these paths, while writes go through BCDBUtils and its own pathOfDB; both
        /// default to the same file.
        /// </summary>
        public static string pathOfAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
        public static string pathOfDB = pathOfAppDataFolder + "/settings.mdb";
        private static Hashtable predefinedAdapterListCache = null;
        /// <summary>
        /// Starts true so that the first read loads. It is set true by ReInitPredefinedAdapterList
        /// and false only after a complete load.
        /// </summary>
        private static bool reInitCache = true;

        /// <summary>
        /// Returns the cache table itself, so any change a caller makes to it changes what every
        /// later read sees.
        /// </summary>
        public static Hashtable GetAllSystemAdapters()
        {
            InitPredefinedAdapterList();
            return predefinedAdapterListCache;
        }

        /// <summary>
        /// Hashtable lookup: an unknown name, or one in different case, gives null.
        /// </summary>
        public static BCNetworkAdapter GetAdapterByName(string name) {
            InitPredefinedAdapterList();
            return (BCNetworkAdapter)predefinedAdapterListCache[name];
        }

        public static void UpdateOrInsertSystemAdapterInPredefinedAdapterList(BCNetworkAdapter adp)
        {
            string adapterName = adp.AdapterName;
            // The lookup runs before the try block, so a failed cache load throws to the caller
            // instead of being logged.
            BCNetworkAdapter existingAdapter = GetAdapterByName(adapterName);
            BCDBUtils dbu = new BCDBUtils();
            try
            {
                // A new name is inserted with Checked false. For an existing one only the type and
                // category are updated, so IsPhysical keeps the value first stored.
                if (existingAdapter == null)
                {
                    Logger.Log("Adapter (" + adapterName + ") not found in Predefined list, inserting as new one...");
                    string insertQuery = "insert into BC_PRE_DEFINED_ADAPTER_LIST (AdapterName,AdapterType,isPhysical,AdapterCategory,Checked) values (?,?,?,?,false)";
                    dbu.ExecuteParameterizedUpdateQuery(insertQuery, adp.AdapterName, adp.AdapterType, adp.IsPhysical, adp.AdapterCategory);
                }
                
                else
                {
                    Logger.Log("Updating (" + adapterName + ") adapter in predefined adapter list...");
                    string updateQuery = "update BC_PRE_DEFINED_ADAPTER_LIST set AdapterType=?,AdapterCategory=? where AdapterName=?" ;
                    dbu.ExecuteParameterizedUpdateQuery(updateQuery, adp.AdapterType, adp.AdapterCategory, adp.AdapterName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Unable to save adapter to predefiend adapter - " + adp.ToString());
                Logger.LogError(ex.ToString());
            }
            finally
            {
                // ExecuteParameterizedUpdateQuery has already released the connection, so this
                // call only sets the field to null again.
                dbu.ReleaseDBConnection();
            }

        }

        public static void updatePredefinedAdapterCategory(string systemAdapterName, string newCategory)
        {
            BCNetworkAdapter existingAdapter = GetAdapterByName(systemAdapterName);
            BCDBUtils dbu = new BCDBUtils();
            try
            {
                // Only names already in the cache are updated; any other name is logged and left
                // alone.
                if (existingAdapter != null)
                {
                    Logger.Log("Updating (" + systemAdapterName + ") adapter category in predefined adapter list...");
                    string updateQuery = "update BC_PRE_DEFINED_ADAPTER_LIST set AdapterCategory=? where AdapterName=?";
                    dbu.ExecuteParameterizedUpdateQuery(updateQuery, newCategory, existingAdapter.AdapterName);
                }
                else {
                    Logger.LogError("Adapter (" + systemAdapterName + ") not found in Predefined list, ideally this adapter should be in predefined list......");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Unable to save adapter to predefiend adapter - " + systemAdapterName);
                Logger.LogError(ex.ToString());
            }
            finally
            {
                dbu.ReleaseDBConnection();
            }

        }
        

        /// <summary>
        /// Rebuilds the cache from every table row. Exceptions are rethrown to whichever read
        /// method triggered the load.
        /// </summary>
        private static void InitPredefinedAdapterList()
        {
            if(predefinedAdapterListCache != null && !reInitCache) {
                return;
            }
            OleDbConnection myConnection = null;
            try
            {
                // The cache is replaced before reading, so if the read fails, callers see a
                // partial or empty table until the next read loads it again.
                predefinedAdapterListCache = new Hashtable();
                myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                myConnection.Open();
                OleDbCommand myOleDbCommand = new OleDbCommand("SELECT * FROM BC_PRE_DEFINED_ADAPTER_LIST ", myConnection);
                OleDbDataReader reader = myOleDbCommand.ExecuteReader();
                while (reader.Read())
                {
                    BCNetworkAdapter adp = new BCNetworkAdapter();
                    int ordinalPos = reader.GetOrdinal("AdapterCategory");
                    adp.AdapterCategory = (string)reader.GetValue(ordinalPos);

                    ordinalPos = reader.GetOrdinal("AdapterName");
                    string adapterName = (string)reader.GetValue(ordinalPos);
                    adp.AdapterName = adapterName;

                    ordinalPos = reader.GetOrdinal("AdapterType");
                    adp.AdapterType = (string)reader.GetValue(ordinalPos);

                    ordinalPos = reader.GetOrdinal("isPhysical");
                    adp.IsPhysical = Convert.ToBoolean(reader.GetValue(ordinalPos));

                    ordinalPos = reader.GetOrdinal("ID");
                    adp.Id = Convert.ToInt32(reader.GetValue(ordinalPos));

                    // Add throws on a repeated AdapterName, which ends the load with reInitCache
                    // still true.
                    predefinedAdapterListCache.Add(adapterName, adp);
                }
                // Cleared only after a complete load, so a failed one is retried at the next read.
                reInitCache = false;
            }
            catch (Exception ex)
            {
                throw ex;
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
        /// Only marks the cache stale; the reload happens on the next read.
        /// </summary>
        public static void ReInitPredefinedAdapterList() {
            Logger.Log("Reinit predefined adapter cache requested...");
            reInitCache = true;
        }

        /// <summary>
        /// Appends each adapter's ToString() on its own line, in Hashtable order rather than table
        /// order. An empty table gives an empty string.
        /// </summary>
        public static string GetCSVOfPredefinedAdapters() {
            InitPredefinedAdapterList();
            StringBuilder predefinedAdapterList = new StringBuilder();
            foreach (DictionaryEntry entry in predefinedAdapterListCache)
            {
                BCNetworkAdapter predefinedAdapter = (BCNetworkAdapter)entry.Value;
                predefinedAdapterList.Append(predefinedAdapter.ToString());
                predefinedAdapterList.AppendLine();
            }
            return predefinedAdapterList.ToString();
        }
    }
}
