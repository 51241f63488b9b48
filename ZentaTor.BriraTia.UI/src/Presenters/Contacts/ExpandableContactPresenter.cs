/*
 * Presents one contact as a pooled control that can be expanded to show a child view for each of
 * the contact's entries, along with three presence images. When the contact becomes visible, the
 * presenter takes a view from the control pool or builds one. It then starts three presence
 * presenters, fills the view through UpdateView, and hooks mouse, expand/collapse and language
 * events. When the contact becomes invisible, these steps are undone and the view goes back to the
 * pool. Contact updates are marshaled through a shared static dispatcher, and the entries are
 * split into those that get an entry presenter and those that do not. The view and its height are
 * then refreshed, with the height equal to the header plus each displayed entry's height when
 * expanded. Right clicks open lazily built context menus, either for the contact or for the
 * clicked entry.
 */
using System;
using System.Xml.Serialization;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Drawing;
using System.Collections.Generic;

using ZentaTor.Localization;

using ZentaTor.BriraTia.UI.Error;
using ZentaTor.BriraTia.UI.Controls.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Events;

using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Host;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    /// <summary>
    /// Derived classes supply the view through ConstructView and the pool key through
    /// ControlPoolKey, and may override the header and entry heights, the click hooks and the
    /// context menu factories.
    /// </summary>
    public abstract class ExpandableContactPresenter : StatelessContactPresenter
    {
        #region Object Lifetime Management and Allocation Control Methods

        /// <summary>
        /// The view starts at header height only, as if collapsed, until an update or an expand
        /// recalculates it.
        /// </summary>
        public ExpandableContactPresenter(IContact contact, IPhoneStarHost model)
            :
            base(contact, model)
        {
            // This code will set the contact view minimum Height
            OnSetViewHeight( ViewHeaderHeightPx );

            //-- capture the UI thread dispatcher while running in the UI thread
            Dispatcher dispatcher = MainThreadDispatcher;
        }

        #endregion Object Lifetime Management and Allocation Control Methods

        #region Protected Methods

        /// <summary>
        /// Built on first use and then kept for the presenter's whole lifetime, across visibility
        /// cycles; derived classes pick the type through ConstructContextMenuPresenterForEntry.
        /// </summary>
        protected EntryContextMenuPresenter ContextMenuPresenterForEntry
        {
            get
            {
                if (_contextMenuPresenterForEntry == null)
                {
                    _contextMenuPresenterForEntry = ConstructContextMenuPresenterForEntry ();
                }

                return _contextMenuPresenterForEntry;
            }
        }
        /// <summary>
        /// Lazily built once per presenter in the same way, through the overridable
        /// ConstructContextMenuPresenterForContact.
        /// </summary>
        protected ContactContextMenuPresenter ContextMenuPresenterForContact
        {
            get
            {
                if (_contextMenuPresenterForContact == null)
                {
                    _contextMenuPresenterForContact = ConstructContextMenuPresenterForContact ();
                }

                return _contextMenuPresenterForContact;
            }
        }

        #region Properties

        /// <summary>
        /// Setting a different value only recomputes the height and does not toggle the entry
        /// views, which is why the expand button handler sets the view flag itself; setting the
        /// same value does nothing.
        /// </summary>
        protected bool IsExpanded
        {
            get { return _isExpanded; }
            set { 
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    //-- need to update Height
                    IList<IContactEntry> displayed_entries, non_displayed_entries;
                    // Entries are fetched again from the model because the height depends on which
                    // entries currently get a presenter.
                    _prepareContactEntries (out displayed_entries, out non_displayed_entries);
                    _recalculateViewHeight (displayed_entries);
                }
            }
        }

        /// <summary>
        /// Header height in pixels, which is 20 unless a derived class overrides it.
        /// </summary>
        protected virtual int ViewHeaderHeightPx
        {
            get
            {
                return _viewHeaderHeight;
            }
        }

        #endregion Properties

        /// <summary>
        /// Only the right button acts: the screen point is converted back to the view's client
        /// coordinates to place the contact menu.
        /// </summary>
        protected virtual void OnViewClicked(Point mouse_screen_coords, MouseButtons button)
        {
            if ((MouseButtons.Right & button) == MouseButtons.Right)
            {
                ContextMenuPresenterForContact.ShowMenu(View, View.PointToClient(mouse_screen_coords));
            }
        }
        protected virtual void OnViewDoubleClicked(Point mouse_screen_coords, MouseButtons button)
        {
        }
        
        /// <summary>
        /// A right click looks up the live presenter whose entry equals the clicked one. If that
        /// presenter was dropped by a rebuild, no menu appears; otherwise the shared entry menu is
        /// retargeted to it before showing.
        /// </summary>
        protected virtual void OnEntryClicked(IContactEntry entry, Point mouse_screen_coords, MouseButtons button)
        {
            if ((MouseButtons.Right & button) == MouseButtons.Right)
            {
                if (entry != null)
                {
                    IEntryPresenter presenter = _entryPresenters.Find(delegate(IEntryPresenter candidate) { return entry.Equals(candidate.Entry); });
                    if (presenter != null)
                    {
                        ContextMenuPresenterForEntry.EntryPresenter = presenter;
                        ContextMenuPresenterForEntry.ShowMenu(View, View.PointToClient(mouse_screen_coords));
                    }
                }
            }
        }
        
        protected virtual void OnEntryDoubleClicked(IContactEntry entry, Point mouse_screen_coords, MouseButtons button)
        {
        }

        protected virtual void OnHookViewEvents()
        {
        }

        protected virtual void OnUnhookViewEvents()
        {
        }

        /// <summary>
        /// Requires a view and throws otherwise. Existing entry presenters are reused when the
        /// displayed set is unchanged and all rebuilt when it differs, and entries are then queued
        /// for presence inside a begin/end bracket.
        /// </summary>
        protected virtual void UpdateView(
        IList<IContactEntry> ADisplayedEntries,
        IList<IContactEntry> ANonDisplayedEntries)
        {
            ILanguage lang = LanguageManager.Instance.CurrentLanguage;

            if (_view == null)
            {
                throw new InTouchUiException("Framework bug has been detected! View must not be null here. Fix it momentarily :)");
            }

            // Entry view visibility follows the presenter's expanded flag on every refresh.
            _view.DisplayEntryViews = _isExpanded;

            _view.Text = Contact.Name.DisplayName;
            _view.Hint = _view.Text;

            // Skips the copy when the caller already passed a List, as _prepareContactEntries
            // does, since Exists is a List method.
            List<IContactEntry> new_entries = ADisplayedEntries as List<IContactEntry>;
            if (new_entries == null)
            {
                new_entries = new List<IContactEntry>(ADisplayedEntries);
            }

            // Example: 3 presenters against 4 entries rebuilds at once. 3 presenters against 3
            // entries with one replaced passes the count check, but the loop then finds a
            // presenter whose entry is missing and rebuilds.
            bool rebuild_view = (new_entries.Count != _entryPresenters.Count);

            if (!rebuild_view)
            {
                foreach (IEntryPresenter entryPresenter in _entryPresenters)
                {
                    if (!new_entries.Exists(delegate(IContactEntry entry) { return entry.Equals(entryPresenter.Entry); }))
                    {
                        rebuild_view = true;
                        break;
                    }
                }
            }

            // The finally block ends all three presence updates even if building entry views
            // throws, so no presenter is left inside an open update.
            try
            {                
                // Begin presence update
                _inTouchPresencePresenter.BeginPresenceUpdate();
                _skypePresencePresenter.BeginPresenceUpdate();
                _msnPresencePresenter.BeginPresenceUpdate();

                if (rebuild_view)
                {
                    // Old presenters are unhooked and all entry views removed first, so the
                    // rebuilt view follows the order of new_entries; each entry is also queued to
                    // every presence presenter that consumes it.
                    _clearViewMapAndContactView();

                    foreach (IContactEntry entry in new_entries)
                    {
                        _addEntryViewToContactView(entry);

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
                else
                {
                    // With the same set of entries, each existing presenter only refreshes its own
                    // view.
                    foreach (IEntryPresenter entryPresenter in _entryPresenters)
                    {
                        entryPresenter.UpdateView();
                    }
                }

                // Entries without an entry presenter never get a view, but on both paths they
                // still feed the presence presenters that consume them.
                foreach (IContactEntry entry in ANonDisplayedEntries)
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
                _inTouchPresencePresenter.EndPresenceUpdate();
                _msnPresencePresenter.EndPresenceUpdate();
            }            
        }

        /// <summary>
        /// Default entry height equals the header height of 20 pixels; it is only added while
        /// expanded.
        /// </summary>
        protected virtual int GetEntryViewHeightPx(IContactEntry entry)
        {
            return _viewHeaderHeight;
        }


        /// <summary>
        /// Lazily takes the dispatcher of whichever thread reads this first, shared by every
        /// presenter through the static field.
        /// </summary>
        protected Dispatcher MainThreadDispatcher
        {
            get
            {
                if (null == _mainThreadDispatcher)
                {
                    _mainThreadDispatcher = Dispatcher.CurrentDispatcher;
                }

                return _mainThreadDispatcher;
            }
        }

        private static Dispatcher _mainThreadDispatcher;

#region StatelessContactPresenter Methods

        override protected void OnContactUpdated()
        {
            // BeginInvoke queues the work and returns at once, so this may be called from any
            // thread while the view is only touched on the dispatcher thread. The queued work
            // reads the contact's entries when it runs, not when it is queued.
            MainThreadDispatcher.BeginInvoke(new ThreadStart(() =>
            {
                IList<IContactEntry> displayed_entries, non_displayed_entries;
                _prepareContactEntries(out displayed_entries, out non_displayed_entries);

                // While invisible there is no view to fill, but the height is still recalculated.
                if (null != View)
                {
                    UpdateView(displayed_entries, non_displayed_entries);
                }

                _recalculateViewHeight(displayed_entries);
            }));
        }

        #region Presenter Implementation

        /// <summary>
        /// Sealed so the returned view is always the pooled or constructed _view, which is null
        /// while invisible.
        /// </summary>
        override protected sealed Control OnGetView()
        {
            return _view;
        }

        /// <summary>
        /// The presence presenters are created first because UpdateView queues entries to them and
        /// their image handlers write to the view.
        /// </summary>
        protected void OnViewObtained()
        {
            _initPresencePresenters ();

            IList<IContactEntry> displayed_entries, non_displayed_entries;
            _prepareContactEntries (out displayed_entries, out non_displayed_entries);

            UpdateView(displayed_entries, non_displayed_entries);

            LanguageManager.Instance.LanguageChanged += _HandleLanguageChanged;
            _hookViewEvents();
        }

        /// <summary>
        /// Runs while _view is still set, since closing the presence presenters clears images on
        /// the view and clearing the entries calls into it before it goes back to the pool.
        /// </summary>
        protected void OnViewReleased()
        {
            _closePresencePresenters();

            _unhookViewEvents();
            LanguageManager.Instance.LanguageChanged -= _HandleLanguageChanged; ;

            _clearViewMapAndContactView();
        }
        #endregion Presenter Implementation


        #region StatelessContactPresenter Pure Virtual Methods Implementation

        protected abstract ExpandableContactView ConstructView();
        /// <summary>
        /// Runs when the item becomes visible; calling it again without an OnMadeInvisibleImpl in
        /// between throws.
        /// </summary>
        override protected sealed void OnMadeVisibleImpl()
        {
            if (null != _view)
            {
                throw new InTouchUiException("IGuiVirtualizable logic violation detected!"); 
            }

            // A pooled view under this key is reused when one is available; ConstructView is only
            // called on a miss.
            _view = this.ControlPool.GetView(ControlPoolKey) as ExpandableContactView;

            if (null == _view)
            {
                _view = ConstructView();
            }

            if (null == _view)
            {
                throw new System.NullReferenceException();
            }

            // Both calls read the view, so _view is assigned first; the background is set here for
            // reused and new views alike.
            OnContactPrimeStatusChanged();

            OnViewObtained();
        }

        override protected void OnContactPrimeStatusChanged()
        {
            if (View != null)
            {
                // A non-negative PrimeSortIndex gets a white background; a negative one gets the
                // light blue RGB 230, 238, 255.
                if (Contact.PrimeSortIndex >= 0)
                {
                    View.BackColor = Color.White;
                }
                else
                {
                    View.BackColor = Color.FromArgb(230, 238, 255);
                }
            }
        }

        /// <summary>
        /// Mirrors OnMadeVisibleImpl and throws when no view is held. _view is cleared last so the
        /// next OnMadeVisibleImpl check passes.
        /// </summary>
        override protected void OnMadeInvisibleImpl()
        {
            if (null == _view)
            {
                throw new InTouchUiException("IGuiVirtualizable logic violation detected!");
            }

            OnViewReleased();
                        
            ControlPool.ReturnView(ControlPoolKey, _view);
                        
            _view = null;
        }
        #endregion
#endregion StatelessContactPresenter Methods

#region LanguageManager Event Handler
        /// <summary>
        /// Subscribed only while a view is obtained; only the entry views are refreshed here, not
        /// the header text.
        /// </summary>
        void _HandleLanguageChanged(ILanguageManager sender, LanguageId old_lang, LanguageId new_lang)
        {
            foreach (IEntryPresenter entryPresenter in _entryPresenters)
            {
                entryPresenter.UpdateView();
            }
        }
#endregion LanguageManager Event Handler

        /// <summary>
        /// Overridable factory for the lazily built contact menu, called at most once per
        /// presenter.
        /// </summary>
        protected virtual ContactContextMenuPresenter ConstructContextMenuPresenterForContact()
        {
            return new ContactContextMenuPresenter(this.Model, Contact);
        }

        protected virtual EntryContextMenuPresenter ConstructContextMenuPresenterForEntry()
        {
            return new EntryContextMenuPresenter(this.Model, Contact);
        }

        /// <summary>
        /// Key under which this presenter's views are taken from and returned to the control pool.
        /// </summary>
        protected abstract Object ControlPoolKey { get; }
#endregion Protected Methods

#region Private Methods
        #region Event Handlers
        /// <summary>
        /// The view-relative click is converted to screen coordinates, so OnViewClicked overrides
        /// get the same coordinate space as entry clicks.
        /// </summary>
        private void _handleViewClick(Object sender, MouseEventArgs e)
        {
            this.OnViewClicked(_view.PointToScreen(new Point(e.X, e.Y)), e.Button);
        }

        private void _handleViewDoubleClick(Object sender, MouseEventArgs e)
        {
            this.OnViewDoubleClicked(_view.PointToScreen(new Point(e.X, e.Y)), e.Button);
        }

        /// <summary>
        /// The sender is the entry presenter raising the event, and the point is converted from
        /// that entry view's own coordinates.
        /// </summary>
        private void _handleEntryClicked(Object sender, MouseEventArgs e)
        {
            IEntryPresenter presenter = sender as IEntryPresenter;
            OnEntryClicked (presenter.Entry, presenter.View.PointToScreen(new Point(e.X, e.Y)), e.Button);
        }

        /// <summary>
        /// With a view present, the view's flag is flipped and then copied into IsExpanded so both
        /// agree and the height is recalculated; without a view, only the flag flips.
        /// </summary>
        private void _handleExpandCollapseButtonClick(Object sender, System.EventArgs e)
        {
            if (_view != null)
            {
                _view.DisplayEntryViews = !_view.DisplayEntryViews;
                IsExpanded = _view.DisplayEntryViews;
            }
            else
            {
                IsExpanded = !IsExpanded;
            }
        }

        private void _handleEntryDoubleClicked(Object sender, MouseEventArgs e)
        {
            IEntryPresenter presenter = sender as IEntryPresenter;
            OnEntryDoubleClicked (presenter.Entry, presenter.View.PointToScreen(new Point(e.X, e.Y)), e.Button);
        }

        /// <summary>
        /// Each presence image event replaces the matching image on the current view.
        /// </summary>
        private void _handleInTouchPresenceUpdated(Object sender, UpdatePresenceEventArgs e)
        {
            (View as ExpandableContactView).InTouchPresenceImage = e.NewImage;
        }

        private void _handleSkypePresenceUpdated(Object sender, UpdatePresenceEventArgs e)
        {
            (View as ExpandableContactView).SkypePresenceImage = e.NewImage;
        }

        private void _handleMsnPresenceUpdated(Object sender, UpdatePresenceEventArgs e)
        {
            (View as ExpandableContactView).MsnPresenceImage = e.NewImage;
        }

        /// <summary>
        /// Builds a multi-line hint: the contact name first, then the timestamp and number for a
        /// missed-call view, then each non-empty presence hint in fixed order. Example: name N with
        /// only the second presence hint "Away" gives "N\r\nAway".
        /// </summary>
        private void _handleViewMouseEnter(Object sender, System.EventArgs e)
        {
            String hint_text = "";

            String im_hint_text = "";
            String skype_hint_text = "";
            String msn_hint_text = "";


            hint_text = _view.Text;

            MissedCallView missedCallView = _view as MissedCallView;

            if (null != missedCallView)
            {
                hint_text = hint_text + "\r\n" + missedCallView.TimestampString + " " + missedCallView.MissedNumber;
            }

            skype_hint_text = _skypePresencePresenter.GetHintText ();
            msn_hint_text = _msnPresencePresenter.GetHintText ();
            im_hint_text = _inTouchPresencePresenter.GetHintText();

            if (!string.IsNullOrEmpty(im_hint_text))
            {
                hint_text = hint_text + "\r\n" + im_hint_text;
            }

            if (!string.IsNullOrEmpty(skype_hint_text))
            {
                hint_text = hint_text + "\r\n" + skype_hint_text;
            }

            if (!string.IsNullOrEmpty(msn_hint_text))
            {
                hint_text = hint_text + "\r\n" + msn_hint_text;
            }

            if (_view != null)
            {
                _view.Hint = hint_text;
            }
        }

        /// <summary>
        /// Hides the hint as the pointer leaves, if a view is still held.
        /// </summary>
        private void _handleViewMouseLeave(Object sender, System.EventArgs e)
        {
            if (_view != null)
            {
                _view.HideHint();
            }
        }

        /// <summary>
        /// Makes a fresh set of the three presence presenters for each visibility cycle, hooks
        /// their timers and image events, and sizes the view's image slots from them. View must be
        /// an ExpandableContactView here.
        /// </summary>
        private void _initPresencePresenters()
        {
            _inTouchPresencePresenter = new InTouchPresencePresenter();
            _inTouchPresencePresenter.HookTimerEvents ();
            _inTouchPresencePresenter.PresenceImageUpdated += _handleInTouchPresenceUpdated;

            _skypePresencePresenter = new SkypePresencePresenter();
            _skypePresencePresenter.HookTimerEvents();
            _skypePresencePresenter.PresenceImageUpdated += _handleSkypePresenceUpdated;

            _msnPresencePresenter = new MsnPresencePresenter();
            _msnPresencePresenter.HookTimerEvents ();
            _msnPresencePresenter.PresenceImageUpdated += _handleMsnPresenceUpdated;

            ExpandableContactView expandableContactView = View as ExpandableContactView;
            expandableContactView.InTouchPresenceImageSize = _inTouchPresencePresenter.PresenceImageSize;
            expandableContactView.SkypePresenceImageSize = _skypePresencePresenter.PresenceImageSize;
            expandableContactView.MsnPresenceImageSize = _msnPresencePresenter.PresenceImageSize;
        }

        /// <summary>
        /// Reverses _initPresencePresenters and nulls the fields, so the presence presenters are
        /// only usable between OnViewObtained and OnViewReleased.
        /// </summary>
        private void _closePresencePresenters()
        {
            _inTouchPresencePresenter.UnhookTimerEvents();
            _inTouchPresencePresenter.PresenceImageUpdated -= _handleInTouchPresenceUpdated;
            _inTouchPresencePresenter = null;

            _skypePresencePresenter.UnhookTimerEvents();
            _skypePresencePresenter.PresenceImageUpdated -= _handleSkypePresenceUpdated;
            _skypePresencePresenter = null;

            _msnPresencePresenter.UnhookTimerEvents ();
            _msnPresencePresenter.PresenceImageUpdated -= _handleMsnPresenceUpdated;
            _msnPresencePresenter = null;

            ExpandableContactView expandableContactView = View as ExpandableContactView;
            expandableContactView.InTouchPresenceImage = null;
            expandableContactView.SkypePresenceImage = null;
            expandableContactView.MsnPresenceImage = null;
        }
#endregion Event Handlers

        /// <summary>
        /// Entries for which no presenter can be made are skipped. Each presenter's handlers are
        /// attached before its view is created, and the presenter is recorded in the same order its
        /// view is added.
        /// </summary>
        private void _addEntryViewToContactView(IContactEntry entry)
        {
            IEntryPresenter entryPresenter = EntryPresenterBase.CreateNewEntryPresenter(entry, this.Model);

            if (entryPresenter != null)
            {
                entryPresenter.ViewMouseClick += _handleEntryClicked;
                entryPresenter.ViewMouseDoubleClick += _handleEntryDoubleClicked;

                entryPresenter.CreateView();

                _entryPresenters.Add(entryPresenter);
                _view.AddEntryView(entryPresenter.View);
            }
        }

        /// <summary>
        /// Handlers are detached before the list is dropped, so discarded presenters no longer call
        /// back into this presenter; this needs _view to be non-null.
        /// </summary>
        private void _clearViewMapAndContactView()
        {
            foreach (IEntryPresenter entryPresenter in _entryPresenters)
            {
                entryPresenter.ViewMouseClick -= _handleEntryClicked;
                entryPresenter.ViewMouseDoubleClick -= _handleEntryDoubleClicked;
            }

            _entryPresenters.Clear();
            _view.ClearEntryViews();
        }

        private void _unhookViewEvents()
        {
            _view.MouseClick -= _handleViewClick;
            _view.MouseDoubleClick -= _handleViewDoubleClick;
            _view.ExpandCollapseButtonClick -= _handleExpandCollapseButtonClick;
            _view.MouseEnter -= _handleViewMouseEnter;
            _view.MouseLeave -= _handleViewMouseLeave;
            OnUnhookViewEvents ();
        }

        /// <summary>
        /// Derived hooks run after the base ones, and _unhookViewEvents mirrors this. Because views
        /// are reused from the pool, each hook must be paired with an unhook, or handlers would
        /// fire twice.
        /// </summary>
        private void _hookViewEvents()
        {
            _view.MouseClick += _handleViewClick;
            _view.MouseDoubleClick += _handleViewDoubleClick;
            _view.ExpandCollapseButtonClick += _handleExpandCollapseButtonClick;
            _view.MouseEnter += _handleViewMouseEnter;
            _view.MouseLeave += _handleViewMouseLeave;

            this.OnHookViewEvents();
        }

        /// <summary>
        /// Splits the model's entries by whether EntryPresenterBase can make a presenter for them;
        /// the presenter built here only serves as the test and is discarded. Order follows
        /// GetAllContactEntries.
        /// </summary>
        private void _prepareContactEntries (out IList<IContactEntry> displayedEntries, out IList<IContactEntry> nonDisplayedEntries)
        {
            displayedEntries = new List<IContactEntry>();
            nonDisplayedEntries = new List<IContactEntry>();

            IList<IContactEntry> all_entries =
                this.Model.HelperFunctions.GetAllContactEntries(Contact);

            foreach (IContactEntry iContactEntry in all_entries)
            {
                if (EntryPresenterBase.CreateNewEntryPresenter(iContactEntry, this.Model) == null)
                {
                    nonDisplayedEntries.Add(iContactEntry);
                    continue;
                }

                displayedEntries.Add(iContactEntry);
            }
        }

        /// <summary>
        /// Example with default heights: expanded with 3 displayed entries gives 20 + 3*20 + 1 =
        /// 81, and collapsed with 3 gives 21. With no displayed entries the result is 20 either
        /// way.
        /// </summary>
        private void _recalculateViewHeight(IList<IContactEntry> displayed_entries)
        {
            int view_height = ViewHeaderHeightPx;
            if (_isExpanded == true)
            {
                foreach (IContactEntry entry in displayed_entries)
                {
                    view_height = view_height + GetEntryViewHeightPx (entry);
                }
            }
            if (displayed_entries.Count > 0)
            {
                ++view_height;  //-- for highlight border
            }
            // Update Height 
            OnSetViewHeight(view_height);
        }
#endregion Private Methods

#region Data Members
        /// <summary>
        /// Header height and default entry height, in pixels.
        /// </summary>
        private const int _viewHeaderHeight = 20;

        /// <summary>
        /// One presenter per entry view currently shown, in view order; UpdateView compares this
        /// list against the fresh entry list.
        /// </summary>
        private List<IEntryPresenter> _entryPresenters = new List<IEntryPresenter> ();

        /// <summary>
        /// Null while invisible; set by OnMadeVisibleImpl and cleared by OnMadeInvisibleImpl.
        /// </summary>
        private ExpandableContactView _view;
        private bool _isExpanded;

        private EntryContextMenuPresenter _contextMenuPresenterForEntry;
        private ContactContextMenuPresenter _contextMenuPresenterForContact;

        /// <summary>
        /// These three are non-null only while a view is obtained.
        /// </summary>
        private InTouchPresencePresenter _inTouchPresencePresenter;
        private SkypePresencePresenter _skypePresencePresenter;
        private MsnPresencePresenter _msnPresencePresenter;
#endregion Data Members
    }
}
