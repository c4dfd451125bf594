/*
 * Runs the download-and-install stage. On load it shows the main product's version, then
 * DownloadFiles awaits Apply, which runs on a worker thread. Apply may fetch version info, drops
 * other products whose local copies are complete and up to date, and asks for download URLs unless
 * the install is offline. Offline installs go straight to InstallVersionsAsync, while online
 * installs pass DownloadProgress to the download service so that the final progress report starts
 * the install. All of this reads and changes static state on InstallProgram, chiefly
 * _allInstallInfos, and DialogResult becomes true only after a successful install.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using HWInstallProcess;
using System.Threading.Tasks;
using static HWInstallProcess.HWInstallTool;

namespace HWClientInstall
{
    /// <summary>
    /// Interaction logic for DownloadWindow.xaml
    /// </summary>
    public partial class DownloadWindow
    {
        /// <summary>
        /// Pixel width of a full progress bar; the filled rectangle is scaled against this same
        /// value.
        /// </summary>
        private const int ProgressWidth = 700;

        /// <summary>
        /// Set when the window closes; a download or install that ends later leaves it alone.
        /// </summary>
        private bool _bClosed = false;

        public DownloadWindow()
        {
            InitializeComponent();
            rectProcessBorder.Width = ProgressWidth;

            FrameBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 250, 115, 0));
            rectProcessBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 250, 115, 0));
        }

        /// <summary>
        /// A left press in the top 300 units starts a native drag: releasing capture and sending
        /// WM_NCLBUTTONDOWN with hit-test 2 (caption) makes Windows treat it as a title-bar drag.
        /// Presses lower down are ignored.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.GetPosition(this).Y > 300)
            {
                return;
            }
            if (e.ButtonState == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left)
            {
                WindowsAPI.ReleaseCapture();
                WindowsAPI.SendMessage(new WindowInteropHelper(this).Handle, WindowsAPI.WM_NCLBUTTONDOWN, (IntPtr)2, IntPtr.Zero);
            }
        }

        #region 窗口初始化
        private void windowLoaded(object sender, RoutedEventArgs e)
        {
            BitmapImage bitmap = new BitmapImage(new Uri(ResourceInfo.Ins.imgTitlePath, UriKind.Relative)); //装载图片

            productPic.Source = bitmap; //赋值

            // Precondition: the main product's entry must already be in _allInstallInfos when the
            // window loads.
            InstallVersionInfo mainInstallInfo = InstallProgram._allInstallInfos.Find(p => p._iProductId == InstallProgram._mainInstallProductId);
            LabelVersion.Content = "V" + mainInstallInfo._newVersion._versionName;
            introduceImg.Source = new BitmapImage(new Uri("../Image/decIntroduce.png", UriKind.Relative));
            if(InstallProgram._bOfflineInstall)
            {
                this.downStatus.Text = "正在安装...";
            }

            // Started without awaiting; DownloadFiles is async void and resumes on the UI thread
            // after each await.
            DownloadFiles();
        }

        #region DownloadFiles依赖函数
        private Task<bool> Apply()
        {
            return Task.Run(() =>
            {
                // In user-defined mode the version info is taken as already fetched. Otherwise it
                // is requested here, and a result without the main product counts as failure.
                if (!InstallProgram._bUserDefineInstall)
                {
                    if (!InstallProcess.PreparAllInfos(InstallProgram._mainInstallProductId, InstallProgram._requestVersion, InstallProgram._bContainOtherProduct, InstallProgram._allInstallInfos) ||
                      InstallProgram._allInstallInfos.Count < 1 || InstallProgram._allInstallInfos.Find(p => p._iProductId == InstallProgram._mainInstallProductId) == null)
                    {
                        MessageBox.Show("向服务器请求版本出错");
                        return false;
                    }
                }

                //下载地址 
                if (InstallProgram._bContainOtherProduct)
                {
                    // Ids are collected first and removed after the loop, because removing from
                    // _allInstallInfos while enumerating it would throw.
                    List<int> checkFalseIds = new List<int>();
                    foreach (InstallVersionInfo installVersionInfo in InstallProgram._allInstallInfos)
                    {
                        if (installVersionInfo._iProductId != InstallProgram._mainInstallProductId)
                        {
                            bool bNotExist = false;
                            string version = "";
                            foreach (ClientVersionInfo clientVersInfo in installVersionInfo._localVersions)
                            {
                                // A local copy whose folder or entry DLL is missing marks the
                                // product as needing install, whatever the versions say.
                                if (!Directory.Exists(clientVersInfo._rootPath) || !File.Exists(clientVersInfo._entryDllPath))
                                {
                                    bNotExist = true;
                                    break;
                                }

                                // Versions are compared by GetVersionNum, so "10.0.0" ranks above
                                // "9.0.0". With no local versions, the version stays "" (0) and
                                // any server version of three parts ranks above it.
                                if (GetVersion.GetVersionNum(clientVersInfo._version) > GetVersion.GetVersionNum(version))
                                {
                                    version = clientVersInfo._version;
                                }
                            }
                            // A product is skipped only when all its local copies exist and the
                            // server version is not above the newest local one; for example, a
                            // server version equal to the newest local version is skipped.
                            if (!bNotExist && GetVersion.GetVersionNum(installVersionInfo._newVersion._versionName) <= GetVersion.GetVersionNum(version))
                            {
                                checkFalseIds.Add(installVersionInfo._iProductId);
                            }

                        }
                    }

                    foreach (int iCheckFalseId in checkFalseIds)
                    {
                        // The main product is never removed here, since only ids of other products
                        // were collected.
                        InstallProgram._allInstallInfos.RemoveAll(p => p._iProductId == iCheckFalseId);
                    }

                }
                if (!InstallProgram._bOfflineInstall)
                {
                    // The count and main-product check that follows is the only success test
                    // applied after this call.
                    HWInstallNetService.ApplyDownloadUrl(InstallProgram._allInstallInfos);

                    if (InstallProgram._allInstallInfos.Count < 1 || InstallProgram._allInstallInfos.Find(p => p._iProductId == InstallProgram._mainInstallProductId) == null)
                    {
                        MessageBox.Show("向服务器请求下载地址出错");
                        return false;
                    }
                }

                return true;
            });
        }
        #endregion

        public async void DownloadFiles()
        {
            bool bApply = await this.Apply();
            if(!bApply)
            {
                return;
            }

            if(InstallProgram._bOfflineInstall)
            {
                this.downStatus.Text = "解压完成，正在安装...";

                // Offline mode skips downloading and installs whatever Apply left in
                // _allInstallInfos.
                bool bInstalled = await InstallVersionsAsync(InstallProgram._destPathDic, InstallProgram._allInstallInfos, true, false);
                if (_bClosed)
                {
                    return;
                }
                if (!bInstalled)
                {
                    MessageBox.Show("安装失败");
                    this.Close();
                }
                else
                {
                    DialogResult = true;
                    this.Close();
                }
            }
            else
            {
                    // Completion is not handled here; the install starts from DownloadProgress
                    // once a report's downloaded size reaches the total.
                    HWInstallProcess.HWInstallNetService.DownloadFiles(InstallProgram._allInstallInfos, DownloadProgress);
           
            }
           
        }
        
        /// <summary>
        /// Called for each progress report. The install starts from here, so this is the only place
        /// an online install completes, unless the window was closed first.
        /// </summary>
        public async void DownloadProgress(List<InstallVersionInfo> allInstallInfos, long downloadSize, long downloadTotalSize, string speed, string remainTime)
        {
            // Example: 250 of 1000 bytes gives a rate of 0.25, a bar 175 wide and 25%.
            double rate = (double)downloadSize / downloadTotalSize;
            //这里设置进度条的宽度
            double width = ProgressWidth * rate;
            rectProcess.Width = width;

            int percent = (int)(rate * 100);

            downStatus.Text = "已下载：" + percent + "% （" + speed + "）";
            //开始安装，窗口已关闭则不再安装
            if (downloadSize == downloadTotalSize && !_bClosed)
            {
                downStatus.Text = "下载完成，正在安装...";

                bool bInstalled = await InstallVersionsAsync(InstallProgram._destPathDic, allInstallInfos, true, false);
                if (_bClosed)
                {
                    return;
                }
                if (!bInstalled)
                {
                    MessageBox.Show("安装失败");
                    this.Close();
                }
                else
                {
                    DialogResult = true;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Runs on every close path, including this class's own Close calls after an install.
        /// </summary>
        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _bClosed = true;
        }
        #endregion

        private void x_Click(object sender, RoutedEventArgs e)
        {
            // Cancel keeps the window open, and the download carries on. OK closes it, and nothing
            // is installed after that.
            if (MessageBox.Show("正在下载，确定要关闭？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // False tells the caller that the download was abandoned.
                DialogResult = false;
                this.Close();
            }
        }
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// 最小化按钮
        /// </summary>
        private void min_click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
    }
}
