/*
 * Writes timestamped lines to one append-mode log file held in static state, and rolls that file
 * once it grows past 5 MB. initLoggerWithLogFilePath opens the file, writes a start banner, reads
 * the debug switch from the application settings and starts an hourly timer. Log and LogError
 * reopen the file themselves whenever the writer is null. The timer callback closes and renames an
 * oversized file, opens a fresh one at the same path and prunes older files. Log, LogError and the
 * callback are synchronized on the class, and failures inside them and inside UpdateLoggingLevel
 * are swallowed.
 */
using System;
using System.IO;
using System.Management;
using System.Timers;
using System.Xml.Serialization;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;


namespace BridgeChecker
{ 
    public class Logger
    {
        private static TextWriter logger;
        /// <summary>
        /// Holds "0" to silence Log, or "1" to let it write; it stays null, which also lets Log
        /// write, until UpdateLoggingLevel has set it.
        /// </summary>
        private static string loggingEnabled;
        private static System.Timers.Timer logRollingTimer;
        private static String pathOfLogFile;
        public static void initLoggerWithLogFilePath(string logFilePath)
        {
            // A second call while a writer exists does nothing, so the path and the timer are set
            // only once.
            if (logger == null)
            {
                pathOfLogFile = logFilePath;
                createNewFile();

                logInitMesage();

                // The banner is logged before the switch is read, so it is written even when the
                // settings turn debug logging off.
                UpdateLoggingLevel();

                //Roll log file every hour to check if it’s bigger than 5 MB, if yes roll it else dont
                logRollingTimer = new System.Timers.Timer(3600000);
                // The timer repeats by default, and the handler runs on a thread-pool thread; the
                // Synchronized attribute keeps it from writing alongside Log and LogError.
                logRollingTimer.Elapsed += new ElapsedEventHandler(RollLogFileIfNeeded);
                logRollingTimer.Enabled = true;
            }
        }

        public static void UpdateLoggingLevel()
        {
            try
            {
                Hashtable settings = new BCDBUtils().GetBCAppSettings();
                if (settings != null)
                {
                    String curLogOn = (String)settings[BCConstants.DEBUG_LOGGING_ENABLED];
                    // Only the exact text "0" turns logging off; a missing key, an empty value or
                    // anything else such as "false" turns it on.
                    if (!String.IsNullOrEmpty(curLogOn) && curLogOn.Equals("0"))
                    {
                        loggingEnabled = "0";
                    }
                    else
                    {
                        loggingEnabled = "1";
                    }
                }
                else
                {
                    // With no settings the previous switch value is kept, and the message goes
                    // through LogError so it is written even if debug logging is off.
                    LogError("**** Invalid settings for LoggingLevel ******** ");
                }

            }
            catch (Exception )
            {
            }
        }

        private static void createNewFile()
        {
            // Append creates the file if it is missing and writes at its end; FileShare.Read lets
            // others read the log but not write to it while it is open.
            var fileStream = File.Open(pathOfLogFile, FileMode.Append, FileAccess.Write, FileShare.Read);
            logger = new StreamWriter(fileStream);
        }

        private static void logInitMesage()
        {
            Log("********Started Bridgechecker (" + string.Join(",", BCUtils.getVersionAndBuild()) + ") Windows Version - " + Environment.OSVersion.VersionString + "*********");
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void RollLogFileIfNeeded(object source, ElapsedEventArgs e)
        {
            if (logger != null)
            {
                try
                {
                    FileInfo currentFile = new FileInfo(pathOfLogFile);
                    long bytes = currentFile.Length;
                    // For example, 6,291,456 bytes gives 6.0 MB and triggers a roll, while exactly
                    // 5,242,880 bytes gives 5.0 and does not.
                    float megaBytesSize = (float) ((bytes + 0.0f) / 1048576); //1048576 -> number of bytes in 1 MB
                    if (megaBytesSize > 5)
                    {
                        //close the file and rename it with roll flag and create a new file
                        try
                        {
                            logger.Close();
                            DirectoryInfo directory = Directory.GetParent(pathOfLogFile);
                            string dir = directory.ToString();
                            string fileNameWOExt = Path.GetFileNameWithoutExtension(pathOfLogFile);
                            // A log at C:\logs\bc.log is moved to bc-rolled-at- plus the
                            // minute-resolution timestamp, with a .log extension, in the same
                            // folder.
                            dir = dir + "//" + fileNameWOExt + "-rolled-at-" + DateTime.Now.ToString("MM_dd_yyyy_HH_mm") + ".log";
                            File.Move(pathOfLogFile, dir);
                        }
                        catch
                        {
                        }
                        // The writer is replaced even when the close or rename threw, so logging
                        // continues in a file at the same path; a failed open leaves Log and
                        // LogError to open the file at their next call.
                        logger = null;
                        createNewFile();
                        // These messages go through Log, so they are skipped when debug logging is
                        // off.
                        Log("***********Rolled log file and created new one***********");
                        logInitMesage();
                        removeOldLogFiles();
                    }
                }
                catch (Exception )
                {
                }
            }
        }

        private static void removeOldLogFiles()
        {
            Log("Logger: starting to remove old files..");

            DirectoryInfo directory = Directory.GetParent(pathOfLogFile);
            string dir = directory.ToString();

            var dirInfo = new DirectoryInfo(dir);
            // Sorting by creation time, newest first, decides which files survive the count below.
            var files = dirInfo.GetFiles().OrderByDescending(p => p.CreationTime).ToArray();//order by date, newest first

            int count = 0;
            string fileNameWOExt = Path.GetFileNameWithoutExtension(pathOfLogFile);
            foreach (var file in files)
            {
                // Every file whose name begins with the log's base name is counted, including the
                // active log and any unrelated file sharing that prefix.
                if (file.Name.StartsWith(fileNameWOExt))
                {
                    // The first five matching files in the sorted order are kept; the sixth and
                    // later ones are deleted.
                    if (count > 4)//just keep last 5 rolled logs
                    {
                        Log("Logger: deleting old rolled log - " + file.Name);
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception e)
                        {
                            Log("Logger: can't delete old rolled log (" + file.Name + ") reason - " + e.Message);
                        }
                    }
                    count++;
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void LogError(String toLog)
        {
            try
            {
                // Errors skip the debug switch, so they are still written when debug logging is
                // off.
                if (logger == null)
                {
                    createNewFile();
                }
                // A thread with no name contributes nothing before the separating space.
                logger.WriteLine(Thread.CurrentThread.Name + " " + DateTime.Now.ToString() + " : " + toLog);

                // Flushing after each line puts every entry in the file right away, even if the
                // process stops abruptly.
                logger.Flush();
            }
            catch (Exception )
            {
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Log(String toLog)
        {
            try
            {
                // Only Log checks the switch; LogError writes regardless of it.
                if (loggingEnabled != null && loggingEnabled.Equals("0"))
                {
                    ////dont log if bc logging level is set as 0
                    return;
                }
                if (logger == null)
                {
                    createNewFile();
                }

                logger.WriteLine(Thread.CurrentThread.Name + " " + DateTime.Now.ToString() + " : " + toLog);

                logger.Flush();
            }
            catch (Exception )
            {
            }
        }
    }
}
