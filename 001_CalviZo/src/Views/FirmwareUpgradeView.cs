/*
 * Lets the user pick a HEX file and a serial port, then hands both to MMARM7ISPLoader and runs its
 * Download on a background Task. Upgrade_OnClick checks the inputs, builds the loader and brackets
 * the run with OnDownloadStart and OnDownloadCompleted, which toggle the buttons and the progress
 * bar. While it runs, the loader calls back into LoaderCallbackFunc, which passes progress and
 * text to the UI and returns the stop request held in _CancelDownloading. Each method that touches
 * controls first moves itself onto the UI thread through Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;

using GalroRa.WinMLib.Loaders;

namespace CalviZo.Views
{
    public partial class FirmwareUpgradeView : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Set by Stop and read on the loader's thread inside the callback, then cleared at the
        /// start and end of each run. Stopping waits for the loader: it sees the flag only at its
        /// next callback.
        /// </summary>
        private bool _CancelDownloading;

        public FirmwareUpgradeView()
        {
            InitializeComponent();
        }

        private void OnLoad(object sender, EventArgs e)
        {
            _ctrlConsoleSerialPort.Items.Clear();
            _ctrlConsoleSerialPort.Items.AddRange(Program.DetectCommPorts());
            // If the configured name is not among the detected ports, nothing is selected and
            // Upgrade will refuse to start until the user picks one.
            _ctrlConsoleSerialPort.SelectedItem = Program.Cfg.ConsolePortName;
            _btnUpgrade.Enabled = true;
            _btnStop.Enabled = false;
        }

        #region  User events handlers
        private void Upgrade_OnClick(object sender, EventArgs e)
        {

            string hexFilePath = _ctrlHexFilePath.Text.Trim();
            if (!File.Exists(hexFilePath))
            {
                System.Windows.Forms.MessageBox.Show("You should select existing HEX file at first.",
                        Program.Cfg.Title,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
                return;
            }

            // SelectedItem is null when nothing is selected, so the check below covers both an
            // empty list and no choice.
            String portName = _ctrlConsoleSerialPort.SelectedItem as string;
            if (String.IsNullOrEmpty(portName))
            {
                System.Windows.Forms.MessageBox.Show("You should select Serial Port at first.",
                        Program.Cfg.Title,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
                return;
            }

            int interPacketDelay = 20;

            // The port number is the number that ends the port name: "COM12" and "/dev/ttyS12"
            // both give 12. This parse runs outside the task's try block, so a name without a
            // numeric tail throws here on the UI thread.
            int portNumber = int.Parse(System.Text.RegularExpressions.Regex.Match(portName, @"\d+$").Value);

            MMARM7ISPLoader loader = new MMARM7ISPLoader(portNumber, interPacketDelay);

            // Subscribed before the task starts, so progress from the loader's first packet
            // already reaches the view.
            loader.CallbackLoader += LoaderCallbackFunc;

            // Created unstarted so the UI can be reset before any callback fires. Exceptions are
            // caught and written to the log, so the task itself always completes normally.
            Task downloading = new Task(() =>
            {
                try
                {
                    int resultCode = 0;

                    loader.Download(hexFilePath, out resultCode);
                    if (resultCode != 0) 
                    {
                        AddMessage(String.Format("ERROR: Loader return error: {0}", resultCode));
                    }
                }
                catch (Exception err)
                {
                    AddMessage("ERROR: Cannot call loader");
                    AddMessage(err.Message);
                    return;
                }
            });

            // Must come before Start: clearing the log after the loader began would wipe its first
            // messages.
            OnDownloadStart();

            downloading.Start();

            // The continuation runs on a pool thread whatever the outcome, so the buttons are
            // always restored and "Done." is logged even after an error.
            downloading.ContinueWith(prevTask => OnDownloadCompleted());
        }

        void OnDownloadStart()
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has run the method.
                this.Invoke(new MethodInvoker(() => OnDownloadStart()));
                return;
            }

            _btnStop.Enabled = true;
            _btnUpgrade.Enabled = false;
            _ctrlProgressBar.Enabled = true;
            _ctrlProgressBar.Value = 0;
            _ctrlMessages.Clear();
            _CancelDownloading = false;
        }

        void OnDownloadCompleted()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => OnDownloadCompleted()));
                return;
            }

            _btnStop.Enabled = false;
            _btnUpgrade.Enabled = true;
            _ctrlProgressBar.Enabled = false;
            _ctrlProgressBar.Value = 0;

            AddMessage("Done.");

            _CancelDownloading = false;
        }

        void AddMessage(string Message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => AddMessage(Message)));
                return;
            }

            // Rebuilds the whole text on each call; every message is preceded by a line break, so
            // the first line after a clear stays blank.
            string text = _ctrlMessages.Text;
            text += "\r\n";
            // Folds embedded line breaks so each message takes one line: "a\r\nb" becomes "a  b".
            text += Message.Replace("\n", " ").Replace("\r", " ");

            _ctrlMessages.Text = text;
            _ctrlMessages.SelectionStart = _ctrlMessages.Text.Length;
            _ctrlMessages.ScrollToCaret();
            _ctrlMessages.Refresh();
        }

        void UpdateDownloadProgress(int progress) 
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => UpdateDownloadProgress(progress)));
                return;
            }

            // Clamps to 0..100, the bar's default range, and only moves forward. With the bar at
            // 40, a report of 35 gives -5 and is ignored; a report of 120 becomes 100 and adds 60.
            if (progress < 0) progress = 0;
            if (progress > 100) progress = 100;

            int increment = progress - _ctrlProgressBar.Value;

            if (increment > 0)
            {
                _ctrlProgressBar.Increment(increment);
            }
        }

        void LoaderCallbackFunc(int progress, ref LoaderCallback callbackData)
        {
            // Runs on the loader's thread, and each step blocks while the UI thread handles it.
            UpdateDownloadProgress(progress);

            if (callbackData.outputMsg != null) 
            {
                AddMessage(callbackData.outputMsg);
            }

            // Written back through the ref parameter, so the loader sees the stop request once
            // this callback returns.
            callbackData.cancelRequested = ( _CancelDownloading ? 1 : 0);
     
        }

        private void Stop_OnClick(object sender, EventArgs e)
        {
            _CancelDownloading = true;
        }

        private void OpenHexFile_OnClick(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog();

            // The box is read-only, so this dialog is the only way to set the path.
            if (_ctrlHexFilePath.Text.Length > 0)
            {
                try
                {
                    // A path that cannot be parsed is ignored and the dialog opens in its default
                    // folder.
                    ofd.InitialDirectory = Path.GetDirectoryName(_ctrlHexFilePath.Text);
                }
                catch { }
            }

            ofd.Filter = "HEX files (*.hex)|*.hex|All files (*.*)|*.*";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                _ctrlHexFilePath.Text = ofd.FileName;
            }
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button _btnOpenHexFile;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox _ctrlHexFilePath;
        private System.Windows.Forms.Button _btnStop;
        private System.Windows.Forms.Button _btnUpgrade;
        private System.Windows.Forms.GroupBox ctrlGroupFirmwareDescription;
        private System.Windows.Forms.ProgressBar _ctrlProgressBar;
        private System.Windows.Forms.TextBox _ctrlMessages;
        private System.Windows.Forms.ComboBox _ctrlConsoleSerialPort;
        private System.Windows.Forms.Label label1;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds only non-control components; child controls are disposed by
            // base.Dispose.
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
            this.label2 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this._ctrlHexFilePath = new System.Windows.Forms.TextBox();
            this._btnOpenHexFile = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this._btnStop = new System.Windows.Forms.Button();
            this._btnUpgrade = new System.Windows.Forms.Button();
            this.ctrlGroupFirmwareDescription = new System.Windows.Forms.GroupBox();
            this._ctrlProgressBar = new System.Windows.Forms.ProgressBar();
            this._ctrlMessages = new System.Windows.Forms.TextBox();
            this._ctrlConsoleSerialPort = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.ctrlGroupFirmwareDescription.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Black;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(150, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(156, 20);
            this.label2.TabIndex = 35;
            this.label2.Text = "Firmware Upgrade";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label6.Location = new System.Drawing.Point(184, 45);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(122, 20);
            this.label6.TabIndex = 41;
            this.label6.Text = "HEX File Path";
            // 
            // _ctrlHexFilePath
            // 
            this._ctrlHexFilePath.Location = new System.Drawing.Point(188, 68);
            this._ctrlHexFilePath.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this._ctrlHexFilePath.Name = "_ctrlHexFilePath";
            this._ctrlHexFilePath.ReadOnly = true;
            this._ctrlHexFilePath.Size = new System.Drawing.Size(362, 20);
            this._ctrlHexFilePath.TabIndex = 40;
            // 
            // _btnOpenHexFile
            // 
            this._btnOpenHexFile.Font = new System.Drawing.Font("Arial Narrow", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._btnOpenHexFile.Image = global::CalviZo.Properties.Resources.OpenFileIcon;
            this._btnOpenHexFile.Location = new System.Drawing.Point(554, 66);
            this._btnOpenHexFile.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this._btnOpenHexFile.Name = "_btnOpenHexFile";
            this._btnOpenHexFile.Size = new System.Drawing.Size(30, 22);
            this._btnOpenHexFile.TabIndex = 42;
            this._btnOpenHexFile.Text = "...";
            this._btnOpenHexFile.UseVisualStyleBackColor = true;
            this._btnOpenHexFile.Click += new System.EventHandler(this.OpenHexFile_OnClick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pictureBox1.BackColor = System.Drawing.Color.Black;
            this.pictureBox1.Image = global::CalviZo.Properties.Resources.QUALEREX_Logo;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(600, 42);
            this.pictureBox1.TabIndex = 38;
            this.pictureBox1.TabStop = false;
            // 
            // _btnStop
            // 
            this._btnStop.BackColor = System.Drawing.Color.Salmon;
            this._btnStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._btnStop.Location = new System.Drawing.Point(130, 94);
            this._btnStop.Name = "_btnStop";
            this._btnStop.Size = new System.Drawing.Size(117, 33);
            this._btnStop.TabIndex = 43;
            this._btnStop.Text = "Stop";
            this._btnStop.UseVisualStyleBackColor = false;
            this._btnStop.Click += new System.EventHandler(this.Stop_OnClick);
            // 
            // _btnUpgrade
            // 
            this._btnUpgrade.BackColor = System.Drawing.Color.Gold;
            this._btnUpgrade.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._btnUpgrade.Location = new System.Drawing.Point(7, 94);
            this._btnUpgrade.Name = "_btnUpgrade";
            this._btnUpgrade.Size = new System.Drawing.Size(117, 33);
            this._btnUpgrade.TabIndex = 44;
            this._btnUpgrade.Text = "Upgrade";
            this._btnUpgrade.UseVisualStyleBackColor = false;
            this._btnUpgrade.Click += new System.EventHandler(this.Upgrade_OnClick);
            // 
            // ctrlGroupFirmwareDescription
            // 
            this.ctrlGroupFirmwareDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ctrlGroupFirmwareDescription.Controls.Add(this._ctrlProgressBar);
            this.ctrlGroupFirmwareDescription.Controls.Add(this._ctrlMessages);
            this.ctrlGroupFirmwareDescription.Location = new System.Drawing.Point(7, 133);
            this.ctrlGroupFirmwareDescription.Name = "ctrlGroupFirmwareDescription";
            this.ctrlGroupFirmwareDescription.Size = new System.Drawing.Size(577, 349);
            this.ctrlGroupFirmwareDescription.TabIndex = 45;
            this.ctrlGroupFirmwareDescription.TabStop = false;
            this.ctrlGroupFirmwareDescription.Text = "Messages";
            // 
            // _ctrlProgressBar
            // 
            this._ctrlProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._ctrlProgressBar.Enabled = false;
            this._ctrlProgressBar.Location = new System.Drawing.Point(7, 320);
            this._ctrlProgressBar.Name = "_ctrlProgressBar";
            this._ctrlProgressBar.Size = new System.Drawing.Size(564, 23);
            this._ctrlProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this._ctrlProgressBar.TabIndex = 1;
            // 
            // _ctrlMessages
            // 
            this._ctrlMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._ctrlMessages.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._ctrlMessages.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._ctrlMessages.Location = new System.Drawing.Point(7, 20);
            this._ctrlMessages.Multiline = true;
            this._ctrlMessages.Name = "_ctrlMessages";
            this._ctrlMessages.ReadOnly = true;
            this._ctrlMessages.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this._ctrlMessages.Size = new System.Drawing.Size(564, 294);
            this._ctrlMessages.TabIndex = 0;
            // 
            // _ctrlConsoleSerialPort
            // 
            this._ctrlConsoleSerialPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._ctrlConsoleSerialPort.FormattingEnabled = true;
            this._ctrlConsoleSerialPort.Location = new System.Drawing.Point(14, 66);
            this._ctrlConsoleSerialPort.Name = "_ctrlConsoleSerialPort";
            this._ctrlConsoleSerialPort.Size = new System.Drawing.Size(159, 21);
            this._ctrlConsoleSerialPort.TabIndex = 47;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(10, 45);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(163, 20);
            this.label1.TabIndex = 46;
            this.label1.Text = "Console Serial Port";
            // 
            // FirmwareUpgradeView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._ctrlConsoleSerialPort);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ctrlGroupFirmwareDescription);
            this.Controls.Add(this._btnStop);
            this.Controls.Add(this._btnUpgrade);
            this.Controls.Add(this._btnOpenHexFile);
            this.Controls.Add(this.label6);
            this.Controls.Add(this._ctrlHexFilePath);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Name = "FirmwareUpgradeView";
            this.Size = new System.Drawing.Size(600, 500);
            this.Load += new System.EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ctrlGroupFirmwareDescription.ResumeLayout(false);
            this.ctrlGroupFirmwareDescription.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
