/*
 * Shows the post-uninstall screen, sets its background image from the application's resources and
 * offers links that open web pages in the default browser. Failures to start a link are swallowed,
 * so a click never raises an error. The plain button, the fast button and the close button all
 * close the window, and only x_Click sets a false dialog result. Left-button presses on the bound
 * element drag the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace HWClientInstall
{
    /// <summary>
    /// UninstallSuccessWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UninstallSuccessWindow : Window
    {
        public UninstallSuccessWindow()
        {
            InitializeComponent();
            // A pack URI loads the image from resources built into the application, so no file on
            // disk is needed.
            defaultbkg.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/defaultbkg.jpg", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Each link handler starts its URL through the shell and discards any exception.
        /// </summary>
        private void zkds_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/static/zkds.html");
            }
            catch (Exception)
            {
            }
        }
        private void fmdsjz_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/static/fmds.html");
            }
            catch (Exception)
            {
            }
        }
        private void fmdsjd_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/static/fmdsJd.html");
            }
            catch (Exception)
            {
            }
        }
        private void fmdssg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/static/fmdsJd.html");
            }
            catch (Exception)
            {
            }
        }
        private void fmdspc_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/static/fmdsJd.html");
            }
            catch (Exception)
            {
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void x_Click(object sender, RoutedEventArgs e)
        {
            // False marks the window as dismissed for a caller that showed it as a dialog.
            this.DialogResult = false;
            this.Close();
        }
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so the state is checked before calling it.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
            base.OnMouseLeftButtonDown(e);
        }

        private void fastBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
