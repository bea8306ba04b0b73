/*
 * Tests an Intel HEX reader, three loader classes and the firmware upgrade view against the same
 * Board stub. Record builds single HEX lines, and Firmware is a temporary file made of Records.
 * Its type 4 and type 2 records move later data above 0x10000, so the reader must combine both
 * kinds of extended address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using CalviZo.Views;
using GalroRa.WinMLib.Loaders;
using Xunit;

namespace CalviZo.Tests
{
	public class FirmwareTests : IClassFixture<Board>
	{
		readonly Board _Board;

		public FirmwareTests(Board board)
		{
			_Board = board;
		}

		/// <summary>
		/// One HEX record with its checksum.
		/// </summary>
		static string Record(int type, int addr, params byte[] data)
		{
			List<byte> b = new List<byte> { (byte)data.Length, (byte)(addr >> 8), (byte)addr, (byte)type };
			b.AddRange(data);
			int sum = b.Sum(x => x);
			// The checksum is the low byte of minus the byte sum, so all the bytes of a line add
			// to zero; Record(1, 0) gives :00000001FF.
			return ":" + BitConverter.ToString(b.ToArray()).Replace("-", "") + ((byte)-sum).ToString("X2");
		}

		static string HexFile(params string[] lines)
		{
			string path = Path.GetTempFileName();
			File.WriteAllLines(path, lines);
			return path;
		}

		/// <summary>
		/// Type 4 with 0x0001 puts the next data at 0x10004. Type 2 with 0x1000 means 0x1000 × 16,
		/// so 0x0020 lands at 0x10020.
		/// </summary>
		static readonly string[] Records = {
			Record(0, 0x0010, 0xDE, 0xAD, 0xBE, 0xEF),
			Record(4, 0, 0x00, 0x01),
			Record(0, 0x0004, 0xAA, 0xBB),
			Record(2, 0, 0x10, 0x00),
			Record(0, 0x0020, 0xCC),
			Record(1, 0) };
		static readonly string Firmware = HexFile(Records);

		[Fact]
		public void HexReaderPlacesDataAtFullAddresses()
		{
			byte[] image = new byte[0x20000];
			int first, last;
			IntelHexReader.Read(HexFile(Records.Concat(new[] { "ignored after the end record" }).ToArray()), image, 0, out first, out last);
			Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, image.Skip(0x10).Take(4));
			Assert.Equal(new byte[] { 0xAA, 0xBB }, image.Skip(0x10004).Take(2));
			Assert.Equal(0xCC, image[0x10020]);
			Assert.Equal(0x10, first);
			// last is one past the highest byte written, 0x10020.
			Assert.Equal(0x10021, last);

			IntelHexReader.Read(Firmware, image, 0x10, out first, out last);
			// The offset is taken off every address, so the lowest address, 0x10, reports as 0.
			Assert.Equal(0, first);

			string good = Record(0, 0, 1);
			// A missing ':', a wrong checksum digit and an unknown record type each throw.
			foreach (string bad in new[] { good.Substring(1), good.Substring(0, good.Length - 1) + "0", Record(6, 0, 1) })
			{
				Assert.Throws<InvalidOperationException>(() => IntelHexReader.Read(HexFile(bad), image, 0, out first, out last));
			}
		}

		[Fact]
		public void LoadersDownloadThroughTheNativeLibraries()
		{
			string bad = HexFile(Record(0, 0, 1), "garbage");
			foreach (Func<CallbackLoaderDelegate, ILoader> make in new Func<CallbackLoaderDelegate, ILoader>[] {
				cb => new MMARM7Loader(3, 20) { CallbackLoader = cb },
				cb => new MMARM7ISPLoader(3, 20) { CallbackLoader = cb },
				cb => new STM32Loader(3, true, true) { CallbackLoader = cb } })
			{
				int code, last = -1;
				List<string> messages = new List<string>();
				make((int p, ref LoaderCallback d) => { last = p; if (d.outputMsg != null) messages.Add(d.outputMsg); }).Download(Firmware, out code);
				Assert.Equal(0, code);
				Assert.Equal(100, last);
				// Port index 2 comes from the first constructor argument 3, just as ttyS12 gives
				// 11 in the view test.
				Assert.Equal(new[] { "Downloading " + Firmware + " (port index 2)" }, messages);

				make(null).Download(bad, out code);
				// Codes seen here: 0 for done, 1 for a missing file, 2 for a bad record, 3 for
				// cancelled.
				Assert.Equal(2, code);
				make(null).Download(Firmware + ".missing", out code);
				Assert.Equal(1, code);

				int calls = 0;
				// Cancelling on the third callback ends the download with code 3 and no further
				// callbacks.
				make((int p, ref LoaderCallback d) => d.cancelRequested = ++calls == 3 ? 1 : 0).Download(Firmware, out code);
				Assert.Equal(3, code);
				Assert.Equal(3, calls);

				using (SerialPort port = new SerialPort(_Board.Rs485Port))
				{
					port.Open();
					// Both mode switches only need to run on an open port without throwing.
					make(null).SetProgramMode(port);
					make(null).SetRunMode(port);
				}
			}
		}

		[Fact]
		public void UpgradeShowsLoaderMessagesProgressAndStop()
		{
			Program.Cfg = new Config();
			FirmwareUpgradeView view = new FirmwareUpgradeView();
			Form form = Ui.Show(view);
			Ui.Get<TextBox>(view, "_ctrlHexFilePath").Text = Firmware;
			ComboBox port = Ui.Get<ComboBox>(view, "_ctrlConsoleSerialPort");
			// Items.Add returns the new item's index, which selects it.
			port.SelectedIndex = port.Items.Add("/dev/ttyS12");
			TextBox messages = Ui.Get<TextBox>(view, "_ctrlMessages");
			ProgressBar bar = Ui.Get<ProgressBar>(view, "_ctrlProgressBar");
			Button upgrade = Ui.Get<Button>(view, "_btnUpgrade");

			int top = 0;
			// top keeps the highest value seen on each repaint, whatever the bar shows at the end.
			bar.Invalidated += (s, e) => top = Math.Max(top, bar.Value);
			upgrade.PerformClick();
			// Done. ends every run, failed or not.
			Ui.PumpUntil(() => messages.Text.Contains("Done."));
			Assert.Contains("Downloading " + Firmware + " (port index 11)", messages.Text);
			Assert.DoesNotContain("ERROR", messages.Text);
			Assert.Equal(100, top);
			Assert.True(upgrade.Enabled);

			// Stop before the first callback comes through: the loader gets the request at once.
			upgrade.PerformClick();
			Ui.Get<Button>(view, "_btnStop").PerformClick();
			Ui.PumpUntil(() => messages.Text.Contains("Done."));
			// Code 3 is the loader's cancel result, as in the direct loader test.
			Assert.Contains("ERROR: Loader return error: 3", messages.Text);
			form.Close();
		}
	}
}
