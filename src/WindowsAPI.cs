using System;
using System.Runtime.InteropServices;

namespace HWClientInstall
{
    /// <summary>
    /// user32 calls that let a window without a system frame be dragged by its top.
    /// </summary>
    public static class WindowsAPI
    {
        public const int WM_NCLBUTTONDOWN = 0xA1;

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
