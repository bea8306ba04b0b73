using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace GalroRa.Modbus
{
    /// <summary>
    /// Encapsulate instance of ModbusRtuClient to interact with device using serial communication
    /// </summary>
    public class ModbusRtuClient : IModbusClient, IDisposable
    {
        /// <summary>
        /// All requests share this single port; calls are not serialised, so concurrent use from
        /// several threads can interleave frames.
        /// </summary>
        private SerialPort _ComPort;
        private byte _DeviceId;
        private byte[] _LastRequest;
        private byte[] _LastReply;
        private int _LastReplyReadTime;
        private int _LastRequestLen;
        private int _LastReplyLen;

        /// <summary>
        /// A default constructor
        /// </summary>
        /// <param name="ComPort">Serial port object instance</param>
        /// <param name="DeviceId">Target modbus device Id</param>
        public ModbusRtuClient(SerialPort ComPort, byte DeviceId)
        {
            // Each exchange sets these two to its own request and expected reply sizes.
            _LastRequestLen = 0;
            _LastReplyLen = 0;

            this._ComPort = ComPort;
            this._DeviceId = DeviceId;
        }

        /// <summary>
        /// Get/set read timeout
        /// </summary>
        public int ReadTimeout
        {
            // The getter has no null check, so it throws after Dispose has cleared the port.
            get { return _ComPort.ReadTimeout; }
            set
            {
                if (_ComPort == null)
                {
                    return;
                }

                _ComPort.ReadTimeout = value;
            }
        }

        /// <summary>
        /// Close and release the serial port
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_ComPort != null && _ComPort.IsOpen)
                {
                    _ComPort.Close();
                }
            }
            catch { /* Already closed */ }

            // Dispose runs even when Close failed, and the field is cleared so later calls see
            // Connected as false.
            if (_ComPort != null)
            {
                _ComPort.Dispose();
                _ComPort = null;
            }
        }

        /// <summary>
        /// Close/open serial port connection object
        /// </summary>
        public void ReOpen()
        {
            if (_ComPort == null)
            {
                throw new Exception("COM port is not initialized.");
            }

            // Port settings are copied first because the old object is replaced; handshake and
            // other settings not read here revert to SerialPort defaults.
            Int32 baudRate = _ComPort.BaudRate;
            Int32 readTimeout = _ComPort.ReadTimeout;
            string portName = _ComPort.PortName;
            System.IO.Ports.Parity parity = _ComPort.Parity;            
            Int32 dataBits = _ComPort.DataBits;
            System.IO.Ports.StopBits stopBits = _ComPort.StopBits;

            try
            {
                if (_ComPort != null && _ComPort.IsOpen)
                {
                    _ComPort.Close();
                    // The old port is dropped without Dispose and a brand new SerialPort is built
                    // below.
                    _ComPort = null;
                }
            }
            catch { /* Already closed */ }

            _ComPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            _ComPort.ReadTimeout = readTimeout;
            // Open throws if the port cannot be opened; the field then holds an unopened port.
            _ComPort.Open();
        }

        /// <summary>
        /// Gets reference to the serial port object
        /// </summary>
        public SerialPort SerialPort
        {
            get { return this._ComPort; }
        }

        /// <summary>
        /// Establish connection to the device
        /// </summary>
        public void Connect()
        {}

        /// <summary>
        /// Close connection to the device
        /// </summary>
        public void Disconnect()
        {}

        /// <summary>
        /// Get connection 'connected' status
        /// </summary>
        public bool Connected
        {
            get
            {
                if (_ComPort == null)
                {
                    return false;
                }

                return this._ComPort.IsOpen;
            }
        }

        /// <summary>
        /// Get/set modbus device ID
        /// </summary>
        public byte Rtu
        {
            get { return _DeviceId; }
            set { _DeviceId = value; }
        }

        /// <summary>
        /// Byte with Length for the request to last request to device
        /// </summary>
        public int LastRequestLen
        {
            get { return this._LastRequestLen; }
        }

        /// <summary>
        /// Byte with Length for the reply from last request to device
        /// </summary>
        public int LastReplyLen
        {
            get { return this._LastReplyLen; }
        }

        /// <summary>
        /// Get last request data in byte form
        /// </summary>
        public byte[] LastRequest
        {
            get { return this._LastRequest; }
        }

        /// <summary>
        /// Get a byte array with the last received reply data
        /// </summary>
        public byte[] LastReply
        {
            get { return this._LastReply; }
        }

        /// <summary>
        /// Get time spent to make a successful last reply to a modbus query
        /// </summary>
        public int LastReplyReadTime
        {
            get { return this._LastReplyReadTime; }
        }

        /// <summary>
        /// Read device register
        /// </summary>
        /// <param name="RegAddr">Target register address to read</param>
        /// <returns>Read integer value</returns>
        public Int32 ReadRegister(Int32 RegAddr)
        {
            // Initialize last request/reply buffers
            _LastReply = null;
            _LastRequest = null;

            //
            // Build a modbus command packet to send to device
            //
            ModbusCmdData CmdData = ModbusCore.BuildReadRequestData(_DeviceId, RegAddr);            

            //
            // Send a request to device and obtain a reply
            //
            this.SendRequestAndGetReply(CmdData);

            //
            // Parse reply received to extract requested value
            //
            ModbusCore.ParseReply(CmdData);

            return CmdData.ReadValue;
        }

        /// <summary>
        /// Read continues range of the registers
        /// </summary>
        /// <param name="RegStartAddr">First register address to read</param>
        /// <param name="Count">Items count to read</param>
        /// <returns>Res value as Int32 List</returns>
        public List<Int32> ReadBatchRegisters(Int32 RegStartAddr, Int32 Count)
        {
            // Initialize last request/reply buffers
            _LastReply = null;
            _LastRequest = null;

            // Build a modbus command packet to send to device
            ModbusCmdData CmdData = ModbusCore.BuildBatchReadRequestData(_DeviceId, RegStartAddr, Count);            

            // Send a request to device and obtain a reply
            this.SendRequestAndGetReply(CmdData);

            //
            // Parse reply received to extract requested value
            //
            ModbusCore.ParseReply(CmdData);

            return CmdData.ReadBatchValues;
        }

        /// <summary>
        /// Write integer value to the target register
        /// </summary>
        /// <param name="RegAddr">Target register address</param>
        /// <param name="Value">Int32 value to write</param>
        public void WriteRegister(Int32 RegAddr, Int32 Value)
        {
            // Initialize last request/reply buffers
            _LastReply = null;
            _LastRequest = null;

            //
            // Build a modbus command packet to send to device
            //
            ModbusCmdData CmdData = ModbusCore.BuildWriteRequestData(_DeviceId, RegAddr, Value);

            //
            // Send a request to device and obtain a reply
            //
            this.SendRequestAndGetReply(CmdData);
        }

        /// <summary>
        /// Write integer values to the device registerrs, beginning with start address
        /// but item values should be represented using Int32 vlues from the list.
        /// </summary>
        /// <param name="RegStartAddr"></param>
        /// <param name="Values"></param>
        public void WriteBatchRegister(Int32 RegStartAddr, List<Int32> Values)
        {
            // Initialize last request/reply buffers
            _LastReply = null;
            _LastRequest = null;

            //
            // Build a modbus command packet to send to device
            //
            ModbusCmdData CmdData = ModbusCore.BuildBatchWriteRequestData(_DeviceId, RegStartAddr, Values);

            //
            // Send a request to device and obtain a reply
            //
            this.SendRequestAndGetReply(CmdData);
        }

        /// <summary>
        /// Read device register as float value (4 byte, 2 registers)
        /// </summary>
        /// <param name="RegAddr">Target register address to read</param>
        /// <param name="Format">Coding format for float value number</param>
        /// <returns>Returns received float value</returns>
        public float ReadRegister(Int32 RegAddr, FloatValueFormat Format)
        {
            // Initialize last request/reply buffers
            _LastReply = null;
            _LastRequest = null;

            //
            // Build a modbus command packet to send to device
            //
            ModbusCmdData CmdData = ModbusCore.BuildBatchReadRequestData(_DeviceId, RegAddr, 2);

            //
            // Send a request to device and obtain a reply
            //
            this.SendRequestAndGetReply(CmdData);

            //
            // Parse reply received to extract requested value
            //
            ModbusCore.ParseReply(CmdData);

            //
            // Convert value to the 32-bit float
            //
            return GalroRa.Modbus.FloatCast.Int2Float(
                (uint)((CmdData.ReadBatchValues[0] << 16 & 0xFFFF0000) | 
                (CmdData.ReadBatchValues[1] & 0xFFFF)), 
                Format);
        }

        /// <summary>
        /// Read continues range of the registers and convert received data to floating-point format.
        /// Count is a float value count, not a register count: two Int16 registers are read for
        /// each float value.
        /// </summary>
        /// <param name="RegStartAddr">First register address to read</param>
        /// <param name="Count">Float values count to read</param>
        /// <returns>Res value as Int32 List</returns>
        public List<float> ReadBatchRegisters(Int32 RegStartAddr, Int32 Count, FloatValueFormat Format)
        {
            // Initialize last request/reply buffers
            _LastReply = null;
            _LastRequest = null;

            List<float> result = new List<float>();

            //
            // Build a modbus command packet to send to device
            //
            ModbusCmdData CmdData = ModbusCore.BuildBatchReadRequestData(_DeviceId, RegStartAddr, Count * 2);
            
            //
            // Send a request to device and obtain a reply
            //
            this.SendRequestAndGetReply(CmdData);

            //
            // Parse reply received to extract requested value
            //
            ModbusCore.ParseReply(CmdData);

            //
            // Convert values to the floats
            //
            for (int i = 0; i < CmdData.ReadBatchValues.Count; i+= 2)
            {
                // Each register carries 16 bits; the even one becomes the high word. Example:
                // 0x3F80 and 0x0000 give 0x3F800000, which the default format reads as 1.0.
                uint item = (uint)(
                    (CmdData.ReadBatchValues[i] << 16 & 0xFFFF0000) | 
                    (CmdData.ReadBatchValues[i + 1] & 0xFFFF));

                result.Add(GalroRa.Modbus.FloatCast.Int2Float(item, Format));
            }

            return result;
        }

        /// <summary>
        /// Write floating-point value to the device register as 32-bit float
        /// </summary>
        /// <param name="RegAddr">Target device register address</param>
        /// <param name="Value">Floating-point value to encode in the 32 bit value and send to device</param>
        /// <param name="Format">Output 32-bit floating-point format to use</param>
        public void WriteRegister(Int32 RegAddr, float Value, FloatValueFormat Format)
        {
            // Initialize last request/reply buffers
            _LastReply = null;
            _LastRequest = null;

            //
            // Convert float value to bytes
            //
            uint item = GalroRa.Modbus.FloatCast.Float2Int(Value, Format);            
            List<Int32> values = new List<Int32>();
            // The high 16 bits go to the first register and the low 16 bits to the second,
            // matching the read order above.
            values.Add((int)(item >> 16));
            values.Add(((int)item) & 0xFFFF);

            //
            // Build a modbus command packet to send to device
            //
            ModbusCmdData CmdData = ModbusCore.BuildBatchWriteRequestData(_DeviceId, RegAddr, values);

            //
            // Send a request to device and obtain a reply
            //
            this.SendRequestAndGetReply(CmdData);
        }

        /// <summary>
        /// Write floating-point values to the device registers list as 32-bit float items,
        /// from the beginning register address specified.
        /// </summary>
        /// <param name="RegStartAddr">Target device starting register address</param>
        /// <param name="Values">List of floating-point values to write</param>
        /// <param name="Format">Output 32-bit floating-point format</param>
        public void WriteBatchRegister(Int32 RegStartAddr, List<float> Values, FloatValueFormat Format)
        {
            //
            // Encode float items into Int32 list
            //
            List<Int32> values = new List<Int32>();

            foreach(float i in Values)
            {
                uint item = GalroRa.Modbus.FloatCast.Float2Int(i, Format);
                values.Add((int)(item >> 16));
                values.Add(((int)item) & 0xFFFF);
            }
            
            //
            // Build a modbus command packet to send to device
            //
            ModbusCmdData CmdData = ModbusCore.BuildBatchWriteRequestData(_DeviceId, RegStartAddr, values);

            //
            // Send a request to device and obtain a reply
            //
            this.SendRequestAndGetReply(CmdData);
        }

        /// <summary>
        /// Send custom command (vendor command) to the device
        /// </summary>
        /// <param name="RequestData">Cutom command data to send to device</param>
        /// <param name="ReplyData">Buffer for device response to the command</param>
        public void ExecuteCommand(Byte[] RequestData, out Byte[] ReplyData)
        {
            // Initialize last request/reply buffers
            _LastReply = null;
            _LastRequest = null;

            // 6 covers device id, function code, two length bytes and two CRC bytes around the
            // payload.
            _LastRequestLen = (RequestData.Length + 6);

            //
            // Pre-build custom operation command
            //
            byte[] req = new byte[RequestData.Length + 6];


            int p = 0;
            req[p++] = this._DeviceId; // RTU
            req[p++] = ModbusConstants.MB_FUNC_EXECUTE_CMD; // function code
            // The length field is two bytes, high first, so payloads longer than 65535 bytes wrap
            // in the header.
            req[p++] = (byte)(RequestData.Length >> 8);
            req[p++] = (byte)(RequestData.Length);
            foreach (byte b in RequestData)
            {
                req[p++] = b;
            }

            //
            // Build modbus CRC16
            //
            UInt16 crc = ModbusCore.Crc16(req, req.Length - ModbusConstants.MB_RTU_CRC16_LEN);
            req[p++] = (byte)(crc);
            req[p++] = (byte)(crc >> 8);


            // Send request to device
            _ComPort.DiscardInBuffer();
            _ComPort.DiscardOutBuffer();

            _ComPort.Write(req, 0, req.Length);

            //
            // Initialize data capture pos (target reply length)
            //
            Int32 TargetReplyLen = 2;
            // Length of command execution result packet:
            // 1 byte - device id
            // 1 byte - function code
            // 2 bytes - command execution result - length
            // x bytes - command execution result 
            // 2 bytes - crc16

            //
            // Initialize reply capture request
            //
            Int32 RequestLen = 2;
            Int32 CapturedLen = 0;
            // Sized for the largest accepted data length plus the four header and two CRC bytes.
            byte[] buf = new byte[ModbusConstants.MB_MAX_DATA_LEN + 6];

            //
            // Capture reply/command execution results
            //
            while (CapturedLen < TargetReplyLen)
            {
                // Read partially available reply
                Int32 chunk = _ComPort.Read(buf, CapturedLen, RequestLen);
                CapturedLen += chunk;
                RequestLen -= chunk;

                if (CapturedLen == 2) // Expect command function byte and any other type (exception)
                {
                    if (buf[0] == _DeviceId && buf[1] == (ModbusConstants.MB_FUNC_EXECUTE_CMD | 0x0080))
                    {
                        // Exception, request truncated. Modify request length
                        TargetReplyLen = 9;
                        RequestLen = (TargetReplyLen - CapturedLen);
                    }
                    else if (buf[0] == _DeviceId && buf[1] == (ModbusConstants.MB_FUNC_EXECUTE_CMD))
                    {
                        // Correct, result length recieved
                        TargetReplyLen = ModbusConstants.MB_CUSTOM_CMD_HEADER_LEN;
                        RequestLen = (TargetReplyLen - CapturedLen);
                    }
                    else
                    {
                        throw new InvalidOperationException(
                            "Incorrect device ID and/or command ID byte(s) in response.");
                    }

                }

                if (CapturedLen == ModbusConstants.MB_CUSTOM_CMD_HEADER_LEN)
                {
                    //
                    // Extract length of returned command results
                    //
                    int DataBytesLen = ((buf[2] << 8) | buf[3]);

                    // Longer data would overflow buf, so it is rejected before reading it.
                    if (DataBytesLen > ModbusConstants.MB_MAX_DATA_LEN)
                    {
                        throw new InvalidOperationException(
                            string.Format("Device return unexpected data length: {0}", DataBytesLen));
                    }

                    //
                    // Calculate target reply length: 
                    // DataArrayLen + RTU + FuncCode + DataLen LowHi + CRC16
                    //
                    TargetReplyLen = (DataBytesLen + ModbusConstants.MB_CUSTOM_CMD_HEADER_LEN + ModbusConstants.MB_RTU_CRC16_LEN);
                    RequestLen = (TargetReplyLen - CapturedLen);
                }

                // The exception test at five bytes fires only on the exception path, since a
                // normal reply at four bytes already checked the function code.
                if (CapturedLen == ModbusConstants.MB_RTU_EXCEPTION_REPLY_LEN)
                {
                    if (ModbusCore.IsRtuException(buf, ModbusConstants.MB_FUNC_EXECUTE_CMD))
                    {
                        throw new ModbusExceptionException(
                            string.Format("Device return EXCEPTION code #{0}", buf[ModbusConstants.MB_RTU_EXCEPTION_CODE_POS]),
                            buf[ModbusConstants.MB_RTU_EXCEPTION_CODE_POS]);
                    }
                }
            }

            // Test reply data including CRC=16
            ModbusCore.CheckRtuReply(
                buf, TargetReplyLen, this._DeviceId,
                ModbusConstants.MB_FUNC_EXECUTE_CMD);

            _LastReplyLen = TargetReplyLen;
            //
            // Return command execution results to the application
            //
            ReplyData = new byte[TargetReplyLen - ModbusConstants.MB_CUSTOM_CMD_HEADER_LEN - ModbusConstants.MB_RTU_CRC16_LEN];
            Int32 pos = ModbusConstants.MB_CUSTOM_CMD_HEADER_LEN;
            Int32 rpos = 0;
            while (pos < TargetReplyLen - ModbusConstants.MB_RTU_CRC16_LEN)
            {
                ReplyData[rpos] = buf[pos];
                pos++;
                rpos++;
            }
        }

        /// <summary>
        /// Send the request to the device and capture its reply
        /// </summary>
        /// <param name="CmdData"></param>
        /// <returns></returns>
        private void SendRequestAndGetReply(ModbusCmdData CmdData)
        {
            // CmdData lengths exclude the CRC, so two bytes are added on both sides.
            Int32 RequestLen = CmdData.RequestLength + ModbusConstants.MB_RTU_CRC16_LEN;
            Int32 ReplyLen = CmdData.ReplyLength + ModbusConstants.MB_RTU_CRC16_LEN;

            // The expected reply length is set before sending, so it is kept even when the
            // exchange fails.
            _LastRequestLen = RequestLen;
            _LastReplyLen = ReplyLen;

            byte[] req = new byte[RequestLen];
            byte[] rep = new byte[ReplyLen];

            int p = 0;
            foreach (byte b in CmdData.RequestData)
            {
                req[p++] = b;
            }

            // Build modbus CRC16
            UInt16 crc = ModbusCore.Crc16(CmdData.RequestData, CmdData.RequestData.Length);
            req[p++] = (byte)(crc);
            req[p++] = (byte)(crc >> 8);

            //
            // Keep request data in the buffer to be reserved
            //
            _LastRequest = new byte[req.Length];
            req.CopyTo(_LastRequest, 0);

            _ComPort.DiscardInBuffer();
            _ComPort.DiscardOutBuffer();
            
            _ComPort.Write(req, 0, req.Length);

            //
            // Initialize reply capture request
            //
            int PartReqLen = ReplyLen;
            Int32 CapturedLen = 0;

            //
            // Capture reply
            //
            _LastReplyReadTime = 0;
            DateTime start = DateTime.Now;
            while (CapturedLen < ReplyLen)
            {
                // Read partially available reply
                Int32 chunk = _ComPort.Read(rep, CapturedLen, PartReqLen);
                CapturedLen += chunk;
                PartReqLen -= chunk;

                // An exception reply is five bytes, so it is tested when exactly five bytes are
                // captured; a read that jumps past five misses this check.
                if (CapturedLen == ModbusConstants.MB_RTU_EXCEPTION_REPLY_LEN &&
                    ModbusCore.IsRtuException(rep, CmdData.Id))
                {
                    throw new ModbusExceptionException(
                        string.Format("Device return EXCEPTION code #{0}", 
                        rep[ModbusConstants.MB_RTU_EXCEPTION_CODE_POS]),
                        rep[ModbusConstants.MB_RTU_EXCEPTION_CODE_POS]);
                }
            }
            TimeSpan span = DateTime.Now - start;
            // Time covers only reading the reply, not writing the request; it stays zero if the
            // read throws.
            _LastReplyReadTime = (int)span.TotalMilliseconds;

            //
            // Keep request data in the buffer to be reserved
            //
            _LastReply = new byte[rep.Length];
            rep.CopyTo(_LastReply, 0);

            // The raw reply is kept in _LastReply before validation, so it can be inspected after
            // a failed check.
            ModbusCore.CheckRtuReply(rep, ReplyLen, this._DeviceId, CmdData.Id);
            
            // The CRC bytes are left out; only the first ReplyLength bytes go to CmdData.
            for(int i = 0; i < CmdData.ReplyLength; i++)
            {
                CmdData.ReplyData[i] = rep[i];
            }
        }
    }
}
