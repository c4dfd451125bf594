/*
 * Decides which mode the installer runs in from its command-line arguments, and gathers the
 * installed and newest versions of each product. GetExeMode turns the argument array into an
 * ExeType plus out values, and Program.Main routes these to install, update, patch update or
 * uninstall. PreparAllInfos calls PreparInstallInfo for each entry in
 * HWInstallTool.ValidProductInfo. That method reads the local versions and then fills a
 * NewVersionInfo, either from the server or, when InstallProgram._bOfflineInstall is set, from a
 * zip embedded in the assembly and copied to the temp folder. Offline mode also makes the
 * connectivity check report success.
 */
using System;
using System.Collections.Generic;
using HWInstallProcess;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace HWClientInstall
{
	/// <summary>
	/// Stateless helpers: every member is static, and the shared flags they read are
	/// InstallProgram._bOfflineInstall and InstallProgram._loginUserId.
	/// </summary>
	class InstallProcess
    {
        /// <summary>
        /// WinINet call that reports whether the machine has a connection; the out value receives
        /// connection flags, which this class ignores.
        /// </summary>
        [DllImport("wininet.dll")]
        public extern static bool InternetGetConnectedState(out int conState,int reder);

        /// <summary>
        /// Outside offline mode this returns whatever WinINet reports, which reflects only the
        /// local connection state and not whether any server answers.
        /// </summary>
        public static bool IsInternetConnected()
        {
            //离线情况,默认网络可连接
            if (InstallProgram._bOfflineInstall)
            {
                return true;
            }
            int i = 0;
            if (InternetGetConnectedState(out i, 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Run mode chosen from the first argument; eOther marks arguments that name a known mode
        /// but are malformed.
        /// </summary>
        public enum ExeType
        {
            eInstall,
            eUpdate,
            eUninstall,
            ePatchUpdate,
            eOther
        };

        /// <summary>
        /// Every out value is reset first, so callers see empty strings and zeros for fields the
        /// chosen mode does not use. No arguments, or a first argument other than update,
        /// patchupdate or uninstall, means a normal install.
        /// </summary>
        public static ExeType GetExeMode(string[] args, out int updateProductId, out string curVersion, out string maxVersionCanUse, out int bSilent,out int uninstallProductId,out string hwServer, out string userid,out string smallVer,out int processId)
        {
            updateProductId = 0;
            curVersion = "";
            maxVersionCanUse = "";
            uninstallProductId = 0;
            bSilent = 0;
            hwServer = "";
            userid = "";
            smallVer = "";
            processId = 0;
            if (args.Length == 0)
            {
                return ExeType.eInstall;
            }
            string firstPara = args[0];
            // update needs exactly seven arguments: keyword, product id, current version, highest
            // usable version, silent flag, server and user id. For example, update 3 8.0 8.2 1 srv
            // u1 gives product 3, current version 8.0, silent 1, server srv and user u1.
            if (firstPara=="update")
            {
                if (args.Length != 7)
                {
                    LogTool.WriteExceptionLog("update error: Length");
                    return ExeType.eOther;
                }

                //获取要更新的产品
                try
                {
                    // int.Parse throws on non-numeric text, and the catch turns that into eOther
                    // rather than an uncaught exception.
                    updateProductId = int.Parse(args[1]);
                } catch(Exception ex)
                {
                    LogTool.WriteExceptionLog("update error: updateProductId" + ex.Message);
                    return ExeType.eOther;
                }
                // Only ids present in ValidProductInfo are accepted, so a numeric but unknown
                // product is rejected too.
                if (!HWInstallTool.ValidProductInfo.ContainsKey(updateProductId))
                {
                    LogTool.WriteExceptionLog("update error: updateProductId");
                    return ExeType.eOther;
                }

                curVersion = args[2];
                if (curVersion == "")
                {
                    LogTool.WriteExceptionLog("update error: curVersion");
                    return ExeType.eOther;
                }
                maxVersionCanUse = args[3];
                if (maxVersionCanUse == "")
                {
                    LogTool.WriteExceptionLog("update error: maxVersionCanUse");
                    return ExeType.eOther;
                }
                // The silent flag only has to parse as an integer; whatever value is given is
                // kept, not limited to 0 or 1.
                if (!int.TryParse(args[4], out bSilent))
                {
                    LogTool.WriteExceptionLog("update error: bSilent");
                    return ExeType.eOther;
                }
                //获取服务器地址
                hwServer = args[5];
                // Unlike the version fields, an empty server or user id is not fatal: it is
                // logged, replaced by a fixed default, and parsing continues.
                if (hwServer == "")
                {
                    LogTool.WriteExceptionLog("update error: hwServer");
                    hwServer = "update-server.example";
                }
                userid = args[6];
                if (userid == "")
                {
                    LogTool.WriteExceptionLog("update error: userid");
                    userid = "youke";
                }
                return ExeType.eUpdate;
            }
            else if(firstPara == "patchupdate")
            {
                // patchupdate needs six arguments: keyword, product id, current version, small
                // version, process id and user id. It takes no server, so hwServer stays empty for
                // this mode.
                if (args.Length != 6)
                {
                    LogTool.WriteExceptionLog("patchupdate error: Length");
                    return ExeType.eOther;
                }

                //获取要更新的产品
                try
                {
                    updateProductId = int.Parse(args[1]);
                }
                catch (Exception ex)
                {
                    LogTool.WriteExceptionLog("patchupdate error: updateProductId" + ex.Message);
                    return ExeType.eOther;
                }
                if (!HWInstallTool.ValidProductInfo.ContainsKey(updateProductId))
                {
                    LogTool.WriteExceptionLog("patchupdate error: updateProductId");
                    return ExeType.eOther;
                }

                curVersion = args[2];
                if (curVersion == "")
                {
                    LogTool.WriteExceptionLog("patchupdate error: curVersion");
                    return ExeType.eOther;
                }
                smallVer = args[3];
                if (smallVer == "")
                {
                    LogTool.WriteExceptionLog("patchupdate error: smallVer");
                    return ExeType.eOther;
                }
                if (!int.TryParse(args[4], out processId))
                {
                    LogTool.WriteExceptionLog("patchupdate error: processId");
                    return ExeType.eOther;
                }
                // A process id of 0 is logged but still accepted and passed on.
                if (processId == 0)
                {
                    LogTool.WriteExceptionLog("patchupdate error: processId");
                }
                userid = args[5];
                if (userid == "")
                {
                    LogTool.WriteExceptionLog("patchupdate error: userid");
                    userid = "youke";
                }
                return ExeType.ePatchUpdate;
            }
            else if (firstPara == "uninstall")
            {
                // uninstall takes exactly one product id, which, unlike the update modes, is not
                // checked against ValidProductInfo here.
                if (args.Length != 2)
                {
                    LogTool.WriteExceptionLog("uninstall error: Length");
                    return ExeType.eOther;
                }
                string paraId = args[1];
                if(string.IsNullOrEmpty(paraId))
                {
                    LogTool.WriteExceptionLog("uninstall error");
                    return ExeType.eOther;
                }
                try
                {
                    uninstallProductId = int.Parse(paraId);
                }
                catch (Exception)
                {
                    LogTool.WriteExceptionLog("uninstall error");
                    return ExeType.eOther;
                }
                return ExeType.eUninstall;
            }
            else
            {
                return ExeType.eInstall;
            }
        }

        /// <summary>
        /// Appends one InstallVersionInfo per product that PreparInstallInfo accepts; when
        /// bContainOtherProduct is false, only iMainProductId is considered. Failing products are
        /// skipped without logging and the method returns true regardless, so an unchanged list is
        /// the only sign that nothing was prepared.
        /// </summary>
        public static bool PreparAllInfos(int iMainProductId,string requestVersion,bool bContainOtherProduct, List<InstallVersionInfo> allInstallInfos)
        {
            foreach (int oneId in HWInstallTool.ValidProductInfo.Keys)
            {
                if (!bContainOtherProduct && oneId != iMainProductId)
                {
                    continue;
                }
                //本地的版本
                List <ClientVersionInfo> localVersions = new List<ClientVersionInfo>();
                //服务端最新的返回
                NewVersionInfo newVersion = new NewVersionInfo();

                if(!PreparInstallInfo(oneId,requestVersion,localVersions,newVersion))
                {
                    continue;
                }

                // Fresh lists and info objects are created on each pass, so results for different
                // products never share state.
                InstallVersionInfo installInfo = new InstallVersionInfo(oneId);
                installInfo._newVersion = newVersion;
                installInfo._localVersions = localVersions;
                allInstallInfos.Add(installInfo);

            }
            return true;
        }

        /// <summary>
        /// Fills oldVersions and newVersion in place. Returns false for a null list or an unknown
        /// product before any lookup; otherwise the result comes from the offline or the online
        /// version source.
        /// </summary>
        public static bool PreparInstallInfo(int iProductId, string requestVersion, List<ClientVersionInfo> oldVersions,NewVersionInfo newVersion,bool bUpdate=false)
        {
            if (oldVersions == null)
            {
                return false;
            }
           
            //判断产品本身是否有效
            if (!HWInstallTool.ValidProductInfo.ContainsKey(iProductId))
            {
                return false;
            }

            //检查插件文件获取本地版本
            HWInstallTool.CheckLocalOldVersion_ByAddinFile(iProductId,oldVersions);

            //获取目前最新版本可用的版本
            if(InstallProgram._bOfflineInstall)
            {
                return ApplyForNewVersionFromLocal(iProductId, newVersion);
            }
            else
            {
                return HWInstallNetService.ApplyForNewVersionFromServer(iProductId, requestVersion, InstallProgram._loginUserId, newVersion);
            }
        }
        /// <summary>
        /// Writes the whole stream to a new temp file named from fileName, a GUID and .zip, so
        /// repeated runs never overwrite each other, and returns its path. A null stream, as a
        /// missing resource gives, yields an empty string.
        /// </summary>
        static string ExtractZipStreamToTemp(Stream stream, string fileName)
		{
			if (stream == null)
			{
				return "";
			}
			byte[] bytes = new byte[stream.Length];
			stream.Read(bytes, 0, bytes.Length);
			// Rewinds the stream after reading so it can be read again from the start.
			stream.Seek(0L, SeekOrigin.Begin);
			string zipFileName = fileName + "_" + Guid.NewGuid().ToString() + ".zip";
			string zipFilePath = Path.Combine(Path.GetTempPath(), zipFileName);
			using (FileStream output = new FileStream(zipFilePath, FileMode.Create))
			using (BinaryWriter binaryWriter = new BinaryWriter(output))
			{
				binaryWriter.Write(bytes);
			}
			return zipFilePath;
		}
        //从内嵌资源获取最新版本
        public static bool ApplyForNewVersionFromLocal(int iProductId, NewVersionInfo newVersion)
        {
            // Offline source: only product ids 2, 3, 5, 8, 9, 13 and 15 have an embedded package,
            // each paired with a fixed version name.
            if(null == newVersion)
            {
                return false;
            }
            string destZipFilePath = "";
			// For any other id no case matches and destZipFilePath stays empty, so the File.Exists
			// check below fails. The version name is set before extraction, so it is already
			// changed even when extraction yields no file and false is returned.
			switch (iProductId)
			{
			case 2:
			{
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HWClientInstall.resource.BuildMaster(AEC).zip");
				newVersion._versionName = "9.2.0";
				destZipFilePath = InstallProcess.ExtractZipStreamToTemp(manifestResourceStream, "BuildMaster(AEC)");
				break;
			}
			case 3:
			{
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HWClientInstall.resource.BuildMaster(MEP).zip");
				newVersion._versionName = "8.2.1";
				destZipFilePath = InstallProcess.ExtractZipStreamToTemp(manifestResourceStream, "BuildMaster(MEP)");
				break;
			}
			case 5:
			{
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HWClientInstall.resource.BuildMaster(CST).zip");
				newVersion._versionName = "4.3.1";
				destZipFilePath = InstallProcess.ExtractZipStreamToTemp(manifestResourceStream, "BuildMaster(CST)");
				break;
			}
			case 8:
			{
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HWClientInstall.resource.BuildMaster(PC).zip");
				newVersion._versionName = "3.2.1";
				destZipFilePath = InstallProcess.ExtractZipStreamToTemp(manifestResourceStream, "BuildMaster(PC)");
				break;
			}
			case 13:
			{
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HWClientInstall.resource.BuildMaster(DEC).zip");
				newVersion._versionName = "1.0.1";
				destZipFilePath = InstallProcess.ExtractZipStreamToTemp(manifestResourceStream, "BuildMaster(DEC)");
				break;
			}
			case 15:
			{
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HWClientInstall.resource.BuildMaster(ST).zip");
				newVersion._versionName = "1.0.0";
				destZipFilePath = InstallProcess.ExtractZipStreamToTemp(manifestResourceStream, "BuildMaster(ST)");
				break;
			}
			case 9:
			{
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HWClientInstall.resource.BuildMaster(CC).zip");
				newVersion._versionName = "3.2.0";
				destZipFilePath = InstallProcess.ExtractZipStreamToTemp(manifestResourceStream, "BuildMaster(CC)");
				break;
			}
			}
            
            // This one check covers both an id without a package and a resource that could not be
            // extracted.
            if (!File.Exists(destZipFilePath))
            {
                return false;
            }

            // Server-only fields are blanked, _fileSize is 0 and _downloadZipLocalPath holds the
            // temp zip; the host version range is set to 2015 through 2022 for every offline
            // product.
            newVersion._productName = HWInstallTool.ValidProductInfo[iProductId].Item1;
            newVersion._applyTitle = "";
            newVersion._applyContent = "";
            newVersion._applyFileKey = "";
            newVersion._applyFileHash = "";
            newVersion._applyVersionUrl = "";
            newVersion._fileSize = 0;
            newVersion._downloadZipLocalPath = destZipFilePath;
            newVersion._installDestPath = "";
            newVersion._minRevitVersion = 2015;
            newVersion._maxRevitVersion = 2022;

            return true;
        }

        /// <summary>
        /// Copies the running exe to uninstall.exe under
        /// CommonApplicationData\GaltaRiaProgram\install, overwriting any earlier copy. Errors are
        /// only logged, so a failed copy doesn't undo the install.
        /// </summary>
        public static  void CopySelfToAppDirectory()
        {
            try
            {
                //保存卸载程序到公共程序数据目录
                string publicDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                string bim360Dir = publicDir + @"\GaltaRiaProgram\install";
                if(!Directory.Exists(bim360Dir))
                {
                    // A missing folder is created through
                    // HWInstallTool.CreateDirectoryWithFullControl, so that helper sets the
                    // folder's permissions.
                    HWInstallTool.CreateDirectoryWithFullControl(bim360Dir);
                }
                string uinstallPath = Path.Combine(bim360Dir, @"uninstall.exe");

                // MainModule gives the path of whichever executable is running, so the copy that
                // performed the install becomes the uninstaller.
                string selfExePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

                File.Copy(selfExePath, uinstallPath, true);
            }
            catch (Exception ex)
            {
                LogTool.WriteExceptionLog(ex.Message);
            }
        }

    }
}
