using System.IO.Ports;
namespace GalroRa.WinMLib.Loaders
{    
    /// <summary>
    /// Common Loader interface.
    /// </summary>
    public interface ILoader
    {
        /// <summary>
        /// Downloads HEX file into target device througth Com port.
        /// Download reports its result through ErrorCode, not a return value.
        /// </summary>
        /// <param name="TargetFile">Path to HEX file.</param>
        /// <param name="ErrorCode">Output return code.</param>
        void Download(string TargetFile, out int ErrorCode);

        /// <summary>
        /// Sets hardware 'before' start. (RUN mode.)
        /// </summary>
        /// <param name="ComPort">Pre loadnovania vezme com port.</param>
        void SetRunMode(System.IO.Ports.SerialPort ComPort);

        /// <summary>
        /// Sets hardware for loding. (Program mode.)
        /// </summary>
        /// <param name="ComPort">Pre loadnovania vezme com port.</param>
        void SetProgramMode(System.IO.Ports.SerialPort ComPort);
    }
}
