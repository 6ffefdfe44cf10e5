/*
 * Owns the tray icon and uses it to show, hide and time out the settings window. The first tray
 * click creates and shows a MainWindow. Later clicks reach the window through
 * MainWindowViewModel.Instance.MainWindow: they restore it when minimized, hide it when visible,
 * or show it again behind a password window when hidden. Each show restarts a repeating ten-minute
 * timer that hides the window on the UI thread.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;
using BridgeChecker;

namespace BCAdminConfig
{
    public class SystemTrayManager
    {
        private static SystemTrayManager _instance;
        /// <summary>
        /// Created lazily; App.OnStartup reads it so the tray icon appears at startup.
        /// </summary>
        public static SystemTrayManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SystemTrayManager();
                }
                return _instance;
            }
        }
        private IContainer _components;
        private NotifyIcon _notifyIcon;
        private MainWindow _mainWindow;
        private System.Timers.Timer sessionLogOutTimer;
        private SystemTrayManager() {
            _components = new Container();
            // The icon belongs to the container; PerformCleanup removes it from the container and
            // disposes it.
            _notifyIcon = new NotifyIcon(this._components)
            {
                Icon = Properties.Resources.icon,
                Text = "BridgeChecker",
                Visible = true
            };
            _notifyIcon.MouseUp += SystemTrayIcon_MouseUp;
            _notifyIcon.MouseDown += _notifyIcon_MouseDown;

            //To display balloon message on starting app
            System.Threading.Tasks.Task.Delay(1000).ContinueWith(t => {
                // Runs on a thread-pool thread after one second; DisplayStatusMessage marshals to
                // the dispatcher.
                DisplayStatusMessage("BridgeChecker started and minimized to System Tray.");

            });
        }

        public void PerformCleanup()
        {
            // Hiding the icon before disposing it removes it from the tray right away.
            _notifyIcon.Visible = false;
            this._components.Remove(_notifyIcon);
            _notifyIcon.Dispose();
        }
        private void _notifyIcon_MouseDown(object sender, MouseEventArgs e)
        {
           
        }

        public void DisplayStatusMessage(String text, String messageType = "")
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _notifyIcon.BalloonTipText = text;
                // Tag stores the message type alongside the balloon; the balloon is asked to stay
                // for 3000 ms.
                _notifyIcon.Tag = messageType;
                _notifyIcon.ShowBalloonTip(3000);
            }));
        }

        private void SystemTrayIcon_MouseUp(object sender, MouseEventArgs e)
        {
            // The first click creates the window. Later clicks use
            // MainWindowViewModel.Instance.MainWindow, not _mainWindow, so that property must be
            // set by then; if it is null, the access throws and the catch logs it.
            if (_mainWindow == null)
            { //initialise for first time
                _mainWindow = new MainWindow();
                _mainWindow.Show();
                resetLogOutTimer();
                setupLogoutTimer();

            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // A minimized window is restored and re-enabled without a password prompt
                        // and without restarting the timer.
                        if (MainWindowViewModel.Instance.MainWindow.WindowState == WindowState.Minimized)
                        {
                            MainWindowViewModel.Instance.MainWindow.IsEnabled = true;
                            MainWindowViewModel.Instance.MainWindow.WindowState = WindowState.Normal;
                        }
                        else
                        {
                            if (MainWindowViewModel.Instance.MainWindow.IsVisible)
                            {
                                MainWindowViewModel.Instance.MainWindow.Visibility = Visibility.Hidden;
                                MainWindowViewModel.Instance.MainWindow.Hide();
                            }
                            else
                            {
                                // A hidden window is shown with the password window and the logout
                                // timer restarted, so the ten-minute count starts from this show.
                                MainWindowViewModel.Instance.MainWindow.Show();
                                MainWindowViewModel.Instance.MainWindow.ShowPasswordWindow();
                                MainWindowViewModel.Instance.MainWindow.WindowState = WindowState.Normal;
                                MainWindowViewModel.Instance.MainWindow.Visibility = Visibility.Visible;
                                MainWindowViewModel.Instance.MainWindow.Activate();
                                resetLogOutTimer();
                                setupLogoutTimer();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("SystemTrayManager: tray click failed - " + ex.ToString());
                    }

                }));
            }
        }

        private void resetLogOutTimer()
        {
            // Stops and disposes the old timer so that two timers never fire side by side.
            if (sessionLogOutTimer != null)
            {
                sessionLogOutTimer.Stop();
                sessionLogOutTimer.Dispose();
                sessionLogOutTimer = null;
                Logger.Log("resetted session logout timer..");
            }
        }

        private void setupLogoutTimer()
        {
            // AutoReset makes it fire every ten minutes, not just once; Elapsed is raised on a
            // thread-pool thread.
            sessionLogOutTimer = new System.Timers.Timer(10 * 60 * 1000); //10mins
            sessionLogOutTimer.Elapsed += HandleLogoutTimerElapsedEvent;
            sessionLogOutTimer.AutoReset = true;
            sessionLogOutTimer.Enabled = true;
        }

        private void HandleLogoutTimerElapsedEvent(Object source, ElapsedEventArgs e)
        {
            // Marshalled to the UI thread. It only hides a visible window, and the timer keeps
            // running after hiding.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Logger.Log("Session timeout event received....");
                if (MainWindowViewModel.Instance.MainWindow != null && MainWindowViewModel.Instance.MainWindow.IsVisible)
                {
                    MainWindowViewModel.Instance.MainWindow.Hide();
                    Logger.Log("Closed settings form as it was ideal for last 10mins....");
                }
            }));
        }
    }
}
