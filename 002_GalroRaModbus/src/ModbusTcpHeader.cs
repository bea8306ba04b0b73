namespace GalroRa.Modbus
{
    /// <summary>
    /// Decoded MBAP header fields, each stored big-endian from two bytes.
    /// </summary>
    public class ModbusTcpHeader
    {
        public int Id;
        public int ProtoId;
        public int DataLength;

        /// <summary>
        /// Reads bytes 0 to 5 of data, which must hold at least 6 bytes.
        /// </summary>
        public void Parse(byte[] data)
        {
            Id = 0;
            Id |= data[0] << 8;
            Id |= data[1];

            ProtoId = 0;
            ProtoId |= data[2] << 8;
            ProtoId |= data[3];

            DataLength = 0;
            DataLength |= data[4] << 8;
            DataLength |= data[5];
        }
    }
}
