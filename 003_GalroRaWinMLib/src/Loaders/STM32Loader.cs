using System.Runtime.InteropServices;
using System;
using System.IO.Ports;
using System.Threading;

namespace GalroRa.WinMLib.Loaders
{
    public class STM32Loader : GalroRa.WinMLib.Loaders.ILoader
    {         
        /// <summary>
        /// Neither constant is used.
        /// </summary>
        private const int MODE_PGM = 0;
        private const int MODE_RUN = 1;        

        private int _PortNumber;
        public CallbackLoaderDelegate CallbackLoader;              

        /// <summary>
        /// Load HEX image into the target STM32 device.
        /// </summary>
        /// <param name="pSettings">Set of seetings.</param>
        /// <param name="filename">Path to file.</param>
        /// <param name="callbackData">Callback function for progress.</param>
        /// <returns>0 if success, error code if error.</returns>
        [DllImport("stm32.dll", CharSet = CharSet.Ansi)]
        extern private static int STM32_Download(ref LOADER_SETTINGS pSettings, string filename, CallbackLoaderDelegate callbackData);

        /// <summary>
        /// Target device verifies memory after flashing.
        /// </summary>
        private bool VerifyFlash{ get; set; }
        /// <summary>
        /// Delete all memory content flag.
        /// </summary>
        private bool MassErase { get; set; }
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
        /// Konstructor.
        /// </summary>
        /// <param name="PortNumber">Port number.</param>
        /// <param name="VerifyFlash">Verify memory after flashing.</param>
        /// <param name="MassErase">Delete all memory content.</param>
        public STM32Loader(int PortNumber, bool VerifyFlash, bool MassErase)
        {
            this.PortNumber = PortNumber;
            this.VerifyFlash = VerifyFlash;
            this.MassErase = MassErase;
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
            LoaderSettings.commSettings.port = PortNumber - 1;
            LoaderSettings.commSettings.databits = 8;
            LoaderSettings.commSettings.echo = 0;
            LoaderSettings.commSettings.flow = 0;
            // Parity 2 is sent for even parity, which this DLL expects at a fixed 115200 baud.
            LoaderSettings.commSettings.parity = 2;                     // Parity EVEN!!
            LoaderSettings.commSettings.stopbits = COMM_STOPBITS.PORT_STOPBITS_ONE;
            LoaderSettings.commSettings.baud = 115200;
            // Flag bits in reserved[2]: bit 0 verify, bit 1 mass erase; e.g. both set gives 3.
            int flags = VerifyFlash ? 1 : 0;
            flags |= MassErase ? 0x2 : 0;
            LoaderSettings.reserved = new int[5];
            LoaderSettings.reserved[2] = flags;

            // A no-op handler is attached if none is set, so the native call always gets a
            // callback.
            if (CallbackLoader == null || CallbackLoader.GetInvocationList().Length == 0)
            {
                CallbackLoader += new CallbackLoaderDelegate(LoaderCallbackFuncDummy);
            }
            ErrorCode = STM32_Download(ref LoaderSettings, TargetFile, CallbackLoader);
        }
        /// <summary>
        /// Set DTR output to Run mode ( DTR = L).
        /// </summary>
        /// <param name="ComPort">Opened COM port to which the target device is connected.</param>
        public void SetRunMode(System.IO.Ports.SerialPort ComPort)
        {            
            // RTS = H
            // DTR = H -> L
            ComPort.RtsEnable = false;
            // Pulses DTR high for 10 ms with RTS cleared; the same pulse with RTS set selects
            // program mode.
            ComPort.DtrEnable = true;
            Thread.Sleep(10);
            ComPort.DtrEnable = false;
        }
        /// <summary>
        /// Set DTR output to Program mode ( DTR = H).
        /// </summary>
        /// <param name="ComPort">Opened COM port to which the target device is connected.</param>
        public void SetProgramMode(System.IO.Ports.SerialPort ComPort)
        {            
            // RTS = L
            // DTR = H
            ComPort.RtsEnable = true;
            // Same 10 ms DTR pulse as run mode; only RTS set here selects program mode.
            ComPort.DtrEnable = true;
            Thread.Sleep(10);
            ComPort.DtrEnable = false;           
        }
    }
}
