/*
 * Declares the COM IOleWindow interface for interop, exposing a window handle and a help mode
 * switch.
 */
using System;
using System.Runtime.InteropServices;

namespace ZentaTor.BriraTia.UI.Controls.Panel.PanelDocker
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000114-0000-0000-C000-000000000046")]
    public interface IOleWindow
    {
        /// <summary>
        /// Methods must stay in this order, because COM calls them by their position in the
        /// interface's method table.
        /// </summary>
        void GetWindow(out IntPtr phwnd);

        void ContextSensitiveHelp([In, MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
    }
}
