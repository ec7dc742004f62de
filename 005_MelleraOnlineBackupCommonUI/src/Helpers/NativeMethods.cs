/*
 * Win32 window functions, bound by name from user32 through P/Invoke.
 */
using System;
using System.Runtime.InteropServices;

namespace Mellera.OnlineBackup.CommonUI.Helpers
{
    /// <summary>
    /// user32 calls for AppHelper.BringWindowToFront (Windows only).
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The Unicode charset binds the wide FindWindowW; a null class name matches any class, and
        /// IntPtr.Zero means no window was found.
        /// </summary>
        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// True when the window is minimized.
        /// </summary>
        [DllImport("USER32.DLL")]
        internal static extern bool IsIconic(IntPtr hWnd);

        [DllImport("USER32.DLL")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("USER32.DLL")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
