/*
 * Builds a fresh install before each test so that tests start from the same state. The constructor
 * replaces the data folder with a copy of the shipped settings.mdb and copies the sample machine
 * file into a per-instance temp folder. It then points the code under test at these files through
 * environment variables and reloads the cached adapter list. Dispose removes only the temp folder.
 * The helpers read single values from the database, edit the machine XML, run install-folder
 * programs under mono and poll for conditions. Tests run one at a time, because they share the
 * data folder, the environment variables and static state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridgeChecker.Tests
{
    /// <summary>
    /// Puts a fresh install in place for each test: the shipped settings.mdb in the data folder,
    /// a copy of the sample machine for the WMI stand-in, and empty service and dial-up state.
    /// </summary>
    public abstract class TestEnvironment : IDisposable
    {
        /// <summary>
        /// One level above the folder holding the test binaries; settings.mdb, sample-machine.xml
        /// and the programs started by RunProgram are taken from here.
        /// </summary>
        public static readonly string InstallDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        public static readonly string DataFolder = BCDBUtils.pathOfAppDataFolder;
        /// <summary>
        /// The GUID in "N" format gives 32 hex digits with no hyphens, so each instance gets its
        /// own folder for the machine file, service state and phonebook.
        /// </summary>
        protected readonly string TempDir = Path.Combine(Path.GetTempPath(), "bc-test-" + Guid.NewGuid().ToString("N"));
        protected readonly string MachineFile;

        /// <summary>
        /// The log of the code that runs inside the test process (Logger writes to one file a process).
        /// </summary>
        protected static readonly string TestLog = Path.Combine(Path.GetTempPath(), "bc-tests-" + Guid.NewGuid().ToString("N") + ".log");

        /// <summary>
        /// Runs once per process before the first instance exists, so every test in the process
        /// logs to the same file.
        /// </summary>
        static TestEnvironment()
        {
            Logger.initLoggerWithLogFilePath(TestLog);
        }

        protected TestEnvironment()
        {
            Directory.CreateDirectory(TempDir);
            // Deletes what an earlier test left behind; otherwise the File.Copy below would throw
            // because the database file already exists.
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
            Directory.CreateDirectory(DataFolder);
            File.Copy(Path.Combine(InstallDir, "settings.mdb"), BCDBUtils.pathOfDB);
            MachineFile = Path.Combine(TempDir, "machine.xml");
            File.Copy(Path.Combine(InstallDir, "sample-machine.xml"), MachineFile);
            // These variables point the code under test at this instance's files, so nothing
            // carries over between tests.
            Environment.SetEnvironmentVariable("BC_MACHINE_FILE", MachineFile);
            Environment.SetEnvironmentVariable("BC_SERVICE_DIR", Path.Combine(TempDir, "services"));
            Environment.SetEnvironmentVariable("CNDLITE_PHONEBOOK", Path.Combine(TempDir, "phonebook.txt"));
            // Must come after the database copy, so the cached list is rebuilt from the fresh
            // settings.mdb.
            BCManagePredefinedAdaptersDBUtil.ReInitPredefinedAdapterList();
        }

        public virtual void Dispose()
        {
            // Only the temp folder is removed; the data folder stays until the next constructor
            // clears it.
            Directory.Delete(TempDir, true);
        }

        protected static string Hash(string password)
        {
            return new PasswordUtil().hashCode(password);
        }

        protected static string Scalar(string sql)
        {
            BCDBUtils db = new BCDBUtils();
            System.Data.OleDb.OleDbDataReader reader = db.ExecuteSelectQuery(sql);
            // Returns the first column of the first row, or null when there are no rows; a
            // database null becomes "" through Convert.ToString.
            string value = reader.Read() ? Convert.ToString(reader.GetValue(0)) : null;
            db.ReleaseDBConnection();
            return value;
        }

        protected static string Rule(string ruleType)
        {
            return Scalar("select PROPERTY_VALUE from BCMode_Settings where PROPERTY_TYPE='" + ruleType + "'");
        }

        protected static string Category(string adapterName)
        {
            return Scalar("select AdapterCategory from BC_SYSTEM_ADAPTER_LIST where AdapterName='" + adapterName + "'");
        }

        /// <summary>
        /// Adds a Win32_NetworkAdapter instance to the machine file, as when an adapter is plugged in.
        /// </summary>
        protected void PlugInAdapter(string name, string deviceId)
        {
            XDocument machine = XDocument.Load(MachineFile);
            machine.Root.Add(new XElement("Win32_NetworkAdapter", new XAttribute("Name", name), new XAttribute("NetConnectionID", "Ethernet 9"),
                new XAttribute("Manufacturer", "ASIX"), new XAttribute("PNPDeviceID", "USB\\VID_0B95\\" + deviceId), new XAttribute("DeviceID", deviceId),
                new XAttribute("NetConnectionStatus", "7"), new XAttribute("NetEnabled", "true")));
            machine.Save(MachineFile);
        }

        protected string MachineValue(string adapterName, string property)
        {
            // First throws when no adapter has that name, and .Value throws when the attribute is
            // absent.
            return XDocument.Load(MachineFile).Root.Elements("Win32_NetworkAdapter")
                .First(e => (string)e.Attribute("Name") == adapterName).Attribute(property).Value;
        }

        protected void SetMachineValue(string element, string property, string value)
        {
            XDocument machine = XDocument.Load(MachineFile);
            // Element picks the first child with that name; SetAttributeValue adds the attribute
            // or replaces it.
            machine.Root.Element(element).SetAttributeValue(property, value);
            machine.Save(MachineFile);
        }

        /// <summary>
        /// Runs a program of the install folder with mono and returns what it printed.
        /// </summary>
        protected static string RunProgram(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(InstallDir, program) + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so a full pipe cannot block
                // the child while we wait for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        protected static int FreePort()
        {
            // Port 0 makes the OS pick a free port, which is read back and released for the caller
            // to bind.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        protected static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 100 ms and fails the test once 30 seconds pass without the condition
            // holding.
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
