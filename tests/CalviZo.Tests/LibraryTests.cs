/*
 * Exercises the shared library under the application: serial and TCP byte channels against the
 * board fixture, BCD and hex conversion, logical string ordering, the translator and its subjects,
 * XML value helpers, the log and text file wrapper, assembly attribute reading and two painted
 * controls. xUnit builds one Board per test class through IClassFixture and passes it to the
 * constructor, so the channel tests share its port names. The assembly attributes declared below
 * are the values that AssemblyInfoReadsAttributesAndFallbacks reads back from this test assembly.
 * Paint and Count are the drawing helpers the control test relies on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using GalroRa.WinMLib;
using GalroRa.WinMLib.Attributes;
using GalroRa.WinMLib.CommChannels;
using GalroRa.WinMLib.Comparers;
using GalroRa.WinMLib.Controls;
using GalroRa.WinMLib.Conversions;
using GalroRa.WinMLib.Globalization;
using GalroRa.WinMLib.Logging;
using WinMLib.Conversions;
using Xunit;

[assembly: ProductVersion("2.5")]
[assembly: ProductReleaseDate("2026-12-14")]
[assembly: AssemblyCompanyWebSite("example.org")]
[assembly: AssemblyCompanyEmail("info@example.org")]

namespace CalviZo.Tests
{
	/// <summary>
	/// xUnit creates the Board fixture once for this class and hands the same instance to every
	/// test.
	/// </summary>
	public class LibraryTests : IClassFixture<Board>
	{
		readonly Board _Board;

		public LibraryTests(Board board)
		{
			_Board = board;
		}

		[Fact]
		public void SerialPortChannelOpensComPortByNumber()
		{
			// On this host a link named COM97 in the working folder stands for the port.
			string link = Path.Combine(Environment.CurrentDirectory, "COM97");
			// Clears any link left by an earlier run; File.Delete does not throw when the file is
			// absent.
			File.Delete(link);
			// Points the link at the board's RS-485 port, and waiting for ln to exit makes sure
			// the link exists before Open looks for it.
			System.Diagnostics.Process.Start("ln", "-s " + _Board.Rs485Port + " " + link).WaitForExit();
			// The port number 97 must match the link's name.
			SerialPortChannel channel = new SerialPortChannel(97, 1200, 2000, 2000);
			channel.Open();
			// Nothing has been sent yet, so Read with no count returns null rather than an empty
			// array.
			Assert.Null(channel.Read());
			// The count of 3 sends only "DT\r" and cuts off the E1 command that follows it in the
			// buffer.
			channel.Write(Encoding.ASCII.GetBytes("DT\rE1\r"), 3);
			Thread.Sleep(200);
			Assert.Equal("DT=00000;", Encoding.ASCII.GetString(channel.Read(9)));
			// Exactly the 9 reply bytes were taken and nothing is left, which shows that E1 never
			// went out.
			Assert.Null(channel.Read());
			channel.Write(Encoding.ASCII.GetBytes("E2\r"), 3);
			Thread.Sleep(200);
			// Without a count, Read returns whatever has arrived, here the 9-byte E2 reply.
			Assert.Equal("E2=00952;", Encoding.ASCII.GetString(channel.Read()));
			// The second reply comes after the first has been read: Read waits for all it asked for.
			channel.Write(Encoding.ASCII.GetBytes("DT\r"), 3);
			// The E1 request goes out 100 ms later on another thread, while Read(18) is already
			// waiting.
			System.Threading.Tasks.Task.Delay(100).ContinueWith(t => channel.Write(Encoding.ASCII.GetBytes("E1\r"), 3));
			// 18 bytes are two 9-byte replies, joined in the order the requests were sent.
			Assert.Equal("DT=00000;E1=00205;", Encoding.ASCII.GetString(channel.Read(18)));
			channel.Close();
			File.Delete(link);
		}

		[Fact]
		public void TcpSocketChannelTalksToTheBoard()
		{
			// Connects over loopback to the board's TCP port.
			TcpSocketChannel channel = new TcpSocketChannel(_Board.TcpPort, "127.0.0.1");
			// Set before Open.
			channel.ReadTimeout = 300;
			channel.Open();
			Assert.Null(channel.Read());
			// A Modbus TCP read of one holding register: transaction 1, protocol 0, length 6, unit
			// 1, function 3, start 0, count 1. The last byte lies beyond the 12 that are written.
			byte[] request = { 0, 1, 0, 0, 0, 6, 1, 3, 0, 0, 0, 1, 0xFF };
			channel.Write(request, 12);
			// The reply echoes transaction 1, has length 5 and 2 data bytes, and carries 110, the
			// same value ModbusTests reads from register 40001.
			Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 5, 1, 3, 2, 0, 110 }, channel.Read(11));
			channel.Write(request, 12);
			Thread.Sleep(200);
			// Read with no count returns the whole 11-byte reply that arrived during the sleep.
			Assert.Equal(11, channel.Read().Length);
			// A count of 14 exceeds the 13-byte array, so Write refuses it.
			Assert.Throws<InvalidOperationException>(() => channel.Write(request, 14));
			channel.Write(request, 12);
			System.Threading.Tasks.Task.Delay(100).ContinueWith(t => channel.Write(request, 12));
			// 22 bytes are two 11-byte replies; the second request is sent 100 ms later while Read
			// waits.
			Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 5, 1, 3, 2, 0, 110, 0, 1, 0, 0, 0, 5, 1, 3, 2, 0, 110 }, channel.Read(22));
			channel.Close();
		}

		[Fact]
		public void BcdAndHexConversions()
		{
			// Each decimal digit becomes one nibble, so 12345678 gives 0x12345678.
			Assert.Equal(0x12345678, BCD.IntToBCD(12345678));
			// Only the low 16 bits are asserted: 1005678 still yields 5678 in them, and the higher
			// digits are not checked.
			Assert.Equal(0x5678, BCD.IntToBCD(1005678) & 0xFFFF);
			// The reverse direction: the nibbles 1, 2, 3 and 4 read as decimal 1234.
			Assert.Equal(1234, BCD.BCDToInt(0x1234));
			Assert.Equal(new byte[] { 0x0A, 0xFF }, Hex.StringToByteArray("0AFF"));
			// An odd number of hex characters cannot form whole bytes and throws
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => Hex.StringToByteArray("0AF"));
		}

		[Fact]
		public void LogicalCompareSortsNumbersByValue()
		{
			// Digit runs compare by numeric value, so 2 sorts before 10, where ordinal order would
			// put "a10" first.
			Assert.True(StringLogicalComparer.Compare("a2", "a10") < 0);
			Assert.True(StringLogicalComparer.Compare("a10", "a2") > 0);
			// Letters compare without regard to case, and a prefix sorts before the longer string.
			Assert.Equal(0, StringLogicalComparer.Compare("abc", "ABC"));
			Assert.True(StringLogicalComparer.Compare("ab", "abc") < 0);
			// At the same position a digit sorts before a letter.
			Assert.True(StringLogicalComparer.Compare("a1", "ab") < 0);
			// When the values are equal, the form with more leading zeros sorts first. "x8" is
			// still greater than "x007" because 8 > 7 by value.
			Assert.True(StringLogicalComparer.Compare("007", "7") < 0);
			Assert.True(StringLogicalComparer.Compare("7", "007") > 0);
			Assert.True(StringLogicalComparer.Compare("x8", "x007") > 0);
			// A space and a '-' both sort before a letter.
			Assert.True(StringLogicalComparer.Compare(" z", "a") < 0);
			Assert.True(StringLogicalComparer.Compare("a", "-a") > 0);
			// null equals null and sorts before the empty string, and the empty string sorts
			// before "a".
			Assert.Equal(0, StringLogicalComparer.Compare(null, null));
			Assert.True(StringLogicalComparer.Compare(null, "") < 0);
			Assert.True(StringLogicalComparer.Compare("", null) > 0);
			Assert.Equal(0, StringLogicalComparer.Compare("", ""));
			Assert.True(StringLogicalComparer.Compare("", "a") < 0);
			Assert.True(StringLogicalComparer.Compare("a", "") > 0);
		}

		/// <summary>
		/// A resource manager that the caller hands in: each text names its culture.
		/// </summary>
		class Texts : ResourceManager
		{
			/// <summary>
			/// Answers every name except Broken with the culture name, a colon and the name, so a
			/// test can see which culture the Translator asked for.
			/// </summary>
			public override string GetString(string name, CultureInfo culture)
			{
				// Broken throws the way a missing resource would, to exercise the Translator's
				// fallback.
				if (name == "Broken")
				{
					throw new MissingManifestResourceException();
				}
				return culture.Name + ":" + name;
			}
		}

		/// <summary>
		/// Keeps the text it was last given, so a test can see whether the Translator reached it.
		/// </summary>
		class Subject : ITranslatable
		{
			public string Title;

			/// <summary>
			/// The Translator calls this for each registered subject; the test shows that this
			/// happens when CultureInfo changes.
			/// </summary>
			public void TranslateMe(Translator t)
			{
				Title = t.Translate("Title");
			}
		}

		[Fact]
		public void TranslatorRetranslatesItsSubjects()
		{
			// With no culture given, the first lookup reaches Texts with en-US.
			Translator t = new Translator(null, new Texts());
			Assert.Equal("en-US:Title", t.Translate("Title"));
			// A MissingManifestResourceException from the resource manager comes back as an empty
			// string.
			Assert.Equal("", t.Translate("Broken"));
			// A null or empty key is rejected with ArgumentException.
			Assert.Throws<ArgumentException>(() => t.Translate(null));
			Assert.Throws<ArgumentException>(() => t.Translate(""));
			// Without a resource manager, Translate throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => new Translator(null, null).Translate("Title"));

			Subject kept = new Subject(), removed = new Subject();
			t.AddTranslationSubject(kept);
			t.AddTranslationSubject(removed);
			t.RemoveTranslationSubject(removed);
			// Setting CultureInfo retranslates each subject that is still registered, using the
			// new culture.
			t.CultureInfo = new CultureInfo("de-DE");
			Assert.Equal("de-DE:Title", kept.Title);
			// removed was added and then removed and still has no Title, so adding a subject does
			// not translate it right away.
			Assert.Null(removed.Title);
			// Date formatting follows the Translator's culture, so MMMM gives the German month
			// name.
			Assert.Equal("Dezember", t.Translate(new DateTime(2026, 12, 14), "MMMM"));
			// A null culture and a null subject are both rejected with ArgumentException.
			Assert.Throws<ArgumentException>(() => t.CultureInfo = null);
			Assert.Throws<ArgumentException>(() => t.AddTranslationSubject(null));
		}

		[Fact]
		public void XmlHelpersReadValuesAndDefaults()
		{
			// A list is a named parent with Item children; a single value is a direct child
			// element.
			XElement root = XElement.Parse("<Root><Ports><Item>3</Item><Item>5</Item></Ports><Days><Item>Monday</Item></Days>" +
				"<Name>x</Name><Rate>2.5</Rate><Empty/><Kind>Friday</Kind></Root>");
			// Item texts are converted to the requested type, including nullable int.
			Assert.Equal(new[] { 3, 5 }, Xml.GetListValue<int>(root, "Ports"));
			Assert.Equal(new int?[] { 3, 5 }, Xml.GetListValue<int?>(root, "Ports"));
			// Enum items are parsed by name.
			Assert.Equal(DayOfWeek.Monday, Assert.Single(Xml.GetListValue<DayOfWeek>(root, "Days")));
			// A missing parent or a null root gives an empty list, with no exception.
			Assert.Empty(Xml.GetListValue<int>(root, "Missing"));
			Assert.Empty(Xml.GetListValue<int>(null, "Ports"));
			// ListToXml writes the same parent-and-Item shape, so reading it back returns 1.5 and
			// 2.0.
			XElement back = new XElement("Root", Xml.ListToXml(new List<double> { 1.5, 2 }, "Values"));
			Assert.Equal(new[] { 1.5, 2.0 }, Xml.GetListValue<double>(back, "Values"));

			Assert.Equal(DayOfWeek.Friday, Xml.GetEnumValue(root, "Kind", DayOfWeek.Sunday));
			// A missing element or a null root returns the default that was passed in.
			Assert.Equal(DayOfWeek.Sunday, Xml.GetEnumValue(root, "Missing", DayOfWeek.Sunday));
			Assert.Equal("x", Xml.GetStringValue(root, "Name", "d"));
			Assert.Equal("d", Xml.GetStringValue(root, "Missing", "d"));
			Assert.Equal("d", Xml.GetStringValue(null, "Name", "d"));
			Assert.Equal(2.5, Xml.GetNumberValue(root, "Rate", 0.0));
			// The nullable overload parses 2.5 as well.
			Assert.Equal(2.5, Xml.GetNumberValue<double?>(root, "Rate", null));
			// An empty element counts as missing and gives the default 7.
			Assert.Equal(7, Xml.GetNumberValue(root, "Empty", 7));
			Assert.Equal(7, Xml.GetNumberValue(root, "Missing", 7));
			Assert.Equal(7, Xml.GetNumberValue(null, "Rate", 7));
		}

		[Fact]
		public void LogAndTextFileWrapperWrite()
		{
			// GetTempFileName creates an empty file, so the line count below counts only what Log
			// wrote.
			string path = Path.GetTempFileName();
			Log.LogFilePath = path;
			Log.Write("Port {0} opened", 3);
			// While Enabled is false, Write drops its message; turning it back on keeps the static
			// Log working for later callers.
			Log.Enabled = false;
			Log.Write("not written");
			Log.Enabled = true;
			string[] lines = File.ReadAllLines(path);
			Assert.Single(lines);
			// Each line is a timestamp, two spaces and the formatted message.
			Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d  Port 3 opened$", lines[0]);

			TextFileWrapper writer = new TextFileWrapper(path, FileMode.Create, FileAccess.Write);
			// With write access only, Open creates a Writer and leaves Reader null.
			// FileMode.Create empties the log file here.
			writer.Open();
			Assert.Null(writer.Reader);
			writer.Writer.WriteLine("first line");
			writer.Close();
			// Close sets Writer back to null.
			Assert.Null(writer.Writer);
			TextFileWrapper reader = new TextFileWrapper(path, FileMode.Create, FileAccess.Read);
			// The mode passed to Open replaces the constructor's Create, so the file opens as it
			// is and its line survives instead of being truncated.
			reader.Open(FileMode.Open);
			Assert.Equal("first line", reader.Reader.ReadLine());
			reader.Close();
		}

		[Fact]
		public void AssemblyInfoReadsAttributesAndFallbacks()
		{
			// The custom attributes declared at the top of this file are what ProductVersion,
			// ProductReleaseDate, CompanyWebSite and CompanyEmail return.
			AssemblyInfo tests = new AssemblyInfo(Assembly.GetExecutingAssembly());
			Assert.Equal("CalviZo.Tests", tests.Title);
			Assert.Equal("CalviZo.Tests", tests.ProductName);
			Assert.Equal("1.0.0.0", tests.AssemblyVersion);
			Assert.Equal("2.5", tests.ProductVersion);
			Assert.Equal("2026-12-14", tests.ProductReleaseDate);
			Assert.Equal("example.org", tests.CompanyWebSite);
			Assert.Equal("info@example.org", tests.CompanyEmail);

			AssemblyInfo program = new AssemblyInfo(typeof(Program).Assembly);
			Assert.Equal("CalviZo", program.Title);
			Assert.Equal("1.01", program.ProductVersion);
			// Where the program assembly supplies no value, these read as an empty string rather
			// than null.
			Assert.Equal("", program.ProductReleaseDate);
			Assert.Equal("", program.CompanyWebSite);
			Assert.Equal("", program.CompanyEmail);
		}

		[Fact]
		public void ControlsPaintTextAndBorder()
		{
			ProgressBarWithText bar = new ProgressBarWithText();
			bar.Size = new Size(100, 24);
			bar.Value = 0;
			Bitmap plain = Paint(bar);
			// At value 0 the bar still draws its text, detected as more than 10 dark pixels with
			// brightness under 0.3.
			Assert.True(Count(plain, c => c.GetBrightness() < 0.3f) > 10, "text");
			// 100 of 0..200 is painted as 50 of 0..100 is: the same text and fill.
			Bitmap half = Paint(new ProgressBarWithText { Size = bar.Size, Value = 50 });
			Bitmap halfOf200 = Paint(new ProgressBarWithText { Size = bar.Size, Maximum = 200, Value = 100 });
			// Comparing every pixel catches a difference in either the text or the fill width.
			for (int x = 0; x < bar.Width; x++)
				for (int y = 0; y < bar.Height; y++)
					Assert.Equal(half.GetPixel(x, y), halfOf200.GetPixel(x, y));

			BorderedLabel label = new BorderedLabel();
			label.Size = new Size(60, 20);
			label.BorderColor = Color.Red;
			label.BorderWidth = 2;
			Bitmap framed = Paint(label);
			// A 2-pixel red border covers pixels 0 and 1 on each edge: (1,1) lies near the
			// top-left and (58,18) near the bottom-right of the 60 by 20 label, while the centre
			// (30,10) is not red.
			Assert.Equal(Color.Red.ToArgb(), framed.GetPixel(1, 1).ToArgb());
			Assert.Equal(Color.Red.ToArgb(), framed.GetPixel(58, 18).ToArgb());
			Assert.NotEqual(Color.Red.ToArgb(), framed.GetPixel(30, 10).ToArgb());
		}

		/// <summary>
		/// Renders a control into a bitmap of its own size, so pixels can be read without showing a
		/// window.
		/// </summary>
		static Bitmap Paint(System.Windows.Forms.Control control)
		{
			Bitmap bitmap = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
			return bitmap;
		}

		/// <summary>
		/// Counts the pixels that match the predicate, visiting each pixel with GetPixel.
		/// </summary>
		static int Count(Bitmap bitmap, Func<Color, bool> match)
		{
			int n = 0;
			for (int x = 0; x < bitmap.Width; x++)
				for (int y = 0; y < bitmap.Height; y++)
					n += match(bitmap.GetPixel(x, y)) ? 1 : 0;
			return n;
		}
	}
}
