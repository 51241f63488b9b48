/*
 * Holds the caption, click handler and enabled flag for one management menu item, as supplied by
 * entry presenters; all three can also be changed after construction.
 */
using System;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
	public class MenuItemInformation
	{
		private string												_caption;
		private EventHandler										_onClick;
		private bool												_enabled;

		public string												Caption			{ get { return _caption; } set { _caption = value; } }
		public EventHandler											OnClick			{ get { return _onClick; } set { _onClick = value; } }
		public bool													Enabled			{ get { return _enabled; } set { _enabled = value; } }

		public MenuItemInformation(string ACaption, EventHandler AOnClick, bool AEnabled)
		{
			_caption = ACaption;
			_onClick = AOnClick;
			_enabled = AEnabled;
		}
	}
}
