using System;
using System.Collections.Generic;

namespace GalroRa.Modbus
{
    /// <summary>
    /// Builds Modbus request PDUs, parses their replies and checks RTU and TCP framing for
    /// ModbusRtuClient and ModbusTcpClient.
    /// </summary>
    public static class ModbusCore
    {
        /// <summary>
        /// Build request data to read a single coil, input or register
        /// </summary>
        /// <param name="DeviceId">Target modbus device Id</param>
        /// <param name="RegAddr">Register address (1-based range address, e.g. 40001)</param>
        public static ModbusCmdData BuildReadRequestData(byte DeviceId, int RegAddr)
        {
            // A batch of one has the single-item reply length of its function (MB_REPLY_LEN_*).
            return BuildBatchReadRequestData(DeviceId, RegAddr, 1);
        }

        /// <summary>
        /// Build request data to read Count items beginning with RegStartAddr
        /// </summary>
        /// <param name="DeviceId">Target modbus device Id</param>
        /// <param name="RegStartAddr">First register address</param>
        /// <param name="Count">Items count to read</param>
        public static ModbusCmdData BuildBatchReadRequestData(byte DeviceId, int RegStartAddr, int Count)
        {
            if (!ModbusRegisters.IsReadableRegister(RegStartAddr))
            {
                throw new ModbusProtocolException(string.Format("Register address {0} is out of range.", RegStartAddr));
            }

            byte Function;
            int Origin;
            int DataBytes;
            if (ModbusRegisters.IsDORegsiter(RegStartAddr))
            {
                Function = ModbusConstants.MB_FUNC_READ_COIL;
                Origin = ModbusConstants.MB_COILS_REGS_ORIGIN;
                DataBytes = (Count + 7) / 8;
            }
            else if (ModbusRegisters.IsDIRegsiter(RegStartAddr))
            {
                Function = ModbusConstants.MB_FUNC_READ_DI;
                Origin = ModbusConstants.MB_DI_REGS_ORIGIN;
                DataBytes = (Count + 7) / 8;
            }
            else if (ModbusRegisters.IsAIRegsiter(RegStartAddr))
            {
                Function = ModbusConstants.MB_FUNC_READ_AI;
                Origin = ModbusConstants.MB_AI_REGS_ORIGIN;
                DataBytes = Count * 2;
            }
            else
            {
                Function = ModbusConstants.MB_FUNC_READ_HR;
                Origin = ModbusConstants.MB_HOLDING_REGS_ORIGIN;
                DataBytes = Count * 2;
            }

            ModbusCmdData CmdData = new ModbusCmdData();
            CmdData.Id = Function;
            CmdData.RequestedValues = Count;
            WriteHeader(CmdData, DeviceId, RegStartAddr - Origin, Count);
            SetRequestLength(CmdData, 6);
            // Unit id, function and byte count, then the data bytes.
            CmdData.ReplyLength = 3 + DataBytes;
            return CmdData;
        }

        /// <summary>
        /// Build request data to write a single coil (0x05) or holding register (0x06)
        /// </summary>
        public static ModbusCmdData BuildWriteRequestData(byte DeviceId, int RegAddr, int Value)
        {
            ModbusCmdData CmdData = new ModbusCmdData();
            CmdData.WriteValue = Value;
            if (ModbusRegisters.IsDORegsiter(RegAddr))
            {
                CmdData.Id = ModbusConstants.MB_FUNC_WRITE_COIL;
                WriteHeader(CmdData, DeviceId, RegAddr - ModbusConstants.MB_COILS_REGS_ORIGIN, Value != 0 ? 0xFF00 : 0x0000);
            }
            else if (ModbusRegisters.IsHoldRegsiter(RegAddr))
            {
                CmdData.Id = ModbusConstants.MB_FUNC_WRITE_HR;
                WriteHeader(CmdData, DeviceId, RegAddr - ModbusConstants.MB_HOLDING_REGS_ORIGIN, Value);
            }
            else
            {
                throw new ModbusProtocolException(string.Format("Register address {0} is not writeable.", RegAddr));
            }
            SetRequestLength(CmdData, 6);
            // The device echoes unit id, function, address and value.
            CmdData.ReplyLength = ModbusConstants.MB_REPLY_LEN_WRITE_HR;
            return CmdData;
        }

        /// <summary>
        /// Build request data to write coils (0x0F) or holding registers (0x10) from RegStartAddr
        /// </summary>
        public static ModbusCmdData BuildBatchWriteRequestData(byte DeviceId, int RegStartAddr, List<int> Values)
        {
            ModbusCmdData CmdData = new ModbusCmdData();
            int p = 7;
            if (ModbusRegisters.IsDORegsiter(RegStartAddr))
            {
                CmdData.Id = ModbusConstants.MB_FUNC_WRITE_BATCH_COIL;
                WriteHeader(CmdData, DeviceId, RegStartAddr - ModbusConstants.MB_COILS_REGS_ORIGIN, Values.Count);
                CmdData.RequestData[6] = (byte)((Values.Count + 7) / 8);
                for (int i = 0; i < Values.Count; i++)
                {
                    if (Values[i] != 0)
                    {
                        CmdData.RequestData[p + i / 8] |= (byte)(1 << (i % 8));
                    }
                }
            }
            else if (ModbusRegisters.IsHoldRegsiter(RegStartAddr))
            {
                CmdData.Id = ModbusConstants.MB_FUNC_WRITE_BATCH_HR;
                WriteHeader(CmdData, DeviceId, RegStartAddr - ModbusConstants.MB_HOLDING_REGS_ORIGIN, Values.Count);
                CmdData.RequestData[6] = (byte)(Values.Count * 2);
                for (int i = 0; i < Values.Count; i++)
                {
                    CmdData.RequestData[p + i * 2] = (byte)(Values[i] >> 8);
                    CmdData.RequestData[p + i * 2 + 1] = (byte)Values[i];
                }
            }
            else
            {
                throw new ModbusProtocolException(string.Format("Register address {0} is not writeable.", RegStartAddr));
            }
            SetRequestLength(CmdData, p + CmdData.RequestData[6]);
            CmdData.ReplyLength = ModbusConstants.MB_REPLY_LEN_WRITE_BATCH_HR;
            return CmdData;
        }

        /// <summary>
        /// Build request data of a custom (vendor) command: unit id, function, length, data
        /// </summary>
        public static ModbusCmdData BuildExecuteCmdData(byte DeviceId, byte[] Data)
        {
            ModbusCmdData CmdData = new ModbusCmdData();
            CmdData.Id = ModbusConstants.MB_FUNC_EXECUTE_CMD;
            CmdData.RequestLength = ModbusConstants.MB_CUSTOM_CMD_HEADER_LEN + Data.Length;
            CmdData.RequestData = new byte[CmdData.RequestLength];
            CmdData.RequestData[0] = DeviceId;
            CmdData.RequestData[1] = CmdData.Id;
            CmdData.RequestData[2] = (byte)(Data.Length >> 8);
            CmdData.RequestData[3] = (byte)Data.Length;
            Data.CopyTo(CmdData.RequestData, ModbusConstants.MB_CUSTOM_CMD_HEADER_LEN);
            return CmdData;
        }

        /// <summary>
        /// Extract the values of a read reply into ReadBatchValues and ReadValue
        /// </summary>
        public static void ParseReply(ModbusCmdData CmdData)
        {
            byte[] rep = CmdData.ReplyData;
            int ByteCount = rep[2];
            bool Bits = CmdData.Id == ModbusConstants.MB_FUNC_READ_COIL || CmdData.Id == ModbusConstants.MB_FUNC_READ_DI;
            int Expected = Bits ? (CmdData.RequestedValues + 7) / 8 : CmdData.RequestedValues * 2;
            if (ByteCount != Expected)
            {
                throw new ModbusProtocolException(string.Format("Reply byte count {0} differs from the expected {1}.", ByteCount, Expected));
            }

            CmdData.ReadBatchValues.Clear();
            for (int i = 0; i < CmdData.RequestedValues; i++)
            {
                if (Bits)
                {
                    CmdData.ReadBatchValues.Add((rep[3 + i / 8] >> (i % 8)) & 1);
                }
                else
                {
                    CmdData.ReadBatchValues.Add((rep[3 + i * 2] << 8) | rep[3 + i * 2 + 1]);
                }
            }
            CmdData.ReadValue = CmdData.ReadBatchValues[0];
        }

        /// <summary>
        /// Modbus CRC-16 (initial value 0xFFFF, polynomial 0xA001) of the first length bytes
        /// </summary>
        public static UInt16 Crc16(byte[] data, int length)
        {
            UInt16 crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (UInt16)((crc >> 1) ^ 0xA001) : (UInt16)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// True when an RTU reply carries the exception flag for function
        /// </summary>
        public static bool IsRtuException(byte[] reply, byte function)
        {
            return reply[ModbusConstants.MB_RTU_COMMAND_ID_POS] == (byte)(function | 0x80);
        }

        /// <summary>
        /// Check unit id, function and the CRC of an RTU reply of length bytes (CRC included)
        /// </summary>
        public static void CheckRtuReply(byte[] reply, int length, byte deviceId, byte function)
        {
            if (reply[ModbusConstants.MB_RTU_DEVICE_ID_POS] != deviceId)
            {
                throw new ModbusProtocolException("Reply device ID does not match the request.");
            }
            if (reply[ModbusConstants.MB_RTU_COMMAND_ID_POS] != function)
            {
                throw new ModbusProtocolException("Reply function code does not match the request.");
            }
            UInt16 crc = Crc16(reply, length - ModbusConstants.MB_RTU_CRC16_LEN);
            if (reply[length - 2] != (byte)crc || reply[length - 1] != (byte)(crc >> 8))
            {
                throw new ModbusProtocolException("Reply CRC16 is incorrect.");
            }
        }

        /// <summary>
        /// True when a TCP reply to transactionId carries the exception flag for function
        /// </summary>
        public static bool IsTcpException(byte[] reply, ushort transactionId, byte function)
        {
            ModbusTcpHeader header = new ModbusTcpHeader();
            header.Parse(reply);
            return header.Id == transactionId &&
                reply[ModbusConstants.MB_TCP_COMMAND_ID_POS] == (byte)(function | 0x80);
        }

        /// <summary>
        /// Check the MBAP header (transaction id, protocol id 0, length field), unit id and
        /// function of a TCP reply
        /// </summary>
        public static void CheckTcpReply(byte[] reply, int length, ushort transactionId, byte unitId, byte function)
        {
            ModbusTcpHeader header = new ModbusTcpHeader();
            header.Parse(reply);
            if (header.Id != transactionId)
            {
                throw new ModbusProtocolException("Reply transaction ID does not match the request.");
            }
            if (header.ProtoId != 0)
            {
                throw new ModbusProtocolException("Reply protocol ID is not Modbus.");
            }
            if (header.DataLength != length)
            {
                throw new ModbusProtocolException("Reply length field is incorrect.");
            }
            if (reply[ModbusConstants.MB_TCP_DEVICE_ID_POS] != unitId)
            {
                throw new ModbusProtocolException("Reply unit ID does not match the request.");
            }
            if (reply[ModbusConstants.MB_TCP_COMMAND_ID_POS] != function)
            {
                throw new ModbusProtocolException("Reply function code does not match the request.");
            }
        }

        /// <summary>
        /// Unit id, function, then two 16-bit fields high byte first (address and count or value)
        /// </summary>
        private static void WriteHeader(ModbusCmdData CmdData, byte DeviceId, int Address, int Value)
        {
            CmdData.RequestData[0] = DeviceId;
            CmdData.RequestData[1] = CmdData.Id;
            CmdData.RequestData[2] = (byte)(Address >> 8);
            CmdData.RequestData[3] = (byte)Address;
            CmdData.RequestData[4] = (byte)(Value >> 8);
            CmdData.RequestData[5] = (byte)Value;
        }

        /// <summary>
        /// The clients send RequestData whole, so it is cut to the request's length.
        /// </summary>
        private static void SetRequestLength(ModbusCmdData CmdData, int Length)
        {
            byte[] data = CmdData.RequestData;
            Array.Resize(ref data, Length);
            CmdData.RequestData = data;
            CmdData.RequestLength = Length;
        }
    }
}
