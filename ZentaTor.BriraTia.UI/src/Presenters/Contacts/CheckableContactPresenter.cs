/*
 * Presents a contact as a checkable row in a virtualized list, borrowing a CheckableContactView
 * from the shared control pool only while the row is visible. When made visible, it takes a pooled
 * view or builds one, clears its check mark, fills it from the contact and hooks its events. When
 * made invisible, it unhooks them and returns the view to the pool. Checkbox changes are raised
 * through CheckedChanged and then re-render the view. Because the check state lives only on the
 * view, it is lost whenever the row leaves view.
 */
using System;
using System.Linq;

using ZentaTor.BriraTia.UI.Controls.Contacts;
using ZentaTor.BriraTia.UI.Error;

using ZentaTor.BriraTia.UI.Presenters.Contacts.Events;

using ZentaTor.BriraTia.Model.Contacts;

using ZentaTor.BriraTia.Host;

using System.Windows.Forms;

using System.Drawing;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    public class CheckableContactPresenter : StatelessContactPresenter
    {
        /// <summary>
        /// Default row height in pixels, reported through ViewHeaderHeightPx.
        /// </summary>
        private const int _viewHeaderHeight = 20;


        #region Abstract methods


        /// <summary>
        /// Read once in the constructor to set the row height. An override runs before the subclass
        /// constructor body, so it must not depend on fields set there.
        /// </summary>
        protected virtual int ViewHeaderHeightPx
        {
            get
            {
                return _viewHeaderHeight;
            }
        }


        #endregion


        #region Protected methods



        /// <summary>
        /// One key shared by every instance that keeps the default ControlPoolKey, so their views
        /// are recycled among each other in the pool.
        /// </summary>
        private static object _viewKey = new object();

        /// <summary>
        /// Non-null only between OnMadeVisibleImpl and OnMadeInvisibleImpl.
        /// </summary>
        CheckableContactView _view;


        #region Events handling




        /// <summary>
        /// Mouse coordinates arrive relative to the view and are converted to screen coordinates
        /// before reaching the overridable handler.
        /// </summary>
        void _handleViewClick(object sender, MouseEventArgs e)
        {
            OnViewClicked(
                            _view.PointToScreen(new Point(e.X, e.Y)),
                            e.Button
                         );
        }
        void _handleViewDoubleClick(object sender, MouseEventArgs e)
        {
            OnViewDoubleClicked(
                            _view.PointToScreen(new Point(e.X, e.Y)),
                            e.Button
                         );
        }


        void _view_CheckedChanged(object sender, EventArgs e)
        {
            this.OnViewCheckboxChanged();
        }


        /// <summary>
        /// Removing a newly created delegate works because delegates with the same target and
        /// method compare equal. This must run before the view goes back to the pool, or its later
        /// owner's clicks and check changes would still reach this presenter.
        /// </summary>
        void _unhookViewEvents()
        {
            _view.CheckedChanged -= new EventHandler(_view_CheckedChanged);
            _view.MouseClick -= new MouseEventHandler(_handleViewClick);
            _view.MouseDoubleClick -= new MouseEventHandler(_handleViewDoubleClick);

            _view.MouseLeave -= new EventHandler(_handleViewMouseLeave);

            OnUnhookViewEvents();
        }


        void _hookViewEvents()
        {
            _view.CheckedChanged += new EventHandler(_view_CheckedChanged);
            _view.MouseClick += new MouseEventHandler(_handleViewClick);
            _view.MouseDoubleClick += new MouseEventHandler(_handleViewDoubleClick);

            _view.MouseLeave += new EventHandler(_handleViewMouseLeave);

            OnHookViewEvents();
        }


        void _handleViewMouseLeave(object sender, EventArgs e)
        {
            if (_view != null)
            {
                _view.HideHint();
            }
        }


        #endregion

        
        /// <summary>
        /// Subscribers are told the view's new state first, and then the view is refreshed, because
        /// its enabled state depends on Checked.
        /// </summary>
        protected virtual void OnViewCheckboxChanged()
        {
            if (this.CheckedChanged != null)
            {
                this.CheckedChanged(this, new CheckboxEventArgs(this._view.Checked));
            }
            this.UpdateView();
        }


        protected virtual void OnViewClicked(Point mouse_screen_coords, MouseButtons button)
        {
            ;
        }


        protected virtual void OnViewDoubleClicked(Point mouse_screen_coords, MouseButtons button)
        {
            ;
        }


        protected virtual void OnHookViewEvents()
        {
            ;
        }

        protected virtual void OnUnhookViewEvents()
        {
            ;
        }


        /// <summary>
        /// Throws when no view is held, so callers must check View first, as OnContactUpdated does.
        /// The view is enabled when checked, or when the contact is an IUnassociatedContact with at
        /// least one entry. For example, an unchecked unassociated contact with no entries shows
        /// disabled, and so does an unchecked contact of any other type.
        /// </summary>
        protected virtual void UpdateView()
        {
            if (this._view == null)
            {
                throw new InTouchUiException("Framework bug has been detected! View must not be null here. Fix it momentarily :)");
            }
            _view.Text = this.Contact.Name.DisplayName;
            _view.Hint = _view.Text;
            bool do_enable = this.Checked;
            IUnassociatedContact unassociated_contact = this.Contact as IUnassociatedContact;
            if (!do_enable)
            {
                if (unassociated_contact != null)
                {
                    do_enable = unassociated_contact.Entries.Count() > 0;
                }
            }
            _view.Enabled = do_enable;
        }


        /// <summary>
        /// Views are borrowed and returned under this key, so only presenters whose ConstructView
        /// builds the same kind of view should share one.
        /// </summary>
        protected virtual object ControlPoolKey
        {
            get
            {
                return _viewKey;
            }
        }


        #endregion

        #region ContactPresenterBase overrides


        /// <summary>
        /// Skips the refresh while no view is held. This matters because the base constructor
        /// reports the first contact before any view exists, and UpdateView would throw.
        /// </summary>
        protected override void OnContactUpdated()
        {
            if (this.View != null)
            {
                this.UpdateView();
            }
        }


        protected sealed override Control OnGetView()
        {
            return this._view;
        }


        protected void OnViewObtained()
        {
            UpdateView();
            _hookViewEvents();
        }

        protected void OnViewReleased()
        {
            _unhookViewEvents();
        }


        /// <summary>
        /// A call while a view is already held means the visibility calls came out of order, hence
        /// the exception.
        /// </summary>
        protected sealed override void OnMadeVisibleImpl()
        {
            if (_view != null)
            {
                throw new InTouchUiException("IGuiVirtualizable logic violation detected!");
            }
            // The pool may hand back nothing or an object of another type; in either case a fresh
            // view is built.
            _view = this.ControlPool.GetView(ControlPoolKey) as CheckableContactView;
            if (_view == null)
            {
                _view = ConstructView();
            }
            if (_view == null)
            {
                throw new NullReferenceException();
            }
            // A recycled view can still carry the previous row's check mark. It is cleared before
            // the events are hooked, so the reset raises nothing to this presenter's subscribers.
            _view.Checked = false;
            OnViewObtained();
        }


        protected override void OnMadeInvisibleImpl()
        {
            if (_view == null)
            {
                throw new InTouchUiException("IGuiVirtualizable logic violation detected!");
            }
            // Events are removed before the view is returned to the pool. Clearing the field
            // afterwards makes Checked read false and keeps OnContactUpdated from reaching
            // UpdateView.
            OnViewReleased();
            this.ControlPool.ReturnView(ControlPoolKey, _view);
            _view = null;
        }


        /// <summary>
        /// Called only when the pool has no suitable view; an override must return a non-null view,
        /// or OnMadeVisibleImpl throws.
        /// </summary>
        protected virtual CheckableContactView ConstructView()
        {
            return new CheckableContactView();
        }


        #endregion


        #region Public methods


        /// <summary>
        /// Reads false while no view is held, and setting it then is ignored. Setting a new value
        /// re-renders the view so that the enabled state follows it.
        /// </summary>
        public bool Checked
        {
            get
            {
                return _view != null && _view.Checked;
            }
            set
            {
                if (_view != null)
                {
                    if (_view.Checked != value)
                    {
                        _view.Checked = value;
                        UpdateView();
                    }
                }
            }
        }

        #region events


        /// <summary>
        /// A public delegate field rather than an event, so assigning with = replaces every
        /// existing subscriber.
        /// </summary>
        public EventHandler<CheckboxEventArgs> CheckedChanged;


        #endregion
        #endregion


        #region Construction

        /// <summary>
        /// The base constructor has already reported the contact through OnContactUpdated, which
        /// did nothing because no view existed yet.
        /// </summary>
        public CheckableContactPresenter(IContact contact, IPhoneStarHost model) : base(contact, model)
        {
            this.OnSetViewHeight(
                    this.ViewHeaderHeightPx
                );
        }


        #endregion
    }
}
