/*
 * Reads the communications settings in its constructor from an XML file beside the running
 * assembly, each value with its own default, and writes them back through SaveConfig under a
 * Config root. Title comes from the assembly's attributes and is neither read from nor written to
 * the file.
 */
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using GalroRa.WinMLib;

namespace CalviZo
{
	/// <summary>
	/// The saved communications settings, kept in an XML file beside the executable. An absent
	/// file gives the designer's defaults.
	/// </summary>
	public class Config
	{
		public string ConsolePortName;
		public string RS485PortName;
		public string RS485Protocol;
		public int Rtu;
		public int PollingPeriod;
		public string Title;

		public static readonly string FilePath = Path.Combine(
			Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CalviZo.settings.xml");

		public Config()
		{
			Title = new AssemblyInfo(Assembly.GetExecutingAssembly()).Title;

			XElement root = File.Exists(FilePath) ? XElement.Load(FilePath) : null;
			ConsolePortName = Xml.GetStringValue(root, "ConsolePortName", null);
			RS485PortName = Xml.GetStringValue(root, "RS485PortName", null);
			RS485Protocol = Xml.GetStringValue(root, "RS485Protocol", "Modbus RTU");
			Rtu = Xml.GetNumberValue(root, "Rtu", 1);
			PollingPeriod = Xml.GetNumberValue(root, "PollingPeriod", 15);
		}

		public void SaveConfig()
		{
			// Save replaces the whole file, and the element names match the ones the constructor
			// reads, so saved values reload unchanged.
			new XElement("Config",
				new XElement("ConsolePortName", ConsolePortName),
				new XElement("RS485PortName", RS485PortName),
				new XElement("RS485Protocol", RS485Protocol),
				new XElement("Rtu", Rtu),
				new XElement("PollingPeriod", PollingPeriod)).Save(FilePath);
		}
	}
}
