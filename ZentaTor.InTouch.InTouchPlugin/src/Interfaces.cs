using ZentaTor.BriraTia.LogUtils;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;

namespace ZentaTor.InTouch.InTouchPlugin
{
	/// <summary>
	/// Categories of events that can be logged by the InTouchPlugin Addin.
	/// </summary>
	[EventLogCategory]
	public enum InTouchAddinLogCategories :short
	{
		/// <summary>
		/// Event log category for critical errors in the 
		/// addin model layer.
		/// </summary>
		CriticalModelError = 0,

		/// <summary>
		/// Event log category for critical errors in the  
		/// addin plugin layer.
		/// </summary>
		CriticalAddinError,
			
		/// <summary>
		/// Event log category for non critical events
		/// this should be used when the addin is
		/// in abnormal state, but not causing the 
		/// addin to become unstable.
		/// </summary>
		NonCriticalError,

		// Other names the plug-in uses for these categories.
		SystemError = CriticalAddinError, Misc = NonCriticalError, UiPresenters = NonCriticalError
	};

	/// <summary>
	/// Event ids of the plug-in's own log entries.
	/// </summary>
	public enum InTouchEventId
	{
		RuntimeErrorId = (int)InTouchEventIdOperation.UnexpectedException
	}

	/// <summary>
	/// Thrown when the plug-in's adapters or presenters are used out of turn.
	/// </summary>
	public class InTouchPluginException : System.Exception
	{
	}

	/// <summary>
	/// Dispatch interface for Outlook Application events, bound by this GUID; members are matched
	/// by DispId, so each DispId must stay exactly as declared.
	/// </summary>
	[ComImport]
	[Guid("0006302C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IOutlookApplicationEvents
	{
		[DispId(0xf002)]
		int ItemSend(object item, ref bool cancel);

		[DispId(0xf003)]
		int NewMail();
		[DispId(0xf004)]
		int Reminder(object item);
		[DispId(0xf005)]
		int OptionsPagesAdd(object pages);
		[DispId(0xf006)]
		int Startup();
		[DispId(0xf007)]
		int Quit();
		[DispId(0xfa6a)]
		int AdvancedSearchComplete(object searchObject);
		[DispId(0xfa6b)]
		int AdvancedSearchStopped(object searchObject);
		[DispId(0xfa90)]
		int MAPILogonComplete();
		/// <summary>
		/// NewMailEx passes the entry IDs as one string, marshalled as a BSTR.
		/// </summary>
		[DispId(0xfab5)]
		void NewMailEx([MarshalAs(UnmanagedType.BStr)] string entryIDCollection);
		[DispId(0xfb3e)]
		int AttachmentContextMenuDisplay(object commandBar, object attachmentSelection);
		[DispId(0xfb42)]
		void FolderContextMenuDisplay(object commandBar, object folder);
		[DispId(0xfb43)]
		void StoreContextMenuDisplay(object commandBar, object store);
		[DispId(0xfb44)]
		void ShortcutContextMenuDisplay(object commandBar, object shortcut);
		[DispId(0xfb40)]
		void ViewContextMenuDisplay(object commandBar, object view);
		[DispId(0xfb41)]
		void ItemContextMenuDisplay(object commandBar, object selection);
		[DispId(0xfba6)]
		void ContextMenuClose(Outlook.OlContextMenu contextMenu);
		[DispId(0xfba7)]
		void ItemLoad(object item);
		[DispId(0xfc01)]
		void BeforeFolderSharingDialog(object folderToShare, ref bool cancel);
	}
}
