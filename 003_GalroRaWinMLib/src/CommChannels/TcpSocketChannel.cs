/*
 * Implements ICommChannell over a TCP connection to the host and port given at construction. Open
 * connects and applies the read and write timeouts to the network stream. It then wraps that one
 * stream in a BinaryWriter and a BinaryReader, which the other methods use, so Open must run
 * first. Close drains incoming data before closing the client and clears all three references.
 */
using System;
using System.Net.Sockets;
using System.IO;

namespace GalroRa.WinMLib.CommChannels
{
    public class TcpSocketChannel : ICommChannell
    {
        //------------------------------------------------------------
        private int _ReadTimeout;
        private int _WriteTimeout;

        //------------------------------------------------------------        
        private int TcpPort { get; set; }
        private string IPAddress { get; set; }
        private TcpClient RemoteDevice { get; set; }

        private BinaryWriter TcpWriter { get; set; }
        private BinaryReader TcpReader { get; set; }

        //------------------------------------------------------------
        public int ReadTimeout
        {
            get
            {
                return _ReadTimeout;
            }
            set
            {
                // A negative timeout is stored as 0; the value only reaches the stream when Open
                // runs.
                if (value < 0)
                {
                    _ReadTimeout = 0;
                    return;
                }

                _ReadTimeout = value;
            }
        }
        //------------------------------------------------------------
        public int WriteTimeout
        {
            get
            {
                return _WriteTimeout;
            }
            set
            {

                if (value < 0)
                {
                    _WriteTimeout = 0;
                    return;
                }

                _WriteTimeout = value;
            }
        }

        //------------------------------------------------------------
        public TcpSocketChannel(int TcpPort, string IPAddress)
        {
            this.TcpPort = TcpPort;
            this.IPAddress = IPAddress;
            // Both timeouts default to 20000 ms, that is 20 seconds.
            this.ReadTimeout = 20 * 1000;
            this.WriteTimeout = 20 * 1000;
        }
        public void Open()
        {
            //Get the remote device's TCP network stream
            this.RemoteDevice = new TcpClient();
            this.RemoteDevice.Connect(IPAddress, TcpPort);
            // The timeouts are copied to the stream here, so setting ReadTimeout or WriteTimeout
            // after Open does not affect the current connection.
            this.RemoteDevice.GetStream().ReadTimeout = ReadTimeout;
            this.RemoteDevice.GetStream().WriteTimeout = WriteTimeout;
            //Create a writer and a reader
            this.TcpWriter = new BinaryWriter(this.RemoteDevice.GetStream());
            // The reader and the writer share the single stream of the connected client.
            this.TcpReader = new BinaryReader(this.RemoteDevice.GetStream());
        }
        public void Close()
        {
            byte[] bytes = new byte[1];

            if (this.RemoteDevice != null)
            {
                try
                {
                    // Receives and discards bytes until the peer closes (Receive returns 0); any
                    // exception also ends the drain and is ignored.
                    while (this.RemoteDevice.Client.Receive(bytes) > 0)
                    {

                    }
                }
                catch
                {

                }
                this.RemoteDevice.Close();
            }


            // Clearing the references lets a later Open build a fresh client, and lets Close run
            // again without touching a closed client.
            this.RemoteDevice = null;
            this.TcpWriter = null;
            this.TcpReader = null;
        }

        //------------------------------------------------------------
        public void Write(byte[] Data, int Count)
        {
            // With Count equal to the array length, the whole array is sent. A smaller Count sends
            // a prefix, so Count 3 of a 5-byte array sends bytes 0 to 2. A larger Count throws
            // InvalidOperationException.
            if (Count == Data.Length)
                TcpWriter.Write(Data);
            else if (Count < Data.Length)
            {
                //create a temp array with required length
                byte[] tmp = new byte[Count];

                for (int i = 0; i < Count; i++)
                    tmp[i] = Data[i];

                TcpWriter.Write(tmp);
                TcpWriter.Flush();
            }
            else
                throw new InvalidOperationException("Cannot write more than buffer contains");

            TcpWriter.Flush();
        }

        //------------------------------------------------------------
        public byte[] Read(int Count)
        {
            // BinaryReader.ReadBytes reads until Count bytes have come; it returns fewer only when
            // the peer closes the stream.
            byte[] data = TcpReader.ReadBytes(Count);
            return data;
        }

        //------------------------------------------------------------
        public byte[] Read()
        {
            // Available counts bytes already received; with none, the result is null without
            // blocking.
            int available = RemoteDevice.Available;

            if (available <= 0)
                return null;

            byte[] data = new byte[available];
            TcpReader.Read(data, 0, available);
            return data;
        }

    }
}
