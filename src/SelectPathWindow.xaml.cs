/*
 * Lets the user pick the install folder and see which products will be installed before going on.
 * On load it fetches version info from the server on a worker thread into
 * InstallProgram._allInstallInfos. It then lists the main product and up to four others as
 * checkboxes. Unticking a product records its id in _checkFalseProductIds for the caller to use.
 * The install buttons close the window with a true result only when Revit is not running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using HWInstallProcess;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace HWClientInstall
{
    public partial class SelectPathWindow : Window
    {
        public List<int> _checkFalseProductIds = new List<int>();

        //版本信息是否已取回
        private bool _bVersionsReady = false;

        public SelectPathWindow()
        {
            InitializeComponent();
            // The title is the first item of the main product's ValidProductInfo entry, followed
            // by 安装.
            this.Title_Txt.Text = HWInstallTool.ValidProductInfo[InstallProgram._mainInstallProductId].Item1 + "安装";
            //初始化路径
            PathTextBlock.Text = InstallProgram._destPathDic;
            //初始化产品
            Product2.Visibility = Visibility.Hidden;
            Product3.Visibility = Visibility.Hidden;
            Product4.Visibility = Visibility.Hidden;
            Product5.Visibility = Visibility.Hidden;
        }

        private void windowLoaded(object sender, RoutedEventArgs e)
        {
            // In offline mode, the first label shows an unpacking message while the versions are
            // prepared.
            if (InstallProgram._bOfflineInstall)
            {
                ProductLabel1.Content = "正在解压版本...";
            }
            ShowAllProducts();
        }

        /// <summary>
        /// 显示所有的产品
        /// </summary>
        public async void ShowAllProducts()
        {
            // The await resumes on the UI thread, so InitProducts can touch controls. On failure
            // the method returns with the busy box still visible and _bVersionsReady false, so
            // checkClick never enables the install button.
            var bSuccess = await ApplyNewVersions();
            if (!bSuccess)
            {
                return;
            }
            InitProducts();
            _bVersionsReady = true;
            // The install button follows the agreement checkbox from here on.
            fastBtn.IsEnabled = Proto.IsChecked == true;
            busyBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        ///  请求新版本信息
        /// </summary>
        /// <returns></returns>
        private Task<bool> ApplyNewVersions()
        {
            // Runs on a worker thread and fills the shared _allInstallInfos list. It reports
            // failure, with an error box, when the call fails, the list is empty or the main
            // product is missing.
            return Task.Run(() =>
            {
                //步骤1：向服务器请求新版本信息
                var bFind = InstallProcess.PreparAllInfos(InstallProgram._mainInstallProductId, InstallProgram._requestVersion, 
                        InstallProgram._bContainOtherProduct, InstallProgram._allInstallInfos);
                if (!bFind || InstallProgram._allInstallInfos.Count < 1 || InstallProgram._allInstallInfos.Find(p => p._iProductId == InstallProgram._mainInstallProductId) == null)
                {
                    MessageBox.Show("向服务器请求版本出错");
                    return false;
                }

                return true;
            });
        }

        private void InitProducts()
        {
            //初始化产品
            var first = InstallProgram._allInstallInfos.Find(p => p._iProductId == InstallProgram._mainInstallProductId);
            ProductLabel1.Content = first._newVersion._productName + "V" + first._newVersion._versionName;
            foreach (var product in InstallProgram._allInstallInfos)
            {
                if (product._iProductId == InstallProgram._mainInstallProductId)
                {
                    continue;
                }
                // Each other product takes, in list order, the first slot whose Content is still
                // null or empty, and starts ticked. For example, products 13, 5 and 7 with main id
                // 13 put 5 in Product2 and 7 in Product3. Products beyond the fourth extra one get
                // no slot and stay in the install list.
                if (Product2.Content == null || (string)Product2.Content == "")
                {
                    Product2.Content = product._newVersion._productName + "V" + product._newVersion._versionName;
                    Product2.Visibility = Visibility.Visible;
                    // The id is stored in Tag as a string, which the click handlers parse back.
                    Product2.Tag = product._iProductId + "";
                    Product2.IsChecked = true;
                    continue;
                }
                if (Product3.Content == null || (string)Product3.Content == "")
                {
                    Product3.Content = product._newVersion._productName + "V" + product._newVersion._versionName;
                    Product3.Visibility = Visibility.Visible;
                    Product3.Tag = product._iProductId + "";
                    Product3.IsChecked = true;
                    continue;
                }
                if (Product4.Content == null || (string)Product4.Content == "")
                {
                    Product4.Content = product._newVersion._productName + "V" + product._newVersion._versionName;
                    Product4.Visibility = Visibility.Visible;
                    Product4.Tag = product._iProductId + "";
                    Product4.IsChecked = true;
                    continue;
                }
                if (Product5.Content == null || (string)Product5.Content == "")
                {
                    Product5.Content = product._newVersion._productName + "V" + product._newVersion._versionName;
                    Product5.Visibility = Visibility.Visible;
                    Product5.Tag = product._iProductId + "";
                    Product5.IsChecked = true;
                    continue;
                }
            }
        }

        /// <summary>
        /// 选择路径按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void choseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "请选择路径";
            dialog.ShowDialog();
            // The dialog result is ignored. A cancelled dialog leaves SelectedPath empty, so the
            // path stays as it was.
            if (!string.IsNullOrEmpty(dialog.SelectedPath))
            {
                InstallProgram._destPathDic = dialog.SelectedPath;
                PathTextBlock.Text = InstallProgram._destPathDic;
            }
        }

        /// <summary>
        /// 自定义安装
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void installBtn_Click(object sender, RoutedEventArgs e)
        {
            //首先尝试结束掉正在运行的建模大师
            HWInstallTool.TryStopOldBuildMasterProcess();
            // First tries to stop the running process, then refuses to go on while Revit runs.
            if (HWInstallTool.IsRevitRunning())
            {
                MessageBox.Show("Revit正在运行，请关闭Revit后重试!");
                return;
            }
            // A true result hands the caller the folder in InstallProgram._destPathDic and the
            // unticked ids.
            this.DialogResult = true;
            this.Close();
        }

        private void Product2_Click(object sender, RoutedEventArgs e)
        {
            var valueCheckbox = sender as System.Windows.Controls.CheckBox;
            int product_id = 0;
            // A Tag that is missing or not a number leaves product_id at 0. Ticking removes the id
            // and unticking adds it, each at most once, so the list holds exactly the unticked
            // products.
            try { product_id = Int32.Parse((string)valueCheckbox.Tag); } catch (Exception) { }
            if (valueCheckbox.IsChecked == true)
            {
                if (_checkFalseProductIds.Contains(product_id))
                {
                    _checkFalseProductIds.Remove(product_id);
                }
            }
            else
            {
                if (!_checkFalseProductIds.Contains(product_id))
                {
                    _checkFalseProductIds.Add(product_id);
                }
            }
        }

        private void Product3_Click(object sender, RoutedEventArgs e)
        {
            var valueCheckbox = sender as System.Windows.Controls.CheckBox;
            int product_id = 0;
            // Same handling as Product2_Click, for the third slot.
            try { product_id = Int32.Parse((string)valueCheckbox.Tag); } catch (Exception) { }
            if (valueCheckbox.IsChecked == true)
            {
                if (_checkFalseProductIds.Contains(product_id))
                {
                    _checkFalseProductIds.Remove(product_id);
                }
            }
            else
            {
                if (!_checkFalseProductIds.Contains(product_id))
                {
                    _checkFalseProductIds.Add(product_id);
                }
            }
        }

        private void Product4_Click(object sender, RoutedEventArgs e)
        {
            var valueCheckbox = sender as System.Windows.Controls.CheckBox;
            int product_id = 0;
            // Same handling as Product2_Click, for the fourth slot.
            try { product_id = Int32.Parse((string)valueCheckbox.Tag); } catch (Exception) { }
            if (valueCheckbox.IsChecked == true)
            {
                if (_checkFalseProductIds.Contains(product_id))
                {
                    _checkFalseProductIds.Remove(product_id);
                }
            }
            else
            {
                if (!_checkFalseProductIds.Contains(product_id))
                {
                    _checkFalseProductIds.Add(product_id);
                }
            }
        }

        private void Product5_Click(object sender, RoutedEventArgs e)
        {
            var valueCheckbox = sender as System.Windows.Controls.CheckBox;
            int product_id = 0;
            // Same handling as Product2_Click, for the fifth slot.
            try { product_id = Int32.Parse((string)valueCheckbox.Tag); } catch (Exception) { }
            if (valueCheckbox.IsChecked == true)
            {
                if (_checkFalseProductIds.Contains(product_id))
                {
                    _checkFalseProductIds.Remove(product_id);
                }
            }
            else
            {
                if (!_checkFalseProductIds.Contains(product_id))
                {
                    _checkFalseProductIds.Add(product_id);
                }
            }
        }

        private void x_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window with a false result.
            this.DialogResult = false;
            this.Close();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down. Pressing on this element lets
            // the window be moved.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
            base.OnMouseLeftButtonDown(e);
        }

        private void fastBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //首先尝试结束掉正在运行的建模大师
            HWInstallTool.TryStopOldBuildMasterProcess();
            // Does the same checks as installBtn_Click. This is the button that ShowAllProducts
            // and checkClick enable.
            if (HWInstallTool.IsRevitRunning())
            {
                MessageBox.Show("Revit正在运行，请关闭Revit后重试!");
                return;
            }
            DialogResult = true;
            Close();
        }

        private void min_click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void UserDefineInstall(object sender, MouseButtonEventArgs e)
        {
            // Custom install first needs a network connection and an Addin directory. When both
            // are found, the window still closes with a false result.
            bool bConnect = InstallProcess.IsInternetConnected();
            if (bConnect == false)
            {
                MessageBox.Show("无法连接到网络，请检查！");
                return;
            }

            HWInstallTool.IsInstallRevit();
            if (!HWInstallTool.IsHaveAddinDirectory())
            {
                MessageBox.Show("未找到Addin目录，请先确认Revit已经安装完整!");
                return;
            }
            this.DialogResult = false;
            this.Close();
        }

        private void ClickUserProtocal(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the agreement page with the system's default handler, and any failure to
                // start it is ignored.
                Process.Start("http://www.vendor.example/relevant/user_agreement");
            }
            catch (Exception)
            {
            }
        }

        private void checkClick(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as System.Windows.Controls.CheckBox;
            // The install button follows the agreement checkbox once the versions are in.
            if (_bVersionsReady && checkBox.IsChecked == true)
            {
                fastBtn.IsEnabled = true;
            }
            else
            {
                fastBtn.IsEnabled = false;
            }
        }
    }
}
