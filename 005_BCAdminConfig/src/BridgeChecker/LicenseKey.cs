/*
 * Lets the user activate or deactivate the product licence through the LexActivator wrapper calls,
 * and mirrors the result in the local settings database. When the form is shown, it asks whether
 * the product is activated, then fills the registration label and enables Deactivate to match.
 * Activate runs the activation call on a worker thread, retrying once on status 1, and hands the
 * result back to the UI thread with BeginInvoke. A successful activation writes the owner to
 * LicenseTable, removes two stored settings and closes the form. Deactivate runs synchronously,
 * blanks the LicenseTable columns and removes the same settings.
 */
#region

using System;
using System.Collections;
using System.ComponentModel;
using System.Data.OleDb;
using System.Drawing;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using BridgeChecker.Properties;
using Cryptlex;

#endregion

namespace BridgeChecker
{
    public class LicenseKey : Form
    {
        /// <summary>
        /// Shared data folder under CommonApplicationData; static so the database path below can be
        /// built from it before any instance exists.
        /// </summary>
        public static string pathOfAppDataFolder =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MireTor/BridgeChecker";

        public static string pathOfDB = pathOfAppDataFolder + "/settings.mdb";

        private readonly string deactivation_error_message =
            "Unable to deactivate, may be no more deactivation's are allowed.\nPlease try again or contact support.";

        private readonly OleDbConnection myConnection = new OleDbConnection(
            "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + pathOfDB + ";Jet OLEDB:Database Password=Password;");

        /// <summary>
        /// These three feed the UPDATE statements, but this form assigns them only in
        /// deactivateButton_Click, so an activation writes whatever that last left (empty strings,
        /// or "none" for versionNumber).
        /// </summary>
        private string expirationDate = "";
        private string licenseType = "";
        private string versionNumber = "";
        private IContainer components;
        private Button button1;
        private Button deactivateButton;
        private GroupBox groupBox1;
        private PictureBox pictureBox1;
        private Label registrationInfoLabel;
        private TextBox textBox1;

        public LicenseKey()
        {
            InitializeComponent();

            // The spinner stays hidden until an activation or deactivation is in progress.
            pictureBox1.Hide();

            // The activation check waits for Shown, so the form is already on screen while the
            // library is queried.
            Shown += Form1_Shown;
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            // A return of 0 is treated as activated; any other value leaves Deactivate disabled.
            int isActivateProduct = LexActivator.IsProductActivated();
            if (isActivateProduct == 0)
            {
                string lexLicenseNameData = LexLicenseCheck.GetLexNameLicenseData();
                string lexLicenseEmailData = LexLicenseCheck.GetLexEmailLicenseData();

                // The owner name is preferred and the email is the fallback, so the label can read
                // just "Registered To: " if both are empty.
                registrationInfoLabel.Text = "Registered To: " +
                                             (!string.IsNullOrEmpty(lexLicenseNameData)
                                                  ? lexLicenseNameData
                                                  : lexLicenseEmailData);
                deactivateButton.Enabled = true;
                return;
            }

            deactivateButton.Enabled = false;
        }

        private void Log(string toLog)
        {
            // Every message, including success notes, goes through the logger's error method.
            Logger.LogError(toLog);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Only an empty box is rejected here; a whitespace-only key passes and is trimmed to
            // empty before activation.
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                return;
            }

            pictureBox1.Visible = true;
            pictureBox1.Show();
            // Refresh paints the spinner at once, before the worker thread starts the slow call.
            pictureBox1.Refresh();
            // A separate thread keeps the form responsive while activation contacts the licensing
            // service.
            var th = new Thread(startLicensing);
            th.Start();
        }

        private void startLicensing()
        {
            // This default is sent as extra data if the user or machine name lookup throws.
            var extraData = "Not Available";
            try
            {
                string userName = WindowsIdentity.GetCurrent().Name;
                string computerName = SystemInformation.ComputerName;
                extraData = "usernamne:" + userName + ", systemname:" + computerName;
            }
            catch (Exception e)
            {
                Log(e.StackTrace);
            }

            Log("Extra activation data is :" + extraData);

            Log("Provided License Key length is :" + textBox1.Text.Length);
            LicenseInfo licenseInfo = LexLicenseCheck.ActivateProductNew(textBox1.Text.Trim(), extraData, false);
            // Only status 1 gets a second attempt, after a 200 ms pause. If the retry also fails,
            // that second result is what the user sees. Every other status is passed on untouched.
            if (licenseInfo.statusCode == 1) // Received failed response one more time
            {
                Log(
                    "First attempt received failed response, might be some temporary issue so let's try one more time.......");
                try
                {
                    Thread.Sleep(200);
                }
                catch
                {
                }
                licenseInfo = LexLicenseCheck.ActivateProductNew(textBox1.Text.Trim(), extraData, false);
            }
            // The result handler updates controls, so it is queued onto the UI thread; the worker
            // thread ends right after queuing.
            BeginInvoke((MethodInvoker) delegate { receivedLicenseActivationResponse(licenseInfo); });
        }

        /// <summary>
        /// Any status other than LA_OK ends in a message box and an early return. The finally block
        /// hides the spinner on every path, including exceptions.
        /// </summary>
        private void receivedLicenseActivationResponse(LicenseInfo licenseInfo)
        {
            try
            {
                int status = licenseInfo.statusCode;
                if (licenseInfo.statusCode != LexActivator.LA_OK)
                {
                    Logger.LogError("LicenseCheck: Error activating the product (status code=" +
                                    licenseInfo.statusCode + "): " + licenseInfo.errorMessage);
                    
                    // The library's own error text is shown when present, otherwise a generic hint
                    // about the key and connectivity.
                    string toDisplay = !string.IsNullOrEmpty(licenseInfo.errorMessage) ? licenseInfo.errorMessage : "Unable to active, please make sure Product key is valid and Internet is rechable.. ";
                    
                    // Give some details of error code to the user..
                    if (status == -100)
                    {
                        toDisplay =
                            "Bridgechecker is already registered to different License key.\nPlease deactivate first using Deactivate button to process further.";

                        MessageBox.Show(toDisplay);
                    }
                    else if (status == -101)
                    {
                        MessageBox.Show(toDisplay);                        
                    }
                    else
                    {
                        MessageBox.Show(toDisplay);                        
                    }
                    return;
                }

                Log("Product Activation Successful...");
                Log("Got license owner name as :" + licenseInfo.ownerName);

                // saveLicenseInfo closes the form in its finally block; the settings removal below
                // still runs afterward in this same call.
                saveLicenseInfo(licenseInfo);

                var db = new BCDBUtils();
                var argsSettings = new ArrayList();

                // After a successful activation, the stored retry count and licence key settings
                // are deleted.
                argsSettings.Add(BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT);
                argsSettings.Add(BCConstants.LICENSE_KEY);
                db.removeSettings(argsSettings);
            }
            catch (Exception ex)
            {
                Log("Got exception during activation: " + ex.Message);
                Log(ex.StackTrace);
                MessageBox.Show("Unable to process activation or deactivation.\nPlease try again or contact support.",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally // This is executed always irrespective of exception or continuous working....
            {
                pictureBox1.Hide();
            }
        }

        private void saveLicenseInfo(LicenseInfo infoToSave)
        {
            try
            {
                string toSaveToDisplay = !string.IsNullOrEmpty(infoToSave.ownerName)
                                             ? infoToSave.ownerName
                                             : infoToSave.email;

                if (string.IsNullOrEmpty(toSaveToDisplay))
                {
                    toSaveToDisplay = "Not Available";
                }

                registrationInfoLabel.Text = "Registered To: " + toSaveToDisplay;
                deactivateButton.Enabled = true;

                // The UPDATE has no WHERE clause, so every row of LicenseTable is overwritten.
                // Only the name has its quotes doubled (O'Neil becomes O''Neil); the other three
                // values go in as they are.
                String st = "UPDATE LicenseTable SET ownName = '"
                            + toSaveToDisplay.Replace("'", "''")
                            + "', expDate = '"
                            + expirationDate
                            + "', verType = '"
                            + versionNumber
                            + "', licType = '"
                            + licenseType
                            + "'";

                var dbe = new BCDBUtils();
                dbe.ExecuteUpdateQuery(st);

                MessageBox.Show("Key registered successfully!", "Success", MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                textBox1.Clear();
            }
            catch (Exception ex)
            {
                // Any failure here shows its message, and the finally block still closes the form.
                MessageBox.Show("Unable to update key information. Reason: " + ex.Message);
            }
            finally
            {
                try
                {
                    if (myConnection != null)
                    {
                        myConnection.Close();
                    }
                }
                catch
                {
                }

                // The form closes whether the save succeeded or not.
                Close();
            }
        }

        /// <summary>
        /// Runs on the UI thread. A return of 0 means success, 1 gets the exhausted-count message
        /// and any other value gets the generic deactivation error.
        /// </summary>
        private void deactivateButton_Click(object sender, EventArgs e)
        {
            pictureBox1.Show();
            int retValue = LexLicenseCheck.DeactivateProduct();
            if (retValue == 0)
            {
                registrationInfoLabel.Text = "Not Registered";
                deactivateButton.Enabled = false;
                try
                {
                    // deactivation success...
                    String st = "";
                    string ownNameNew = "";
                    // Resetting the fields also affects the next activation, which writes these
                    // same blank values and "none".
                    expirationDate = "";
                    versionNumber = "none";
                    licenseType = "";

                    // The same table-wide UPDATE, this time blanking every licence column.
                    st = "UPDATE LicenseTable SET ownName = '"
                         + ownNameNew
                         + "', expDate = '"
                         + expirationDate
                         + "', verType = '"
                         + versionNumber
                         + "', licType = '"
                         + licenseType
                         + "'";
                    var db = new BCDBUtils();
                    db.ExecuteUpdateQuery(st);

                    // remove invalid license indicator...
                    var args = new ArrayList();

                    args.Add(BCConstants.LICENSE_KEY_ACTIVATION_RETRY_COUNT);
                    args.Add(BCConstants.LICENSE_KEY);
                    db.removeSettings(args);
                }
                catch (Exception ourEx)
                {
                    // Database errors are only logged; the label and button already show the
                    // unregistered state.
                    Log("Unable to delete license details from license table..." + ourEx.Message);
                    Log(ourEx.StackTrace);
                }
            }
            else if (retValue == 1)
            {
                MessageBox.Show(
                    "Unable to deactive, may be deactivation count is exhausted. Please contact support.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show(deactivation_error_message, "Error", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            // The spinner is hidden after all three outcomes.
            pictureBox1.Hide();
        }

        /// <summary>
        ///Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container holds designer-created components and is disposed only on
            // an explicit Dispose, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof (LicenseKey));
            groupBox1 = new GroupBox();
            textBox1 = new TextBox();
            button1 = new Button();
            pictureBox1 = new PictureBox();
            deactivateButton = new Button();
            registrationInfoLabel = new Label();
            groupBox1.SuspendLayout();
            ((ISupportInitialize) (pictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.BackColor = Color.Lavender;
            groupBox1.Controls.Add(textBox1);
            groupBox1.Controls.Add(button1);
            groupBox1.Location = new Point(12, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(404, 75);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            // 
            // textBox1
            // 
            textBox1.Location = new Point(14, 16);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(376, 20);
            textBox1.TabIndex = 0;
            // 
            // button1
            // 
            button1.Location = new Point(161, 43);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 1;
            button1.Text = "Activate";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Resources.ajax_loader__1_;
            pictureBox1.Location = new Point(12, 95);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(20, 18);
            pictureBox1.TabIndex = 3;
            pictureBox1.TabStop = false;
            // 
            // deactivateButton
            // 
            deactivateButton.Location = new Point(326, 93);
            deactivateButton.Name = "deactivateButton";
            deactivateButton.Size = new Size(75, 23);
            deactivateButton.TabIndex = 2;
            deactivateButton.Text = "Deactivate";
            deactivateButton.UseVisualStyleBackColor = true;
            deactivateButton.Click += deactivateButton_Click;
            // 
            // registrationInfoLabel
            // 
            registrationInfoLabel.AutoEllipsis = true;
            registrationInfoLabel.AutoSize = true;
            registrationInfoLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point,
                                                  ((byte) (0)));
            registrationInfoLabel.Location = new Point(38, 95);
            registrationInfoLabel.MaximumSize = new Size(289, 19);
            registrationInfoLabel.MinimumSize = new Size(289, 19);
            registrationInfoLabel.Name = "registrationInfoLabel";
            registrationInfoLabel.Size = new Size(289, 19);
            registrationInfoLabel.TabIndex = 3;
            registrationInfoLabel.Text = "Not Registered";
            registrationInfoLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // LicenseKey
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Lavender;
            ClientSize = new Size(428, 122);
            Controls.Add(pictureBox1);
            Controls.Add(registrationInfoLabel);
            Controls.Add(deactivateButton);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = ((Icon) (resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LicenseKey";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Enter License Key";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((ISupportInitialize) (pictureBox1)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
