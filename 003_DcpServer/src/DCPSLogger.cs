/*
 * Provides process-wide trace logging that the TraceEnabled application setting switches on or
 * off. WriteLine and IsTranceEnabled both call Init first. Init reads the setting once under a
 * lock. When tracing is on, Init points the default trace listener at a trace.log file under the
 * common application data folder, with timestamps and no assert dialogs.
 */
namespace DcpServer
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Configuration;

    public class DCPSLogger
    {
        /// <summary>
        /// Set to true before the setting is read, so Init runs its body once per process even when
        /// parsing fails.
        /// </summary>
        private static bool isInit = false;
        /// <summary>
        /// Stays false when the TraceEnabled setting is missing or is not a valid Boolean, because
        /// Init swallows the parse exception.
        /// </summary>
        private static bool isTraceOn;
        private static readonly object initLock = new object();

        /// <summary>
        /// Write a log message to a williting logger
        /// </summary>
        /// <param name="line"></param>
        public static void WriteLine(string line)
        {
            // Any exception from Init or from the trace listeners is swallowed, so a logging call
            // never throws to its caller.
            try
            {
                Init();
                if (isTraceOn)
                {
                    Trace.WriteLine(line);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Get a value that indicates whether this trace is enabled or not.
        /// </summary>
        public static bool IsTranceEnabled
        {
            get
            {
                Init();
                return isTraceOn;
            }
        }

        /// <summary>
        /// Initialize settings for DcpsLogger
        /// </summary>
        private static void Init()
        {
            // The lock stops concurrent first calls from reading the setting and configuring the
            // listener twice.
            lock (initLock)
            if (!isInit)
            {
                isInit = true;
                try
                {
                    isTraceOn = Boolean.Parse(ConfigurationManager.AppSettings["TraceEnabled"]);
                }
                catch
                {
                }

                if (isTraceOn)
                {
                    // Reconfigures the built-in listener instead of adding a new one, so every
                    // Trace call in the process also lands in the file.
                    DefaultTraceListener debugOnlyTraceListener = (DefaultTraceListener)Trace.Listeners["Default"];
                    string logFileDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Mivolix\DCPS"); ;
                    debugOnlyTraceListener.TraceOutputOptions = TraceOptions.Timestamp;
                    debugOnlyTraceListener.AssertUiEnabled = false;

                    debugOnlyTraceListener.LogFileName = Path.Combine(logFileDir, "trace.log");
                }


            }

        }
    }
}
