#region references
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.UI.Controls.Contacts;
using ZentaTor.BriraTia.UI.Controls.ContextMenu;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.UI.Controls;
using Microsoft.Office.Interop.Outlook;
using ZentaTor.Localization;
using ZentaTor.BriraTia.Model;
using Outlook = Microsoft.Office.Interop.Outlook;
#endregion
namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
	#region OrganizingEntryContextMenuPresenter
	/// <summary>
	/// The context menu presenter for an intialized entry
	/// </summary>
	internal class OrganizingEntryContextMenuPresenter : EntryContextMenuPresenter
	{
		#region overriden methods
		#region OnPopulateMenu
		/// <summary>
		/// Populates the menu
		/// </summary>
		protected override void OnPopulateMenu()
		{
			// The base items are added first, so the manage group always follows them.
			base.OnPopulateMenu();
			List<MenuItemInformation> managementMenuItems = EntryPresenter.ManagementMenuItems;
			// The group is added only when there are actions, so an empty list leaves no bare
			// "manage" header in the menu.
			if (managementMenuItems.Count > 0)
			{
				MenuGroup manageGroup = Menu.Groups.Add(LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_ManageContact"], "manage");
				ToolStripItem item;
				foreach (MenuItemInformation managementMenuItem in managementMenuItems)
				{
					// The cast to Image selects the overload that takes an icon, since a bare null
					// could fit more than one; no icon is shown for management actions.
					item = manageGroup.Add(managementMenuItem.Caption, (Image)null, managementMenuItem.OnClick);
					// The enabled state is copied once, when the menu is populated.
					item.Enabled = managementMenuItem.Enabled;
				}
			}
		}
		#endregion
		#endregion
		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="model">the model of user interface</param>
		/// <param name="contact">the contact on which the context menu works</param>
		public OrganizingEntryContextMenuPresenter(IPhoneStarHost model, IContact contact)
			: base(model, contact)
		{
		}
	}
	#endregion
	#region SimpleEntryPresenter
	/// <summary>
	/// The Presenter for the SimpleEntry view
	/// </summary>
	internal class SimpleEntryPresenter : EntryPresenterBase
	{
		#region EntryView
		/// <summary>
		/// Gets the presented entry
		/// </summary>
		public ISimpleContactEntry Entry
		{
			get
			{
				return (ISimpleContactEntry)base.Entry;
			}
		}
		/// <summary>
		/// Gets the view
		/// </summary>
		public new EntryView View
		{
			get
			{
				// This relies on ViewFactoryMethod creating an EntryView.
				return (EntryView)base.View;
			}
		}
		#endregion
		#region ViewFactoryMethod
		/// <summary>
		/// Obtains the instance of the SimpleEntryView
		/// </summary>
		/// <returns>The SimpleEntryView instance</returns>
		protected override UserControl ViewFactoryMethod()
		{
			return new EntryView();
		}
		#endregion
		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="AEntry">The entry to present</param>
		/// <param name="AModel">The model on the front of the user interface</param>
		public SimpleEntryPresenter(ISimpleContactEntry AEntry, IPhoneStarHost AModel)
			: base(AEntry, AModel)
		{
		}
		#region overrides
		/// <summary>
		/// Updates the caption of the entry
		/// </summary>
		public override void UpdateView()
		{
			base.UpdateView();
			// The result reads "title: value"; a localized title "Phone" and a Field of "123" give
			// "Phone: 123".
			View.Text = LanguageManager.Instance.CurrentLanguage[Entry.EntryTitle_LocalizationID] + ": " + Entry.Field;
			// The tooltip repeats the caption, so it must be set after Text.
			View.Hint = View.Text;
		} 
		#endregion
	}
	#endregion
}
