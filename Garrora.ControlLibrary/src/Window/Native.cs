/*
 * Declares the user32 functions, the message and command codes, and the structures used to send
 * window commands and to find the monitor a window is on.
 */
using System;
using System.Runtime.InteropServices;

namespace Garrora.ControlLibrary.Window
{
    /// <summary>
    /// user32 calls the window commands and GarroraBaseWindow make on a window handle.
    /// </summary>
    public static class Native
    {
        public const int WM_SYSCOMMAND = 0x0112;

        public const int SC_MINIMISE = 0xF020;
        public const int SC_MAXIMISE = 0xF030;
        public const int SC_RESTORE = 0xF120;

        public const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        [DllImport( "user32.dll", CharSet = CharSet.Auto )]
        public static extern IntPtr SendMessage( IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam );

        [DllImport( "user32.dll" )]
        public static extern IntPtr MonitorFromWindow( IntPtr hwnd, int dwFlags );

        [DllImport( "user32.dll", CharSet = CharSet.Auto )]
        [return: MarshalAs( UnmanagedType.Bool )]
        public static extern bool GetMonitorInfo( IntPtr hMonitor, ref MONITORINFO lpmi );

        [StructLayout( LayoutKind.Sequential )]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// GetMonitorInfo reads cbSize to learn the structure's size, so cbSize must be set to
        /// Marshal.SizeOf of this structure before the call.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        public struct MONITORINFO
        {
            public int cbSize;
            /// <summary>
            /// rcMonitor covers the whole monitor, while rcWork leaves out the taskbar and docked
            /// bars; both are in device pixels.
            /// </summary>
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }
    }
}
