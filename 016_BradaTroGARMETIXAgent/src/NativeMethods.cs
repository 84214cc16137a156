/*
 * Declares the user32 functions, constants and structures used to read another window's style and
 * placement, bring it to the front, and send it a message registered under a shared name.
 * RegisterWindowMessage is the only wrapper with a body; the rest are direct imports whose results
 * the caller has to check.
 */
using System;
using System.Runtime.InteropServices;

namespace BradaTro.GARMETIX.Agent
{
    /// <summary>
    /// user32 calls App uses to find and signal an already-running instance.
    /// </summary>
    internal static class NativeMethods
    {
        [Flags]
        internal enum Styles : long
        {
            WS_DLGFRAME = 0x00400000
        }

        internal enum GetWindowLongIndex
        {
            GWL_STYLE = -16
        }

        internal enum ShowWindowValues
        {
            SW_SHOWNORMAL = 1
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct WINDOWPLACEMENT
        {
            /// <summary>
            /// Must be set to the struct's size (Marshal.SizeOf) before calling GetWindowPlacement,
            /// which fails otherwise.
            /// </summary>
            public int length;
            public int flags;
            public int showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        /// <summary>
        /// Registers the message named by the formatted string; every process passing the same name gets the same id.
        /// </summary>
        internal static int RegisterWindowMessage(string format, params object[] args)
        {
            // Registered ids lie between 0xC000 and 0xFFFF, so the cast to int keeps them
            // positive; zero means registration failed.
            return (int)RegisterWindowMessageW(string.Format(format, args));
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessageW(string lpString);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        internal static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Exported only by 64-bit user32, so in a 32-bit process this throws
        /// EntryPointNotFoundException and GetWindowLong must be used there instead.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        internal static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessageW(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Posts the show request to the window's thread and returns without waiting, so a hung
        /// target does not block the caller.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Windows can refuse the switch under its foreground rules, and in that case this returns
        /// false.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
