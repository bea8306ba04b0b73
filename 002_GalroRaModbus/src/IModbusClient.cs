using System;
using System.Collections.Generic;
using System.Linq;

namespace GalroRa.Modbus
{
    /// <summary>
    /// Register-level access to one device. Connect must succeed before any read, write or command
    /// call.
    /// </summary>
    public interface IModbusClient : IDisposable
    {
        /// <summary>
        /// Connect to device using additional properties.
        /// </summary>
        void Connect();
        /// <summary>
        /// Disconnect from device.
        /// </summary>
        void Disconnect();
        /// <summary>
        /// Returns if the client is connected to device.
        /// </summary>
        bool Connected { get; }
        /// <summary>
        /// Device ID. Used in the modbus query. Default value is 1.
        /// </summary>
        byte Rtu { get; set;}
        /// <summary>
        /// The full of the last request send to device.
        /// </summary>
        byte[] LastRequest { get; }
        /// <summary>
        /// The full of the last reply got from device.
        /// </summary>
        byte[] LastReply { get; }
        /// <summary>
        /// Time of data transfer in milliseconds after data has been sent to the device.
        /// </summary>
        int LastReplyReadTime { get; }
        /// <summary>
        /// Length of request sent.
        /// </summary>
        int LastRequestLen { get; }
        /// <summary>
        /// Length of request reply got.
        /// </summary>
        int LastReplyLen { get; }
        /// <summary>
        /// Read timeout.
        /// </summary>
        int ReadTimeout { get; set; } 
        /// <summary>
        /// Read register from device.
        /// </summary>
        /// <param name="RegAddr">Register Address</param>
        /// <returns>Register value</returns>
        int ReadRegister(int RegAddr);
        /// <summary>
        /// Read register from device.
        /// </summary>
        /// <param name="RegStartAddr">Start address of register</param>
        /// <param name="Count">Count of registers to be read</param>
        /// <returns>List of values, which were read</returns>
        List<int> ReadBatchRegisters(int RegStartAddr, int Count);
        /// <summary>
        /// Write value into register on device.
        /// </summary>
        /// <param name="RegAddr">Register Address</param>
        /// <param name="Value">Register Value</param>
        void WriteRegister(int RegAddr, int Value);
        /// <summary>
        /// Write batch of usual values from provided list
        /// </summary>
        /// <param name="RegStartAddr">Start address of register</param>
        /// <param name="Values">List of values, that will be write</param>
        void WriteBatchRegister(int RegStartAddr, List<int> Values);
        /// <summary>
        /// Read floating value from register
        /// </summary>
        /// <param name="RegAddr">Register Address</param>
        /// <param name="Format">Format of float value</param>
        /// <returns></returns>
        float ReadRegister(int RegAddr, FloatValueFormat Format);
        /// <summary>
        /// Read specific count of floating values from register
        /// </summary>
        /// <param name="RegStartAddr">Register Address</param>
        /// <param name="Count">Count of float values to read</param>
        /// <param name="Format">Format of float value</param>
        /// <returns></returns>
        List<float> ReadBatchRegisters(int RegStartAddr, int Count, FloatValueFormat Format);
        /// <summary>
        /// Write floating value into register
        /// </summary>
        /// <param name="RegAddr">Register Address</param>
        /// <param name="Value">Register value</param>
        /// <param name="Format">Format of float value</param>
        void WriteRegister(int RegAddr, float Value, FloatValueFormat Format);
        /// <summary>
        /// Write batch of floating values from provided list
        /// </summary>
        /// <param name="RegStartAddr">Start address of register</param>
        /// <param name="Values">List of values, that will be write</param>
        /// <param name="Format">Format of floating value</param>
        void WriteBatchRegister(int RegStartAddr, List<float> Values, FloatValueFormat Format);
        /// <summary>
        /// Writes and reads an execute command to/from device.
        /// </summary>
        /// <param name="RequestData">User defined command to be sent to device.</param>
        /// <param name="ReplyData">User defined data that will be got from device.</param>
        void ExecuteCommand(byte[] RequestData, out byte[] ReplyData);
    }
}
