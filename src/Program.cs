/*
 * Entry point of the installer. It refuses to run on a 32-bit OS, turns the command-line arguments
 * into a run mode with InstallProcess.GetExeMode and hands off to the matching InstallProgram
 * routine. A static constructor hooks assembly resolution, so helper libraries load from resources
 * embedded in this executable, each at most once, and sends unhandled exceptions to the log.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Forms;
using HWInstallProcess;
using System.IO;
using System.Reflection;
using System.Windows;

namespace HWClientInstall
{
	class Program
	{
		/// <summary>
		/// A static constructor runs before Main, so the resolve handler is in place before Main
		/// first touches types from the embedded libraries.
		/// </summary>
		static Program()
		{
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;


		}

		/// <summary>
		/// Only the message is logged; the handler does not stop the process from terminating.
		/// </summary>
		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex = e.ExceptionObject as Exception;
            if (null != ex)
            {
                LogTool.WriteExceptionLog(ex.Message);
            }
        }

		/// <summary>
		/// Names are matched by substring, so any version or culture of a listed library resolves
		/// to its one embedded copy. Unlisted names return null, and the runtime's normal load
		/// failure follows.
		/// </summary>
		static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			//没有使用[合并ILMerge]的情况下，所要加载的dll存放于resource目录下
			if (args.Name.Contains("HWHTTPClient4CM"))
			{
				return LoadAssemblyFromResource("HWHTTPClient4CM.dll");
			}
			
			if (args.Name.Contains("HWCommonTool4CM"))
			{
				return LoadAssemblyFromResource("HWCommonTool4CM.dll");
			}
			if (args.Name.Contains("HWInstallProcess4CM"))
			{
				return LoadAssemblyFromResource("HWInstallProcess4CM.dll");
			}
			if (args.Name.Contains("RestSharp"))
			{
				return LoadAssemblyFromResource("RestSharp.dll");
			}
			if (args.Name.Contains("HWNewtonsoft.Json"))
			{
				return LoadAssemblyFromResource("HWNewtonsoft.Json.dll");
			}
			if (args.Name.Contains("Qiniu.4.0"))
			{
				return LoadAssemblyFromResource("Qiniu.4.0.dll");
			}
			if (args.Name.Contains("BouncyCastle.Crypto"))
			{
				return LoadAssemblyFromResource("BouncyCastle.Crypto.dll");
			}
			if (args.Name.Contains("log4net4CM"))
			{
				return LoadAssemblyFromResource("log4net4CM.dll");
			}
			
			return null;
		}

		/// <summary>
		/// 已加载的内嵌库，同一个库只加载一份
		/// </summary>
		private static readonly ConcurrentDictionary<string, Assembly> _loadedAssemblies = new ConcurrentDictionary<string, Assembly>();

		/// <summary>
		/// The resource name is "HWClientInstall.resource." plus the file name. The dll is loaded
		/// from bytes once, so the assembly has no file location on disk and later requests get
		/// the same copy.
		/// </summary>
		private static Assembly LoadAssemblyFromResource(string dllName)
		{
			// The cache check avoids reading and loading the bytes again. GetOrAdd keeps the first
			// assembly stored if two threads load the same name at once, so both receive that
			// instance.
			Assembly loaded;
			if (_loadedAssemblies.TryGetValue(dllName, out loaded))
			{
				return loaded;
			}
			string resourceName = "HWClientInstall.resource." + dllName;
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
			{
				byte[] bytes = new byte[stream.Length];
				stream.Read(bytes, 0, (int)stream.Length);
				return _loadedAssemblies.GetOrAdd(dllName, Assembly.Load(bytes));
			}
		}

		[STAThread]
        [System.Diagnostics.DebuggerNonUserCode]
		public static void Main(string[] args)
		{
			// The proxy is cleared and the 64-bit check runs before the arguments are parsed; any
			// exception reaching this level is only logged, and the process then exits.
			try
			{
				//排除 代理 导致网络请求失败 问题
				System.Net.WebRequest.DefaultWebProxy = null;

                //检查操作系统是否64位
                if (!Environment.Is64BitOperatingSystem)
                {
                    System.Windows.MessageBox.Show("本安装包只支持64位操作系统!", "提示");
                    return;
                }
                int upProductId;
                string curVer;
                string maxVer;
                int bSilent;
                int unProductId;
                string hwServer;
                string userid;
                string smallVer;
                int processId;
                InstallProcess.ExeType etype = InstallProcess.GetExeMode(args, out upProductId, out curVer, out maxVer,out bSilent,out unProductId,out hwServer,out userid, out smallVer, out processId);
                if (etype == InstallProcess.ExeType.eUpdate)
                {
                    InstallProgram.RunUpdate(hwServer, upProductId, curVer, maxVer, bSilent, userid);
                }
                else if (etype == InstallProcess.ExeType.ePatchUpdate)
                {
                    InstallProgram.RunPatchUpdate(hwServer, upProductId, curVer, smallVer, processId, userid);
                }
                else if (etype == InstallProcess.ExeType.eInstall)
                {
                    // hwServer is passed here although GetExeMode leaves it empty in install mode.
                    // Once the install returns, the running exe is copied as the uninstaller.
                    InstallProgram.RunInstall(hwServer);
                    InstallProcess.CopySelfToAppDirectory();
                }
                else if(etype == InstallProcess.ExeType.eUninstall)
                {
                    InstallProgram.RunUnInstall(unProductId);
                }
                else
                {
                    // eOther, meaning malformed arguments for a known mode, only shows this
                    // message and exits.
                    System.Windows.MessageBox.Show("启动参数出错！");
                }
                return;
            }
			catch (Exception ex)
            {
                LogTool.WriteExceptionLog(ex.Message);
            }
		}
    }
    

}
