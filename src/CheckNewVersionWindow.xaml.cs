/*
 * Checks whether the server has a newer version of one product than a given local version string,
 * and records the answer in _bHasNewVersion for whoever opened the window. The visible path starts
 * at Window_Loaded. CheckNewVersion awaits ApplyNewVersion, which runs PreparInstallInfo on a
 * worker thread to fill _allOldVersions and _newVersion, and then compares the two versions with
 * GetVersionNum. CheckNewVersion_Silent runs the same query and comparison on the calling thread
 * and does not touch the UI.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using HWInstallProcess;
using System.Threading.Tasks;
using System.Windows.Controls;
using static HWInstallProcess.HWInstallTool;

namespace HWClientInstall
{
    /// <summary>
    /// 不可变大小，里面不显示关闭等按钮
    /// </summary>
    public partial class CheckNewVersionWindow : System.Windows.Window
    {
        /// <summary>
        /// Passed to PreparInstallInfo to be filled; this window never reads it itself.
        /// </summary>
        public List<ClientVersionInfo> _allOldVersions = new List<ClientVersionInfo>();
        /// <summary>
        /// Created here so PreparInstallInfo has an object to fill; the comparison reads only its
        /// _versionName.
        /// </summary>
        public NewVersionInfo _newVersion = new NewVersionInfo();
        public int _updateProductId { set; get; }

        public string _curVersion { set; get; }

        //是否有新版本
        public bool _bHasNewVersion { set; get; }

        /// <summary>
        /// Only stores the arguments; no query runs until the window loads or
        /// CheckNewVersion_Silent is called.
        /// </summary>
        public CheckNewVersionWindow(int updateProductId,string curVersion)
        {
            _bHasNewVersion = false;

            InitializeComponent();

            _updateProductId = updateProductId;
            _curVersion = curVersion;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // CheckNewVersion is async void and returns at its first await, so the button is
            // hidden before the result arrives. A failed request or the "already latest" branch
            // shows it again.
            CheckNewVersion();
            checkBtn.Visibility = System.Windows.Visibility.Hidden;
        }

        public async void CheckNewVersion()
        {
            bool bFinished = await ApplyNewVersion();
            // If the request fails, the button comes back to close the window, and _bHasNewVersion
            // keeps its value.
            if(!bFinished)
            {
                checkBtn.Visibility = System.Windows.Visibility.Visible;
                busyBox.Visibility = Visibility.Hidden;
                showLabel.Text = "向服务器请求版本出错！";
                return;
            }

            // GetVersionNum turns each version string into one integer so the two can be compared;
            // equal numbers count as no update.
            int webVersionNum = GetVersion.GetVersionNum(_newVersion._versionName);
            int localVersionNum = GetVersion.GetVersionNum(_curVersion);
            //判断网上编译大师版本号
            if(webVersionNum <= localVersionNum)
            {
                _bHasNewVersion = false;

                checkBtn.Visibility = System.Windows.Visibility.Visible;
                busyBox.Visibility = Visibility.Hidden;
                showLabel.Text = "已经是最新版本！";
            }
            else
            {
                //需要升级的数据都准备好了
                _bHasNewVersion = true;
                // Closing straight away hands the true result back to the caller, with no message
                // shown in this case.
                this.Close();
            }
        }

        /// <summary>
        /// 申请网上的新版本
        /// </summary>
        /// <returns></returns>
        private Task<bool> ApplyNewVersion()
        {
            // The query runs on a thread-pool thread so the window stays responsive, and the
            // failure MessageBox is shown from that thread.
            return Task.Run(() =>
            {

                //查询在线版本
                if (!InstallProcess.PreparInstallInfo(_updateProductId, "", _allOldVersions, _newVersion, true))
                {
                    MessageBox.Show("向服务器请求版本出错！");
                    return false;
                }

                return true;
            });
        }

        private void checkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// On a failed query this returns early, and _bHasNewVersion keeps its previous value,
        /// which is false right after construction.
        /// </summary>
        public void CheckNewVersion_Silent()
        {
            //查询在线版本
            if (!InstallProcess.PreparInstallInfo(_updateProductId, "", _allOldVersions, _newVersion, true))
            {
                return;
            }

            int webVersionNum = GetVersion.GetVersionNum(_newVersion._versionName);
            int localVersionNum = GetVersion.GetVersionNum(_curVersion);
            //判断网上编译大师版本号
            if(webVersionNum <= localVersionNum)
            {
                _bHasNewVersion = false;

            }
            else

            {
                //需要升级的数据都准备好了
                _bHasNewVersion = true;
            }
        }

    }
}
