// Stand-in for the Jet 4.0 OLE DB provider behind settings.mdb, which exists only on Windows.
// It offers the System.Data.OleDb members the programs call and hands their SQL to SQLite
// through Mono.Data.Sqlite; settings.mdb is then a SQLite file built from settings.sql.
// Positional "?" parameters bind in the order they were added, Yes/No columns (declared YESNO)
// come back as bool, and ExecuteReader reads all rows at once, because Jet lets another
// connection write while a reader is open and SQLite does not.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Each OleDbConnection holds one SQLite connection while open; commands borrow it for each
    /// execution, and a reader is a full in-memory copy of the result.
    /// </summary>
    public class OleDbConnection
    {
        private readonly string dataSource;
        internal SqliteConnection Sqlite;

        public OleDbConnection(string connectionString)
        {
            // Only Data Source is read and every other keyword, Provider included, is ignored,
            // unlike System.Data.OleDb, which throws an ArgumentException when the connection
            // string names no provider.
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    dataSource = part.Substring(eq + 1).Trim();
                }
            }
        }

        public void Open()
        {
            if (Sqlite != null)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            if (!System.IO.File.Exists(dataSource))
            {
                throw new OleDbException("Could not find file '" + dataSource + "'.");
            }
            Sqlite = new SqliteConnection("Data Source=" + dataSource + ";Version=3;Default Timeout=30");
            Sqlite.Open();
        }

        public void Close()
        {
            if (Sqlite != null)
            {
                Sqlite.Close();
                Sqlite = null;
            }
        }
    }

    public class OleDbException : Exception
    {
        public OleDbException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }

        public void Clear()
        {
            Values.Clear();
        }
    }

    public class OleDbCommand : IDisposable
    {
        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbCommand()
        {
        }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        private SqliteCommand Prepare()
        {
            if (Connection == null || Connection.Sqlite == null)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            SqliteCommand command = Connection.Sqlite.CreateCommand();
            command.CommandText = CommandText;
            foreach (object value in Parameters.Values)
            {
                command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
            }
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Prepare())
            {
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    throw new OleDbException(e.Message, e);
                }
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            using (SqliteCommand command = Prepare())
            {
                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        return new OleDbDataReader(reader);
                    }
                }
                catch (SqliteException e)
                {
                    throw new OleDbException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Does nothing in this stub; the SQLite command is already disposed inside each Execute
        /// call, whereas the real OleDbCommand releases its resources here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class OleDbDataReader
    {
        private readonly string[] names;
        private readonly List<object[]> rows = new List<object[]>();
        private int current = -1;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            names = new string[reader.FieldCount];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = reader.GetName(i);
            }
            while (reader.Read())
            {
                object[] row = new object[names.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = reader.GetValue(i);
                    if (row[i] is long && IsYesNo(reader.GetDataTypeName(i)))
                    {
                        row[i] = (long)row[i] != 0;
                    }
                }
                rows.Add(row);
            }
        }

        private static bool IsYesNo(string declaredType)
        {
            return "YESNO".Equals(declaredType, StringComparison.OrdinalIgnoreCase);
        }

        public bool HasRows
        {
            get { return rows.Count > 0; }
        }

        public bool Read()
        {
            return ++current < rows.Count;
        }

        public int GetOrdinal(string name)
        {
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i].Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(name);
        }

        public object GetValue(int ordinal)
        {
            return rows[current][ordinal];
        }

        public string GetString(int ordinal)
        {
            return (string)GetValue(ordinal);
        }

        public object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        /// <summary>
        /// Does nothing, since the rows were copied when the reader was built; the real
        /// OleDbDataReader closes here and frees its connection for other commands.
        /// </summary>
        public void Close()
        {
        }
    }
}
