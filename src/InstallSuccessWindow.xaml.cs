/*
 * Shows the post-install screen and decides what its launch button starts. The constructor looks
 * for the client executable in folders found through add-in files and stores the result in
 * _buildingMasterExePath. If nothing is found, it fills a combo box with the installed Revit
 * versions that the main product's version range supports. FastBtn_OnClick reads that field to
 * choose a branch: it starts the executable, or it starts Revit.exe for the chosen combo entry.
 * Other handlers open web pages, close or minimise the window, and let the user drag it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using HWCommonTool.Autodesk.RevitAddIns;
using HWInstallProcess;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Button = System.Windows.Controls.Button;

namespace HWClientInstall
{
    /// <summary>
    /// InstallSuccessWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InstallSuccessWindow : Window
    {
        /// <summary>
        /// An empty value means no client executable was found; that is what shows the Revit combo
        /// box and makes the launch button start Revit instead.
        /// </summary>
        private string _buildingMasterExePath = "";

        public InstallSuccessWindow()
        {
            InitializeComponent();
            install_success.ImageSource =
                new BitmapImage(new Uri("pack://application:,,,/Image/install_success.png", UriKind.RelativeOrAbsolute));
            fastBtn.Style = this.FindResource("ButtonInstallStyle") as System.Windows.Style;
             FrameBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 250, 115, 0));
            productPic.Source = new BitmapImage(new Uri(ResourceInfo.Ins.imgTitlePath, UriKind.Relative));
            // The main product's install record is picked out of all install records by product
            // id, and its new version name is shown with a "V" prefix.
            InstallVersionInfo info = InstallProgram._allInstallInfos.Find(p => p._iProductId == InstallProgram._mainInstallProductId);
            LabelVersion.Content = "V" + info._newVersion._versionName;
            _buildingMasterExePath = GetBuildingMasterExePath();
            if (string.IsNullOrEmpty(_buildingMasterExePath))
            {
                List<RevitProduct> products = RevitProductUtility.GetAllInstalledRevitProducts();
                List<string> names = new List<string>();
                foreach (RevitProduct product in products)
                {
                    // Products outside the main product's supported Revit range are left out of
                    // the combo box.
                    if (IsMainProductSupportThisVersion(product.Name))
                    {
                        // Only the part before the first hyphen goes into the combo box;
                        // FastBtn_OnClick later matches it back by substring.
                        names.Add(GetRevitProductName(product.Name));
                    }
                }
                // Sorting keeps the combo order independent of the order in which installed
                // products are reported.
                names.Sort();
                foreach (string name in names)
                {
                    RevitVersionCombo.Items.Add(name);
                }
                if (products.Count > 0)
                {
                    RevitVersionCombo.SelectedIndex = 0;
                }
            }
            else
            {
                // The combo box is hidden because the button will start the found executable, not
                // Revit.
                RevitVersionCombo.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Asks the install tool to fill a list of local versions from add-in files, then returns
        /// the first one whose root folder holds HWBuildingMaster.exe. It returns an empty string
        /// if no entry has one, and also when the list is empty.
        /// </summary>
        private string GetBuildingMasterExePath()
        {
            List<ClientVersionInfo> versions = new List<ClientVersionInfo>();
            HWInstallProcess.HWInstallTool.CheckLocalOldVersion_ByAddinFile(6, versions);
            foreach (ClientVersionInfo version in versions)
            {
                if (!string.IsNullOrEmpty(version._rootPath))
                {
                    string exePath = Path.Combine(version._rootPath, "HWBuildingMaster.exe");
                    if (File.Exists(exePath))
                    {
                        return exePath;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Keeps the text before the first '-' with trailing spaces removed, e.g. "X 2020 - Y"
        /// gives "X 2020".
        /// </summary>
        private string GetRevitProductName(string productName)
        {
            string[] parts = productName.Split('-');
            string name = "";
            if (parts.Length >= 1)
            {
                name = parts[0];
            }
            else
            {
                name = productName;
            }
            name = name.TrimEnd();
            return name;
        }

        /// <summary>
        /// The version range is inclusive and matched by substring. With a range of 2018 to 2021, a
        /// name containing "2020" matches on the third pass. Without an install record, every
        /// product is accepted.
        /// </summary>
        private bool IsMainProductSupportThisVersion(string revitVersionName)
        {
            InstallVersionInfo info = InstallProgram._allInstallInfos.Find(p => p._iProductId == InstallProgram._mainInstallProductId);
            if (info == null)
            {
                return true;
            }
            for (int version = info._newVersion._minRevitVersion; version <= info._newVersion._maxRevitVersion; version++)
            {
                string versionText = version.ToString();
                if (revitVersionName.Contains(versionText))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens a forum page in the default browser; any exception from starting it is swallowed
        /// so the click never fails.
        /// </summary>
        private void sjsm_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://bbs.vendor.example/forum.php?mod=viewthread&tid=928&fromuid=17640");
            }
            catch (Exception)
            {
            }
        }
        private void jxsp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://bbs.vendor.example/forum.php?mod=viewthread&tid=151&fromuid=11");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the home page the same way, ignoring failures.
        /// </summary>
        private void gfwz_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example");
            }
            catch (Exception)
            {
            }
        }

        private void x_Click(object sender, RoutedEventArgs e)
        {
            // A false dialog result tells whoever showed the window that it was dismissed rather
            // than used to launch anything.
            this.DialogResult = false;
            this.Close();
        }
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, so the state is checked first.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
            base.OnMouseLeftButtonDown(e);
        }
        private void min_click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            var pos = e.GetPosition(this);

            // Only presses in the top 300 device-independent pixels start a move; lower presses
            // are left to the controls there.
            if (pos.Y > 300)
            {
                return;
            }

            if (e.ButtonState == MouseButtonState.Pressed &&
                e.ChangedButton == MouseButton.Left)
            {
                // Releasing capture and sending WM_NCLBUTTONDOWN with hit-test 2 (HTCAPTION) makes
                // Windows treat the press as a caption-bar drag.
                HWClientInstall.WindowsAPI.ReleaseCapture();
                HWClientInstall.WindowsAPI.SendMessage(
                    new WindowInteropHelper(this).Handle, WindowsAPI.WM_NCLBUTTONDOWN, new IntPtr(2), IntPtr.Zero);
            }
        }

        private void FastBtn_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_buildingMasterExePath))
            {
                // While Revit is running, only a message is shown and nothing is started.
                if(HWInstallProcess.HWInstallTool.IsRevitRunning())
                {
                    MessageBox.Show("Revit正在运行，请关闭后重启Revit生效!");
                }
                else
                {
                    string selectedName = RevitVersionCombo.SelectedValue as string;
                    foreach (RevitProduct product in RevitProductUtility.GetAllInstalledRevitProducts())
                    {
                        // Substring matching lets the trimmed combo entry find its full product
                        // name; the first match wins and the loop stops.
                        if (selectedName != null && product.Name.Contains(selectedName))
                        {
                            var path = Path.Combine(product.InstallLocation, "Revit.exe");
                            if (!File.Exists(path))
                            {
                                MessageBox.Show("文件  " + path + "  不存在！");
                            }
                            else
                            {
                                System.Diagnostics.Process.Start(path);
                            }
                            break;
                        }
                    }
                }
            }
            else if (!File.Exists(_buildingMasterExePath))
            {
                MessageBox.Show("文件  " + _buildingMasterExePath + "  不存在！");
            }
            else
            {
                System.Diagnostics.Process.Start(_buildingMasterExePath);
            }
            
            // Every branch ends here, so the dialog returns true and closes even when only a
            // message was shown.
            this.DialogResult = true;
            this.Close();
        }
    }
}
