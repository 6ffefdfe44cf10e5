namespace BridgeChecker
{
    partial class AdminSettings
    {
        private System.Windows.Forms.DataGridView adaptersGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn typeColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn categoryColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn orderColumn;
        private System.Windows.Forms.GroupBox rulesGroupBox;
        private System.Windows.Forms.FlowLayoutPanel rulesPanel;
        private System.Windows.Forms.Label usbActionLabel;
        private System.Windows.Forms.ComboBox usbActionComboBox;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button closeButton;

        private void InitializeComponent()
        {
            this.adaptersGridView = new System.Windows.Forms.DataGridView();
            this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.typeColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.categoryColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.orderColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rulesGroupBox = new System.Windows.Forms.GroupBox();
            this.rulesPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.usbActionLabel = new System.Windows.Forms.Label();
            this.usbActionComboBox = new System.Windows.Forms.ComboBox();
            this.saveButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.adaptersGridView)).BeginInit();
            this.rulesGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // adaptersGridView
            // 
            this.adaptersGridView.AllowUserToAddRows = false;
            this.adaptersGridView.AllowUserToDeleteRows = false;
            this.adaptersGridView.AutoGenerateColumns = false;
            this.adaptersGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                this.nameColumn, this.typeColumn, this.categoryColumn, this.orderColumn});
            this.adaptersGridView.Location = new System.Drawing.Point(12, 12);
            this.adaptersGridView.Name = "adaptersGridView";
            this.adaptersGridView.Size = new System.Drawing.Size(660, 200);
            this.adaptersGridView.TabIndex = 0;
            this.adaptersGridView.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.adaptersGridView_DataError);
            // 
            // nameColumn
            // 
            this.nameColumn.DataPropertyName = "AdapterName";
            this.nameColumn.HeaderText = "Adapter Name";
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.ReadOnly = true;
            this.nameColumn.Width = 300;
            // 
            // typeColumn
            // 
            this.typeColumn.DataPropertyName = "AdapterType";
            this.typeColumn.HeaderText = "Adapter Type";
            this.typeColumn.Name = "typeColumn";
            this.typeColumn.Width = 130;
            // 
            // categoryColumn
            // 
            this.categoryColumn.DataPropertyName = "AdapterCategory";
            this.categoryColumn.HeaderText = "Adapter Category";
            this.categoryColumn.Name = "categoryColumn";
            this.categoryColumn.Width = 130;
            // 
            // orderColumn
            // 
            this.orderColumn.DataPropertyName = "Order";
            this.orderColumn.HeaderText = "Order";
            this.orderColumn.Name = "orderColumn";
            this.orderColumn.ReadOnly = true;
            this.orderColumn.Width = 55;
            // 
            // rulesGroupBox
            // 
            this.rulesGroupBox.Controls.Add(this.rulesPanel);
            this.rulesGroupBox.Location = new System.Drawing.Point(12, 220);
            this.rulesGroupBox.Name = "rulesGroupBox";
            this.rulesGroupBox.Size = new System.Drawing.Size(660, 240);
            this.rulesGroupBox.Text = "Policy rules";
            // 
            // rulesPanel
            // 
            this.rulesPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.rulesPanel.Location = new System.Drawing.Point(6, 19);
            this.rulesPanel.Name = "rulesPanel";
            this.rulesPanel.Size = new System.Drawing.Size(648, 215);
            // 
            // usbActionLabel
            // 
            this.usbActionLabel.AutoSize = true;
            this.usbActionLabel.Location = new System.Drawing.Point(12, 473);
            this.usbActionLabel.Name = "usbActionLabel";
            this.usbActionLabel.Text = "USB adapters:";
            // 
            // usbActionComboBox
            // 
            this.usbActionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.usbActionComboBox.Location = new System.Drawing.Point(100, 470);
            this.usbActionComboBox.Name = "usbActionComboBox";
            this.usbActionComboBox.Size = new System.Drawing.Size(120, 21);
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(516, 468);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.Text = "Save";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(597, 468);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.Text = "Close";
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // AdminSettings
            // 
            this.ClientSize = new System.Drawing.Size(684, 503);
            this.Controls.Add(this.adaptersGridView);
            this.Controls.Add(this.rulesGroupBox);
            this.Controls.Add(this.usbActionLabel);
            this.Controls.Add(this.usbActionComboBox);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "AdminSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BridgeChecker Settings";
            this.Activated += new System.EventHandler(this.AdminSettings_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.adaptersGridView)).EndInit();
            this.rulesGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
