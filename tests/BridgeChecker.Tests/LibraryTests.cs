/*
 * Calls shared library helpers directly in the test process. The two cipher classes must decrypt
 * each other's output. BCUtils reads adapter status and instances from the machine's adapters by
 * name and device id. Small conversion, proxy and directory-deletion helpers must give the values
 * their callers store.
 */
using System.IO;
using Xunit;

namespace BridgeChecker.Tests
{
    public class LibraryTests : TestEnvironment
    {
        [Fact]
        public void CryptorEngineAndBCManagerReadEachOthersCipher()
        {
            BCManager manager = new BCManager();

            // Round-trips in both directions with the same boolean flag on each side, so changing
            // the key or mode in only one of the two classes breaks this test.
            Assert.Equal("P100-http://127.0.0.1:8099", manager.Decrypt(new CryptorEngine().Encrypt("P100-http://127.0.0.1:8099", true), true));
            Assert.Equal("secret", CryptorEngine.Decrypt(manager.Encrypt("secret", true), true));
        }

        [Fact]
        public void AdapterStatusAndInstanceComeFromTheMachinesAdapters()
        {
            Assert.Equal("2", BCUtils.getAdapterNetConnectionStatus("Intel(R) Ethernet Connection I219-LM", "1"));
            // The wireless adapter is still found with a device id that matches nothing, while an
            // unknown name gives an empty string rather than null.
            Assert.Equal("7", BCUtils.getAdapterNetConnectionStatus("Intel(R) Wireless-AC 9560 160MHz", "gone"));
            Assert.Equal("", BCUtils.getAdapterNetConnectionStatus("No Such Adapter", "99"));
            Assert.Null(BCUtils.GetNetworkAdapterInstance("No Such Adapter", "99"));

            BCUtils.NetworkAdapter disabled = BCUtils.GetNetworkAdapterInstance("Realtek USB Ethernet Controller", "5");
            Assert.Equal(0, disabled.NetConnectionStatus);
            // Enable acts on the machine's adapter itself, so a fresh lookup afterwards reads
            // status 2 and the machine value NetEnabled reads true.
            disabled.Enable();

            Assert.Equal(2, BCUtils.GetNetworkAdapterInstance("Realtek USB Ethernet Controller", "5").NetConnectionStatus);
            Assert.Equal("true", MachineValue("Realtek USB Ethernet Controller", "NetEnabled"));
        }

        [Fact]
        public void ConversionsGiveWhatTheirCallersStore()
        {
            Assert.Equal("1", BCUtils.ConvertTrueFalseToBinary(true));
            Assert.Equal("0", BCUtils.ConvertTrueFalseToBinary(false));
            // String input is accepted too: "1" and "True" give "1", and "False" gives "0".
            Assert.Equal("1", BCUtils.ConvertTrueFalseToBinary("1"));
            Assert.Equal("1", BCUtils.ConvertTrueFalseToBinary("True"));
            Assert.Equal("0", BCUtils.ConvertTrueFalseToBinary("False"));
            // A value that is not a boolean word, here the USB disable action, comes back
            // unchanged.
            Assert.Equal(BCConstants.USB_ADAPTER_ACTION_DISABLE, BCUtils.ConvertTrueFalseToBinary(BCConstants.USB_ADAPTER_ACTION_DISABLE));
            Assert.True(BCUtils.ConvertStringToBoolean("1"));
            Assert.False(BCUtils.ConvertStringToBoolean("0"));
        }

        [Fact]
        public void ProxyStringGivesAProxyAndAnEmptyOneNone()
        {
            Assert.Null(BCUtils.GetWebProxyUsingString(""));
            Assert.Null(BCUtils.GetWebProxyUsingString(null));
            // A bare host:port gains an http scheme and a trailing slash in the proxy address;
            // empty and null both give no proxy.
            Assert.Equal("http://proxy.local:3128/", BCUtils.GetWebProxyUsingString("proxy.local:3128").Address.ToString());
        }

        [Fact]
        public void DeleteDirectoryRemovesReadOnlyFilesAndSubfolders()
        {
            string folder = Path.Combine(TempDir, "install");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "file.txt"), "x");
            File.SetAttributes(Path.Combine(folder, "sub", "file.txt"), FileAttributes.ReadOnly);

            // Removal must succeed even though a nested file is read-only.
            BCUtils.DeleteDirectory(folder);

            Assert.False(Directory.Exists(folder));
        }
    }
}
