/*
 * Passes the call-view button that was clicked to click handlers. The value is set once, at
 * construction.
 */
using System;
using System.Windows.Forms;

using ZentaTor.Localization;

using ZentaTor.BriraTia.Utils;


namespace ZentaTor.BriraTia.UI.Controls.Calls
{
	public class CallViewClickEventArgs : EventArgs
	{
		private CallViewButtonsEnum _clicked;

		public CallViewButtonsEnum Clicked { get { return _clicked; } }

		public CallViewClickEventArgs( CallViewButtonsEnum clicked )
		{
			_clicked = clicked;
		}
	}
}
