/*
 * Drives the admin tray window, which hides instead of closing and shows a password dialog when it
 * loads and again through ShowPasswordWindow. Menu handlers load or clear values on the shared
 * MainWindowViewModel singleton, then open a named CustomDialog from the window's resources
 * through ShowAwaitCustomDialog. For the password and license dialogs, that method also focuses
 * the first input field once the dialog has opened. Dialog buttons read or write view-model state
 * and close their dialog through HideDialog, which finds the dialog by walking up from the clicked
 * control. ToggleFlyout lets callers on any thread show a colored message in the window's first
 * flyout.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BCAdminConfig.UIComponents;
using BridgeChecker;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace BCAdminConfig
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// Hold the two change-password entries as typed: ConfirmNewPasswordTextBox_PasswordChanged
        /// writes them and SaveNewPasswordButton_Click compares them.
        /// </summary>
        private string newPassword = "";
        private string confirmNewPassword = "";
        /// <summary>
        /// Single About window; AboutWindow_Closed nulls it so the next menu click builds a fresh
        /// one rather than reusing a closed window.
        /// </summary>
        private AboutWindow aboutWindow;
        public MainWindow()
        {
            InitializeComponent();
            // All bindings resolve against the view-model singleton, so state set on it from any
            // handler shows up in the dialogs.
            this.DataContext = MainWindowViewModel.Instance;            
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // ShowAwaitCustomDialog and HideDialog use this property as the dialog host, so it
            // must be set before the first dialog opens on the next lines.
            MainWindowViewModel.Instance.MainWindow = this;
            this.Closing += MainWindow_Closing;
            ShowAwaitCustomDialog(sender, e);
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps the window and its state, so it can be shown again later;
            // ExitApp_MouseUp shuts the application down instead.
            this.Hide();// do not close; hide
            e.Cancel = true;
        }


        public void ShowPasswordWindow()
        {
            // Clears any error left from an earlier attempt so the reopened password dialog starts
            // blank; the call uses the default dialog name.
            MainWindowViewModel.Instance.LoginErrorMessage = "";
            ShowAwaitCustomDialog(null, null);
        }

        private void SetNetworkProxy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Loads the stored proxy into the view model before the dialog opens, so its bound
            // field shows the current setting.
            string networkProxy = BCDBUtils.GetAppSettingsFor(BCConstants.NETWORK_PROXY);
            MainWindowViewModel.Instance.NetworkProxy = networkProxy;
            ShowAwaitCustomDialog(sender, e, "SetNetworkProxyDialog");
        }

        private void ChangePassword_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWindowViewModel.Instance.LoginErrorMessage = "";
            ShowAwaitCustomDialog(sender, e, "ChangePasswordDialog");
        }

        private void BCAppLicenseMenuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWindowViewModel.Instance.LoginErrorMessage = "";
            ShowAwaitCustomDialog(sender, e, "BCAppLicenseCustomDialog");
        }

        private void AboutBCMenuItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (aboutWindow == null)
            {
                aboutWindow = new AboutWindow();
                aboutWindow.Closed += AboutWindow_Closed;
            }

            // A second click while the window is open brings it forward instead of showing another
            // one.
            if (aboutWindow.IsVisible)
            {
                aboutWindow.Activate();
            }
            else
            {
                aboutWindow.ShowActivated = true;
                aboutWindow.Show();
            }
        }

        private void AboutWindow_Closed(object sender, EventArgs e)
        {
            aboutWindow = null;
        }

        private void EnableDebugLogging_MouseUp(object sender, MouseButtonEventArgs e)
        {
            MainWindowViewModel.Instance.ToggleDebugLogging();
        }

        private void ExitApp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Closing is cancelled in MainWindow_Closing, so cleanup runs here before the explicit
            // shutdown.
            SystemTrayManager.Instance.PerformCleanup();
            Application.Current.Shutdown();
        }

       
        /// <summary>
        /// Shows the named resource dialog and awaits until it is unloaded. It attaches one-shot
        /// handlers to DialogManager's opened and closed events, and each removes itself the first
        /// time it fires. The default name opens the password dialog.
        /// </summary>
        private async void ShowAwaitCustomDialog(object sender, RoutedEventArgs e, string customDialogName = "BCAppPasswordCustomDialog")
        {
            
            EventHandler<DialogStateChangedEventArgs> dialogManagerOnDialogOpened = null;
            dialogManagerOnDialogOpened = (object o, DialogStateChangedEventArgs args) =>
            {
                DialogManager.DialogOpened -= dialogManagerOnDialogOpened;
                // Focus is set once the dialog has opened, when its controls are in the visual
                // tree; only the password and license dialogs get an initial focus.
                var customDialog = (CustomDialog)Resources[customDialogName];
                if (customDialog != null)
                {
                    // This compares the dialog element's Name, not the resource key it was looked
                    // up by.
                    if(customDialog.Name.Equals("BCAppPasswordCustomDialog"))
                    {
                        var passwordTextBox = UIHelper.FindChild<PasswordBox>(customDialog, "AdminPasswordTextBox");
                        if (passwordTextBox != null)
                        {
                            passwordTextBox.Focus();
                        }
                    }else if (customDialog.Name.Equals("BCAppLicenseCustomDialog"))
                    {                       
                        var textBox = UIHelper.FindChild<TextBox>(customDialog, "AppLicenseKeyTextBox");
                        if (textBox != null)
                        {
                            textBox.Focus();
                        }   
                    }                    
                }
            };
            DialogManager.DialogOpened += dialogManagerOnDialogOpened;

            EventHandler<DialogStateChangedEventArgs> dialogManagerOnDialogClosed = null;
            dialogManagerOnDialogClosed = (object o, DialogStateChangedEventArgs args) =>
            {
                DialogManager.DialogClosed -= dialogManagerOnDialogClosed;
            };
            DialogManager.DialogClosed += dialogManagerOnDialogClosed;

            // show custom dialog and waits until user closes it
            var dialog = (CustomDialog)Resources[customDialogName];
            // A dialog that is already shown is not shown twice; the call returns without
            // awaiting.
            if(dialog.IsVisible)
            {
                return;
            }
            await DialogManager.ShowMetroDialogAsync(MainWindowViewModel.Instance.MainWindow, dialog);            
            // Execution resumes here only after the dialog has been removed from the window.
            await dialog.WaitUntilUnloadedAsync();            
        }
        
        private async Task HideDialog(object sender)
        {       
            // Any button inside a dialog can close it, because the dialog is found by walking up
            // from the clicked control.
            var dialog = MahApps.Metro.Controls.TreeHelper.TryFindParent<BaseMetroDialog>(sender as DependencyObject);
            await DialogManager.HideMetroDialogAsync(MainWindowViewModel.Instance.MainWindow, dialog);
        }

        private void AdminPasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = (sender as PasswordBox);

            // Clearing the box also clears the error message.
            if (String.IsNullOrEmpty(passwordBox.Password))
            {
                MainWindowViewModel.Instance.LoginErrorMessage = "";
            }
            else
            {
                string password = passwordBox.Password;
                PasswordUtil passUtil = new PasswordUtil();
                // The typed text is hashed and compared with the stored hash on every change, so
                // login succeeds as soon as the full password has been typed.
                if (passUtil.hashCode(password).Equals(MainWindowViewModel.Instance.AppPassword))
                {
                    MainWindowViewModel.Instance.LoadSystemAdapters();                    
                    MainWindowViewModel.Instance.LoginErrorMessage = "";                    
                    HideDialog(sender);
                    // Emptying the box readies it for the next login; this fires PasswordChanged
                    // again and takes the empty branch.
                    passwordBox.Password = "";
                }else
                {
                    //only display for a valid password entry of 3 or more characters
                    if(password.Length >= 3)
                    {
                        MainWindowViewModel.Instance.LoginErrorMessage = "Invalid password.";
                    }
                }
            }
        }

        private async void CloseCustomDialogButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to find or hide the dialog is swallowed, so a repeated click does
                // nothing.
                await HideDialog(sender);
            }
            catch (Exception)
            {
                //ignore if previously not found / already closed
            }
        }
        private async void ClosePasswordDialogButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await HideDialog(sender);
                // Dismissing the password dialog also hides the main window, so closing the login
                // does not leave the window visible.
                Hide();
            }
            catch (Exception)
            {
                //ignore if previously not found / already closed
            }
        }
        private void ConfirmNewPasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = (sender as PasswordBox);
            // Both password boxes share this handler and are told apart by Name. An emptied box
            // empties the stored value too.
            string text = passwordBox.Password;
            if (passwordBox.Name.Equals("NewPasswordTextBox"))
            {
                newPassword = text;
            }
            else
            {
                confirmNewPassword = text;
            }
        }
      
        private void SaveNewPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // If either box is empty, the code falls through to the mismatch message: new "abc"
            // with confirm "" shows the same text as "abc" against "abd".
            if (!String.IsNullOrEmpty(newPassword) && !String.IsNullOrEmpty(confirmNewPassword))
            {
                if (newPassword.Equals(confirmNewPassword))
                {
                    if (MainWindowViewModel.Instance.UpdatedAppPasswordTo(newPassword))
                    {
                        // Reuses the close handler, so a successful change closes the dialog and
                        // hides the window.
                        ClosePasswordDialogButton_Click(sender, e);
                        MainWindowViewModel.Instance.LoginErrorMessage = "";
                    }
                    else
                    {
                        MainWindowViewModel.Instance.LoginErrorMessage = "Unable to change password, please try again.";
                    }
                }
                else
                {
                    MainWindowViewModel.Instance.LoginErrorMessage = "The password and confirmation password do not match.";
                }
            }
            else
            {
                MainWindowViewModel.Instance.LoginErrorMessage = "The password and confirmation password do not match.";
            }
        }

        void SaveNetworkProxyButton_Click(object sender, RoutedEventArgs e)
        {
            var dbUtils = new BCDBUtils();
            // The proxy is stored from the bound view-model value, then the dialog closes.
            dbUtils.SavePropertyInBCSetting(BCConstants.NETWORK_PROXY, MainWindowViewModel.Instance.NetworkProxy);
            this.HideDialog(sender);
        }

        /// <summary>
        /// Runs on the UI dispatcher so callers on any thread can use it. interval is in seconds
        /// and stored in milliseconds: 5 becomes 5000. The interval is set even when an empty
        /// message or a missing flyout returns early.
        /// </summary>
        public void ToggleFlyout(string message, FlyoutMessageStyle style = FlyoutMessageStyle.Error, int interval = 5)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                MainWindowViewModel.Instance.FlyoutDismissInterval = interval * 1000; //time is in second
                var flyout = this.Flyouts.Items[0] as Flyout;
                if (flyout == null)
                    return;

                if (String.IsNullOrEmpty(message))
                    return;

                this.ErrorCotent.Text = message;

                if (style == FlyoutMessageStyle.Error)
                {
                    flyout.Background = Brushes.Red;
                } else if (style == FlyoutMessageStyle.Warning)
                {                    
                    // Opaque custom color for warnings; every other style except Error falls to
                    // green.
                    flyout.Background = new SolidColorBrush(Color.FromArgb(255, 248, 167, 27));
                }else
                { 
                    flyout.Background = Brushes.Green;
                }
                
                // Toggles rather than opens: a call while the flyout is open closes it, with the
                // new text and color already applied.
                flyout.IsOpen = !flyout.IsOpen;                
            });
        }
        
        private void SaveLicenseKeyButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing entered means no licensing attempt is started.
            if (String.IsNullOrEmpty(MainWindowViewModel.Instance.UserEnteredlicenseKey))
            {
                return;
            }

            MainWindowViewModel.Instance.StartLicensing();
        }

        /**
         * Handles deactivation of license
         */
        private void DeactivateLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes only when the user confirms and deactivation reports success.
            var result = MessageBox.Show("Are you sure you want to deactivate the license?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if(result == MessageBoxResult.Yes)
            {
                if (MainWindowViewModel.Instance.DeactivateLicense())
                {
                    HideDialog(sender);
                }
            }            
        }
    }
}
