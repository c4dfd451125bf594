using System.Windows;
using System.Windows.Input;

namespace HWClientInstall
{
    /// <summary>
    /// The frame of the update and uninstall windows, which have no system frame: the top drags
    /// the window, and its buttons minimise it or close it with false.
    /// </summary>
    public class FramelessWindow : Window
    {
        protected void x_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        protected void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        protected void min_click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
