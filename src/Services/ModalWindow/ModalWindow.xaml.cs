/*
 * Code-behind of the window the modal window service shows: when asked, it removes the minimize
 * and maximize buttons from the window's style, which WPF offers no property for while the window
 * stays resizable.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SetACL_Studio.Services.ModalWindow
{
    /// <summary>
    /// Interaction logic for ModalWindow.xaml.
    /// </summary>
    public partial class ModalWindow : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private readonly bool _hideMinMaxButtons;

        public ModalWindow(bool hideMinMaxButtons)
        {
            _hideMinMaxButtons = hideMinMaxButtons;
            InitializeComponent();
        }

        /// <summary>
        /// The window handle exists from here on, so the style can be changed before the window shows.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            if (_hideMinMaxButtons)
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~(WS_MAXIMIZEBOX | WS_MINIMIZEBOX));
            }
        }
    }
}
