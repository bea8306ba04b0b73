/*
 * Names the exception code bytes a Modbus device can return in an exception reply, so callers can
 * compare them with the code a device sent.
 */
using System;

namespace GalroRa.Modbus
{
    public static class ModbusExceptionCodes
    {
        public const Byte ILLEGAL_FUNC = 0x01;
        public const Byte ILLEGAL_ADDR = 0x02;
        public const Byte ILLEGAL_VALUE = 0x03;
        public const Byte FAILURE = 0x04;
        public const Byte ACK = 0x05;
        public const Byte BUSY = 0x06;
        public const Byte NOT_ACK = 0x07;
        public const Byte NO_GATEWAY = 0x0A;
    }
}
