/*
 * A settings page for the two serial links: a console port and an RS485 port that talks Modbus RTU
 * or a proprietary protocol. On load it fills the port lists from the detected ports and the
 * fields from Program.Cfg. It sets the buttons from the device's current connection state. Connect
 * and Disconnect handlers open or close each link through Program.ChaDev and log each step to the
 * main window. The RTU read and set buttons depend on both the chosen protocol and console
 * readiness, so every handler that changes the console state re-runs the protocol handler to
 * refresh them.
 */
using System;
using System.Windows.Forms;

namespace CalviZo.Views
{
    public partial class CommSettingsView : UserControl
    {
        public CommSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs once the control is loaded, so the view always starts from the saved configuration
        /// and the live device state rather than the designer defaults.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            _ctrlConsoleSerialPort.Items.Clear();
            // Each list gets its own call to DetectCommPorts; the configured name is then selected
            // only if it appears among the detected names.
            _ctrlConsoleSerialPort.Items.AddRange(Program.DetectCommPorts());
            // Setting SelectedItem can raise the selection-changed handlers, which set the connect
            // buttons; the readiness checks below run afterwards and set them again.
            _ctrlConsoleSerialPort.SelectedItem = Program.Cfg.ConsolePortName;

            _ctrlRS485SerialPort.Items.Clear();
            _ctrlRS485SerialPort.Items.AddRange(Program.DetectCommPorts());
            _ctrlRS485SerialPort.SelectedItem = Program.Cfg.RS485PortName;
            // Selecting the protocol raises RS485Protocol_OnSelectedIndexChanged, which sets the
            // RTU controls from this choice and the console state.
            _ctrlRS485Protocol.SelectedItem = Program.Cfg.RS485Protocol;
            _ctrlRtuNumber.Text = Program.Cfg.Rtu.ToString();

            _ctrlPollingPeriod.Text = Program.Cfg.PollingPeriod.ToString();

            // A link left open by an earlier visit to this page shows Disconnect enabled and
            // Connect disabled.
            if (Program.ChaDev.IsConsoleReady) {
                _btnConsoleConnect.Enabled = false;
                _btnConsoleDisconnect.Enabled = true;
            }
            else {
                _btnConsoleConnect.Enabled = true;
                _btnConsoleDisconnect.Enabled = false;
            }

            if (Program.ChaDev.IsProtoPortReady) {
                _btnRS485Connect.Enabled = false;
                _btnRS485Disconnect.Enabled = true;
            }
            else {
                _btnRS485Connect.Enabled = true;
                _btnRS485Disconnect.Enabled = false;
            }
        }

        /// <summary>
        /// Shared KeyPress filter for the RTU and polling fields: control keys such as Backspace
        /// pass, digits pass, and any other key is swallowed by setting Handled.
        /// </summary>
        private void IntegerNumber_OnEditKeyPress(object sender, KeyPressEventArgs e)
        {
            if (Char.IsControl(e.KeyChar) == false) {
                if (Char.IsDigit(e.KeyChar) == false) {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Copies every field into Program.Cfg and then calls SaveConfig, so the write holds the
        /// whole page. A port list with nothing selected stores null, because the 'as string' cast
        /// gives null.
        /// </summary>
        private void Save_OnClick(object sender, EventArgs e)
        {
            Program.Cfg.ConsolePortName = _ctrlConsoleSerialPort.SelectedItem as string;
            Program.Cfg.RS485PortName = _ctrlRS485SerialPort.SelectedItem as string;

            Program.Cfg.RS485Protocol = _ctrlRS485Protocol.SelectedItem as string;
            Program.Cfg.Rtu = Int32.Parse( _ctrlRtuNumber.Text );
            Program.Cfg.PollingPeriod = Int32.Parse(_ctrlPollingPeriod.Text);
            
            Program.Cfg.SaveConfig();

            MessageBox.Show("Configuration Saved Successfully!",
                            Program.Cfg.Title,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Runs when focus leaves the RTU box. An invalid value shows an error and pulls focus back
        /// so it can be corrected. Example: the box allows three characters, so "300" can be typed
        /// but fails the range check.
        /// </summary>
        private void RtuNumber_OnLeave(object sender, EventArgs e)
        {
            if (!IsValidDeviceRtuNumber()) {
                MessageBox.Show("RTU Number is incorrect. It should be in range [1..255].",
                                Program.Cfg.Title,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                _ctrlRtuNumber.Focus();
            }
        }

        private bool IsValidDeviceRtuNumber()
        {
            // Empty text fails, and so does pasted text that is not a number: a paste passes the
            // key filter.
            int value;
            if (!int.TryParse(_ctrlRtuNumber.Text, out value) || value < 1 || value > 255) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as the RTU check. For example, "0" is rejected and "15", the designer
        /// default, is accepted.
        /// </summary>
        private void PollingPeriod_OnLeave(object sender, EventArgs e)
        {
            if (!IsValidPollingPeriod()) {
                MessageBox.Show("Polling Period is incorrect. It should be in range [1..3600].",
                                Program.Cfg.Title,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                _ctrlPollingPeriod.Focus();
            }
        }

        private bool IsValidPollingPeriod()
        {
            int value;
            // TryParse fails on empty or non-numeric text, so the range test only runs on a parsed
            // number.
            if (!int.TryParse(_ctrlPollingPeriod.Text, out value) || value < 1 || value > 3600) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the console link on the selected port. A null selection means no port was chosen,
        /// so it stops with a prompt before touching the device.
        /// </summary>
        private void ConsoleConnect_OnClick(object sender, EventArgs e)
        {
            string portName = _ctrlConsoleSerialPort.SelectedItem as string;
            if (portName == null) {
                MessageBox.Show("Please select the console serial port before connecting."
                                , Program.Cfg.Title
                                ,MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Program.MainWindow.Log("Connecting CONSOLE on port {0} ...", portName);
            // The wait cursor is set and DoEvents lets the UI repaint and show it, along with the
            // log line, before the connect call blocks the UI thread.
            Program.MainWindow.Cursor = Cursors.WaitCursor;
            Application.DoEvents();
            try {

                Program.ChaDev.ConnectConsole(portName);
                // Readiness is checked after the connect call returns. When the console is not
                // ready, DisconnectConsole runs so the port is closed again and a later retry
                // starts from a closed state.
                if (Program.ChaDev.IsConsoleReady) {
                    MessageBox.Show("Console Connected."
                                    , Program.Cfg.Title
                                    , MessageBoxButtons.OK, MessageBoxIcon.Information);
                    _btnConsoleConnect.Enabled = false;
                    _btnConsoleDisconnect.Enabled = true;
                    _ctrlConsoleSerialPort.Enabled = false;
                    Program.MainWindow.Log("CONSOLE Connected.");
                }
                else {
                    MessageBox.Show("Console Not Connected.\nPossible Board is not connected or wrong firmware loaded."
                                    , Program.Cfg.Title
                                    ,MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Program.MainWindow.Log("ERROR: Console Not Connected.");
                    Program.MainWindow.Log("ERROR: Possible Board is not connected or wrong firmware loaded.");
                    Program.ChaDev.DisconnectConsole();
                    Program.MainWindow.Log("CONSOLE Disconnected.");
                }
            }
            catch (Exception ex) {
                Program.MainWindow.Log("ERROR: Open CONSOLE Port Failed.");
                Program.MainWindow.Log("ERROR: {0}", ex.Message);
                Program.MainWindow.Log("ERROR: {0}", ex.StackTrace);
            }
            // Re-evaluates the RTU controls, which depend on console readiness. The handler
            // ignores its arguments, so passing nulls is fine.
            RS485Protocol_OnSelectedIndexChanged(null, null);

            Program.MainWindow.Cursor = Cursors.Arrow;
        }

        private void ConsoleDisconnect_OnClick(object sender, EventArgs e)
        {
            // After closing, the port list is unlocked again and the RTU controls are refreshed,
            // which disables them because the console is no longer ready.
            Program.ChaDev.DisconnectConsole();
            _ctrlConsoleSerialPort.Enabled = true;
            _btnConsoleConnect.Enabled = true;
            _btnConsoleDisconnect.Enabled = false;
            RS485Protocol_OnSelectedIndexChanged(null, null);
            Program.MainWindow.Log("CONSOLE Disconnected.");
        }

        private void ConsoleSerialPort_OnSelectedChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected; both buttons are then disabled, so
            // neither action can start without a port.
            if (_ctrlConsoleSerialPort.SelectedIndex < 0) {
                _btnConsoleConnect.Enabled = false;
                _btnConsoleDisconnect.Enabled = false;
                return;
            }

            if (Program.ChaDev.IsConsoleReady) {
                _btnConsoleConnect.Enabled = false;
                _btnConsoleDisconnect.Enabled = true;
            }
            else {
                _btnConsoleConnect.Enabled = true;
                _btnConsoleDisconnect.Enabled = false;
            }
        }

        /// <summary>
        /// Opens the RS485 link with the selected port, protocol text and RTU number. Parsing the
        /// RTU text inside the try means a non-numeric value is logged as a failure rather than
        /// escaping the handler.
        /// </summary>
        private void RS485Connect_OnClick(object sender, EventArgs e)
        {
            string portName = _ctrlRS485SerialPort.SelectedItem as string;
            if (portName == null) {
                MessageBox.Show("Please select the RS485 serial port before connecting.",
                                Program.Cfg.Title,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Program.MainWindow.Log("Connecting PROTOCOL on port {0} ...", portName);
            Program.MainWindow.Cursor = Cursors.WaitCursor;
            Application.DoEvents();
            try {

                string protocol = _ctrlRS485Protocol.SelectedItem as string;
                int rtu = Int32.Parse(_ctrlRtuNumber.Text);
                Program.ChaDev.ConnectProtocolPort(portName, protocol, rtu);

                if (Program.ChaDev.IsProtoPortReady) {
                    MessageBox.Show("PROTOCOL Port Connected.",
                                    Program.Cfg.Title,
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                    _ctrlRS485SerialPort.Enabled = false;
                    _btnRS485Connect.Enabled = false;
                    _btnRS485Disconnect.Enabled = true;
                    Program.MainWindow.Log("PROTOCOL Port Connected.");
                    // The saved period is in seconds; the poller sleeps milliseconds.
                    Program.ChaDev.StartPolling(Program.Cfg.PollingPeriod * 1000);
                }
                else {
                    MessageBox.Show("PROTOCOL Port Not Connected.\nPossible Board is not connected or wrong firmware loaded."
                                    ,Program.Cfg.Title
                                    , MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Program.MainWindow.Log("ERROR: PROTOCOL Port Not Connected.");
                    Program.MainWindow.Log("ERROR: Possible Board is not connected or wrong firmware loaded.");
                    // A failed readiness check closes the port again, so the connect and
                    // disconnect buttons stay as they were.
                    Program.ChaDev.DisconnectProtocolPort();
                    Program.MainWindow.Log("PROTOCOL Port Disconnected.");
                }
            }
            catch (Exception ex) {
                Program.MainWindow.Log("ERROR: Open PROTOCOL Port Failed.");
                Program.MainWindow.Log("ERROR: {0}", ex.Message);
                Program.MainWindow.Log("ERROR: {0}", ex.StackTrace);
            }

            Program.MainWindow.Cursor = Cursors.Arrow;
        }

        private void RS485Disconnect_OnClick(object sender, EventArgs e)
        {
            // Stopped first: the poller reads the port that the disconnect sets to null.
            Program.ChaDev.StopPolling();
            Program.ChaDev.DisconnectProtocolPort();
            // Unlocks the port list and flips the buttons back to the connect state.
            _ctrlRS485SerialPort.Enabled = true;
            _btnRS485Connect.Enabled = true;
            _btnRS485Disconnect.Enabled = false;
            Program.MainWindow.Log("PROTOCOL Port Disconnected.");
        }

        private void RS485SerialPort_OnSelectedChanged(object sender, EventArgs e)
        {
            // Same rule as the console list: nothing selected disables both RS485 buttons.
            if (_ctrlRS485SerialPort.SelectedIndex < 0) {
                _btnRS485Connect.Enabled = false;
                _btnRS485Disconnect.Enabled = false;
                return;
            }

            if (Program.ChaDev.IsProtoPortReady) {
                _btnRS485Connect.Enabled = false;
                _btnRS485Disconnect.Enabled = true;
            }
            else {
                _btnRS485Connect.Enabled = true;
                _btnRS485Disconnect.Enabled = false;
            }
        }

        /// <summary>
        /// Asks the device for the current RTU number and writes it into the text box. On any
        /// failure the box is left unchanged, and a warning is shown and logged.
        /// </summary>
        private void ReadRtu_OnClick(object sender, EventArgs e)
        {
            try {
                Program.MainWindow.Log("***** Execute READ RTU Operation *****");
                int rtu = Program.ChaDev.ExecuteGetIntCommand("SETRTU");
                _ctrlRtuNumber.Text = rtu.ToString();
                Program.MainWindow.Log("***** Operation Completed *****");
            }
            catch (Exception ex) {
                MessageBox.Show("Execute READ RTU Failed.", Program.Cfg.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Program.MainWindow.Log("ERROR: Execute READ RTU Failed.");
                Program.MainWindow.Log("ERROR: " + ex.Message);
            }
        }

        private void SetRtu_OnClick(object sender, EventArgs e)
        {
            try {
                Program.MainWindow.Log("***** Execute SET RTU Operation *****");
                // Sends the number from the text box as typed. A parse or device error lands in
                // the catch, which shows a warning and logs the message.
                int rtu = Int32.Parse(_ctrlRtuNumber.Text);
                Program.ChaDev.ExecuteSetCommand("SETRTU", rtu);
                Program.MainWindow.Log("***** Operation Completed *****");
            }
            catch (Exception ex) {
                MessageBox.Show("Execute SET RTU Failed.", Program.Cfg.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Program.MainWindow.Log("ERROR: Execute SET RTU Failed.");
                Program.MainWindow.Log("ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Disables the RTU controls first, then re-enables them only when index 0 ("Modbus RTU" in
        /// the designer list) is chosen and the console is ready. "Proprietary", no selection, or a
        /// closed console all leave them disabled.
        /// </summary>
        private void RS485Protocol_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            _btnReadRtu.Enabled = false;
            _btnSetRtu.Enabled = false;
            _ctrlRtuNumber.Enabled = false;
            if (_ctrlRS485Protocol.SelectedIndex == 0 && Program.ChaDev.IsConsoleReady) {
                _btnReadRtu.Enabled = true;
                _btnSetRtu.Enabled = true;
                _ctrlRtuNumber.Enabled = true;
            }
        }
    }
}
