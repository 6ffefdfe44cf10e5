/*
 * Reads and writes the settings database under the machine-wide application data folder through
 * OLE DB. It covers a name/value settings table, an admin password table, and the system and
 * predefined adapter lists. Each instance owns one connection: every query method opens it, runs
 * one command and releases it, after which the field is null and the next call rebuilds it from
 * pathOfDB. Select queries hand back a live reader, so callers read it before calling
 * ReleaseDBConnection on the same instance. Static helpers create a throwaway instance per call,
 * and settings writes first load the whole settings table to choose between INSERT and UPDATE.
 */
using System;
using System.IO;
using System.Collections;
using System.Data.OleDb;  //file -c:\windows\microsoft.net\framework\v1.0.3705\system.data.dll
using System.Collections.Generic;
using System.Linq;

namespace BridgeChecker
{
    /*
     * This is a generic DB utility class to query, modify DB for BC Adapter Settings. 
     */
    public class BCDBUtils
    {

        /// <summary>
        /// Built once from the common application data folder; both the database file and the file
        /// that records select failures live under it.
        /// </summary>
        public static string pathOfAppDataFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
        /// <summary>
        /// Set by the static constructor and overwritten by the path-taking constructor. Because
        /// the field is static, that overwrite also changes the file that every later default
        /// instance and every reconnect opens.
        /// </summary>
        public static string pathOfDB;

        /// <summary>
        /// Runs before the type is first used, so pathOfDB is set before any instance builds its
        /// connection string.
        /// </summary>
        static BCDBUtils()
        {
            pathOfDB = pathOfAppDataFolder + "/settings.mdb";
            Logger.Log("BCDBUtils: DB Path is - " + pathOfDB);
        }


        private OleDbConnection myConnection;

        public BCDBUtils()
        {
            // The connection is only created here, not opened; each query method opens it and
            // releases it afterwards.
            myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
        }

        /**
         * Change DB used path
         */
        public BCDBUtils(string dbFilePath)
        {
            pathOfDB = dbFilePath;
            myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbFilePath + ";Jet OLEDB:Database Password=Password;");
        }


        /*
        * Admin password methods
        */
        public static string GetAppPassword()
        {
            // A fresh instance per call keeps this static helper off any other instance's
            // connection.
            BCDBUtils dbUtils = new BCDBUtils();
            string appPassword = "";
            try
            {
                // Only the first column of the first row is read; an empty table or a failed query
                // yields the empty string.
                OleDbDataReader resultReader = dbUtils.ExecuteSelectQuery("SELECT * FROM AdminPasswordTable");

                //default read ist record
                if (resultReader.Read())
                {
                    appPassword = resultReader.GetValue(0).ToString();
                }
                resultReader.Close();
            }
            catch (Exception pEx)
            {
                Logger.LogError("Unable to get app password: " + pEx.Message);
            }
            finally
            {
                // ExecuteSelectQuery leaves the connection open for the reader, so it is closed
                // here whether or not the read succeeded.
                dbUtils.ReleaseDBConnection();
            }

            return appPassword;
        }

        public static bool UpdateAppPassword(string newPwdHash)
        {
            BCDBUtils dbUtils = new BCDBUtils();
            // The hash is bound as a positional parameter, and every row whose AdminPWD is not
            // null gets the same value; a row holding a null password is left unchanged.
            string updateQuery = "UPDATE AdminPasswordTable SET AdminPWD=? where AdminPWD is not null ";

            Logger.Log("Password update query is: " + updateQuery);
            try
            {
                // ExecuteUpdateQuery logs and rethrows on failure, which turns into false here. It
                // also releases its own connection, so the release in finally finds the field
                // already null and does nothing.
                return dbUtils.ExecuteUpdateQuery(updateQuery, newPwdHash);
            }
            catch (Exception pEx)
            {
                Logger.LogError("Unable to update password: " + pEx.Message);
                return false;
            }
            finally
            {
                dbUtils.ReleaseDBConnection();
            }
        }


        /**
         * Use this API only when setting BC for the first time...
         */
        public bool InsertAllWhitelistAdapters(string[] adapterNames)
        {

            // All names share one open connection and one reused command. A failing insert stops
            // the loop, leaves the rows already inserted in place, and propagates after the
            // connection is released.
            try
            {
                // Needed because ReleaseDBConnection nulls the field after every query; without
                // it, a second call on the same instance would use a null connection.
                if (myConnection == null)
                {
                    myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                }

                myConnection.Open();
                OleDbCommand myCommand = new OleDbCommand();
                myCommand.Connection = myConnection;
                for (int i = 0; i < adapterNames.Length; i++)
                {
                    // Tabs, newlines and carriage returns are stripped, e.g. "Ethernet\r\n" is
                    // stored as "Ethernet".
                    var name = System.Text.RegularExpressions.Regex.Replace(adapterNames[i], @"\t|\n|\r", "");
                    // Every name is stored as an unchecked Whitelist entry of type Wired with
                    // isPhysical false. The booleans are concatenated into the SQL text as False,
                    // and only the name is a parameter.
                    myCommand.CommandText = "insert into BC_PRE_DEFINED_ADAPTER_LIST (AdapterName,AdapterType,isPhysical,AdapterCategory,Checked) values (?,'Wired'," + false + ",'Whitelist'," + false + ");";
                    // Cleared on each pass because the command is reused; otherwise the second row
                    // would carry two values for its single placeholder.
                    myCommand.Parameters.Clear();
                    myCommand.Parameters.AddWithValue("?", name);
                    myCommand.ExecuteNonQuery();
                }

                myCommand.Dispose();

                return true;
            }
            catch (Exception pEx)
            {
                throw pEx;
            }
            finally
            {
                ReleaseDBConnection();
            }

        }

        /**
         * Use ti for update/delete/insert queries which run after user action.
         */
        public bool ExecuteUpdateQuery(string query)
        {
            // Runs the text exactly as given, with no parameters, so any value must already be
            // part of the SQL. Success returns true; a failure is logged and rethrown, never
            // returned as false.
            try
            {
                if (myConnection == null)
                {
                    myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                }

                myConnection.Open();
                OleDbCommand myCommand = new OleDbCommand(query, myConnection);
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                return true;
            }
            catch (Exception pEx)
            {
                Logger.LogError("Unable to execute update query: " + pEx.ToString());
                throw pEx;
            }
            finally
            {
                ReleaseDBConnection();
            }
        }

        /**
         * Same as above, with positional (?) parameter values.
         */
        public bool ExecuteUpdateQuery(string query, params object[] parameterValues)
        {
            // Values bind to the ? placeholders by position, not by name, so their order must
            // match the order of the placeholders in the text.
            try
            {
                if (myConnection == null)
                {
                    myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                }

                myConnection.Open();
                OleDbCommand myCommand = new OleDbCommand(query, myConnection);
                // A null array adds no parameters; an array containing a null element still adds
                // one parameter for that element.
                if (parameterValues != null)
                {
                    foreach (object value in parameterValues)
                    {
                        // A null element is bound as an empty string, e.g. values ("a", null) bind
                        // "a" and "".
                        myCommand.Parameters.AddWithValue("?", value ?? "");
                    }
                }
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                return true;
            }
            catch (Exception pEx)
            {
                Logger.LogError("Unable to execute update query: " + pEx.ToString());
                throw pEx;
            }
            finally
            {
                ReleaseDBConnection();
            }
        }

        /// <summary>
        /// On success the connection stays open because the returned reader needs it; the caller
        /// reads the rows and then calls ReleaseDBConnection on this same instance.
        /// </summary>
        public OleDbDataReader ExecuteSelectQuery(string selectQuery)
        {
            try
            {


                if (myConnection == null)
                {
                    myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                }

                myConnection.Open();
                OleDbCommand myCommand = new OleDbCommand(selectQuery, myConnection);
                return myCommand.ExecuteReader();

            }
            catch (Exception pEx)
            {
                // On failure the message goes to a file beside the DB, the connection is released
                // and the error reaches the caller, as in ExecuteUpdateQuery.
                ReleaseDBConnection();
                // WriteAllText replaces the file, so only the latest failure's message is kept.
                System.IO.File.WriteAllText(pathOfAppDataFolder + "\\pathdbex.txt", "Exception - " + pEx.Message);
                throw;
            }

        }

        /// <summary>
        /// Returns false only for an empty or null name, and an empty or null value is saved as the
        /// empty string. Database errors propagate from ExecuteUpdateQuery rather than returning
        /// false.
        /// </summary>
        public bool SavePropertyInBCSetting(string propname, string propvalue)
        {
            if (string.IsNullOrEmpty(propname))
            {
                return false;
            }

            if (string.IsNullOrEmpty(propvalue))
            {
                propvalue = "";
            }
            //Load all settings
            Hashtable ht = GetBCAppSettings();
            string addQuery = "INSERT INTO BC_Settings VALUES(?,?)";
            object[] queryValues = { propname, propvalue };
            if (ht.Count > 0)
            {
                // An existing name gets an UPDATE and a new one gets an INSERT. For example,
                // saving DEBUG_LOGGING_ENABLED the first time inserts a row, and saving it again
                // updates that row.
                if (ht.Contains(propname))
                {
                    addQuery = "Update BC_Settings set prop_value =? where prop_name=?";
                    // The order is swapped because the UPDATE text puts the value placeholder
                    // before the name placeholder.
                    queryValues = new object[] { propvalue, propname };
                }
            }

            ExecuteUpdateQuery(addQuery, queryValues);
            return true;
        }
        /// <summary>
        /// Makes the same insert-or-update choice as SavePropertyInBCSetting, with the name fixed
        /// to NETWORK_PROXY inside the SQL text; only the proxy string is bound, and a null proxy
        /// is bound as an empty string.
        /// </summary>
        public void SaveNetworkProxy(string networkProxy)
        {
            //Load all settings
            Hashtable ht = GetBCAppSettings();
            string addQuery = "INSERT INTO BC_Settings VALUES('NETWORK_PROXY',?)";
            if (ht.Count > 0)
            {
                if (ht.Contains(BCConstants.NETWORK_PROXY))
                {
                    addQuery = "Update BC_Settings set prop_value =? where prop_name='" + BCConstants.NETWORK_PROXY + "'";
                }
            }

            ExecuteUpdateQuery(addQuery, networkProxy);
        }

        public void removeSettings(ArrayList settingsToRemove)
        {
            // Returns before touching the database, since an empty list would produce "in ()",
            // which is not a usable SQL list.
            if (settingsToRemove.Count == 0)
            {
                return;
            }
            string removeQuery = "delete from BC_Settings where prop_name in ";
            // One ? per name: three names give "where prop_name in (?,?,?)", and the names are
            // then bound in list order.
            string nameString = string.Join(",", Enumerable.Repeat("?", settingsToRemove.Count));
            removeQuery += "(" + nameString + ")";

            ExecuteUpdateQuery(removeQuery, settingsToRemove.ToArray());
        }

        /**
         * Get app setting.
         */
        public static string GetAppSettingsFor(string propName)
        {
            //Load all settings
            BCDBUtils dbUtils = new BCDBUtils();

            // This load sits outside the try, so a failed read throws past this method. Inside, a
            // missing name or a value that is not a string gives the empty string.
            Hashtable ht = dbUtils.GetBCAppSettings();
            try
            {
                if (ht != null && ht.ContainsKey(propName))
                {
                    return (string)ht[propName];
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                dbUtils.ReleaseDBConnection();
            }

        }

        /// <summary>
        /// Maps prop_name to prop_value for every row of BC_Settings, and releases the connection
        /// once the rows are read.
        /// </summary>
        public Hashtable GetBCAppSettings()
        {
            OleDbDataReader resultReader = ExecuteSelectQuery("select * from BC_Settings");
            Hashtable result = new Hashtable();

            // A failed select throws here instead of returning an empty table.
            try
            {
                while (resultReader.Read())
                {
                    int ord = resultReader.GetOrdinal("prop_name");
                    string name = (String)resultReader.GetValue(ord);

                    ord = resultReader.GetOrdinal("prop_value");
                    string value = (String)resultReader.GetValue(ord);

                    // Hashtable.Add throws on a repeated key, so two rows with the same prop_name
                    // make the whole load fail.
                    result.Add(name, value);
                }
            }
            finally
            {
                ReleaseDBConnection();
            }

            return result;
        }


        /*
         * PredefinedNetworkAdaptersDBUtils
         */

        public void RemovePredefiendAdapter(BCNetworkAdapter adp)
        {
            // Deletes by the numeric Id that the predefined lists fill from the table. The error
            // is logged here and rethrown to the caller.
            try
            {
                string removeAdapterQry = "delete from BC_PRE_DEFINED_ADAPTER_LIST where id = " + adp.Id;
                this.ExecuteUpdateQuery(removeAdapterQry);
            }
            catch (Exception pEx)
            {
                Logger.LogError(pEx.ToString());
                throw;
            }
        }

        /**
         * @return - List of Pre DEfiend adapters.
         * 
         *  If you want to show these adapters in a list then, map all of the system adapters to these pre defined ones.
         */
        public static List<BCNetworkAdapter> GetAllPredefinedAdapters()
        {
            // Reads the predefined table with the same reader as the system list; each row gets id
            // filled instead of Ordering and DeviceID.
            return GetSystemNetworkAdapters(true);
        }

        /**
         * @return - List of system defined adapters.
         */
        public static List<BCNetworkAdapter> GetSystemNetworkAdapters(bool GetPredefinedAdapters = false)
        {
            // Any database error is logged and the rows read so far are returned, so a failure
            // gives a partial or empty list rather than an exception.
            BCDBUtils dbUtils = new BCDBUtils();

            List<BCNetworkAdapter> bcAdapterList = new List<BCNetworkAdapter>();
            try
            {
                // System adapters come back sorted by Ordering; the predefined query has no ORDER
                // BY, so its row order is whatever the database returns.
                string query = "SELECT * FROM BC_SYSTEM_ADAPTER_LIST order by Ordering asc ";
                if (GetPredefinedAdapters)
                {
                    query = "SELECT * FROM BC_PRE_DEFINED_ADAPTER_LIST";
                }
                OleDbDataReader resultReader = dbUtils.ExecuteSelectQuery(query);

                while (resultReader.Read())
                {
                    BCNetworkAdapter adapter = new BCNetworkAdapter();

                    //AdapterName, AdapterCategory, AdapterType, isPhysical

                    int ord = resultReader.GetOrdinal("AdapterName");
                    adapter.AdapterName = (string)resultReader.GetValue(ord);

                    ord = resultReader.GetOrdinal("AdapterCategory");
                    adapter.AdapterCategory = (string)resultReader.GetValue(ord);

                    ord = resultReader.GetOrdinal("AdapterType");
                    adapter.AdapterType = (string)resultReader.GetValue(ord);

                    ord = resultReader.GetOrdinal("isPhysical");
                    adapter.IsPhysical = (bool)resultReader.GetValue(ord);

                    if (!GetPredefinedAdapters)
                    {
                        ord = resultReader.GetOrdinal("Ordering");
                        int order = Convert.ToInt32(resultReader.GetValue(ord));
                        adapter.Order = order;

                        ord = resultReader.GetOrdinal("DeviceID");
                        adapter.DeviceID = (string)resultReader.GetValue(ord);
                    }
                    else
                    {
                        ord = resultReader.GetOrdinal("id");
                        adapter.Id = Convert.ToInt32(resultReader.GetValue(ord));
                    }

                    // Rows with an empty name, category or type are dropped; a row with an empty
                    // AdapterType, for example, is not returned.
                    if (!(string.IsNullOrEmpty(adapter.AdapterName)) && !(string.IsNullOrEmpty(adapter.AdapterCategory))
                        && !(string.IsNullOrEmpty(adapter.AdapterType)))
                    {
                        bcAdapterList.Add(adapter);
                    }
                }

                resultReader.Close();
            }
            catch (Exception pEx)
            {
                Logger.LogError(pEx.ToString());
            }
            finally
            {
                dbUtils.ReleaseDBConnection();
            }
            return bcAdapterList;
        }


        /// <summary>
        /// Can be called any number of times: a null field is skipped and close errors are
        /// swallowed. Nulling the field makes the next query build a new connection from pathOfDB.
        /// </summary>
        public void ReleaseDBConnection()
        {
            try
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
                myConnection = null;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Rebuilds both paths from the common application data folder when either of them is null,
        /// and leaves them as they are otherwise.
        /// </summary>
        private static void initilizeParameters()
        {
            if (BCDBUtils.pathOfDB == null ||
                BCDBUtils.pathOfAppDataFolder == null)
            {
                pathOfAppDataFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
                pathOfDB = pathOfAppDataFolder + "/settings.mdb";
            }

        }

    }
}
