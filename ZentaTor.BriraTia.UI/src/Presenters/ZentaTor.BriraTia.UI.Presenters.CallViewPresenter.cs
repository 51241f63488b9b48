namespace ZentaTor.BriraTia.UI.Presenters {
	using Host;
	using LANCTE.Error;
    using LANCTE.Telephony;
    using LANCTE.Telephony.Events;
    using Localization;
    using Model.Contacts;
    using Model.Facilities;
    using Model.Facilities.Telephony;
    using Model.Services;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using UI.Controls.Calls;
    using UI.Dialogs;
    using Utils.Timers;
    using clr_CteApi;
    using System.Threading;
    public class CallViewPresenter {
        public event EventHandler RefreshMenuContent;
        public event EventHandler Closed;
        // fields
        private ILANCTECall _call;
        private CallView _view;
        private IContact _contact;
        private IPhoneStarHost _model;
        private IPhoneNumberContactEntry _remoteNumber;
        /// <summary>
        /// Delay between the end of a call and the Closed event, during which the finished call
        /// stays on the view.
        /// </summary>
        private static readonly TimeSpan cDurationOfCallsAfterFinishing = new TimeSpan(0, 0, 6);
        /// <summary>
        /// DateTime.MaxValue means not started yet. The constructor sets it, and it is replaced
        /// when the call first becomes active.
        /// </summary>
        private DateTime _callStartedTime; // when the call started currentcaptured when the call was answered
        //only presentation field
        private Timeoutable _durationUpdateTimeoutable; // only view - foreign thread
        // Map from capabilities to Button Setter
        Dictionary<TelephonyCapability, ThreadStart> _capabilitySetterMap =
            new Dictionary<TelephonyCapability, ThreadStart>();
        /// <summary>
        /// Remembers the last error shown, so repeated state changes that carry the same LastError
        /// do not rewrite the error text.
        /// </summary>
        clr_CteError _lastDisplayedError;
        /// <summary>
        /// Contact made for callers that match no provider contact. A null or empty identifier is
        /// replaced by "callViewStandInContact".
        /// </summary>
        private class StandInContact : UnassociatedContact {
            public StandInContact(string AUniqueIdentifier) : base(null,
                string.IsNullOrEmpty(AUniqueIdentifier) ? "callViewStandInContact" : AUniqueIdentifier) {
            }
        }

        // methods (properties?)
        private void _timer_oneSecondInterval_foreignThread() {
            // Runs on the timer's thread. BeginInvoke queues the real update on the view's UI
            // thread, because WinForms controls must be touched from the thread that owns them.
            _view.BeginInvoke(new ThreadStart(_timer_oneSecondInterval_mainThread));
        }

        private void _timer_oneSecondInterval_mainThread() {
            // While no start time is recorded, the view shows zero instead of a nonsense span
            // measured from DateTime.MaxValue.
            if (_callStartedTime != DateTime.MaxValue) { // sanity check
                _view.Duration = DateTime.Now.Subtract(_callStartedTime);
            } else {
                _view.Duration = TimeSpan.Zero;
            }
        }

        // event handlers
        private void _call_StateChanged(object sender, CallStateChangedEventArgs e) {
            // Shows an error only when it is set and differs from the last one shown. If the same
            // error comes back after a NoError phase, it is not shown again, because
            // _lastDisplayedError still holds it.
            if (Call.LastError != clr_CteError.NoError && Call.LastError != _lastDisplayedError) {
                _lastDisplayedError = Call.LastError;
                _view.ErrorInfo = ErrorMessages.LocalizedCteErrorMessage(Call.LastError, true);
            }
            // Both held states show the hold icon, initial and incoming show ringing, and every
            // other state, including terminated and closed, shows idle.
            switch (e.NewState) {
                case LANCTECallState.ActiveCallState:
                    _view.Icon = CallStateIcons.InCall;
                    break;
                case LANCTECallState.HeldCallState:
                case LANCTECallState.OutgoingHeldCallState:
                    _view.Icon = CallStateIcons.Hold;
                    break;
                case LANCTECallState.InitialState:
                case LANCTECallState.IncomingCallState:
                    _view.Icon = CallStateIcons.Ringing;
                    break;
                default:
                    _view.Icon = CallStateIcons.Idle;
                    break;
            }
            // _call.State could be changed [Held/Remoteheld] to [Connected] => switching display
            if (e.NewState == LANCTECallState.ActiveCallState && e.OldState != LANCTECallState.ActiveCallState
                && e.OldState != LANCTECallState.HeldCallState) {
                // Only entering Active from a state other than Active or Held restarts the clock.
                // So Active, then Held, then Active keeps the original start time, while Incoming,
                // then Active starts it.
                _callStartedTime = DateTime.Now;
                MultiTimer.Instance.ScheduleObject(_durationUpdateTimeoutable, new TimerCounter(1000));
            }
            if (e.NewState == LANCTECallState.TerminatedCallState || e.NewState == LANCTECallState.ClosedState) {
                // Teardown runs on Terminated, or on Closed that does not follow Terminated. This
                // makes Terminated followed by Closed tear down once, not twice.
                if (e.NewState != LANCTECallState.ClosedState || e.OldState != LANCTECallState.TerminatedCallState) {
                    _unSubscribeFromCallEvents();
                    MultiTimer.Instance.UnScheduleObject(_durationUpdateTimeoutable);
                    if (Closed != null) {
                        // Closed is checked here and again inside the delayed delegate, since
                        // listeners may detach during the six seconds. If nobody listens now, the
                        // view subscription is left in place.
                        MultiTimer.Instance.ScheduleObject(
                            new Timeoutable(_view, delegate {
                                _unSubscribeFromViewEvents();
                                if (Closed != null)
                                    Closed(this, EventArgs.Empty);
                            }),
                            new TimerCounter(cDurationOfCallsAfterFinishing));
                    }
                }
            }

            // Raised on every state change, after the icon and teardown work.
            if (RefreshMenuContent != null) {
                RefreshMenuContent(this, EventArgs.Empty);
            }
            // ORs the capability list into one flag value. An empty list leaves zero, which
            // disables answer, hangup and hold.
            TelephonyCapability callsCapabilities = 0;
            bool callBackAvailable = false;
            if (Call != null) {
                foreach (TelephonyCapability capability in Call.CurrentCapabilities) {
                    callsCapabilities = callsCapabilities | capability;
                }
                // Callback needs a remote number with a non-empty raw string; whitespace counts as
                // present here.
                if (Call.RemoteNumber != null && !string.IsNullOrEmpty(Call.RemoteNumber.RawPhoneNumber)) {
                    callBackAvailable = true;
                }
            }
            _view.AnswerAvailable = ((callsCapabilities & TelephonyCapability.Answer) != 0);
            _view.HangupAvailable = ((callsCapabilities & TelephonyCapability.Hangup) != 0);
            _view.CallBackAvailable = callBackAvailable;
            // Only HeldCallState counts as held for the toggle, and then the button's availability
            // follows Unhold. In every other state, including OutgoingHeldCallState, it follows
            // Hold, and it is never offered for a page call.
            if (e.NewState == LANCTECallState.HeldCallState) {
                _view.Held = true;
                _view.HoldAvailable = ((callsCapabilities & TelephonyCapability.Unhold) != 0);
            } else {
                _view.Held = false;
                _view.HoldAvailable =
                    ((callsCapabilities & TelephonyCapability.Hold) != 0) && !_IsPageCall(Call);
            }
        }

        /// <summary>
        /// Also called by the constructor with a null sender to fill the view before any call event
        /// arrives.
        /// </summary>
        private void _call_Updated(object sender, EventArgs e) {
            List<TelephonyCapability> callsCapabilities = new List<TelephonyCapability>();
            callsCapabilities.AddRange(_call.CurrentCapabilities);

            // !! number on the "other side" may changed in the meantime
            if (_remoteNumber != Call.RemoteNumber || _contact == null) {
                _remoteNumber = Call.RemoteNumber;
                _contact = _obtainContactForCall(Call);
                // The Skype, MSN and email buttons are enabled when any entry of the resolved
                // contact has at least one matching available action.
                List<IContactEntry> entries = _model.HelperFunctions.GetAllContactEntries(_contact);
                _view.SkypeAvailable =
                    _model.HelperFunctions.GetAvailableActions(entries, ServiceType.Skype).Count > 0;
                _view.MSNAvailable =
                    _model.HelperFunctions.GetAvailableActions(entries, ServiceType.MSN).Count > 0;
                _view.EmailAvailable =
                    _model.HelperFunctions.GetAvailableActions(entries, FacilityType.Email).Count > 0;
            }

            // update unknown call name
            if (_contact.ContactProvider == null && _contact is UnassociatedContact && _contact.Name.DisplayName != Call.RemoteName && !string.IsNullOrEmpty(Call.RemoteName))
            {
                (_contact as UnassociatedContact).Name.Alias = Call.RemoteName;
            }

            _view.ContactInfo = _contact.Name.DisplayName;
            // Only Hangup and callback are refreshed here; answer and hold are set only in the
            // state handler.
            _view.HangupAvailable = callsCapabilities.Contains(TelephonyCapability.Hangup);
            bool callBackAvailable = false;
            if (Call.RemoteNumber != null && !string.IsNullOrEmpty(Call.RemoteNumber.RawPhoneNumber)) {
                callBackAvailable = true;
            }

            _view.CallBackAvailable = callBackAvailable;
        }

        /// <summary>
        /// Takes the first Teleconference facility and casts it to IScheduler. A facility that is
        /// not a scheduler throws InvalidCastException. It schedules a single contact and number
        /// pair at the dialog's time and subject. With no such facility, a localized message box is
        /// shown instead.
        /// </summary>
        void callbackForm_ScheduleCallBack(object sender, CallBackEventArgs e) {
            IScheduler scheduler = null;
            foreach (IFacility facility in _model.Facilities(FacilityType.Teleconference)) {
                scheduler = (IScheduler)facility;
                break;
            }
            if (scheduler != null) {
                List<KeyValuePair<IContact, IPhoneNumberContactEntry>> scheduleList =
                    new List<KeyValuePair<IContact, IPhoneNumberContactEntry>>();
                scheduleList.Add(new KeyValuePair<IContact, IPhoneNumberContactEntry>(e.Contact, e.ContactEntry));
                scheduler.Schedule(scheduleList,
                    e.Time,
                    e.Subject,
                    ""
                    );
            } else {
                MessageBox.Show(LanguageManager.Instance.CurrentLanguage["UI_CallViewPresenterSchedulerUnavailable"]);
            }
        }

        /// <summary>
        /// Dispatches the view's buttons. The MSN and Skype buttons message the first pair whose
        /// facility and entry are both instant messaging; the break only leaves the foreach. Email
        /// uses the first pair only, with direct casts. Hold toggles on HeldCallState, hangup is
        /// skipped once the call is closed or terminated, and answer acts only on an incoming call.
        /// </summary>
        private void _view_ButtonClicked(object sender, CallViewClickEventArgs e) {
            switch (e.Clicked) {
                case CallViewButtonsEnum.cvbMSN:
                    List<ModelActionPair> msnAction = _model.HelperFunctions.GetAvailableActions(_contact, ServiceType.MSN);
                    if (msnAction.Count > 0) {
                        foreach (ModelActionPair pair in msnAction) {
                            if ((pair.Facility is Model.Facilities.IInstantMessaging)
                                && (pair.ContactEntry is Model.Contacts.IIMContactEntry)) {
                                (pair.Facility as Model.Facilities.IInstantMessaging).InitiateMessage(
                                    new IIMContactEntry[] { pair.ContactEntry as IIMContactEntry });
                                break;
                            }
                        }
                    }
                    break;
                case CallViewButtonsEnum.cvbEmail:
                    List<ModelActionPair> emailAction =
                        _model.HelperFunctions.GetAvailableActions(_contact, FacilityType.Email);
                    if (emailAction.Count > 0) {
                        List<IEmailContactEntry> entries = new List<IEmailContactEntry>();
                        entries.Add((IEmailContactEntry)emailAction[0].ContactEntry);
                        ((IEmail)(emailAction[0].Facility)).InitiateMessage(
                            entries);
                    }
                    break;
                case CallViewButtonsEnum.cvbCallBack:
                    // there was phone call so there is phone number
                    if (Call.RemoteNumber != null) {
                        // The dialog is shown modeless, and its ScheduleCallBack event is routed
                        // to callbackForm_ScheduleCallBack.
                        CallBackDialog callback = new CallBackDialog(_contact, Call.RemoteNumber);
                        callback.ScheduleCallBack += new EventHandler<CallBackEventArgs>(callbackForm_ScheduleCallBack);
                        callback.Show();
                    }
                    break;
                case CallViewButtonsEnum.cvbSkype:
                    List<ModelActionPair> skypeAction =
                        _model.HelperFunctions.GetAvailableActions(_contact, ServiceType.Skype);
                    if (skypeAction.Count > 0) {
                        foreach (ModelActionPair pair in skypeAction) {
                            if ((pair.Facility is Model.Facilities.IInstantMessaging)
                                && (pair.ContactEntry is Model.Contacts.IIMContactEntry)) {
                                (pair.Facility as Model.Facilities.IInstantMessaging).InitiateMessage(
                                    new IIMContactEntry[] { pair.ContactEntry as IIMContactEntry });
                                break;
                            }
                        }
                    }
                    break;
                case CallViewButtonsEnum.cvbHold:
                    if (Call.State == LANCTECallState.HeldCallState) {
                        Call.Unhold();
                    } else {
                        Call.Hold();
                    }
                    break;
                case CallViewButtonsEnum.cvbHangup:
                    if (Call.State != LANCTECallState.ClosedState && Call.State != LANCTECallState.TerminatedCallState) {
                        Call.Hangup();
                    }
                    break;
                case CallViewButtonsEnum.cvbAnswer:
                    if (Call.State == LANCTECallState.IncomingCallState) {
                        Call.Answer();
                    }
                    break;
            }
        }

        private bool _IsPageCall(ILANCTECall ACall) {
            // A page call is recognised only by the exact call number "PAGE".
            return (ACall.CallNumber == "PAGE");
        }

        private IContact _obtainContactForCall(ILANCTECall ACall) {
            // issue always searches through all providers
            List<IContact> matchingContactList = new List<IContact>();
            foreach (IContact parentContact in _model.RootContactProvider.Contacts) {
                foreach (IContact contact in parentContact.Contacts) {
                    if ((contact is IUnassociatedContact)) {
                        foreach (IContactEntry entry in (contact as IUnassociatedContact).Entries) {
                            if ((entry is IPhoneNumberContactEntry)
                                && ((IPhoneNumberContactEntry)entry).MatchesPhoneNumber(ACall.RemoteNumber)) {
                                // The enclosing contact is added, not the matching contact, and
                                // it is added once for each matching entry.
                                matchingContactList.Add(parentContact);
                            }
                        }
                    }
                }
            }
            IContact retval;
            if (matchingContactList.Count > 0) {
                retval = matchingContactList[0];
                foreach (IContact match in matchingContactList) { // mean hack for choosing right unknown contact
                    if (match.ContactCount > retval.ContactCount) {
                        retval = match;
                    }
                }
            } else {
                // zrobime subContakt s menom cisla
                string retValName = string.Empty;
                // Null name and number become empty before trimming, so a whitespace-only value
                // counts as absent in the name chain.
                string callNameTrimmed = (ACall.RemoteName == null ? string.Empty : ACall.RemoteName).Trim();
                string callNumberTrimmed = (ACall.RemoteNumber == null ? string.Empty : ACall.RemoteNumber.RawPhoneNumber).Trim();
                if (!string.IsNullOrEmpty(callNameTrimmed)) {
                    retValName = callNameTrimmed;
                } else if (!string.IsNullOrEmpty(callNumberTrimmed)) {
                    retValName = callNumberTrimmed;
                } else if (_IsPageCall(ACall)) {
                    retValName = LanguageManager.Instance.CurrentLanguage["UI_TelephonyPageCall"];
                } else if (Call.Direction == CallDirection.Incoming) {
                    retValName = LanguageManager.Instance.CurrentLanguage["UI_TelephonyIncomingCall"];
                } else if (Call.Direction == CallDirection.Outgoing) {
                    retValName = LanguageManager.Instance.CurrentLanguage["UI_TelephonyOutgoingCall"];
                } else {
                    retValName = LanguageManager.Instance.CurrentLanguage["UI_TelephonyConferencedCall"];
                }
                // NOTE: we do not add the StandInContact to CteAPI ContactProvider!! [2008-08-02]
                UnassociatedContact standInContact =
                    new StandInContact(retValName + "_LANCTE_Call");
                // The identifier gets the "_LANCTE_Call" suffix, while the alias shown to the user
                // is the bare name.
                standInContact.Name.Alias = retValName;
                if (!string.IsNullOrEmpty(callNumberTrimmed)) {
                    new PhoneNumberContactEntry(standInContact, callNumberTrimmed);
                }
                retval = standInContact;
            }
            return retval;
        }

        private void _subscribeToCallEvents() {
            _call.StateChanged += new EventHandler<CallStateChangedEventArgs>(_call_StateChanged);
            _call.Updated += new EventHandler(_call_Updated);
        }

        private void _unSubscribeFromCallEvents() {
            // Removing a freshly made delegate works because delegates compare equal by target and
            // method. This is called at teardown, while the view subscription lasts until the
            // delayed close.
            _call.StateChanged -= new EventHandler<CallStateChangedEventArgs>(_call_StateChanged);
            _call.Updated -= new EventHandler(_call_Updated);
        }

        private void _subscribeToViewEvents() {
            _view.ButtonClick += new EventHandler<CallViewClickEventArgs>(_view_ButtonClicked);
        }

        private void _unSubscribeFromViewEvents() {
            _view.ButtonClick -= new EventHandler<CallViewClickEventArgs>(_view_ButtonClicked);
        }

        /// <summary>
        /// Same toggle as the cvbHold case: unhold when held, otherwise hold.
        /// </summary>
        private void _holdClick(object sender, EventArgs e) {
            if (Call.State == LANCTECallState.HeldCallState) {
                Call.Unhold();
            } else {
                Call.Hold();
            }
        }

        /// <summary>
        /// Unlike the cvbAnswer case, this hangs up in any state other than incoming.
        /// </summary>
        private void _answerClick(object sender, EventArgs e) {
            if (Call.State == LANCTECallState.IncomingCallState) {
                Call.Answer();
            } else {
                Call.Hangup();
            }
        }

        // ctors
        public CallViewPresenter(ILANCTECall call, CallView view, IPhoneStarHost model) {
            // All three arguments are required, because the handlers dereference them without
            // further checks.
            if (call == null || view == null || model == null) {
                throw new ArgumentNullException("CallViewPresenter.ctor: Fix-me-quickly-bug!");
            }
            _call = call;
            _view = view;
            _model = model;
            // Subscribing happens before the start time and duration timer are set, so those two
            // assignments must stay ahead of any code that waits for a state change.
            _subscribeToCallEvents();
            _subscribeToViewEvents();
            // Sentinel for not started; the tick handler shows zero until the call becomes active.
            _callStartedTime = DateTime.MaxValue;
            _durationUpdateTimeoutable =
                new Timeoutable(new ThreadStart(_timer_oneSecondInterval_foreignThread), false);
            // Needs _call, _view and _model already set. It resolves the contact and enables
            // hangup, callback and the messaging buttons.
            _call_Updated(null, EventArgs.Empty);
        }

        // properties
        public ILANCTECall Call {
            get {
                return _call;
            }
        }

        public CallView View {
            get {
                return _view;
            }
        }
    }
}
