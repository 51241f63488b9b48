/*
 * Drives an InTouchPanel by keeping four grid sources: filtered and unfiltered lists of contact
 * presenters and of missed-call presenters. It shows one of them in PrimeContactsGrid, chosen by
 * the missed-calls mode flag and whether the trimmed search text is empty. List events from the
 * contact and missed-call providers keep the unfiltered lists current, and search changes rebuild
 * the filtered list for the current mode. The constructor must assign _model and _panel before
 * _initialize, which subscribes the handlers, builds the lists, creates the child presenters and
 * then sets localized text. UnInitialize detaches the handlers attached in both places and tears
 * the child presenters down.
 */
namespace ZentaTor.BriraTia.UI.Presenters.Panel
{
    using System;
    using System.Collections.Generic;
    using ZentaTor.Localization;
    using ZentaTor.BriraTia.UI.Controls;
    using ZentaTor.BriraTia.UI.Presenters;
    using System.Windows.Forms;
    using ZentaTor.BriraTia.UI.Controls.Panel;
    using ZentaTor.BriraTia.Host;
    using ZentaTor.BriraTia.UI.Controls.VirtualGridView;
    using ZentaTor.BriraTia.Model.Contacts;
    using ZentaTor.BriraTia.UI.Presenters.Contacts;
    using ZentaTor.BriraTia.UI.Presenters.ControlBar;
    using ZentaTor.BriraTia.Conf;
    using ZentaTor.BriraTia.LANCTE.Service;
    using ZentaTor.BriraTia.UI.Presenters.Search;
    using ZentaTor.BriraTia.Utils.EventArgs;
    using ZentaTor.BriraTia.Model.MissedCalls;
    using ZentaTor.BriraTia.LogUtils;
    using ZentaTor.BriraTia.Model.Services;
    using ZentaTor.Localization;
    public class InTouchPanelPresenter
    {
        /// <summary>
        /// Missed calls with a TimeOfCall later than this count as new on the button. It starts at
        /// construction time and is reset on every mode toggle, so calls already seen then stop
        /// counting.
        /// </summary>
        private DateTime _timeAfterWhichMissedCallsAreConsideredNew = System.DateTime.Now;
        /// <summary>
        /// One ToolTip instance is shared by both buttons, the search box and the dial-number
        /// presenter.
        /// </summary>
        private ToolTip _toolTip = new ToolTip();

        private IPhoneStarHost _model;
        private DelayedSearchTextBoxEvent _searchEvent;
        private InTouchPanel _panel;

        /// <summary>
        /// Toggled only by the missed-calls button and read through IsShowingMissedCalls.
        /// </summary>
        private bool _showingMissedCalls;

        private LANCTEActiveCallAreaPresenter _callAreaPresenter;
        private InTouchControlBarPresenter _controlBarPresenter;
        private InTouchPanelErrorPresenter _errorPresenter;
        private AddContactsFormPresenter _addContactsFormPresenter;

        /// <summary>
        /// Contacts are kept in indexed wrappers that pair each IContact with its presenter, and
        /// the grid is bound to their UnderlyingSource. Missed calls use plain sources of
        /// MissedCallPresenter.
        /// </summary>
        private IndexedVirtualGridViewSource<IContact> _filteredContacts;
        private IndexedVirtualGridViewSource<IContact> _unfilteredContacts;
        private VirtualGridViewSource _filteredMissedCalls;
        private VirtualGridViewSource _unfilteredMissedCalls;

        private DialArbitraryNumberPresenter _dialNumberPresenter;

        /// <summary>
        /// Added contacts are inserted into the unfiltered list at the provider's index, and into
        /// the filtered list only when a non-empty trimmed search text matches them. Any other
        /// operation removes the contact from both lists. Exceptions escaping the handler are shown
        /// in a message box.
        /// </summary>
        private void _handleContactAddedRemoved(object sender, IndexedListEventArgs<IContact> e)
        {
           try
            {
                if (e.Operation == ZentaTor.BriraTia.Utils.EventArgs.ListOperation.Added)
                {

                    // This same presenter instance goes into both the unfiltered and the filtered
                    // list.
                    IGuiVirtualizable presenter = new ContactPresenter(e.Item, _model);
                    _unfilteredContacts.Insert(e.ItemIndex, e.Item, presenter);

                    // if this item, covered by this new added contact, substring-matches the current search filter, we need to add it to our "filtered contacts" grid

                    string userinputSearchFilter = _panel.SearchTextBox.Text;
                    // Whitespace-only text trims to empty and counts as no filter, the same rule
                    // _choosePresenterListToDisplay uses.
                    if (!string.IsNullOrEmpty(userinputSearchFilter))
                    {
                        userinputSearchFilter = userinputSearchFilter.Trim();
                    }

                    if (!string.IsNullOrEmpty(userinputSearchFilter))
                    {
                        if (e.Item.ContainsSubstring(userinputSearchFilter))
                        {
                            try
                            {
                                VirtualGridViewSource underlyingGrid = _filteredContacts.UnderlyingSource;
                                // The comparer casts both items to ContactPresenter, which holds
                                // because only ContactPresenters are added to the filtered list.
                                // Ordering follows the provider's own Compare on the contacts.
                                VirtualGridViewSource.VirtualGridViewSourceComparerDelegate del = (A, B) => { return _model.RootContactProvider.Compare((A as ContactPresenter).Contact, ((B as ContactPresenter)).Contact); };
                                int index = underlyingGrid.BinarySearch(presenter, del);
                                if (index < 0)
                                {
                                    // BinarySearch returns the bitwise complement of the insertion
                                    // point when there is no exact match. For example, -3 becomes
                                    // 2, which places the new contact before the item now at index
                                    // 2.
                                    index = ~index;
                                }
                                _filteredContacts.Insert(index, e.Item, presenter);
                            }
                            catch (Exception ex)
                            {
                                // this can happen if we're inserting into a "barely sorted" collection, which happens
                                // when the search filter is removed. we should never throw an exception though.
                            }
                        }

                    }
                }
                else
                {
                    // The contact is removed from the filtered list even when the current filter
                    // never included it.
                    _filteredContacts.Remove(e.Item);
                    _unfilteredContacts.Remove(e.Item);
                }
           }
           catch (Exception ex)
           {
               MessageBox.Show(ex.ToString());
           }
        }

        private void _handleMissedCallAddedRemoved(object sender, ListEventArgs<IMissedCall> e)
        {
            if (e.Operation == ZentaTor.BriraTia.Utils.EventArgs.ListOperation.Added)
            {
                // Index 0 puts the newest missed call at the top. The filtered list is not updated
                // here, so a new call appears there only after the next search rebuild.
                _unfilteredMissedCalls.Insert(0, new MissedCallPresenter(e.Item, _model));
                // The button count of new calls has to be refreshed after each addition.
                _UpdateMissedCallsButton();
            }
            else
            {
                // do a linear search for the presenter first
                MissedCallPresenter foundPresenter = _findMissedCallPresenter(_unfilteredMissedCalls, e.Item);

                // A removal is applied to the filtered list only when the call was found in the
                // unfiltered one.
                if (foundPresenter != null)
                {
                    _unfilteredMissedCalls.Remove(foundPresenter);
                    // A removed presenter is uninitialized once it leaves a list.
                    foundPresenter.UnInitialize();
                    // The call is removed from the filtered list even when the current filter
                    // would not have matched it. That list holds presenters of its own.
                    MissedCallPresenter filteredPresenter = _findMissedCallPresenter(_filteredMissedCalls, e.Item);
                    if (filteredPresenter != null)
                    {
                        _filteredMissedCalls.Remove(filteredPresenter);
                        filteredPresenter.UnInitialize();
                    }
                }
            }
        }

        /// <summary>
        /// The lists hold presenters, not calls, so finding the one that wraps a call takes a
        /// linear scan comparing references.
        /// </summary>
        private static MissedCallPresenter _findMissedCallPresenter(VirtualGridViewSource presenters, IMissedCall call)
        {
            // The foreach casts every item to MissedCallPresenter, so these sources must hold only
            // that type.
            foreach (MissedCallPresenter presenter in presenters)
            {
                if (presenter.MissedCall == call)
                {
                    return presenter;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks one of four sources: missed calls or contacts by mode, then unfiltered when the
        /// trimmed search text is empty and filtered otherwise.
        /// </summary>
        private void _choosePresenterListToDisplay()
        {
            string userinputSearchFilter = _panel.SearchTextBox.Text;
            if (!string.IsNullOrEmpty(userinputSearchFilter))
            {
                userinputSearchFilter = userinputSearchFilter.Trim();
            }

            if (IsShowingMissedCalls)
            {
                if (string.IsNullOrEmpty(userinputSearchFilter))
                {
                    _panel.PrimeContactsGrid.Source = _unfilteredMissedCalls;
                }
                else
                {
                    _panel.PrimeContactsGrid.Source = _filteredMissedCalls;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(userinputSearchFilter))
                {
                    _panel.PrimeContactsGrid.Source = _unfilteredContacts.UnderlyingSource;
                }
                else
                {
                    _panel.PrimeContactsGrid.Source = _filteredContacts.UnderlyingSource  ;
                }
            }

        }

        /// <summary>
        /// In missed-calls mode the button offers the way back to contacts and is never
        /// highlighted. Otherwise it counts presenters whose TimeOfCall is after the threshold. For
        /// example, with the threshold at t and calls at t−5 min and t+5 min, the count is 1, so
        /// the button is highlighted and shows the count-formatted text for 1.
        /// </summary>
        private void _UpdateMissedCallsButton()
        {
            if (IsShowingMissedCalls)
            {
                _panel.MissedCallsButton.Hilight = false;
                _panel.MissedCallsButton.Text = LanguageManager.Instance.CurrentLanguage["InTouchPlugin_MissedCallsButton_Contacts"];
                this._toolTip.SetToolTip(this._panel.MissedCallsButton, LanguageManager.Instance.CurrentLanguage["InTouchPlugin_MissedCallsHint_Contacts"]);
            }
            else
            {
                int numActiveCalls = 0;
                foreach (IGuiVirtualizable result in _unfilteredMissedCalls)
                {
                    MissedCallPresenter mcPresenter = result as MissedCallPresenter;
                    if (mcPresenter != null && mcPresenter.MissedCall.TimeOfCall > _timeAfterWhichMissedCallsAreConsideredNew)
                        numActiveCalls++;
                }

                if (numActiveCalls == 0)
                {
                    _panel.MissedCallsButton.Hilight = false;
                    _panel.MissedCallsButton.Text = LanguageManager.Instance.CurrentLanguage["InTouchPlugin_MissedCallsButton_MissedCalls"];
                    this._toolTip.SetToolTip(this._panel.MissedCallsButton, LanguageManager.Instance.CurrentLanguage["InTouchPlugin_MissedCallsHint_MissedCalls"]);
                }
                else
                {
                    _panel.MissedCallsButton.Hilight = true;


                    _panel.MissedCallsButton.Text = LanguageManager.Instance.CurrentLanguage.FormWithCount("InTouchPlugin_MissedCallsButton_MissedCallsActive", numActiveCalls);
                    this._toolTip.SetToolTip(this._panel.MissedCallsButton, LanguageManager.Instance.CurrentLanguage.FormWithCount("InTouchPlugin_MissedCallsHint_MissedCallsActive", numActiveCalls));
                }
            }
        }

        /// <summary>
        /// Each click flips the mode, resets the new-call threshold to now, and refreshes the
        /// button before anything else. Errors are logged rather than shown.
        /// </summary>
        private void _handleMissedCallsButtonClick(object sender, EventArgs e)
        {
            try
            {
                _showingMissedCalls = !_showingMissedCalls;
                _timeAfterWhichMissedCallsAreConsideredNew = System.DateTime.Now;
                _UpdateMissedCallsButton();
                if (_showingMissedCalls)
                {
                    _panel.Title = LanguageManager.Instance.CurrentLanguage["InTouchPanel_Title_MissedCalls"];
                    // Re-running the search with the current text rebuilds the filtered list for
                    // the mode just entered. The text box content is unchanged, so the old and new
                    // text are the same.
                    _handleSearchTextChanged(null, new TextChangedEventArgs(_panel.SearchTextBox.Text, _panel.SearchTextBox.Text));
                }
                else
                {
                    _panel.Title = LanguageManager.Instance.CurrentLanguage["InTouchPanel_Title_PrimeContacts"];
                    _handleSearchTextChanged(null, new TextChangedEventArgs(_panel.SearchTextBox.Text, _panel.SearchTextBox.Text));
                }
                // _handleSearchTextChanged has already chosen the list, so this selection repeats
                // it.
                _choosePresenterListToDisplay();
            }
            catch (Exception ex)
            {
                LogUtils.InTouchApplicationLog.WriteTraceEntry("Exception in _handleMissedCallsButtonClick: " + ex, LogUtils.LogDetailLevel.INTOUCH_EXCEPTIONAL, LogUtils.InTouchLogCategory.INTOUCH_PLUGIN_CONTACTLIST, LogUtils.InTouchEventIdOperation.INTOUCH_EXCEPTIONAL,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void _LanguageChangedHandler(ILanguageManager sender, LanguageId old_lang, LanguageId new_lang)
        {
            _updateUIstrings();
        }

        /// <summary>
        /// Refreshes every localized string on the panel. It uses _dialNumberPresenter, so it can
        /// run only after _initialize has created it.
        /// </summary>
        private void _updateUIstrings()
        {
            _UpdateMissedCallsButton();
            _updatePanelTitle();
            _updateAddContactsButton();

            _panel.SearchTextBox.SearchHint = LanguageManager.Instance.CurrentLanguage["UI_SearchCaption"];
            _panel.SearchTextBox.SetToolTip(_toolTip, LanguageManager.Instance.CurrentLanguage["UI_AddContact_SearchHint"]);

            _dialNumberPresenter.UpdateLocalizedText();
        }

        /// <summary>
        /// Only a non-empty trimmed filter rebuilds a filtered list. An empty filter leaves both
        /// filtered lists as they were and just switches the grid to the unfiltered source.
        /// </summary>
        private void _handleSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            var userinputSearchFilter = e.NewText;
            if (!string.IsNullOrEmpty(userinputSearchFilter))
            {
                userinputSearchFilter = userinputSearchFilter.Trim();
            }

            if (!string.IsNullOrEmpty(userinputSearchFilter))
            {
                if (_showingMissedCalls)
                {
                    // The filter is lowered once so that the RemoteNumber test below compares two
                    // lower-case strings.
                    userinputSearchFilter = userinputSearchFilter.ToLowerInvariant();
                    // Old filtered presenters are uninitialized before clearing, because every
                    // rebuild creates new ones.
                    foreach (MissedCallPresenter presenter in _filteredMissedCalls)
                        presenter.UnInitialize();
                    _filteredMissedCalls.Clear();
                    foreach (IMissedCall mc in _model.MissedCallsProvider.MissedCalls)
                    {
                        bool match = false;
                        // The number is checked first, and the slower contact lookup happens only
                        // when the number does not match.
                        if (mc.RemoteNumber.ToLowerInvariant().Contains(userinputSearchFilter))
                        {
                            match = true;
                        }

                        // only look up remote contact name if the above test has failed
                        if (!match)
                        {
                            var match_contact = mc.LookupContact();
                            if (match_contact != null)
                            {
                                if (match_contact.ContainsSubstring(userinputSearchFilter))
                                {
                                    match = true;
                                }
                            }
                        }

                        // if either match by remote number or look up remote contact name succeeds
                        if (match)
                        {
                            // Each match is inserted at index 0, so the filtered list reverses the
                            // provider's order. For example, matches A, B, C in provider order are
                            // shown as C, B, A.
                            _filteredMissedCalls.Insert(0, new MissedCallPresenter(mc, _model));
                        }
                    }
                }
                else
                {
                    // get the results of the contact search
                    IEnumerable<IContact> results = _model.RootContactProvider.SearchForContacts(e.NewText);

                    // The filtered contacts are rebuilt from scratch in the order the provider's
                    // search returns them.
                    _filteredContacts.Clear();

                     foreach (IContact contact in results)
                     {
                              ContactPresenter presenter = new ContactPresenter(contact, _model);
                              _filteredContacts.Add(contact, presenter);
                     }

                }
            }
           
          

           // This runs for empty and non-empty filters alike, so clearing the search text switches
           // back to the unfiltered list.
           _choosePresenterListToDisplay();
        }

        /// <summary>
        /// Errors from showing the form are logged and not rethrown.
        /// </summary>
        private void _handleAddContactsButton_Click(object sender, EventArgs e)
        {
            try
            {
                _addContactsFormPresenter.ShowAddContactsForm();
            }
            catch (Exception ex)
            {
                LogUtils.InTouchApplicationLog.WriteTraceEntry("Exception in _handleAddContactsButton_Click; " + ex, LogUtils.LogDetailLevel.INTOUCH_EXCEPTIONAL, LogUtils.InTouchLogCategory.INTOUCH_PLUGIN_CONTACTLIST, LogUtils.InTouchEventIdOperation.INTOUCH_EXCEPTIONAL,
                    System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Sets the contacts title from the current language. Mode toggling sets its own titles in
        /// _handleMissedCallsButtonClick.
        /// </summary>
        private void _updatePanelTitle()
        {
            _panel.Title = LanguageManager.Instance.CurrentLanguage["InTouchPanel_Title_PrimeContacts"];
        }

        private void _handleModelStateChanged(object sender, EventArgs e)
        {
            _updatePanelTitle();
        }

        /// <summary>
        /// Builds both unfiltered lists from the providers' current contents in provider order, and
        /// binds the grid to unfiltered contacts. It then creates the child presenters, and sets
        /// localized text last because that step needs _dialNumberPresenter.
        /// </summary>
        private void _initialize()
        {
            _model.RootContactProvider.ContactListOperation += new EventHandler<IndexedListEventArgs<IContact>>(_handleContactAddedRemoved);
            _model.MissedCallsProvider.MissedCallListOperation += new EventHandler<ListEventArgs<IMissedCall>>(_handleMissedCallAddedRemoved);

            // Filtered sources start empty and are filled only by a search or, for contacts, by a
            // matching addition.
            _filteredContacts = new IndexedVirtualGridViewSource<IContact>(new VirtualGridViewSource());
            _filteredMissedCalls = new VirtualGridViewSource();

            _unfilteredContacts = new IndexedVirtualGridViewSource<IContact>(new VirtualGridViewSource());
            _unfilteredMissedCalls = new VirtualGridViewSource();

            foreach (IContact contact in _model.RootContactProvider.Contacts)
            {
                ContactPresenter presenter = new ContactPresenter(contact, _model);
                _unfilteredContacts.Add(contact, presenter);
            }

            foreach (IMissedCall call in _model.MissedCallsProvider.MissedCalls)
            {
                MissedCallPresenter presenter = new MissedCallPresenter(call, _model);
                _unfilteredMissedCalls.Add(presenter);
            }

            _panel.PrimeContactsGrid.Source = _unfilteredContacts.UnderlyingSource;    


            _panel.MissedCallsButton.Click += this._handleMissedCallsButtonClick;

            // Search changes reach the presenter through this wrapper's TextChanged event rather
            // than from the text box directly.
            _searchEvent = new DelayedSearchTextBoxEvent(_panel.SearchTextBox.TextBox);
            _searchEvent.TextChanged += _handleSearchTextChanged;

            _callAreaPresenter = new LANCTEActiveCallAreaPresenter(_model, _panel.ActiveCallArea);
            _controlBarPresenter = new InTouchControlBarPresenter(_model, _panel.ControlBar, _model.RootContactProvider.MyContact);
            _errorPresenter = new InTouchPanelErrorPresenter(_model, _panel.PrimeContactsGrid, _panel.PrimeContactsDecorator);
            _addContactsFormPresenter = new AddContactsFormPresenter(_model);

            _panel.AddContactsButton.Click += this._handleAddContactsButton_Click;

            _dialNumberPresenter = new DialArbitraryNumberPresenter(_model, _panel.DialNumberTextBox, _panel.DialButton, _toolTip);

            // This must stay last, because _updateUIstrings uses _dialNumberPresenter, which is
            // created just above.
            _updateUIstrings();
        }

        private void _updateAddContactsButton()
        {
            _panel.AddContactsButton.Text = LanguageManager.Instance.CurrentLanguage["InTouchPlugin_AddContactButtonCaption"];

            this._toolTip.SetToolTip(this._panel.AddContactsButton, LanguageManager.Instance.CurrentLanguage["InTouchPlugin_AddContactButtonHint"]);
        }

        public bool IsShowingMissedCalls
        {
            get { return _showingMissedCalls; }
        }

        /// <summary>
        /// Detaches each handler attached by the constructor and by _initialize. It also
        /// uninitializes the missed-call presenters in both lists and the child presenters, and
        /// disposes the add-contacts form presenter.
        /// </summary>
        public void UnInitialize()
        {
            _searchEvent.TextChanged -= this._handleSearchTextChanged;
            _panel.MissedCallsButton.Click -= this._handleMissedCallsButtonClick;
            _panel.AddContactsButton.Click -= this._handleAddContactsButton_Click;
            _model.InitializationActivity -= this._handleInitializationActivity;
            LanguageManager.Instance.LanguageChanged -= this._LanguageChangedHandler;

            _model.RootContactProvider.ContactListOperation -= this._handleContactAddedRemoved;
            _model.MissedCallsProvider.MissedCallListOperation -= this._handleMissedCallAddedRemoved;
            foreach (MissedCallPresenter presenter in _unfilteredMissedCalls)
                presenter.UnInitialize();
            foreach (MissedCallPresenter presenter in _filteredMissedCalls)
                presenter.UnInitialize();

            _dialNumberPresenter.UnInitialize();
            _callAreaPresenter.UnInitialize();
            _controlBarPresenter.UnInitialize();
            _errorPresenter.UnInitialize();
            _addContactsFormPresenter.Dispose();
        }

        /// <summary>
        /// The fields must be assigned before anything else, because _initialize and all the
        /// handlers read them.
        /// </summary>
        public InTouchPanelPresenter(IPhoneStarHost model, InTouchPanel panel)
        {
            _panel = panel;
            _model = model;
            // this will enable things if this LANCTE service has already initialized

            var lancteService = _model.GetServiceByType(typeof(ILANCTEService)) as ILANCTEService;

            if (lancteService != null)
            {
                // If the service is missing or not Available, the controls are left as they are
                // until InitializationActivity reports a change. _dialNumberPresenter is not set
                // here because _initialize has not created it yet.
                if (lancteService.Status == ServiceAvailabilityStatus.Available)
                {
                    _panel.MissedCallsButton.Enabled = true;
                    _panel.AddContactsButton.Enabled = true;
                    _panel.SearchTextBox.Enabled = true;
                }   
            }
            

            // Subscribed before _initialize, so _initialize must not fail or these handlers stay
            // attached without UnInitialize being reachable.
            _model.InitializationActivity += this._handleInitializationActivity;
            LanguageManager.Instance.LanguageChanged += this._LanguageChangedHandler;
            this._initialize();
        }

        /// <summary>
        /// Only LANCTE service nodes matter here. An Available status enables the panel controls
        /// and dialing, and any other status disables them.
        /// </summary>
        private void _handleInitializationActivity(object sender, InitializationActivityEventArgs e)
        {
            if (e.AffectedNode.Application.ServiceType == ServiceType.LANCTE)
            {
                if (e.AffectedNode.Application.Service.Status == ServiceAvailabilityStatus.Available)
                {
                    SetPanelItemsEnabled(true);
                    _panel.SearchTextBox.Enabled = true;
                    _dialNumberPresenter.Enabled = true;
                }
                else
                {
                    SetPanelItemsEnabled(false);
                    _panel.SearchTextBox.Enabled = false;
                    _dialNumberPresenter.Enabled = false;
                }
            }
           
        }

        /// <summary>
        /// Covers the two buttons and the search box but not the dial presenter, which callers
        /// switch separately.
        /// </summary>
        private void SetPanelItemsEnabled(bool AEnabled)
        {
            _panel.AddContactsButton.Enabled = AEnabled;
            _panel.MissedCallsButton.Enabled = AEnabled;
            _panel.SearchTextBox.Enabled = AEnabled;
        }
    }
}
