using System;
using System.Text;

namespace GalroRa.Modbus
{
    /// <summary>
    /// Helper methods for converting 32-bit values using different byte orders
    /// </summary>
    public class FloatCast
    {
        /// <summary>
        /// Convert a 32-bit number to Float with non-standard byte order.
        /// It will be used to support some devices which uses non-standard
        /// float value conding format, especially for some Chinese
        /// manufacturers.
        /// </summary>
        /// <param name="i">Integer number to convert</param>
        /// <param name="Format">Float value format</param>
        /// <returns></returns>
        public static float Int2Float(uint i, FloatValueFormat Format)
        {
            // BitConverter.GetBytes uses host byte order; it is turned into wire order, so b[0]
            // holds the most significant byte of i, and every case below reads that layout.
            byte[] b = BitConverter.GetBytes(i);
            if (BitConverter.IsLittleEndian) Array.Reverse(b);

            byte[] d = new byte[4];
            // Each case writes d in little-endian order for ToSingle; the digit comment names the
            // wire position of each byte, 1 being the most significant.
            switch (Format)
            {
                case FloatValueFormat.ByteSwap:
                    // 2143
                    d[0] = b[2];
                    d[1] = b[3];
                    d[2] = b[0];
                    d[3] = b[1];
                    break;
                case FloatValueFormat.WordSwap:
                    // 3412
                    d[0] = b[1];
                    d[1] = b[0];
                    d[2] = b[3];
                    d[3] = b[2];
                    break;
                case FloatValueFormat.ByteWordSwap:
                    // 4321
                    d[0] = b[0];
                    d[1] = b[1];
                    d[2] = b[2];
                    d[3] = b[3];
                    break;
                default:
                    // 1234
                    d[0] = b[3];
                    d[1] = b[2];
                    d[2] = b[1];
                    d[3] = b[0];
                    break;
            }

            // ToSingle does no range check, so a register pair holding a NaN or infinity bit
            // pattern comes back as that value, not as an error.
            return BitConverter.ToSingle(d, 0);
        }

        /// <summary>
        /// Convert float to an unsigned integer with non-standar byte order
        /// for modbus protocol.
        /// </summary>
        /// <param name="f">Float value to conver</param>
        /// <param name="Format">Floatvalue format</param>
        /// <returns>Converted UInt32 number</returns>
        public static uint Float2Int(float f, FloatValueFormat Format)
        {
            // GetBytes uses host byte order; it is turned into wire order, so b[0] is the most
            // significant byte of the float.
            byte[] b = BitConverter.GetBytes(f);
            if (BitConverter.IsLittleEndian) Array.Reverse(b);

            // 1234
            UInt32 n = (
                ((UInt32)b[0] << 24) |
                ((UInt32)b[1] << 16) |
                ((UInt32)b[2] << 8) |
                (UInt32)b[3]);

            // n starts as the b[0..3] packing; a Format not listed here keeps that default.
            // Example: 1.0f gives wire bytes 3F 80 00 00, so the default result is 0x3F800000.
            switch (Format)
            {
                case FloatValueFormat.ByteSwap:
                    // 2143
                    n = (
                        ((UInt32)b[1] << 24) |
                        ((UInt32)b[0] << 16) |
                        ((UInt32)b[3] << 8) |
                        (UInt32)b[2]);
                    break;
                case FloatValueFormat.WordSwap:
                    // 3412
                    n = (
                        ((UInt32)b[2] << 24) |
                        ((UInt32)b[3] << 16) |
                        ((UInt32)b[0] << 8) |
                        (UInt32)b[1]);
                    break;
                case FloatValueFormat.ByteWordSwap:
                    // 4321
                    n = (
                        ((UInt32)b[3] << 24) |
                        ((UInt32)b[2] << 16) |
                        ((UInt32)b[1] << 8) |
                        (UInt32)b[0]);
                    break;
            }
            return n;
        }

        /// <summary>
        /// 将4个字节转换为数值
        /// </summary>
        /// <param name="Temp"></param>
        /// <param name="Format"></param>
        /// <param name="Unsiged"></param>
        /// <returns></returns>
        public static Int64 DecodeInt(byte[] temp, FloatValueFormat Format, bool Unsiged)
        {
            // temp must hold at least four bytes or an IndexOutOfRangeException is thrown; extra
            // bytes are ignored.
            byte[] b = new byte[4];

            switch (Format)
            {
                case FloatValueFormat.ByteSwap:
                    // 2143
                    b[0] = temp[2];
                    b[1] = temp[3];
                    b[2] = temp[0];
                    b[3] = temp[1];
                    break;
                case FloatValueFormat.WordSwap:
                    // 3412
                    b[0] = temp[1];
                    b[1] = temp[0];
                    b[2] = temp[3];
                    b[3] = temp[2];
                    break;
                case FloatValueFormat.ByteWordSwap:
                    // 4321
                    b[0] = temp[0];
                    b[1] = temp[1];
                    b[2] = temp[2];
                    b[3] = temp[3];
                    break;
                default:
                    // 1234
                    b[0] = temp[3];
                    b[1] = temp[2];
                    b[2] = temp[1];
                    b[3] = temp[0];
                    break;
            }

            // The result is widened to Int64 so both an unsigned value up to 4294967295 and a
            // negative signed value fit the one return type.
            if (Unsiged)
            {
                return BitConverter.ToUInt32(b, 0);
            }
            else
            {
                return BitConverter.ToInt32(b, 0);
            }
        }

        /// <summary>
        /// 将一个32bit数据转换为4bytes
        /// </summary>
        /// <param name="Temp"></param>
        /// <param name="Format"></param>
        /// <returns></returns>
        public static uint EncodeInt(byte[] temp, FloatValueFormat Format)
        {
            // 1234
            UInt32 n = (
                ((UInt32)temp[0] << 24) |
                ((UInt32)temp[1] << 16) |
                ((UInt32)temp[2] << 8) |
                (UInt32)temp[3]);

            // Any Format not listed keeps the 1234 packing built above, where temp[0] becomes the
            // most significant byte.
            switch (Format)
            {
                case FloatValueFormat.ByteSwap:
                    // 2143
                    n = (
                        ((UInt32)temp[1] << 24) |
                        ((UInt32)temp[0] << 16) |
                        ((UInt32)temp[3] << 8) |
                        (UInt32)temp[2]);
                    break;
                case FloatValueFormat.WordSwap:
                    // 3412
                    n = (
                        ((UInt32)temp[2] << 24) |
                        ((UInt32)temp[3] << 16) |
                        ((UInt32)temp[0] << 8) |
                        (UInt32)temp[1]);
                    break;
                case FloatValueFormat.ByteWordSwap:
                    // 4321
                    n = (
                        ((UInt32)temp[3] << 24) |
                        ((UInt32)temp[2] << 16) |
                        ((UInt32)temp[1] << 8) |
                        (UInt32)temp[0]);
                    break;
            }
            return n;
        }
    }
}
