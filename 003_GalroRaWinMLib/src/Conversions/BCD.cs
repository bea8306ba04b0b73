using System;

namespace GalroRa.WinMLib.Conversions
{
    /// <summary>
    /// Class with converting BCD to int and int to BCD
    /// </summary>
    public static class BCD
    {
        /// <summary>
        /// Convert integer to BCD
        /// </summary>
        /// <param name="Value">Source integer</param>
        /// <returns>Converted integer in BCD</returns>
        public static int IntToBCD(int Value)
        {
            int result = 0;

            // Only the lowest eight decimal digits are packed, one per nibble, and higher digits
            // are dropped. Example: 1234 becomes 0x1234, that is 4660.
            result |= ((Value % 10)) 
                    | ((Value / 10) % 10) << 4
                    | ((Value / 100) % 10) << 8
                    | ((Value / 1000) % 10) << 12
                    | ((Value / 10000) % 10) << 16
                    | ((Value / 100000) % 10) << 20
                    | ((Value / 1000000) % 10) << 24
                    | ((Value / 10000000) % 10) << 28;
            return result;
        }


        /// <summary>
        /// Convert from BCD to integer
        /// </summary>
        /// <param name="bcd">Source value</param>
        /// <returns>Converted value</returns>
        public static int BCDToInt(int bcd)
        {
            int res = 0;

            // Nibbles above 9 are not rejected: 0x1A gives 1*10+10 = 20. Example: 0x1234 gives
            // 1234.
            res += (bcd & 0xF) + 
                    ((bcd >> 4) & 0xF) * 10 + 
                    ((bcd >> 8) & 0xF) * 100 +
                    ((bcd >> 12) & 0xF) * 1000 + 
                    ((bcd >> 16) & 0xF) * 10000 + 
                    ((bcd >> 20) & 0xF) * 100000 + 
                    ((bcd >> 24) & 0xF) * 1000000 + 
                    ((bcd >> 28) & 0xF) * 10000000;

            return res;
        }
        
    }
}
