/*
 * An abstract presenter holds one current contact for Add-in Express toolbar and context-menu UI,
 * feeds that contact's entries to three presence presenters, and builds per-facility action lists.
 * Setting Contact, directly or through DoLookupContact, moves the Changed subscription to the new
 * contact and runs ContactUpdated. ContactUpdated batches presence updates, rebuilds the action
 * lists, then calls the subclass hook DoContactUpdated. Contact changes and language changes
 * re-run that same path. Toolbar buttons and context-menu buttons reach their actions through two
 * button-to-action maps, and Dispose unhooks the presence timers and the static language event.
 * Two event-argument classes carry a contact lookup with a callback, and an entry list that
 * collects actions per facility.
 */
using System;
using System.Collections.Generic;
using AddinExpress.MSO;
using ZentaTor.InTouch.InTouchPlugin.Adapters;
using ZentaTor.Localization;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.UI;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;

using ActionBase = ZentaTor.BriraTia.UI.Presenters.Contacts.Actions.ActionBase;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Events;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts
{
    internal abstract class AddInExpressContactPresenter : IDisposable
    {
        #region Fields
        /// <summary>
        /// Assigned in the constructor, after the presence presenters are created; ContactUpdated,
        /// RefreshActions and DoLookupContact all query it.
        /// </summary>
        protected IPhoneStarHost _model;
        private InTouchPresencePresenter _inTouchPresencePresenter;
        private SkypePresencePresenter _skypePresencePresenter;
        private MsnPresencePresenter _msnPresencePresenter;
        /// <summary>
        /// Subclasses fill this map; ButtonClick finds the action for a clicked toolbar button
        /// here.
        /// </summary>
        protected Dictionary<OutlookToolbarButtonAdapter, ActionBase> _actionMap =
            new Dictionary<OutlookToolbarButtonAdapter, ActionBase>();
        /// <summary>
        /// BuildToolbar refills this map with the menu buttons it has just created, so a click
        /// resolves only against the current menu.
        /// </summary>
        protected Dictionary<ADXCommandBarButton, ActionBase> _popupactions =
            new Dictionary<ADXCommandBarButton, ActionBase>();
        private IContact _Contact;
        /// <summary>
        /// Maps each facility to its non-empty action list and is rebuilt by RefreshActions; a
        /// facility with no actions has no key at all.
        /// </summary>
        private Dictionary<FacilityType, List<ActionBase>> _Actions =
            new Dictionary<FacilityType, List<ActionBase>>();
        #endregion

        #region Presence events handlers
        protected abstract void HandleInTouchPresenceUpdated(object sender, UpdatePresenceEventArgs e);
        protected abstract void HandleSkypePresenceUpdated(object sender, UpdatePresenceEventArgs e);
        protected abstract void HandleMsnPresenceUpdated(object sender, UpdatePresenceEventArgs e);
        #endregion

        #region Hook / unhook Presence functions
        /// <summary>
        /// Each presenter starts its timer and reports image changes to one abstract handler; the
        /// constructor calls this, so subclass handlers are wired before the subclass constructor
        /// body runs.
        /// </summary>
        private void _initPresencePresenters()
        {
            _inTouchPresencePresenter = new InTouchPresencePresenter();
            _inTouchPresencePresenter.HookTimerEvents();
            _inTouchPresencePresenter.PresenceImageUpdated += HandleInTouchPresenceUpdated;

            _skypePresencePresenter = new SkypePresencePresenter();
            _skypePresencePresenter.HookTimerEvents();
            _skypePresencePresenter.PresenceImageUpdated += HandleSkypePresenceUpdated;

            _msnPresencePresenter = new MsnPresencePresenter();
            _msnPresencePresenter.HookTimerEvents();
            _msnPresencePresenter.PresenceImageUpdated += HandleMsnPresenceUpdated;
        }

        /// <summary>
        /// Reverses _initPresencePresenters for each presenter and clears the field, so nothing in
        /// this class can reach that presenter afterwards.
        /// </summary>
        private void _closePresencePresenters()
        {
            _inTouchPresencePresenter.UnhookTimerEvents();
            _inTouchPresencePresenter.PresenceImageUpdated -= HandleInTouchPresenceUpdated;
            _inTouchPresencePresenter = null;

            _skypePresencePresenter.UnhookTimerEvents();
            _skypePresencePresenter.PresenceImageUpdated -= HandleSkypePresenceUpdated;
            _skypePresencePresenter = null;

            _msnPresencePresenter.UnhookTimerEvents();
            _msnPresencePresenter.PresenceImageUpdated -= HandleMsnPresenceUpdated;
            _msnPresencePresenter = null;
        }
        #endregion

        #region Actions shortcuts

        /// <summary>
        /// A button that is not in the map is ignored rather than raising an error.
        /// </summary>
        public void ButtonClick(OutlookToolbarButtonAdapter button)
        {
            if (_actionMap.ContainsKey(button))
            {
                _actionMap[button].Invoke();
            }
        }

        /// <summary>
        /// Read on every access, so text always comes from whichever language is current at that
        /// moment.
        /// </summary>
        protected static ILanguage _lang { get { return LanguageManager.Instance.CurrentLanguage; } }

        /// <summary>
        /// Returns null, not an empty list, for a facility that has no actions, because
        /// RefreshActions stores only non-empty lists; callers must check for null.
        /// </summary>
        protected List<ActionBase> GetListByFacility(FacilityType facility)
        {
            List<ActionBase> list = null;
            _Actions.TryGetValue(facility, out list);
            return list;
        }

        protected IPhoneStarHost Model { get { return _model; } }

        protected List<ActionBase> TelephonyActions { get { return GetListByFacility(FacilityType.Telephony); } }
        protected List<ActionBase> IMActions { get { return GetListByFacility(FacilityType.InstantMessaging); } }
        protected List<ActionBase> EmailActions { get { return GetListByFacility(FacilityType.Email); } }
        protected List<ActionBase> SMSActions { get { return GetListByFacility(FacilityType.SMS); } }
        protected List<ActionBase> ScheduleActions { get { return GetListByFacility(FacilityType.Scheduler); } }

        #endregion

        #region DisplayName

        /// <summary>
        /// With no contact, this falls back to a localized "unknown" name, so captions such as the
        /// context-menu title always get a string.
        /// </summary>
        protected string DisplayName
        {
            get
            {
                if (Contact == null)
                {
                    return GetDefaultContactName();
                }
                return Contact.Name.DisplayName;
            }
        }

        protected virtual string GetDefaultContactName()
        {
            return _lang["Toolbar_Presenter_Contact_Name_Unknown"];
        }

        /// <summary>
        /// Only the key is translated through the current language; the value is passed through
        /// unchanged.
        /// </summary>
        protected KeyValuePair<string, string> CreatePairAndTranslate(string id_key, string value)
        {
            return new KeyValuePair<string, string>(_lang[id_key], value);
        }

        #endregion

        #region Contact setter, notify

        /// <summary>
        /// ContactUpdated runs even when the same contact is assigned again, so reassigning forces
        /// a full refresh. The Changed subscription moves only when the value differs, so a handler
        /// is never added twice.
        /// </summary>
        public IContact Contact
        {
            get { return _Contact; }
            set
            {
                IContact old_contact = _Contact;
                if (_Contact != value)
                {
                    // This runs before _Contact changes, because _unhookContactEvents reads
                    // Contact and must see the old contact in order to detach from it.
                    _unhookContactEvents();
                    _Contact = value;
                    _hookContactEvents();
                }
                ContactUpdated(old_contact, _Contact);
            }
        }

        /// <summary>
        /// Queues every entry of the contact with each presence presenter that consumes it, so one
        /// entry can go to several presenters. The finally block ends each batch even if fetching
        /// entries throws. In that case the exception passes on, and RefreshActions and
        /// DoContactUpdated are skipped.
        /// </summary>
        private void ContactUpdated(IContact old_contact, IContact contact)
        {
            try
            {
                _skypePresencePresenter.BeginPresenceUpdate();
                _msnPresencePresenter.BeginPresenceUpdate();
                _inTouchPresencePresenter.BeginPresenceUpdate();

                IEnumerable<IContactEntry> entries = _model.HelperFunctions.GetAllContactEntries(contact);
                foreach (IContactEntry entry in entries)
                {
                    if (_inTouchPresencePresenter.Consumes(entry))
                    {
                        _inTouchPresencePresenter.Updates.Add(entry);
                    }
                    if (_skypePresencePresenter.Consumes(entry))
                    {
                        _skypePresencePresenter.Updates.Add(entry);
                    }
                    if (_msnPresencePresenter.Consumes(entry))
                    {
                        _msnPresencePresenter.Updates.Add(entry);
                    }
                }
            }
            finally
            {
                _skypePresencePresenter.EndPresenceUpdate();
                _msnPresencePresenter.EndPresenceUpdate();
                _inTouchPresencePresenter.EndPresenceUpdate();
            }
            // Actions are rebuilt before the subclass hook runs, so DoContactUpdated already sees
            // the new action lists.
            RefreshActions();

            DoContactUpdated(old_contact, contact);
        }

        protected abstract void DoContactUpdated(IContact old_contact, IContact new_contact);

        /// <summary>
        /// Collects entries first from the subclass hook, then from each child of Contact.Contacts
        /// that is an IUnassociatedContact; other child types add nothing. For every FacilityType
        /// value it asks the model for the available actions on those entries and wraps each one
        /// through ActionFactory. With no contact, only the hook's entries are used.
        /// </summary>
        protected void RefreshActions()
        {
            List<IContactEntry> entries = new List<IContactEntry>();

            OnBeforeGetActions(entries);

            if (Contact != null)
            {
                foreach (IContact contact in Contact.Contacts)
                {
                    IUnassociatedContact uc = contact as IUnassociatedContact;
                    if (uc != null)
                    {
                        entries.AddRange(uc.Entries);
                    }
                }
            }

            // The old lists are cleared first, so a facility that lost all of its actions
            // disappears instead of keeping stale entries.
            _Actions.Clear();

            foreach (FacilityType facility_type in Enum.GetValues(typeof(FacilityType)))
            {
                List<ActionBase> lst = new List<ActionBase>();
                foreach (ModelActionPair map in _model.HelperFunctions.GetAvailableActions(entries, facility_type))
                {
                    lst.Add(ActionFactory.CreateAction(map));
                }
                if (lst.Count > 0)
                {
                    _Actions.Add(facility_type, lst);
                }
            }
        }

        #endregion

        #region Contextual menu
        /// <summary>
        /// Resolves the clicked menu button through the map that BuildToolbar filled.
        /// </summary>
        private void _handlePopupClick(object sender)
        {
            if (_popupactions.ContainsKey(sender as ADXCommandBarButton))
            {
                _popupactions[sender as ADXCommandBarButton].Invoke();
            }
        }

        /// <summary>
        /// Empties the menu and, when a contact is set, adds one submenu titled with its display
        /// name. Inside it goes one child submenu per facility that has actions, in enum order and
        /// captioned by translating the facility name as a language key, with one button per
        /// action. Each control gets a new GUID tag, so repeated builds never reuse a tag.
        /// </summary>
        public void BuildToolbar(ADXContextMenu popup)
        {
            popup.Controls.Clear();

            if (Contact != null)
            {
                ADXCommandBarPopup presencepopup = popup.Controls.Add(typeof(ADXCommandBarPopup), Guid.NewGuid().ToString(), 1, 1, true).AsPopup;
                ((ADXCommandBarControl)presencepopup).Caption = String.Format("InTouch ({0})", DisplayName);
                _popupactions.Clear();

                foreach (FacilityType facility in Enum.GetValues(typeof(FacilityType)))
                {
                    List<ActionBase> actions = GetListByFacility(facility);
                    if (actions != null && actions.Count > 0)
                    {
                        ADXCommandBarPopup popup2 = presencepopup.Controls.Add(typeof(ADXCommandBarPopup), Guid.NewGuid().ToString(), 1, 0, true).AsPopup;
                        ((ADXCommandBarControl)popup2).Caption = _lang[facility.ToString()];
                        foreach (ActionBase action in actions)
                        {
                            ADXCommandBarButton btn = popup2.Controls.Add(typeof(ADXCommandBarButton), Guid.NewGuid().ToString(), 1, 0, true).AsButton;
                            ((ADXCommandBarControl)btn).Caption = action.LocalizedDescription;
                            // Every button shares one click handler; the map entry added next is
                            // what links this button to its action.
                            btn.Click += _handlePopupClick;
                            _popupactions.Add(btn, action);
                        }
                    }
                }
            }
        }

        #endregion

        #region events and related methods

        /// <summary>
        /// Subclasses can add entries here, such as ones from the current item, before the
        /// contact's own entries are appended.
        /// </summary>
        protected virtual void OnBeforeGetActions(List<IContactEntry> entries) { }

        private void _unhookContactEvents()
        {
            if (Contact != null)
            {
                Contact.Changed -= _contactChanged;
            }
        }
        private void _hookContactEvents()
        {
            if (Contact != null)
            {
                Contact.Changed += _contactChanged;
            }
        }

        /// <summary>
        /// The contact object changed in place, so it is passed as both the old and the new
        /// contact.
        /// </summary>
        private void _contactChanged(object sender, EventArgs e)
        {
            ContactUpdated(Contact, Contact);
        }

        /// <summary>
        /// Tries the unique ID first. If the ID is empty or finds nothing, it takes the first
        /// search result for OtherQuery. For example, an empty ID and the query "x" go straight to
        /// the search. The result, which may be null, is always assigned, so a failed lookup clears
        /// the contact and still triggers a refresh.
        /// </summary>
        protected void DoLookupContact(string ContactID, string OtherQuery)
        {
            IContact contact = null;
            if (!String.IsNullOrEmpty(ContactID))
            {
                contact = _model.RootContactProvider.GetContactByUniqueID(ContactID);
            }
            if (contact == null && !String.IsNullOrEmpty(OtherQuery))
            {
                foreach (IContact c in _model.RootContactProvider.SearchForContacts(OtherQuery))
                {
                    contact = c;
                    break;
                }
            }
            Contact = contact;
        }

        #endregion

        /// <summary>
        /// A full update rebuilds the actions, so their localized descriptions and the menu
        /// captions follow the new language.
        /// </summary>
        private void _handleLanguageChanged(ILanguageManager sender, LanguageId old_lang, LanguageId new_lang)
        {
            ContactUpdated(Contact, Contact);
        }

        #region ctor

        /// <summary>
        /// The language handler is attached before _model is set, and the presence presenters exist
        /// before any contact can be assigned.
        /// </summary>
        public AddInExpressContactPresenter(IPhoneStarHost model)
        {
            LanguageManager.Instance.LanguageChanged += _handleLanguageChanged;
            _initPresencePresenters();
            _model = model;
        }

        #endregion

        #region dtor

        /// <summary>
        /// The language manager's static event holds this presenter until its handler is removed,
        /// so the finalizer below cannot run first: the owner calls Dispose when it drops the
        /// presenter, as with the other toolbar presenters.
        /// </summary>
        public void Dispose()
        {
            _closePresencePresenters();
            LanguageManager.Instance.LanguageChanged -= _handleLanguageChanged;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the same cleanup as Dispose when Dispose was never called, since Dispose suppresses
        /// finalization.
        /// </summary>
        ~AddInExpressContactPresenter()
        {
            _closePresencePresenters();
            LanguageManager.Instance.LanguageChanged -= _handleLanguageChanged;
        }
        #endregion
    }

    /// <summary>
    /// Callback that receives the contact resolved for a find request.
    /// </summary>
    public delegate void AddInExpressPresenterFindContactEventArgsDelegate(IContact contact);

    /// <summary>
    /// Carries the ID to look up. Every set of Contact, including null or a repeated value, calls
    /// the callback given at construction with the new value.
    /// </summary>
    public class AddInExpressContactPresenterFindContactEventArgs : EventArgs
    {
        #region fields
        private String _ContactID;
        private IContact _Contact;
        private AddInExpressPresenterFindContactEventArgsDelegate _ContactUpdated;
        #endregion

        public String ContactID { get { return _ContactID; } }

        public IContact Contact
        {
            get
            {
                return _Contact;
            }
            set
            {
                _Contact = value;
                if (_ContactUpdated != null)
                {
                    _ContactUpdated(_Contact);
                }
            }
        }

        #region ctor

        public AddInExpressContactPresenterFindContactEventArgs(String ContactID, AddInExpressPresenterFindContactEventArgsDelegate DoContactUpdated)
        {
            _ContactID = ContactID;
            _ContactUpdated = DoContactUpdated;
        }

        #endregion
    }

    /// <summary>
    /// Holds a snapshot of entries and lets handlers add actions grouped by facility.
    /// </summary>
    public class AddInExpressContactPresenterGetActionsEventArgs : EventArgs
    {
        #region fields

        private Dictionary<FacilityType, List<ActionBase>> _Actions = new Dictionary<FacilityType, List<ActionBase>>();
        private List<IContactEntry> _Entries = new List<IContactEntry>();

        #endregion

        #region properties

        public IEnumerable<IContactEntry> Entries { get { return _Entries; } }

        public IEnumerable<KeyValuePair<FacilityType, List<ActionBase>>> Actions { get { return _Actions; } }

        #endregion

        #region methods

        /// <summary>
        /// The list for a facility is created on first use; the same action added twice appears
        /// twice.
        /// </summary>
        public void AddAction(FacilityType facility, ActionBase action)
        {
            if (!_Actions.ContainsKey(facility))
            {
                _Actions.Add(facility, new List<ActionBase>());
            }
            _Actions[facility].Add(action);
        }

        #endregion

        #region ctor

        /// <summary>
        /// Copies the given entries, so later changes to the source sequence do not reach Entries;
        /// a null sequence makes AddRange throw.
        /// </summary>
        public AddInExpressContactPresenterGetActionsEventArgs(IEnumerable<IContactEntry> Entries)
        {
            _Entries.AddRange(Entries);
        }

        #endregion
    }
}
