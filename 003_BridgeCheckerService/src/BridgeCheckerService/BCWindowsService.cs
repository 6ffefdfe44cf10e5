/*
 * Runs as the Windows service and keeps the adapter lists, the predefined adapter list and the
 * settings current. OnStart opens the log first, tries the stored licence key only when licensing
 * loads and the product is not yet activated, then builds the adapter lists. OnCustomCommand
 * reloads the part each command names. After OnStart the adapters field holds one live
 * ManageSystemAdaptersUtils, which LoadAdapters disposes before replacing.
 */
using System;
using System.ServiceProcess;
using BCCommon.Classes;
using BridgeChecker;

namespace BridgeCheckerService
{
    /// <summary>
    /// The Windows service "BridgeCheckerservice": at start it opens the log, activates a licence
    /// key the installer stored and brings the adapter list up to date; each command it is sent
    /// reloads what the command names.
    /// </summary>
    public class BCWindowsService : ServiceBase
    {
        public const string SERVICE_NAME = "BridgeCheckerservice";
        /// <summary>
        /// Not in BridgeCheckerServiceCommands; handled the same as IS_ADAPTERS_UPDATED.
        /// </summary>
        private const int RequestPredefinedAdapterList = 143;

        private ManageSystemAdaptersUtils adapters;
        private BCSettingsInfo settings;

        public BCWindowsService()
        {
            ServiceName = SERVICE_NAME;
        }

        public static void Main()
        {
            ServiceBase.Run(new BCWindowsService());
        }

        protected override void OnStart(string[] args)
        {
            // The log opens before anything else so that the licence and adapter steps below can
            // write to it.
            Logger.initLoggerWithLogFilePath(BCManager.pathOfLogFile);
            Logger.Log("BridgeCheckerService: starting...");
            if (LexLicenseCheck.initLex() && !LexLicenseCheck.isValidProduct())
            {
                LexLicenseCheck.retryForActivationIfNeeded();
            }
            ManageSystemAdaptersUtils.UpdateSystemAdaptersIfWindowsUpdated();
            // LoadAdapters disposes this instance, so it must exist before that call.
            adapters = new ManageSystemAdaptersUtils();
            adapters.RefreshSystemAdapterInDB(false);
            LoadAdapters();
            settings = BCSettingsInfo.LoadBCSettings();
            Logger.Log("BridgeCheckerService: started");
        }

        protected override void OnStop()
        {
            adapters.Dispose();
            Logger.Log("BridgeCheckerService: stopped");
        }

        protected override void OnCustomCommand(int command)
        {
            Logger.Log("BridgeCheckerService: received command " + command);
            // Commands not listed are only logged.
            switch (command)
            {
                case (int)BridgeCheckerServiceCommands.UPDATE_LATEST_SETTINGS:
                    Logger.UpdateLoggingLevel();
                    settings = BCSettingsInfo.LoadBCSettings();
                    Logger.Log("BridgeCheckerService: reloaded settings and logging level");
                    break;
                case (int)BridgeCheckerServiceCommands.IS_ADAPTERS_UPDATED:
                case RequestPredefinedAdapterList:
                    BCManagePredefinedAdaptersDBUtil.ReInitPredefinedAdapterList();
                    Logger.Log("BridgeCheckerService: reloaded the predefined adapter list");
                    break;
                case (int)BridgeCheckerServiceCommands.ADAPTER_CHANGED:
                    LoadAdapters();
                    break;
            }
        }

        private void LoadAdapters()
        {
            // Replacing rather than reusing the instance rebuilds the primary, secondary and third
            // lists from scratch; the old one is disposed first.
            adapters.Dispose();
            adapters = new ManageSystemAdaptersUtils();
            adapters.initSystemAdapters();
            Logger.Log("BridgeCheckerService: loaded " + adapters.PrimaryAdaptersList.Count + " primary, " + adapters.SecondaryAdaptersList.Count
                + " secondary and " + adapters.ThirdAdaptersList.Count + " third adapters");
        }
    }
}
