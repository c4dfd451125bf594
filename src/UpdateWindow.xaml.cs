using System.Windows;
using HWInstallProcess;

namespace HWClientInstall
{
    /// <summary>
    /// Offers the update that RunUpdate put first in _allInstallInfos. True means "立即升级".
    /// </summary>
    public partial class UpdateWindow : FramelessWindow
    {
        /// <summary>
        /// 本次安装可使用的最高版本
        /// </summary>
        public string _maxVersionCanUse;

        public UpdateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Filled on Loaded, since _maxVersionCanUse is set after the constructor.
        /// </summary>
        private void windowLoaded(object sender, RoutedEventArgs e)
        {
            NewVersionInfo newVersion = InstallProgram._allInstallInfos[0]._newVersion;
            TitleText.Text = "发现新版本：" + newVersion._productName + " V" + newVersion._versionName;
            ApplyTitleText.Text = newVersion._applyTitle;
            ApplyContentText.Text = newVersion._applyContent;
            if (GetVersion.GetVersionNum(newVersion._versionName) > GetVersion.GetVersionNum(_maxVersionCanUse))
            {
                BeyondText.Visibility = Visibility.Visible;
                UpdateBtn.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
