/*
 * Code-behind for a confirm dialog whose result is carried in DialogResult. The OK handler sets it
 * to true, the cancel and x handlers set it to false, and each of them then closes the window so
 * ShowDialog can return that value.
 */
using System.Windows;
using System.Windows.Input;

namespace HWClientInstall
{
    /// <summary>
    /// Interaction logic for DetermineDlg.xaml
    /// </summary>
    public partial class DetermineDlg
    {
        public DetermineDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes without setting DialogResult, unlike the cancel and OK handlers.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void x_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// DragMove works only while the left button is held, hence the state check; it lets the
        /// user move the window by dragging the element that raised the event.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }

            base.OnMouseLeftButtonDown(e);
        }

        private void Btn_Cannel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
             this.DialogResult = false;
            this.Close();
        }

        private void Btn_OK_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
             this.DialogResult = true;
            this.Close();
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
