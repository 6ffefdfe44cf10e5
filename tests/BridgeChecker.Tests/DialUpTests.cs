/*
 * Exercises the CSDial dial-up wrapper against a phonebook file whose path comes from the
 * CNDLITE_PHONEBOOK environment variable, with one "name=speed" line per entry. Each test gets a
 * fresh phonebook from the constructor and dials through its own CSDial instance. Connection state
 * is shared across processes: one test lets a separate BCExamples.exe process see the live
 * connection and hang it up. The last test reads the modem's status back through the XML client
 * request that BCManager builds.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using csdlite;
using Xunit;

namespace BridgeChecker.Tests
{
    public class DialUpTests : TestEnvironment
    {
        private const string Modem = "Conexant USB Modem";
        private readonly CSDial dial = new CSDial();

        public DialUpTests()
        {
            // The modem line is written first, so getEntries must return it ahead of the ISDN
            // entry; its 56000 is the speed checked after dialing.
            File.WriteAllText(Environment.GetEnvironmentVariable("CNDLITE_PHONEBOOK"), Modem + "=56000\nOffice ISDN=128000\n");
        }

        [Fact]
        public void EntriesComeFromThePhonebook()
        {
            Assert.Equal(new[] { Modem, "Office ISDN" }, dial.getEntries());
            Assert.True(dial.entryExists("Office ISDN"));
        }

        [Fact]
        public void DialedEntryIsActiveForEveryProcessUntilHungUp()
        {
            Assert.True(dial.dialAsync(Modem));
            Assert.Equal(new[] { Modem }, dial.getActiveConns());
            Assert.True(dial.entryIsActive(Modem));
            // Once dialAsync has connected, nothing is left in the dialing state, and the list
            // comes back as null rather than empty.
            Assert.Null(dial.getDialingConns());
            Assert.Equal(56000, dial.getConnectionSpeed(Modem));

            // The other process must see the connection this instance opened and hang it up.
            // Afterwards this instance reports the entry inactive with speed 0, and a second
            // hangUp returns false.
            string otherProcess = RunProgram("BCExamples.exe", "dial \"" + Modem + "\"");

            Assert.Contains("Active: " + Modem, otherProcess);
            Assert.Contains("Hung up: True", otherProcess);
            Assert.False(dial.entryIsActive(Modem));
            Assert.Equal(0, dial.getConnectionSpeed(Modem));
            Assert.False(dial.hangUp(Modem));
        }

        [Fact]
        public void DialingAnEntryThatDoesNotExistFails()
        {
            // An unknown entry name makes dialAsync return false and leaves the active list null.
            Assert.False(dial.dialAsync("No Such Entry"));
            Assert.Null(dial.getActiveConns());
        }

        [Fact]
        public void StationReportShowsTheModemConnectedThenDisconnected()
        {
            ManageSystemAdaptersUtils.InsertSystemAdaptersInDB();
            dial.dialAsync(Modem);
            Assert.Equal("Connected", ModemStatus());

            dial.hangUp(Modem);
            Assert.Equal("Disconnected", ModemStatus());
        }

        private static string ModemStatus()
        {
            BCManager manager = new BCManager();
            manager.SaveTotxtfile("P100", "K100");
            manager.initializeServerSettings();
            XDocument request = XDocument.Parse(manager.createXMLClientRequest());
            // Single throws unless exactly one Adapter element carries the modem's DeviceName, so
            // a duplicate or missing adapter fails the test here.
            return request.Descendants("Adapter").Single(a => (string)a.Element("DeviceName") == Modem).Element("Status").Value;
        }
    }
}
