/*
 * Base for presenters that show one contact inside a virtualized grid, tracking the contact's
 * change events and handing out a view only while visible. The Contact setter moves event
 * subscriptions from the old contact to the new one and reports the change through
 * OnContactUpdated. Contact changes and sort-key changes are forwarded to overridable hooks.
 * OnMadeVisible and OnMadeInvisible run the derived implementations only according to whether a
 * view is held, and raise the After and Before events around them.
 */
using System;

using ZentaTor.BriraTia.UI.Controls.VirtualGridView;
using ZentaTor.BriraTia.UI.Controls.VirtualGridView.LazyGuiVirtualizable;

using ZentaTor.BriraTia.Model.Contacts;

using ZentaTor.BriraTia.Host;

using System.Windows.Forms;

using System.Runtime.CompilerServices;

using ZentaTor.BriraTia.UI.Error;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    public abstract class ContactPresenterBase : IGuiVirtualizableContactPresenter
    {
        IContact _contact;
        IPhoneStarHost _model;


        #region Abstract methods


        protected abstract void OnContactUpdated();

        /// <summary>
        /// Static, so every presenter of every subclass borrows from and returns to this same pool.
        /// </summary>
        private static ControlPool _controlPool = new ControlPool();


        protected abstract int OnGetViewHeight();

        protected abstract Control OnGetView();


        protected abstract void OnMadeVisibleImpl();

        protected abstract void OnMadeInvisibleImpl();


        #endregion
        

        #region Events handling



        
        void _contact_Changed(object sender, EventArgs e)
        {
            this.OnContactUpdated();
        }


        /// <summary>
        /// Runs when the contact provider's sort key changes; it is empty unless overridden.
        /// </summary>
        protected virtual void OnContactPrimeStatusChanged() { }


        void _handleSortIndexChanged(object sender, EventArgs e)
        {
            this.OnContactPrimeStatusChanged();
        }
        

        /// <summary>
        /// Subscribes to both the contact and its ProviderFunctions, so a contact whose
        /// ProviderFunctions is null makes this throw.
        /// </summary>
        void _hookContactEvents()
        {
            _contact.Changed += new EventHandler(_contact_Changed);
            _contact.ProviderFunctions.SortKeyChanged += new EventHandler(_handleSortIndexChanged);
        }

        void _unhookContactEvents()
        {
            _contact.Changed -= new EventHandler(_contact_Changed);
            _contact.ProviderFunctions.SortKeyChanged -= new EventHandler(_handleSortIndexChanged);
        }


        #endregion

        
        #region Public methods

        /// <summary>
        /// Raises ViewUpdated only when there is at least one subscriber.
        /// </summary>
        protected void FireViewUpdatedEvent(GuiVirtualizableStateChangedEventArgs args)
        {
            if (this.ViewUpdated != null)
            {
                ViewUpdated(this, args);
            }
        }


        protected ControlPool ControlPool
        {
            get
            {
                return _controlPool;
            }
        }


        public IContact Contact
        {
            get
            {
                return _contact;
            }
            // Null is refused. Assigning the same contact again does nothing, which avoids
            // duplicate subscriptions and an extra update. Otherwise the old contact's events are
            // released before the new one's are hooked, and then OnContactUpdated runs.
            set
            {
                if (value == null)
                {
                    throw new NullReferenceException("ContactPresenterBase.Contact::set");
                }
                else if (_contact != value)
                {
                    if (_contact != null)
                    {
                        _unhookContactEvents();
                    }

                    _contact = value;

                    if (_contact != null)
                    {
                        _hookContactEvents();
                    }

                    OnContactUpdated();
                }
            }
        }


        public IPhoneStarHost Model
        {
            get
            {
                return _model;
            }   
        }


        #endregion





        #region IGuiVirtualizable Members


        public event EventHandler<GuiVirtualizableStateChangedEventArgs> ViewUpdated;
        

        public int ViewHeight
        {
            get
            {
                return this.OnGetViewHeight();
            }
        }


        public Control View
        {
            get
            {
                return this.OnGetView();
            }
        }


        /// <summary>
        /// Does nothing when a view is already held, so repeated calls are harmless.
        /// AfterViewMadeVisible fires only after the derived class has obtained its view.
        /// </summary>
        public void OnMadeVisible()
        {
            if (this.View == null)
            {
                OnMadeVisibleImpl();
                if (this.AfterViewMadeVisible != null)
                {
                    this.AfterViewMadeVisible(this, EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// BeforeViewMadeInvisible fires while the view still exists, so handlers can still read
        /// it. Nothing happens when no view is held.
        /// </summary>
        public void OnMadeInvisible()
        {
            if (this.View != null)
            {
                if (this.BeforeViewMadeInvisible != null)
                {
                    this.BeforeViewMadeInvisible(this, EventArgs.Empty);
                }
                OnMadeInvisibleImpl();
            }
        }


        public event EventHandler AfterViewMadeVisible;
        public event EventHandler BeforeViewMadeInvisible;

        
        #endregion


        #region Construction

        /// <summary>
        /// Both arguments are checked before anything is stored. Assigning through the Contact
        /// property hooks the contact's events and calls the abstract OnContactUpdated before any
        /// derived constructor has run, so overrides must cope with that.
        /// </summary>
        public ContactPresenterBase(IContact contact, IPhoneStarHost model)
        {
            if (contact == null)
            {
                throw new NullReferenceException("contact");
            }
            if (model == null)
            {
                throw new NullReferenceException("model");
            }
            _model = model;
            this.Contact = contact;
        }


        #endregion


    }
}
