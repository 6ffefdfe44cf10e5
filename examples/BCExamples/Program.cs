using System;
using System.Collections;
using System.Configuration.Install;
using System.Linq;
using BridgeChecker;
using csdlite;

namespace BCExamples
{
    /// <summary>
    /// The hosts' part of BridgeChecker, one command each:
    ///   install /TARGETDIR=dir [/KEY=value ...]    InstallUtil: ServInstaller Install, then Commit
    ///   uninstall /TARGETDIR=dir                    InstallUtil /u: ServInstaller Uninstall
    ///   configure "KEY=value|KEY=value"             MSI custom action ProcessUserOptoinsData
    ///   unconfigure "KEY=value|KEY=value"           MSI custom action ProcessUninstallEvent
    ///   dial ENTRY                                  list the dial-up entries, dial one, hang up
    ///   register PROFILE KEY SERVER                 register the station with the management server
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            string[] rest = args.Skip(1).ToArray();
            switch (command)
            {
                case "install":
                    RunInstaller(rest, false);
                    return 0;
                case "uninstall":
                    RunInstaller(rest, true);
                    return 0;
                case "configure":
                    Console.WriteLine(BCInstallerFunctions.BCInstallerFunctions.ProcessUserOptoinsData(string.Join(" ", rest)));
                    return 0;
                case "unconfigure":
                    Console.WriteLine(BCInstallerFunctions.BCInstallerFunctions.ProcessUninstallEvent(string.Join(" ", rest)));
                    return 0;
                case "dial":
                    return Dial(rest[0]) ? 0 : 1;
                case "register":
                    Register(rest[0], rest[1], rest[2]);
                    return 0;
            }
            Console.Error.WriteLine("usage: BCExamples install|uninstall /TARGETDIR=dir [/KEY=value ...] | configure|unconfigure \"KEY=value|...\" | dial ENTRY | register PROFILE KEY SERVER");
            return 2;
        }

        /// <summary>
        /// As InstallUtil does: the installers of BridgeCheckerService.exe with the command line's
        /// parameters, Install then Commit, or Uninstall.
        /// </summary>
        private static void RunInstaller(string[] parameters, bool uninstall)
        {
            BridgeCheckerService.ServInstaller installer = new BridgeCheckerService.ServInstaller();
            installer.Context = new InstallContext();
            foreach (string parameter in parameters)
            {
                string pair = parameter.TrimStart('/', '-');
                int eq = pair.IndexOf('=');
                installer.Context.Parameters[eq < 0 ? pair : pair.Substring(0, eq)] = eq < 0 ? "true" : pair.Substring(eq + 1);
            }
            installer.Context.Parameters["assemblypath"] = installer.GetType().Assembly.Location;
            IDictionary state = new Hashtable();
            if (uninstall)
            {
                installer.Uninstall(state);
                Console.WriteLine("Uninstalled BridgeChecker");
                return;
            }
            installer.Install(state);
            installer.Commit(state);
            Console.WriteLine("Installed BridgeChecker to " + installer.Context.Parameters["TARGETDIR"]);
        }

        private static bool Dial(string entry)
        {
            CSDial dial = new CSDial();
            Console.WriteLine("Entries: " + string.Join(", ", dial.getEntries() ?? new string[0]));
            if (!dial.dialAsync(entry))
            {
                Console.WriteLine("Unable to dial " + entry);
                return false;
            }
            Console.WriteLine("Active: " + string.Join(", ", dial.getActiveConns() ?? new string[0]));
            Console.WriteLine("Speed of " + entry + ": " + dial.getConnectionSpeed(entry) + " bit/s");
            Console.WriteLine("Hung up: " + dial.hangUp(entry));
            return true;
        }

        /// <summary>
        /// Saves the profile with the server it belongs to ("PROFILE-SERVER"), registers the
        /// station and prints what the server answered.
        /// </summary>
        private static void Register(string profileId, string profileKey, string server)
        {
            BCManager manager = new BCManager();
            Console.WriteLine(manager.SaveTotxtfile(profileId + "-" + server, profileKey));
            manager.initializeServerSettings();
            string result = manager.SendAndReceive(manager.getConfigs(), manager.serverhost);
            Console.WriteLine("Result: " + result);
            Console.WriteLine("Status: " + manager.statuS + ", connected: " + manager.isConnected + ", registered: " + manager.isRegistered);
            manager.createSerialize(manager.statuS, manager.isConnected, manager.isRegistered, manager.removeStation, manager.UniqueId);
        }
    }
}
