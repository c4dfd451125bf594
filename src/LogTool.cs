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
                // Program folder is looked up once and cached for later calls.
                if (_rootPath == null)
                {
                    _rootPath = System.IO.Directory.GetParent(Process.GetCurrentProcess().MainModule.FileName).FullName;
                }

                if (_rootPath != null && _rootPath != "")
                {
                    DateTime now2 = DateTime.Now;

                    string StaticDebugLog = "ExceptionLog.log";

                    string logpath2 = System.IO.Path.Combine(_rootPath, StaticDebugLog);

                    // Appends to ExceptionLog.log, creating it if absent; each entry is a
                    // millisecond-stamped line plus a blank line.
                    StreamWriter sw2 = new StreamWriter(logpath2, true);
                    sw2.WriteLine(string.Format("[{0}] {1}", now2.ToString("yyyy-MM-dd HH:mm:ss fff"), str));
                    sw2.WriteLine();
                    sw2.Flush();
                    sw2.Close();
                }
            }
            catch (Exception)
            {
                // Logging failures are swallowed so callers never see them.
            }
        }
    }
}
