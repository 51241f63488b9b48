/*
 * Declares the Win32 interop that is used to host a control inside another process's window. The
 * file holds a move callback delegate, the RECT layout, the GetWindow relation codes, ShowWindow
 * commands, and P/Invoke signatures for user32 window lookup, reparenting, placement and
 * coordinate conversion.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace ZentaTor.BriraTia.UI.Controls.Panel.PanelDocker
{
    /// <summary>
    /// Raised by EmbeddedUserControl when the hook reports that the host window moved or resized.
    /// </summary>
    public delegate void MoveEventHandler(int x, int y);

    /// <summary>
    /// Sequential layout keeps the four ints in Win32 RECT order, so GetWindowRect can fill the
    /// struct directly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public static class WindowsConstants
    {
        /// <summary>
        /// These values are the uCmd codes that GetWindow takes to walk to the next sibling, the
        /// owner or the first child.
        /// </summary>
        public const uint GW_HWNDNEXT = 2;
        public const uint GW_OWNER = 4;
        public const uint GW_CHILD = 5;
    }

    /// <summary>
    /// The user32 functions PanelDock and EmbeddedUserControl use.
    /// </summary>
    public static class WindowsAPIImports
    {
        public enum ShowWindowStyle
        {
            /// <summary>
            /// These values are the nCmdShow codes that ShowWindow takes to hide or show a window.
            /// </summary>
            SW_HIDE = 0,
            SW_SHOW = 5
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, ShowWindowStyle nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        /// <summary>
        /// The StringBuilder must have room for at least nMaxCount characters, because the class
        /// name is written into it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out IntPtr lpdwProcessId);

        /// <summary>
        /// The point is converted in place from the window's client coordinates to screen
        /// coordinates.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, ref Point lpPoint);
    }
}
