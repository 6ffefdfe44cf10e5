namespace BridgeChecker
{
    partial class About
    {
        private System.Windows.Forms.Label productLabel;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.Label licenseLabel;
        private System.Windows.Forms.Button okButton;

        private void InitializeComponent()
        {
            this.productLabel = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.licenseLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // productLabel
            // 
            this.productLabel.AutoSize = true;
            this.productLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.productLabel.Location = new System.Drawing.Point(12, 12);
            this.productLabel.Name = "productLabel";
            this.productLabel.Text = "BridgeChecker";
            // 
            // versionLabel
            // 
            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new System.Drawing.Point(12, 42);
            this.versionLabel.Name = "versionLabel";
            // 
            // licenseLabel
            // 
            this.licenseLabel.AutoSize = true;
            this.licenseLabel.Location = new System.Drawing.Point(12, 64);
            this.licenseLabel.Name = "licenseLabel";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(197, 92);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // About
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(284, 127);
            this.Controls.Add(this.productLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.licenseLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About BridgeChecker";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
