using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;

namespace GalroRa.WinMLib.Loaders
{    
    /// <summary>
    /// Same DLL settings as MMARM7Loader, but modes are set by pulsing RESET on DTR and ISP ENABLE
    /// on RTS.
    /// </summary>
    public class MMARM7ISPLoader : GalroRa.WinMLib.Loaders.ILoader
    {        
        private int _PortNumber;
        private int _InterPacketDelay;
        public CallbackLoaderDelegate CallbackLoader;

        /// <summary>
        /// Load HEX image into the target MMARM7 device.
        /// </summary>
        /// <param name="pSettings">Set of seetings.</param>
        /// <param name="filename">Path to file.</param>
        /// <param name="callbackData">Callback function for progress.</param>
        /// <returns>0 if success, error code if error.</returns>
        [DllImport("mmarm7isp.dll", CharSet = CharSet.Ansi)]
        extern private static int MMARM7ISP_Download(ref LOADER_SETTINGS pSettings, string filename, CallbackLoaderDelegate callbackData);

        
        /// <summary>
        /// Port number to communicate with target device.
        /// </summary>
        public int PortNumber
        {
            get { return _PortNumber; }
            set
            {
                // Port numbers are 1-based; Download passes PortNumber - 1 to the DLL.
                if (value <= 0 || value > 65000)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _PortNumber = value;
            }
        }
        /// <summary>
        /// Delay between packets.
        /// </summary>
        public int InterPacketDelay
        {
            get { return _InterPacketDelay; }
            set
            {
                if (value < 10 || value > 50)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _InterPacketDelay = value;
            }
        }
        /// <summary>
        /// Konstructor.
        /// </summary>
        /// <param name="PortNumber">Port number.</param>
        /// <param name="InterPacketDelay">InterPacket Delay.</param>
        public MMARM7ISPLoader(int PortNumber, int InterPacketDelay)
        {
            this.PortNumber = PortNumber;
            this.InterPacketDelay = InterPacketDelay;
        }
        /// <summary>
        /// Callback dummy function.
        /// </summary>
        /// <param name="progress">Progres.</param>
        /// <param name="callbackData">Callback data.</param>
        void LoaderCallbackFuncDummy(int progress, ref LoaderCallback callbackData)
        {
        }
        /// <summary>
        /// Download file and save it in target device.
        /// </summary>
        /// <param name="TargetFile">HEX file path.</param>
        /// <param name="ErrorCode">Return code.</param>
        public void Download(string TargetFile, out int ErrorCode)
        {
            if (TargetFile == null || TargetFile.Length <= 0)
            {
                throw new ArgumentException("HEX file didn't specified.");
            }
            LOADER_SETTINGS LoaderSettings = new LOADER_SETTINGS();
            // The DLL takes a 0-based port index; reserved[1] carries the packet delay.
            LoaderSettings.commSettings.port = PortNumber - 1;
            LoaderSettings.commSettings.databits = 8;
            LoaderSettings.commSettings.echo = 0;
            LoaderSettings.commSettings.flow = 0;
            LoaderSettings.commSettings.parity = 0;
            LoaderSettings.commSettings.stopbits = COMM_STOPBITS.PORT_STOPBITS_ONE;
            LoaderSettings.reserved = new int[5];
            LoaderSettings.reserved[1] = InterPacketDelay;
            // A no-op handler is attached if none is set, so the native call always gets a
            // callback.
            if (CallbackLoader == null || CallbackLoader.GetInvocationList().Length == 0)
            {
                CallbackLoader += new CallbackLoaderDelegate(LoaderCallbackFuncDummy);
            }
            ErrorCode = MMARM7ISP_Download(ref LoaderSettings, TargetFile, CallbackLoader);
        }
        /// <summary>
        /// Test target device into run mode and init DTR line according to Run mode request.
        /// </summary>
        /// <param name="ComPort">Pre loadnovania vezme com port.</param>
        public void SetRunMode(System.IO.Ports.SerialPort ComPort)
        {
            // ISP ENABLE is held low while RESET pulses, so the target restarts into its
            // application; each 20 ms wait gives the lines time to settle.
            ComPort.RtsEnable = false;          // ISP ENABLE = LOW;
            Thread.Sleep(20);
            ComPort.DtrEnable = true;           // RESET = HIGH;
            Thread.Sleep(20);
            ComPort.DtrEnable = false;          // RESET = LOW;
            Thread.Sleep(20);
        }

        /// <summary>
        /// Test target device into Program mode and init DTR line according to Program mode request.
        /// </summary>
        /// <param name="ComPort">Pre loadnovania vezme com port.</param>
        public void SetProgramMode(System.IO.Ports.SerialPort ComPort)
        {
            // ISP ENABLE is raised while RESET is high and stays high as RESET falls, so the
            // target leaves reset in ISP mode; it then goes low again. Reordering these steps
            // changes the mode entered.
            ComPort.RtsEnable = false;          // ISP ENABLE = L
            Thread.Sleep(20);
            ComPort.DtrEnable = false;          // RESET = L
            Thread.Sleep(20);
            ComPort.DtrEnable = true;           // RESET = H
            Thread.Sleep(20);
            ComPort.RtsEnable = true;           // ISP ENABLE = H
            Thread.Sleep(20);
            ComPort.DtrEnable = false;          // RESET = L
            Thread.Sleep(20);
            ComPort.RtsEnable = false;          // ISP ENABLE = L
            Thread.Sleep(20);
        }
    }
}
