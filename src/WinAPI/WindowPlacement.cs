/*
 * Reads and sets a window's placement (normal position, minimized or maximized state) through
 * user32, so that it can be stored at close and restored at the next start.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SetACL_Studio.WinAPI
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }

    public static class WindowPlacement
    {
        const int SW_SHOWNORMAL = 1;
        const int SW_SHOWMINIMIZED = 2;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        public static WINDOWPLACEMENT GetPlacement(Window window)
        {
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            GetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
            return placement;
        }

        /// <summary>
        /// A window closed while minimized comes back in its normal state.
        /// </summary>
        public static void SetPlacement(Window window, WINDOWPLACEMENT placement)
        {
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.flags = 0;
            if (placement.showCmd == SW_SHOWMINIMIZED)
                placement.showCmd = SW_SHOWNORMAL;
            SetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
        }
    }
}
