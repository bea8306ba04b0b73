using System;
using System.Drawing;
using System.Windows.Forms;
using CalviZo.Views;

namespace CalviZo
{
	/// <summary>
	/// One tab per view above a read-only log; the device's TX and RX lines and its poll results go
	/// to the log too.
	/// </summary>
	public class MainWindow : Form
	{
		private TabControl _ctrlTabs;
		private TextBox _ctrlLog;

		public MainWindow()
		{
			this.Text = Program.Cfg.Title;
			this.ClientSize = new Size(840, 720);

			_ctrlLog = new TextBox();
			_ctrlLog.Multiline = true;
			_ctrlLog.ReadOnly = true;
			_ctrlLog.ScrollBars = ScrollBars.Vertical;
			_ctrlLog.Dock = DockStyle.Fill;
			_ctrlLog.Font = new Font("Courier New", 9F);

			_ctrlTabs = new TabControl();
			_ctrlTabs.Dock = DockStyle.Top;
			_ctrlTabs.Height = 530;
			AddView("Communications Settings", new CommSettingsView());
			AddView("Firmware Upgrade", new FirmwareUpgradeView());

			// The log is added first so the docked tabs keep the top and the log fills the rest.
			this.Controls.Add(_ctrlLog);
			this.Controls.Add(_ctrlTabs);

			Program.ChaDev.TxLog += line => Log("TX: {0}", line.Trim());
			Program.ChaDev.RxLog += line => Log("RX: {0}", line.Trim());
			Program.ChaDev.UpdateOperationResults += r => Log(
				"RESULTS: Bc={0} Gc={1} Yc={2} Rc={3} IRc={4} X={5} Y={6} Z={7} HazeT={8} ASTM={9} Saybolt={10}",
				r.Bc, r.Gc, r.Yc, r.Rc, r.IRc, r.X, r.Y, r.Z, r.HazeT, r.ASTM, r.Saybolt);
		}

		private void AddView(string title, UserControl view)
		{
			TabPage page = new TabPage(title);
			view.Dock = DockStyle.Fill;
			page.Controls.Add(view);
			_ctrlTabs.TabPages.Add(page);
		}

		public void Log(string format, params object[] args)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(() => Log(format, args)));
				return;
			}

			_ctrlLog.AppendText(String.Format(format, args) + Environment.NewLine);
		}
	}
}
