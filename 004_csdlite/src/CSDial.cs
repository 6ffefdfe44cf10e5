using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Threading;

namespace csdlite
{
    /// <summary>
    /// C# interface for CSDLite.
    ///
    /// First call setDialTimeOut and setHangUpTimeOut to set the dialup and hangup timeouts (ms) or accept the default values.
    /// 
    /// Then call:
    ///
    /// getEntries to get the dialup entries (-> ["Dialup test", "xx", "yy"])
    /// dialAsync (asynchronously) to dial to one of the dialup entries -> dialAsync("Dialup test");
    /// getActiveConns to get the active connections (-> ["Dialup test"])
    /// hangUp to hangup -> hangUp("Dialup test");
    /// getDialingConns to show which of the connections are currently being dialing -> ["Dialup test"].
    /// getConnectionSpeed to get the speed of the connection 
    /// </summary>
    public class CSDial
    {
        private delegate int    GetEntriesNative(StringBuilder buf, int bufSize);
        private delegate int    GetActiveConnsNative(StringBuilder buf, int bufSize);
        private delegate void   GetDialingConnsNative(StringBuilder buf, int bufSize);
        private delegate int    HangUpNative(string entry, int timeOut);
        private delegate int    RasDialUPNative(string entry, ref  uint  hRasConn, ref  uint  rasDialParams, string user, string password);
        private delegate void   PushConnNative(uint hRasConn, ref  uint  rasDialParams);
        private delegate void   PopConnStateNative(uint hRasConn, ref  uint  rascs, ref  uint dwError);
        private delegate void   EraseConnectionNative(uint hRasConn);
        private delegate long   GetConnectionSpeedNative(StringBuilder entry);

        /// <summary>
        /// This is the StringBuilder capacity and also the size passed to the native list
        /// functions. A joined list longer than this cannot be returned in full.
        /// </summary>
        private const int   BUF_SIZE = 10000;

        /// <summary>
        /// This is a multi-character string and not a single separator, because entry names can
        /// hold most punctuation. The native helper must join names with exactly this string for
        /// mySplit to return them.
        /// </summary>
        private const string DELIM = "!+@%*&#(*&$%_+";
        private const string NULL_STRING = "$$$NULL$$$";
        private const string TRIAL_MES = "This is a trial version. Refer to www.valmeno.com\r\nJust restart the application.";
        
        /// <summary>
        /// The native calls return this to mean a trial limit was hit. hangUp and dialAsync show
        /// TRIAL_MES when they see it.
        /// </summary>
        private const int TRIAL_ERR = -100;
 
        // Constants used in dialAsync.

        private const uint  NULL_STATE  = 0xffff; 
        /// <summary>
        /// This is the connection state that ends the dial loop with success. It is compared
        /// against the state popConnStateNative reports.
        /// </summary>
        private const uint  RASCS_Connected = 0x2000;
        private const int   SLEEP_TIME      = 100;

        static GetEntriesNative        getEntriesNative     = null;
        static GetActiveConnsNative    getActiveConnsNative = null;
        static GetDialingConnsNative   getDialingConnsNative= null;
        static HangUpNative            hangUpNative         = null;
        static RasDialUPNative         rasDialUPNative      = null;
        static PushConnNative          pushConnNative       = null;
        static PopConnStateNative      popConnStateNative   = null;
        static EraseConnectionNative   eraseConnectionNative= null;
        static GetConnectionSpeedNative getConnectionSpeedNative=null;

        private long dialTimeOut = 120000;
        private int hangUpTimeOut =10000;

        public CSDial()
        {
        }

        private class NewerWindows
        {
            [DllImport("cndlite.dll")]
            public static extern int getEntriesNative(StringBuilder buf, int bufSize);
            [DllImport("cndlite.dll")]
            public static extern int getActiveConnsNative(StringBuilder buf, int bufSize);
            [DllImport("cndlite.dll")]
            public static extern void getDialingConnsNative(StringBuilder buf, int bufSize);
            [DllImport("cndlite.dll")]
            public static extern int hangUpNative(string entry, int timeOut);
            [DllImport("cndlite.dll")]
            public static extern int rasDialUPNative(string entry, ref uint hRasConn, ref uint rasDialParams, string user, string password);
            [DllImport("cndlite.dll")]
            public static extern void pushConnNative(uint hRasConn, ref uint rasDialParams);
            [DllImport("cndlite.dll")]
            public static extern void popConnStateNative(uint hRasConn, ref uint rascs, ref uint dwError);
            [DllImport("cndlite.dll")]
            public static extern void eraseConnectionNative(uint hRasConn);
            [DllImport("cndlite.dll")]
            public static extern long getConnectionSpeedNative(StringBuilder entry);
        }

        // Choose the native functions according to Windows version.

        static CSDial()
        {
            System.OperatingSystem osInfo = System.Environment.OSVersion;

            // Win32Windows with minor version 0, 10 or 90, and Win32NT with major version 4, are
            // the versions rejected here. Every other platform gets the native bindings below.
            if ((osInfo.Platform == PlatformID.Win32Windows && (osInfo.Version.Minor == 0 || osInfo.Version.Minor == 10 || osInfo.Version.Minor == 90))
                || (osInfo.Platform == PlatformID.Win32NT && osInfo.Version.Major == 4))
            {
                // CSDLite is not for older Windows.

                System.Console.WriteLine("CSDLite API: Old Windows version. Can be used only with Windows 2000 or later. Use CSDialUp API - professional API.\r\n");
                // This ends the whole host process from inside the type initializer, so no
                // delegate is ever bound on these systems.
                System.Environment.Exit(1);
            }
            else
            {
                // All native entry points are bound once per process in the static constructor,
                // and every instance shares them.
                getEntriesNative        = new GetEntriesNative(NewerWindows.getEntriesNative);
                getActiveConnsNative    = new GetActiveConnsNative(NewerWindows.getActiveConnsNative);
                getDialingConnsNative   = new GetDialingConnsNative(NewerWindows.getDialingConnsNative);
                hangUpNative            = new HangUpNative(NewerWindows.hangUpNative);
                rasDialUPNative         = new RasDialUPNative(NewerWindows.rasDialUPNative);
                pushConnNative          = new PushConnNative(NewerWindows.pushConnNative);
                popConnStateNative      = new PopConnStateNative(NewerWindows.popConnStateNative);
                eraseConnectionNative   = new EraseConnectionNative(NewerWindows.eraseConnectionNative);
                getConnectionSpeedNative= new GetConnectionSpeedNative(NewerWindows.getConnectionSpeedNative);
            }
        }

        /// <summary>
        /// Splits a string to a string array by a string delimiter. Firstly, we need a delimiter that doesn't appear in any of our dialup entry names.
        /// Dialup entries can contain ,, :, . and so on, so it is a bit hard to find a suitable delimiter.
        /// </summary>
        private string[] mySplit(string str, string delim)
        {
            // Do we have a string to split?

            if (str == null || str.Length == 0)
                return null;

            // Do we have a delimiter?

            if (delim == null || delim.Length == 0)
            {
                // With no delimiter the whole input comes back as a single element, so a
                // one-element array does not prove the input had no delimiter.
                string[] a = new string[1];
                a[0] = str;
                return a;
            }

            ArrayList list = new ArrayList();

            while (true)
            {
                int index = str.IndexOf(delim);

                // If we have a delimiter, split after its index and then cut the string.

                if (str.Length > 0 && index >= 0)
                {
                    list.Add(str.Substring(0, index));

                    // This skips the whole delimiter string and not just one character. With a
                    // 14-character DELIM found at index 5, the next piece starts at 19.
                    int newBegin = index + delim.Length;
                    str = str.Substring(newBegin, str.Length-newBegin);
                }
                else
                {
                    if (str.Length > 0)
                    {
                        list.Add(str);
                    }
                    break;
                }
            }

            // Callers get null, not an empty array, when nothing was found. Every caller checks
            // for null before it loops.
            if (list.Count <= 0)
                return null;

            // "convert" ArrayList to string array.

            string[] strArr = new string[list.Count];
            int i = 0;

            foreach(string s in list)
            {
                strArr[i] = s;
                i++;
            }
            return strArr;
        }


        /// <summary>
        /// Returns the dialup entries.
        /// </summary>
        public string[] getEntries()
        {
            try
            {
                StringBuilder sb = new StringBuilder(BUF_SIZE); 
                int ret = getEntriesNative(sb, BUF_SIZE);

                // A zero return from the native call means failure or no entries. Either way null
                // is returned, the same as an empty list.
                if (ret == 0) return null;
                return mySplit(sb.ToString(), DELIM);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Returns the connections that are currently active.
        /// </summary>
        public string[] getActiveConns()
        {
            // This serializes only with the other locked query. getEntries, hangUp and the dial
            // loop do not take this lock.
            lock (this)
            {
                try
                {
                    StringBuilder sb = new StringBuilder(BUF_SIZE);
                    int ret = getActiveConnsNative(sb, BUF_SIZE);

                    if (ret == 0) return null;
                    return mySplit(sb.ToString(), DELIM);
                }
                catch
                {
                    throw;
                }
            }
        }


        /// <summary>
        /// Returns the connections that are currently trying to dialup.
        /// </summary>
        public string[] getDialingConns()
        {
            lock (this)
            {
                try
                {
                    StringBuilder sb = new StringBuilder(BUF_SIZE);
                    // This native call returns no status, so an empty buffer is the only sign that
                    // nothing is dialing. mySplit turns that into null.
                    getDialingConnsNative(sb, BUF_SIZE);              
                    return mySplit(sb.ToString(), DELIM);
                }
                catch
                {
                    throw;
                }
            }
        }

       /// <summary>
        /// Hangups a connection.
        /// </summary>
        public bool hangUp(string entry)
        {
            try
            {
                int ret = hangUpNative(entry, hangUpTimeOut);

                if (ret == TRIAL_ERR)
                    MessageBox.Show(TRIAL_MES);
                // Only 1 counts as success. TRIAL_ERR and any other code return false.
                return ret == 1;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Checks that the given entry name contains no illegal characters.
        /// </summary>
        private static bool isAllowed(string entry)
        {
            // Null or empty names are rejected before the character scan.
            if (entry == null || entry.Length == 0)
                return false;

            string[] illegalEntry = {
                                    "\\",
                                    "/",
                                    ":",
                                    "*",
                                    "?",
                                    "\"",
                                    "<",
                                    ">",
                                    "|"
                                    };

            // Check illegal characters.

            for (int i=0; i<illegalEntry.Length; i++)
            {
                if (entry.IndexOf(illegalEntry[i]) >= 0)
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Returns true if a dialup entry exists false otherwise.
        /// </summary>
        public bool entryExists(string entry)
        {
            try
            {
                // The match is exact and case-sensitive, using string.Equals on each name.
                string [] entries = getEntries();

                if (entries != null) {
                    foreach (string s in entries)
                        if (s.Equals(entry))
                            return true;
                }
                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true if a dialup entry is currently active false otherwise.
        /// </summary>
        public bool entryIsActive(string entry)
        {
            try
            {
                string [] entries = getActiveConns();

                if (entries != null)
                {
                    foreach (string s in entries)
                        if (s.Equals(entry))
                            return true;
                }
                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true if a dialup entry is currently trying to be open false otherwise.
        /// </summary>
        public bool entryIsDialing(string entry)
        {
            try
            {
                string [] entries = getDialingConns();

                if (entries != null)
                {
                    foreach (string s in entries)
                        if (s.Equals(entry))
                            return true;
                }
                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Asynchronous dialup. Waits for the connection and returns true if the dialup succeeded false otherwise.
        /// </summary>
        public bool dialAsync(string entry)
        {
            try
            {
                // An entry that is already dialing is refused rather than joined. An entry that is
                // already active counts as success without dialing again.
                if (!entryExists(entry) || entryIsDialing(entry))
                    return false;
                if (entryIsActive(entry))
                    return true;

                // These start at zero and are filled in by rasDialUPNative. pushConnNative then
                // receives them.
                uint hRasConn = 0;
                uint rasDialParams = 0;
                int ret;

                // First lines starting from rasDialExt.

                ret = rasDialUPNative(entry, ref hRasConn, ref rasDialParams, null, null);

                if (ret == TRIAL_ERR)
                {
                    MessageBox.Show(TRIAL_MES);
                    return false;
                }
                else if (ret != 0)
                {
                    // After any non-zero, non-trial failure, the entry is hung up by name in case
                    // a partial connection exists.
                    hangUp(entry);
                    return false;
                }

                // The connection is registered with the helper before polling starts. Each return
                // path after this point calls eraseConnectionNative to release it.
                pushConnNative(hRasConn, ref rasDialParams);
                // This counts elapsed time as the sum of sleep steps only, and ignores the time
                // spent in native calls. The wall-clock wait can therefore run longer than
                // dialTimeOut. With the default 120000 ms that is at least 1200 polls.
                long timeAt = 0;

                // Do lines 2, 3, 4, ... in rasDialExt

                while (true)
                {
                    // The test is a strict greater-than, so one more poll happens when timeAt
                    // equals dialTimeOut. A timeout of 0 still allows one poll.
                    if (timeAt > dialTimeOut)
                    {
                        hangUp(entry);
                        eraseConnectionNative(hRasConn);
                        return false;
                    }

                    uint retVal             = 0;
                    uint connectionState    = 0;

                    popConnStateNative(hRasConn, ref connectionState, ref retVal);

                    if (connectionState != NULL_STATE)
                    {
                        // A non-zero error with a real state is treated as failure, and the entry
                        // is hung up before its registration is erased.
                        if (retVal != 0)
                        {
                            // Weird ... There is almost never a return value -> The connection not always sensed!
                            hangUp(entry);
                            eraseConnectionNative(hRasConn);
                            return false;
                        }
                        else if (connectionState == RASCS_Connected)
                        {
                            // On success, only the helper's registration is erased. The connection
                            // itself stays up.
                            eraseConnectionNative(hRasConn);
                            return true;
                        }
                    }
                    // This blocks the calling thread for the whole dial. Calling it on a Windows
                    // Forms UI thread freezes the form until it returns.
                    Thread.Sleep(SLEEP_TIME);
                    timeAt += SLEEP_TIME;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Asynchronous dialup. Waits for the connection and returns true if the dialup succeeded false otherwise.
        /// </summary>
        public bool dialAsync(string entry, string user, string password)
        {
            try
            {
                if (!entryExists(entry) || entryIsDialing(entry))
                    return false;
                if (entryIsActive(entry))
                    return true;

                uint hRasConn = 0;
                uint rasDialParams = 0;
                int ret;

                // First lines starting from rasDialExt.

                ret = rasDialUPNative(entry, ref hRasConn, ref rasDialParams, user, password);

                if (ret == TRIAL_ERR)
                {
                    MessageBox.Show(TRIAL_MES);
                    return false;
                }
                else if (ret != 0)
                {
                    hangUp(entry);
                    return false;
                }

                // This follows the same sequence as the two-argument overload. A change to one
                // loop needs the same change in the other.
                pushConnNative(hRasConn, ref rasDialParams);
                long timeAt = 0;

                // Do lines 2, 3, 4, ... in rasDialExt

                while (true)
                {
                    if (timeAt > dialTimeOut)
                    {
                        hangUp(entry);
                        eraseConnectionNative(hRasConn);
                        return false;
                    }

                    uint retVal = 0;
                    uint connectionState = 0;

                    popConnStateNative(hRasConn, ref connectionState, ref retVal);

                    if (connectionState != NULL_STATE)
                    {
                        if (retVal != 0)
                        {
                            // Weird ... There is almost never a return value -> The connection not always sensed!
                            hangUp(entry);
                            eraseConnectionNative(hRasConn);
                            return false;
                        }
                        else if (connectionState == RASCS_Connected)
                        {
                            eraseConnectionNative(hRasConn);
                            return true;
                        }
                    }
                    Thread.Sleep(SLEEP_TIME);
                    timeAt += SLEEP_TIME;
                 }
            }
            catch
            {
                throw;
            }
        }
  
        /// <summary>
        /// Returns the dial timeout.
        /// </summary>
        public long getDialTimeOut()
        {
            return dialTimeOut;
        }

        /// <summary>
        /// Sets an upper limit for dial time.
        /// </summary>
        public void setDialTimeOut(long dto)
        {
            // The value is used as-is with no range check. A negative value makes the next dial
            // give up after its first poll.
            dialTimeOut = dto;
        }

        /// <summary>
        /// Returns the hangup timeout.
        /// </summary>
        public int getHangUpTimeOut()
        {
            return hangUpTimeOut;
        }

        /// <summary>
        /// Sets an upper limit for hangup time.
        /// </summary>
        public void setHangUpTimeOut(int hto)
        {
            // The value is stored unchecked and passed straight to hangUpNative on every hang-up,
            // including the ones inside dialAsync.
            hangUpTimeOut = hto;
        }

        /// <summary>
        /// Returns the connection speed in bit/s of an entry.
        /// </summary>
        public long getConnectionSpeed(string entry)
        {
            try
            {
                // The entry name is passed to the native call as a StringBuilder, with its
                // capacity set by the name's length.
                StringBuilder sb = new StringBuilder(entry); 
                return getConnectionSpeedNative(sb);
            }
            catch
            {
                throw;
            }
        }
    }
}
