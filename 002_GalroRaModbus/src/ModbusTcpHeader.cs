/*
 * Decodes the id, protocol and length fields of a Modbus TCP header from a byte buffer; the client
 * uses DataLength to size the rest of a reply.
 */
namespace GalroRa.Modbus
{
    public class ModbusTcpHeader
    {
        public int Id;
        public int ProtoId;
        public int DataLength;

        /// <summary>
        /// Reads fixed positions, so data must hold the whole header; each field is high byte times
        /// 256 plus low byte, so 0x00, 0x05 gives 5.
        /// </summary>
        public void Parse(byte[] data)
        {
            Id = 0;
            Id |= data[ModbusConstants.MB_TCP_HDR_REQUEST_ID_POS_HIGH] << 8;
            Id |= data[ModbusConstants.MB_TCP_HDR_REQUEST_ID_POS_LOW];

            ProtoId = 0;
            ProtoId |= data[ModbusConstants.MB_TCP_HDR_PROTO_POS_HIGH] << 8;
            ProtoId |= data[ModbusConstants.MB_TCP_HDR_PROTO_POS_LOW];

            DataLength = 0;
            DataLength |= data[ModbusConstants.MB_TCP_HDR_DATA_LEN_POS_HIGH] << 8;
            DataLength |= data[ModbusConstants.MB_TCP_HDR_DATA_LEN_POS_LOW];
        }
    }
}
