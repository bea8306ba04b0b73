/*
 * Wraps a System.IO.Ports.SerialPort behind ICommChannell with 8 data bits, one stop bit and no
 * parity. The constructor only records the port number, baud rate and timeouts. The port object is
 * created and configured in Open, so Open must run before Write or either Read. Read(int) blocks
 * until the count is filled or ReadTimeout raises, while Read() returns just what is already
 * buffered.
 */
using System;
using System.IO.Ports;

namespace GalroRa.WinMLib.CommChannels
{
    public class SerialPortChannel : ICommChannell
    {
        private SerialPort ComPort { get; set; }
        private int PortNumber { get; set; }
        private int Baudrate { get; set; }
        private int RecvTimout { get; set; }
        private int SendTimeout { get; set; }


        //------------------------------------------------------------

        /// <summary>
        /// Public constructior
        /// </summary>
        /// <param name="PortNumber">Port nuber</param>
        /// <param name="Baudrate">Baudrate</param>
        /// <param name="RecvTimout">Recv timout (msec)</param>
        /// <param name="SendTimeout">Send timeout (msec)</param>
        public SerialPortChannel(int PortNumber, int Baudrate, int RecvTimout, int SendTimeout)
        {
            this.PortNumber = PortNumber;
            this.Baudrate = Baudrate;
            this.RecvTimout = RecvTimout;
            this.SendTimeout = SendTimeout;
        }

        /* Methods from interface */
        public void Open()
        {
            // The SerialPort is created once and kept, so a later Open reuses the same object.
            if (ComPort == null)
                ComPort = new SerialPort();

            // Settings such as PortName cannot be changed on an open SerialPort, so a reopen
            // closes it first.
            if (ComPort.IsOpen)
                ComPort.Close();

            ComPort.BaudRate = Baudrate;
            ComPort.DataBits = 8;
            ComPort.StopBits = StopBits.One;
            ComPort.Parity = Parity.None;
            // Port number 3 yields the name COM3.
            ComPort.PortName = String.Format("COM{0}", this.PortNumber);
            ComPort.ReadTimeout = RecvTimout;
            ComPort.WriteTimeout = SendTimeout;
            ComPort.Open();
            ComPort.DtrEnable = false;
            // Drops bytes left in either buffer, so reads see only data that arrives after
            // opening.
            ComPort.DiscardInBuffer();
            ComPort.DiscardOutBuffer();
        }
        public void Close()
        {
            if (ComPort != null && ComPort.IsOpen)
                ComPort.Close();
        }

        //------------------------------------------------------------
        public void Write(byte[] Data, int Count)
        {
            // Any output still waiting to be sent is discarded before each write, and then Data's
            // first Count bytes go out.
            ComPort.DiscardOutBuffer();
            ComPort.Write(Data, 0, Count);
        }

        //------------------------------------------------------------
        public byte[] Read(int Count)
        {
            byte[] bytes = new byte[Count];
            // SerialPort.Read may return fewer than Count bytes, so it is called until all have
            // come; ReadTimeout ends the wait with a TimeoutException.
            int read = 0;
            while (read < Count)
            {
                read += ComPort.Read(bytes, read, Count - read);
            }
            return bytes;
        }

        //------------------------------------------------------------
        public byte[] Read()
        {
            // Takes only what is buffered now, without waiting; with nothing buffered the result
            // is null rather than an empty array.
            int bytesToRead = ComPort.BytesToRead;

            if (bytesToRead <= 0)
                return null;
            byte[] bytes = new byte[bytesToRead];
            ComPort.Read(bytes, 0, bytesToRead);
            return bytes;
        }
    }
}
