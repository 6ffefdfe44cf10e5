/*
 * Keeps the admin tool to one running instance and brings that instance's window forward when a
 * second copy is launched. Both copies share one named event. A later copy signals it and shuts
 * down, while the first copy creates it and waits on it in a background task. On startup, the app
 * applies a dark theme, creates the tray manager and sets up file logging.
 */
using BridgeChecker;
using ControlzEx.Theming;
using System;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;

namespace BCAdminConfig
{
    public partial class App
    {

        /// <summary>
        /// Every instance must use exactly this name, or a second copy will not detect the first
        /// one.
        /// </summary>
        const string UniqueEventName = "{2214F115-B5CD-EEE1-EE1C-F6D7EFE8E599}";
        private EventWaitHandle eventWaitHandle;
        protected App() { 
            SingleInstanceWatcher();
        }
        private void SingleInstanceWatcher()
        {
            try
            {
                // OpenExisting succeeds only when another process has already created the event;
                // otherwise it throws and control goes to the catch below.
                eventWaitHandle = EventWaitHandle.OpenExisting(UniqueEventName);
                eventWaitHandle.Set();  // Notify other instance so it could bring itself to foreground.
                Shutdown();
                // The wait loop below belongs to the first instance only.
                return;
            }
            catch (WaitHandleCannotBeOpenedException) // First instance
            {
                // An auto-reset event that starts unsignalled lets each Set release exactly one
                // WaitOne, so each later launch is handled once.
                eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, UniqueEventName);
            }
            new Task(() =>
            {
                // WaitOne blocks this worker thread until a later instance signals.
                while (eventWaitHandle.WaitOne())
                {
                    // Window calls must run on the dispatcher thread, not on this worker.
                    Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (Current.MainWindow != null)
                        {
                            var window = Current.MainWindow;
                            if (window.WindowState == WindowState.Minimized || window.Visibility != Visibility.Visible)
                            {
                                window.Show();
                                window.WindowState = WindowState.Normal;
                            }

                            window.Activate();
                            // Turning Topmost on and then off lifts the window above others
                            // without leaving it pinned on top.
                            window.Topmost = true;  // important
                            window.Topmost = false; // important
                            window.Focus();         // important
                        }
                    }));
                }
            }).Start();

        }

        protected override void OnStartup(StartupEventArgs e)
        {
            ThemeManager.Current.ChangeTheme(Application.Current, "Dark.Blue");
            // Reading Instance builds the tray manager, which creates the tray icon; the local
            // variable is not used again.
            SystemTrayManager managerSingleton = SystemTrayManager.Instance;
            try
            {
                // If logger setup fails, the exception is swallowed and startup continues without
                // file logging.
                BridgeChecker.Logger.initLoggerWithLogFilePath(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker" + "/bcuidebug.log");
            }
            catch (Exception) {
            }
        }
    }
}
