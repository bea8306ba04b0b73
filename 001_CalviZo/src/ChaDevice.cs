/*
 * Drives a measuring board over two serial links. The console port takes text commands ending in a
 * carriage return and answers in lines; the protocol port speaks either Modbus RTU or a
 * fixed-length ASCII protocol. Console methods write a command, then read lines until a known
 * terminator, parsing key=value fields into DacValues, LevelValues or ChromaticValues. Chromatic
 * calibration blocks while a filter is changed: it raises ChangeFilterRequest and waits until
 * ContinueWithFilterChanged is called from another thread. StartPolling runs a background loop
 * that reads results from the protocol port and raises UpdateOperationResults; sent and received
 * text is echoed through TxLog and RxLog.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using CalviZo.Models;
using System.ComponentModel;
using System.Globalization;
using GalroRa.Modbus;

namespace CalviZo
{
	/// <summary>
	/// Calibration results for each of the four filters, indexed by the constants in Filters; a
	/// plain default instance has a null Values array, so use Defaults.
	/// </summary>
	public struct ChromaticValues
	{
		public static class Filters
		{
			/// <summary>
			/// The four indices run from 0 to Count - 1 and are checked against Count before any
			/// Values slot is written.
			/// </summary>
			public static readonly int Count = 4;
			public static readonly int VG9 = 0;
			public static readonly int OG515 = 1;
			public static readonly int OG590 = 2;
			public static readonly int RG630 = 3;
		}

		/// <summary>
		/// PART1 of a filter's reply fills Gain and Col0..Col3, PART2 fills the eight integer
		/// fields, and PART3 fills the four doubles. Any part that never arrives leaves its fields
		/// at zero.
		/// </summary>
		public struct FilterValues
		{
			public int Gain;
			public double Col0;
			public double Col1;
			public double Col2;
			public double Col3;

			public int Bp;
			public int Br;
			public int Gp;
			public int Gr;
			public int Yp;
			public int Yr;
			public int Rp;
			public int Rr;

			public double Bl;
			public double Gl;
			public double Yl;
			public double Rl;
		}

		public FilterValues[] Values;

		/// <summary>
		/// Each read builds a new instance whose array holds Filters.Count zeroed entries, ready
		/// for ExecuteChromaticCalibration to fill.
		/// </summary>
		public static ChromaticValues Defaults
		{
			get
			{
				ChromaticValues a = new ChromaticValues();
				a.Values = new FilterValues[Filters.Count];
				return a;
			}
		}
	}

	public class ChaDevice
	{
		public delegate void ChangeFilterRequestDelegate();
		public delegate void RxLogDelegate(string line);
		public delegate void TxLogDelegate(string line);
		public delegate void UpdateOperationResultsDelegate(OperationResults results);

		public event TxLogDelegate TxLog;
		public event RxLogDelegate RxLog;
		public event ChangeFilterRequestDelegate ChangeFilterRequest;
		public event UpdateOperationResultsDelegate UpdateOperationResults;

		/// <summary>
		/// Each On* method raises its event only when a handler is attached, and the handlers run
		/// on the caller's thread, which is the polling worker when called from DoPolling.
		/// </summary>
		public virtual void OnTxLogDelegate(string line)
		{
			if (this.TxLog != null)
			{
				this.TxLog(line);
			}
		}
		public virtual void OnRxLogDelegate(string line)
		{
			if (this.RxLog != null)
			{
				this.RxLog(line);
			}
		}
		public virtual void OnChangeFilterRequest()
		{
			if (this.ChangeFilterRequest != null)
			{
				this.ChangeFilterRequest();
			}
		}
		public virtual void OnUpdateOperationResults(OperationResults results)
		{
			if (this.UpdateOperationResults != null)
			{
				this.UpdateOperationResults(results);
			}
		}

		SerialPort _ConsoleSerialPort;
		SerialPort _ProtocolSerialPort;
		/// <summary>
		/// Created anew by each ExecuteChromaticCalibration call and set by
		/// ContinueWithFilterChanged to release the waiting calibration.
		/// </summary>
		AutoResetEvent _ContinueEvent;
		GalroRa.Modbus.ModbusRtuClient _MBClient;

		/// <summary>
		/// Set by ConnectConsole and ConnectProtocolPort; callers read these flags to learn whether
		/// a connect succeeded, since a failed handshake does not throw.
		/// </summary>
		public Boolean IsConsoleReady;
		public Boolean IsProtoPortReady;
		public Boolean IsPollingStarted;
		/// <summary>
		/// Held by ExecuteRS485Command so that the polling thread and direct RS485 calls never
		/// interleave bytes on the protocol port.
		/// </summary>
		object _DeviceLock = new object();
		String _Protocol;
		int _PollPeriod;
		BackgroundWorker _PollingThread;

		/// <summary>
		/// Opens the console at 115200 8N1 and resets the board, then scans incoming text for the
		/// "CONSOLE READY" line. The method returns after that line or after 30 seconds; on timeout
		/// the port stays open and IsConsoleReady stays false.
		/// </summary>
		public void ConnectConsole(String portName)
		{
			this._ConsoleSerialPort = new SerialPort();
			this._ConsoleSerialPort.PortName = portName;
			this._ConsoleSerialPort.DataBits = 8;
			this._ConsoleSerialPort.StopBits = StopBits.One;
			this._ConsoleSerialPort.Parity = Parity.None;
			this._ConsoleSerialPort.BaudRate = 115200;
			this._ConsoleSerialPort.Open();
			this._ConsoleSerialPort.ReadTimeout = 5000;

			// The reset comes after Open, so the board's startup output is captured by the loop
			// below.
			ResetBoard();

			DateTime start = DateTime.Now;
			this.IsConsoleReady = false;
			String partial = "";
			while (!this.IsConsoleReady)
			{
				if ((DateTime.Now - start).TotalSeconds > 30)
				{
					break;
				}

				if (this._ConsoleSerialPort.BytesToRead > 0)
				{
					int cn = this._ConsoleSerialPort.BytesToRead;
					byte[] buf = new byte[cn];
					this._ConsoleSerialPort.Read(buf, 0, cn);
					String bufstr = partial + System.Text.ASCIIEncoding.ASCII.GetString(buf);
					// A chunk may end mid-line: that unfinished tail is kept and read with the next
					// chunk, so a ready line split across two reads is still matched.
					partial = bufstr.Substring(bufstr.LastIndexOf('\n') + 1);
					// Only the complete part is split into lines. For example, "ABC\r\nCONS"
					// yields the line "ABC" and keeps "CONS" as partial.
					String[] bufstrlines = bufstr.Substring(0, bufstr.Length - partial.Length).Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
					foreach (String line in bufstrlines)
					{
						OnRxLogDelegate(line);
						if (line.Trim() == "CONSOLE READY")
						{
							this.IsConsoleReady = true;
						}
					}
				}

				// BytesToRead is polled rather than blocking in Read, so the 30-second limit is
				// checked at least every 100 ms.
				Thread.Sleep(100);
			}
		}
		/// <summary>
		/// Close errors are swallowed, and the field and flag are cleared regardless, so this can
		/// be called on a port that never opened.
		/// </summary>
		public void DisconnectConsole()
		{
			try
			{
				this._ConsoleSerialPort.Close();
				this._ConsoleSerialPort.Dispose();
			}
			catch { }

			this._ConsoleSerialPort = null;
			this.IsConsoleReady = false;
		}

		/// <summary>
		/// "Modbus RTU" selects 9600 8N1; any other protocol string selects 1200 baud, 7 data bits,
		/// even parity and 2 stop bits for the ASCII protocol. IsProtoPortReady reports whether the
		/// test exchange below succeeded.
		/// </summary>
		public void ConnectProtocolPort(String portName, String protocol, int rtu)
		{
			this.IsProtoPortReady = false;

			this._ProtocolSerialPort = new SerialPort();
			this._ProtocolSerialPort.PortName = portName;

			if (protocol == "Modbus RTU")
			{
				this._ProtocolSerialPort.DataBits = 8;
				this._ProtocolSerialPort.StopBits = StopBits.One;
				this._ProtocolSerialPort.Parity = Parity.None;
				this._ProtocolSerialPort.BaudRate = 9600;
			}
			else
			{
				this._ProtocolSerialPort.DataBits = 7;
				this._ProtocolSerialPort.StopBits = StopBits.Two;
				this._ProtocolSerialPort.Parity = Parity.Even;
				this._ProtocolSerialPort.BaudRate = 1200;
			}

			this._ProtocolSerialPort.Open();
			this._ProtocolSerialPort.ReadTimeout = 5000;
			
			this._Protocol = protocol;
			
			if (this._Protocol == "Modbus RTU")
			{
				this._MBClient = new ModbusRtuClient(this._ProtocolSerialPort, (byte)rtu);
				try
				{
					int tryCount = 0;
					// Up to three firmware reads are tried, and the link counts as ready on the
					// first revision of 107 or above. An exception ends all attempts at once,
					// because the catch sits outside the loop.
					while (tryCount++ < 3 && !this.IsProtoPortReady)
					{
						if (this._MBClient.ReadRegister(ModbusMap.MB_REG_FIRMWARE_REV) >= 107)
						{
							this.IsProtoPortReady = true;
						}
					}
				}
				catch(Exception ex)
				{
					// The last raw Modbus frames are logged as space-separated hex to show what
					// was exchanged before the failure.
					this.IsProtoPortReady = false;
					this.OnRxLogDelegate("Test Modbus RTU Failed.");
					if (this._MBClient.LastRequest != null)
					{
						this.OnTxLogDelegate(BitConverter.ToString(this._MBClient.LastRequest).Replace("-"," "));
					}
					if (this._MBClient.LastReply != null)
					{
						this.OnRxLogDelegate(BitConverter.ToString(this._MBClient.LastReply).Replace("-", " "));
					}
					this.OnRxLogDelegate("Exception: " + ex.Message);
				}
			}
			else
			{
				try
				{
					// A full-data request doubles as the link test; any exception, including a
					// short reply, marks the port not ready.
					this.ExecuteEFOperation();
					this.IsProtoPortReady = true;
				}
				catch
				{ 
					this.IsProtoPortReady = false; 
				}
			}
		}
		/// <summary>
		/// One try covers all three steps, so an exception in Close skips the rest; both fields are
		/// nulled and the flag cleared either way.
		/// </summary>
		public void DisconnectProtocolPort()
		{
			try
			{
				this._ProtocolSerialPort.Close();
				this._ProtocolSerialPort.Dispose();
				this._MBClient.Disconnect();
			}
			catch { }

			this._ProtocolSerialPort = null;
			this._MBClient = null;
			this.IsProtoPortReady = false;
		}

		/// <summary>
		/// Does nothing unless the console port is open. Otherwise it drives RTS low and pulses DTR
		/// high then low, with 20 ms pauses between steps.
		/// </summary>
		public void ResetBoard()
		{
			if (this._ConsoleSerialPort == null || !this._ConsoleSerialPort.IsOpen)
			{
				return;
			}

			this._ConsoleSerialPort.RtsEnable = false;
			Thread.Sleep(20);
			this._ConsoleSerialPort.DtrEnable = true;
			Thread.Sleep(20);
			this._ConsoleSerialPort.DtrEnable = false;
			Thread.Sleep(20);
		}

		/// <summary>
		/// Each parameter goes in its own set command, and the first one not answered with OK
		/// throws, leaving any later ones unwritten.
		/// </summary>
		public void WriteAsmtAndSayboltParams(AsmtAndSayboltParams p)
		{
			this.ExecuteSetCommand("ASMTMUL", p.AsmtMultiplier);
			this.ExecuteSetCommand("ASMTOFF", p.AsmtOffset);
			this.ExecuteSetCommand("SBMUL", p.SayboltMultiplier);
			this.ExecuteSetCommand("SBOFF", p.SayboltOffset);
		}
		public AsmtAndSayboltParams ReadAsmtAndSayboltParams()
		{
			AsmtAndSayboltParams p = new AsmtAndSayboltParams();
			p.AsmtMultiplier = this.ExecuteGetFloatCommand("ASMTMUL");
			p.AsmtOffset = this.ExecuteGetFloatCommand("ASMTOFF");
			p.SayboltMultiplier = this.ExecuteGetFloatCommand("SBMUL");
			p.SayboltOffset = this.ExecuteGetFloatCommand("SBOFF");
			return p;
		}
		/// <summary>
		/// Sends the five channel values in the order blue, green, yellow, red and infrared,
		/// stopping at the first rejected write.
		/// </summary>
		public void WriteDacValues(DacValues values)
		{
			this.ExecuteSetCommand("DACBLVAL", values.Blue);
			this.ExecuteSetCommand("DACGRVAL", values.Green);
			this.ExecuteSetCommand("DACYLVAL", values.Yellow);
			this.ExecuteSetCommand("DACRDVAL", values.Red);
			this.ExecuteSetCommand("DACIRVAL", values.InfraRed);
		}
		public DacValues ReadDacValues()
		{
			DacValues p = new DacValues();
			p.Blue = this.ExecuteGetIntCommand("DACBLVAL");
			p.Green = this.ExecuteGetIntCommand("DACGRVAL");
			p.Yellow = this.ExecuteGetIntCommand("DACYLVAL");
			p.Red = this.ExecuteGetIntCommand("DACRDVAL");
			p.InfraRed = this.ExecuteGetIntCommand("DACIRVAL");
			return p;
		}
		/// <summary>
		/// Sends DONO and fills probe and reference DacValues from the lines that mention them.
		/// Each such line needs a colon and at least five comma-separated key=value pairs: a line
		/// like "Probe values: B=1,G=2,Y=3,R=4,IR=5" sets Blue=1 through InfraRed=5.
		/// </summary>
		public DacValues[] ExecuteNormalOperation()
		{
			DacValues[] results = new DacValues[NormalOperationResults.Count];
			results[NormalOperationResults.ProbeValues] = new DacValues();
			results[NormalOperationResults.ReferenceValues] = new DacValues();

			String cmd = String.Format("DONO\r");
			this.OnTxLogDelegate(cmd);
			this._ConsoleSerialPort.Write(cmd);

			String line;
			// Lines are read until an exact, case-sensitive terminator arrives; if no line comes
			// within the 5-second ReadTimeout, ReadLine throws TimeoutException.
			do
			{
				line = this._ConsoleSerialPort.ReadLine();
				this.OnRxLogDelegate(line);

				line = line.Trim();
				if (line.ToUpper().Contains("PROBE VALUES"))
				{
					String[] ps = line.Split(':');
					if (ps.Length >= 2)
					{
						String[] vs = ps[1].Split(',');
						if (vs.Length >= 5)
						{
							results[NormalOperationResults.ProbeValues].Blue = this.GetIntValue(vs[0]);
							results[NormalOperationResults.ProbeValues].Green = this.GetIntValue(vs[1]);
							results[NormalOperationResults.ProbeValues].Yellow = this.GetIntValue(vs[2]);
							results[NormalOperationResults.ProbeValues].Red = this.GetIntValue(vs[3]);
							results[NormalOperationResults.ProbeValues].InfraRed = this.GetIntValue(vs[4]);
						}
					}
				}
				if (line.ToUpper().Contains("REFERENCE VALUES"))
				{
					String[] ps = line.Split(':');
					if (ps.Length >= 2)
					{
						String[] vs = ps[1].Split(',');
						if (vs.Length >= 5)
						{
							results[NormalOperationResults.ReferenceValues].Blue = this.GetIntValue(vs[0]);
							results[NormalOperationResults.ReferenceValues].Green = this.GetIntValue(vs[1]);
							results[NormalOperationResults.ReferenceValues].Yellow = this.GetIntValue(vs[2]);
							results[NormalOperationResults.ReferenceValues].Red = this.GetIntValue(vs[3]);
							results[NormalOperationResults.ReferenceValues].InfraRed = this.GetIntValue(vs[4]);
						}
					}
				}
			} while (line != "Normal Operation finished" && line != "Error in Normal Operation");

			return results;
		}
		/// <summary>
		/// Sends DOLC and takes the five doubles from any line containing RESULTS; a value written
		/// as "?" becomes NaN.
		/// </summary>
		public LevelValues ExecuteLevelCalibration()
		{
			LevelValues values = LevelValues.Defaults;

			String cmd = String.Format("DOLC\r");
			this.OnTxLogDelegate(cmd);
			this._ConsoleSerialPort.Write(cmd);

			String line;
			do
			{
				line = this._ConsoleSerialPort.ReadLine();
				this.OnRxLogDelegate(line);

				line = line.Trim();
				if (line.ToUpper().Contains("RESULTS"))
				{
					String[] ps = line.Split(':');
					if (ps.Length >= 2)
					{
						String[] vs = ps[1].Split(',');
						if (vs.Length >= 5)
						{
							values.Blue = this.GetDblValue(vs[0]); 
							values.Green = this.GetDblValue(vs[1]);
							values.Yellow = this.GetDblValue(vs[2]);
							values.Red = this.GetDblValue(vs[3]);
							values.InfraRed = this.GetDblValue(vs[4]);
						}
					}
				}
			} while (line != "Level Calibration finished" && line != "Error in Level Calibration");

			return values;
		}
		/// <summary>
		/// Sends DOCC and collects PART1..PART3 lines for each filter named in a preceding "values
		/// calculated for filter" line, until a finished or error line arrives.
		/// </summary>
		public ChromaticValues ExecuteChromaticCalibration()
		{
			ChromaticValues values = ChromaticValues.Defaults;

			String cmd = String.Format("DOCC\r");
			this.OnTxLogDelegate(cmd);
			this._ConsoleSerialPort.Write(cmd);

			// A fresh, unsignalled event is created per run, so a Set left over from an earlier
			// calibration cannot skip this run's first filter change.
			this._ContinueEvent = new AutoResetEvent(false);

			String line;
			int filterIndex = -1;
			do
			{
				line = this._ConsoleSerialPort.ReadLine();
				this.OnRxLogDelegate(line);

				line = line.Trim();
				if (line == "Please change filter and press any key...")
				{
					// wait for moving filter
					_ContinueEvent.Reset();
					OnChangeFilterRequest();
					// Blocks this thread until ContinueWithFilterChanged is called, then sends a
					// carriage return as the key press the board asked for.
					_ContinueEvent.WaitOne();
					this._ConsoleSerialPort.Write("\r");
				}

				if (line.Contains("B,G,Y,R values calculated for filter "))
				{
					// The index is reset first, so PART lines after an unrecognised filter name
					// are ignored. If several names appear, the last check that matches wins.
					filterIndex = -1;
					if (line.Contains("VG9"))
					{
						filterIndex = ChromaticValues.Filters.VG9;
					}
					if (line.Contains("OG515"))
					{
						filterIndex = ChromaticValues.Filters.OG515;
					}
					if (line.Contains("OG590"))
					{
						filterIndex = ChromaticValues.Filters.OG590;
					}
					if (line.Contains("RG630"))
					{
						filterIndex = ChromaticValues.Filters.RG630;
					}
				}

				if (line.Contains("PART1") && filterIndex >= 0 && filterIndex < ChromaticValues.Filters.Count)
				{
					String[] ps = line.Split(':');
					if (ps.Length >= 2)
					{
						String[] vs = ps[1].Split(',');
						if (vs.Length >= 6)
						{
							// Field 0 of PART1 is skipped; gain comes from field 1 and the four
							// Col values from fields 2 to 5.
							values.Values[filterIndex].Gain = this.GetIntValue(vs[1]);
							values.Values[filterIndex].Col0 = this.GetDblValue(vs[2]);
							values.Values[filterIndex].Col1 = this.GetDblValue(vs[3]);
							values.Values[filterIndex].Col2 = this.GetDblValue(vs[4]);
							values.Values[filterIndex].Col3 = this.GetDblValue(vs[5]);
						}
					}
				}
				if (line.Contains("PART2") && filterIndex >= 0 && filterIndex < ChromaticValues.Filters.Count)
				{
					String[] ps = line.Split(':');
					if (ps.Length >= 2)
					{
						String[] vs = ps[1].Split(',');
						if (vs.Length >= 8)
						{
							values.Values[filterIndex].Bp = this.GetIntValue(vs[0]);
							values.Values[filterIndex].Br = this.GetIntValue(vs[1]);
							values.Values[filterIndex].Gp = this.GetIntValue(vs[2]);
							values.Values[filterIndex].Gr = this.GetIntValue(vs[3]);
							values.Values[filterIndex].Yp = this.GetIntValue(vs[4]);
							values.Values[filterIndex].Yr = this.GetIntValue(vs[5]);
							values.Values[filterIndex].Rp = this.GetIntValue(vs[6]);
							values.Values[filterIndex].Rr = this.GetIntValue(vs[7]);
						}
					}
				}
				if (line.Contains("PART3") && filterIndex >= 0 && filterIndex < ChromaticValues.Filters.Count)
				{
					String[] ps = line.Split(':');
					if (ps.Length >= 2)
					{
						String[] vs = ps[1].Split(',');
						if (vs.Length >= 4)
						{
							values.Values[filterIndex].Bl = this.GetDblValue(vs[0]);
							values.Values[filterIndex].Gl = this.GetDblValue(vs[1]);
							values.Values[filterIndex].Yl = this.GetDblValue(vs[2]);
							values.Values[filterIndex].Rl = this.GetDblValue(vs[3]);
						}
					}
				}
			} while (line != "Chromatic Calibration finished" && line != "Error in Chromatic Calibration");

			return values;
		}

		/// <summary>
		/// Takes the text after '=' in a key=value field, so "B=123" gives 123 and "B=?" gives -1.
		/// Input without '=' throws, and a non-numeric value throws from Int32.Parse.
		/// </summary>
		private int GetIntValue(String input)
		{
			if (input.Contains("?"))
			{
				return -1;
			}
			String[] p = input.Split('=');
			if (p.Length >= 2)
			{
				return Int32.Parse(p[1].Trim());
			}
			throw new Exception("Wrong input data format: [" + input + "].");
		}
		/// <summary>
		/// Same key=value rule as GetIntValue, but a "?" gives NaN instead of -1.
		/// </summary>
		private double GetDblValue(String input)
		{
			if (input.Contains("?"))
			{
				return Double.NaN;
			}
			String[] p = input.Split('=');
			if (p.Length >= 2)
			{
				// The board replies with a decimal point whatever the current culture.
				return Double.Parse(p[1].Trim(), CultureInfo.InvariantCulture);
			}
			throw new Exception("Wrong input data format: [" + input + "].");
		}

		/// <summary>
		/// Only valid while ExecuteChromaticCalibration is running, because that call creates the
		/// event this sets.
		/// </summary>
		public void ContinueWithFilterChanged()
		{
			this._ContinueEvent.Set();
		}

		/// <summary>
		/// The command goes out as name=value, for example "ASMTMUL=1.5\r" for a float 1.5. The
		/// first reply line is only logged; the second, once trimmed, must be exactly OK or the
		/// method throws.
		/// </summary>
		public void ExecuteSetCommand(String cmdname, System.ValueType value)
		{
			// Floats are sent with a decimal point whatever the current culture.
			String cmd = String.Format(CultureInfo.InvariantCulture, "{0}={1}\r", cmdname, value);
			this.OnTxLogDelegate(cmd);
			this._ConsoleSerialPort.Write(cmd);

			String line = this._ConsoleSerialPort.ReadLine();
			this.OnRxLogDelegate(line);
			line = this._ConsoleSerialPort.ReadLine();
			this.OnRxLogDelegate(line);
			
			line = line.Trim();

			if (line != "OK")
				throw new Exception("Failed write value. Reply is not correct: [" + line + "]");
		}

		/// <summary>
		/// The first reply line is only logged. The value is the text after the first colon of the
		/// second line, so "DACBLVAL: 42" gives 42.
		/// </summary>
		public int ExecuteGetIntCommand(String cmdname)
		{
			String cmd = String.Format("{0}\r", cmdname);
			this.OnTxLogDelegate(cmd);
			this._ConsoleSerialPort.Write(cmd);

			String line;
			line = this._ConsoleSerialPort.ReadLine();
			this.OnRxLogDelegate(line);
			line = this._ConsoleSerialPort.ReadLine();
			this.OnRxLogDelegate(line);

			int result = Int32.Parse(line.Split(':')[1].Trim());
			return result;
		}

		/// <summary>
		/// Reads like ExecuteGetIntCommand but parses with the invariant culture, so "ASMTMUL: 1.5"
		/// gives 1.5 under any locale.
		/// </summary>
		public float ExecuteGetFloatCommand(String cmdname)
		{
			String cmd = String.Format("{0}\r", cmdname);
			this.OnTxLogDelegate(cmd);
			this._ConsoleSerialPort.Write(cmd);

			String line;
			line = this._ConsoleSerialPort.ReadLine();
			this.OnRxLogDelegate(line);
			line = this._ConsoleSerialPort.ReadLine();
			this.OnRxLogDelegate(line);

			float result = float.Parse(line.Split(':')[1].Trim(), CultureInfo.InvariantCulture);
			return result;
		}

		/// <summary>
		/// Writes the raw command, then waits up to 10 seconds, checking every 100 ms, until at
		/// least responseLen bytes are buffered. It reads exactly that many and returns them as
		/// ASCII. A short reply is drained, logged and turned into an exception; surplus bytes stay
		/// buffered for the next read.
		/// </summary>
		public String ExecuteRS485Command(byte[] cmd, int responseLen)
		{
			lock (this._DeviceLock)
			{
				OnTxLogDelegate(ASCIIEncoding.ASCII.GetString(cmd));
				this._ProtocolSerialPort.Write(cmd, 0, cmd.Length);

				int timeout = 0;
				while (timeout < 10000)
				{
					if (this._ProtocolSerialPort.BytesToRead >= responseLen)
					{
						break;
					}
					Thread.Sleep(100);
					timeout += 100;
				}

				if (this._ProtocolSerialPort.BytesToRead < responseLen)
				{
					OnRxLogDelegate(String.Format("ERROR: Not enough data received. Expected : {0} bytes, Received : {1} bytes", responseLen, this._ProtocolSerialPort.BytesToRead));
					byte[] resp = new byte[this._ProtocolSerialPort.BytesToRead];
					this._ProtocolSerialPort.Read(resp, 0, this._ProtocolSerialPort.BytesToRead);
					OnRxLogDelegate(ASCIIEncoding.ASCII.GetString(resp));
					throw new Exception("Not enough data received.");
				}

				byte[] buffer = new byte[responseLen];
				this._ProtocolSerialPort.Read(buffer, 0, responseLen);
				String result = ASCIIEncoding.ASCII.GetString(buffer);
				this.OnRxLogDelegate(result);
				return result;
			}
		}

		/// <summary>
		/// The five Execute*Operation methods discard the reply and only fail when too few bytes
		/// arrive.
		/// </summary>
		public void ExecuteDTOperation()
		{
			ExecuteRS485Command(RS485Protocol.RS485_CMD_MEASURE_LONG, RS485Protocol.CMD_MEASURELONG_RESP_LENGTH);
		}
		public void ExecuteE1Operation()
		{
			ExecuteRS485Command(RS485Protocol.RS485_CMD_STD1, RS485Protocol.CMD_STD1_RESP_LENGTH);
		}
		public void ExecuteE2Operation()
		{
			ExecuteRS485Command(RS485Protocol.RS485_CMD_STD2, RS485Protocol.CMD_STD2_RESP_LENGTH);
		}
		public void ExecuteELOperation()
		{
			ExecuteRS485Command(RS485Protocol.RS485_CMD_STD_LONG, RS485Protocol.CMD_STDLONG_RESP_LENGTH);
		}
		public void ExecuteEFOperation()
		{
			ExecuteRS485Command(RS485Protocol.RS485_CMD_FULL, RS485Protocol.CMD_FULL_RESP_LENGTH);
		}

		/// <summary>
		/// Stores the period in milliseconds and starts DoPolling on a BackgroundWorker that
		/// supports cancellation.
		/// </summary>
		public void StartPolling(int pollPeriod)
		{
			this._PollPeriod = pollPeriod;
			this.IsPollingStarted = true;

			this._PollingThread = new BackgroundWorker();
			this._PollingThread.WorkerSupportsCancellation = true;
			this._PollingThread.DoWork += DoPolling;
			this._PollingThread.RunWorkerCompleted += this.OnPollingCompleted;
			this._PollingThread.RunWorkerAsync();
		}
		private void OnPollingCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
		}
		/// <summary>
		/// Only requests cancellation: the loop sees it at its next check, which can come after a
		/// read in progress and a full poll-period sleep.
		/// </summary>
		public void StopPolling()
		{
			this.IsPollingStarted = false;

			if (this._PollingThread == null)
			{
				return;
			}

			if (this._PollingThread.IsBusy)
			{
				this._PollingThread.CancelAsync();
			}
		}
		private void DoPolling(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;

			// Read and parse errors are logged rather than ending the loop, so polling survives a
			// bad reply. The sleep in finally paces both successful and failed attempts.
			while (true)
			{
				if (worker.CancellationPending)
				{
					e.Cancel = true;
					break;
				}
				// Read once: a disconnect sets the field to null, and polling then waits for the
				// next connect as it does for a closed port.
				SerialPort port = this._ProtocolSerialPort;
				if (port == null || !port.IsOpen)
				{
					Thread.Sleep(500);
					continue;
				}

				try
				{
					OperationResults results = this.ReadOperationResults();
					if (results != null)
					{
						OnUpdateOperationResults(results);
					}
				}
				catch (Exception ex)
				{
					OnRxLogDelegate("ERROR: " + ex.Message);
				}
				finally
				{
					Thread.Sleep(this._PollPeriod);
				}
			}
		}

		/// <summary>
		/// Returns null when the Modbus client is missing or the ASCII reply fails validation, and
		/// DoPolling then skips the update event.
		/// </summary>
		private OperationResults ReadOperationResults()
		{
			OperationResults results = new OperationResults();

			if (this._Protocol == "Modbus RTU")
			{
				if (this._MBClient == null)
				{
					return null;
				}

				// Eleven floats in ABCD order (Default, high byte first) from MB_REG_BC_HI; field
				// order is Bc, Gc, Yc, Rc, IRc, X, Y, Z, HazeT, ASTM, Saybolt.
				List<float> data = this._MBClient.ReadBatchRegisters(ModbusMap.MB_REG_BC_HI, 11, FloatValueFormat.Default);

				if (this._MBClient.LastRequest != null)
				{
					this.OnTxLogDelegate(BitConverter.ToString(this._MBClient.LastRequest).Replace("-", " "));
				}
				if (this._MBClient.LastReply != null)
				{
					this.OnRxLogDelegate(BitConverter.ToString(this._MBClient.LastReply).Replace("-", " "));
				}

				results = this.ParseStdLongReply(data);
			}
			else
			{
				// The ASCII path uses the same full-data command as ExecuteEFOperation, under the
				// same lock.
				String data = this.ExecuteRS485Command(RS485Protocol.RS485_CMD_FULL, RS485Protocol.CMD_FULL_RESP_LENGTH);
				results = this.ParseStdLongReply(data);
			}

			return results;
		}

		/// <summary>
		/// Needs at least 11 floats and maps them in Modbus register order, which starts with Bc;
		/// the ASCII overload uses a different order.
		/// </summary>
		private OperationResults ParseStdLongReply(List<float> data)
		{
			OperationResults results = new OperationResults();
			results.Bc = data[0];
			results.Gc = data[1];
			results.Yc = data[2];
			results.Rc = data[3];
			results.IRc = data[4];
			results.X = data[5];
			results.Y = data[6];
			results.Z = data[7];
			results.HazeT = data[8];
			results.ASTM = data[9];
			results.Saybolt = data[10];
			return results;
		}

		/// <summary>
		/// The reply must be exactly CMD_FULL_RESP_LENGTH characters and end in ';'. For a length
		/// of L, the three leading characters and the trailing ';' are cut, leaving characters 3 to
		/// L-2, which must split on ':' into exactly 11 integers.
		/// </summary>
		private OperationResults ParseStdLongReply(String data)
		{
			// Check data length
			if (data.Length != RS485Protocol.CMD_FULL_RESP_LENGTH)
			{
				this.OnRxLogDelegate("INCORRECT EF COMMAND RESPONSE! LENGTH IS WRONG!");
				return null;
			}

			// Check termination character
			if (data[RS485Protocol.CMD_FULL_RESP_LENGTH - 1] != ';')
			{
				this.OnRxLogDelegate("INCORRECT EF COMMAND RESPONSE! NO TERMINATION CHARACTER!");
				return null;
			}

			// Remove prefix and end symbol
			data = data.Substring(3, RS485Protocol.CMD_FULL_RESP_LENGTH-4);

			// Split values
			String[] vals = data.Split(':');

			// Check number of values
			if (vals.Length != 11)
			{
				this.OnRxLogDelegate("INCORRECT EF COMMAND RESPONSE! WRONG NUMBER OF VALUES!");
				return null;
			}

			OperationResults results = new OperationResults();
			try
			{
				// Values are hundredths, so "1234" becomes 12.34. The ASCII order starts with X,
				// Y, Z, HazeT, ASTM and Saybolt, and the channel values come last.
				results.X = (float)Int32.Parse(vals[0]) / 100;
				results.Y = (float)Int32.Parse(vals[1]) / 100;
				results.Z = (float)Int32.Parse(vals[2]) / 100;
				results.HazeT = (float)Int32.Parse(vals[3]) / 100;
				results.ASTM = (float)Int32.Parse(vals[4]) / 100;
				results.Saybolt = (float)Int32.Parse(vals[5]) / 100;
				results.Bc = (float)Int32.Parse(vals[6]) / 100;
				results.Gc = (float)Int32.Parse(vals[7]) / 100;
				results.Yc = (float)Int32.Parse(vals[8]) / 100;
				results.Rc = (float)Int32.Parse(vals[9]) / 100;
				results.IRc = (float)Int32.Parse(vals[10]) / 100;
			}
			catch
			{
				this.OnRxLogDelegate("INCORRECT EF COMMAND RESPONSE! WRONG VALUES!");
				return null;
			}

			return results;

		}

	}
}
