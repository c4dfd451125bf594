/*
 * A plain window whose button handler just closes it; the constructor only loads its markup.
 */
using System.Windows;

namespace HWClientInstall
{
    /// <summary>
    /// NewestVersion.xaml 的交互逻辑
    /// </summary>
    public partial class NewestVersion : Window
    {
        public NewestVersion()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
