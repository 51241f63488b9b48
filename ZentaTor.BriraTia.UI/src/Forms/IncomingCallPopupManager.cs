/*
 * Keeps the incoming call popups on screen and stacks them. A new call goes to the front of the
 * list and every popup is renumbered, so the newest takes slot 1 and older ones move outward.
 * Cancelling one closes the gap; clicking any disposes all and forwards the click.
 */
using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.UI.Controls;

namespace ZentaTor.BriraTia.UI.Forms
{
	public class IncomingCallPopupManager
	{
		public PositionEnum Position
		{
			get { return _position; }
			set { _position = value; }
		}

		public event EventHandler PopupClick;

		public void NewCall(
			string name,
			string number )
		{
			IncomingCallPopup popup = new IncomingCallPopup();
			popup.ContactName = name;
			popup.ContactNumber = number;
			popup.Cancelled += new EventHandler( pop_Cancelled );
			popup.Clicked += new EventHandler( pop_Clicked );
			_calls.Insert( 0, popup );
			// The popup's slide corner is taken from Position here. The _update call that follows only changes
			// its slot number.
			popup.SlideIn( _position );
			_update();
		}

		private void pop_Clicked( object sender, EventArgs e )
		{
			foreach ( IncomingCallPopup pop in _calls )
			{
				pop.Dispose();
			}
			if ( PopupClick != null )
			{
				PopupClick( this, e );
			}
		}

		private void pop_Cancelled( object sender, EventArgs e )
		{
			// Renumbering gives the remaining popups smaller slots; popups in slots 1 to 3 become
			// 1 and 2 when the first is cancelled.
			_calls.Remove( sender as IncomingCallPopup );
			_update();
		}

		private void _update()
		{
			int i = 1;
			foreach ( IncomingCallPopup pop in _calls )
			{
				pop.SlideIn( _position, i, true );
				i++;
			}
		}

		public IncomingCallPopupManager()
		{
			this._calls = new List<IncomingCallPopup>();
		}

		private List<IncomingCallPopup> _calls;
		private PositionEnum _position = PositionEnum.locRight | PositionEnum.locTop;
	}
}
