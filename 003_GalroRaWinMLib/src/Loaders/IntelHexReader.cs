/*
 * Parses an Intel HEX text file into a caller-supplied byte array that stands for memory starting
 * at BaseAddr. It reports the lowest written offset and the offset one past the highest. Each line
 * is checked for a leading colon, a record type from 0 to 5 and its checksum. Type 1 ends parsing,
 * types 2 and 4 set the extended address used by later data records, and types 3 and 5 are
 * validated but not stored. HexFileInfo can hold such an image with its bounds.
 */
using System;
using System.IO;
using System.Linq;


namespace GalroRa.WinMLib.Loaders
{
    /// <summary>
    /// Trieda ukladá hexadecimalne dáta.
    /// </summary>
    public class HexFileInfo
    {
        public byte[] HexData;
        public int StartAddr;
        public int EndAddr;
        /// <summary>
        /// Veľkosť dátového poľa.
        /// </summary>
        public int Size
        {
            // With EndAddr as the after-last offset, this counts bytes; for example, 0x100 to
            // 0x180 gives 128.
            get { return EndAddr - StartAddr; }
        }    
    }

    /// <summary>
    /// Intel HEX file (Intel HEX Format) resolver.
    /// </summary>
    public static class IntelHexReader
    {
        /// <summary>
        /// Load HEX file into memory memory.
        /// </summary>
        /// <param name="Path">HEX file path.</param>
        /// <param name="HexData">Memory image data.</param>
        /// <param name="BaseAddr">Base address.</param>
        /// <param name="FirstAddr">First address in HEX file.</param>
        /// <param name="LastAddr">Afterlast address of data in HEX file.</param>
        public static void Read(string Path, byte[] HexData, int BaseAddr, out int FirstAddr, out int LastAddr)
        {
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                fs = new FileStream(Path, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);
            
                int ExtendedAddress = 0;
                int AddressType = 0;
                // Both stay -1 when no data record is stored, for example for an empty file or one
                // holding only an end record.
                FirstAddr = -1;
                LastAddr = -1;

                while (!sr.EndOfStream)
                {
                    string StrLine = sr.ReadLine();
                    // Blank lines are skipped. Any other line must hold a colon, then byte count,
                    // 16-bit address and type as hex digit pairs.
                    if (StrLine.Length > 0)
                    {
                        if (StrLine.ElementAt(0) != ':')
                        {
                            throw new InvalidOperationException("Line without ':' at the begin");
                        }
                        int StrPos = 1;
                        // Non-hex digits make Convert throw FormatException, and a line too short
                        // for its count makes Substring throw ArgumentOutOfRangeException. Neither
                        // is caught here.
                        byte DataCount = Convert.ToByte(StrLine.Substring(StrPos, 2), 16);
                        StrPos += 2;
                        ushort Addr = Convert.ToUInt16(StrLine.Substring(StrPos, 4), 16);
                        StrPos += 4;
                        byte RecordType = Convert.ToByte(StrLine.Substring(StrPos, 2), 16);
                        StrPos += 2;

                        if (RecordType < 0 || RecordType > 5)
                        {
                            throw new InvalidOperationException(string.Format("Record Type in HEX file is unknown [{0}]", RecordType));
                        }

                        // The checksum is the sum of count, both address bytes, type and data,
                        // modulo 256. The line is valid when the two's complement of that sum
                        // equals the last byte; for example, a sum of 0x3C needs 0xC4.
                        byte CRC8 = (byte)(DataCount + (Addr & 0xFF) + ((Addr & 0xFF00) >> 8) + RecordType);
                        byte[] Data = new byte[DataCount];
                        for (int i = 0; i < DataCount; i++)
                        {
                            Data[i] = Convert.ToByte(StrLine.Substring(StrPos, 2), 16);
                            StrPos += 2;
                            CRC8 += Data[i];
                        }
                        byte RdCRC8 = Convert.ToByte(StrLine.Substring(StrPos, 2), 16);
                        if ((byte)(~CRC8 + 1) != RdCRC8)
                        {
                            throw new InvalidOperationException("Line CRC8 is incorrect");
                        }

                        if (RecordType == 1)
                        {
                            // An end-of-file record stops reading at once, so later lines are
                            // ignored. The finally block still closes the file.
                            return;
                        }
                        // Extended Address...
                        if ((RecordType == 4) || (RecordType == 2))
                        {
                            // Data[0] is the high byte. A type 2 value is later shifted left by 4
                            // and a type 4 value by 16; for example, type 4 with 00 08 gives
                            // 0x80000. A record with fewer than two data bytes throws
                            // IndexOutOfRangeException here.
                            ExtendedAddress = (Data[0] << 8) | Data[1];
                            AddressType = RecordType;
                            DataCount = 0;          // Do not save ExtAddr Lines!
                        }
                        if ((RecordType == 5) || (RecordType == 3))
                        {
                            DataCount = 0;
                        }

                        if (DataCount > 0)
                        {
                            // The shift is reapplied from the stored value on every data record,
                            // so an extended address holds for all records until the next type 2
                            // or 4 line.
                            int FullStartAddress = ExtendedAddress;
                            if (AddressType == 2) FullStartAddress <<= 4;
                            if (AddressType == 4) FullStartAddress <<= 16;
                            // Looks like Silabs Start-Seg-Address = EA+D. (Not from base).
                            int HexBufferPos = FullStartAddress + Addr - BaseAddr;
                            // The whole record must fit in HexData: one below BaseAddr or running past
                            // its end is refused before the copy.
                            if (HexBufferPos < 0 || HexBufferPos + DataCount > HexData.Length)
                            {
                                throw new InvalidOperationException("Try to write out of available buffer size.");
                            }
                            int HexDataPos = HexBufferPos;
                            int DataPos = 0;
                            while (HexDataPos < HexBufferPos + DataCount)
                            {
                                HexData[HexDataPos++] = Data[DataPos++];
                            }
                            // FirstAddr and LastAddr are offsets into HexData, not absolute
                            // addresses. For example, with BaseAddr 0x8000000, a type 4 value of
                            // 0x0800 and a 16-byte record at 0x0010, the offsets are 0x10 and
                            // 0x20.
                            if ((FirstAddr == -1) || (HexBufferPos < FirstAddr))
                            {
                                FirstAddr = HexBufferPos;
                            }
                            int LastHexBufferPos = HexBufferPos + DataCount;
                            if ((LastAddr == -1) || (LastHexBufferPos > LastAddr))
                            {
                                LastAddr = LastHexBufferPos;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Closing here runs on every exit, including exceptions and the early return on an
                // end record.
                if (fs != null)
                {
                    fs.Close();
                }              
            }  
        }
    }
}
