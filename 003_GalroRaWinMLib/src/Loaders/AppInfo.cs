/*
 * Marshaled layout of an application header: update and size words, a 16-bit checkSum, reserved
 * fields and a final crc16. Packed to 2 bytes, it is 64 bytes in all.
 */
using System.Runtime.InteropServices;

namespace GalroRa.WinMLib.Loaders
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct AppInfo
    {
        public uint update;
        public uint size;
        public ushort checkSum;
        public ushort reserved16_1;
        public uint reserved32_1;
        public uint reserved32_2;
        public uint reserved32_3;
        public uint reserved32_4;
        public uint reserved32_5;
        public uint reserved32_6;
        public uint reserved32_7;
        public uint reserved32_8;
        public uint reserved32_9;
        public uint reserved32_10;
        public uint reserved32_11;
        public uint reserved32_12;
        public ushort reserved16_2;
        public ushort crc16;
    }
}
