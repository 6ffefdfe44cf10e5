/*
 * Tests how ManageSystemAdaptersUtils reads the network adapters from the machine description
 * behind MachineFile, sorts each into a category and stores it in BC_SYSTEM_ADAPTER_LIST. Results
 * are read back through the base class helpers such as Category, and through BCDBUtils and the
 * category lists filled by initSystemAdapters. Some tests change the input before the run, by
 * editing the machine file, plugging in an adapter, writing settings rows or changing the
 * predefined list. The base set gives seven stored adapters, and that count drives the expected
 * totals and orders below.
 */
using System.Collections;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace BridgeChecker.Tests
{
    public class AdapterDiscoveryTests : TestEnvironment
    {
        private const string Wired = "Intel(R) Ethernet Connection I219-LM";
        private const string WiFi = "Intel(R) Wireless-AC 9560 160MHz";

        private static string[] Names(ArrayList adapters)
        {
            return adapters.Cast<BCNetworkAdapter>().Select(a => a.AdapterName).ToArray();
        }

        [Fact]
        public void InsertSystemAdaptersSortsEachAdapterByTheRules()
        {
            // A wireless connection whose device names no type and no manufacturer.
            XDocument machine = XDocument.Load(MachineFile);
            // Only the connection id marks this adapter as wireless, so the Secondary expected for
            // it at the end shows that the rules look beyond the device name.
            machine.Root.Add(new XElement("Win32_NetworkAdapter", new XAttribute("Name", "Killer AX1650x 160MHz"), new XAttribute("NetConnectionID", "Wireless Network Connection 2"),
                new XAttribute("PNPDeviceID", "PCI\\VEN_8086&DEV_2723\\9"), new XAttribute("DeviceID", "9"), new XAttribute("NetConnectionStatus", "7")));
            // Saved before the insert so that the new adapter is part of what the insert reads.
            machine.Save(MachineFile);

            ManageSystemAdaptersUtils.InsertSystemAdaptersInDB();

            Assert.Equal("Primary", Category(Wired));
            Assert.Equal("Secondary", Category(WiFi));
            Assert.Equal("Third", Category("Qualcomm Snapdragon X55 Mobile Broadband Adapter"));
            Assert.Equal("Whitelist", Category("Cisco AnyConnect VPN Virtual Miniport Adapter"));
            Assert.Equal("Primary", Category("Realtek USB Ethernet Controller"));
            Assert.Equal("Third", Category("Agere Systems HDA Soft Data Fax"));
            Assert.Equal("Disable", Category("Conexant USB Modem"));
            Assert.Equal("Secondary", Category("Killer AX1650x 160MHz"));
            // The WAN miniport is expected to get no category, so Category gives null for it.
            Assert.Null(Category("WAN Miniport (IP)"));
            // Eight predefined entries are expected after this run, one more than the seven
            // adapters of the base set.
            Assert.Equal(8, BCDBUtils.GetAllPredefinedAdapters().Count);
        }

        [Fact]
        public void WirelessPrimarySwapsWiredAndWireless()
        {
            ManageSystemAdaptersUtils.InsertSystemAdaptersInDB(true);

            Assert.Equal("Secondary", Category(Wired));
            Assert.Equal("Primary", Category(WiFi));
        }

        [Fact]
        public void PredefinedAdapterKeepsItsListedCategory()
        {
            // Listing the wired adapter as Third must win over the rules, which would make it
            // Primary as the first test shows.
            BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(
                new BCNetworkAdapter { AdapterName = Wired, AdapterType = BCConstants.TYPE_WIRED, AdapterCategory = BCConstants.CATEGORY_THIRD, IsPhysical = true });
            // Reloads the predefined list between the write and the insert; the Third expected
            // below depends on the insert seeing the new entry.
            BCManagePredefinedAdaptersDBUtil.ReInitPredefinedAdapterList();

            ManageSystemAdaptersUtils.InsertSystemAdaptersInDB();

            Assert.Equal("Third", Category(Wired));
        }

        [Fact]
        public void RefreshAddsANewAdapterAfterTheOthersAndKeepsTheKnownOnes()
        {
            ManageSystemAdaptersUtils.InsertSystemAdaptersInDB();
            // Changing a known adapter by hand lets the test check that a refresh keeps that row
            // instead of sorting it again.
            new BCDBUtils().ExecuteUpdateQuery("update BC_SYSTEM_ADAPTER_LIST set AdapterCategory='Disable' where AdapterName=?", WiFi);
            PlugInAdapter("ASIX AX88179 USB 3.0 to Gigabit Ethernet Adapter", "8");

            using (ManageSystemAdaptersUtils utils = new ManageSystemAdaptersUtils())
            {
                utils.RefreshSystemAdapterInDB(false);
            }

            BCNetworkAdapter added = BCDBUtils.GetSystemNetworkAdapters().Last();
            Assert.Equal("ASIX AX88179 USB 3.0 to Gigabit Ethernet Adapter", added.AdapterName);
            // Seven adapters are stored already, so the new one takes the next order, 8.
            Assert.Equal(8, added.Order);
            Assert.Equal("Primary", added.AdapterCategory);
            Assert.Equal("Disable", Category(WiFi));
            // The seven known adapters plus the new one make 8.
            Assert.Equal(8, BCDBUtils.GetSystemNetworkAdapters().Count);
        }

        [Fact]
        public void RefreshDisablesANewAdapterWhenAutoDisableIsOn()
        {
            ManageSystemAdaptersUtils.InsertSystemAdaptersInDB();
            // Setting the auto-disable row to 1 should make the refresh store the new adapter as
            // Disable instead of Primary.
            new BCDBUtils().ExecuteUpdateQuery("update BCMode_Settings set PROPERTY_VALUE='1' where PROPERTY_TYPE=?", BCConstants.AUTO_DISABLE_NEW_ADAPTER);
            PlugInAdapter("ASIX AX88179 USB 3.0 to Gigabit Ethernet Adapter", "8");

            using (ManageSystemAdaptersUtils utils = new ManageSystemAdaptersUtils())
            {
                utils.RefreshSystemAdapterInDB(false);
            }

            Assert.Equal("Disable", Category("ASIX AX88179 USB 3.0 to Gigabit Ethernet Adapter"));
        }

        [Fact]
        public void AdaptersAreLoadedByCategory()
        {
            ManageSystemAdaptersUtils.InsertSystemAdaptersInDB();

            using (ManageSystemAdaptersUtils utils = new ManageSystemAdaptersUtils())
            {
                utils.initSystemAdapters();

                // Expected split of the base set: two Primary (the wired adapter and the Realtek
                // USB one), two Third (the Snapdragon and the fax adapter), one Whitelist (the VPN
                // miniport), one Disable (the modem), and the Wi-Fi adapter as Secondary.
                Assert.Equal(2, utils.PrimaryAdaptersList.Count);
                Assert.Equal(WiFi, utils.GetAdapterByCategory(BCConstants.CATEGORY_SECONDARY).AdapterName);
                Assert.Equal(2, utils.ThirdAdaptersList.Count);
                Assert.Single(utils.WhitelistAdaptersList);
                Assert.Single(utils.DisableAdapterList);
                // The Primary list keeps the stored order, with the built-in wired adapter ahead
                // of the USB one.
                Assert.Equal(new[] { Wired, "Realtek USB Ethernet Controller" }, Names(utils.getAdapterListByCategory(BCConstants.CATEGORY_PRIMARY)));
            }
        }

        [Fact]
        public void AdapterListIsRebuiltOnlyWhenTheOSVersionChanged()
        {
            // The first call only records the OS version as caption plus version number and stores
            // no adapters.
            ManageSystemAdaptersUtils.UpdateSystemAdaptersIfWindowsUpdated();
            Assert.Equal("Microsoft Windows 10 Pro 10.0.19045", BCDBUtils.GetAppSettingsFor("OS_VERSION"));
            Assert.Empty(BCDBUtils.GetSystemNetworkAdapters());

            // An unchanged version must not rebuild the list.
            ManageSystemAdaptersUtils.UpdateSystemAdaptersIfWindowsUpdated();
            Assert.Empty(BCDBUtils.GetSystemNetworkAdapters());

            SetMachineValue("Win32_OperatingSystem", "Version", "10.0.22631");
            // A changed version rebuilds the list with all seven adapters and records the new
            // version.
            ManageSystemAdaptersUtils.UpdateSystemAdaptersIfWindowsUpdated();
            Assert.Equal(7, BCDBUtils.GetSystemNetworkAdapters().Count);
            Assert.Equal("Microsoft Windows 10 Pro 10.0.22631", BCDBUtils.GetAppSettingsFor("OS_VERSION"));
        }

        [Fact]
        public void StationReportReadsMacAddressAndStatusFromTheMachine()
        {
            BCManager manager = new BCManager();

            // The MAC address is expected in colon-separated form.
            Assert.Equal("3C:52:82:0A:11:02", manager.getHostMacAddress(WiFi));
            Assert.Equal("Connected", manager.GetConnectionstatusByAdaptername(Wired, "1"));
            Assert.Equal("Media disconnected", manager.GetConnectionstatusByAdaptername(WiFi, "2"));
            Assert.Equal("Disconnected", manager.GetConnectionstatusByAdaptername("Realtek USB Ethernet Controller", "5"));
        }
    }
}
