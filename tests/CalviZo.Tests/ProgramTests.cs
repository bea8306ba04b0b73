/*
 * Drives the application's windows and device object through their real code against a ListedBoard
 * fixture, whose ports appear in the port lists. Each test instance starts from a deleted config
 * file and a fresh Program.Cfg and Program.ChaDev. Most tests also build a new Program.MainWindow,
 * because the views and the device write to that window's log text box, which Log reads back. The
 * private controls and handlers of CommSettingsView are reached through Ui, and modal boxes and
 * polling are handled by pumping messages.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalviZo.Views;
using Xunit;

namespace CalviZo.Tests
{
	/// <summary>
	/// The board stand-in linked where the port lists look (/dev/ttyS*).
	/// </summary>
	public class ListedBoard : Board
	{
		public ListedBoard() : base("/dev/ttyS80", "/dev/ttyS81")
		{
		}
	}

	public class ProgramTests : IClassFixture<ListedBoard>
	{
		readonly ListedBoard _Board;

		public ProgramTests(ListedBoard board)
		{
			_Board = board;
			// Deleting the saved file makes new Config() start from defaults, which
			// SavedSettingsComeBackInTheView checks first.
			File.Delete(Config.FilePath);
			// As Program.Main builds them.
			Program.Cfg = new Config();
			Program.ChaDev = new ChaDevice();
		}

		[Fact]
		public void MainWindowHostsBothViewsAndLogs()
		{
			Program.MainWindow = new MainWindow();
			Program.MainWindow.Show();
			Assert.Equal("CalviZo", Program.MainWindow.Text);
			// The window must hold exactly one TabControl, with one view on each page.
			TabControl tabs = Program.MainWindow.Controls.OfType<TabControl>().Single();
			Assert.IsType<CommSettingsView>(tabs.TabPages[0].Controls[0]);
			Assert.IsType<FirmwareUpgradeView>(tabs.TabPages[1].Controls[0]);

			// Log formats its arguments the way string.Format does.
			Program.MainWindow.Log("Connecting CONSOLE on port {0} ...", "X");
			Assert.Contains("Connecting CONSOLE on port X ...", Log());
			Program.MainWindow.Close();
		}

		[Fact]
		public void DeviceTxAndRxLinesReachTheLog()
		{
			Program.MainWindow = new MainWindow();
			// The device writes each line it sends with a TX: prefix and each line it receives
			// with an RX: prefix to the window log.
			Program.ChaDev.ConnectConsole(_Board.ConsolePort);
			Program.ChaDev.ExecuteGetIntCommand("SETRTU");
			Program.ChaDev.DisconnectConsole();
			Assert.Contains("RX: CONSOLE READY", Log());
			Assert.Contains("TX: SETRTU", Log());
			Assert.Contains("RX: SETRTU: ", Log());
			Program.MainWindow.Close();
		}

		[Fact]
		public void SavedSettingsComeBackInTheView()
		{
			// These are the defaults of a fresh config, since the constructor deleted the file.
			Assert.Equal("Modbus RTU", Program.Cfg.RS485Protocol);
			Assert.Equal(1, Program.Cfg.Rtu);
			Assert.Equal(15, Program.Cfg.PollingPeriod);

			Program.Cfg.ConsolePortName = _Board.ConsolePort;
			Program.Cfg.RS485PortName = _Board.Rs485Port;
			Program.Cfg.RS485Protocol = "Proprietary";
			Program.Cfg.Rtu = 17;
			Program.Cfg.PollingPeriod = 60;
			Program.Cfg.SaveConfig();
			// A new Config reads the saved file back.
			Program.Cfg = new Config();
			Assert.Equal(_Board.Rs485Port, Program.Cfg.RS485PortName);

			CommSettingsView view = new CommSettingsView();
			Form form = Ui.Show(view);
			// The file is deleted once the view has loaded it, so the next test starts from
			// defaults.
			File.Delete(Config.FilePath);
			ComboBox console = Ui.Get<ComboBox>(view, "_ctrlConsoleSerialPort");
			// The console list must hold exactly the detected ports, in the same order.
			Assert.Equal(Program.DetectCommPorts(), console.Items.Cast<string>());
			Assert.Equal(_Board.ConsolePort, console.SelectedItem);
			Assert.Equal(_Board.Rs485Port, Ui.Get<ComboBox>(view, "_ctrlRS485SerialPort").SelectedItem);
			Assert.Equal("Proprietary", Ui.Get<ComboBox>(view, "_ctrlRS485Protocol").SelectedItem);
			Assert.Equal("17", Ui.Get<TextBox>(view, "_ctrlRtuNumber").Text);
			Assert.Equal("60", Ui.Get<TextBox>(view, "_ctrlPollingPeriod").Text);
			form.Close();
		}

		[Fact]
		public void NumberBoxesTakeDigitsInRange()
		{
			CommSettingsView view = new CommSettingsView();
			Form form = Ui.Show(view);
			TextBox rtu = Ui.Get<TextBox>(view, "_ctrlRtuNumber");
			TextBox polling = Ui.Get<TextBox>(view, "_ctrlPollingPeriod");
			// Valid RTU numbers run from 1 to 255; an empty box and 0 are rejected.
			foreach (var c in new[] { new { Text = "", Valid = false }, new { Text = "0", Valid = false },
				new { Text = "1", Valid = true }, new { Text = "255", Valid = true }, new { Text = "256", Valid = false } })
			{
				rtu.Text = c.Text;
				Assert.Equal(c.Valid, (bool)Ui.Call(view, "IsValidDeviceRtuNumber"));
			}
			// Valid polling periods go up to 3600; an empty box and 0 are rejected.
			foreach (var c in new[] { new { Text = "", Valid = false }, new { Text = "0", Valid = false },
				new { Text = "3600", Valid = true }, new { Text = "3601", Valid = false } })
			{
				polling.Text = c.Text;
				Assert.Equal(c.Valid, (bool)Ui.Call(view, "IsValidPollingPeriod"));
			}
			// A digit and backspace pass through, while a letter is marked handled and so dropped.
			foreach (var c in new[] { new { Key = '7', Dropped = false }, new { Key = '\b', Dropped = false }, new { Key = 'a', Dropped = true } })
			{
				KeyPressEventArgs e = new KeyPressEventArgs(c.Key);
				Ui.Call(view, "IntegerNumber_OnEditKeyPress", rtu, e);
				Assert.Equal(c.Dropped, e.Handled);
			}
			form.Close();
		}

		[Fact]
		public void ReadAndSetRtuNeedModbusRtuAndTheConsole()
		{
			Program.MainWindow = new MainWindow();
			CommSettingsView view = new CommSettingsView();
			Form form = Ui.Show(view);
			Button read = Ui.Get<Button>(view, "_btnReadRtu");
			ComboBox protocol = Ui.Get<ComboBox>(view, "_ctrlRS485Protocol");
			TextBox rtu = Ui.Get<TextBox>(view, "_ctrlRtuNumber");
			// Read stays disabled until the console is connected and Modbus RTU is selected.
			Assert.False(read.Enabled);

			Program.ChaDev.ConnectConsole(_Board.ConsolePort);
			// Switching the protocol away and back makes the view update its buttons now that the
			// console is connected.
			protocol.SelectedIndex = 1;
			protocol.SelectedIndex = 0;
			Assert.True(read.Enabled);
			rtu.Text = "42";
			Ui.Get<Button>(view, "_btnSetRtu").PerformClick();
			rtu.Text = "";
			read.PerformClick();
			Assert.Equal("42", rtu.Text);
			Assert.Equal(42, Program.ChaDev.ExecuteGetIntCommand("SETRTU"));
			// Puts unit 1 back on the board, so later tests see the default.
			Program.ChaDev.ExecuteSetCommand("SETRTU", 1);

			protocol.SelectedIndex = 1;
			Assert.False(read.Enabled);
			protocol.SelectedIndex = 0;
			ComboBox port = Ui.Get<ComboBox>(view, "_ctrlConsoleSerialPort");
			port.SelectedIndex = 0;
			Ui.Get<Button>(view, "_btnConsoleDisconnect").PerformClick();
			Assert.False(read.Enabled);
			// After disconnecting, selecting a port enables Connect again.
			port.SelectedIndex = 1;
			Assert.True(Ui.Get<Button>(view, "_btnConsoleConnect").Enabled);
			form.Close();
			Program.MainWindow.Close();
		}

		[Fact]
		public void Rs485ConnectPollsAtTheSavedPeriodUntilDisconnect()
		{
			Program.MainWindow = new MainWindow();
			Program.Cfg.RS485PortName = _Board.Rs485Port;
			Program.Cfg.PollingPeriod = 1;
			CommSettingsView view = new CommSettingsView();
			Form form = Ui.Show(view);
			// Closes the "PROTOCOL Port Connected." box from within its modal loop.
			Timer closer = new Timer { Interval = 200 };
			closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
			closer.Start();
			// PerformClick returns only after the modal box closes, so the closing timer must
			// already be running.
			Ui.Get<Button>(view, "_btnRS485Connect").PerformClick();
			closer.Stop();
			// Polling runs at the 1-second period set above; messages are pumped until the first
			// results line appears.
			Ui.PumpUntil(() => Log().Contains("RESULTS: "));
			// ASTM and Saybolt are derived values: 20.48 / 10 = 2.048 and 30 - 20.48 = 9.52.
			Assert.Contains("RESULTS: Bc=20.48 Gc=20.48 Yc=20.48 Rc=20.48 IRc=20.48 X=40.96 Y=40.96 Z=40.96 HazeT=2.048 ASTM=2.048 Saybolt=9.52", Log());

			Ui.Get<Button>(view, "_btnRS485Disconnect").PerformClick();
			Assert.False(Program.ChaDev.IsPollingStarted);
			string log = Log();
			// Pumps for 1.5 s, longer than the polling period, and the log must not grow.
			Ui.PumpUntil(() => false, 1500);
			Assert.Equal(log, Log());
			form.Close();
			Program.MainWindow.Close();
		}

		/// <summary>
		/// Reads the main window's single text box, which holds the log.
		/// </summary>
		static string Log()
		{
			return Program.MainWindow.Controls.OfType<TextBox>().Single().Text;
		}
	}
}
