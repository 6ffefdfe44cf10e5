using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;

namespace BridgeChecker
{
    /// <summary>
    /// Static file logger: one shared writer for the process. Log output is suppressed when the
    /// stored debug setting is "0", LogError output is not, and an hourly timer archives the file
    /// once it passes 5 MB. Writing and rolling are synchronized on the class, so one thread's
    /// entry never meets another's or the writer being replaced.
    /// </summary>
    public class Logger
    {
        private static TextWriter logger = null;
        private static string loggingEnabled;
        private static System.Timers.Timer   logRollingTimer = null;
        private static string pathOfLogFile;

        public static void initLoggerWithLogFilePath(string logFilePath)
        {
            // Only the first call does anything; later calls keep the first path and timer.
            if (logger == null)
            {
                pathOfLogFile = logFilePath;

                createNewFile();

                logInitMesage();

                UpdateLoggingLevel();

                // 3600000 ms is one hour between size checks.
                logRollingTimer = new System.Timers.Timer(3600000);
                logRollingTimer.Elapsed += new ElapsedEventHandler(RollLogFileIfNeeded);
                logRollingTimer.Enabled = true;
            }
        }

        public static void UpdateLoggingLevel()
        {
            try
            {
                System.Collections.Hashtable appSettings = new BCDBUtils().GetBCAppSettings();
                if (appSettings != null)
                {   
                    string retLoggingEnabled = (string)appSettings[BCConstants.DEBUG_LOGGING_ENABLED];

                    // Only an explicit "0" turns debug logging off; a missing, empty or other
                    // value turns it on.
                    if (!string.IsNullOrEmpty(retLoggingEnabled) &&retLoggingEnabled.Equals("0"))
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
                    // When no settings come back the previous level stays, and LogError writes
                    // even with debug logging off.
                    Logger.LogError("**** Invalid settings for LoggingLevel ******** ");
                }               
            }
            catch (Exception)
            { 
            }
        }
        private static void createNewFile()
        {
            FileInfo fileTarget = new FileInfo(pathOfLogFile);
            // Append keeps earlier entries across restarts; FileShare.Read lets other programs
            // read the file while it is open.
            FileStream fileStream = fileTarget.Open(FileMode.Append, FileAccess.Write, FileShare.Read);
            logger = new StreamWriter(fileStream);
        }

        private static void logInitMesage()
        {
            string versionNum = string.Join(",", BCUtils.getVersionAndBuild().ToArray());
            Log("********Started Bridgechecker (" + versionNum + ") Windows Version - " + Environment.OSVersion.VersionString + "*********");
            
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void RollLogFileIfNeeded(System.Object source, ElapsedEventArgs e)
        {
            if (logger != null)
            {
                try
                {
                    FileInfo logFile = new FileInfo(pathOfLogFile);
                    // Dividing by a float keeps the MB size from being cut to whole numbers;
                    // 7340032 bytes gives 7.0, which rolls.
                    float sizeInMB = logFile.Length / 1048576F;


                    if (sizeInMB > 5d)
                    {
                        try
                        {
                            logger.Close();
                            string parentDir = Directory.GetParent(pathOfLogFile).ToString();
                            string fileNameWithoutExt =
                            Path.GetFileNameWithoutExtension(pathOfLogFile);

                            // The minute-level stamp keeps archive names distinct unless two rolls
                            // happen within the same minute.
                            string archivePath = parentDir + "//" + fileNameWithoutExt + "-rolled-at-" +
                                            DateTime.Now.ToString("MM_dd_yyyy_HH_mm") + ".log";

                            File.Move(pathOfLogFile, archivePath);
                        }
                        catch
                        {
                            //HERE IN ROLLING IF WE TRY TO ARCHIVE FILE AND RENAME AND THERE WAS EXCEPTION WE DROP THE FILE WITHOUT ROLLING IT
                            //BECAUSE SOME PROGRAMME IS HOLDING THE FILE         
                        }

                        // Reached even when the move failed, so logging then goes on in the same
                        // file opened again in append mode.
                        logger = null;

                        // A failed open leaves the writer null; Log and LogError then open the
                        // file at their next call.
                        createNewFile();

                        Log("***********Rolled log file and created new one***********");
                        logInitMesage();


                        try
                        {
                            removeOldLogFiles();
                        }

                        catch (Exception ex)
                        {
                            Log(ex.StackTrace);
                        }


                    }

                }
                catch (Exception)
                {
                }

            }
        }

        private static void removeOldLogFiles()
        {
            Log("Logger: starting to remove old files..");
            DirectoryInfo logFolder = new DirectoryInfo(Directory.GetParent(pathOfLogFile).ToString());
            string globString = "bclog*.log";

            FileInfo[] filesInDir = logFolder.GetFiles(globString).OrderBy(p => p.LastWriteTime).ToArray();

            // Keeps the five newest files matching bclog*.log, and the live file counts as one of
            // them. The list is sorted oldest first, so with 8 files the first 3 are deleted.
            if (filesInDir.Length > 5)
            {
                int numberOfRecordsToCutOut = filesInDir.Length - 5;
                FileInfo[] toRemove = new FileInfo[numberOfRecordsToCutOut];
                Array.Copy(filesInDir, 0, toRemove, 0, numberOfRecordsToCutOut);

                foreach (FileInfo f in toRemove)
                {
                    Console.WriteLine("Logger: deleting old rolled log - " + f.Name + " Date: "+f.CreationTime.ToString() +" LW: "+f.LastWriteTime.ToString());
                    try
                    {
                        f.Delete();
                    }catch(Exception e)
                    {
                        Console.WriteLine("Logger: can't delete old rolled log (" + f.Name + ") reason - " + e.Message);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void LogError(string toLog)
        {
            try
            {
                // Before initLoggerWithLogFilePath runs, there is no path to open; the exception
                // is swallowed and the entry is lost.
                if (logger == null)
                    createNewFile();
                logger.WriteLine(Thread.CurrentThread.Name + " " + DateTime.Now.ToString() + " : " + toLog);
                logger.Flush();
            }
            catch (Exception)
            {

            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Log(string toLog)
        {

            try
            {
               if(loggingEnabled!=null && loggingEnabled.Equals("0"))
               return;

               if (logger == null)
                   createNewFile();

               logger.WriteLine(Thread.CurrentThread.Name + " " + DateTime.Now.ToString() + " : " + toLog);
               logger.Flush();              
            }
            catch (Exception)
            {

            }
        }
    }
}
