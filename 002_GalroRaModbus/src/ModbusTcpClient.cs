/*
 * Modbus TCP client over a single IPv4 stream socket that Connect opens and every later call
 * shares, so Connect must come first. Each register call has ModbusCore build the request.
 * SendRequestAndGetReply then puts a six-byte header with a rising transaction id in front of it,
 * sends it, reads a reply of known size, checks it and copies the reply bytes back into the same
 * ModbusCmdData for ModbusCore.ParseReply. Float calls store each float in two consecutive
 * registers, high word first, and FloatCast applies the chosen byte and word order. ExecuteCommand
 * sends a caller's own command and sizes its reply from the reply header instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace GalroRa.Modbus
{
    public class ModbusTcpClient : IModbusClient
    {
        #region Static Const

        /// <summary>
        /// Milliseconds: 30000 bounds the connect wait to 30 seconds, and 15000 gives each socket
        /// send or receive 15 seconds.
        /// </summary>
        private static readonly int DefaultConnectTimeout = 30000;
        private static readonly int DefaultWriteTimeout = 15000;
        private static readonly int DefaultReadTimeout = 15000; 
        /// <summary>
        /// Count of header bytes written ahead of CmdData.RequestData in every request frame and
        /// read ahead of the reply data.
        /// </summary>
        private static readonly int HeaderLength = 6;

        #endregion

        #region Variables

        private Socket _Client;
        /// <summary>
        /// Transaction id, incremented before each exchange, so the first request carries 1; as a
        /// ushort it wraps from 65535 to 0, and the reply is checked against it.
        /// </summary>
        private ushort _RequestId;
        private byte[] _LastRequest;
        private byte[] _LastReply;
        /// <summary>
        /// Milliseconds from the end of Send to a complete reply; stays 0 when the reply is an
        /// exception frame, because the throw comes before the measurement.
        /// </summary>
        private int _LastReplyReadTime;
        /// <summary>
        /// Each call sets these to its own frame lengths, so they hold the last exchange's sizes.
        /// </summary>
        private int _LastRequestLen;
        private int _LastReplyLen;

        #endregion

        #region Properties

        public int Port { get; set; }

        /// <summary>
        /// Either an IP literal, used directly, or a host name that BeginConnect resolves.
        /// </summary>
        public String DevAddr { get; set; }

        public int ConnectTimeout { get; set; }

        public int WriteTimeout { get; set; }

        public int ReadTimeout { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Defaults to unit 1 on the local host at port 502, the standard Modbus TCP port.
        /// </summary>
        public ModbusTcpClient()
        {
            _Client = null;
            _RequestId = 0;
            _LastRequestLen = 0;
            _LastReplyLen = 0;
            Rtu = 1;
            DevAddr = "127.0.0.1";
            Port = 502;
            ConnectTimeout = ModbusTcpClient.DefaultConnectTimeout;
            WriteTimeout = ModbusTcpClient.DefaultWriteTimeout;
            ReadTimeout = ModbusTcpClient.DefaultReadTimeout;
        }

        public ModbusTcpClient(byte DeviceId, String DevAddr, int Port)
        {
            _Client = null;
            _RequestId = 0;
            _LastRequestLen = 0;
            _LastReplyLen = 0;
            Rtu = DeviceId;
            this.DevAddr = DevAddr;
            this.Port = Port;
            ConnectTimeout = ModbusTcpClient.DefaultConnectTimeout;
            WriteTimeout = ModbusTcpClient.DefaultWriteTimeout;
            ReadTimeout = ModbusTcpClient.DefaultReadTimeout;
        }
        #endregion

        #region IModbusClient Members

        /// <summary>
        /// Safe to call repeatedly, because Disconnect returns at once when there is no socket.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

        public void Connect()
        {
            // Reconnecting drops any old socket first; Shutdown failures are swallowed because
            // that socket may never have connected.
            if (_Client != null)
            {
                try
                {
                    _Client.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                }
                _Client.Close();
                _Client = null;
            }
            _Client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IAsyncResult result;
            IPAddress tmpAddr;
            if(IPAddress.TryParse(DevAddr, out tmpAddr) == true)
            {
                IPEndPoint endPoint = new IPEndPoint(tmpAddr, Port);
                result = _Client.BeginConnect(endPoint, null, null);
            }
            else
            {
                result = _Client.BeginConnect(DevAddr, Port, null, null);
            }

            {
                // Waits at most ConnectTimeout ms, then judges success from Connected rather than
                // from the wait result, so a connect that failed early also reaches the throw
                // below.
                result.AsyncWaitHandle.WaitOne(ConnectTimeout, true);

                if (!_Client.Connected)
                {
                    // Closes the socket that never connected; Socket.Disconnect would throw here.
                    Disconnect();
                    throw new InvalidOperationException("Socket was not connected by timeout.");
                }
            }

            // Timeouts are copied to the socket only here, so changing ReadTimeout or WriteTimeout
            // later takes effect on the next Connect.
            _Client.ReceiveTimeout = ReadTimeout;
            _Client.SendTimeout = WriteTimeout;
        }

        /// <summary>
        /// Close and clearing the field run in finally, so even if Shutdown throws, Connected
        /// reports false and the next Connect starts fresh.
        /// </summary>
        public void Disconnect()
        {
            if (_Client == null)
                return;
            try
            {
                if (_Client.Connected)
                {
                    _Client.Shutdown(SocketShutdown.Both);
                }
            }
            finally
            {
                _Client.Close();
                _Client = null;
            }
        }

        public bool Connected
        {
            get
            {
                if (_Client == null)
                    return false;
                return _Client.Connected;
            }
        }

        public byte Rtu { get; set; }

        public int LastRequestLen
        {
            get { return _LastRequestLen; }
        }

        public int LastReplyLen
        {
            get { return _LastReplyLen; }
        }

        public byte[] LastRequest
        {
            get { return _LastRequest; }
        }

        public byte[] LastReply
        {
            get { return _LastReply; }
        }

        public int LastReplyReadTime
        {
            get { return _LastReplyReadTime; }
        }

        /// <summary>
        /// Clearing both frame buffers first keeps frames from an earlier call from surviving a
        /// call that fails before it sets its own.
        /// </summary>
        public int ReadRegister(int RegAddr)
        {
            _LastReply = null;
            _LastRequest = null;
            ModbusCmdData CmdData = ModbusCore.BuildReadRequestData(Rtu, RegAddr);
            SendRequestAndGetReply(CmdData);
            ModbusCore.ParseReply(CmdData);
            return CmdData.ReadValue;
        }

        public List<int> ReadBatchRegisters(int RegStartAddr, int Count)
        {
            _LastReply = null;
            _LastRequest = null;
            ModbusCmdData CmdData = ModbusCore.BuildBatchReadRequestData(Rtu, RegStartAddr, Count);
            SendRequestAndGetReply(CmdData);
            ModbusCore.ParseReply(CmdData);
            return CmdData.ReadBatchValues;
        }

        /// <summary>
        /// The reply is checked inside SendRequestAndGetReply, but it is not parsed and nothing is
        /// returned.
        /// </summary>
        public void WriteRegister(int RegAddr, int Value)
        {
            _LastReply = null;
            _LastRequest = null;
            ModbusCmdData CmdData = ModbusCore.BuildWriteRequestData(Rtu, RegAddr, Value);
            SendRequestAndGetReply(CmdData);
        }

        public void WriteBatchRegister(int RegStartAddr, List<int> Values)
        {
            ModbusCmdData CmdData = ModbusCore.BuildBatchWriteRequestData(Rtu, RegStartAddr, Values);
            SendRequestAndGetReply(CmdData);
        }

        /// <summary>
        /// Reads two registers and puts the first in the high 16 bits: registers 0x4048 and 0xF5C3
        /// give 0x4048F5C3, which FloatCast then reads under Format.
        /// </summary>
        public float ReadRegister(int RegAddr, FloatValueFormat Format)
        {
            _LastReply = null;
            _LastRequest = null;
            ModbusCmdData CmdData = ModbusCore.BuildBatchReadRequestData(Rtu, RegAddr, 2);
            SendRequestAndGetReply(CmdData);
            ModbusCore.ParseReply(CmdData);
            // The 0xffff mask keeps the low register to 16 bits, so it cannot spill into the high
            // half.
            uint iVal = (uint)((CmdData.ReadBatchValues[0] << 16) | (CmdData.ReadBatchValues[1] & 0xffff));
            return FloatCast.Int2Float(iVal, Format);
        }

        public List<float> ReadBatchRegisters(int RegStartAddr, int Count, FloatValueFormat Format)
        {
            _LastReply = null;
            _LastRequest = null;
            List<float> regValues = new List<float>();
            // Each float needs two registers, so Count 3 reads 6 registers and yields 3 floats.
            ModbusCmdData CmdData = ModbusCore.BuildBatchReadRequestData(Rtu, RegStartAddr, Count * 2);
            SendRequestAndGetReply(CmdData);
            ModbusCore.ParseReply(CmdData);
            // Steps two at a time, pairing register i (high word) with i+1 (low word).
            for (int i = 0; i < CmdData.ReadBatchValues.Count; i += 2)
            {
                uint iVal = (uint)((CmdData.ReadBatchValues[i] << 16) | (CmdData.ReadBatchValues[i + 1] & 0xffff));
                regValues.Add(FloatCast.Int2Float(iVal, Format));
            }
            return regValues;
        }

        public void WriteRegister(int RegAddr, float Value, FloatValueFormat Format)
        {
            _LastReply = null;
            _LastRequest = null;
            // Float2Int gives the 32-bit pattern in Format's order; the high half goes to RegAddr
            // and the low half to RegAddr+1, mirroring the read path, so 0x4048F5C3 is sent as
            // 0x4048 then 0xF5C3.
            uint val = FloatCast.Float2Int(Value, Format);
            List<int> values = new List<int>();
            values.Add((int)(val >> 16));
            values.Add(((int)val) & 0xffff);
            ModbusCmdData CmdData = ModbusCore.BuildBatchWriteRequestData(Rtu, RegAddr, values);
            SendRequestAndGetReply(CmdData);
        }

        public void WriteBatchRegister(int RegStartAddr, List<float> Values, FloatValueFormat Format)
        {
            List<int> values = new List<int>();
            foreach(float value in Values)
            {
                uint val = FloatCast.Float2Int(value, Format);
                values.Add((int)(val >> 16));
                values.Add(((int)val) & 0xffff);
            }
            ModbusCmdData CmdData = ModbusCore.BuildBatchWriteRequestData(Rtu, RegStartAddr, values);
           SendRequestAndGetReply(CmdData);
        }

        /// <summary>
        /// Runs its own exchange because the reply length is not known in advance: it reads the
        /// header first, then exactly as many bytes as the header announces. Only LastRequestLen
        /// and LastReplyLen are updated here, not LastRequest, LastReply or LastReplyReadTime.
        /// </summary>
        public void ExecuteCommand(byte[] RequestData, out byte[] ReplyData)
        {
            ReplyData = new byte[0];
            ModbusCmdData CmdData = ModbusCore.BuildExecuteCmdData(Rtu, RequestData);
            int dataLen = CmdData.RequestLength + HeaderLength;
            _LastRequestLen = dataLen;
            byte[] requestData = new byte[dataLen];
            // Sized for the largest allowed data length, so the length check below keeps the
            // second read inside this buffer.
            byte[] replyData = new byte[ModbusConstants.MB_MAX_DATA_LEN + HeaderLength];
            _RequestId++;
            int posRequest = 0;
            //MBAP header.
            requestData[posRequest++] = (byte)((_RequestId & 0xff00) >> 8);
            requestData[posRequest++] = (byte)(_RequestId & 0xff);
            requestData[posRequest++] = 0;
            requestData[posRequest++] = 0;
            requestData[posRequest++] = (byte)((CmdData.RequestLength & 0xff00) >> 8);
            requestData[posRequest++] = (byte)(CmdData.RequestLength & 0xff);
            //Modbus properties.
            foreach (byte item in CmdData.RequestData)
            {
                requestData[posRequest++] = item;
            }

            //Make sure that the socket has no free data.
            int avail = _Client.Available;
            byte[] responseData = new byte[avail];
            if (avail > 0)
                _Client.Receive(responseData, 0, avail, SocketFlags.None);

            //Send request.
            _Client.Send(requestData);

            //Read header.
            int posReply = 0;
            int readLeft = 0;
            int readCount = readLeft = HeaderLength;
            int readTotal = 0;
            // Loops until all six header bytes are in, allowing for partial receives; a zero-byte
            // receive means the peer closed the connection.
            while (posReply != readLeft)
            {
                int readLen = _Client.Receive(replyData, posReply, readCount, SocketFlags.None);
                if (readLen <= 0)
                {
                    throw new Exception("Couldn't read data from the socket.");
                }
                posReply += readLen;
                readCount -= readLen;
                readTotal += readLen;
            }

            //Get data length.
            ModbusTcpHeader header = new ModbusTcpHeader();
            header.Parse(replyData);
            int dataLength = header.DataLength;
            if (dataLength > ModbusConstants.MB_MAX_DATA_LEN)
            {
                throw new InvalidOperationException(String.Format("Device return unexpected data length: {0}", dataLength));
            }

            //Read maximum units of data.
            int dataLen2 = dataLength + HeaderLength;
            _LastReplyLen = dataLen2;
            readCount = dataLen2 - posReply;
            readLeft = readCount;
            readTotal = 0;
            while (readTotal != readLeft)
            {
                int readLen = _Client.Receive(replyData, posReply, readCount, SocketFlags.None);
                if (readLen <= 0)
                {
                    throw new Exception("Couldn't read data from the socket.");
                }
                posReply += readLen;
                readCount -= readLen;
                readTotal += readLen;
            }

            //Check the answer.
            if (ModbusCore.IsTcpException(replyData, _RequestId, CmdData.Id) == true)
            {
                throw new ModbusExceptionException(String.Format("Device return EXCEPTION code #{0}", replyData[ModbusConstants.MB_TCP_EXCEPTION_CODE_POS]), replyData[ModbusConstants.MB_TCP_EXCEPTION_CODE_POS]);
            }
            ModbusCore.CheckTcpReply(replyData, dataLength, _RequestId, Rtu, CmdData.Id);
            // dataLength counts the custom-command header too; only the payload after it is returned.
            ReplyData = new byte[dataLength - ModbusConstants.MB_CUSTOM_CMD_HEADER_LEN];
            for (int i = 0; i < ReplyData.Length; i++)
            {
                ReplyData[i] = replyData[ModbusConstants.MB_TCP_HEADER_LEN + ModbusConstants.MB_CUSTOM_CMD_HEADER_LEN + i];
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The reply size is fixed up front as CmdData.ReplyLength plus the header. Reading stops
        /// once that many bytes have arrived, or earlier when the bytes so far are exactly
        /// MB_TCP_EXCEPTION_REPLY_LEN long and IsTcpException recognises them for this id and
        /// function.
        /// </summary>
        private void SendRequestAndGetReply(ModbusCmdData CmdData)
        {
            int dataLen = CmdData.RequestLength + HeaderLength;
            int reqDataLen = CmdData.ReplyLength + HeaderLength;
            _LastRequestLen = dataLen;
            // Set before sending, so it holds the expected size even when the exchange later
            // fails.
            _LastReplyLen = reqDataLen;
            byte[] requestData = new byte[dataLen];
            byte[] replyData = new byte[reqDataLen];
            _RequestId++;
            int posRequest = 0;
            //MBAP header.
            requestData[posRequest++] = (byte)((_RequestId & 0xff00) >> 8);
            requestData[posRequest++] = (byte)(_RequestId & 0xff);
            requestData[posRequest++] = 0;
            requestData[posRequest++] = 0;
            requestData[posRequest++] = (byte)((CmdData.RequestLength & 0xff00) >> 8);
            requestData[posRequest++] = (byte)(CmdData.RequestLength & 0xff);
            //Modbus properties.
            foreach(byte item in CmdData.RequestData)
            {
                requestData[posRequest++] = item;
            }
            _LastRequest = new byte[requestData.Length];
            requestData.CopyTo(_LastRequest, 0);

            //Make sure that the socket has no free data.
            int avail = _Client.Available;
            byte[] responseData = new byte[avail];
            if(avail > 0)
                _Client.Receive(responseData, 0, avail, SocketFlags.None);

            _Client.Send(requestData);
            _LastReplyReadTime = 0;
            // Timing starts after Send returns, so it covers only waiting for and reading the
            // reply.
            DateTime startTime = DateTime.Now;
            int count = 0;
            int read = reqDataLen;
            int total = 0;
            do
            {
                // Asks only for the bytes still missing and places them after those already
                // received; a short receive leaves the rest for the next pass.
                count = _Client.Receive(replyData, total, read, SocketFlags.None);
                if (count == read)
                {
                    total += count;
                    break;
                }
                if (count <= 0)
                {
                    throw new Exception("Couldn't read data from the socket.");
                }
                total += count;
                read -= count;
            } while (total != ModbusConstants.MB_TCP_EXCEPTION_REPLY_LEN || ModbusCore.IsTcpException(replyData, _RequestId, CmdData.Id) == false);
            // Trimmed to the bytes actually received, so an exception frame is visible through
            // LastReply before the throw below.
            _LastReply = new byte[total];
            for (int i = 0; i < total; i++)
                _LastReply[i] = replyData[i];

            // A total short of the expected size can only come from the exception exit of the
            // loop, so the code byte is reported.
            if (total != reqDataLen)
                throw new ModbusExceptionException(String.Format("Device return EXCEPTION code #{0}", replyData[ModbusConstants.MB_TCP_EXCEPTION_CODE_POS]), replyData[ModbusConstants.MB_TCP_EXCEPTION_CODE_POS]);
            TimeSpan elapsed = DateTime.Now - startTime;
            _LastReplyReadTime = (int)elapsed.TotalMilliseconds;

            // On success LastReply is replaced with the full reply buffer.
            _LastReply = new byte[replyData.Length];
            replyData.CopyTo(_LastReply, 0);
            // After the id, unit and function checks, the bytes after MB_TCP_HEADER_LEN are copied
            // into CmdData.ReplyData, where the calling method's ParseReply reads them.
            ModbusCore.CheckTcpReply(replyData, CmdData.ReplyLength, _RequestId, Rtu, CmdData.Id);
            for (int i = 0; i < CmdData.ReplyLength; i++)
                CmdData.ReplyData[i] = replyData[ModbusConstants.MB_TCP_HEADER_LEN + i];
        }

        #endregion
    }
}
