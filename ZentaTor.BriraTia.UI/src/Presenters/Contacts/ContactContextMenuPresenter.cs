/*
 * Fills the shared grouped context menu for one contact each time the base class asks for it.
 * OnPopulateMenu resets the three dictionaries, then _createGroups adds a group for each service
 * type with an available facility that consumes one of the contact's entries, and _createMenuItems
 * adds an item per available action to those groups. Each item is mapped to its action so that one
 * click handler can find and run it.
 */
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.UI.Controls.ContextMenu;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;


namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    public class ContactContextMenuPresenter : ContextMenuPresenterBase
    {
        #region --Fields(Private)--
        /// <summary>
        /// Groups of the current showing, keyed by service type; _createMenuItems fills only these
        /// types.
        /// </summary>
        private Dictionary<ServiceType, MenuGroup> _menuGroups = new Dictionary<ServiceType, MenuGroup>();
        /// <summary>
        /// Maps each menu item to its action; the click handler looks the action up by the clicked
        /// item.
        /// </summary>
        private Dictionary<ToolStripItem, ActionBase> _actionMap = new Dictionary<ToolStripItem, ActionBase>();
        private Dictionary<string, MenuGroup> _menuGroupsByName = new Dictionary<string,MenuGroup>();
        #endregion

        #region --Constructors--
        public ContactContextMenuPresenter( IPhoneStarHost model, IContact contact ) : base( model, contact )
        {
        }
        #endregion

        #region --Procedures(Private)--
        private void _createGroups()
        {
            Menu.GroupMarginWidth = 24;
            List<IContactEntry> allContactEntries = Model.HelperFunctions.GetAllContactEntries( Contact );
            try
            {
                foreach (ServiceType type in Enum.GetValues(typeof(ServiceType)))
                {
                    bool hasActions = false;
                    IEnumerable<IFacility> facilities = Model.GetFacilitiesByServiceType( type );
                    // A type qualifies at the first facility with an Available service that
                    // consumes any entry, and both breaks stop there. With two facilities and
                    // three entries, a match on the first pair skips the other five checks.
                    foreach( IFacility facility in facilities )
                    {
                        foreach(IContactEntry c in allContactEntries)
                        {
                            if (facility.Service.Status == ServiceAvailabilityStatus.Available && facility.Consumes(c))
                            {
                                hasActions = true;
                                break;
                            }
                        }
                        if (hasActions) break;
                    }
                    if(hasActions)
                    {
                        // The caption lookup throws for a type with no localisation key, and Add
                        // on _menuGroupsByName throws if two captions match. Either way the catch
                        // shows the error and later types get no group. The second argument is the
                        // type's name, the same key under which the base class stores that type's
                        // image.
                        MenuGroup grp = Menu.Groups.Add(_getLocalisedServiceType(type), type.ToString());
                        _menuGroups.Add(type, grp);
                        _menuGroupsByName.Add(grp.Text, grp);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        private void _createMenuItems()
        {
            try
            {
                Model.HelperFunctions.GetAllContactEntries( Contact);
                foreach ( ServiceType serviceType in _menuGroups.Keys)
                {
                    List<ModelActionPair> actions = Model.HelperFunctions.GetAvailableActions(Contact, serviceType);
                    foreach( ModelActionPair pair in actions)
                    {
                        // Pairs whose entry is not an ISimpleContactEntry produce no item.
                        ISimpleContactEntry entry = pair.ContactEntry as ISimpleContactEntry;
                        if (null != entry)
                        {
                            ActionBase action = Actions.ActionFactory.CreateAction(pair);
                            // The handler reads _actionMap only at click time, so the mapping
                            // added just after Add is in place before any click.
                            ToolStripItem item = _menuGroups[serviceType].Add(action.LocalizedDescription, null, (sender, e) =>
                                {
                                    try
                                    {
                                        // Errors from an action are logged rather than shown.
                                        _actionMap[sender as ToolStripItem].Invoke();
                                    }
                                    catch (Exception ex)
                                    {
                                        LogUtils.InTouchApplicationLog.WriteEntry( ex.ToString(), LogUtils.LogDetailLevel.Low, LogUtils.InTouchLogCategory.UIFramework, LogUtils.InTouchEventIdOperation.ExceptionError, EventLogEntryType.Error );
                                    }
                                }
                                );
                            _actionMap.Add(item, action);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }


        #endregion

        #region --Procedures(Protected)--

        /// <summary>
        /// ShowMenu calls this after clearing the menu's groups. The dictionaries are cleared too
        /// because their Add calls throw on keys left from an earlier showing.
        /// </summary>
        protected override void OnPopulateMenu()
        {
            _menuGroups.Clear();
            _menuGroupsByName.Clear();
            _actionMap.Clear();
            _createGroups();
            _createMenuItems();
            Menu.Title = Contact.Name.DisplayName;
        }

        /// <summary>
        /// Only drops this presenter's mappings; the shared menu control is not closed here.
        /// </summary>
        public override void CloseMenu()
        {
            _menuGroups.Clear();
            _menuGroupsByName.Clear();
            _actionMap.Clear();
        }

        /// <summary>
        /// Picks an icon for each facility type, falling back to the blank image for any other
        /// type.
        /// </summary>
        private System.Drawing.Image GetFacilityIcon( FacilityType type)
        {
            switch( type )
            {
                case FacilityType.Email:
                    return Resources.Email;
                case FacilityType.InstantMessaging:
                    return InTouchImageMaps.Instance.GetImage(MSN.Types.MSNPresence.msnpOnline);
                case FacilityType.Scheduler:
                    return Resources.Scheduler;
                case FacilityType.Telephony:
                    return Resources.Telephony;
                default:
                    return Resources.Blank;
            }
        }

        #endregion
    }
}
