/*
 * Calls BCDBUtils and BCManagePredefinedAdaptersDBUtil directly against the settings database: the
 * admin password, key-value settings, rule loading, the predefined adapter list and the ordered
 * system adapter list. Saving a setting by name updates it in place, null is stored as an empty
 * string, and a missing name reads as empty. The predefined list must be read again after a failed
 * read and must refuse a name that differs only in case.
 */
using System;
using System.Collections;
using System.Linq;
using BCCommon.Classes;
using Xunit;

namespace BridgeChecker.Tests
{
    public class SettingsDatabaseTests : TestEnvironment
    {
        [Fact]
        public void AdminPasswordIsTheDefaultsHashAndCanBeChanged()
        {
            Assert.Equal(Hash(BCConstants.DEFAULT_PASSWORD), BCDBUtils.GetAppPassword());

            // UpdateAppPassword takes an already hashed value, stores it as given and returns
            // true.
            Assert.True(BCDBUtils.UpdateAppPassword(Hash("secret")));

            Assert.Equal(Hash("secret"), BCDBUtils.GetAppPassword());
        }

        [Fact]
        public void SettingIsInsertedUpdatedReadAndRemoved()
        {
            BCDBUtils db = new BCDBUtils();
            db.SavePropertyInBCSetting("OS_VERSION", "one");
            // The second save replaces the first value rather than adding another row.
            db.SavePropertyInBCSetting("OS_VERSION", "two");
            db.SavePropertyInBCSetting(BCConstants.NETWORK_PROXY, null);

            Assert.Equal("two", BCDBUtils.GetAppSettingsFor("OS_VERSION"));
            Assert.Equal("", db.GetBCAppSettings()[BCConstants.NETWORK_PROXY]);
            Assert.Equal("", BCDBUtils.GetAppSettingsFor("MISSING"));

            // After both names are removed the settings are empty, so no other setting existed in
            // the fresh database.
            db.removeSettings(new ArrayList { "OS_VERSION", BCConstants.NETWORK_PROXY });
            Assert.Empty(db.GetBCAppSettings());
        }

        [Fact]
        public void AFailedReadReachesTheCallerAndFreesTheConnection()
        {
            BCDBUtils db = new BCDBUtils();
            // The exception reaches the caller, and the write that follows shows the connection
            // was released after the failure.
            Assert.ThrowsAny<Exception>(() => db.ExecuteSelectQuery("select * from NoSuchTable"));

            db.SavePropertyInBCSetting("OS_VERSION", "one");

            Assert.Equal("one", BCDBUtils.GetAppSettingsFor("OS_VERSION"));
        }

        [Fact]
        public void LoadBCSettingsReadsEveryRule()
        {
            // Setting every rule row to 1 lets a single load show that each property is read from
            // the database.
            new BCDBUtils().ExecuteUpdateQuery("update BCMode_Settings set PROPERTY_VALUE = '1'");

            BCSettingsInfo settings = BCSettingsInfo.LoadBCSettings();

            Assert.Equal("1", settings.ifPrimaryEnabledDisableSecondary);
            Assert.Equal("1", settings.ifPrimaryDisableEnableSecondary);
            Assert.Equal("1", settings.ifPrimaryDisableLeaveSecondaryAsIs);
            Assert.Equal("1", settings.disableSecondayOnBootupShutdown);
            Assert.Equal("1", settings.releaseIpAddress);
            Assert.Equal("1", settings.makeWirelessPrimary);
            Assert.Equal("1", settings.enableThirdAdapter);
            Assert.Equal("1", settings.disableAllUSBAdapters);
            Assert.Equal("1", settings.autoDisableNewAdapters);
            Assert.Equal("1", settings.disableAllOtherPrimaryIfAnyFirstIsConnected);
        }

        [Fact]
        public void PredefinedAdaptersAreAddedUpdatedAndListed()
        {
            // The carriage return after the first name is stripped. Whitelist entries are stored
            // as Wired, Whitelist and not physical.
            new BCDBUtils().InsertAllWhitelistAdapters(new[] { "VPN One\r", "VPN Two" });
            BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(
                new BCNetworkAdapter { AdapterName = "Card", AdapterType = BCConstants.TYPE_WIRED, AdapterCategory = BCConstants.CATEGORY_PRIMARY, IsPhysical = true });
            BCManagePredefinedAdaptersDBUtil.ReInitPredefinedAdapterList();
            // Saving a name that already exists changes its type and category in place.
            // ReInitPredefinedAdapterList runs after each change and before the list is read.
            BCManagePredefinedAdaptersDBUtil.UpdateOrInsertSystemAdapterInPredefinedAdapterList(
                new BCNetworkAdapter { AdapterName = "VPN Two", AdapterType = BCConstants.TYPE_WIRELESS, AdapterCategory = BCConstants.CATEGORY_DISABLE });
            BCManagePredefinedAdaptersDBUtil.ReInitPredefinedAdapterList();

            var adapters = BCDBUtils.GetAllPredefinedAdapters().ToDictionary(a => a.AdapterName);
            Assert.Equal(new[] { "Card", "VPN One", "VPN Two" }, adapters.Keys.OrderBy(n => n));
            Assert.Equal("Wired,Whitelist,False", adapters["VPN One"].AdapterType + "," + adapters["VPN One"].AdapterCategory + "," + adapters["VPN One"].IsPhysical);
            Assert.Equal("Wireless,Disable", adapters["VPN Two"].AdapterType + "," + adapters["VPN Two"].AdapterCategory);
            Assert.True(BCManagePredefinedAdaptersDBUtil.GetAdapterByName("Card").IsPhysical);
            // Each adapter appears in the CSV as name, type and category.
            Assert.Contains("Card,Wired,Primary", BCManagePredefinedAdaptersDBUtil.GetCSVOfPredefinedAdapters());
        }

        [Fact]
        public void PredefinedListIsReadAgainAfterAFailedRead()
        {
            new BCDBUtils().InsertAllWhitelistAdapters(new[] { "VPN One" });
            string aside = BCDBUtils.pathOfDB + ".aside";
            // With the database moved away the lookup throws. After it is moved back the same
            // lookup succeeds, so the failed read left nothing stale behind.
            System.IO.File.Move(BCDBUtils.pathOfDB, aside);
            Assert.ThrowsAny<Exception>(() => BCManagePredefinedAdaptersDBUtil.GetAdapterByName("VPN One"));
            System.IO.File.Move(aside, BCDBUtils.pathOfDB);

            Assert.Equal("Whitelist", BCManagePredefinedAdaptersDBUtil.GetAdapterByName("VPN One").AdapterCategory);
        }

        [Fact]
        public void PredefinedAdapterNamesAreUniqueRegardlessOfCase()
        {
            BCDBUtils db = new BCDBUtils();
            db.InsertAllWhitelistAdapters(new[] { "VPN One" });

            // The same name in another letter case is refused with an exception.
            Assert.ThrowsAny<Exception>(() => db.InsertAllWhitelistAdapters(new[] { "vpn one" }));
        }

        [Fact]
        public void SystemAdaptersComeBackInOrderingOrder()
        {
            BCDBUtils db = new BCDBUtils();
            // Rows go in out of order, with Ordering 3, 1 and 2.
            foreach (string row in new[] { "('C','Wired',True,'Primary',False,'3',3)", "('A','Wired',True,'Primary',False,'1',1)", "('B','Modem',True,'Third',False,'2',2)" })
            {
                db.ExecuteUpdateQuery("INSERT INTO BC_SYSTEM_ADAPTER_LIST (AdapterName,AdapterType,isPhysical,AdapterCategory,Checked,DeviceID,Ordering) VALUES " + row);
            }
            // The lowercase name and the empty device id still match A, which moves to Ordering 5,
            // so the list reads B (2), C (3), A (5).
            ManageSystemAdaptersUtils.UpdatedAdapterOrderInDBForAdapter("a", "", 5);

            Assert.Equal(new[] { "B", "C", "A" }, BCDBUtils.GetSystemNetworkAdapters().Select(a => a.AdapterName));
            Assert.Equal(5, BCDBUtils.GetSystemNetworkAdapters().Last().Order);
        }
    }
}
