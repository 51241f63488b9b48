using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.Panel.PanelDocker {
	public class EmbeddedUserControl : UserControl {
		/// <summary>
		/// Registered by name, so every process using the same string gets the same message number.
		/// </summary>
		private int _CallWndProcRetMsg = WindowsAPIImports.RegisterWindowMessage("ZENTATOR_HOOK_CALLWNDPROCRET"); // Register a unique message num.
		private int _ParentNotifyMsg = WindowsAPIImports.RegisterWindowMessage("ZENTATOR_HOOK_PARENTNOTIFY");
		public MoveEventHandler Move;

		internal PanelDock PanelDockManager { get; set; }

		protected override void WndProc(ref Message m) {
			// Watch for window moves or resizes and then fire off a move notification...
			if (m.Msg == _CallWndProcRetMsg) {
				if (Move != null) {
					Move(0, 0);
				}
				Refresh();
			} else if (m.Msg == _ParentNotifyMsg && PanelDockManager != null) {
				// LParam of the parent-notify message is handed on unchanged for the child window
				// search.
				PanelDockManager.RetryFindChildWindows(m.LParam);
			}

			// Every message, including the two hook messages, still goes to the base handler after
			// the move and refresh work.
			base.WndProc(ref m);
		}
	}

}
