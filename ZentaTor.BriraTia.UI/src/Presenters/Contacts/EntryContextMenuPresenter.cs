/*
 * Builds the context menu for one contact entry. Each time the menu is populated, the three maps
 * are cleared. One menu group is then added per service type that has an available facility
 * consuming the entry, and each group is filled with one item per available action whose contact
 * entry is an ISimpleContactEntry. A click handler finds its action by looking up the clicked item
 * in _actionMap. EntryPresenter must be set before populating, because both steps read its Entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZentaTor.Localization;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.UI.Controls.ContextMenu;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;
using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
	public class EntryContextMenuPresenter : ContextMenuPresenterBase
	{
		/// <summary>
		/// Keyed by service type; its keys decide which groups _createMenuItems fills, so each
		/// service type gets at most one group per populate.
		/// </summary>
		private Dictionary<ServiceType, MenuGroup>			_menuGroups							= new Dictionary<ServiceType, MenuGroup>();
		private Dictionary<string, MenuGroup>				_menuGroupsByName					= new Dictionary<string, MenuGroup>();
		/// <summary>
		/// Maps each menu item back to the action it runs; the click handler reads it by sender
		/// instead of capturing the action in the lambda.
		/// </summary>
		private Dictionary<ToolStripItem, ActionBase>		_actionMap							= new Dictionary<ToolStripItem, ActionBase>();

		private	IEntryPresenter								_entryPresenter;

		private void _createGroups()
		{
			Menu.GroupMarginWidth				= 24;

			try
			{
			    foreach (ServiceType serviceType in Enum.GetValues(typeof(ServiceType)))
			    {
			        bool hasActions				= false;

			        IEnumerable<IFacility> facilities = Model.GetFacilitiesByServiceType(serviceType);
			        foreach (IFacility f in facilities)
			        {
			            // One available facility that consumes the entry is enough to create the
			            // group, so the scan stops at the first match.
			            if (f.Service.Status		== ServiceAvailabilityStatus.Available && f.Consumes(_entryPresenter.Entry))
			            {
			                hasActions			= true;
			                break;
			            }
			        }
			        if (hasActions)
			        {
			            MenuGroup group				= Menu.Groups.Add(_getLocalisedServiceType(serviceType), serviceType.ToString());
			            _menuGroups.Add(serviceType, group);
			            _menuGroupsByName.Add(group.Text, group);
			        }
			    }
			}
			catch (Exception ex)
			{
				// An exception ends group creation at that point; groups added before it stay in
				// place and still receive items.
				MessageBox.Show(ex.ToString());
			}
		}

		private void _createMenuItems()
		{
			ILanguage lm					= LanguageManager.Instance.CurrentLanguage;

			try
			{
			    foreach (ServiceType serviceType in _menuGroups.Keys)
			    {
			        List<ModelActionPair> actions	= Model.HelperFunctions.GetAvailableActions(_entryPresenter.Entry, serviceType);
			        foreach (ModelActionPair action in actions)
			        {
			            // Action pairs whose contact entry is not an ISimpleContactEntry get no
			            // menu item.
			            ISimpleContactEntry simpleContactEntry	= action.ContactEntry as ISimpleContactEntry;

			            if (simpleContactEntry != null)
			            {
			                ActionBase actionPresenter			= ActionFactory.CreateAction(action);

			                ToolStripItem item					= _menuGroups[serviceType].Add(
									actionPresenter.LocalizedDescription,
									null,
									(object sender, EventArgs e) => 
										{ 
											try
											{
												// A failing action is only written to the log, so
												// the error does not escape the click handler.
												_actionMap[sender as ToolStripItem].Invoke();
											}
											catch (Exception ex)
											{
												InTouchApplicationLog.WriteEntry(ex.ToString(), LogDetailLevel.Verbose, InTouchLogCategory.PhoneStar,
													InTouchEventIdOperation.Dev,
													System.Diagnostics.EventLogEntryType.Error);
											}
										} );

			                // Registered right after Add; the handler only runs on a later click,
			                // by which time this entry exists.
			                _actionMap.Add(item, actionPresenter);
			            }
			        }
			    }
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}

		protected override void OnPopulateMenu()
		{
			// Clearing first stops groups and items from an earlier popup from being added again,
			// which would make the dictionary Add calls throw on duplicate keys.
			_menuGroups.Clear();
			_menuGroupsByName.Clear();
			_actionMap.Clear();
			_createGroups();
			_createMenuItems();
			// The title comes from the contact passed to the base constructor, not from the
			// entry's own data.
			Menu.Title = Contact.Name.DisplayName;
		}

		public IEntryPresenter	EntryPresenter			{ get { return _entryPresenter; } set { _entryPresenter = value; } }

		public EntryContextMenuPresenter(IPhoneStarHost model, IContact contact)
			: base(model, contact)
		{}

		public override void CloseMenu()
		{
			// Releases the item-to-action references of the closed menu.
			_menuGroups.Clear();
			_menuGroupsByName.Clear();
			_actionMap.Clear();
		}
	}
}
