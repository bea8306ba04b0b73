namespace GalroRa.Modbus
{
    /// <summary>
    /// Contains modbus registers specific definitions and methods
    /// </summary>
    public static class ModbusRegisters
    {
        /// <summary>
        /// Check is register address within available address range
        /// </summary>
        /// <param name="RegAddr">Register address</param>
        /// <returns></returns>
        public static bool IsValidRegister(int RegAddr)
        {
            // Ranges use the 1-based addresses from ModbusConstants; 0, 10000, 20000 to 30000 and
            // 40000 fall between ranges and are rejected.
            if (RegAddr >= ModbusConstants.MB_COILS_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_COILS_REGS_LAST)
            {
                // DO coils are in valid range
                return true;
            }

            if (RegAddr >= ModbusConstants.MB_DI_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_DI_REGS_LAST)
            {
                // DI coils are in valid range
                return true;
            }

            if (RegAddr >= ModbusConstants.MB_AI_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_AI_REGS_LAST)
            {
                // AI coils are in valid range
                return true;
            }

            if (RegAddr >= ModbusConstants.MB_HOLDING_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_HOLDING_REGS_LAST)
            {
                // AO coils are in valid range
                return true;
            }

            //
            // By default return false
            //
            return false;
        }

        /// <summary>
        /// Check is register readable
        /// </summary>
        /// <param name="RegAddr">Register address</param>
        /// <returns></returns>
        public static bool IsReadableRegister(int RegAddr)
        {
            // This accepts exactly the same four ranges as IsValidRegister, so every valid address
            // counts as readable.
            if (RegAddr >= ModbusConstants.MB_COILS_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_COILS_REGS_LAST)
            {
                // DO coils are in valid range
                return true;
            }

            if (RegAddr >= ModbusConstants.MB_DI_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_DI_REGS_LAST)
            {
                // DI coils are in valid range
                return true;
            }

            if (RegAddr >= ModbusConstants.MB_AI_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_AI_REGS_LAST)
            {
                // AI coils are in valid range
                return true;
            }

            if (RegAddr >= ModbusConstants.MB_HOLDING_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_HOLDING_REGS_LAST)
            {
                // AO coils are in valid range
                return true;
            }

            //
            // By default return false
            //
            return false;
        }

        /// <summary>
        /// Check is register writeable
        /// </summary>
        /// <param name="RegAddr">Register address</param>
        /// <returns></returns>
        public static bool IsWriteableRegister(int RegAddr)
        {
            // Only coils and holding registers pass here; DI addresses 10001 to 19999 and AI
            // addresses 30001 to 39999 report false.
            if (RegAddr >= ModbusConstants.MB_COILS_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_COILS_REGS_LAST)
            {
                // DO coils are in valid range
                return true;
            }

            if (RegAddr >= ModbusConstants.MB_HOLDING_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_HOLDING_REGS_LAST)
            {
                // AO coils are in valid range
                return true;
            }

            //
            // By default return false
            //
            return false;
        }

        /// <summary>
        /// Check is this DO register address
        /// </summary>
        /// <param name="RegAddr">Register address</param>
        /// <returns></returns>
        public static bool IsDORegsiter(int RegAddr)
        {
            // Coil range 1 to 9999 inclusive; the address is not converted to a zero-based
            // protocol offset here.
            if (RegAddr >= ModbusConstants.MB_COILS_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_COILS_REGS_LAST)
            {
                // DO coils are in valid range
                return true;
            }

            //
            // By default return false
            //
            return false;
        }

        /// <summary>
        /// Check is this DI register address
        /// </summary>
        /// <param name="RegAddr">Register address</param>
        /// <returns></returns>
        public static bool IsDIRegsiter(int RegAddr)
        {
            if (RegAddr >= ModbusConstants.MB_DI_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_DI_REGS_LAST)
            {
                // DI coils are in valid range
                return true;
            }

            //
            // By default return false
            //
            return false;
        }

        /// <summary>
        /// Check is this AI register address
        /// </summary>
        /// <param name="RegAddr">Register address</param>
        /// <returns></returns>
        public static bool IsAIRegsiter(int RegAddr)
        {
            if (RegAddr >= ModbusConstants.MB_AI_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_AI_REGS_LAST)
            {
                // AI coils are in valid range
                return true;
            }

            //
            // By default return false
            //
            return false;
        }

        /// <summary>
        /// Check is this holding register address
        /// </summary>
        /// <param name="RegAddr">Register address</param>
        /// <returns></returns>
        public static bool IsHoldRegsiter(int RegAddr)
        {
            if (RegAddr >= ModbusConstants.MB_HOLDING_REGS_ORIGIN &&
                RegAddr <= ModbusConstants.MB_HOLDING_REGS_LAST)
            {
                // AO coils are in valid range
                return true;
            }

            //
            // By default return false
            //
            return false;
        }
    }
}
