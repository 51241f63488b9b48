/*
 * Docks a WinForms user control beside the message pane of an Outlook Explorer window by
 * reparenting its native handle and moving windows through Win32 calls and a native helper
 * library. CreateDocking keeps one PanelDock per Explorer in a static dictionary and calls Dock,
 * which finds the main window handle, registers it with the native library (getting the slot index
 * later passed to SetNewWidth, Lock and RemoveExplorer) and installs one thread hook shared by all
 * instances. RetryFindChildWindows looks up the message pane and calls RealInject, which reparents
 * the control and calls ResizeWindows; Show, Hide and UnDock then widen or shrink that pane by the
 * control's width. RemoveDocking drops the dictionary entry before UnDock, so through that path
 * the hook is released only with the last docking. WindowsTools supplies the breadth-first child
 * window search and the rectangle helpers.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Text;
using ZentaTor.BriraTia.LogUtils;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.Panel.PanelDocker
{
	/// <summary>
	/// Docks a side bar control into an Outlook explorer window.
	/// </summary>
	public class PanelDock
	{
        /// <summary>
        /// Native helpers: AddNewExplorer returns a slot index, with -1 reported as failure by
        /// AddExplorerWndInfo, and the remaining calls take that index to address the same explorer
        /// entry.
        /// </summary>
        [DllImport("WindowController.dll")]
        private static extern bool SetHook(uint AThreadID);
        [DllImport("WindowController.dll")]
        private static extern bool UnHook();
        [DllImport("WindowController.dll")]
        private static extern int AddNewExplorer(IntPtr AMainWinHandle, IntPtr ADestHandle, int AWidth);
        [DllImport("WindowController.dll")]
        private static extern void RemoveExplorer(int AIndex);
        [DllImport("WindowController.dll")]
        private static extern void SetNewWidth(int AExplorerIndex, int AWidth);
        [DllImport("WindowController.dll")]
        private static extern void Lock(int AIndex, bool AIsLocked);

        /// <summary>
        /// Holds one PanelDock per Explorer; CreateDocking refuses an explorer already present, and
        /// RemoveDocking removes the entry before calling UnDock.
        /// </summary>
        private static OutlookExplorerDictionary<PanelDock> _instances = new OutlookExplorerDictionary<PanelDock>();
        /// <summary>
        /// Shared by all instances so SetHook runs only once, for the thread of the first main
        /// window docked; UnDock clears it when no instances remain.
        /// </summary>
        private static bool _hooked;

        private bool _visible;
        /// <summary>
        /// Slot returned by AddNewExplorer, kept for SetNewWidth, Lock and RemoveExplorer on this
        /// docking.
        /// </summary>
        private int _index;
        private IntPtr _MainWinHandle = IntPtr.Zero;
        /// <summary>
        /// Set by RetryFindChildWindows; ResizeWindows, Hide and UnDock move this window relative
        /// to _MainWinHandle.
        /// </summary>
        private IntPtr _MessagePaneHandle = IntPtr.Zero;
        private IntPtr _MessagePaneChildHandle = IntPtr.Zero;
        private EmbeddedUserControl _SideBarControl;
        
        #region Useful static methods
        /// <summary>
        /// Attempts to dock the sidebar in the given explorer
        /// </summary>
        /// <returns>A new sidebar instance if successfull, otherwise null</returns>
        public static PanelDock CreateDocking(global::Microsoft.Office.Interop.Outlook.Explorer AExplorer, EmbeddedUserControl ASideBarControl)
        {
            // A null explorer, a duplicate explorer and a failed Dock all end at the final return
            // null.
            if (AExplorer != null)
            {
                if (!_instances.ContainsKey(AExplorer))
                {
                    PanelDock sideBar = new PanelDock();
                    // The instance is recorded only when Dock succeeds, so a failed attempt leaves
                    // the explorer free for a later CreateDocking.
                    if (sideBar.Dock(AExplorer, ASideBarControl))
                    {
                        _instances.Add(AExplorer, sideBar);
                        return sideBar;
                    }
                }
                else
                {
                    LogError(String.Format("Attempt to call CreateDocking more than once for same Explorer! Explorer caption: {0}",
                        AExplorer.Caption));
                }
            }
            else
            {
                LogError("call CreateDocking with null AExplorer argument");
            }
            return null;
        }

		// remove a docking
		public static void RemoveDocking(global::Microsoft.Office.Interop.Outlook.Explorer explorer) 
		{
			if (explorer != null) 
			{
				if (_instances.ContainsKey(explorer)) 
				{
					// The entry is removed before UnDock so that UnDock's count check sees zero
					// when this was the last docking and releases the shared hook.
					PanelDock dock = _instances[explorer];
					_instances.Remove(explorer);
					dock.UnDock();
				}
			}
			else
			{
				LogError("Explorer is null at RemoveDocking");
			}
		}
		
		#endregion

        #region Instance Methods

        protected virtual bool Dock(global::Microsoft.Office.Interop.Outlook.Explorer AExplorer, EmbeddedUserControl ASideBarControl)
        {
            // A non-null _SideBarControl marks a docked instance; UnDock resets it to null.
            if (_SideBarControl != null)
                throw new Exception("Allready docked! PanelDocker.Dock was called twice w/o UnDock");
            if (ASideBarControl == null)
                throw new ArgumentNullException("ASideBarControl");

            _SideBarControl = ASideBarControl;
            _SideBarControl.PanelDockManager = this;
            
            try
            {
                if (AExplorer != null)
                    _MainWinHandle = GetOutlookWindow(AExplorer);

                if (_MainWinHandle == IntPtr.Zero)
                {
                    LogWarning("Explorer is null. Trying to find Main Window handle by class name");
                    // Fallback searches breadth-first from the desktop and takes the first window
                    // whose class matches, compared case-insensitively.
                    _MainWinHandle = WindowsTools.GetChildWindowByClass(WindowsAPIImports.GetDesktopWindow(), "rctrl_renwnd32");

					// X8 formats the handle as eight hexadecimal digits.
					LogWarning("_MainWinHandle (by rctrl_renwnd32 class) = " + _MainWinHandle.ToString("X8"));
                }

                if (_MainWinHandle == IntPtr.Zero)
                {
                    LogError("Couldn't dock InTouchPanel. Main Window handle is null");
                    return false;
                }

                // Reading _SideBarControl.Handle here creates the control's native window if it
                // does not exist yet, so the native side gets a real handle and width.
                AddExplorerWndInfo();

				// set windows message hook
				if (!_hooked)
				{
					// The hook is set for the thread that owns the main window, not the calling
					// thread.
					uint tid = WindowsTools.GetWindowThreadID(_MainWinHandle);
					bool ret = SetHook(tid);
					if (!ret)
					{
						LogError("Set Window hook failed");
					}
					// Set even when SetHook fails, so no later Dock tries to hook again.
					_hooked = true;
				}

                return true;
            }
            catch (Exception ex)
            {
                LogError("Unhandled exception when embedding Panel in Outlook: " + ex.ToString());
            }
            return false;
        }

        private void RealInject()
        {
            // Reparents the control into the main window first, so the coordinates ResizeWindows
            // computes relative to that window apply to it.
            WindowsAPIImports.SetParent(_SideBarControl.Handle, _MainWinHandle);
            _visible = true;
            ResizeWindows();
        }

        /// <summary>
        /// Looks up the message pane again and injects the side bar next to it
        /// </summary>
        public void RetryFindChildWindows(IntPtr AProbablyMsgPaneWnd)
        {
            try
            {
                if (_SideBarControl == null)
                {
                    LogError("_SideBarControl is null");
                    return;
                }

                // The pane is searched beneath the main window by MessagePaneClass, breadth-first,
                // taking the first match.
                _MessagePaneHandle = WindowsTools.GetChildWindowByClass(_MainWinHandle, MessagePaneClass);

                RealInject();

            }
            catch (Exception ex)
            {
                LogError("Exception in PanelDock.RetryFindChildWindows: " + ex);
            }
        }

        private void AddExplorerWndInfo()
        {
            // Returns -1 when the native side has no free slot; _index then holds -1.
            _index = AddNewExplorer(_MainWinHandle, _SideBarControl.Handle, _SideBarControl.Width);
            if (_index == -1)
            {
                LogError("Out of Shared memory. It looks like more than 100 explorers were opened.");
            }
        }

        #endregion
        
        #region Visibility

        public void Show()
        {
            if (_SideBarControl == null)
                throw new Exception("Call CreateDocking first");

            // Acts only when hidden, so repeated Show calls do not shrink the message pane again.
            if (!_visible)
            {
                WindowsAPIImports.ShowWindow(_SideBarControl.Handle, WindowsAPIImports.ShowWindowStyle.SW_SHOW);
                ResizeWindows();
                _visible = true;
            }
        }

        public void Hide()
        {
            if (_SideBarControl == null)
                throw new Exception("Call CreateDocking first");

            if (_visible)
            {
                WindowsAPIImports.ShowWindow(_SideBarControl.Handle, WindowsAPIImports.ShowWindowStyle.SW_HIDE);

                // Rectangle is relative to the main window's client origin, matching the
                // coordinates MoveWindow expects for a child.
                Rectangle rc = WindowsTools.GetParentRelWindowRect(_MessagePaneHandle, _MainWinHandle);

                // Widens the pane by the control's width, undoing the shrink done in
                // ResizeWindows: a pane cut from 800 to 600 by a 200-wide control returns to 800.
                WindowsAPIImports.MoveWindow(_MessagePaneHandle, rc.Left, rc.Top, rc.Width + _SideBarControl.Width, rc.Height, true);
                
                _visible = false;
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                // The setter only delegates; the field changes inside Show or Hide.
                if (value)
                    Show();
                else
                    Hide();
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Private so instances are made only through CreateDocking.
        /// </summary>
        private PanelDock()
        {
        }

        public virtual void UnDock()
        {
            try
            {
				// Zero here means RemoveDocking already removed the last entry, so the hook shared
				// by all dockings can go.
				if (_instances.Count == 0)
				{
					UnHook();
					_hooked = false;
				}
                RemoveExplorer(_index);
                WindowsAPIImports.ShowWindow(_SideBarControl.Handle, WindowsAPIImports.ShowWindowStyle.SW_HIDE);

				SetNewWidth(_index, 0);

                // A zero parent handle detaches the control from the Outlook window and makes the
                // desktop its parent.
                WindowsAPIImports.SetParent(_SideBarControl.Handle, IntPtr.Zero);

				Rectangle rc = WindowsTools.GetParentRelWindowRect(_MessagePaneHandle, _MainWinHandle);
				// The pane was shrunk only while the side bar was visible, so it is widened back
				// only in that case.
				if (_visible)
					WindowsAPIImports.MoveWindow(
						_MessagePaneHandle, 
						rc.Left, rc.Top, //Left, Top, 
						rc.Width + _SideBarControl.Width, rc.Height, // Width, Height, 
						true);

                // After this, Show and Hide throw, and Dock may run again on this instance.
                _SideBarControl = null;
            }
            catch (Exception ex)
            {
                LogError("Unhandled exception when unhooking and hiding Panel: " + ex.ToString());
            }
        }
        
        public void ResizeWindows()
        {
            // The Lock(true) and Lock(false) calls bracket the two window moves.
            SetNewWidth(_index, _SideBarControl.Width);
            Lock(_index, true);

            // Example: pane relative rect Left 0, Width 1000, control width 250 gives a pane width
            // of 750, and the control goes to rc.Right - 250 = 750; rc is measured before the
            // shrink, so the control fills the strip the pane gave up.
            Rectangle rc = WindowsTools.GetParentRelWindowRect(_MessagePaneHandle, _MainWinHandle);

            WindowsAPIImports.MoveWindow(_MessagePaneHandle,
                rc.Left, rc.Top, //Left, Top, 
                rc.Width - _SideBarControl.Width, rc.Height, // Width, Height, 
                true);

			if (_SideBarControl != null) {
				WindowsAPIImports.MoveWindow(_SideBarControl.Handle,
					rc.Right - _SideBarControl.Width, rc.Top,
					_SideBarControl.Width, rc.Height,
					true);
			}

            Lock(_index, false);
        }

        protected virtual string MessagePaneClass
        {
            get { return "rctrl_renwnd32"; }
        }

        /// <summary>
        /// IOleWindow.GetWindow supplies the explorer's top-level window handle; hWnd stays zero
        /// when the object does not implement it.
        /// </summary>
        public static IntPtr GetOutlookWindow(object AExplorer)
        {
            IntPtr hWnd = IntPtr.Zero;
            IOleWindow oleWindow = AExplorer as IOleWindow;
            if (oleWindow != null)
            {
                oleWindow.GetWindow(out hWnd);
            }
            else
            {
                LogWarning("Could not cast Outlook.Explorer to IOleWindow");
            }
            return hWnd;
        }

        #endregion

        #region Log
        public static void LogInfo(string AMessage)
        {
            Log(AMessage, EventLogEntryType.Information);
        }

        public static void LogWarning(string AMessage)
        {
            Log(AMessage, EventLogEntryType.Warning);
        }

        public static void LogError(string AMessage)
        {
            Log(AMessage, EventLogEntryType.Error);
        }

        /// <summary>
        /// Every level goes to the same application log with a fixed detail level, category and
        /// event id; only the entry type differs.
        /// </summary>
        private static void Log(string AMessage, EventLogEntryType AType)
        {
            InTouchApplicationLog.WriteEntry(AMessage,
                LogDetailLevel.Normal,
                InTouchLogCategory.Service,
                InTouchEventIdOperation.StartServiceOperation,
                AType);
        }

        #endregion
	}
    #region Windows Tools Class
    public static class WindowsTools
    {
        /// <summary>
        /// Breadth-first search: each pass checks one level of windows and gathers their children
        /// as the next level, so a shallower match wins; returns IntPtr.Zero once a level has no
        /// windows left.
        /// </summary>
        public static IntPtr GetChildWindowByClass(IntPtr AParentWnd, string AClassName)
        {
            List<IntPtr> res = WindowsTools.GetChildWindows(AParentWnd);
			while (res.Count > 0)
            {
				// check if any window of the current level is of class AClassName,
				// collecting the next level of child windows on the way
				List<IntPtr> children = new List<IntPtr>();

				foreach (IntPtr child in res)
                {
					string class1 = WindowsTools.GetWndClassName(child);
					if (string.Compare(class1, AClassName, true) == 0)
					{
						return (child);
					}
					// Children are queued only for windows that did not match, and the loop
					// returns on the first match within a level.
					List<IntPtr> next = WindowsTools.GetChildWindows(child);

					children.AddRange(next);
				}
				res = children;
            }
			return IntPtr.Zero;
        }

        /// <summary>
        /// Lists only direct children: GW_CHILD gives the first, and GW_HWNDNEXT walks its siblings
        /// until it returns zero.
        /// </summary>
        public static List<IntPtr> GetChildWindows(IntPtr parent)
        {
            List<IntPtr> result = new List<IntPtr>();
            
			// try to get first child
			IntPtr child = WindowsAPIImports.GetWindow(parent, WindowsConstants.GW_CHILD);
            if (IntPtr.Zero != child)
            {
                result.Add(child);

                // try to get next child
				IntPtr next_child = WindowsAPIImports.GetWindow(child, WindowsConstants.GW_HWNDNEXT);
                
				while (IntPtr.Zero != next_child)
                {
					result.Add(next_child);

					next_child = WindowsAPIImports.GetWindow(next_child, WindowsConstants.GW_HWNDNEXT);
                }
            }
            
			return result;
        }

        public static string GetWndClassName(IntPtr AHWnd)
        {
            if (AHWnd == IntPtr.Zero)
				throw new Exception("Window handle is empty");

			// A 100-character buffer; longer class names come back truncated, and a zero return
			// from GetClassName gives null.
			StringBuilder className = new StringBuilder(100);
			if (WindowsAPIImports.GetClassName(AHWnd, className, className.Capacity) == IntPtr.Zero)
				return null;

			return className.ToString();
        }

        /// <summary>
        /// GetWindowRect wrapper returning a Rectangle
        /// </summary>
        public static Rectangle GetWindowRect(IntPtr hWnd)
        {
			RECT rc;
			WindowsAPIImports.GetWindowRect(hWnd, out rc);
			// RECT holds edges, and Rectangle holds origin and size: Left 10, Right 110 gives X
			// 10, Width 100.
			return new Rectangle(rc.Left, rc.Top, rc.Right - rc.Left, rc.Bottom - rc.Top);
        }
        /// <summary>
        /// GetWindowThreadProcessId wrapper returning the thread id
        /// </summary>
        internal static uint GetWindowThreadID(IntPtr AHwnd)
        {
            IntPtr pid;
			// Returns the thread id; the process id output is discarded.
			return WindowsAPIImports.GetWindowThreadProcessId(AHwnd, out pid);
        }
        
        internal static Rectangle GetParentRelWindowRect(IntPtr _WindowHandle, IntPtr _ParentWinHandle)
        {
            Rectangle res = WindowsTools.GetWindowRect(_WindowHandle);
            Point pt = Point.Empty;
            // ClientToScreen on (0,0) gives the parent's client origin on screen; subtracting it
            // makes the rectangle parent-relative: a window at screen (300,200) with client origin
            // (100,50) becomes (200,150).
            WindowsAPIImports.ClientToScreen(_ParentWinHandle, ref pt);
            res.Offset(-pt.X, - pt.Y);
            return res;
        }
        
        internal static IntPtr GetParentWindow(IntPtr AhWnd)
        {
            // GW_OWNER returns the owner window, which is zero for an unowned window.
            return WindowsAPIImports.GetWindow(AhWnd, WindowsConstants.GW_OWNER);
        }
    }
    #endregion
}
