using System;
using System.IO;

namespace Io.Prilavo.Windows.Agent.Background.Service.Util
{
    /// <summary>
    /// Appends time-stamped lines to the service's log file. Timer, watcher and WCF threads all
    /// write here, so writes are serialized.
    /// </summary>
    internal class LogUtil
    {
        private static readonly object logLock = new object();

        public static void WriteLog(string message)
        {
            lock (logLock)
            {
                Directory.CreateDirectory(ServiceConstants.EVENT_DIRECTORY);
                File.AppendAllText(ServiceConstants.EVENT_DIRECTORY + ServiceConstants.EVENT_LOG_FILE_NAME,
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " : " + message + Environment.NewLine);
            }
        }
    }
}
