/*
 * Declares delegate signatures for handling Outlook item context menu display and context menu
 * close events.
 */
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using AddinExpress.MSO;

namespace ZentaTor.InTouch.InTouchPlugin
{
	public delegate void ItemContextMenu2007Delegate(Microsoft.Office.Core.CommandBar commandBar, Microsoft.Office.Interop.Outlook.Selection selection);
	public delegate void ContextMenuCloseDelegate(OlContextMenu contextMenu);

}
