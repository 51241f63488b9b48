using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.Localization;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.MissedCalls;
using ZentaTor.BriraTia.UI.Controls.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;
using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    public class MissedCallPresenter : ExpandableContactPresenter
    {
        /// <summary>
        /// Marks contacts built here, so ConstructView can tell them apart with an is check; a null
        /// or empty identifier is replaced by a fixed key.
        /// </summary>
        private class StandInContact : UnassociatedContact
        {
            public StandInContact(IContactProvider AContactProvider, string AUniqueIdentifier)
                : base(AContactProvider, string.IsNullOrEmpty(AUniqueIdentifier) ?
                    "missedCallStandInContact" : AUniqueIdentifier)
            { }
        }

        IMissedCall _missedCall;
        /// <summary>
        /// Set by the event handler and cleared only in ConstructView after a retry, so updates
        /// arriving between view constructions collapse into one retry.
        /// </summary>
        bool _newContactsAddedToRootProvider;

        void _handle_RootContactProvider_ContactListUpdated(object sender, System.EventArgs e)
        {
            _newContactsAddedToRootProvider = true;
        }

        /// <summary>
        /// This runs in the base constructor initializer, so a null call throws before any base
        /// setup happens.
        /// </summary>
        static IContact LookupContact(IMissedCall AMissedCall)
        {
            if (AMissedCall == null)
                throw new System.NullReferenceException("AMissedCall");

            IContact lContact = AMissedCall.LookupContact();

            // Example: with RemoteName blank and RemoteNumber "555", the alias becomes "555" and a
            // phone entry for "555" is added; with both blank, only the localized unknown-number
            // alias is set and no entry is added.
            if (lContact == null)
            {
                lContact = new StandInContact(null, AMissedCall.ContactUniqueIdentifier);

                // order is important: highest preference to caller name
                if (!string.IsNullOrEmpty(AMissedCall.RemoteName.Trim()))
                {
                    ((UnassociatedContact)lContact).Name.Alias = AMissedCall.RemoteName;
                }
                else if (!string.IsNullOrEmpty(AMissedCall.RemoteNumber.Trim()))
                {
                    ((UnassociatedContact)lContact).Name.Alias = AMissedCall.RemoteNumber;
                }
                else
                {
                    ((UnassociatedContact)lContact).Name.Alias = LanguageManager.Instance.CurrentLanguage["MissedCalls_UnknownNumber"];
                }

                // also add a contact entry number is not empty
                if (!string.IsNullOrEmpty(AMissedCall.RemoteNumber.Trim()))
                {
                    new PhoneNumberContactEntry((IUnassociatedContact)lContact, AMissedCall.RemoteNumber);
                }
            }

            return lContact;
        }

        public IMissedCall MissedCall { get { return _missedCall; } }

        public MissedCallView View { get { return (MissedCallView)base.View; } }

        /// <summary>
        /// The handler added here is removed by UnInitialize, which the panel calls when it drops
        /// this presenter; until then the provider keeps this presenter reachable.
        /// </summary>
        public MissedCallPresenter(IMissedCall missedCall, IPhoneStarHost model)
            : base(LookupContact(missedCall), model)
        {
            _missedCall = missedCall;

            // hook root-contact-provider's ContactListUpdated event
            this.Model.RootContactProvider.ContactListUpdated += _handle_RootContactProvider_ContactListUpdated;
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so a repeated call has no effect.
        /// </summary>
        public void UnInitialize()
        {
            this.Model.RootContactProvider.ContactListUpdated -= _handle_RootContactProvider_ContactListUpdated;
        }

        #region Overrides

        protected override void OnViewDoubleClicked(Point mouse_screen_coords, MouseButtons button)
        {
            base.OnViewDoubleClicked(mouse_screen_coords, button);

            // handle double click
            if (View != null)
            {
                // toggle 'DisplayEntryViews'
                View.DisplayEntryViews = !View.DisplayEntryViews;
            }
            // The presenter's expansion state flips even when no view is attached.
            this.IsExpanded = !this.IsExpanded;
        }

        protected override void OnEntryDoubleClicked(IContactEntry entry, Point mouse_screen_coords, MouseButtons button)
        {
            base.OnEntryDoubleClicked(entry, mouse_screen_coords, button);

            // handle double-click over entry

            FacilityType[] lPreferredFacilityOrder = 
            {
                FacilityType.Telephony,
                FacilityType.InstantMessaging,
                FacilityType.Email,
            };

            // The first facility in the preference list that has any action wins, and only its
            // first action is invoked. For example, an entry with no telephony action but an
            // instant-messaging action gets the messaging action.
            foreach (FacilityType lFac in lPreferredFacilityOrder)
            {
                List<ModelActionPair> lAvailableActions = base.Model.HelperFunctions.GetAvailableActions(entry, lFac);
                if (lAvailableActions.Count > 0)
                {
                    try
                    {
                        ActionFactory.CreateAction(lAvailableActions[0]).Invoke();
                    }
                    catch (System.Exception ex)
                    {
                        // The exception is logged rather than rethrown, so a failing action does
                        // not escape the double-click handler.
                        InTouchApplicationLog.WriteCriticalEntry(
                            "Missed-call entry double-click failed because of unhandled exception: " + ex.ToString(),
                            LogDetailLevel.Debug3, InTouchLogCategory.Main,
                            InTouchEventIdOperation.ExceptionHandling, System.Diagnostics.EventLogEntryType.Error);
                    }
                    // The loop stops after the first attempt even if the action threw, so a
                    // failure never falls through to a lower-preference facility.
                    break;
                }
            }
        }

        protected override object ControlPoolKey
        {
            get
            {
                // The key is the view type, so all missed-call presenters share one pool of
                // MissedCallView controls.
                return typeof(MissedCallView);
            }
        }

        protected override void UpdateView(IList<IContactEntry> displayed_entries,
            IList<IContactEntry> non_displayed_entries)
        {
            // update base
            base.UpdateView(displayed_entries, non_displayed_entries);

            // call-time from missed-call
            View.Timestamp = this.MissedCall.TimeOfCall;

            // missed-number from missed-call
            if (string.IsNullOrEmpty(this.MissedCall.RemoteNumber))
                View.MissedNumber = LanguageManager.Instance.CurrentLanguage["MissedCalls_UnknownNumber"];
            else
                View.MissedNumber = this.MissedCall.RemoteNumber;
        }

        protected override ExpandableContactView ConstructView()
        {
            if (this.Contact is StandInContact && _newContactsAddedToRootProvider)
            {
                // policy:  If at the moment we're a stand-in contact, but there may be new contacts 
                // available that would match our missed call, retry the lookup
                IContact lContact = this.MissedCall.LookupContact();
                if (lContact != null)
                    this.Contact = lContact;

                // The flag is cleared even when the lookup still finds nothing, so the next retry
                // waits for another list update.
                _newContactsAddedToRootProvider = false;
            }

            // construct an instance of the derived view class
            return new MissedCallView();
        }

        protected override ContactContextMenuPresenter ConstructContextMenuPresenterForContact()
        {
            // The missed call is passed along with the contact, so the menu can offer actions
            // specific to this call.
            return new MissedCallContextMenuPresenter(this.Model, this.Contact, this.MissedCall);
        }

        protected override int ViewHeaderHeightPx { get { return MissedCallView.HeaderHeightPx; } }

        protected override void OnHookViewEvents()
        {
            // Only forwards to the base class; no view events are added for missed calls.
            base.OnHookViewEvents();
        }

        protected override void OnUnhookViewEvents()
        {
            base.OnUnhookViewEvents();
        }

        #endregion
    }
}
