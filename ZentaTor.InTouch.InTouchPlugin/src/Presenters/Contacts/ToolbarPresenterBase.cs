/*
 * Fills a contact toolbar with one menu per facility type and three presence icons for the contact
 * currently shown. Update switches the contact and moves the Changed subscription. That event, a
 * language change, or DoContactChanged in a subclass all run _updateToolbar. _updateToolbar hands
 * each contact entry to the presence presenters that consume it. It then calls the delegate
 * registered for every FacilityType value, which rebuilds that menu and records each item's action
 * in a button map used by HandleButtonClick. Contact switching stays inhibited until the host
 * reports the LANCTE service available, and is inhibited again when it reports the service
 * unavailable.
 */
using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office=Microsoft.Office.Core;

using ZentaTor.Localization;

using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.Services;

using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Events;

using ZentaTor.InTouch.InTouchPlugin.Adapters;
using ZentaTor.InTouch.InTouchPlugin.Adapters.InTouchAdapters;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts
{
    public abstract class ToolbarPresenterBase
    {
        /// <summary>
        /// Must hold a delegate for every FacilityType value, since _updateToolbar looks each one
        /// up by index.
        /// </summary>
        private Dictionary<FacilityType, UpdateToolBarDelegate> _toolbarUpdateDelegates = new Dictionary<FacilityType, UpdateToolBarDelegate>();
        /// <summary>
        /// Maps menu items to the actions created for the current contact; items are reused across
        /// refreshes, so entries are overwritten rather than duplicated.
        /// </summary>
        private Dictionary<OutlookToolbarButtonAdapter, ActionBase> _actionMap = new Dictionary<OutlookToolbarButtonAdapter, ActionBase>();
        private IContact _contact;
        private IInTouchToolbar _inTouchToolbar;
        private IPhoneStarHost _model;
        private SkypePresencePresenter _skypePresencePresenter;
        private MsnPresencePresenter _msnPresencePresenter;
        private InTouchPresencePresenter _inTouchPresencePresenter;
        /// <summary>
        /// Starts true, so Update ignores contact changes until the LANCTE service is seen as
        /// available.
        /// </summary>
        private bool _inhibit = true;


        private delegate void UpdateToolBarDelegate(IEnumerable<ModelActionPair> contact_entries_by_type);

        /// <summary>
        /// Subclasses return the command bars of their window; every toolbar update passes them to
        /// BeforeUpdate.
        /// </summary>
        protected abstract Office.CommandBars OnGetCommandBars();

        public bool Visible
        {
            get { return _inTouchToolbar.Visible; }
            set { _inTouchToolbar.Visible = value; }
        }

        /// <summary>
        /// Rebuilds one facility menu: caption and hint come from the language entry named after
        /// the enum value, and one item is created per available action. A null list yields an
        /// empty menu.
        /// </summary>
        private void _updateMenuWithEntries(FacilityType facility_type, OutlookToolbarMenuAdapter menu, IEnumerable<ModelActionPair> contact_entries_by_type)
        {
            menu.Text = LanguageManager.Instance.CurrentLanguage[facility_type.ToString()];
            menu.Hint = LanguageManager.Instance.CurrentLanguage[facility_type.ToString()];

            List<ModelActionPair> new_entries_list = new List<ModelActionPair>();

            if (contact_entries_by_type != null)
            {
                new_entries_list.AddRange(contact_entries_by_type);

                // Sorting with CompareByService keeps entries of one service together, which the
                // image logic below relies on.
                new_entries_list.Sort(ModelActionPair.CompareByService);
            }

            OutlookToolbarButtonAdapter[] items = _prepareMenu(menu, new_entries_list.Count);

            int index = 0;

            string active_service_name = "";

            foreach (ModelActionPair model_action_pair in new_entries_list)
            {
                ActionBase action = ActionFactory.CreateAction(model_action_pair);

                OutlookToolbarButtonAdapter adapter = items[index];

                adapter.Text = action.LocalizedDescription;

                if (_actionMap.ContainsKey(adapter))
                { 
                    _actionMap[adapter] = action;
                }
                else
                {
                    _actionMap.Add(adapter, action);
                }


                // Only the first item of each service run gets the service image; for services A,
                // A, B the items show image, none, image.
                if (active_service_name != model_action_pair.Facility.Service.InternalServiceName)
                {
                    active_service_name = model_action_pair.Facility.Service.InternalServiceName;

                    adapter.SetImage(InTouchImageMaps.Instance.GetImage(active_service_name));                   
                }
                else
                {
                    adapter.SetImage(null);
                }

                index++;
            }
        }

        private void _updateTelephonyEntries(IEnumerable<ModelActionPair> contact_entries_by_type)
        {
            _updateMenuWithEntries(FacilityType.Telephony, _inTouchToolbar.CallMenu, contact_entries_by_type);
        }

        private void _updateImEntries(IEnumerable<ModelActionPair> contact_entries_by_type)
        {
            _updateMenuWithEntries(FacilityType.InstantMessaging, _inTouchToolbar.IMMenu, contact_entries_by_type);
        }

        private void _updateEmailEntries(IEnumerable<ModelActionPair> contact_entries_by_type)
        {
            _updateMenuWithEntries(FacilityType.Email, _inTouchToolbar.EmailMenu, contact_entries_by_type);
        }

        private void _updateSmsEntries(IEnumerable<ModelActionPair> contact_entries_by_type)
        {
            _updateMenuWithEntries(FacilityType.SMS, _inTouchToolbar.SMSMenu, contact_entries_by_type);
        }

        private void _updateSchedulerEntries(IEnumerable<ModelActionPair> contact_entries_by_type)
        {
            _updateMenuWithEntries(FacilityType.Scheduler, _inTouchToolbar.SchedulerMenu, contact_entries_by_type);
        }


        private void _handleSkypePresenceUpdate(object sender, UpdatePresenceEventArgs e)
        {
            // Presence icon updates swallow every exception, so a toolbar that cannot be reached
            // does not disturb the presence presenter.
            try
            {
                _inTouchToolbar.BeforeUpdate(OnGetCommandBars());

                _inTouchToolbar.SetSkypeImage(e.NewImage);

                _inTouchToolbar.SetSkypeHint(_skypePresencePresenter.Hint);

                _inTouchToolbar.AfterUpdate();
            }
            catch { }
        }

        private void _handleMsnPresenceUpdate(object sender, UpdatePresenceEventArgs e)
        {
            try
            {
                _inTouchToolbar.BeforeUpdate(OnGetCommandBars());

                _inTouchToolbar.SetMSNImage(e.NewImage);

                _inTouchToolbar.SetMSNHint(_msnPresencePresenter.Hint);

                _inTouchToolbar.AfterUpdate();
            }
            catch { }
        }

        private void _handleInTouchPresenceUpdate(object sender, UpdatePresenceEventArgs e)
        {
            try
            {
                _inTouchToolbar.BeforeUpdate(OnGetCommandBars());

                _inTouchToolbar.SetOutlookPhoneImage(e.NewImage);

                _inTouchToolbar.SetOutlookPhoneHint(_inTouchPresencePresenter.Hint);

                _inTouchToolbar.AfterUpdate();
            }
            catch { }
        }

        /// <summary>
        /// Creates new_count items for the menu; callers then fill them by position.
        /// </summary>
        protected OutlookToolbarButtonAdapter[] _prepareMenu(OutlookToolbarMenuAdapter menu, int new_count)
        {
            return menu.CreateMenuItems(new_count);
        }

        public ToolbarPresenterBase(IPhoneStarHost model, IInTouchToolbar intouch_toolbar)
        {
            // Either argument being null throws NullReferenceException before any field or
            // subscription is set.
            if (intouch_toolbar == null || model == null)
            {
                throw new NullReferenceException();
            }

            _model = model;
            _inTouchToolbar = intouch_toolbar;

            // Each presence presenter raises PresenceImageUpdated, which is routed to the matching
            // icon and hint handler below.
            _inTouchPresencePresenter = new InTouchPresencePresenter(true);

            _skypePresencePresenter = new SkypePresencePresenter();

            _msnPresencePresenter = new MsnPresencePresenter();

            _inTouchPresencePresenter.PresenceImageUpdated += new EventHandler<UpdatePresenceEventArgs>(_handleInTouchPresenceUpdate);

            _msnPresencePresenter.PresenceImageUpdated += new EventHandler<UpdatePresenceEventArgs>(_handleMsnPresenceUpdate);

            _skypePresencePresenter.PresenceImageUpdated += new EventHandler<UpdatePresenceEventArgs>(_handleSkypePresenceUpdate);

            _toolbarUpdateDelegates.Add(FacilityType.Email, this._updateEmailEntries);
            _toolbarUpdateDelegates.Add(FacilityType.InstantMessaging, this._updateImEntries);
            _toolbarUpdateDelegates.Add(FacilityType.Scheduler, this._updateSchedulerEntries);
            _toolbarUpdateDelegates.Add(FacilityType.SMS, this._updateSmsEntries);
            _toolbarUpdateDelegates.Add(FacilityType.Telephony, this._updateTelephonyEntries);
            // Chat, Teleconference and Licensing have no menu, so their entries do nothing. They still have to exist because
            // _updateToolbar looks up every enum value.
            _toolbarUpdateDelegates.Add(FacilityType.Chat, (contact_entries_by_type) => { });
            _toolbarUpdateDelegates.Add(FacilityType.Teleconference, (contact_entries_by_type) => { });
            _toolbarUpdateDelegates.Add(FacilityType.Licensing, (contact_entries_by_type) => { });

            LanguageManager.Instance.LanguageChanged += this._HandleLanguageChanged;

            ZentaTor.BriraTia.LANCTE.Service.ILANCTEService lancte_service = model.GetServiceByType(typeof(ZentaTor.BriraTia.LANCTE.Service.ILANCTEService)) as ZentaTor.BriraTia.LANCTE.Service.ILANCTEService;

            // Without a LANCTE service the flag stays true until an InitializationActivity event
            // clears it.
            if (lancte_service != null)
            {
                _inhibit = lancte_service.Status != ServiceAvailabilityStatus.Available;
            }

            model.InitializationActivity += _HandleInitializationActivity;
        }

        /// <summary>
        /// Unhooks what the constructor and Update attached to the language manager, the host and
        /// the contact, so a closed window's presenter is no longer kept and called.
        /// </summary>
        protected void UnhookBaseHandlers()
        {
            LanguageManager.Instance.LanguageChanged -= this._HandleLanguageChanged;
            _model.InitializationActivity -= _HandleInitializationActivity;
            if (_contact != null)
            {
                _contact.Changed -= this._handleContactChanged;
            }
        }

        /// <summary>
        /// Every contact change rebuilds the whole toolbar, not just the changed part.
        /// </summary>
        private void _handleContactChanged(object sender, EventArgs e)
        {
            _updateToolbar();
        }

        private void _updateToolbar()
        {
            // Refreshes the presence icons and every facility menu for the current contact, or
            // clears them all when there is none.
            ILanguage lang = LanguageManager.Instance.CurrentLanguage;
            PresencePresenter[] presence_presenters = new PresencePresenter[] { this._msnPresencePresenter, this._skypePresencePresenter, this._inTouchPresencePresenter };

            try
            {
                // Begin and End are paired through the outer finally, so each presenter gets
                // EndPresenceUpdate even when BeforeUpdate or the rebuild throws.
                foreach (PresencePresenter presence_presenter in presence_presenters)
                {
                    presence_presenter.BeginPresenceUpdate();
                }

                IEnumerable<IContactEntry> contact_entries;
                Array facility_types;
                
                {
                    bool can_update = true;
                    try
                    {
                        // A failing BeforeUpdate skips the rebuild, so AfterUpdate is called only
                        // after a successful BeforeUpdate.
                        _inTouchToolbar.BeforeUpdate(OnGetCommandBars());
                    }
                    catch
                    {
                        can_update = false;
                    }

                    if (can_update)
                    {
                        try
                        {
                            if (Contact == null)
                            {
                                _inTouchToolbar.Caption = lang["In_Touch"];

                                _inTouchToolbar.SetMSNImage(null);

                                _inTouchToolbar.SetSkypeImage(null);

                                _inTouchToolbar.SetOutlookPhoneImage(null);

                                _inTouchToolbar.SetMSNHint(String.Empty);

                                _inTouchToolbar.SetSkypeHint(String.Empty);

                                _inTouchToolbar.SetOutlookPhoneHint(String.Empty);


                                Array types = Enum.GetValues(typeof(FacilityType));


                                // Passing null to each delegate empties every menu.
                                foreach (FacilityType type in types)
                                {
                                    _toolbarUpdateDelegates[type](null);
                                }
                            }
                            else
                            {

                                contact_entries = _model.HelperFunctions.GetAllContactEntries(Contact);


                                // An entry is queued on every presenter that consumes it, so one
                                // entry can feed more than one presence icon.
                                foreach (IContactEntry entry in contact_entries)
                                {
                                    foreach (PresencePresenter presence_presenter in presence_presenters)
                                    {
                                        if (presence_presenter.Consumes(entry))
                                        {
                                            presence_presenter.Updates.Add(entry);
                                        }
                                    }
                                }

                                _inTouchToolbar.Caption = _contact.Name.DisplayName;

                                facility_types = Enum.GetValues(typeof(FacilityType));

                                // Each facility type gets the actions the host reports for this
                                // contact, including the types whose delegate does nothing.
                                foreach (FacilityType type in facility_types)
                                {
                                    _toolbarUpdateDelegates[type](_model.HelperFunctions.GetAvailableActions(_contact, type));
                                }
                            }
                        }
                        finally
                        {
                            _inTouchToolbar.AfterUpdate();
                        }
                    }
                }
            }
            finally
            {
                foreach (PresencePresenter presence_presenter in presence_presenters)
                {
                    presence_presenter.EndPresenceUpdate();
                }
            }
        }

        /// <summary>
        /// Lets a subclass run a full refresh, such as from its constructor, with no contact event.
        /// </summary>
        protected void DoContactChanged()
        {
            _handleContactChanged(this, EventArgs.Empty);
        }

        protected IPhoneStarHost Model
        {
            get
            {
                return _model;
            }
        }

        public IContact Contact
        {
            get
            {
                return _contact;
            }
        }

        /// <summary>
        /// Ignored while inhibited or when the same contact is passed again; otherwise moves the
        /// Changed subscription, purges the toolbar and rebuilds it for the new contact, or clears
        /// it for null.
        /// </summary>
        public void Update(IContact contact)
        {
            if (!_inhibit)
            {
                if (_contact != contact)
                {
                    if (_contact != null)
                    {
                        _contact.Changed -= this._handleContactChanged;
                    }

                    _contact = contact;

                    if (_contact != null)
                    {
                        _contact.Changed += new EventHandler(this._handleContactChanged);
                    }

                    _inTouchToolbar.Purge();

                    this._handleContactChanged(contact, EventArgs.Empty);
                }
            }
        }


        #region Action Selection
        /// <summary>
        /// Items without a mapped action do nothing; a subclass can override this to check its own
        /// map as well.
        /// </summary>
        public virtual void HandleButtonClick(OutlookToolbarButtonAdapter button)
        {
            if (_actionMap.ContainsKey(button))
            {
                _actionMap[button].Invoke();
            }
        }
        #endregion

        #region Language Handling
        private void _HandleLanguageChanged(ILanguageManager sender, LanguageId old_lang, LanguageId new_lang)
        {
            _updateToolbar();
        }
        #endregion

        #region Model Event Handlers

        /// <summary>
        /// Only LANCTE activity matters. On unavailability the toolbar is cleared with Update(null)
        /// before inhibiting, since Update does nothing once _inhibit is true.
        /// </summary>
        private void _HandleInitializationActivity(object sender, InitializationActivityEventArgs e)
        {
            if (e.AffectedNode.Application.ServiceType == ServiceType.LANCTE)
            {
                if (e.AffectedNode.Application.Service.Status == ServiceAvailabilityStatus.Unavailable)
                {
                    this.Update(null);

                    _inhibit = true;

                }
                else
                {
                    _inhibit = false;
                }
            }
        }
        #endregion

    }
}
