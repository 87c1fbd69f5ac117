using System;
using System.Runtime.InteropServices;

namespace AlmeVio
{
    public static class StaticElements
    {
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private const int SW_RESTORE = 9;

        /// <summary>
        /// Restores another program's window and brings it to the front.
        /// </summary>
        public static void BringWindowForeground(IntPtr windowHandle)
        {
            ShowWindow(windowHandle, SW_RESTORE);
            SetForegroundWindow(windowHandle);
        }
    }
}
