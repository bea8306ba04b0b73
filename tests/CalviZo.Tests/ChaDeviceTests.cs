/*
 * Drives ChaDevice against the stub board that one Board fixture runs for the whole class. xUnit
 * makes a new instance for each test, so the constructor connects the console and writes known DAC
 * values and unit multipliers before every test, and Dispose closes both links afterwards. The
 * RxLog and TxLog handlers gather every logged line, and tests search those lists for exact
 * strings sent or received. A test that changes board state the constructor does not rewrite, such
 * as the RTU number, puts it back in finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using CalviZo.Models;
using Xunit;

namespace CalviZo.Tests
{
	public class ChaDeviceTests : IClassFixture<Board>, IDisposable
	{
		readonly Board _Board;
		readonly ChaDevice _Dev = new ChaDevice();
		readonly List<string> _Rx = new List<string>();
		readonly List<string> _Tx = new List<string>();

		public ChaDeviceTests(Board board)
		{
			_Board = board;
			// The lists are locked because lines can also arrive from the polling worker.
			_Dev.RxLog += line => { lock (_Rx) _Rx.Add(line); };
			_Dev.TxLog += line => { lock (_Tx) _Tx.Add(line); };
			_Dev.ConnectConsole(_Board.ConsolePort);
			// The board's figures follow these values: probe values are twice them (Blue 1000
			// gives 2000), reference values are three times them (3000), and levels are
			// proportional (1000 gives 24.42, 500 gives 12.21).
			_Dev.WriteDacValues(new DacValues { Blue = 1000, Green = 2000, Yellow = 3000, Red = 4000, InfraRed = 500 });
			// Unit multipliers and zero offsets leave ASTM at 3 in polled results; setting ASMTOFF
			// to 1 later makes it 4.
			_Dev.WriteAsmtAndSayboltParams(new AsmtAndSayboltParams { AsmtMultiplier = 1, SayboltMultiplier = 1 });
		}

		public void Dispose()
		{
			_Dev.DisconnectProtocolPort();
			_Dev.DisconnectConsole();
		}

		[Fact]
		public void ConsoleConnectsOnlyOnReadyLine()
		{
			Assert.True(_Dev.IsConsoleReady);
			// The board sends the ready line in two parts.
			Assert.Contains("CONSOLE READY", _Rx);
			_Dev.DisconnectConsole();
			Assert.False(_Dev.IsConsoleReady);

			// The RS485 link never says CONSOLE READY: the wait runs out.
			ChaDevice other = new ChaDevice();
			other.ConnectConsole(_Board.Rs485Port);
			Assert.False(other.IsConsoleReady);
			other.DisconnectConsole();
		}

		[Fact]
		public void ModbusRtuConnectsAtTheBoardsRtuNumberOnly()
		{
			_Dev.ConnectProtocolPort(_Board.Rs485Port, "Modbus RTU", 1);
			Assert.True(_Dev.IsProtoPortReady, string.Join("|", _Rx) + "##" + string.Join("|", _Tx));
			_Dev.DisconnectProtocolPort();
			Assert.False(_Dev.IsProtoPortReady);

			// Unit 2 gets no answer. The logged request is unit 2, function 3, address 0, count 1:
			// the read of 40001 minus the holding origin, followed by its CRC with the low byte
			// first.
			_Dev.ConnectProtocolPort(_Board.Rs485Port, "Modbus RTU", 2);
			Assert.False(_Dev.IsProtoPortReady);
			Assert.Contains("Test Modbus RTU Failed.", _Rx);
			Assert.Contains("02 03 00 00 00 01 84 39", _Tx);
		}

		[Fact]
		public void ProprietaryConnectsOnEfReply()
		{
			_Dev.ConnectProtocolPort(_Board.Rs485Port, "Proprietary", 1);
			Assert.True(_Dev.IsProtoPortReady);
			// Three characters of code, eleven five-character values, ten separators and ';' make
			// up the 69 of CMD_FULL_RESP_LENGTH.
			Assert.Contains("EF=03000:05000:07000:00050:00300:02000:01000:02000:03000:04000:00500;", _Rx);
		}

		[Fact]
		public void SetRtuMovesTheModbusAddress()
		{
			_Dev.ExecuteSetCommand("SETRTU", 7);
			try
			{
				Assert.Equal(7, _Dev.ExecuteGetIntCommand("SETRTU"));
				_Dev.ConnectProtocolPort(_Board.Rs485Port, "Modbus RTU", 7);
				Assert.True(_Dev.IsProtoPortReady);
				// A unit number of 256 does not fit in a byte. Assert.Throws needs the exact type
				// Exception here, not a subclass.
				Assert.Throws<Exception>(() => _Dev.ExecuteSetCommand("SETRTU", 256));
			}
			finally
			{
				// The fixture board outlives this test, so a unit left at 7 would fail the tests
				// that connect at unit 1.
				_Dev.ExecuteSetCommand("SETRTU", 1);
			}
		}

		[Fact]
		public void ParametersAndDacValuesReadBack()
		{
			_Dev.WriteAsmtAndSayboltParams(new AsmtAndSayboltParams { AsmtMultiplier = 1.5f, AsmtOffset = -0.25f, SayboltMultiplier = 2, SayboltOffset = 3 });
			AsmtAndSayboltParams p = _Dev.ReadAsmtAndSayboltParams();
			Assert.Equal(new[] { 1.5f, -0.25f, 2, 3 }, new[] { p.AsmtMultiplier, p.AsmtOffset, p.SayboltMultiplier, p.SayboltOffset });

			DacValues d = _Dev.ReadDacValues();
			Assert.Equal(new[] { 1000, 2000, 3000, 4000, 500 }, new[] { d.Blue, d.Green, d.Yellow, d.Red, d.InfraRed });
		}

		[Fact]
		public void ConsoleNumbersKeepTheDecimalPointInACommaCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE writes decimals with a comma, but the values must still go out and come back
			// with a point.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				_Dev.WriteAsmtAndSayboltParams(new AsmtAndSayboltParams { AsmtMultiplier = 1.5f, AsmtOffset = -0.25f, SayboltMultiplier = 2, SayboltOffset = 3 });
				AsmtAndSayboltParams p = _Dev.ReadAsmtAndSayboltParams();
				Assert.Equal(new[] { 1.5f, -0.25f, 2, 3 }, new[] { p.AsmtMultiplier, p.AsmtOffset, p.SayboltMultiplier, p.SayboltOffset });
				Assert.Equal(24.42, _Dev.ExecuteLevelCalibration().Blue);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void NormalOperationGivesProbeAndReferenceValues()
		{
			DacValues[] r = _Dev.ExecuteNormalOperation();
			DacValues probe = r[NormalOperationResults.ProbeValues];
			DacValues reference = r[NormalOperationResults.ReferenceValues];
			Assert.Equal(new[] { 2000, 4000, 6000, 8000, 1000 }, new[] { probe.Blue, probe.Green, probe.Yellow, probe.Red, probe.InfraRed });
			Assert.Equal(new[] { 3000, 6000, 9000, 12000, 1500 }, new[] { reference.Blue, reference.Green, reference.Yellow, reference.Red, reference.InfraRed });
		}

		[Fact]
		public void LevelCalibrationGivesPercentages()
		{
			LevelValues v = _Dev.ExecuteLevelCalibration();
			Assert.Equal(new[] { 24.42, 48.84, 73.26, 97.68, 12.21 }, new[] { v.Blue, v.Green, v.Yellow, v.Red, v.InfraRed });
		}

		[Fact]
		public void ChromaticCalibrationWaitsForEachFilter()
		{
			// With the blue DAC at 0, the OG590 blue readings are -1 and its blue level is NaN.
			// The constructor writes the DAC values again before the next test.
			_Dev.ExecuteSetCommand("DACBLVAL", 0);
			int requests = 0;
			// The handler continues inside the event, so each filter change is confirmed before
			// the event returns.
			_Dev.ChangeFilterRequest += () => { requests++; _Dev.ContinueWithFilterChanged(); };
			ChromaticValues c = _Dev.ExecuteChromaticCalibration();

			Assert.Equal(ChromaticValues.Filters.Count, requests);
			ChromaticValues.FilterValues og590 = c.Values[ChromaticValues.Filters.OG590];
			Assert.Equal(3, og590.Gain);
			Assert.Equal(new[] { 0.3, 0.6, 0.9, 1.2 }, new[] { og590.Col0, og590.Col1, og590.Col2, og590.Col3 });
			Assert.Equal(new[] { -1, -1, 4002, 6002, 6002, 9002, 8002, 12002 },
				new[] { og590.Bp, og590.Br, og590.Gp, og590.Gr, og590.Yp, og590.Yr, og590.Rp, og590.Rr });
			Assert.True(double.IsNaN(og590.Bl));
			Assert.Equal(new[] { 6.0, 9.0, 12.0 }, new[] { og590.Gl, og590.Yl, og590.Rl });
			Assert.Equal(8.0, c.Values[ChromaticValues.Filters.RG630].Gl);
		}

		[Fact]
		public void AsciiOperationsGetTheirReplies()
		{
			_Dev.ConnectProtocolPort(_Board.Rs485Port, "Proprietary", 1);
			_Dev.ExecuteDTOperation();
			_Dev.ExecuteE1Operation();
			_Dev.ExecuteE2Operation();
			_Dev.ExecuteELOperation();
			_Dev.ExecuteEFOperation();
			// Each reply length matches its constant: DT=00000; is 9 characters, and EL's six
			// values make 39. The range takes the four replies before EF's, which is the last one.
			Assert.Equal(new[] { "DT=00000;", "E1=00300;", "E2=02000;", "EL=03000:05000:07000:00050:00300:02000;" },
				_Rx.GetRange(_Rx.Count - 5, 4));
		}

		[Theory]
		[InlineData("Modbus RTU")]
		[InlineData("Proprietary")]
		public void PollingBringsTheMeasurement(string protocol)
		{
			_Dev.ConnectProtocolPort(_Board.Rs485Port, protocol, 1);
			var results = new System.Collections.Concurrent.BlockingCollection<OperationResults>();
			_Dev.UpdateOperationResults += results.Add;
			_Dev.StartPolling(50);

			OperationResults r;
			Assert.True(results.TryTake(out r, 5000));
			Assert.Equal(new[] { 10f, 20, 30, 40, 5, 30, 50, 70, 0.5f, 3, 20 },
				new[] { r.Bc, r.Gc, r.Yc, r.Rc, r.IRc, r.X, r.Y, r.Z, r.HazeT, r.ASTM, r.Saybolt });

			// Results already queued still carry ASTM 3, so the loop drains them until the offset
			// shows.
			_Dev.ExecuteSetCommand("ASMTOFF", 1);
			while (r.ASTM != 4)
			{
				Assert.True(results.TryTake(out r, 5000));
			}
			// xunit waits for the worker that the test started before it disposes the test.
			_Dev.StopPolling();
		}

		[Fact]
		public void PollingWaitsOutADisconnectAndGoesOnAfterTheNextConnect()
		{
			_Dev.ConnectProtocolPort(_Board.Rs485Port, "Proprietary", 1);
			var results = new System.Collections.Concurrent.BlockingCollection<OperationResults>();
			_Dev.UpdateOperationResults += results.Add;
			_Dev.StartPolling(50);
			OperationResults r;
			Assert.True(results.TryTake(out r, 5000));

			_Dev.DisconnectProtocolPort();
			// Polls fall due while the link is down. The queue is then emptied, so only a result
			// that arrives after reconnecting counts.
			Thread.Sleep(500);
			while (results.TryTake(out r))
			{
			}
			_Dev.ConnectProtocolPort(_Board.Rs485Port, "Proprietary", 1);
			Assert.True(results.TryTake(out r, 5000));
			_Dev.StopPolling();
		}

		[Fact]
		public void BadEfRepliesAreLoggedAndSkipped()
		{
			// Each field is in hundredths, in the order X, Y, Z, HazeT, ASTM, Saybolt, Bc, Gc, Yc,
			// Rc, IRc. So 03000 gives X = 30 and 00050 gives HazeT = 0.5.
			string good = "EF=03000:05000:07000:00050:00300:02000:01000:02000:03000:04000:00500;";
			// The cases hit each check in turn: one character short, ':' in place of the final
			// ';', a ';' after the fourth value, and a non-digit.
			foreach (var c in new[] {
				new { Reply = good.Substring(1), Log = "INCORRECT EF COMMAND RESPONSE! LENGTH IS WRONG!" },
				new { Reply = good.Replace(';', ':'), Log = "INCORRECT EF COMMAND RESPONSE! NO TERMINATION CHARACTER!" },
				new { Reply = good.Replace("00050:", "00050;"), Log = "INCORRECT EF COMMAND RESPONSE! WRONG NUMBER OF VALUES!" },
				new { Reply = good.Replace("00050", "0005x"), Log = "INCORRECT EF COMMAND RESPONSE! WRONG VALUES!" } })
			{
				// A bad reply yields null, and its reason is the last received log line.
				Assert.Null(Ui.Call(_Dev, "ParseStdLongReply", c.Reply));
				Assert.Equal(c.Log, _Rx[_Rx.Count - 1]);
			}
			OperationResults r = (OperationResults)Ui.Call(_Dev, "ParseStdLongReply", good);
			Assert.Equal(new[] { 30f, 0.5f, 10, 5 }, new[] { r.X, r.HazeT, r.Bc, r.IRc });
		}
	}
}
