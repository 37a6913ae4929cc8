/*
 * Holds the log path, level and maximum file size in static fields, so every instance shares the
 * same settings. The setters write all three under one lock, and the numbered methods only forward
 * to the plain overloads. ResetLogConfiguration can first copy the current log file elsewhere, and
 * _GetMessages drains the message list kept in BaseImp.
 */
using System;
using System.IO;
using System.Text;

namespace com.renterix.security
{
    /// <summary>
    /// Log settings, held process-wide: every BaseImp writes to the log set here.
    /// </summary>
    public class TSTConfigImp
    {
        /// <summary>
        /// Taken when writing the three settings and when copying the log file, so the settings
        /// change as one set.
        /// </summary>
        internal static readonly object bloqueo = new object();
        internal static string logPath;
        internal static int logLevel;
        internal static long maxFileSize;

        public void SetLogConfiguration(string logPath, int logLevel)
        {
            // A maximum size of 0 is passed when the caller gives none.
            SetLogConfiguration(logPath, logLevel, 0);
        }

        public void SetLogConfiguration(string logPath, int logLevel, long maxFileSize)
        {
            lock (bloqueo)
            {
                TSTConfigImp.logPath = logPath;
                TSTConfigImp.logLevel = logLevel;
                TSTConfigImp.maxFileSize = maxFileSize;
            }
        }

        public void SetTempLogConfiguration(string logName, int logLevel)
        {
            SetLogConfiguration(Path.Combine(Path.GetTempPath(), logName), logLevel);
        }

        public void ResetLogConfiguration()
        {
            // A null path with level 0 clears the log configuration.
            SetLogConfiguration(null, 0);
        }

        public void ResetLogConfiguration(string logPathCopy)
        {
            lock (bloqueo)
            {
                // Nothing is copied when no path is set or the file does not exist. An existing
                // file at logPathCopy is overwritten.
                if (logPath != null && File.Exists(logPath))
                {
                    File.Copy(logPath, logPathCopy, true);
                }
            }
            ResetLogConfiguration();
        }

        public void SetLogConfiguration1(string logPath, int logLevel)
        {
            SetLogConfiguration(logPath, logLevel);
        }

        public void SetLogConfiguration2(string logPath, int logLevel, long maxFileSize)
        {
            SetLogConfiguration(logPath, logLevel, maxFileSize);
        }

        public void ResetLogConfiguration1()
        {
            ResetLogConfiguration();
        }

        public void ResetLogConfiguration2(string logPathCopy)
        {
            ResetLogConfiguration(logPathCopy);
        }

        /// <summary>
        /// The messages recorded since the last call, one a line.
        /// </summary>
        public string _GetMessages()
        {
            lock (BaseImp.mensajes)
            {
                StringBuilder texto = new StringBuilder();
                foreach (string mensaje in BaseImp.mensajes)
                {
                    texto.AppendLine(mensaje);
                }
                // The list is cleared inside the same lock it was read under, so a message added
                // by code that also locks the list is returned by one call only. With no messages
                // the result is an empty string.
                BaseImp.mensajes.Clear();
                return texto.ToString();
            }
        }
    }
}
