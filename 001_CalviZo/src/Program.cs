using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace CalviZo
{
	static class Program
	{
		public static Config Cfg;
		public static ChaDevice ChaDev;
		public static MainWindow MainWindow;

		/// <summary>
		/// The settings, the device and the main window are created in this order: the window
		/// reads the first two.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			Cfg = new Config();
			ChaDev = new ChaDevice();
			MainWindow = new MainWindow();
			Application.Run(MainWindow);
		}

		public static string[] DetectCommPorts()
		{
			return SerialPort.GetPortNames();
		}
	}
}
