using System;
using System.Collections.Generic;
using System.Linq;

namespace GalroRa.Modbus
{
    /// <summary>
    /// Class contains information about Modbus command been prepared to
    /// send to the device.
    /// </summary>
    public class ModbusCmdData
    {
        /// <summary>
        /// Default buffer length for modbus strings.
        /// </summary>
        public const int MB_CMD_BUFFER_LEN = 256;

        /// <summary>
        /// Modbus command ID
        /// </summary>
        public Byte Id { get; set; }

        /// <summary>
        /// Bytes order data of the modbus command been prepared to send to target modbus device
        /// </summary>
        public Byte[] RequestData { get; set; }

        /// <summary>
        /// Length of the command request bytes
        /// </summary>
        public Int32 RequestLength { get; set; }

        /// <summary>
        /// Bytes order data modbus command received from device
        /// </summary>
        public Byte[] ReplyData { get; set; }

        /// <summary>
        /// Reply length for the request
        /// </summary>
        public Int32 ReplyLength { get; set; }

        /// <summary>
        /// Single value for writing to the a single coil or register
        /// </summary>
        public Int32 WriteValue { get; set; }

        /// <summary>
        /// Single value been read from single coil or register
        /// </summary>
        public Int32 ReadValue { get; set; }

        /// <summary>
        /// Buffer for values received when modbus command operates on multiple registers
        /// </summary>
        public List<Int32> ReadBatchValues { get; set; }

        /// <summary>
        /// Number of registers (cols) requested within request
        /// </summary>
        public Int32 RequestedValues { get; set; }

        /// <summary>
        /// A default constructor
        /// </summary>
        public ModbusCmdData()
        {
            // Both buffers are fixed at 256 bytes; RequestLength and ReplyLength say how much of
            // each is meaningful.
            this.RequestData = new byte[MB_CMD_BUFFER_LEN];
            this.ReplyData = new byte[MB_CMD_BUFFER_LEN];
            // Starts empty so batch parsing can append values without a null check.
            this.ReadBatchValues = new List<Int32>();
        }
    }
}
