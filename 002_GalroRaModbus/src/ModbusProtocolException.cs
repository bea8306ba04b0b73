using System;

namespace GalroRa.Modbus
{
    /// <summary>
    /// Exception class representing Modbus protocol level error
    /// </summary>
    public class ModbusProtocolException : Exception
    {
        /// <summary>
        /// A default constructor
        /// </summary>
        public ModbusProtocolException()
            : base()
        { }

        /// <summary>
        /// A default constructor
        /// </summary>
        /// <param name="Message"></param>
        public ModbusProtocolException(string Message) : base(Message)
        { }
    }
}
