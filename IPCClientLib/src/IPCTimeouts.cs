using System;
using System.Configuration;

namespace IPCClientLib
{
    public class IPCTimeouts
    {
        static readonly  int _defautlTimeout    = 120000; // Two minutes
        static readonly  int _minTimeout        =  60000; // One minute.

        const    int _millsecondsPerMinute = 60 * 1000;
        const    double _bytesPerMegabyte  = 1024 * 1024;

        /// <summary>
        /// Calculates a good timeout value based on the size of the files
        /// being transmitted.
        /// </summary>
        /// <param name="fileSizeBytes">The file size in bytes.</param>
        /// <returns></returns>
        public static int CalculateTimeoutFromFileSize(long fileSizeBytes)
        {
            int timeout = _defautlTimeout; 

            try
            {
                // The size of the file in megabytes.
                double fileSizeMegabytes;
                
                // This is calibrated such that 2.5 is reasonable for a typical setup
                // of a desktop client with a reasonable powered server.

                double factor = 1.0;
                // A missing or unparsable setting falls back to one minute per megabyte.
                if (!double.TryParse(ConfigurationManager.AppSettings["IPCDataSizeTimeoutFactor"], out factor))
                {
                    factor = 1.0;
                }


                // Convert size from bytes to megabytes and then scale.

                fileSizeMegabytes  = (double)fileSizeBytes;
                fileSizeMegabytes /= _bytesPerMegabyte;     // in megabytes

                // Milliseconds = megabytes × factor × 60000, which is factor minutes per megabyte.
                // For example, 5 MB with factor 2.5 gives 750000 ms.
                fileSizeMegabytes *= factor * _millsecondsPerMinute;
                // Capped before the cast, because an out-of-range double does not convert to a
                // usable int.
                if (fileSizeMegabytes > int.MaxValue)
                {
                    fileSizeMegabytes = int.MaxValue;
                }
                // Results under 60000 ms are raised to the one-minute floor, for example under 1
                // MB at factor 1.0.
                timeout = (int)fileSizeMegabytes;

                // Return the minimum or the computed value which ever is the larger.
                timeout = Math.Max(timeout, _minTimeout);
            }
            catch(Exception)
            {
                timeout = _defautlTimeout;
            }

            return timeout;
        }
    }
}
