using System.Runtime.InteropServices;
using System;
using System.IO.Ports;

namespace GalroRa.WinMLib.Loaders
{    
    public class MMARM7Loader : ILoader
    {        
        private int _PortNumber;
        private int _InterPacketDelay;
        /// <summary>
        /// If no handler is set when Download runs, a no-op handler is attached so the DLL always
        /// gets a non-null callback.
        /// </summary>
        public CallbackLoaderDelegate CallbackLoader;

        /// <summary>
        /// Load HEX image into the target MMARM7 device.
        /// </summary>
        /// <param name="pSettings">Set of seetings.</param>
        /// <param name="filename">Path to file.</param>
        /// <param name="callbackData">Callback function for progress.</param>
        /// <returns>0 if success, error code if error.</returns>
        [DllImport("mmarm7.dll", CharSet = CharSet.Ansi)]
        extern private static int MMARM7_Download(ref LOADER_SETTINGS pSettings, string filename, CallbackLoaderDelegate callbackData);

        /// <summary>
        /// Port number to communicate with target device.
        /// </summary>
        public int PortNumber
        {
            get { return _PortNumber; }
            set
            {
                // Port numbers are 1-based; Download passes PortNumber - 1 to the DLL, so COM1
                // becomes 0.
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
                // Accepted range 10 to 50; the constructor goes through this setter, so bad values
                // throw at construction.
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
        public MMARM7Loader(int PortNumber, int InterPacketDelay)
        {
            this.PortNumber = PortNumber;
            this.InterPacketDelay = InterPacketDelay;
        }
        /// <summary>
        /// Callback dummy function.
        /// </summary>
        /// <param name="progress">Progress.</param>
        /// <param name="callbackData">Callback data.</param>
        void LoaderCallbackFuncDummy(int progress, ref LoaderCallback callbackData)
        {
        }
        /// <summary>
        /// Download file and save into target device.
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
            // The DLL takes a 0-based port index.
            LoaderSettings.commSettings.port = PortNumber - 1;
            LoaderSettings.commSettings.databits = 8;
            LoaderSettings.commSettings.echo = 0;
            LoaderSettings.commSettings.flow = 0;
            LoaderSettings.commSettings.parity = 0;
            LoaderSettings.commSettings.stopbits = COMM_STOPBITS.PORT_STOPBITS_ONE;
            // The DLL reads the packet delay from reserved[1]; the array needs five slots to match
            // the native struct.
            LoaderSettings.reserved = new int[5];
            LoaderSettings.reserved[1] = InterPacketDelay;
            // CallbackLoader is passed to native code, so this object must stay alive during the
            // call or the delegate could be collected.
            if (CallbackLoader == null || CallbackLoader.GetInvocationList().Length == 0)
            {
                CallbackLoader += new CallbackLoaderDelegate(LoaderCallbackFuncDummy);
            }
            ErrorCode = MMARM7_Download(ref LoaderSettings, TargetFile, CallbackLoader);
        }
        /// <summary>
        /// Test target device into run mode and init DTR line according to Run mode request.
        /// </summary>
        /// <param name="ComPort">Pre loadnovania vezme com port.</param>
        public void SetRunMode(System.IO.Ports.SerialPort ComPort)
        {
            // For this loader only DTR marks the mode: low is run, high is program.
            ComPort.DtrEnable = false;
        }
        /// <summary>
        /// Test target device into Program mode and init DTR line according to Program mode request.
        /// </summary>
        /// <param name="ComPort">Pre loadnovania vezme com port.</param>
        public void SetProgramMode(System.IO.Ports.SerialPort ComPort)
        {
            ComPort.DtrEnable = true;
        }
    }
}
