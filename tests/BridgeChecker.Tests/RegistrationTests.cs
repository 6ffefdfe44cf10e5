/*
 * Tests BCManager's registration with a management server started as a separate process on a free
 * local port, configured from an XML file with one profile. Register saves the profile id, server
 * URL and key, reloads them and posts the request that getConfigs builds. The reply sets
 * isConnected, isRegistered, statuS and UniqueId. On success it also writes rules, adapter
 * categories and the admin password into the settings database. One test runs with no server, and
 * two more cover the saved profile file and the serialized status.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BridgeChecker.Tests
{
    public class RegistrationTests : TestEnvironment
    {
        private const string Wired = "Intel(R) Ethernet Connection I219-LM";
        /// <summary>
        /// Chosen once per test instance, so the server's port and the URL saved in the profile
        /// agree.
        /// </summary>
        private readonly int port = FreePort();
        private readonly BCManager manager = new BCManager();
        private Process server;

        /// <summary>
        /// Starts the management server stand-in with a configuration of one profile, P100/K100.
        /// </summary>
        private void StartServer(string profileContent)
        {
            string configuration = Path.Combine(TempDir, "server.xml");
            File.WriteAllText(configuration, "<server><profile id=\"P100\" key=\"K100\">" + profileContent + "</profile></server>");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(InstallDir, "ManagementServer.exe") + "\" " + port + " \"" + configuration + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            server = Process.Start(start);
            // Blocks until the server writes its first line of output, so requests are sent only
            // after that.
            server.StandardOutput.ReadLine();
        }

        public override void Dispose()
        {
            // Kills the server and waits for it to exit before the base cleanup runs.
            if (server != null)
            {
                server.Kill();
                server.WaitForExit();
            }
            base.Dispose();
        }

        private string Register(string profileId)
        {
            // Profile id and server URL are saved as one "id-url" string, and
            // initializeServerSettings splits them back into profileid and serverhost, as
            // SavingThePasswordKeepsTheSavedProfile shows.
            manager.SaveTotxtfile(profileId + "-http://127.0.0.1:" + port, "K100");
            manager.initializeServerSettings();
            return manager.SendAndReceive(manager.getConfigs(), manager.serverhost);
        }

        [Fact]
        public void KnownProfileRegistersAndAppliesWhatTheServerSends()
        {
            ManageSystemAdaptersUtils.InsertSystemAdaptersInDB();
            // Rules arrive as numbers: 1 and 3 set the enable/disable-secondary and enable-third
            // rules to 1, and the two checked rules that are not listed read 0.
            StartServer("<rule>1</rule><rule>3</rule><adapter name=\"" + Wired + "\" type=\"wired\" category=\"secondary\" /><password>fromserver</password>");

            Assert.Equal("Success", Register("P100"));

            Assert.True(manager.isConnected);
            Assert.True(manager.isRegistered);
            Assert.Equal("1", Rule(BCConstants.RULE_PRIMARY_ENABLE_DISABLE_SECONDARY));
            Assert.Equal("1", Rule(BCConstants.RULE_ENABLE_THIRD_IF_BOTH_ARE_DISCONNECTED));
            Assert.Equal("0", Rule(BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY));
            Assert.Equal("0", Rule(BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER));
            Assert.Equal("Secondary", Category(Wired));
            Assert.Equal(Hash("fromserver"), BCDBUtils.GetAppPassword());
            // UniqueId joins the profile id, the machine name and a suffix, giving
            // P100-<machine>-SMPL-0001 with this server.
            Assert.Equal("P100-" + System.Environment.MachineName + "-SMPL-0001", manager.UniqueId);
        }

        [Fact]
        public void UnknownProfileGetsTheServersMessageAndStaysUnregistered()
        {
            StartServer("<rule>1</rule>");

            // The server's rejection text is returned as it stands and also kept in statuS, while
            // isRegistered stays false.
            Assert.Equal("Invalid profile id or profile key.", Register("P999"));

            Assert.False(manager.isRegistered);
            Assert.Equal("Invalid profile id or profile key.", manager.statuS);
        }

        [Fact]
        public void WithoutAServerTheStationStaysUnconnected()
        {
            // Nothing listens on the port, so the exact failure text is not fixed, but it must
            // match statuS and leave both flags false.
            string result = Register("P100");

            Assert.NotEqual("Success", result);
            Assert.False(manager.isConnected);
            Assert.False(manager.isRegistered);
            Assert.Equal(result, manager.statuS);
        }

        [Fact]
        public void RequestedLogLinesGoWithTheNextRequest()
        {
            File.WriteAllText(Path.Combine(DataFolder, "bclog.log"), "first line\nsecond line\nthird line\n");
            // The server asks for 2 log lines. The next request carries the last two lines of
            // bclog.log joined with <br/>, so the first line is left out.
            StartServer("<rule>1</rule><logLines>2</logLines>");

            Register("P100");
            string next = manager.getConfigs();

            Assert.Contains("<stationLogData><logLines>2</logLines>", next);
            Assert.Contains("second line<br/>", next);
            Assert.DoesNotContain("first line", next);
        }

        [Fact]
        public void SavingThePasswordKeepsTheSavedProfile()
        {
            manager.SaveTotxtfile("P100-http://127.0.0.1:" + port, "K100");
            // savePWD writes to the same saved settings, so a fresh manager must still read back
            // the profile id, key and server URL.
            manager.savePWD("secret");

            BCManager reread = new BCManager();
            reread.initializeServerSettings();

            Assert.Equal("P100", reread.profileid);
            Assert.Equal("K100", reread.pkey);
            Assert.Equal("http://127.0.0.1:" + port, reread.serverhost);
        }

        [Fact]
        public void StatusIsSerializedAndReadBack()
        {
            // Arguments go in readSerialize's order: status, connected, registered, removed,
            // unique id. A new BCManager reads them back, so the state is kept outside the
            // instance.
            manager.createSerialize("Will send request shortly...", true, false, true, "uid-1");

            string status;
            bool connected, registered, removed;
            string uniqueId;
            new BCManager().readSerialize(out status, out connected, out registered, out removed, out uniqueId);

            Assert.Equal("Will send request shortly...", status);
            Assert.True(connected);
            Assert.False(registered);
            Assert.True(removed);
            Assert.Equal("uid-1", uniqueId);
        }
    }
}
