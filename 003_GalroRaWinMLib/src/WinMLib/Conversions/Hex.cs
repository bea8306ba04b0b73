/*
 * Turns an even-length hex string into bytes, two digits per byte; for example, "0AFF" gives 0x0A,
 * 0xFF, and an odd length throws.
 */
using System;
using System.Linq;

namespace WinMLib.Conversions
{
	public static class Hex
	{
		public static byte[] StringToByteArray(string hex)
		{
			if (hex.Length % 2 == 1)
				throw new System.ArgumentException("The binary key cannot have an odd number of digits");
			return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => System.Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
		}
	}
}
