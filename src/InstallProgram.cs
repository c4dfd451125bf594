/*
 * Runs the installer's flows: full install, online upgrade, in-place patching and uninstall.
 * Install, upgrade and uninstall are chains of modal windows, and any result other than success
 * ends the flow early. The public static fields are state shared with those windows, such as the
 * install folder, the product list and the main product id, which the windows read and fill
 * between steps. Install and upgrade end by reporting each entry in _allInstallInfos to the server
 * with a hardware code. Patching unpacks numbered zip files from a patchUpdate folder over the
 * running program's folder. Exceptions in the install, upgrade and uninstall flows are written to
 * the log and end the flow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using HWCommonTool.CommonUtil;
using HWCommonTool.IniTool;
using HWCommonTool.PathTool;
using HWInstallProcess;
using HWInstallProcess.api.rest;
using MessageBox = System.Windows.MessageBox;

namespace HWClientInstall
{
    /// <summary>
    /// Every member is static, so the fields act as process-wide state. In this document
    /// _allInstallInfos is filled by SelectPathWindow and by RunUpdate. _destPathDic is changed by
    /// RunInstall, RunUpdate and the folder picker. _mainInstallProductId marks the product that
    /// unticking can never remove and that the server answer must contain.
    /// </summary>
    public class InstallProgram
    {

        /// <summary>
        /// 主要安装产品ID
        /// </summary>
        public static int _mainInstallProductId = 13;
        /// <summary>
        /// 登录用户id
        /// </summary>
        public static string _loginUserId = "";
        /// <summary>
        /// 请求安装的版本
        /// </summary>
        public static string _requestVersion = "";
        /// <summary>
        /// 是否带上其它产品一起安装
        /// </summary>
        public static bool _bContainOtherProduct = true;
        /// <summary>
        /// 是否离线安装
        /// </summary>
        public static bool _bOfflineInstall = false;
        /// <summary>
        /// 所有安装的产品
        /// </summary>
        public static List<InstallVersionInfo> _allInstallInfos { get; set; } = new List<InstallVersionInfo>();
        /// <summary>
        /// 是否自定义安装
        /// </summary>
        public static bool _bUserDefineInstall = true;
        /// <summary>
        /// 安装目录
        /// </summary>
        public static string _destPathDic { get; set; } = @"C:\星川软件";


        /// <summary>
        /// 执行主安装流程
        /// </summary>
        /// <param name="hwServer"></param>
        public static void RunInstall(string hwServer)
        {
            try
            {
                // Sets the server domain before any window or proxy below contacts the server.
                XTPackageDownloadServerFactory.ConfigDomainName(hwServer);
                var commonIniDir = HWPathUtility.GetCommonConfigDir();
                // The saved folder is kept in its own ini file under the common config folder.
                // When that file exists and its InstallDir/Path value is not empty, the value
                // replaces the default folder, so a reinstall offers the last used location.
                var installIniPath = Path.Combine(commonIniDir, "InstallDir.ini");//此配置文件是新增的 不会覆盖老SERVER配置文件
                if (File.Exists(installIniPath))
                {
                    var iniDir = IniTool.GetPrivateProfileString("InstallDir", "Path", installIniPath);
                    if (!string.IsNullOrEmpty(iniDir))
                    {
                        _destPathDic = iniDir;
                    }
                }

                //第一版面：选择路径
                var firstWindow = new FirstWindow();
                bool? bResult = firstWindow.ShowDialog();
                // ShowDialog gives null or false when the window closes without a true
                // DialogResult. Both end the install before anything is downloaded or saved.
                if (bResult != true)
                {
                    return;
                }

                //删除不勾选的产品
                foreach (var iCheckFalseId in firstWindow._checkFalseProductIds)
                {
                    // The second test keeps the main product even if its id was unticked. Example:
                    // unticked ids {5, 13} with main id 13 remove only the entries whose id is 5.
                    _allInstallInfos.RemoveAll(p => p._iProductId == iCheckFalseId && !p._iProductId.Equals(_mainInstallProductId));
                }


                //第二版面：开始下载和安装
                var installWindow = new DownloadWindow();
                bResult = installWindow.ShowDialog();
                if (bResult != true)
                {
                    return;
                }


                //第三版面，安装完成
                var successWindow = new InstallSuccessWindow();
                // The success window's result is not checked; closing it in any way goes on to
                // saving the path and reporting.
                successWindow.ShowDialog();

                //记录安装路径
                if (!Directory.Exists(commonIniDir))
                {
                    // The folder is written back only after a completed install, so a cancelled
                    // run leaves the ini file as it was.
                    HWInstallTool.CreateDirectoryWithFullControl(commonIniDir);
                }
                IniTool.WritePrivateProfileString("InstallDir", "Path", _destPathDic, installIniPath);

                //安装窗口关闭之后就向服务器报告安装信息
                HWHardwareCodeUtil.DisableFips();
                var proxy = new SoftPublishVersionRestProxy();
                var hwcode = HWHardwareCodeUtil.getHardwareCode();
                // Sends one report per product left in the list, with its new version name. An
                // exception from any report ends the loop through the catch, so later products go
                // unreported.
                foreach (var softInfo in _allInstallInfos)
                {
                    proxy.reportInstallClient(softInfo._iProductId, softInfo._newVersion._versionName, hwcode);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the user sees no dialog.
                LogTool.WriteExceptionLog(ex.Message);
            }

        }

        /// <summary>
        /// 执行升级流程
        /// </summary>
        /// <param name="curVersion"></param>
        /// <param name="bSilent">1：静默，0：正常弹窗</param>
        public static void RunUpdate(string hwServer, int updateProductId, string curVersion, string maxVersionCanUse, int bSilent,
            string userid)
        {
            try
            {
                _loginUserId = userid;
                XTPackageDownloadServerFactory.ConfigDomainName(hwServer);
                //一、检查在线升级信息
                var checkUpdateWindow = new CheckNewVersionWindow(updateProductId, curVersion);
                // A bSilent of 1 checks without a window; any other value shows the check dialog.
                // Either way, _bHasNewVersion decides whether the upgrade goes on.
                if (bSilent == 1) //silent
                {
                    checkUpdateWindow.CheckNewVersion_Silent();
                }
                else
                {
                    checkUpdateWindow.ShowDialog();
                }
                if (!checkUpdateWindow._bHasNewVersion)
                {
                    return;
                }

                //二、筛选当前用的高版本
                List<ClientVersionInfo> realOldVersions = new List<ClientVersionInfo>();
                // Keeps only the first old version whose version string equals curVersion and
                // whose root folder still exists. The break stops there, so realOldVersions holds
                // zero or one entry.
                foreach (var oldVersion in checkUpdateWindow._allOldVersions)
                {
                    if (oldVersion._version == curVersion && Directory.Exists(oldVersion._rootPath))
                    {
                        realOldVersions.Add(oldVersion);
                        break;
                    }
                }
                checkUpdateWindow._allOldVersions.Clear();
                // A missing folder on disk is treated as an upgrade already done. The user is told
                // to restart Revit, and nothing is downloaded.
                if (realOldVersions.Count < 1) //没有找到旧版
                {
                    MessageBox.Show("升级已经完成，请重启Revit！");
                    return;
                }
                var oldVersionRootDir = realOldVersions[0]._rootPath;
                // The install folder is the parent of the old version's root; for example, root
                // C:\Apps\Prod\3.1 gives C:\Apps\Prod. A drive root has no parent, so GetParent
                // returns null, and the exception that follows is logged.
                _destPathDic = Directory.GetParent(oldVersionRootDir).FullName;
                if (!Directory.Exists(_destPathDic))
                {
                    MessageBox.Show("在线升级出错！安装地址异常！");
                    return;
                }

                //组装升级信息
                var updateProductInfo = new InstallVersionInfo(updateProductId);
                updateProductInfo._newVersion = checkUpdateWindow._newVersion;
                updateProductInfo._localVersions = realOldVersions;
                _allInstallInfos.Add(updateProductInfo);

                //开始判断所有的关联依赖产品：framworkId
                int frameworkId = (int)HWInstallConst.ProductEnum.framwork;
                List<ClientVersionInfo> oldFrameworks = new List<ClientVersionInfo>();
                NewVersionInfo newFrameworkVersion = new NewVersionInfo();
                // PreparInstallInfo fills oldFrameworks and newFrameworkVersion. When it returns
                // false, the framework is left out of the upgrade.
                if (InstallProcess.PreparInstallInfo(frameworkId, "", oldFrameworks, newFrameworkVersion))
                {
                    bool bFrameworkInstalled = false;
                    // Installed means exactly one local framework has the new version name and its
                    // entry dll exists. Otherwise the framework is added to the list.
                    if (oldFrameworks.Count == 1 && oldFrameworks[0]._version.Equals(newFrameworkVersion._versionName))
                    {
                        var frameworkDllPath = oldFrameworks[0]._entryDllPath;//检查依赖的客户端dll文件是否已经存在了
                        if (File.Exists(frameworkDllPath))
                        {
                            bFrameworkInstalled = true;
                        }
                    }

                    if (!bFrameworkInstalled)
                    {
                        //组装升级信息
                        var frameworkInstallInfo = new InstallVersionInfo(frameworkId);
                        frameworkInstallInfo._newVersion = newFrameworkVersion;
                        frameworkInstallInfo._localVersions = oldFrameworks;
                        _allInstallInfos.Add(frameworkInstallInfo);
                    }
                }


                //三、开始下载升级包
                var updateWindow = new UpdateWindow
                {
                    _maxVersionCanUse = maxVersionCanUse
                };
                updateWindow.ShowDialog();
                // Only an explicit false stops the flow here; a null DialogResult lets it go on.
                if (updateWindow.DialogResult == false)
                {
                    return;
                }
                // Download addresses are requested for every entry, including the framework if it
                // was added, before the download window runs. A false result stops the upgrade
                // with a message.
                var bFind = HWInstallNetService.ApplyDownloadUrl(_allInstallInfos);
                if (!bFind)
                {
                    MessageBox.Show("向服务器请求下载地址出错");
                    return;
                }
                var downLoadWindow = new UpdateDownloadWindow();
                downLoadWindow.ShowDialog();
                if (downLoadWindow.DialogResult == false)
                {
                    return;
                }


                //第三版面，安装完成,提示用户升级成功
                var successWindow = new UpdateSuccess(updateProductId);
                successWindow.ShowDialog();

                //安装窗口关闭之后就向服务器报告安装信息
                HWHardwareCodeUtil.DisableFips();
                var proxy = new SoftPublishVersionRestProxy();
                var hwcode = HWHardwareCodeUtil.getHardwareCode();
                foreach (var softInfo in _allInstallInfos)
                {
                    // Unlike the install report, each update report also carries the user id.
                    proxy.reportUpdateClient(softInfo._iProductId, userid, softInfo._newVersion._versionName, hwcode);
                }
            }
            catch (Exception ex)
            {
                LogTool.WriteExceptionLog(ex.Message);
            }

        }

        /// <summary>
        /// 小版本更新
        /// </summary>
        /// <param name="updateProductId"></param>
        /// <param name="curVersion"></param>
        /// <param name="smallVersion"></param>
        /// <param name="processId"></param>
        /// <param name="userid"></param>
        public static void RunPatchUpdate(string hwServer, int updateProductId, string curVersion, string smallVersion, int processId, string userid)
        {
            // Revit counts as running only while a process named Revit still has the given
            // processId. A Revit instance with another id is ignored.
            Func<bool> IsRevitRunning = () =>
            {
                var filter = Process.GetProcessesByName("Revit")
                    .Where(x => x.Id.Equals(processId)).ToList();
                if (filter.Count > 0) return true;
                return false;
            };
            // When that process is already gone, the patch is applied at once. The wait loop and
            // the second ApplyPatch call below still run afterwards.
            if (!IsRevitRunning())
            {
                //没有运行Revit的时候直接更新
                ApplyPatch(smallVersion);
            }
            // Waits in 5-second steps for the process to exit. If the process is already gone or
            // exits, the wait is one sleep; if it keeps running, the wait is four sleeps (20
            // seconds). The patch is applied after that either way.
            int iCount = 0;
            while (true)
            {
                Thread.Sleep(5000);
                if (iCount == 3) break;
                iCount++;
                if (!IsRevitRunning())
                {
                    break;
                }
            }
            iCount = 0;
            while (true)
            {
                try
                {
                    ApplyPatch(smallVersion);
                }
                catch (Exception)
                {
                    Thread.Sleep(5000);
                    if (iCount == 3) break;
                    iCount++;
                    continue;
                }

                break;
            }
        }


        /// <summary>
        /// 应用补丁
        /// </summary>
        /// <param name="smallVersion"></param>
        private static void ApplyPatch(string smallVersion)
        {
            try
            {
                //应用小版本补丁包
                //1.安装程序地址
                string installPath = Directory.GetParent(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName)
                    .FullName;
                var patchRootPath = Path.Combine(installPath, "patchUpdate");
                if (!Directory.Exists(patchRootPath))
                {
                    return;
                }

                //压缩的补丁包集合
                var desContent = Directory.GetFiles(patchRootPath, "*.zip");
                // Names must be four dot-separated digit groups. Other zip files are logged and
                // skipped, so int.Parse below only sees digits.
                var regex = @"^\d+\.\d+\.\d+\.\d+$";
                //检查zip包名称是否规范(3.1.1.20210407), 最后一节为“小版本号”
                var smallVersionList = desContent.Where(o =>
                    {
                        var fileName = Path.GetFileNameWithoutExtension(o);
                        var isMatch = System.Text.RegularExpressions.Regex.IsMatch(fileName, regex);
                        if (!isMatch)
                        {
                            LogTool.WriteExceptionLog($@"zip包名称""{fileName}""不符合规范, 被忽略!!!");
                        }
                        return isMatch;
                    })
                    .Select(o =>
                    {
                        // The last group is the small version, e.g. 3.1.1.20210407.zip gives
                        // 20210407.
                        return new { Version = int.Parse(Path.GetFileNameWithoutExtension(o).Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last()), ZipPath = o };
                    })
                    //补丁包的小版本号 > 当前最大小版本号
                    .Where(o => o.Version > int.Parse(smallVersion))
                    //补丁包按小版本号从小到大排列, 依次安装
                    .OrderBy(o => o.Version)
                    .ToList();

                //记录当前应用最大的小版本
                //遍历补丁包
                var bakSmallVersion = smallVersion;
                foreach (var patchPkg in smallVersionList)
                {
                    //1.解压zip包
                    var unzipDic = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    // After extraction, the copy overwrites same-named files in the install folder
                    // and leaves files that are not in the package alone.
                    System.IO.Compression.ZipFile.ExtractToDirectory(patchPkg.ZipPath, unzipDic);
                    //2.复制目录
                    CopyDirectory(unzipDic, installPath);
                    //3.清除临时目录
                    Directory.Delete(unzipDic, true);
                    //4.删除当前补丁包
                    File.Delete(patchPkg.ZipPath);
                    // Advances only after the zip is deleted. An exception partway through jumps
                    // to the catch, so version.ini is not written, while earlier packages stay
                    // applied and deleted.
                    bakSmallVersion = patchPkg.Version.ToString();
                }

                //保存最终应用到的第几个小版本号
                // With nothing applied, as on RunPatchUpdate's second call, the recorded one stays.
                if (smallVersionList.Count > 0 && smallVersionList.Where(x => File.Exists(x.ZipPath)).Count() == 0)//最后一个补丁包也已经安装
                {
                    // The new small version is stored in version.ini beside the executable, under
                    // VersionInfo/SmallVersion.
                    var smallVersionPath = Path.Combine(installPath, "version.ini");
                    IniTool.WritePrivateProfileString("VersionInfo", "SmallVersion", bakSmallVersion, smallVersionPath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        static void CopyDirectory(string sourceDirName, string destDirName)
        {
            // Copies recursively. The destination is created if missing, each file is copied with
            // overwrite, and then each subfolder is recreated under the destination and copied the
            // same way.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            //目标目录不存在则创建
            DirectoryInfo dirDestDirInfo = new DirectoryInfo(destDirName);
            if (!dirDestDirInfo.Exists)
            {
                dirDestDirInfo.Create();
            }

            //复制文件中的文件
            foreach (FileInfo fileInfo in dir.GetFiles())
            {
                var dirPath = Path.Combine(destDirName, fileInfo.Name);
                fileInfo.CopyTo(dirPath, true);
            }

            //复制子目录
            foreach (DirectoryInfo subdirectory in dir.GetDirectories())
            {
                var subPath = Path.Combine(destDirName, subdirectory.Name);
                if (!Directory.Exists(subPath))
                {
                    Directory.CreateDirectory(subPath);
                }

                CopyDirectory(subdirectory.FullName, subPath);
            }
        }

        /// <summary>
        /// 执行卸载流程
        /// </summary>
        /// <param name="uninstallProductId"></param>
        public static void RunUnInstall(int uninstallProductId)
        {
            try
            {
                // Nothing is uninstalled until the confirm dialog returns true.
                DetermineDlg dlg = new DetermineDlg();
                bool? bResult = dlg.ShowDialog();
                if (bResult != true)
                {
                    return;
                }
                // The framework id selects the parameterless UninstallWindow. Any other id is
                // passed to the window as the product to remove.
                if (uninstallProductId == (int)HWInstallConst.ProductEnum.framwork)
                {
                    var uninstallWindow = new UninstallWindow();
                    bResult = uninstallWindow.ShowDialog();
                    if (bResult != true)
                    {
                        return;
                    }
                }
                else
                {
                    var uninstallWindow = new UninstallWindow(uninstallProductId);
                    bResult = uninstallWindow.ShowDialog();
                    if (bResult != true)
                    {
                        return;
                    }
                }
                var successWindow = new UninstallSuccessWindow();
                successWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                LogTool.WriteExceptionLog(ex.Message);
            }

        }
    }
}
