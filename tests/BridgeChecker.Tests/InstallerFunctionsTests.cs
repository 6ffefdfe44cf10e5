/*
 * Drives the installer's configure and unconfigure steps by running BCExamples.exe with a
 * pipe-separated list of KEY=value properties, then checks what landed in the settings database
 * and on the machine's adapters. The password and whitelist can come from inline properties, a
 * local file, an HTTP URL or a UNC share with an optional ",DOMAIN#user,password" suffix. The
 * tests expect a file or URL password to win over an inline PASSWORD, and an empty whitelist file
 * to keep the inline names. With BC_INSTALL_IS_A_UPDATE=1, configure changes only the given
 * settings and unconfigure leaves every adapter alone.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace BridgeChecker.Tests
{
    public class InstallerFunctionsTests : TestEnvironment
    {
        private const string Wired = "Intel(R) Ethernet Connection I219-LM";
        private const string WiFi = "Intel(R) Wireless-AC 9560 160MHz";
        private const string Usb = "Realtek USB Ethernet Controller";

        /// <summary>
        /// The whole property string goes to the other process as one double-quoted argument, and
        /// the database is read only after that process returns.
        /// </summary>
        private static void Configure(string properties)
        {
            RunProgram("BCExamples.exe", "configure \"" + properties + "\"");
        }

        /// <summary>
        /// Keeps only names in the Whitelist category and sorts them, so assertions can compare
        /// against a fixed array whatever the insertion order.
        /// </summary>
        private static string[] Whitelisted()
        {
            return BCDBUtils.GetAllPredefinedAdapters().Where(a => a.AdapterCategory == "Whitelist").Select(a => a.AdapterName).OrderBy(n => n).ToArray();
        }

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(TempDir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void FreshInstallConfiguresFromThePropertiesWithDefaults()
        {
            // Besides the given values, the test expects defaults. The enable/disable-secondary
            // and release-IP rules read 1, and the enable-third rule and debug logging read 0.
            // PRIMARY_DISABLE_ENABLE_SECONDARY=2 ends as 0 for that rule and 1 for leave-as-is.
            // USB_ADAPTER_ACTION is stored lowercased. The whitelist holds the two given names
            // plus one the test never passed.
            Configure("PASSWORD=secret|WHITELIST_ADAPTER=VPN Box,Travel Router|PRIMARY_ADAPTER=" + Usb
                + "|MAKE_WIRELESS_PRIMARY=1|PRIMARY_DISABLE_ENABLE_SECONDARY=2|USB_ADAPTER_ACTION=Whitelist|SHOW_ADAPTER_CONFIG_WINDOW=1|");

            Assert.Equal(Hash("secret"), BCDBUtils.GetAppPassword());
            Assert.Equal(new[] { "Cisco AnyConnect VPN Virtual Miniport Adapter", "Travel Router", "VPN Box" }, Whitelisted());
            // MAKE_WIRELESS_PRIMARY=1 makes the wireless adapter Primary and the wired one
            // Secondary, while PRIMARY_ADAPTER puts the USB adapter in Primary in both the system
            // and the predefined lists.
            Assert.Equal("Primary", Category(WiFi));
            Assert.Equal("Secondary", Category(Wired));
            Assert.Equal("Primary", Category(Usb));
            Assert.Equal("Primary", BCManagePredefinedAdaptersDBUtil.GetAdapterByName(Usb).AdapterCategory);
            Assert.Equal("1", Rule(BCConstants.RULE_PRIMARY_ENABLE_DISABLE_SECONDARY));
            Assert.Equal("0", Rule(BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY));
            Assert.Equal("1", Rule(BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS));
            Assert.Equal("1", Rule(BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER));
            Assert.Equal("0", Rule(BCConstants.RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED));
            Assert.Equal("whitelist", Rule(BCConstants.USB_ADAPTERS_ACTION));
            Assert.Equal("1", Rule(BCConstants.MAKE_WIRELESS_ADAPTER_PRIMARY));
            Assert.Equal("0", BCDBUtils.GetAppSettingsFor(BCConstants.DEBUG_LOGGING_ENABLED));
            Assert.Equal("Microsoft Windows 10 Pro 10.0.19045", BCDBUtils.GetAppSettingsFor("OS_VERSION"));
        }

        [Fact]
        public void PasswordAndWhitelistComeFromLocalFiles()
        {
            // Only the first line is used, and the lowercased hash still reads back equal to
            // Hash's output, so the stored value does not keep the file's letter case.
            string password = WriteFile("password.txt", Hash("fromfile").ToLower() + "\nignored\n");
            string whitelist = WriteFile("whitelist.txt", "VPN Box\nTravel Router\n");

            // PASSWORD is given as well, but the file's value is the one stored.
            Configure("PASSWORD=secret|PASSWORD_FILE_PATH=" + password + "|WHITELIST_ADAPTERS_FILE_LOCATION=" + whitelist);

            Assert.Equal(Hash("fromfile"), BCDBUtils.GetAppPassword());
            Assert.Contains("Travel Router", Whitelisted());
            Assert.Contains("VPN Box", Whitelisted());
        }

        [Fact]
        public void GivenWhitelistNamesStayWhenTheWhitelistFileIsEmpty()
        {
            string whitelist = WriteFile("whitelist.txt", "");

            // The empty whitelist file must neither clear the inline name nor stop the inline
            // password from being stored.
            Configure("PASSWORD=secret|WHITELIST_ADAPTER=VPN Box|WHITELIST_ADAPTERS_FILE_LOCATION=" + whitelist);

            Assert.Contains("VPN Box", Whitelisted());
            Assert.Equal(Hash("secret"), BCDBUtils.GetAppPassword());
        }

        [Fact]
        public void PasswordAndWhitelistComeFromAUrl()
        {
            HttpListener listener = new HttpListener();
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            // The thread answers exactly two requests: the /password path with a hash, and any
            // other path with two whitelist names. If configure fetches fewer than two URLs,
            // GetContext blocks until Join gives up after 10 seconds and Stop ends the listener.
            Thread serving = new Thread(() =>
            {
                for (int request = 0; request < 2; request++)
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.ASCII.GetBytes(context.Request.Url.AbsolutePath == "/password" ? Hash("fromurl") : "VPN Box\nTravel Router");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            serving.Start();

            Configure("PASSWORD_FILE_PATH=" + prefix + "password|WHITELIST_ADAPTERS_FILE_LOCATION=" + prefix + "whitelist");
            serving.Join(10000);
            listener.Stop();

            Assert.Equal(Hash("fromurl"), BCDBUtils.GetAppPassword());
            Assert.Contains("Travel Router", Whitelisted());
        }

        [Fact]
        public void PasswordAndWhitelistComeFromANetworkPathWithAndWithoutCredentials()
        {
            WriteFile("password.txt", Hash("fromshare") + "\n");
            WriteFile("whitelist.txt", "VPN Box\nTravel Router\n");
            // Turns TempDir into a UNC path by dropping the leading slashes and swapping the rest
            // for backslashes; for example /tmp/x becomes \\tmp\x\.
            string share = "\\\\" + TempDir.TrimStart('/').Replace('/', '\\') + "\\";

            // Credentials follow a path after a comma as DOMAIN#user,password; here only the
            // whitelist path carries them.
            Configure("PASSWORD_FILE_PATH=" + share + "password.txt|WHITELIST_ADAPTERS_FILE_LOCATION=" + share + "whitelist.txt,OFFICE#admin,pw");

            Assert.Equal(Hash("fromshare"), BCDBUtils.GetAppPassword());
            Assert.Contains("Travel Router", Whitelisted());

            // The CRLF endings and a second line check that only the first line, without its
            // carriage return, becomes the password. This run is an update, and the credentials
            // now sit on the password path instead.
            WriteFile("password-windows.txt", Hash("fromwindows") + "\r\nsecond line\r\n");
            WriteFile("whitelist-two.txt", "Dock Ethernet\nTravel Hotspot\n");
            Configure("BC_INSTALL_IS_A_UPDATE=1|PASSWORD_FILE_PATH=" + share + "password-windows.txt,OFFICE#admin,pw|WHITELIST_ADAPTERS_FILE_LOCATION=" + share + "whitelist-two.txt");

            Assert.Equal(Hash("fromwindows"), BCDBUtils.GetAppPassword());
            Assert.Contains("Dock Ethernet", Whitelisted());
            Assert.Contains("Travel Hotspot", Whitelisted());
        }

        [Fact]
        public void UpdateChangesOnlyTheSettingsGiven()
        {
            Configure("PASSWORD=secret|MAKE_WIRELESS_PRIMARY=1");
            // The wired adapter's category is changed directly in the table, so the update run can
            // be shown to leave adapter categories as they are.
            new BCDBUtils().ExecuteUpdateQuery("update BC_SYSTEM_ADAPTER_LIST set AdapterCategory='Disable' where AdapterName=?", Wired);

            // Only the three given rules change. The wireless-primary rule from the first run, the
            // password and the untouched rules keep their values.
            Configure("BC_INSTALL_IS_A_UPDATE=1|RELEASE_IP_ADDRESS=0|DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN=1|PRIMARY_DISABLE_ENABLE_SECONDARY=0");

            Assert.Equal("0", Rule(BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER));
            Assert.Equal("1", Rule(BCConstants.RULE_DISABLE_SECONDARY_ON_BOOTUP_SHUTDOWN));
            Assert.Equal("0", Rule(BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY));
            Assert.Equal("1", Rule(BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS));
            Assert.Equal("1", Rule(BCConstants.RULE_PRIMARY_ENABLE_DISABLE_SECONDARY));
            Assert.Equal("1", Rule(BCConstants.MAKE_WIRELESS_ADAPTER_PRIMARY));
            Assert.Equal(Hash("secret"), BCDBUtils.GetAppPassword());
            Assert.Equal("Disable", Category(Wired));
        }

        [Fact]
        public void UninstallSwitchesTheManagedAdaptersBackOn()
        {
            Configure("PASSWORD=secret");

            // ENABLE_ALL_ADAPTERS=1 brings the USB adapter to status 2 and enabled, while the
            // whitelisted VPN adapter keeps status 7.
            RunProgram("BCExamples.exe", "unconfigure \"ENABLE_ALL_ADAPTERS=1\"");

            Assert.Equal("2", MachineValue(Usb, "NetConnectionStatus"));
            Assert.Equal("true", MachineValue(Usb, "NetEnabled"));
            Assert.Equal("7", MachineValue("Cisco AnyConnect VPN Virtual Miniport Adapter", "NetConnectionStatus"));
        }

        [Fact]
        public void UninstallForAnUpdateTouchesNoAdapter()
        {
            Configure("PASSWORD=secret");

            // With the update flag set, the USB adapter stays at status 0 even though
            // ENABLE_ALL_ADAPTERS=1 is given.
            RunProgram("BCExamples.exe", "unconfigure \"BC_INSTALL_IS_A_UPDATE=1|ENABLE_ALL_ADAPTERS=1\"");

            Assert.Equal("0", MachineValue(Usb, "NetConnectionStatus"));
        }

        [Fact]
        public void MainPrintsTheOSVersion()
        {
            // Run with no arguments, the program prints only the OS line, and its text matches the
            // OS_VERSION that configure stores.
            Assert.Equal("OS - Microsoft Windows 10 Pro 10.0.19045", RunProgram("BCInstallerFunctions.exe", "").Trim());
        }
    }
}
