/*
 * Tests the Modbus client library. The same register reads, writes, raw command and error cases
 * run through the RTU client over the board's serial port and the TCP client over loopback.
 * Separately, the frame building, parsing, CRC and header checks of ModbusCore, the float byte
 * orders of FloatCast and the address ranges of ModbusRegisters are tested with no connection.
 * ReadAndWrite holds the shared sequence, so both transports must see identical register contents
 * on the board fixture. Addresses use the classic numbering, where the leading digit picks the
 * table: 1 for coils, 10001 for discrete inputs, 30001 for input registers and 40001 for holding
 * registers.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using GalroRa.Modbus;
using Xunit;

namespace CalviZo.Tests
{
	public class ModbusTests : IClassFixture<Board>
	{
		readonly Board _Board;

		public ModbusTests(Board board)
		{
			_Board = board;
		}

		/// <summary>
		/// The same reads and writes through either client; the board's DAC values are 2048.
		/// </summary>
		static void ReadAndWrite(IModbusClient client)
		{
			// Register 40001 holds 110, the same value the raw TCP channel test finds in its
			// reply.
			Assert.Equal(110, client.ReadRegister(40001));
			// Reads the registers at 40011 as a float.
			Assert.Equal(20.48f, client.ReadRegister(40011, FloatValueFormat.Default));
			// ASTM and Saybolt as the board computes them, in doubles, from Yc and Bc.
			Assert.Equal(new[] { 20.48f, 20.48f, 20.48f, 20.48f, 20.48f, 40.96f, 40.96f, 40.96f, 2.048f, (float)(20.48 / 10), (float)(30 - 20.48) },
				client.ReadBatchRegisters(40011, 11, FloatValueFormat.Default));

			// A write to holding register 40050 is read back at input register 30050 with the same
			// value.
			client.WriteRegister(40050, 0xBEEF);
			Assert.Equal(0xBEEF, client.ReadRegister(30050));
			// Batch calls cover the consecutive registers 40060 to 40062.
			client.WriteBatchRegister(40060, new List<int> { 1, 2, 3 });
			Assert.Equal(new[] { 1, 2, 3 }, client.ReadBatchRegisters(40060, 3));
			// Writing and reading with the same byte order must return the value unchanged, for
			// each order tried.
			client.WriteRegister(40070, -1.5f, FloatValueFormat.WordSwap);
			Assert.Equal(-1.5f, client.ReadRegister(40070, FloatValueFormat.WordSwap));
			client.WriteBatchRegister(40080, new List<float> { 0.25f, 1e6f }, FloatValueFormat.ByteSwap);
			Assert.Equal(new[] { 0.25f, 1e6f }, client.ReadBatchRegisters(40080, 2, FloatValueFormat.ByteSwap));

			byte[] reply;
			// ExecuteCommand sends raw bytes and returns the board's answer through reply; the
			// board echoes PING.
			client.ExecuteCommand(Encoding.ASCII.GetBytes("PING"), out reply);
			Assert.Equal("PING", Encoding.ASCII.GetString(reply));

			// Refused write, address past the table, function the board lacks (coils).
			Assert.Equal(3, Assert.Throws<ModbusExceptionException>(() => client.WriteRegister(40001, 5)).Code);
			Assert.Equal(2, Assert.Throws<ModbusExceptionException>(() => client.ReadRegister(40101)).Code);
			Assert.Equal(1, Assert.Throws<ModbusExceptionException>(() => client.ReadRegister(1)).Code);
			// Reading 20001 gives a ModbusProtocolException, not a Modbus exception code from the
			// board.
			Assert.Throws<ModbusProtocolException>(() => client.ReadRegister(20001));
		}

		[Fact]
		public void RtuClientReadsAndWrites()
		{
			// 9600 baud, 8 data bits, no parity, one stop bit; the client receives an already open
			// port and unit 1.
			SerialPort port = new SerialPort(_Board.Rs485Port, 9600, Parity.None, 8, StopBits.One);
			port.Open();
			ModbusRtuClient client = new ModbusRtuClient(port, 1);
			client.ReadTimeout = 2000;
			ReadAndWrite(client);

			// ReOpen keeps the configured timeout: 2000 is still read back and the port still
			// answers.
			client.ReOpen();
			Assert.True(client.Connected);
			Assert.Equal(2000, client.ReadTimeout);
			Assert.Equal(110, client.ReadRegister(40001));
			// After Dispose the client reports itself as not connected.
			client.Dispose();
			Assert.False(client.Connected);
		}

		[Fact]
		public void TcpClientReadsAndWrites()
		{
			// Unit 1 on loopback at the board's TCP port; Connect opens the connection.
			ModbusTcpClient client = new ModbusTcpClient(1, "127.0.0.1", _Board.TcpPort);
			client.Connect();
			Assert.True(client.Connected);
			ReadAndWrite(client);
			client.Disconnect();
			Assert.False(client.Connected);
		}

		[Fact]
		public void CoreFramesCoilsAndDiscreteInputs()
		{
			// Address 10005 is discrete input 5, so the request uses function 0x02 with the
			// zero-based start 4 and a count of 10.
			ModbusCmdData read = ModbusCore.BuildBatchReadRequestData(1, 10005, 10);
			Assert.Equal(new byte[] { 1, 0x02, 0, 4, 0, 10 }, read.RequestData);
			// 5 reply bytes are unit, function, byte count and 2 data bytes, because 10 bits need
			// 2 bytes.
			Assert.Equal(5, read.ReplyLength);
			// Bits are unpacked least significant first: 0x05 gives 1,0,1,0,0,0,0,0 and the low
			// two bits of 0x02 give 0,1.
			new byte[] { 1, 0x02, 2, 0x05, 0x02 }.CopyTo(read.ReplyData, 0);
			ModbusCore.ParseReply(read);
			Assert.Equal(new[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 1 }, read.ReadBatchValues);
			// A byte count of 1 cannot hold 10 bits, so parsing rejects the reply.
			read.ReplyData[2] = 1;
			Assert.Throws<ModbusProtocolException>(() => ModbusCore.ParseReply(read));

			// A single coil read expects 4 bytes: unit, function, byte count and one data byte.
			Assert.Equal(4, ModbusCore.BuildReadRequestData(1, 3).ReplyLength);
			// Turning coil 3 on uses function 0x05, the zero-based address 2 and the value 0xFF00.
			Assert.Equal(new byte[] { 1, 0x05, 0, 2, 0xFF, 0 }, ModbusCore.BuildWriteRequestData(1, 3, 1).RequestData);
			// Nine coils from address 1 use function 0x0F, count 9 and 2 data bytes. Bits
			// 1,1,0,0,0,0,0,0 pack to 0x03 and the ninth bit to 0x01.
			Assert.Equal(new byte[] { 1, 0x0F, 0, 0, 0, 9, 2, 0x03, 0x01 },
				ModbusCore.BuildBatchWriteRequestData(1, 1, new List<int> { 1, 1, 0, 0, 0, 0, 0, 0, 1 }).RequestData);
			// 30001 is an input register, which cannot be written, so building the write request
			// throws.
			Assert.Throws<ModbusProtocolException>(() => ModbusCore.BuildWriteRequestData(1, 30001, 1));
		}

		[Fact]
		public void CoreRejectsBadRepliesAndChecksCrc()
		{
			// A 5-byte RTU reply, followed by two empty bytes for the CRC.
			byte[] frame = { 1, 3, 2, 0, 110, 0, 0 };
			ushort crc = ModbusCore.Crc16(frame, 5);
			Assert.Equal(0xA839, ModbusCore.Crc16(new byte[] { 1, 3, 2, 0, 0x6E }, 5));
			// The CRC is stored low byte first.
			frame[5] = (byte)crc;
			frame[6] = (byte)(crc >> 8);
			// The check passes for unit 1 and function 3; a wrong unit or a wrong function throws.
			ModbusCore.CheckRtuReply(frame, 7, 1, 3);
			Assert.Throws<ModbusProtocolException>(() => ModbusCore.CheckRtuReply(frame, 7, 2, 3));
			Assert.Throws<ModbusProtocolException>(() => ModbusCore.CheckRtuReply(frame, 7, 1, 4));
			// Flipping one data bit makes the stored CRC mismatch.
			frame[4] ^= 1;
			Assert.Throws<ModbusProtocolException>(() => ModbusCore.CheckRtuReply(frame, 7, 1, 3));
			// 0x83 is function 3 with the high bit set, the Modbus form for an exception reply.
			Assert.True(ModbusCore.IsRtuException(new byte[] { 1, 0x83, 2 }, 3));

			// The arguments give the expected length, transaction, unit and function: 5, 7, 1 and
			// 3. Changing any one of them makes the check throw.
			byte[] tcp = { 0, 7, 0, 0, 0, 5, 1, 3, 2, 0, 110 };
			ModbusCore.CheckTcpReply(tcp, 5, 7, 1, 3);
			Assert.Throws<ModbusProtocolException>(() => ModbusCore.CheckTcpReply(tcp, 5, 8, 1, 3));
			Assert.Throws<ModbusProtocolException>(() => ModbusCore.CheckTcpReply(tcp, 6, 7, 1, 3));
			Assert.Throws<ModbusProtocolException>(() => ModbusCore.CheckTcpReply(tcp, 5, 7, 2, 3));
			// A non-zero protocol identifier is rejected.
			tcp[2] = 1;
			Assert.Throws<ModbusProtocolException>(() => ModbusCore.CheckTcpReply(tcp, 5, 7, 1, 3));
			Assert.True(ModbusCore.IsTcpException(new byte[] { 0, 7, 0, 0, 0, 3, 1, 0x83, 2 }, 7, 3));
			// The same exception frame carrying transaction 6 is not taken as the answer to
			// transaction 7.
			Assert.False(ModbusCore.IsTcpException(new byte[] { 0, 6, 0, 0, 0, 3, 1, 0x83, 2 }, 7, 3));
		}

		[Fact]
		public void FloatCastKeepsEachByteOrder()
		{
			// 1.0f is 0x3F800000, and each format is that value with its bytes or 16-bit words
			// swapped. The conversion must agree in both directions.
			foreach (var c in new[] {
				new { Format = FloatValueFormat.Default, Value = 0x3F800000u },
				new { Format = FloatValueFormat.ByteSwap, Value = 0x803F0000u },
				new { Format = FloatValueFormat.WordSwap, Value = 0x00003F80u },
				new { Format = FloatValueFormat.ByteWordSwap, Value = 0x0000803Fu } })
			{
				Assert.Equal(1.0f, FloatCast.Int2Float(c.Value, c.Format));
				Assert.Equal(c.Value, FloatCast.Float2Int(1.0f, c.Format));
			}
			byte[] wire = { 0x12, 0x34, 0x56, 0x78 };
			Assert.Equal(0x12345678u, FloatCast.EncodeInt(wire, FloatValueFormat.Default));
			// ByteWordSwap reverses all four wire bytes.
			Assert.Equal(0x78563412u, FloatCast.EncodeInt(wire, FloatValueFormat.ByteWordSwap));
			Assert.Equal(0x12345678L, FloatCast.DecodeInt(wire, FloatValueFormat.Default, false));
			// ByteSwap swaps the bytes within each word, so 12 34 56 78 becomes 0x34127856.
			Assert.Equal(0x34127856L, FloatCast.DecodeInt(wire, FloatValueFormat.ByteSwap, false));
			// The last argument selects an unsigned result: four 0xFF bytes give -1 when it is
			// false and 0xFFFFFFFF when it is true.
			Assert.Equal(-1L, FloatCast.DecodeInt(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, FloatValueFormat.Default, false));
			Assert.Equal(0xFFFFFFFFL, FloatCast.DecodeInt(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, FloatValueFormat.Default, true));
		}

		[Fact]
		public void RegisterRangesAndTcpHeader()
		{
			// Zero, each table's base and the values past the tables are neither valid nor
			// readable.
			foreach (int addr in new[] { 0, 10000, 20000, 29999, 40000, 50000 })
			{
				Assert.False(ModbusRegisters.IsValidRegister(addr));
				Assert.False(ModbusRegisters.IsReadableRegister(addr));
			}
			Assert.True(ModbusRegisters.IsDORegsiter(9999));
			Assert.True(ModbusRegisters.IsDIRegsiter(10001));
			Assert.True(ModbusRegisters.IsAIRegsiter(39999));
			Assert.True(ModbusRegisters.IsHoldRegsiter(40001));
			// Coils and holding registers are writable; discrete inputs and input registers are
			// not.
			Assert.True(ModbusRegisters.IsWriteableRegister(1));
			Assert.False(ModbusRegisters.IsWriteableRegister(10001));
			Assert.False(ModbusRegisters.IsWriteableRegister(30001));
			Assert.True(ModbusRegisters.IsWriteableRegister(49999));

			ModbusTcpHeader header = new ModbusTcpHeader();
			// Header fields are big-endian 16-bit values: 0x12, 0x34 gives Id 0x1234 and 0x01,
			// 0x02 gives DataLength 0x0102.
			header.Parse(new byte[] { 0x12, 0x34, 0, 0, 0x01, 0x02 });
			Assert.Equal(new[] { 0x1234, 0, 0x0102 }, new[] { header.Id, header.ProtoId, header.DataLength });
		}
	}
}
