namespace CalviZo.Views
{
    partial class CommSettingsView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this._ctrlConsoleSerialPort = new System.Windows.Forms.ComboBox();
            this._ctrlRtuNumber = new System.Windows.Forms.TextBox();
            System.Windows.Forms.Label label7 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this._ctrlRS485SerialPort = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this._ctrlRS485Protocol = new System.Windows.Forms.ComboBox();
            System.Windows.Forms.Label label6 = new System.Windows.Forms.Label();
            this._ctrlPollingPeriod = new System.Windows.Forms.TextBox();
            System.Windows.Forms.Label label8 = new System.Windows.Forms.Label();
            this._btnSave = new System.Windows.Forms.Button();
            this._btnConsoleConnect = new System.Windows.Forms.Button();
            this._btnRS485Connect = new System.Windows.Forms.Button();
            this._btnConsoleDisconnect = new System.Windows.Forms.Button();
            this._btnRS485Disconnect = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this._btnReadRtu = new System.Windows.Forms.Button();
            this._btnSetRtu = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Console Serial Port";
            // 
            // _ctrlConsoleSerialPort
            // 
            this._ctrlConsoleSerialPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._ctrlConsoleSerialPort.FormattingEnabled = true;
            this._ctrlConsoleSerialPort.Location = new System.Drawing.Point(150, 49);
            this._ctrlConsoleSerialPort.Name = "_ctrlConsoleSerialPort";
            this._ctrlConsoleSerialPort.Size = new System.Drawing.Size(97, 21);
            this._ctrlConsoleSerialPort.TabIndex = 1;
            this._ctrlConsoleSerialPort.SelectedIndexChanged += new System.EventHandler(this.ConsoleSerialPort_OnSelectedChanged);
            // 
            // _ctrlRtuNumber
            // 
            this._ctrlRtuNumber.Location = new System.Drawing.Point(150, 103);
            this._ctrlRtuNumber.MaxLength = 3;
            this._ctrlRtuNumber.Name = "_ctrlRtuNumber";
            this._ctrlRtuNumber.Size = new System.Drawing.Size(51, 20);
            this._ctrlRtuNumber.TabIndex = 26;
            this._ctrlRtuNumber.Text = "1";
            this._ctrlRtuNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this._ctrlRtuNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IntegerNumber_OnEditKeyPress);
            this._ctrlRtuNumber.Leave += new System.EventHandler(this.RtuNumber_OnLeave);
            // 
            // label7
            // 
            label7.ForeColor = System.Drawing.Color.Black;
            label7.Location = new System.Drawing.Point(16, 98);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(112, 28);
            label7.TabIndex = 27;
            label7.Text = "Modbus RTU Number";
            label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(16, 79);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(91, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "RS485 Serial Port";
            // 
            // _ctrlRS485SerialPort
            // 
            this._ctrlRS485SerialPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._ctrlRS485SerialPort.FormattingEnabled = true;
            this._ctrlRS485SerialPort.Location = new System.Drawing.Point(150, 76);
            this._ctrlRS485SerialPort.Name = "_ctrlRS485SerialPort";
            this._ctrlRS485SerialPort.Size = new System.Drawing.Size(97, 21);
            this._ctrlRS485SerialPort.TabIndex = 1;
            this._ctrlRS485SerialPort.SelectedIndexChanged += new System.EventHandler(this.RS485SerialPort_OnSelectedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(16, 132);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(82, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "RS485 Protocol";
            // 
            // _ctrlRS485Protocol
            // 
            this._ctrlRS485Protocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._ctrlRS485Protocol.FormattingEnabled = true;
            this._ctrlRS485Protocol.Items.AddRange(new object[] {
            "Modbus RTU",
            "Proprietary"});
            this._ctrlRS485Protocol.Location = new System.Drawing.Point(150, 129);
            this._ctrlRS485Protocol.Name = "_ctrlRS485Protocol";
            this._ctrlRS485Protocol.Size = new System.Drawing.Size(97, 21);
            this._ctrlRS485Protocol.TabIndex = 1;
            this._ctrlRS485Protocol.SelectedIndexChanged += new System.EventHandler(this.RS485Protocol_OnSelectedIndexChanged);
            // 
            // label6
            // 
            label6.ForeColor = System.Drawing.Color.Black;
            label6.Location = new System.Drawing.Point(16, 151);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(112, 28);
            label6.TabIndex = 27;
            label6.Text = "Polling Period";
            label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _ctrlPollingPeriod
            // 
            this._ctrlPollingPeriod.Location = new System.Drawing.Point(150, 156);
            this._ctrlPollingPeriod.MaxLength = 3;
            this._ctrlPollingPeriod.Name = "_ctrlPollingPeriod";
            this._ctrlPollingPeriod.Size = new System.Drawing.Size(51, 20);
            this._ctrlPollingPeriod.TabIndex = 26;
            this._ctrlPollingPeriod.Text = "15";
            this._ctrlPollingPeriod.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this._ctrlPollingPeriod.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IntegerNumber_OnEditKeyPress);
            this._ctrlPollingPeriod.Leave += new System.EventHandler(this.PollingPeriod_OnLeave);
            // 
            // label8
            // 
            label8.ForeColor = System.Drawing.Color.Black;
            label8.Location = new System.Drawing.Point(207, 151);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(112, 28);
            label8.TabIndex = 27;
            label8.Text = "seconds";
            label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _btnSave
            // 
            this._btnSave.BackColor = System.Drawing.Color.DarkSeaGreen;
            this._btnSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F);
            this._btnSave.ForeColor = System.Drawing.SystemColors.ControlText;
            this._btnSave.Location = new System.Drawing.Point(431, 47);
            this._btnSave.Name = "_btnSave";
            this._btnSave.Size = new System.Drawing.Size(116, 36);
            this._btnSave.TabIndex = 28;
            this._btnSave.Text = "Save";
            this._btnSave.UseVisualStyleBackColor = false;
            this._btnSave.Click += new System.EventHandler(this.Save_OnClick);
            // 
            // _btnConsoleConnect
            // 
            this._btnConsoleConnect.Location = new System.Drawing.Point(253, 47);
            this._btnConsoleConnect.Name = "_btnConsoleConnect";
            this._btnConsoleConnect.Size = new System.Drawing.Size(75, 23);
            this._btnConsoleConnect.TabIndex = 28;
            this._btnConsoleConnect.Text = "Connect";
            this._btnConsoleConnect.UseVisualStyleBackColor = true;
            this._btnConsoleConnect.Click += new System.EventHandler(this.ConsoleConnect_OnClick);
            // 
            // _btnRS485Connect
            // 
            this._btnRS485Connect.Enabled = false;
            this._btnRS485Connect.Location = new System.Drawing.Point(253, 74);
            this._btnRS485Connect.Name = "_btnRS485Connect";
            this._btnRS485Connect.Size = new System.Drawing.Size(75, 23);
            this._btnRS485Connect.TabIndex = 28;
            this._btnRS485Connect.Text = "Connect";
            this._btnRS485Connect.UseVisualStyleBackColor = true;
            this._btnRS485Connect.Click += new System.EventHandler(this.RS485Connect_OnClick);
            // 
            // _btnConsoleDisconnect
            // 
            this._btnConsoleDisconnect.Enabled = false;
            this._btnConsoleDisconnect.Location = new System.Drawing.Point(334, 47);
            this._btnConsoleDisconnect.Name = "_btnConsoleDisconnect";
            this._btnConsoleDisconnect.Size = new System.Drawing.Size(75, 23);
            this._btnConsoleDisconnect.TabIndex = 28;
            this._btnConsoleDisconnect.Text = "Disconnect";
            this._btnConsoleDisconnect.UseVisualStyleBackColor = true;
            this._btnConsoleDisconnect.Click += new System.EventHandler(this.ConsoleDisconnect_OnClick);
            // 
            // _btnRS485Disconnect
            // 
            this._btnRS485Disconnect.Enabled = false;
            this._btnRS485Disconnect.Location = new System.Drawing.Point(334, 74);
            this._btnRS485Disconnect.Name = "_btnRS485Disconnect";
            this._btnRS485Disconnect.Size = new System.Drawing.Size(75, 23);
            this._btnRS485Disconnect.TabIndex = 28;
            this._btnRS485Disconnect.Text = "Disconnect";
            this._btnRS485Disconnect.UseVisualStyleBackColor = true;
            this._btnRS485Disconnect.Click += new System.EventHandler(this.RS485Disconnect_OnClick);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Black;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,                    ((byte)(204)));
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(150, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(213, 20);
            this.label3.TabIndex = 39;
            this.label3.Text = "Communications Settings";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BackColor = System.Drawing.Color.Black;
            this.pictureBox1.Image = global::CalviZo.Properties.Resources.QUALEREX_Logo;
            this.pictureBox1.Location = new System.Drawing.Point(0, -1);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(824, 42);
            this.pictureBox1.TabIndex = 40;
            this.pictureBox1.TabStop = false;
            // 
            // _btnReadRtu
            // 
            this._btnReadRtu.Enabled = false;
            this._btnReadRtu.Location = new System.Drawing.Point(253, 101);
            this._btnReadRtu.Name = "_btnReadRtu";
            this._btnReadRtu.Size = new System.Drawing.Size(75, 23);
            this._btnReadRtu.TabIndex = 28;
            this._btnReadRtu.Text = "Read RTU";
            this._btnReadRtu.UseVisualStyleBackColor = true;
            this._btnReadRtu.Click += new System.EventHandler(this.ReadRtu_OnClick);
            // 
            // _btnSetRtu
            // 
            this._btnSetRtu.Enabled = false;
            this._btnSetRtu.Location = new System.Drawing.Point(334, 101);
            this._btnSetRtu.Name = "_btnSetRtu";
            this._btnSetRtu.Size = new System.Drawing.Size(75, 23);
            this._btnSetRtu.TabIndex = 28;
            this._btnSetRtu.Text = "Set RTU";
            this._btnSetRtu.UseVisualStyleBackColor = true;
            this._btnSetRtu.Click += new System.EventHandler(this.SetRtu_OnClick);
            // 
            // CommSettingsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this._btnSetRtu);
            this.Controls.Add(this._btnReadRtu);
            this.Controls.Add(this._btnRS485Connect);
            this.Controls.Add(this._btnRS485Disconnect);
            this.Controls.Add(this._btnConsoleDisconnect);
            this.Controls.Add(this._btnConsoleConnect);
            this.Controls.Add(this._btnSave);
            this.Controls.Add(this._ctrlPollingPeriod);
            this.Controls.Add(label8);
            this.Controls.Add(label6);
            this.Controls.Add(this._ctrlRtuNumber);
            this.Controls.Add(label7);
            this.Controls.Add(this._ctrlRS485Protocol);
            this.Controls.Add(this.label5);
            this.Controls.Add(this._ctrlRS485SerialPort);
            this.Controls.Add(this.label4);
            this.Controls.Add(this._ctrlConsoleSerialPort);
            this.Controls.Add(this.label1);
            this.Name = "CommSettingsView";
            this.Size = new System.Drawing.Size(824, 500);
            this.Load += new System.EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox _ctrlConsoleSerialPort;
        private System.Windows.Forms.TextBox _ctrlRtuNumber;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox _ctrlRS485SerialPort;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox _ctrlRS485Protocol;
        private System.Windows.Forms.TextBox _ctrlPollingPeriod;
        private System.Windows.Forms.Button _btnSave;
        private System.Windows.Forms.Button _btnConsoleConnect;
        private System.Windows.Forms.Button _btnRS485Connect;
        private System.Windows.Forms.Button _btnConsoleDisconnect;
        private System.Windows.Forms.Button _btnRS485Disconnect;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button _btnReadRtu;
        private System.Windows.Forms.Button _btnSetRtu;
    }
}
