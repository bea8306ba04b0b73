/*
 * Two marshaled settings structs with 4-byte packing. LOADER_SETTINGS holds comm settings, an int
 * handle, a pointer field and five reserved ints. LOADER_SETTINGS2 wraps it with a 255-char
 * network address, an int port and 256 reserved chars.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace GalroRa.WinMLib.Loaders
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
	public struct LOADER_SETTINGS
	{
        public COMM_SETTINGS commSettings;
        public int commHandle;
        public IntPtr runModeCmd;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public int[] reserved;
	};
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct LOADER_SETTINGS2 
    {
        public LOADER_SETTINGS _LoaderSettings;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public char[] NetAddr;

        public Int32 NetPort;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public char[] reserve;
    }
}
