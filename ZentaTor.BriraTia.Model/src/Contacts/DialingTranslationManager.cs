/*
 * Turns raw phone numbers into the strings that are actually dialled, and stores per-entry
 * overrides of those strings. Every number is first stripped to digits and '+', '*' and '#'. An
 * intracompany rule (on/off, prefix, length) then picks among leaving the number as it is, adding
 * the prefix, or passing it to TAPIUtil. The overrides are read from an XML data file on a
 * thread-pool thread started by the constructor; override reads and writes wait on a
 * ManualResetEvent for up to ten seconds until that load has finished. Subscribers are held only
 * through weak references. When a rule changes, one notification is queued on the constructing
 * thread's dispatcher and sent to every subscriber that is still alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Windows.Threading;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Utils;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// Class containing dialing number translation rules.
    /// </summary>
    public class DialingTranslationManager : IDialingTranslationManager
    {
        /// <summary>
        /// Digits 0-9 are checked separately; these are the only other characters a dialled number
        /// can keep.
        /// </summary>
        private static readonly List<char> _dialableChars = new List<char>(new char[] { '+', '*', '#' });

        /// <summary>
        /// Keeps digits, the characters in _dialableChars and, when AAllowSpaces is set, spaces;
        /// null or empty input gives string.Empty, never null. Example: "(555) 123-4567" gives
        /// "5551234567", or "555 1234567" when spaces are allowed.
        /// </summary>
        private string _stripNonDialableCharacters(string APhoneNumber, bool AAllowSpaces)
        {
            string retVal=string.Empty;
            if (!string.IsNullOrEmpty(APhoneNumber))
            {
                StringBuilder filteredNumber = new StringBuilder(APhoneNumber.Length);
                foreach (char c in APhoneNumber)
                {
                    if ((c >= '0' && c <= '9') || _dialableChars.Contains(c) || (AAllowSpaces && c == ' '))
                    {
                        filteredNumber.Append(c);
                    }
                }

                retVal = filteredNumber.ToString();
            }
            return retVal;
        }

        /// <summary>
        /// Captured in the constructor; rule-change notifications are sent through it, so
        /// subscribers are called on the thread that built the manager.
        /// </summary>
        private Dispatcher _ownerThreadDispatcher;
        private XmlDataFile _DataFile;
        private DialingOverrideTable _PhoneNumberOverrides;
        private bool _isLoaded;
        /// <summary>
        /// Starts unsignalled and is set once, after the overrides have loaded; it is never reset,
        /// so later waits return at once.
        /// </summary>
        ManualResetEvent _loadingWaitHandle;

        /// <summary>
        /// We slim down the table of registered event handlers whenever the number of additions/removals reaches a certain level.
        /// </summary>
        private int _subscriptionsSinceLastClean = 0;

        /// <summary>
        /// Cleans the list of weak referenced event handlers of any that are no longer alive.
        /// </summary>
        private void _cleanWeakReferencedEventHandlers()
        {
            // The counter is only read and changed under the same lock that guards the handler
            // list.
            lock (_weakReferencedEventHandlers)
            {
                const int MinSubscriptionsBetweenClean = 100;
                _subscriptionsSinceLastClean++;
                // Dead references are swept only on every 101st registration, not on each one, so
                // registering stays cheap.
                if (_subscriptionsSinceLastClean > MinSubscriptionsBetweenClean)
                {
                    _subscriptionsSinceLastClean = 0;

                    int removed = 0;

                    // Walks backwards so RemoveAt does not shift entries that are still to be
                    // checked.
                    for (int i = _weakReferencedEventHandlers.Count - 1; i >= 0; --i)
                    {
                        if (!_weakReferencedEventHandlers[i].IsAlive)
                        {
                            _weakReferencedEventHandlers.RemoveAt(i);
                            removed++;
                        }
                    }

                }
            } // lock
        }

        /// <summary>
        /// Returns true when loading is already done or finishes within ATimeout, and false if the
        /// wait times out. Each wait, whether it succeeds or times out, is logged as a warning.
        /// </summary>
        private bool _blockUntilInitialised(TimeSpan ATimeout)
        {
            bool retVal = true;
            // _isLoaded is set before the handle is signalled, so this check lets callers skip
            // WaitOne once loading is done.
            if (!_isLoaded)
            {
                DateTime start = DateTime.Now;
                retVal = _loadingWaitHandle.WaitOne(ATimeout);
                string message;
                if (retVal)
                {
                    message = "Had to wait for " + (DateTime.Now - start).TotalMilliseconds.ToString("##0.##ms") + " until overriden phone numbers were loaded";
                }
                else
                {
                    message = "Had to wait until overriden phone numbers were loaded, but timed out after " + ATimeout.TotalMilliseconds.ToString("##0.##ms");
                }
                InTouchApplicationLog.WriteEntry(
                    message,
                    LogDetailLevel.Low,
                    InTouchLogCategory.DialingTranslation,
                    InTouchEventIdOperation.InitialisationIssue,
                    EventLogEntryType.Warning);
            }
            return retVal;
        }

        public DialingTranslationManager()
        {
            // Taken from the thread running the constructor, so that thread's dispatcher receives
            // every later rule-change notification.
            _ownerThreadDispatcher = Dispatcher.CurrentDispatcher;
            _loadingWaitHandle = new ManualResetEvent(false);

            // Logging failures are swallowed here and below, so a broken log cannot stop the
            // manager being built.
            try
            {
                InTouchApplicationLog.WriteTraceEntry(
                    "Loading phone number overrides...",
                    LogDetailLevel.Low,
                    InTouchLogCategory.ContactTreeLoader,
                    InTouchEventIdOperation.SystemInformation,
                    EventLogEntryType.Information);
            }
            catch
            {
            }

            _DataFile = new Model.Contacts.XmlDataFile(_ownerThreadDispatcher, "phonenumbers");
            // The overrides file sits in the configured config directory; its backup has the same
            // name with a .bak extension.
            _DataFile.FileName = System.IO.Path.Combine(PhoneStarConfiguration.Instance.ConfigDir, "Phone numbers.xml");
            _DataFile.BackupFileName = System.IO.Path.ChangeExtension(_DataFile.FileName, ".bak");

            _PhoneNumberOverrides = new DialingOverrideTable(_DataFile, "overridetable");
            // Loading runs on the thread pool so construction does not wait on file I/O. If the
            // work item cannot be queued, the else branch loads synchronously, so the flag and the
            // handle are set on both paths.
            if (!ThreadPool.QueueUserWorkItem(
                (object unusedParam) =>
                {
                    _PhoneNumberOverrides.Load();
                    // The flag is set before Set(), so a waiter that wakes up already sees
                    // _isLoaded as true.
                    _isLoaded = true;

                    _loadingWaitHandle.Set();

                    try
                    {
                        InTouchApplicationLog.WriteTraceEntry(
                            string.Format("Finished loading {0} phone number overrides.", _PhoneNumberOverrides.Count),
                            LogDetailLevel.Low,
                            InTouchLogCategory.ContactTreeLoader,
                            InTouchEventIdOperation.SystemInformation,
                            EventLogEntryType.Information);
                    }
                    catch
                    {
                    }
                }))
            {
                _PhoneNumberOverrides.Load();
                _isLoaded = true;
                _loadingWaitHandle.Set();
                try
                {
                    InTouchApplicationLog.WriteEntry(
                        string.Format("Async load failed. Finished loading {0} phone number overrides sychronously.", _PhoneNumberOverrides.Count),
                        LogDetailLevel.Debug,
                        InTouchLogCategory.ContactTreeLoader,
                        InTouchEventIdOperation.SystemInformation,
                        EventLogEntryType.Warning);
                }
                catch
                {
                }
            }

            // Only the first DialingRulesSection is used. With no section, the defaults stay:
            // disabled, empty prefix, length 7.
            ConfigSectionBase[] DialingRulesSections = PhoneStarConfiguration.Instance.GetSectionByType(typeof(DialingRulesSection));
            if (DialingRulesSections.Length > 0)
            {
                DialingRulesSection drulesSection = DialingRulesSections[0] as DialingRulesSection;
                if (drulesSection != null)
                {
                    // These go through the property setters, so any value that differs from the
                    // default queues a rule-change notification on the owner dispatcher.
                    IntracompanyDialingEnabled = drulesSection.IntraBCMDialingRulesEnabled;
                    IntracompanyDialingPrefix = drulesSection.IntraBCMPrefix;
                    IntracompanyPhoneNumberLength = drulesSection.IntraBCMLength;
                }
            }
        }

        /// <summary>
        /// Strips the number without spaces, passes it to TAPIUtil.GetFullCanonical, and strips the
        /// result again with spaces allowed. A number with no dialable characters gives
        /// string.Empty and never reaches TAPIUtil.
        /// </summary>
        public string GetFullCanonical(string ARawPhoneNumber)
        {
            string fullCanonicalPhoneNumber = string.Empty;
            string thisNumber = _stripNonDialableCharacters(ARawPhoneNumber, false);
            if (!string.IsNullOrEmpty(thisNumber))
            {
                fullCanonicalPhoneNumber = _stripNonDialableCharacters(Utils.TAPI.TAPIUtil.Instance.GetFullCanonical(thisNumber, false, thisNumber), true);
                if (fullCanonicalPhoneNumber == null)
                {
                    fullCanonicalPhoneNumber = string.Empty;
                }
            }

            return fullCanonicalPhoneNumber;
        }

        /// <summary>
        /// Chooses a translation by comparing the stripped length with
        /// IntracompanyPhoneNumberLength. With length 7: "456-7890" becomes "4567890" (7 digits)
        /// and gets IntracompanyPrefix, "4567" gets None, and "01234567890" gets TAPITranslation.
        /// When the rule is disabled, the answer is always TAPITranslation.
        /// </summary>
        public DialingTranslation TranslationRequired(string ARawPhoneNumber)
        {
            DialingTranslation retVal;

            if (IntracompanyDialingEnabled)
            {
                // A null raw number strips to an empty string, so it has length 0 and gets None
                // whenever the rule is on.
                string thisPhoneNumber = _stripNonDialableCharacters(ARawPhoneNumber, false);
                if (thisPhoneNumber.Length < IntracompanyPhoneNumberLength)
                {
                    retVal = DialingTranslation.None;
                }
                else if (thisPhoneNumber.Length == IntracompanyPhoneNumberLength)
                {
                    retVal = DialingTranslation.IntracompanyPrefix;
                }
                else
                {
                    retVal = DialingTranslation.TAPITranslation;
                }
            }
            else
            {
                retVal = DialingTranslation.TAPITranslation;
            }

            return retVal;
        }

        /// <summary>
        /// Same strip, translate, strip-with-spaces sequence as GetFullCanonical, but through
        /// TAPIUtil.TranslateAddress; empty input skips the call.
        /// </summary>
        private string _getTAPITranslatedPhoneNumber(string APhoneNumber)
        {
            string translatedPhoneNumber = string.Empty;
            string thisNumber = _stripNonDialableCharacters(APhoneNumber, false);
            if (!string.IsNullOrEmpty(thisNumber))
            {
                translatedPhoneNumber = _stripNonDialableCharacters(Utils.TAPI.TAPIUtil.Instance.TranslateAddress(thisNumber), true);
                if (translatedPhoneNumber == null)
                {
                    translatedPhoneNumber = string.Empty;
                }
            }

            return translatedPhoneNumber;
        }

        /// <summary>
        /// ATranslationPerformed reports which branch was taken, so callers can tell later whether
        /// a rule change affects the number.
        /// </summary>
        public string TranslateNumberForDialing(string ARawPhoneNumber, out DialingTranslation ATranslationPerformed)
        {
            string translatedPhoneNumber = _stripNonDialableCharacters(ARawPhoneNumber, false);

            // TranslationRequired strips the raw number again itself, so it measures the same
            // digits held in translatedPhoneNumber.
            DialingTranslation translation = TranslationRequired(ARawPhoneNumber);

            switch (translation)
            {
                case DialingTranslation.IntracompanyPrefix:
                    // Example: with prefix "9", "123-4567" is dialled as "91234567".
                    translatedPhoneNumber = IntracompanyDialingPrefix + translatedPhoneNumber;
                    break;
                case DialingTranslation.TAPITranslation:
                    // The TAPI path starts again from the raw number, so the stripped value
                    // computed above is discarded on this branch.
                    translatedPhoneNumber = _getTAPITranslatedPhoneNumber(ARawPhoneNumber);
                    break;
                case DialingTranslation.None:
                default:
                    // don't modify
                    break;
            }

            ATranslationPerformed = translation;

            // Ensures the caller never receives null.
            if (translatedPhoneNumber == null)
            {
                translatedPhoneNumber = string.Empty;
            }

            return translatedPhoneNumber;
        }

        /// <summary>
        /// Determines whether intracompany dialing is enabled.  If it is, we can use
        /// the IntracompanyPhoneNumberLength as the arbiter of rules as to how to translate phone numbers.  If it's not, we have
        /// to apply TAPI translations.
        /// </summary>
        public bool IntracompanyDialingEnabled
        {
            get
            {
                return _intracompanyDialingEnabled;
            }
            set
            {
                // The notification is queued only when the value actually changes; assigning the
                // current value does nothing.
                if (_intracompanyDialingEnabled != value)
                {
                    _intracompanyDialingEnabled = value;
                    OnIntracompanyPrefixRulesChanged();
                }
            }
        }

        /// <summary>
        /// This length of telephone numbers that require intracompany dialing rules to be applied.
        /// </summary>
        public int IntracompanyPhoneNumberLength
        {
            get
            {
                return _intracompanyPhoneNumberLength;
            }
            set
            {
                if (_intracompanyPhoneNumberLength != value)
                {
                    _intracompanyPhoneNumberLength = value;
                    OnIntracompanyPrefixRulesChanged();
                }
            }
        }

        /// <summary>
        /// The prefix applied to telephone number strings of the required length to create the dialing string. This should always have only numbers (or +*#)
        /// </summary>
        public string IntracompanyDialingPrefix
        {
            get
            {
                return _intracompanyDialingPrefix;
            }
            set
            {
                // The prefix is stored stripped, so a null value is stored as string.Empty and
                // "9-1" is stored as "91"; assigning something that strips to the current prefix
                // does nothing.
                string newPrefix = _stripNonDialableCharacters(value, false);
                if (_intracompanyDialingPrefix != newPrefix)
                {
                    _intracompanyDialingPrefix = newPrefix;
                    OnIntracompanyPrefixRulesChanged();
                }
            }
        }

        private bool _intracompanyDialingEnabled;
        /// <summary>
        /// Default length used until a DialingRulesSection supplies one.
        /// </summary>
        private int _intracompanyPhoneNumberLength = 7;
        private string _intracompanyDialingPrefix = string.Empty;

        /// <summary>
        /// For optimisation's sake, we only fire the event when the intracompany prefix rules change
        /// once on the next dispatcher cycle.  If we get more events btw we ignore them.
        /// </summary>
        private void OnIntracompanyPrefixRulesChanged()
        {
            // Several rule changes before the dispatcher runs produce one notification; for
            // example, loading all three settings in the constructor queues only one.
            if (!_intracompanyChangedEventQueued)
            {
                _intracompanyChangedEventQueued = true;
                // Runs on the thread that constructed the manager, whichever thread changed the
                // rule.
                _ownerThreadDispatcher.BeginInvoke(new ThreadStart(
                    () =>
                    {
                        // The flag is cleared before handlers run, so a rule change made inside a
                        // handler queues a new notification instead of being lost.
                        _intracompanyChangedEventQueued = false;
                         // We have a local list of delegates to call 
                        List<IDialingTranslationManagerEvents> targetEventHandlers = new List<IDialingTranslationManagerEvents>();

                        // iterate over the handlers to add target objects to the local list
                        lock (_weakReferencedEventHandlers)
                        {
                            // Live targets are copied out under the lock and called outside it, so
                            // a handler can register or unregister without deadlocking or changing
                            // the list while it is being enumerated.
                            foreach (WeakReference handler in _weakReferencedEventHandlers)
                            {
                                IDialingTranslationManagerEvents target = handler.Target as IDialingTranslationManagerEvents;
                                if (target != null)
                                {
                                    targetEventHandlers.Add(target);
                                }
                            }
                        }

                        // now we can iterate over our local list of delegates securely...
                        foreach (IDialingTranslationManagerEvents target in targetEventHandlers)
                        {
                            // Every notification reports IntracompanyPrefix as the affected
                            // translation type, because only the intracompany settings raise it.
                            target.DialingTranslationManager_RulesChanged(this, new TranslationRulesChangedArgs(DialingTranslation.IntracompanyPrefix));
                        }
                    }));
            }
        }

        public string GetOverrideForPhoneNumber(PhoneNumberContactEntryID ID)
        {
            string phoneNumberOverride = string.Empty;

            // Waits at most ten seconds for the initial load; on timeout no lookup happens and
            // string.Empty is returned.
            if (_blockUntilInitialised(new TimeSpan(0, 0, 10)))
            {
                _PhoneNumberOverrides.TryGetValue(ID, out phoneNumberOverride);
            }

            return phoneNumberOverride;
        }

        public bool SetOverrideForPhoneNumber(PhoneNumberContactEntryID ID, string AOverridePhoneNumber)
        {
            bool success = false;
            // A null or empty override is refused and returns false without waiting; removing an
            // override goes through ClearOverrideForPhoneNumber.
            if (!String.IsNullOrEmpty(AOverridePhoneNumber) && _blockUntilInitialised(new TimeSpan(0, 0, 10)))
            {
                // Don't writeback old values
                string oldValue;
                // Writing the value it already has neither changes the table nor calls Invalidate.
                if (_PhoneNumberOverrides.TryGetValue(ID, out oldValue))
                {
                    if (oldValue != AOverridePhoneNumber)
                    {
                        _PhoneNumberOverrides[ID] = AOverridePhoneNumber;
                        _PhoneNumberOverrides.Invalidate();
                    }
                }
                else
                {
                    _PhoneNumberOverrides[ID] = AOverridePhoneNumber;
                    _PhoneNumberOverrides.Invalidate();
                }
                // Returns true even when the stored value was already the same.
                success = true;
            }

            return success;
        }

        public void ClearOverrideForPhoneNumber(PhoneNumberContactEntryID ID)
        {
            // The result of the wait is not checked, so the removal is attempted even after a
            // timeout.
            _blockUntilInitialised(new TimeSpan(0, 0, 10));
            if (_PhoneNumberOverrides.Remove(ID))
            {
                // Invalidate is called only when an entry was actually removed.
                _PhoneNumberOverrides.Invalidate();
            }
        }

        #region Event handling

        // A list of weak references to the event handler delegates owned by our
        // subscribers. We do this, rather than keeping normal references to the
        // delegates themselves, so that the Subscribers are able to be garbage collected while we still maintain our list
        private List<WeakReference> _weakReferencedEventHandlers = new List<WeakReference>();

        private bool _intracompanyChangedEventQueued;

        /// <summary>
        /// Only a WeakReference is stored, so registering does not keep the subscriber alive.
        /// Registering the same object twice stores two references, and it is then notified twice.
        /// </summary>
        public void RegisterWeakReferencedEventHandlers(IDialingTranslationManagerEvents AEventHandlers)
        {
            if (AEventHandlers != null)
            {
                WeakReference handler = new WeakReference(AEventHandlers);
                lock (_weakReferencedEventHandlers)
                {
                    // Every registration also counts towards the periodic sweep of dead
                    // references.
                    _weakReferencedEventHandlers.Add(handler);

                    // Slimdown the table of weak references...
                    _cleanWeakReferencedEventHandlers();
                }
            }
        }

        /// <summary>
        /// Matches by reference identity and removes only the first live match; returns false for
        /// null, for a subscriber that is not registered, or for one that has already been
        /// collected.
        /// </summary>
        public bool UnregisterWeakReferencedEventHandlers(IDialingTranslationManagerEvents AEventHandlers)
        {
            bool retVal = false;
            if (AEventHandlers != null)
            {
                lock (_weakReferencedEventHandlers)
                {
                    foreach (WeakReference r in _weakReferencedEventHandlers)
                    {
                        IDialingTranslationManagerEvents target = r.Target as IDialingTranslationManagerEvents;
                        if (target == AEventHandlers)
                        {
                            retVal = _weakReferencedEventHandlers.Remove(r);
                            // Leaves the loop straight after removing, before the enumerator would
                            // notice the list has changed.
                            break;
                        }
                    }
                }
            }

            return retVal;
        }
        #endregion Event handling
    }

    #region GetContact Event Argument classes

    /// <summary>
    /// Contains information that was returned from the server as a response to a 
    /// GetContact request.
    /// </summary>
    public class GetContactResponseArgs : EventArgs
    {
        public IContactDirectory Directory
        {
            get { return _directory; }
        }

        public int Index
        {
            get { return _index; }
        }

        public string SearchTerm
        {
            get { return _searchTerm; }
        }

        public IContact Contact
        {
            get { return _contact; }
        }

        /// <summary>
        /// Holds the directory, index, search term and contact that are passed in; the getters
        /// return them unchanged.
        /// </summary>
        public GetContactResponseArgs(IContactDirectory directory, int index, string search_term, IContact contact)
        {
            _directory = directory;
            _index = index;
            _searchTerm = search_term;
            _contact = contact;
        }

        #region Member variables

        private IContactDirectory _directory;
        private int _index;
        private string _searchTerm;
        private IContact _contact;

        #endregion
    }

    #endregion
}
