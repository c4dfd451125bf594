/*
 * Appends timestamped messages to ExceptionLog.log beside the running executable; the debug log
 * method writes nothing.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace HWClientInstall
{
    public class LogTool
    {
        private static string _rootPath;

        public static void WriteDebugLog(string str,int lev=0)
        {
        }

        /// <summary>
        /// 写入异常日志
        /// </summary>
        public static void WriteExceptionLog(string str, int lev = 0)
        {
            try
            {
                // The directory is found once and cached in _rootPath for later calls.
                if (_rootPath == null)
                {
                    _rootPath = System.IO.Directory.GetParent(Process.GetCurrentProcess().MainModule.FileName).FullName;
                }

                if (_rootPath != null && _rootPath != "")
                {
                    DateTime now = DateTime.Now;

                    string logFileName = "ExceptionLog.log";

                    string logPath = System.IO.Path.Combine(_rootPath, logFileName);

                    // The true argument opens in append mode, creating the file if absent.
                    StreamWriter writer = new StreamWriter(logPath, true);
                    writer.WriteLine(string.Format("[{0}] {1}", now.ToString("yyyy-MM-dd HH:mm:ss fff"), str));
                    // The blank line separates entries in the log.
                    writer.WriteLine();
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
