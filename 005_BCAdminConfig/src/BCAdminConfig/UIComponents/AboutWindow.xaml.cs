using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Collections;
using System.Diagnostics;
using BridgeChecker;
using MahApps.Metro.Controls;

namespace BCAdminConfig.UIComponents
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : MetroWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void AboutBCWindow_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateVersionDetails();
            PopulateLicenseDetails();           
        }

        private void PopulateVersionDetails()
        {
            // The text is filled only when the window's own assembly is found; the assembly is not
            // read any further.
            Assembly assembly = System.Reflection.Assembly.GetAssembly(this.GetType());

            if (assembly != null)
            {
                VersionInfo.Text = string.Join(",", BCUtils.getVersionAndBuild().ToArray());
                CopyRightInfo.Text = "©" + DateTime.Now.Year + " MireTor LLC. All Rights Reserved.";                
            }
        }


        private void PopulateLicenseDetails()
        {
            // This default stays when the product check fails or throws.
            string tempText = "Unregistered, for personal and non-commercial use only.";
            try
            {
                if (LexLicenseCheck.isValidProduct())
                {
                    Logger.Log("Application is properly registered...");
                    var nameInLicense = LexLicenseCheck.GetLexNameLicenseData();
                    var emailInLicense = LexLicenseCheck.GetLexEmailLicenseData();
                    // The licensed name is preferred, and the email is used when the name is
                    // empty: an empty name with email "a@b" shows "Registered to a@b."
                    tempText = string.IsNullOrEmpty(nameInLicense) ? emailInLicense : nameInLicense;
                    tempText = "Registered to " + tempText + ".";
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
            finally
            {
                // Setting the text in finally fills the label even when the license check throws.
                OwnerShipInfoText.Text = tempText;
            }
        }
        private void AboutBCLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops the hyperlink from navigating on its own after the
            // process start.
            e.Handled = true;
        }

        private void TwitterBCLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
