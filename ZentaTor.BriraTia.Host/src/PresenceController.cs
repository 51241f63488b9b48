/*
 * Mirrors the user's telephony and Outlook calendar presence onto their MSN and Skype status. The
 * constructor picks the per-provider contacts out of an amalgamated contact and subscribes to
 * their Changed events. Each telephony or Outlook change runs _updateIMPresence, which records the
 * user's own IM status, ranks the telephony and Outlook entries with EntryPrioritizer and hands
 * the winning state to _pushPresence. That method overrides MSN and Skype while the state is
 * Phone, Away or Busy, and restores the recorded status once the state returns to Idle. The saved
 * statuses, the last state and _active are shared by all these handlers.
 */
namespace ZentaTor.BriraTia.Host
{
    using System.Collections.Generic;
    using ZentaTor.BriraTia.Model.Contacts;
    using ZentaTor.BriraTia.MSN.Contacts;
    using ZentaTor.BriraTia.LANCTE.Contacts;
    using ZentaTor.BriraTia.LANCTE.Contacts.Patterns;
    using ZentaTor.BriraTia.LANCTE.Service;
    using ZentaTor.BriraTia.Skype.Contacts;
    using ZentaTor.BriraTia.Model.Error;
    using ZentaTor.BriraTia.MSN.Types;
    using ZentaTor.BriraTia.Skype.Types;
    using ZentaTor.BriraTia.Outlook.Contacts;
    using ZentaTor.BriraTia.Outlook.Contacts.Patterns;
    using ZentaTor.BriraTia.Outlook.Contacts.Presence;
    using System;
    using ZentaTor.BriraTia.Model.Patterns;

    // NOTE: Yeah, this is ugly, but until C# gets decent metaprogramming support.. this is how we're gonna do
    // it.
    public class PresenceController
    {
        /// <summary>
        /// Requires an IAmalgamatedContact and throws PhoneStarModelException otherwise. Each
        /// member is matched to a provider by its ContactProvider type. If two members share a
        /// provider, the later one is kept in the field, but both stay subscribed.
        /// </summary>
        public PresenceController(IContact contact)
        {
            if (contact is IAmalgamatedContact)
            {
                foreach (IUnassociatedContact uc in contact.Contacts)
                {
                    if (uc.ContactProvider is ILANCTEContactProvider)
                    {
                        _telephonyPresenceContact = uc;
                        // A change to either telephony or Outlook triggers a full recomputation of
                        // the pushed presence.
                        _telephonyPresenceContact.Changed += new EventHandler(_PresenceContactChangedHandler);
                    }

                    if (uc.ContactProvider is ISkypeContactProvider)
                    {
                        // Skype gets no Changed handler, so a Skype change made by the user never
                        // clears the saved Skype value the way _MSNContactChanged does for MSN.
                        _skypePresenceContact = uc;
                    }

                    if (uc.ContactProvider is IMSNContactProvider)
                    {
                        _msnPresenceContact = uc;
                        // MSN changes do not recompute presence; they only decide whether the
                        // saved MSN status must be read again.
                        _msnPresenceContact.Changed += new EventHandler(_MSNContactChanged);
                    }

                    if (uc.ContactProvider is IOutlookContactProvider)
                    {
                        _outlookPresenceContact = uc;
                        _outlookPresenceContact.Changed += new EventHandler(_PresenceContactChangedHandler);
                    }
                }
            }
            else
            {
                throw new PhoneStarModelException("BUG My Contact from RootContactProvider is NOT an Amalgamated Contact");
            }
        }
        /// <summary>
        /// True while an override (Phone, Away or Busy) is applied; _MSNContactChanged uses it to
        /// decide whether an MSN change should drop the saved status.
        /// </summary>
        private bool _active = false;
        private IUnassociatedContact _telephonyPresenceContact;
        private IUnassociatedContact _outlookPresenceContact;
        private IUnassociatedContact _skypePresenceContact;
        private IUnassociatedContact _msnPresenceContact;
        /// <summary>
        /// Idle means no override; each of the other three maps to a fixed MSN and Skype status in
        /// _pushPresence.
        /// </summary>
        private enum PresenceControllerState { Idle, Busy, Away, Phone };
        /// <summary>
        /// Saved MSN status to restore later. msnpOffline doubles as the marker for nothing saved,
        /// which is why _savePresence maps ignored values back to it.
        /// </summary>
        private MSNPresence _msnPresence = MSNPresence.msnpOffline;
        /// <summary>
        /// Saved Skype status, with Unknown as the marker for nothing saved.
        /// </summary>
        private SkypeUserPresence _skypePresence = SkypeUserPresence.Unknown;
        /// <summary>
        /// These statuses are never saved. While the saved value is one of them, _setMSNPresence
        /// writes nothing, so an offline or invisible user is left untouched.
        /// </summary>
        private List<MSNPresence> _msnIgnore = new List<MSNPresence>(
            new MSNPresence[] { MSNPresence.msnpOffline,
                                MSNPresence.msnpInvisible,
                                MSNPresence.msnpUnknown });
        /// <summary>
        /// Plays the same role for Skype; DoNotDisturb is included, so a user who is already in
        /// do-not-disturb is never overridden.
        /// </summary>
        private List<SkypeUserPresence> _skypeIgnore = new List<SkypeUserPresence>(
            new SkypeUserPresence[] { SkypeUserPresence.Unknown,
                                      SkypeUserPresence.Hidden,
                                      SkypeUserPresence.Offline,
                                      SkypeUserPresence.DoNotDisturb });
        /// <summary>
        /// On the first write, a saved Busy is rewritten to msnpOnline, so after an override the
        /// user is restored to Online rather than Busy.
        /// </summary>
        private List<MSNPresence> _msnSquash = new List<MSNPresence>(
            new MSNPresence[] { MSNPresence.msnpBusy });

        /// <summary>
        /// Recomputes the override from the current telephony and Outlook entries. Saving comes
        /// first, so the user's own status is captured before _pushPresence may replace it.
        /// </summary>
        void _updateIMPresence()
        {
            _savePresence();
            EntryPrioritizer prioritizer = new EntryPrioritizer();

            // An entry whose cast fails reaches Visit as null and is skipped there.
            foreach (IContactEntry ientry in _telephonyPresenceContact.Entries)
            {
                ILANCTEPresenceContactEntry entry = ientry as ILANCTEPresenceContactEntry;
                prioritizer.Visit(entry);
            }

            foreach (IContactEntry ientry in _outlookPresenceContact.Entries)
            {
                IOutlookServicePresenceContactEntry entry =
                    ientry as IOutlookServicePresenceContactEntry;
                prioritizer.Visit(entry);
            }

            // With no usable entry the prioritizer still reports Idle, its default state.
            _pushPresence(prioritizer.State);
        }

        /// <summary>
        /// Starts at Idle, so a first result of Idle does nothing.
        /// </summary>
        private PresenceControllerState _lastState = PresenceControllerState.Idle;
        private void _pushPresence(PresenceControllerState presenceControllerState)
        {
            // Only a change of state acts. Busy then Phone rewrites both services, while Busy then
            // Busy leaves them alone.
            if (presenceControllerState != _lastState)
            {
                _lastState = presenceControllerState;
                switch (presenceControllerState)
                {
                    // Phone and Busy both set Skype to DoNotDisturb but give MSN different
                    // statuses.
                    case PresenceControllerState.Phone:
                        _active = true;
                        _setMSNPresence(MSNPresence.msnpOnThePhone);
                        _setSkypePresence(SkypeUserPresence.DoNotDisturb);

                        break;

                    case PresenceControllerState.Away:
                        _active = true;
                        _setMSNPresence(MSNPresence.msnpAway);
                        _setSkypePresence(SkypeUserPresence.Away);
                        break;

                    case PresenceControllerState.Busy:
                        _active = true;
                        _setMSNPresence(MSNPresence.msnpBusy);
                        _setSkypePresence(SkypeUserPresence.DoNotDisturb);
                        break;

                    // Idle, the only remaining member, puts back the saved statuses and ends the
                    // override.
                    default:
                        _restorePresence();
                        _active = false;
                        break;
                }
            }
        }
        /// <summary>
        /// Captures the user's current IM status only when nothing is saved yet, so repeated
        /// updates during an override never record a status the controller set itself. For example,
        /// MSN reads msnpAway and it is saved; a later read of msnpOnThePhone is skipped because
        /// _msnPresence is no longer msnpOffline. An ignored status leaves the marker in place.
        /// </summary>
        private void _savePresence()
        {
            if (_msnPresence == MSNPresence.msnpOffline)
            {
                _msnPresence = _getMSNPresence();
                if (_msnIgnore.Contains(_msnPresence))
                {
                    _msnPresence = MSNPresence.msnpOffline;
                }
            }
            if (_skypePresence == SkypeUserPresence.Unknown)
            {
                _skypePresence = _getSkypePresence();
                if (_skypeIgnore.Contains(_skypePresence))
                {
                    _skypePresence = SkypeUserPresence.Unknown;
                }
            }
        }
        /// <summary>
        /// Puts back the saved statuses and then clears both saved values, so the next override
        /// captures fresh ones.
        /// </summary>
        private void _restorePresence()
        {
            MSNPresence presence = _getMSNPresence();

            switch (presence)
            {
                // Either we have no corisponding MSN Contact Entry, or we're 
                // Offline, so we have no idea what to do...
                case MSNPresence.msnpOffline:
                    break;

                // Don't make strong assertions that conflict with MSN
                case MSNPresence.msnpInvisible:
                    break;

                default:
                    _setMSNPresence(_msnPresence);
                    break;
            }

            SkypeUserPresence skypePresence = _getSkypePresence();

            // Skype is left alone when it reports Unknown, which includes having no Skype presence
            // entry, or Hidden.
            if ((skypePresence != SkypeUserPresence.Unknown) && (skypePresence != SkypeUserPresence.Hidden))
            {
                _setSkypePresence(_skypePresence);
            }
            // The reset also happens when nothing was written, so a skipped restore does not keep
            // a stale saved status.
            _msnPresence = MSNPresence.msnpOffline;
            _skypePresence = SkypeUserPresence.Unknown;
        }

        /// <summary>
        /// Returns the status of the first MSN presence entry, or msnpOffline when there is none.
        /// </summary>
        private MSNPresence _getMSNPresence()
        {
            MSNPresence result = MSNPresence.msnpOffline;

            foreach (IContactEntry ientry in _msnPresenceContact.Entries)
            {
                IMSNServicePresenceContactEntry entry = ientry as IMSNServicePresenceContactEntry;

                if (entry != null)
                {
                    result = entry.Presence;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes presence to every MSN presence entry, but the guard tests the saved _msnPresence,
        /// not the argument. Example: the user's Busy is saved; the Phone override turns the saved
        /// value into msnpOnline and writes msnpOnThePhone; on restore, msnpOnline is written back.
        /// </summary>
        private void _setMSNPresence(MSNPresence presence)
        {
            if (!_msnIgnore.Contains(_msnPresence))
            {
                if (_msnSquash.Contains(_msnPresence))
                {
                    _msnPresence = MSNPresence.msnpOnline;
                }
                foreach (IContactEntry entry in _msnPresenceContact.Entries)
                {
                    IMSNServicePresenceContactEntry msnEntry = entry as IMSNServicePresenceContactEntry;

                    if (msnEntry != null)
                    {
                        msnEntry.SetPresence(presence);
                        // The Presence property is also assigned, unless the entry reports
                        // msnpUnknown after SetPresence.
                        if (msnEntry.Presence != MSNPresence.msnpUnknown)
                        {
                            msnEntry.Presence = presence;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the status of the first Skype presence entry, or Unknown when there is none.
        /// </summary>
        private SkypeUserPresence _getSkypePresence()
        {
            SkypeUserPresence result = SkypeUserPresence.Unknown;

            foreach (IContactEntry ientry in _skypePresenceContact.Entries)
            {
                ISkypeServicePresenceContactEntry entry = ientry as ISkypeServicePresenceContactEntry;

                if (entry != null)
                {
                    result = entry.Presence;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes presence to every Skype presence entry unless the saved Skype status is ignored.
        /// A saved Unknown (nothing captured) or DoNotDisturb therefore blocks every Skype change.
        /// </summary>
        private void _setSkypePresence(SkypeUserPresence presence)
        {
            if (!_skypeIgnore.Contains(_skypePresence))
            {
                foreach (IContactEntry entry in _skypePresenceContact.Entries)
                {
                    ISkypeServicePresenceContactEntry skypeEntry = entry as ISkypeServicePresenceContactEntry;

                    if (skypeEntry != null)
                    {
                        skypeEntry.SetPresence(presence);
                    }
                }
            }
        }

        private BcmDevicePresenceState _getBCMPresence()
        {
            BcmDevicePresenceState result = BcmDevicePresenceState.Idle;

            foreach (IContactEntry ientry in _telephonyPresenceContact.Entries)
            {
                ILANCTEServicePresenceContactEntry entry = ientry as ILANCTEServicePresenceContactEntry;

                if (entry != null)
                {
                    result = entry.State;
                    break;
                }
            }

            return result;
        }

        private OutlookPresenceEnumeration _getOutlookPresence()
        {
            OutlookPresenceEnumeration result = OutlookPresenceEnumeration.Free;

            IOutlookServicePresenceContactEntry entry = null;
            foreach (IContactEntry ientry in _outlookPresenceContact.Entries)
            {
                IOutlookServicePresenceContactEntry e = ientry as IOutlookServicePresenceContactEntry;

                if (e != null)
                {
                    entry = e;
                    break;
                }
            }

            if ((entry != null) && (entry.Meetings.Length > 0))
            {
                result = OutlookPresenceEnumeration.Busy;
                foreach (IOutlookPresence mtg in entry.Meetings)
                {
                    if (mtg.PresenceState > result)
                    {
                        result = mtg.PresenceState;
                        if (result == OutlookPresenceEnumeration.Away)
                        {
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Handles Changed events from both the telephony and the Outlook contact.
        /// </summary>
        private void _PresenceContactChangedHandler(object sender, EventArgs e)
        {
            _updateIMPresence();
        }

        /// <summary>
        /// An MSN change seen while no override is active is taken as the user's own. The saved
        /// status is dropped, so the next _savePresence reads it again. During an override the
        /// saved value is kept.
        /// </summary>
        private void _MSNContactChanged(object sender, EventArgs e)
        {
            if (!_active)
            {
                _msnPresence = MSNPresence.msnpOffline;
            }
        }

        /// <summary>
        /// A visitor that keeps the entry with the lowest weight in _presEntryWeightMap and reports
        /// that entry's mapped state. Its current weight only ever moves down, so each ranking
        /// needs a new instance.
        /// </summary>
        private class EntryPrioritizer : IVisitor, ILANCTEPresenceContactEntryVisitor, IOutlookServicePresenceContactEntryVisitor
        {
            /// <summary>
            /// Lower weight wins. Outlook Away and Busy outrank every telephony state. Ringing,
            /// call-waiting and on-call outrank all remaining states, which map to Idle. Example:
            /// telephony OnCall (4, Phone) with Outlook Busy (1, Busy) yields Busy; telephony
            /// Ringing (2) with Outlook Free (11) yields Phone.
            /// </summary>
            static EntryPrioritizer()
            {
                _presEntryWeightMap = new Dictionary<object, KeyValuePair<int, PresenceControllerState>>();
                _presEntryWeightMap.Add(OutlookPresenceEnumeration.Away,
                    new KeyValuePair<int, PresenceControllerState>(0, PresenceControllerState.Away));

                _presEntryWeightMap.Add(OutlookPresenceEnumeration.Busy,
                    new KeyValuePair<int, PresenceControllerState>(1, PresenceControllerState.Busy));

                _presEntryWeightMap.Add(BcmDevicePresenceState.Ringing,
                    new KeyValuePair<int, PresenceControllerState>(2, PresenceControllerState.Phone));

                _presEntryWeightMap.Add(BcmDevicePresenceState.CallWait,
                    new KeyValuePair<int, PresenceControllerState>(3, PresenceControllerState.Phone));

                _presEntryWeightMap.Add(BcmDevicePresenceState.OnCall,
                    new KeyValuePair<int, PresenceControllerState>(4, PresenceControllerState.Phone));
                _presEntryWeightMap.Add(BcmDevicePresenceState.DoNotDisturb,
                    new KeyValuePair<int, PresenceControllerState>(5, PresenceControllerState.Idle));
                _presEntryWeightMap.Add(BcmDevicePresenceState.Forwarded,
                    new KeyValuePair<int, PresenceControllerState>(6, PresenceControllerState.Idle));
                _presEntryWeightMap.Add(BcmDevicePresenceState.Unavailable,
                    new KeyValuePair<int, PresenceControllerState>(7, PresenceControllerState.Idle));
                _presEntryWeightMap.Add(BcmDevicePresenceState.Idle,
                    new KeyValuePair<int, PresenceControllerState>(8, PresenceControllerState.Idle));
                _presEntryWeightMap.Add(OutlookPresenceEnumeration.Finished,
                    new KeyValuePair<int, PresenceControllerState>(9, PresenceControllerState.Idle));
                _presEntryWeightMap.Add(OutlookPresenceEnumeration.NotStarted,
                    new KeyValuePair<int, PresenceControllerState>(10, PresenceControllerState.Idle)); 
                _presEntryWeightMap.Add(OutlookPresenceEnumeration.Free,
                    new KeyValuePair<int, PresenceControllerState>(11, PresenceControllerState.Idle));
            }
            public void Visit(IOutlookServicePresenceContactEntry entry)
            {
                if(entry != null)
                {
                    // If a Presence value is missing from the map, the indexer throws
                    // KeyNotFoundException.
                    KeyValuePair<int, PresenceControllerState> wvp = _presEntryWeightMap[entry.Presence];
                    int weight = wvp.Key;
                    // A weight of -1 means nothing has been chosen yet. With equal weights, the
                    // entry visited first is kept.
                    if(weight < _currentWeight || _currentWeight == -1)
                    {
                        _currentWeight = weight;
                        _currentEntry = entry;
                        _state = wvp.Value;
                    }
                }
            }
            public void Visit(ILANCTEPresenceContactEntry entry)
            {
                if(entry != null)
                {
                    // Telephony entries are ranked by State rather than by Presence.
                    KeyValuePair<int, PresenceControllerState> wvp = _presEntryWeightMap[entry.State];
                    int weight = wvp.Key;
                    if (weight < _currentWeight || _currentWeight == -1)
                    {
                        _currentWeight = weight;
                        _currentEntry = entry;
                        _state = wvp.Value;
                    }
                }
            }
            public PresenceControllerState State
            {
                get
                {
                    return _state;
                }
            }
            public IContactEntry PriorityEntry
            {
                get
                {
                    return _currentEntry;
                }
            }
            private IContactEntry _currentEntry;
            private int _currentWeight = -1;
            /// <summary>
            /// Stays Idle, the enum's first member, until an entry is chosen.
            /// </summary>
            private PresenceControllerState _state;
            /// <summary>
            /// The keys are boxed values of two enum types. A boxed enum equals only a value of the
            /// same enum type, so Outlook and telephony states with the same number stay distinct
            /// keys.
            /// </summary>
            static Dictionary<object, KeyValuePair<int, PresenceControllerState>> _presEntryWeightMap;
        }
    }
}
