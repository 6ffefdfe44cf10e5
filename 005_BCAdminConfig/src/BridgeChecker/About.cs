/*
 * Fills the About dialog: the version line from BCUtils and the licensee from LexActivator,
 * showing the user name, else the email, only when the product is activated.
 */
using System;
using System.Windows.Forms;

namespace BridgeChecker
{
    /// <summary>
    /// The product's version and build, and whom the licence is registered to.
    /// </summary>
    public partial class About : Form
    {
        public About()
        {
            InitializeComponent();
            // With "Version 1.2" and "Build 3" the label reads "Version 1.2, Build 3".
            versionLabel.Text = string.Join(", ", BCUtils.getVersionAndBuild());
            refreshLicenseInfo();
        }

        public void refreshLicenseInfo()
        {
            string licensee = "";
            if (LexLicenseCheck.isValidProduct())
            {
                licensee = LexLicenseCheck.GetLexNameLicenseData();
                if (string.IsNullOrEmpty(licensee))
                {
                    licensee = LexLicenseCheck.GetLexEmailLicenseData();
                }
            }
            // No activation, or neither name nor email, gives "Not registered".
            licenseLabel.Text = string.IsNullOrEmpty(licensee) ? "Not registered" : "Registered to " + licensee;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
