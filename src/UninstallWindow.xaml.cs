using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using HWInstallProcess;

namespace HWClientInstall
{
    /// <summary>
    /// Uninstalls off the UI thread while the BusyBox turns. True when everything was removed.
    /// </summary>
    public partial class UninstallWindow : FramelessWindow
    {
        private readonly List<int> _productIds;

        /// <summary>
        /// 卸载所有产品
        /// </summary>
        public UninstallWindow() : this(HWInstallTool.ValidProductInfo.Keys.ToList())
        {
        }

        public UninstallWindow(int productId) : this(new List<int> { productId })
        {
        }

        private UninstallWindow(List<int> productIds)
        {
            InitializeComponent();
            _productIds = productIds;
        }

        private async void windowLoaded(object sender, RoutedEventArgs e)
        {
            // Count runs through every product, so one failure doesn't stop the others.
            bool bRemoved = await Task.Run(() => _productIds.Count(id => !HWInstallTool.UninstallProduct(id)) == 0);
            if (!bRemoved)
            {
                MessageBox.Show("卸载失败，请关闭Revit后重试！");
            }
            DialogResult = bRemoved;
            this.Close();
        }
    }
}
