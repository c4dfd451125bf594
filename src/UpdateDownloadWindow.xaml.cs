using System.Collections.Generic;
using System.Windows;
using HWInstallProcess;

namespace HWClientInstall
{
    /// <summary>
    /// Downloads _allInstallInfos and installs them into _destPathDic. True when installed.
    /// </summary>
    public partial class UpdateDownloadWindow : FramelessWindow
    {
        /// <summary>
        /// Width of the progress track.
        /// </summary>
        private const int ProgressWidth = 400;

        /// <summary>
        /// Set when the window closes, however it is closed; nothing is installed after that.
        /// </summary>
        private bool _bClosed = false;

        public UpdateDownloadWindow()
        {
            InitializeComponent();
        }

        private void windowLoaded(object sender, RoutedEventArgs e)
        {
            HWInstallNetService.DownloadFiles(InstallProgram._allInstallInfos, DownloadProgress);
        }

        /// <summary>
        /// Called on the UI thread for each report; the last one, at the full size, installs unless
        /// the window was closed.
        /// </summary>
        public async void DownloadProgress(List<InstallVersionInfo> allInstallInfos, long downloadSize, long downloadTotalSize, string speed, string remainTime)
        {
            double rate = downloadTotalSize > 0 ? (double)downloadSize / downloadTotalSize : 1;
            rectProcess.Width = ProgressWidth * rate;
            downStatus.Text = "已下载：" + (int)(rate * 100) + "% （" + speed + "，剩余 " + remainTime + "）";
            if (downloadSize != downloadTotalSize || _bClosed)
            {
                return;
            }

            downStatus.Text = "下载完成，正在安装...";
            bool bInstalled = await HWInstallTool.InstallVersionsAsync(InstallProgram._destPathDic, allInstallInfos, true, false);
            if (_bClosed)
            {
                return;
            }
            if (!bInstalled)
            {
                MessageBox.Show("升级失败");
            }
            DialogResult = bInstalled;
            this.Close();
        }

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _bClosed = true;
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            // Cancel keeps the window open, and the download carries on.
            if (MessageBox.Show("正在下载，确定要关闭？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                DialogResult = false;
                this.Close();
            }
        }
    }
}
