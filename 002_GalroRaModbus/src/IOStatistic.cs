using System;

namespace GalroRa.Modbus
{
    /// <summary>
    /// Class representing IO statistic information fro computing
    /// of the IO rate and bandwidth estimation of connection
    /// </summary>
    public class IOStatistic
    {
        /// <summary>
        /// Device Id for which IO stetaitc data was provided
        /// </summary>
        public Int64 DeviceId { get; set; }

        /// <summary>
        /// Total bytes been received
        /// </summary>
        public Int32 RxBytes { get; set; }

        /// <summary>
        /// Total bytes been transmitted
        /// </summary>
        public Int32 TxBytes { get; set; }

        /// <summary>
        /// Initialize (reset) class members
        /// </summary>
        public IOStatistic()
        {
            // All counters start at zero, so a fresh instance means no traffic has been recorded
            // yet.
            this.DeviceId = 0;
            this.RxBytes = 0;
            this.TxBytes = 0;
        }
    }
}
