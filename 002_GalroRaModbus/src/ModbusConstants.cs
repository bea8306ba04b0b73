namespace GalroRa.Modbus
{
    /// <summary>
    /// Contains constants describing Modbus registers and commands
    /// </summary>
    public static class ModbusConstants
    {
        /// <summary>
        /// Help constant keeping minimal modbus coil/register address
        /// </summary>
        public static readonly int MB_COILS_REGS_ORIGIN = 1;

        /// <summary>
        /// Help constant keeping maximal modbus coil/register address
        /// </summary>
        public static readonly int MB_COILS_REGS_LAST = 9999;

        /// <summary>
        /// Help constant keeping minimal modbus DI address
        /// </summary>
        public static readonly int MB_DI_REGS_ORIGIN = 10001;

        /// <summary>
        /// Help constant keeping maximal modbus DI address
        /// </summary>
        public static readonly int MB_DI_REGS_LAST = 19999;

        /// <summary>
        /// Help constant keeping minimal modbus AI address
        /// </summary>
        public static readonly int MB_AI_REGS_ORIGIN = 30001;

        /// <summary>
        /// Help constant keeping maximal modbus AI address
        /// </summary>
        public static readonly int MB_AI_REGS_LAST = 39999;

        /// <summary>
        /// Help constant keeping minimal modbus holding register address
        /// </summary>
        public static readonly int MB_HOLDING_REGS_ORIGIN = 40001;

        /// <summary>
        /// Help constant keeping maximal modbus holding register address
        /// </summary>
        public static readonly int MB_HOLDING_REGS_LAST = 49999;

        /// <summary>
        /// Modbus function code for reading single register
        /// </summary>
        public static readonly byte MB_FUNC_READ_COIL = 0x01;

        /// <summary>
        /// Modbus function code for writing single register
        /// </summary>
        public static readonly byte MB_FUNC_WRITE_COIL = 0x05;

        /// <summary>
        /// Modbus function code for reading discrete input
        /// </summary>
        public static readonly byte MB_FUNC_READ_DI = 0x02;

        /// <summary>
        /// Modbus function code for read analog input
        /// </summary>
        public static readonly byte MB_FUNC_READ_AI = 0x04;

        /// <summary>
        /// Modbus function code for reading holding register
        /// </summary>
        public static readonly byte MB_FUNC_READ_HR = 0x03;

        /// <summary>
        /// Modbus function code for writing holding register
        /// </summary>
        public static readonly byte MB_FUNC_WRITE_HR = 0x06;

        /// <summary>
        /// Modbus function code for writing batch coils
        /// </summary>
        public static readonly byte MB_FUNC_WRITE_BATCH_COIL = 0x0F;

        /// <summary>
        /// Modbus function code for writing batch coils
        /// </summary>
        public static readonly byte MB_FUNC_WRITE_BATCH_HR = 0x10;

        /// <summary>
        /// Modbus function code for executing custom command
        /// </summary>
        public static readonly byte MB_FUNC_EXECUTE_CMD = 0x14;

        /// <summary>
        /// Hame length of modbus command Read Coil
        /// </summary>
        public static readonly int MB_REPLY_LEN_READ_COIL = 4;

        /// <summary>
        /// Hame length of modbus command Write Coil
        /// </summary>
        public static readonly int MB_REPLY_LEN_WRITE_COIL = 6;

        /// <summary>
        /// Hame length of modbus command Read Discrete Input
        /// </summary>
        public static readonly int MB_REPLY_LEN_READ_DI = 4;

        /// <summary>
        /// Hame length of modbus command Read Analog Input
        /// </summary>
        public static readonly int MB_REPLY_LEN_READ_AI = 5;

        /// <summary>
        /// Hame length of modbus command Read Holding Registers
        /// </summary>
        public static readonly int MB_REPLY_LEN_READ_HR = 5;

        /// <summary>
        /// Hame length of modbus command Write Holding Registers
        /// </summary>
        public static readonly int MB_REPLY_LEN_WRITE_HR = 6;

        /// <summary>
        /// Hame length of modbus exception reply
        /// </summary>
        public static readonly int MB_REPLY_LEN_EXCEPTION = 3;

        /// <summary>
        /// Hame length of modbus command Write Batch Coils
        /// </summary>
        public static readonly int MB_REPLY_LEN_WRITE_BATCH_COIL = 6;

        /// <summary>
        /// Hame length of modbus command Write Batch Holding Registers
        /// </summary>
        public static readonly int MB_REPLY_LEN_WRITE_BATCH_HR = 6;

        /// <summary>
        /// Hame length of modbus TCP header
        /// </summary>
        public static readonly int MB_TCP_HEADER_LEN = 6;

        /// <summary>
        /// Hame length of modbus custom command header
        /// </summary>
        public static readonly int MB_CUSTOM_CMD_HEADER_LEN = 4;

        /// <summary>
        /// Helper constant for calculating correct reply lenght of packet data field with CRC16
        /// </summary>
        public static readonly int MB_RTU_CRC16_LEN = 2;

        /// <summary>
        /// Maximal expected modbus data field length (used when buffer is needed)
        /// </summary>
        public static readonly int MB_MAX_DATA_LEN = 8096;

        /// <summary>
        /// Total reply length for TCP modbus exception
        /// </summary>
        public static readonly int MB_TCP_EXCEPTION_REPLY_LEN = 9;

        /// <summary>
        /// Total reply length for RTU modbus exception
        /// </summary>
        public static readonly int MB_RTU_EXCEPTION_REPLY_LEN = 5;

        /// <summary>
        /// Position of the exception code byte within whole modbus exception packet for TCP exception
        /// </summary>
        public static readonly int MB_TCP_EXCEPTION_CODE_POS = MB_TCP_HEADER_LEN + 2;
        
        /// <summary>
        /// Position of the exception code byte within full modbus exception packet for RTU exception
        /// </summary>
        public static readonly int MB_RTU_EXCEPTION_CODE_POS = 2;

        /// <summary>
        /// Modbus TCP header byte position within TCP packet. Keeps upper byte of the packet request ID
        /// </summary>
        public static readonly int MB_TCP_HDR_REQUEST_ID_POS_HIGH = 0;

        /// <summary>
        /// Modbus TCP header byte position within TCP packet. Keeps lower byte of the packet request ID
        /// </summary>
        public static readonly int MB_TCP_HDR_REQUEST_ID_POS_LOW = 1;

        /// <summary>
        /// Modbus TCP header byte position within TCP packet. Keeps modbus protocol format code upper byte
        /// </summary>
        public static readonly int MB_TCP_HDR_PROTO_POS_HIGH = 2;

        /// <summary>
        /// Modbus TCP header byte position within TCP packet. Keeps modbus protocol format code lower byte
        /// </summary>
        public static readonly int MB_TCP_HDR_PROTO_POS_LOW = 3;

        /// <summary>
        /// Modbus TCP header byte position within TCP packet. Keeps modbus data length field upper byte
        /// </summary>
        public static readonly int MB_TCP_HDR_DATA_LEN_POS_HIGH = 4;

        /// <summary>
        /// Modbus TCP header byte position within TCP packet. Keeps modbus data length field lower byte
        /// </summary>
        public static readonly int MB_TCP_HDR_DATA_LEN_POS_LOW = 5;

        /// <summary>
        /// Modbus TCP header byte position within TCP packet. Keeps modbus device ID
        /// </summary>
        public static readonly int MB_TCP_DEVICE_ID_POS = 6;

        /// <summary>
        /// Modbus TCP header byte position within TCP packet. Keeps modbus command ID
        /// </summary>
        public static readonly int MB_TCP_COMMAND_ID_POS = 7;

        /// <summary>
        /// Modbus RTU header byte position within TCP packet. Keeps modbus device ID
        /// </summary>
        public static readonly int MB_RTU_DEVICE_ID_POS = 0;

        /// <summary>
        /// Modbus RTU header byte position within TCP packet. Keeps modbus command ID
        /// </summary>
        public static readonly int MB_RTU_COMMAND_ID_POS = 1;
    }
}
