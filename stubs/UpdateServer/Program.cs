// Stand-in for the maker's update server: the console start.
using System;
using System.Threading;

namespace UpdateServer
{
    static class Program
    {
        /// <summary>
        /// UpdateServer.exe &lt;packages folder&gt; &lt;port&gt;; runs until the process is ended.
        /// </summary>
        static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[1], out port))
            {
                Console.WriteLine("用法：UpdateServer.exe <安装包目录> <端口>");
                return 1;
            }
            using (new PackageServer(args[0], port))
            {
                Console.WriteLine("升级服务已启动：http://127.0.0.1:" + port + "/ （" + args[0] + "）");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
