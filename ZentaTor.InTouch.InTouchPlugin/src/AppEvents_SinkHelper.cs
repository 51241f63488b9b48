/*
 * Attaches to Outlook's application object through a COM connection point and turns two of its
 * callbacks into .NET events. ConnectTo must run before any callback can arrive. After Advise,
 * Outlook calls the explicit interface methods, which cast the untyped COM arguments to interop
 * types and forward them to any subscriber.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ZentaTor.InTouch.InTouchPlugin
{
    /// <summary>
    /// Sink of Outlook's application events (Outlook 2007 and later): it advises Outlook's
    /// connection point for IOutlookApplicationEvents and passes the item context menu and the
    /// context menu close on as events. The other events are acknowledged and ignored.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AppEvents_SinkHelper : IOutlookApplicationEvents
    {
        /// <summary>
        /// Set by FindConnectionPoint in ConnectTo; null until then.
        /// </summary>
        private IConnectionPoint _connectionPoint;
        /// <summary>
        /// The cookie that Advise hands back, which identifies this sink's subscription on the
        /// connection point.
        /// </summary>
        private int _cookie;

        public event ItemContextMenu2007Delegate ItemContextMenuDisplay;
        public event ContextMenuCloseDelegate ContextMenuClose;

        public void ConnectTo(Outlook._Application application)
        {
            // The connection point is looked up by the GUID of the sink interface, so Outlook
            // calls this object through IOutlookApplicationEvents.
            Guid events_id = typeof(IOutlookApplicationEvents).GUID;
            ((IConnectionPointContainer)application).FindConnectionPoint(ref events_id, out _connectionPoint);
            _connectionPoint.Advise(this, out _cookie);
        }

        void IOutlookApplicationEvents.ItemContextMenuDisplay(object commandBar, object selection)
        {
            // With no subscriber the callback is dropped; the parameters arrive as object and are
            // cast to CommandBar and Selection for the delegate.
            if (ItemContextMenuDisplay != null)
            {
                ItemContextMenuDisplay((Office.CommandBar)commandBar, (Outlook.Selection)selection);
            }
        }

        void IOutlookApplicationEvents.ContextMenuClose(Outlook.OlContextMenu contextMenu)
        {
            if (ContextMenuClose != null)
            {
                // Converts Outlook's enum by its numeric value into the OlContextMenu type that
                // the delegate declares.
                ContextMenuClose((OlContextMenu)contextMenu);
            }
        }

        /// <summary>
        /// Each ignored callback returns 0 and leaves any ref cancel flag as Outlook passed it, so
        /// sending or the sharing dialog goes on unchanged.
        /// </summary>
        int IOutlookApplicationEvents.ItemSend(object item, ref bool cancel) { return 0; }
        int IOutlookApplicationEvents.NewMail() { return 0; }
        int IOutlookApplicationEvents.Reminder(object item) { return 0; }
        int IOutlookApplicationEvents.OptionsPagesAdd(object pages) { return 0; }
        int IOutlookApplicationEvents.Startup() { return 0; }
        int IOutlookApplicationEvents.Quit() { return 0; }
        int IOutlookApplicationEvents.AdvancedSearchComplete(object searchObject) { return 0; }
        int IOutlookApplicationEvents.AdvancedSearchStopped(object searchObject) { return 0; }
        int IOutlookApplicationEvents.MAPILogonComplete() { return 0; }
        void IOutlookApplicationEvents.NewMailEx(string entryIDCollection) { }
        int IOutlookApplicationEvents.AttachmentContextMenuDisplay(object commandBar, object attachmentSelection) { return 0; }
        void IOutlookApplicationEvents.FolderContextMenuDisplay(object commandBar, object folder) { }
        void IOutlookApplicationEvents.StoreContextMenuDisplay(object commandBar, object store) { }
        void IOutlookApplicationEvents.ShortcutContextMenuDisplay(object commandBar, object shortcut) { }
        void IOutlookApplicationEvents.ViewContextMenuDisplay(object commandBar, object view) { }
        void IOutlookApplicationEvents.ItemLoad(object item) { }
        void IOutlookApplicationEvents.BeforeFolderSharingDialog(object folderToShare, ref bool cancel) { }
    }
}
