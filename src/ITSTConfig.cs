/*
 * Declares COM-visible logging setup. It sets a log path with an int level and an optional long
 * maximum size, sets a temporary log by name, and resets with an optional copy path.
 */
using System;
using System.Runtime.InteropServices;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("b3f28b40-56dc-11dc-93de-00037af116c5")]
    public interface ITSTConfig
    {
        void SetLogConfiguration(String logPath, int logLevel);
        void SetLogConfiguration(String logPath, int logLevel, long maxFileSize);
        void SetTempLogConfiguration(String logName, int logLevel);
        void ResetLogConfiguration();
        void ResetLogConfiguration(String logPathCopy);

        /// <summary>
        /// The numbered Set and Reset methods mirror their overloads, while SetTempLogConfiguration
        /// and GetMessages have no numbered form.
        /// </summary>
        void SetLogConfiguration1(String logPath, int logLevel);
        void SetLogConfiguration2(String logPath, int logLevel, long maxFileSize);
        void ResetLogConfiguration1();
        void ResetLogConfiguration2(String logPathCopy);


        String GetMessages();
    }
}
