using System.IO.Ports;

namespace GalroRa.WinMLib.Loaders
{
    public interface ILoader
    {
        /// <summary>
        /// Download reports its result through ErrorCode, not a return value.
        /// </summary>
        void Download(string TargetFile, out int ErrorCode);

        void SetRunMode(SerialPort ComPort);
        void SetProgramMode(SerialPort ComPort);
    }
}
