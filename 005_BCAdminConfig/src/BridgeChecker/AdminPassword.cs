/*
 * Checks the typed password against the stored one and then carries out the request
 * MainForm.FormPassword holds; the dialog only hides, so one instance can be shown again. It keeps
 * at most one AdminSettings open, dropping it when that form closes.
 */
using System;
using System.Windows.Forms;

namespace BridgeChecker
{
    /// <summary>
    /// Asks the admin password and, once it is accepted, does what MainForm.FormPassword asks:
    /// "Settings" opens the admin settings, "Exit" ends the program.
    /// </summary>
    public partial class AdminPassword : Form
    {
        public delegate void DidCreatedAdminSettingsForm();
        public event DidCreatedAdminSettingsForm DidCreatedAdminSettingsFormEvent;

        private AdminSettings adminSettings;

        public AdminPassword()
        {
            InitializeComponent();
        }

        public AdminSettings GetAdminSettings()
        {
            return adminSettings;
        }

        public void resetAdminSetting()
        {
            adminSettings = null;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // An empty box is ignored and the dialog stays open.
            if (string.IsNullOrEmpty(passwordTextBox.Text))
            {
                return;
            }
            // Only the hash is compared with BCDBUtils.GetAppPassword; the box is cleared before
            // the check so neither outcome leaves the text behind.
            string hash = new PasswordUtil().hashCode(passwordTextBox.Text);
            passwordTextBox.Clear();
            if (!hash.Equals(BCDBUtils.GetAppPassword()))
            {
                Logger.Log("AdminPassword: invalid password entered");
                MessageBox.Show("Invalid password.", "BridgeChecker", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Hide();
            if ("Exit".Equals(MainForm.FormPassword))
            {
                Logger.Log("AdminPassword: exit requested");
                Application.Exit();
            }
            else if ("Settings".Equals(MainForm.FormPassword))
            {
                if (adminSettings == null)
                {
                    adminSettings = new AdminSettings();
                    // Clearing the field on close makes the next accepted password build a fresh
                    // form and raise the event again; an open form is only brought to the front.
                    adminSettings.FormClosed += (s, args) => resetAdminSetting();
                    DidCreatedAdminSettingsFormEvent?.Invoke();
                }
                adminSettings.Show();
                adminSettings.Activate();
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            passwordTextBox.Clear();
            Hide();
        }
    }
}
