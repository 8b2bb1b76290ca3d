/*
 * Declares the user32, kernel32, psapi and gdi32 functions and the constants the program calls
 * through P/Invoke, in one static class with no state. Callers get raw Win32 behaviour: failure
 * shows up as false, zero or IntPtr.Zero, not as an exception. No declaration sets SetLastError,
 * so Marshal.GetLastWin32Error does not report these calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

// Windows API declarations used by the program.  Off Windows, App.config maps these DLLs to stubs/winapi.

namespace FFXISwitchMon
{
    public static class WinAPI
    {
        /// <summary>
        /// Standard message and system-command codes. This class declares no function that sends
        /// messages.
        /// </summary>
        public const int WM_SYSCOMMAND    = 0x0112;
        public const int WM_NCLBUTTONDOWN = 0x00A1;
        public const int SC_SIZE          = 0xF000;
        public const int SC_MOVE          = 0xF010;

        /// <summary>
        /// Subset of the SW_ values for ShowWindow. SW_RESTORE brings a minimized or maximized
        /// window back to its normal size and place.
        /// </summary>
        public enum ShowWindowFlags : int
        {
            SW_SHOWNORMAL    = 1,
            SW_SHOWMAXIMIZED = 3,
            SW_SHOW          = 5,
            SW_RESTORE       = 9
        }

        public enum RasterOperation : uint
        {
            /// <summary>
            /// Copies source pixels unchanged. StretchBlt scales them to the destination rectangle.
            /// </summary>
            SRCCOPY = 0x00CC0020
        }

        /// <summary>
        /// Return true to go on enumerating. lParam is the value passed to EnumWindows. The
        /// delegate must stay reachable until EnumWindows returns.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, int lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Returns 0 when the window has no parent or owner.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetParent(IntPtr hWnd);

        /// <summary>
        /// Copies at most nMaxCount characters including the terminator and returns the length
        /// copied, or 0 on failure. The StringBuilder's capacity must be at least nMaxCount.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// Returns the creating thread's id and writes the process id to lpdwProcessId.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Each attach with fAttach true needs a matching call with false to detach.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsZoomed(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, ShowWindowFlags nCmdShow);

        /// <summary>
        /// Returns IntPtr.Zero on failure. A handle it returns must be released with CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, int bInheritHandle, uint dwProcessId);

        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        /// <summary>
        /// Milliseconds since boot. As an int it turns negative after about 24.9 days.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetTickCount();

        /// <summary>
        /// cb and lpcbNeeded count bytes, not entries. For example, a 64-entry uint array gives cb
        /// 256.
        /// </summary>
        [DllImport("psapi.dll")]
        public static extern bool EnumProcessModules(IntPtr hProcess, [Out] uint[] lphModule, uint cb, out uint lpcbNeeded);

        /// <summary>
        /// nSize counts characters. Returns the length copied, or 0 on failure.
        /// </summary>
        [DllImport("psapi.dll")]
        public static extern uint GetModuleBaseName(IntPtr hProcess, IntPtr hModule, StringBuilder lpBaseName, uint nSize);

        [DllImport("gdi32.dll")]
        public static extern bool StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest,
            IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, RasterOperation dwRop);
    }
}
