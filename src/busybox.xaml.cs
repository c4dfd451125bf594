/*
 * Code-behind for a user control whose only work is loading its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace HWClientInstall
{
    public partial class BusyBox : UserControl
    {
        public BusyBox()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
