using System;
using System.IO;

namespace FirmwareUpdate
{
    /// <summary>
    /// Appends each message, with its time, to FirmwareUpdate.log beside the program.
    /// </summary>
    public static class LogManager
    {
        private static readonly object locker = new object();
        private static readonly string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FirmwareUpdate.log");

        /// <summary>
        /// Called from the UI thread and from worker threads; a message that cannot be written is
        /// dropped, so logging never stops an update.
        /// </summary>
        public static void LogOut(string msg)
        {
            lock (locker)
            {
                try
                {
                    File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
