using System;

namespace GalroRa.Modbus
{
    /// <summary>
    /// Class for raising modbus exception reported by the device
    /// </summary>
    public class ModbusExceptionException : Exception
    {
        /// <summary>
        /// Returned modbus exception code
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// A default constructor
        /// </summary>
        public ModbusExceptionException()
            : base()
        {
            // Zero means no device exception code was supplied.
            this.Code = 0;
        }

        /// <summary>
        /// A default constructor
        /// </summary>
        /// <param name="Code">Modbus exception code</param>
        public ModbusExceptionException(int Code)
            : base()
        {
            // Message stays the base class default here; only the code is kept.
            this.Code = Code;
        }

        /// <summary>
        /// A full featured constructor
        /// </summary>
        /// <param name="Message">Human-friendly exception string</param>
        /// <param name="Code">Modbus exception code</param>
        public ModbusExceptionException(string Message, int Code)
            : base(Message)
            
        {
            this.Code = Code;
        }
    }
}
