/*
 * Gathers Win32 constants and user32 declarations for sending or posting window messages, playing
 * a beep, and showing or positioning windows without activating them.
 */
using System;
using System.Runtime.InteropServices;

namespace ZentaTor.BriraTia.UI
{
    internal static class NativeMethods
    {
        /// <summary>
        /// HWND_TOPMOST is -1 and must be converted with new IntPtr(-1) before it is passed as
        /// hWndInsertAfter to SetWindowPos.
        /// </summary>
        internal const int HWND_TOPMOST = -1;
        internal const int SWP_NOACTIVATE = 0x0010;
        internal const int SW_SHOWNOACTIVATE = 8;

        /// <summary>
        /// MessageBeep takes these MessageBox style values to pick a system sound, and MB_OK gives
        /// the default beep.
        /// </summary>
        internal const uint MB_OK = 0x00000000;
        internal const uint MB_ICONHAND = 0x00000010;
        internal const uint MB_ICONQUESTION = 0x00000020;
        internal const uint MB_ICONEXCLAMATION = 0x00000030;
        internal const uint MB_ICONASTERISK = 0x00000040;

        internal const uint WM_PAINT = 0x000F;
        internal const uint WM_KEYDOWN = 0x0100;
        internal const uint WM_KEYUP = 0x0101;
        internal const uint WM_CHAR = 0x0102;
        internal const uint WM_HSCROLL = 0x0114;
        internal const uint WM_VSCROLL = 0x0115;
        internal const uint WM_MOUSEMOVE = 0x0200;
        internal const uint WM_LBUTTONDOWN = 0x0201;
        internal const uint WM_LBUTTONUP = 0x0202;
        internal const uint WM_RBUTTONDOWN = 0x0204;
        /// <summary>
        /// WM_LBUTTONDBLCLK is 0x0203, so in numeric order it sits between WM_LBUTTONUP and
        /// WM_RBUTTONDOWN.
        /// </summary>
        internal const uint WM_LBUTTONDBLCLK = 0x0203; 
        internal const uint WM_MOUSELEAVE = 0x02A3;

        internal const uint WM_PRINT = 0x0317;

        /// <summary>
        /// Base values for private message ids, formed by adding an offset, for example WM_APP + 1
        /// is 0x8001.
        /// </summary>
        internal const uint WM_USER = 0x0400;
        internal const uint WM_APP = 0x8000;

        internal const uint EM_POSFROMCHAR = 0x00D6;

        /// <summary>
        /// These are long, so they must be converted to IntPtr for the lParam of WM_PRINT;
        /// PRF_CLIENT | PRF_ERASEBKGND is 0xC.
        /// </summary>
        internal const long PRF_CLIENT = 0x00000004L;
        internal const long PRF_ERASEBKGND = 0x00000008L;

        /// <summary>
        /// SendMessage waits until the target window procedure returns and passes back its result.
        /// </summary>
        [DllImport("USER32.DLL")]
        internal static extern int SendMessage(IntPtr hwnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// PostMessage only queues the message and returns at once, giving false if it could not be
        /// queued.
        /// </summary>
        [DllImport("USER32.DLL")]
        internal static extern bool PostMessage(IntPtr hwnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

        [DllImport("User32.dll")]
        internal static extern void MessageBeep(uint uType);

        [DllImport("User32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// uFlags combines SWP_ values, and SWP_NOACTIVATE leaves the currently active window
        /// active.
        /// </summary>
        [DllImport("User32.dll")]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
        int X, int Y, int cx, int cy, uint uFlags);
    }
}
