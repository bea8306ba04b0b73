/*
 * Serial settings as seven 4-byte ints in sequential order for marshaling, plus constants 0, 1 and
 * 2 named for one, one-and-a-half and two stop bits.
 */
using System.Runtime.InteropServices;

namespace GalroRa.WinMLib.Loaders
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct COMM_SETTINGS
    {

        public int port;
        public int baud;
        public int databits;
        public int parity;
        public int stopbits;
        public int echo;
        public int flow;
    }
    public static class COMM_STOPBITS
    {
        public const int PORT_STOPBITS_ONE = 0;
        public const int PORT_STOPBITS_ONE_AND_HALF = 1;
        public const int PORT_STOPBITS_TWO = 2;
    }
}
