/*
 * Runs SQL against a password-protected Access file through the Jet OLE DB provider, with one
 * connection per instance. Each write method rebuilds the connection from pathOfDB if it was
 * released, opens it, runs its statement and releases it again in a finally block.
 * ExecuteSelectQuery instead hands back a live reader and leaves the connection open, so the
 * caller must call ReleaseDBConnection after reading, as GetBCAppSettings does. Settings are kept
 * in BC_Settings as prop_name and prop_value pairs, and the save methods read them all first to
 * choose between insert and update.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
namespace BridgeChecker
{
    public class BCDBUtils
    {
        /// <summary>
        /// Null after ReleaseDBConnection. Every query method then builds a new connection from the
        /// static pathOfDB, so each call opens a fresh one.
        /// </summary>
        private OleDbConnection myConnection;

        public BCDBUtils()
        {
            myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
        }

        /// <summary>
        /// Assigns the static pathOfDB, so the new path also applies to every later
        /// default-constructed instance and to reconnects on any instance.
        /// </summary>
        public BCDBUtils(string dbFilePath)
        {
            pathOfDB = dbFilePath;
            myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbFilePath + ";Jet OLEDB:Database Password=Password;");
        }

        public bool InsertAllWhitelistAdapters(string[] adapterNames)
        {
            try
            {
                if (myConnection == null)
                {
                    myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                }
                myConnection.Open();
                
                OleDbCommand myOleDbCommand = new OleDbCommand();
                myOleDbCommand.Connection = myConnection;
                // Each name is a separate insert with no transaction around the loop, so a failure
                // midway leaves the earlier rows stored. An empty array just opens and closes the
                // connection and returns true.
                for (int i = 0; i < adapterNames.Length; i++)
                {
                    string adapterName = adapterNames[i];
                    // Removes only tab, carriage return and line feed characters. For example,
                    // "LAN 1\r\n" becomes "LAN 1", and the space is kept.
                    string adapterNameWithoutSpaces = Regex.Replace(adapterName, @"\t|\n|\r", "");
                    // false.ToString() yields the literal False, so every row gets type Wired,
                    // isPhysical and Checked False, and category Whitelist; only the name is a
                    // parameter.
                    myOleDbCommand.CommandText = "insert into BC_PRE_DEFINED_ADAPTER_LIST (AdapterName,AdapterType,isPhysical,AdapterCategory,Checked) values (?,'Wired'," + false.ToString() + ",'Whitelist'," + false.ToString() + ");";
                    myOleDbCommand.Parameters.Clear();
                    myOleDbCommand.Parameters.AddWithValue("?", adapterNameWithoutSpaces);
                    myOleDbCommand.ExecuteNonQuery();
                }
                myOleDbCommand.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ReleaseDBConnection();
            }
        }

        public bool ExecuteUpdateQuery(string query)
        {
            try
            {
                if (myConnection == null)
                {
                    myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                }
                myConnection.Open();
                OleDbCommand myOleDbCommand = new OleDbCommand(query, myConnection);
                myOleDbCommand.ExecuteNonQuery();
                myOleDbCommand.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ReleaseDBConnection();
            }
        }

        /// <summary>
        /// OleDb parameters are positional, so parameterValues must follow the order of the ? marks
        /// in query. With no catch here, exceptions reach the caller after the finally block has
        /// released the connection.
        /// </summary>
        internal bool ExecuteParameterizedUpdateQuery(string query, params object[] parameterValues)
        {
            try
            {
                if (myConnection == null)
                {
                    myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                }
                myConnection.Open();
                OleDbCommand myOleDbCommand = new OleDbCommand(query, myConnection);
                foreach (object parameterValue in parameterValues)
                {
                    myOleDbCommand.Parameters.AddWithValue("?", parameterValue ?? "");
                }
                myOleDbCommand.ExecuteNonQuery();
                myOleDbCommand.Dispose();
                return true;
            }
            finally
            {
                ReleaseDBConnection();
            }
        }

        /// <summary>
        /// On success the connection stays open for the returned reader. If it is not released, the
        /// next call on this instance fails at Open because the connection is already open. On
        /// failure the method returns null.
        /// </summary>
        public OleDbDataReader ExecuteSelectQuery(String selectQuery)
        {
            try
            {
                if (myConnection == null)
                {
                    myConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");
                }
                myConnection.Open();
                OleDbCommand myOleDbCommand = new OleDbCommand(selectQuery, myConnection);
                OleDbDataReader myReader = myOleDbCommand.ExecuteReader();
                return myReader;
            }
            catch (Exception ex)
            {
                // The connection is released, so the next query on this instance can open it.
                ReleaseDBConnection();
                // WriteAllText overwrites the file, so it keeps only the latest error message.
                string logPath = (pathOfAppDataFolder + "\\pathdbex.txt");
                File.WriteAllText(logPath, "Exception - " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns false only for a null or empty name, and a null value is stored as an empty
        /// string. Example: saving LICENSE_KEY when a LICENSE_KEY row exists runs the update;
        /// otherwise it runs the insert.
        /// </summary>
        public bool SavePropertyInBCSetting(string propname, string propvalue)
        {
            if (String.IsNullOrEmpty(propname)) {
                return false;
            }

            if (String.IsNullOrEmpty(propvalue))
            {
                propvalue = "";
            }

            Hashtable bcSettings = GetBCAppSettings();
            string query = "INSERT INTO BC_Settings VALUES(?,?)";
            object[] queryValues = new object[] { propname, propvalue };
            // The Hashtable lookup is case-sensitive, so a name that differs only in case from a
            // stored one is sent as an insert.
            if (bcSettings.Count > 0 && bcSettings.Contains(propname))
            {
                query = "Update BC_Settings set prop_value =? where prop_name=?";
                queryValues = new object[] { propvalue, propname };
            }
            ExecuteParameterizedUpdateQuery(query, queryValues);
            return true;
        }

        /// <summary>
        /// Makes the same insert-or-update choice as SavePropertyInBCSetting, with the name fixed
        /// to NETWORK_PROXY and a null proxy stored as an empty string.
        /// </summary>
        public void SaveNetworkProxy(string networkProxy)
        {
            Hashtable bcSettings = GetBCAppSettings();
            string query = "INSERT INTO BC_Settings VALUES('NETWORK_PROXY',?)";
            if (bcSettings.Count > 0 && bcSettings.Contains("NETWORK_PROXY"))
                {
                query = "Update BC_Settings set prop_value =? where prop_name='NETWORK_PROXY'";
            }
            ExecuteParameterizedUpdateQuery(query, networkProxy ?? "");
        }

        public void removeSettings(ArrayList settingsToRemove)
        {
            if (settingsToRemove.Count == 0) {
                return;
            }
            string query = "delete from BC_Settings where prop_name in ";
            // Builds one ? per entry; for example, three names give "in (?,?,?)". The early return
            // above avoids "in ()", which is not valid SQL.
            string strSettingsToRemove = string.Join(",", Enumerable.Repeat("?", settingsToRemove.Count).ToArray());
            
            query = query + "(" + strSettingsToRemove + ")";
            ExecuteParameterizedUpdateQuery(query, settingsToRemove.ToArray());
        }

        /// <summary>
        /// Reads every BC_Settings row into a table keyed by prop_name. Each value is cast to
        /// string, so a NULL prop_value makes the cast throw, and Hashtable.Add throws on a
        /// repeated prop_name.
        /// </summary>
        public Hashtable GetBCAppSettings()
        {
            OleDbDataReader reader = ExecuteSelectQuery("select * from BC_Settings");
            Hashtable bcSettings = new Hashtable();
            while (reader.Read())
            {
                int ordinalPos = reader.GetOrdinal("prop_name");
                string propName = (string)reader.GetValue(ordinalPos);
                ordinalPos = reader.GetOrdinal("prop_value");
                string propValue = (string)reader.GetValue(ordinalPos);
                bcSettings.Add(propName, propValue);
            }
            ReleaseDBConnection();
            return bcSettings;
        }

        /// <summary>
        /// Can be called any number of times. With no connection it only sets the field to null
        /// again, and a failing Close is ignored.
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
                //swallow connection close exception
            }
        }

        static void initilizeParameters()
        {
            if (pathOfDB == null || pathOfAppDataFolder == null)
            {
                pathOfAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
                pathOfDB = pathOfAppDataFolder + "/settings.mdb";
            }
        }

        /// <summary>
        /// Static initializers run in text order, so pathOfAppDataFolder is already set when
        /// pathOfDB appends settings.mdb to it.
        /// </summary>
        public static string pathOfAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";
        public static string pathOfDB = pathOfAppDataFolder + "/settings.mdb";
    }
}
