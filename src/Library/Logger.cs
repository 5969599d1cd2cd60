/*
 * Appends one line per call, with the time, the level and the message, to {BaseFolder}/{name}.log.
 * Each call opens and closes the file, so a line is on disk once DoLogging returns.
 */
using System;
using System.IO;

namespace Framework.Library
{
    /// <summary>
    /// Appends lines to {BaseFolder}/{name}.log
    /// </summary>
    public class Logger
    {
        public enum DebugLevel { INFO, ERROR, FATAL }

        private string logFile = "";

        public Logger(string name)
        {
            logFile = Path.Combine(Helper.BaseFolder, name + ".log");
        }

        public void DoLogging(DebugLevel level, string message)
        {
            File.AppendAllText(logFile, String.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
        }
    }
}
