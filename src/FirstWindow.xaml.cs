/*
 * First installer screen: it shows the destination path and the main product's version, and lets
 * the user choose a path, accept the agreement and untick optional products. It returns
 * DialogResult true to let the install go ahead. On load, ShowAllProducts uses ApplyNewVersions to
 * fetch version info into InstallProgram._allInstallInfos on a worker thread, then shows the
 * version and unlocks quick install. FastBtn_OnClick checks or creates the path and checks the
 * network and local setup before collecting the ids of products to skip into
 * _checkFalseProductIds. Both install handlers set InstallProgram._bUserDefineInstall, so
 * DownloadWindow.Apply reuses the fetched info instead of requesting it again.
 */
using HWInstallProcess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MessageBox = System.Windows.MessageBox;

namespace HWClientInstall
{
    public partial class FirstWindow
    {
        //选择不用更新的产品
        public List<int> _checkFalseProductIds;

        //主产品版本是否已取回
        private bool _bVersionsReady = false;

        /// <summary>
        /// 接下来
        /// </summary>
        public FirstWindow()
        {
            InitializeComponent();
            // Created here so FastBtn_OnClick can add the ids of skipped products to it.
            _checkFalseProductIds = new List<int>();

            //解决苹方字体问题
            this.FontFamily = GetWindowFont("苹方")
                    ?? GetWindowFont("微软雅黑")
                    ?? GetWindowFont("黑体")
                    ?? GetWindowFont("宋体")
                    ?? this.FontFamily;

            // The agreement box and quick-install button take their styles from window resources
            // looked up by key.
            fastBtn.Style = this.FindResource("ButtonInstallStyle") as Style;
            Proto.Style = this.FindResource("CheckBoxStyle") as Style;
            Recommend.Foreground = new SolidColorBrush(Color.FromArgb(255, 250, 115, 0));
            FrameBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 250, 115, 0));
        }

        /// <summary>
        /// Same native caption drag as the download window, limited to the top 300 units.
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

        /// <summary>
        /// A FontFamily can be built for any name, so the name is matched against the family's own
        /// names to decide whether the font is available. Null lets the constructor's ?? chain try
        /// the next font and, failing all, keep the current one.
        /// </summary>
        private System.Windows.Media.FontFamily GetWindowFont(string name)
        {
            System.Windows.Media.FontFamily font = new System.Windows.Media.FontFamily(name);
            foreach (var pair in font.FamilyNames)
            {
                if (pair.Value == name)
                {
                    return font;
                }
            }
            return null;
        }

        #region 窗口初始化



        /// <summary>
        /// ShowAllProducts starts an async fetch and InitView runs before it finishes, so the
        /// product list is set up while the version is still loading.
        /// </summary>
        private void windowLoaded(object sender, RoutedEventArgs e)
        {
            //设置各图标
            BitmapImage titleBitmap = new BitmapImage(new Uri(ResourceInfo.Ins.imgTitlePath, UriKind.Relative)); //装载图片

            productPic.Source = titleBitmap; //赋值
            TextBoxPath.Text = InstallProgram._destPathDic;

            BitmapImage backgroundBitmap = new BitmapImage(new Uri(ResourceInfo.Ins.imgBackgroundPath, UriKind.Relative));

            ImgBackground.Source = backgroundBitmap; //赋值
            ShowAllProducts();
            InitView();
        }

        /// <summary>
        /// Hides the optional-product list when only the main product is installed. Otherwise it
        /// styles every box and collapses the one whose Tag matches the main product id, and
        /// FastBtn_OnClick later adds that id to the skip list.
        /// </summary>
        private void InitView()
        {
            if (!InstallProgram._bContainOtherProduct)
            {
                StackPanelList.Visibility = Visibility.Hidden;
            }
            else
            {
                foreach (var item in StackPanelList.Children)
                {
                    (item as System.Windows.Controls.CheckBox).Style = this.FindResource("CheckBoxStyle") as Style;
                }
                foreach (var item in StackPanelList.Children)
                {
                    System.Windows.Controls.CheckBox checkBox = item as System.Windows.Controls.CheckBox;
                    if (checkBox != null)
                    {
                        if (checkBox.Tag.ToString() == InstallProgram._mainInstallProductId.ToString())
                        {
                            checkBox.Visibility = Visibility.Collapsed;
                        }

                    }

                }
            }

        }

        /// <summary>
        /// On failure quick install stays disabled, because _bVersionsReady is never set.
        /// </summary>
        public async void ShowAllProducts()
        {
            bool bFinished = await ApplyNewVersions();
            if (!bFinished)
            {
                return;
            }

            InitProducts();

            // Quick install stays disabled until the main product's version has been fetched, and
            // then follows the agreement box.
            _bVersionsReady = true;
            fastBtn.IsEnabled = Proto.IsChecked == true;
        }

        private Task<bool> ApplyNewVersions()
        {
            // The same version request that DownloadWindow.Apply makes in its non-user-defined
            // case, with the same rule that the main product must be present.
            return Task.Run(() =>
            {
                {
                    //1.1更新信息
                    //获得软件最新版本
                    if (!InstallProcess.PreparAllInfos(InstallProgram._mainInstallProductId, InstallProgram._requestVersion, InstallProgram._bContainOtherProduct, InstallProgram._allInstallInfos) ||
                        InstallProgram._allInstallInfos.Count < 1 || InstallProgram._allInstallInfos.Find(p => p._iProductId == InstallProgram._mainInstallProductId) == null)
                    {
                        MessageBox.Show("向服务器请求版本出错");
                        return false;
                    }
                }

                return true;
            });
        }
        
        private void InitProducts()
        {
            // ApplyNewVersions returns true only when the main product is present, so Find has a
            // result here.
            InstallVersionInfo mainInstallInfo = InstallProgram._allInstallInfos.Find(p => p._iProductId == InstallProgram._mainInstallProductId);
            LabelVersion.Content = "V" + mainInstallInfo._newVersion._versionName;

        }

        #region 窗口初始化结束

        /// <summary>
        /// 用户自定义
        /// </summary>
        private void UserDefineInstall(object sender, MouseButtonEventArgs e)
        {
            // User-defined install checks only the network and the add-in folder; it skips the
            // path and running-process checks that quick install makes.
            if (!InstallProcess.IsInternetConnected())
            {
                MessageBox.Show("无法连接到网络，请检查！");
                return;
            }

            HWInstallProcess.HWInstallTool.IsInstallRevit();

            if (!HWInstallProcess.HWInstallTool.IsHaveAddinDirectory())
            {
                MessageBox.Show("未找到Addin目录，请先确认Revit已经安装完整!");
                return;
            }

            // Marks the version info as already fetched, so DownloadWindow.Apply does not request
            // it again.
            InstallProgram._bUserDefineInstall = true;
            this.DialogResult = true;
            this.Close();
        }
        private void ClickUserProtocal(object sender, MouseButtonEventArgs e)
        {
            // Any error from opening the agreement page is swallowed, and the installer carries on
            // either way.
            try
            {
                Process.Start("http://www.vendor.example/relevant/user_agreement");
            }
            catch (Exception)
            {
            }
        }

        private void checkClick(object sender, RoutedEventArgs e)
        {
            // Quick install is allowed only while the agreement box is checked and the versions are
            // in.
            if (_bVersionsReady && (sender as System.Windows.Controls.CheckBox).IsChecked == true)
            {
                fastBtn.IsEnabled = true;
            }
            else
            {
                fastBtn.IsEnabled = false;
            }
        }
        #endregion
        #endregion

        private void x_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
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

        private void FastBtn_OnClick(object sender, RoutedEventArgs e)
        {
            #region 添加 
            // An empty path is rejected before any folder is created or any process is stopped.
            if (string.IsNullOrEmpty(InstallProgram._destPathDic))
            {
                LogTool.WriteDebugLog("输入的路径为空，请检查！", 0);
                MessageBox.Show("输入的路径为空，请检查！");
                return;
            }
            // If creating the folder fails, the error is logged and shown, and the window stays
            // open for another path.
            if (!Directory.Exists(InstallProgram._destPathDic))
            {
                try
                {
                    Directory.CreateDirectory(InstallProgram._destPathDic);
                    LogTool.WriteDebugLog("本地无输入的路径，自动创建路径!", 0);
                }
                catch (Exception exp)
                {
                    LogTool.WriteExceptionLog(exp.Message, 0);
                    MessageBox.Show("无法创建输入的路径，请检查！");
                    return;
                }
            }
            
            // Runs before the network and setup checks, so it happens even when one of those
            // checks later returns.
            HWInstallProcess.HWInstallTool.TryStopOldBuildMasterProcess();
            #endregion  

            if (!InstallProcess.IsInternetConnected())
            {
                MessageBox.Show("无法连接到网络，请检查！");
                return;
            }

            HWInstallProcess.HWInstallTool.IsInstallRevit();

            if (!HWInstallProcess.HWInstallTool.IsHaveAddinDirectory())
            {
                MessageBox.Show("未找到Addin目录，请先确认Revit已经安装完整!");
                return;
            }

            // Refuses to continue while the checked process is running.
            if (HWInstallProcess.HWInstallTool.IsRevitRunning())
            {
                MessageBox.Show("Revit正在运行，请关闭Revit后重试!");
                return;
            }

            InstallProgram._bUserDefineInstall = true;

            // Example: with the main product's box collapsed and one optional box unticked, both
            // ids go into the skip list; ticked visible boxes add nothing.
            foreach (var item in StackPanelList.Children)
            {
                System.Windows.Controls.CheckBox checkBox = item as System.Windows.Controls.CheckBox;
                int productId;
                if (checkBox.Visibility == Visibility.Collapsed && Int32.TryParse(checkBox.Tag.ToString(), out productId))
                {
                    _checkFalseProductIds.Add(productId);
                }

                if (checkBox.Visibility == Visibility.Visible)
                {
                    if (checkBox.IsChecked == false && Int32.TryParse(checkBox.Tag.ToString(), out productId))
                    {
                        _checkFalseProductIds.Add(productId);
                    }
                }
            }

            this.DialogResult = true;
            this.Close();
        }

        private void OpenPath_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The path changes only when a folder was chosen; cancelling leaves SelectedPath
            // empty, so nothing changes.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "请选择路径";
            dialog.ShowDialog();
            if (!string.IsNullOrEmpty(dialog.SelectedPath))
            {
                InstallProgram._destPathDic = dialog.SelectedPath;
                TextBoxPath.Text = InstallProgram._destPathDic;
            }
        }

        /// <summary>
        /// Typed text is copied to the shared path when the box loses focus; clearing the box keeps
        /// the previous path, which FastBtn_OnClick then uses.
        /// </summary>
        private void TextBoxPathLostFocus(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            if (textBox != null)
            {
                string textValue = textBox.Text;
                if (string.IsNullOrEmpty(textValue))
                {
                    return;
                }
                else
                {
                    InstallProgram._destPathDic = textValue;
                }
            }
        }

    }
}
