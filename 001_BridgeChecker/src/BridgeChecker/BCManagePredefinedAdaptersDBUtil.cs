/*
 * Keeps an in-memory table of the predefined adapter list, keyed by adapter name, and writes
 * changes to that list in the settings database. Lookups load the table on first use and again
 * whenever reInitCache is set; the insert-or-update method and ReInitPredefinedAdapterList set
 * that flag, so the next lookup rereads the database. Writes go through BCDBUtils, while the
 * loader opens its own connection built from this class's path fields. The cache and the flag are
 * static and shared by every caller.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Text;

namespace BridgeChecker
{
    /*
     * Utilities to manage predefined adapters DB.
     */
    public class BCManagePredefinedAdaptersDBUtil
    {

        /// <summary>
        /// Null until the first load; each reload replaces it with a new table.
        /// </summary>
        private static Hashtable predefinedAdapterListCache = null;
        /// <summary>
        /// True makes the next lookup reread the table; it starts true so that the first lookup
        /// loads.
        /// </summary>
        private static bool reInitCache = true;
        public static string pathOfAppDataFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
        /// <summary>
        /// Computed separately from BCDBUtils.pathOfDB, so a path set through the BCDBUtils
        /// constructor does not change where the cache loads from.
        /// </summary>
        public static string pathOfDB = pathOfAppDataFolder + "/settings.mdb";

        /**
         * Return Hash table with key - Adapter Name and value - BCNetworkAdapter
         */
        public static Hashtable GetAllSystemAdapters()
        {
            // Returns the cache table itself, so the caller holds the same object that later
            // lookups use until a reload replaces it.
            InitPredefinedAdapterList();
            return predefinedAdapterListCache;
        }

        /**
         * Return predefined adapter with given name, null if adapter not found.
         */
        public static BCNetworkAdapter GetAdapterByName(string name)
        {
            InitPredefinedAdapterList();
            // The Hashtable indexer gives null for an unknown name, which the write methods treat
            // as "not in the list".
            return (BCNetworkAdapter)predefinedAdapterListCache[name];
        }

        /**
         * If adapter not pressent then insert else update
         */
        public static void UpdateOrInsertSystemAdapterInPredefinedAdapterList(BCNetworkAdapter adp)
        {
            // The cache is reloaded on the next lookup, so it holds what this method writes.
            BCNetworkAdapter existingAdapter = GetAdapterByName(adp.AdapterName);

            BCDBUtils dbUtils = new BCDBUtils();
            try
            {
                // A missing name is inserted, with IsPhysical concatenated into the SQL as True or
                // False and Checked starting false. An existing name gets only its type and
                // category changed, matched by name, and its stored isPhysical is left as it is.
                if (existingAdapter == null)
                {
                    string addAdapterQuery = "insert into BC_PRE_DEFINED_ADAPTER_LIST (AdapterName,AdapterType,isPhysical,AdapterCategory,Checked) values (?,?," + adp.IsPhysical + ",?,false)";
                    dbUtils.ExecuteUpdateQuery(addAdapterQuery, adp.AdapterName, adp.AdapterType, adp.AdapterCategory);
                }
                else
                {
                    string updateQuery = "update BC_PRE_DEFINED_ADAPTER_LIST set AdapterType=?,AdapterCategory=? where AdapterName=?";

                    dbUtils.ExecuteUpdateQuery(updateQuery, adp.AdapterType, adp.AdapterCategory, adp.AdapterName);
                }

            }
            catch (Exception pEx)
            {
                // Failures are logged and not rethrown, so the caller cannot tell whether the row
                // was saved.
                Logger.LogError("Unable to save adapter to predefiend adapter - " + adp.ToString());
                Logger.LogError(pEx.ToString());
            }
            finally
            {
                dbUtils.ReleaseDBConnection();
                // Set even after a failed write, so the next lookup rereads whatever the table now
                // holds.
                reInitCache = true;
            }
        }



        /**
         * If adapter is present in predefined list then update its category
         */
        public static void updatePredefinedAdapterCategory(string systemAdapterName, string newCategory)
        {
            // Only an adapter already in the cache is updated. This path does not set reInitCache,
            // so cached lookups keep the old category until something else marks the cache stale.
            BCNetworkAdapter existingAdapter = GetAdapterByName(systemAdapterName);

            BCDBUtils dbUtils = new BCDBUtils();
            try
            {
                if (existingAdapter != null)
                {
                    Logger.Log("Updating (" + systemAdapterName + ") adapter category in predefined adapter list...");
                    string updateQuery = "update BC_PRE_DEFINED_ADAPTER_LIST set AdapterCategory=? where AdapterName=?";

                    dbUtils.ExecuteUpdateQuery(updateQuery, newCategory, existingAdapter.AdapterName);
                }
                else
                {
                    Logger.LogError("Adapter (" + systemAdapterName + ") not found in Predefined list, ideally this adapter should be in predefined list......");
                }

            }
            catch (Exception pEx)
            {
                Logger.LogError("Unable to save adapter to predefiend adapter - " + systemAdapterName);
                Logger.LogError(pEx.ToString());
            }
            finally
            {
                dbUtils.ReleaseDBConnection();
            }
        }

        private static void InitPredefinedAdapterList()
        {
            // The database is skipped when a table is loaded and no reload is pending.
            if (predefinedAdapterListCache != null && !reInitCache)
            {
                return;
            }

            OleDbConnection conn = null;

            try
            {
                // The old cache is replaced before reading, so a failed read leaves a partial or
                // empty table until the next lookup reads it again.
                predefinedAdapterListCache = new Hashtable();
                conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                conn.Open();
                OleDbCommand myCommand = new OleDbCommand("SELECT * FROM BC_PRE_DEFINED_ADAPTER_LIST ", conn);
                OleDbDataReader myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    BCNetworkAdapter adapter = new BCNetworkAdapter();

                    int ord = myReader.GetOrdinal("AdapterCategory");
                    adapter.AdapterCategory = (string)myReader.GetValue(ord);


                    ord = myReader.GetOrdinal("AdapterName");
                    string adapterName = (String)myReader.GetValue(ord);
                    adapter.AdapterName = adapterName;

                    ord = myReader.GetOrdinal("AdapterType");
                    adapter.AdapterType = (string)myReader.GetValue(ord);

                    ord = myReader.GetOrdinal("isPhysical");
                    adapter.IsPhysical = Convert.ToBoolean(myReader.GetValue(ord));

                    ord = myReader.GetOrdinal("ID");
                    adapter.Id = Convert.ToInt32(myReader.GetValue(ord));

                    // Add throws on a repeated AdapterName, so duplicate names in the table make
                    // every load fail.
                    predefinedAdapterListCache.Add(adapterName, adapter);

                }

                // Set only once every row is read, so a failed read is tried again at the next
                // lookup instead of serving a partial table.
                reInitCache = false;

            }
            catch (Exception pEx)
            {
                throw pEx;
            }
            finally
            {
                // The connection is closed whether or not the read succeeded, and any exception
                // still reaches the caller.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Only marks the cache stale; the reread happens at the next lookup, not here.
        /// </summary>
        public static void ReInitPredefinedAdapterList()
        {
            Logger.Log("Reinit predefined adapter cache requested...");
            reInitCache = true;
        }


        /// <summary>
        /// Writes one line per adapter, each from BCNetworkAdapter.ToString, in the Hashtable's
        /// enumeration order rather than the table's row order.
        /// </summary>
        public static string GetCSVOfPredefinedAdapters()
        {
            InitPredefinedAdapterList();

            StringBuilder sb = new StringBuilder();
            foreach (DictionaryEntry entry in BCManagePredefinedAdaptersDBUtil.predefinedAdapterListCache)
            {
                BCNetworkAdapter adp = (BCNetworkAdapter)entry.Value;
                sb.Append(adp.ToString());
                sb.AppendLine();
            }

            return sb.ToString();
        }
    }
}
