/*
 * Keeps an Outlook inspector's ribbon in step with one contact. Update moves the contact's Changed
 * subscription and redraws the caption and the five facility menus, labelled and enabled per
 * available action. It also hands the contact entries to the InTouch, Skype and MSN presence
 * presenters, which report back through PresenceImageUpdated; each handler rewrites one indicator.
 * When a menu is opened for population, UpdateRibbonMenu builds one button per available action
 * and maps it to the action a click invokes. Ribbon changes sit between BeforeUpdate and
 * AfterUpdate, and the inspector's COM reference is released on Dispose or else by the finalizer.
 */
using System;
using System.Collections.Generic;
using Office = Microsoft.Office.Core;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Facilities;
using System.Runtime.InteropServices;
using ZentaTor.InTouch.InTouchPlugin.Adapters;
using ZentaTor.Localization;
using ZentaTor.InTouch.InTouchPlugin.Adapters.InTouchAdapters;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Events;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts
{
    public class InspectorRibbonPresenter : IDisposable
    {
        #region private fields
        delegate void UpdateToolBarDelegate(IEnumerable<ModelActionPair> contact_entries_by_type);

        private IContact _contact;
        private Outlook.Inspector _inspector;
        /// <summary>
        /// Set by the constructor: each of the five menus and the facility it lists actions for. It
        /// drives both the menu labels and menu population.
        /// </summary>
        private Dictionary<OutlookRibbonMenuAdapter, FacilityType> _facilityByMenu = new Dictionary<OutlookRibbonMenuAdapter, FacilityType>();
        /// <summary>
        /// Buttons of the most recently populated menu, with their actions. It is cleared each time
        /// a menu is populated, so only that menu's buttons resolve to an action.
        /// </summary>
        private Dictionary<OutlookRibbonButtonAdapter, ActionBase> _actionMap = new Dictionary<OutlookRibbonButtonAdapter, ActionBase>();
        /// <summary>
        /// Set by the first Dispose so that later calls do nothing.
        /// </summary>
        private Boolean _disposed;
        private InTouchRibbonAdapter _inspectorRibbonAdapter;
        private IPhoneStarHost _model;
        private SkypePresencePresenter _skypePresencePresenter;
        private MsnPresencePresenter _msnPresencePresenter;
        private InTouchPresencePresenter _inTouchPresencePresenter;
        #endregion

        #region properties
        public Boolean Visible
        {
            get
            {
                return this._inspectorRibbonAdapter.Visible;
            }
            set
            {
                this._inspectorRibbonAdapter.Visible = value;
            }
        }
        #endregion

        #region props
        /// <summary>
        /// The contact last passed to Update, or null; redraws and menu population both read it.
        /// </summary>
        public IContact Contact
        {
            get
            {
                return this._contact;
            }
        }
        #endregion
        #region constructor/destructors
        /// <summary>
        /// All three arguments are required. The presence handlers are attached before any contact
        /// is set. The menu map is built from the adapter's five menu adapters, which must be
        /// distinct or Add throws.
        /// </summary>
        public InspectorRibbonPresenter(IPhoneStarHost model ,Outlook.Inspector inspector, InTouchRibbonAdapter inspector_ribbon_adapter)
        {
            if (inspector == null || inspector_ribbon_adapter == null || model == null)
            {
                throw new NullReferenceException();
            }

            this._model = model;
            this._inspector = inspector;
            this._inspectorRibbonAdapter = inspector_ribbon_adapter;

            this._inTouchPresencePresenter = new InTouchPresencePresenter();
            this._skypePresencePresenter = new SkypePresencePresenter();
            this._msnPresencePresenter = new MsnPresencePresenter();

            this._inTouchPresencePresenter.PresenceImageUpdated += this._handleInTouchPresenceUpdate;
            this._msnPresencePresenter.PresenceImageUpdated += this._handleMsnPresenceUpdate;
            this._skypePresencePresenter.PresenceImageUpdated += this._handleSkypePresenceUpdate;

            this._facilityByMenu.Add(this._inspectorRibbonAdapter.CallMenu, FacilityType.Telephony);
            this._facilityByMenu.Add(this._inspectorRibbonAdapter.IMMenu, FacilityType.InstantMessaging);
            this._facilityByMenu.Add(this._inspectorRibbonAdapter.EmailMenu, FacilityType.Email);
            this._facilityByMenu.Add(this._inspectorRibbonAdapter.SMSMenu, FacilityType.SMS);
            this._facilityByMenu.Add(this._inspectorRibbonAdapter.SchedulerMenu, FacilityType.Scheduler);

            


        }

        /// <summary>
        /// Runs only when Dispose was not called, since Dispose suppresses finalization; it
        /// releases the inspector wrapper if that is a COM object.
        /// </summary>
        ~InspectorRibbonPresenter()
        {
            if (Marshal.IsComObject(this._inspector)) Marshal.ReleaseComObject(this._inspector);
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Looks up the clicked button's action. A sender that is not a mapped button throws inside
        /// the try, so such a click is only logged.
        /// </summary>
        private void _handleButtonClick(Object sender, EventArgs e)
        {
            try
            {
                this._actionMap[sender as OutlookRibbonButtonAdapter].Invoke();
            }
            catch (Exception ex)
            {
                ApplicationLog<InTouchAddinLogCategories>.WriteEntry("Unhandled axception when invoking a Ribbon Action: " + ex, LogDetailLevel.Verbose, InTouchAddinLogCategories.Misc, 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Shows the Skype indicator only when there is an image, with the presenter's hint as its
        /// text. AfterUpdate runs in finally, so each BeforeUpdate is matched even if a step
        /// throws.
        /// </summary>
        private void _handleSkypePresenceUpdate(Object sender, UpdatePresenceEventArgs e)
        {
            try
            {
                this._inspectorRibbonAdapter.BeforeUpdate(this._inspector.CommandBars);

                this._inspectorRibbonAdapter.SkypeIndicator.Text = this._skypePresencePresenter.Hint;
                this._inspectorRibbonAdapter.SkypeIndicator.Visible = (e.NewImage != null);
                this._inspectorRibbonAdapter.SkypeIndicator.SetImage(e.NewImage);
            }
            finally
            {
                this._inspectorRibbonAdapter.AfterUpdate();
            }

        }

        /// <summary>
        /// Same pattern as the Skype handler, applied to the MSN indicator.
        /// </summary>
        private void _handleMsnPresenceUpdate(Object sender, UpdatePresenceEventArgs e)
        {
            try
            {
                this._inspectorRibbonAdapter.BeforeUpdate(this._inspector.CommandBars);

                this._inspectorRibbonAdapter.MSNIndicator.Text = this._msnPresencePresenter.Hint;
                this._inspectorRibbonAdapter.MSNIndicator.Visible = (e.NewImage != null);
                this._inspectorRibbonAdapter.MSNIndicator.SetImage(e.NewImage);

            }
            finally
            {
                this._inspectorRibbonAdapter.AfterUpdate();
            }

        }

        /// <summary>
        /// Same pattern, applied to the phone indicator driven by the InTouch presence presenter.
        /// </summary>
        private void _handleInTouchPresenceUpdate(Object sender, UpdatePresenceEventArgs e)
        {
            try
            {
                this._inspectorRibbonAdapter.BeforeUpdate(this._inspector.CommandBars);

                this._inspectorRibbonAdapter.OutlookPhoneIndicator.Text = this._inTouchPresencePresenter.Hint;
                this._inspectorRibbonAdapter.OutlookPhoneIndicator.Visible = (e.NewImage != null);
                this._inspectorRibbonAdapter.OutlookPhoneIndicator.SetImage(e.NewImage);
            }
            finally
            {
                this._inspectorRibbonAdapter.AfterUpdate();

            }
        }

        /// <summary>
        /// Redraws the ribbon for _contact; sender is ignored. If the inspector's CommandBars
        /// cannot be read, nothing is redrawn.
        /// </summary>
        private void _handleContactChanged(Object sender, EventArgs e)
        {
            ILanguage currentLanguage = LanguageManager.Instance.CurrentLanguage;

            Office.CommandBars command_bars = null;
            try
            {
                try
                {
                    // Any failure reading CommandBars is swallowed and treated as having no
                    // command bars.
                    command_bars = this._inspector.CommandBars;
                }
                catch
                {
                    command_bars = null;
                }
                if (command_bars != null)
                {
                    try
                    {
                        // Presence updates are bracketed by Begin and EndPresenceUpdate, with the
                        // End calls in finally. The ribbon's Before/AfterUpdate pair is nested
                        // inside that bracket.
                        this._skypePresencePresenter.BeginPresenceUpdate();
                        this._msnPresencePresenter.BeginPresenceUpdate();
                        this._inTouchPresencePresenter.BeginPresenceUpdate();

                        this._inspectorRibbonAdapter.BeforeUpdate(command_bars);
                        try
                        {


                            if (this._contact != null)
                            {
                                this._inspectorRibbonAdapter.Caption = this._contact.Name.DisplayName;

                                foreach (KeyValuePair<OutlookRibbonMenuAdapter, FacilityType> menu in this._facilityByMenu)
                                {
                                    // Menu text is the current language's string keyed by the
                                    // facility name, so the Email menu uses key "Email". A menu is
                                    // enabled only if at least one action is available: two
                                    // telephony actions enable the call menu, and zero disables
                                    // it.
                                    menu.Key.Text = currentLanguage[menu.Value.ToString()];
                                    menu.Key.Enabled = (_model.HelperFunctions.GetAvailableActions(this.Contact, menu.Value).Count > 0);
                                }


                                List<IContactEntry> contactEntries = this._model.HelperFunctions.GetAllContactEntries(this.Contact);

                                // Each entry is tested against all three presenters independently,
                                // so one entry can feed more than one presenter.
                                foreach (IContactEntry ce in contactEntries)
                                {
                                    if (this._inTouchPresencePresenter.Consumes(ce))
                                    {
                                        this._inTouchPresencePresenter.Updates.Add(ce);
                                    }
                                    if (this._skypePresencePresenter.Consumes(ce))
                                    {
                                        this._skypePresencePresenter.Updates.Add(ce);
                                    }
                                    if (this._msnPresencePresenter.Consumes(ce))
                                    {
                                        this._msnPresencePresenter.Updates.Add(ce);
                                    }

                                }

                            }
                            else
                            {
                                // With no contact, the caption falls back to a localized default,
                                // all three indicators are hidden and every menu is disabled.
                                this._inspectorRibbonAdapter.Caption = currentLanguage["In_Touch"];
                                this._inspectorRibbonAdapter.MSNIndicator.Visible = false;
                                this._inspectorRibbonAdapter.SkypeIndicator.Visible = false;
                                this._inspectorRibbonAdapter.OutlookPhoneIndicator.Visible = false;


                                foreach (OutlookRibbonMenuAdapter menu in this._facilityByMenu.Keys)
                                {
                                    menu.Enabled = false;
                                }
                            }
                        }
                        finally
                        {
                            this._inspectorRibbonAdapter.AfterUpdate();
                        }
                    }
                    finally
                    {
                        this._skypePresencePresenter.EndPresenceUpdate();
                        this._msnPresencePresenter.EndPresenceUpdate();
                        this._inTouchPresencePresenter.EndPresenceUpdate();
                    }
                }
            }
            finally
            {
                // The CommandBars wrapper fetched above is released even when the redraw throws.
                if (command_bars != null)
                {
                    if (Marshal.IsComObject(command_bars)) Marshal.ReleaseComObject(command_bars);
                }
            }
        }
        #endregion

        #region public
        /// <summary>
        /// The subscription moves only when the instance differs, so repeated calls with the same
        /// contact add no duplicate handler. The ribbon is redrawn on every call, including null,
        /// which clears the contact.
        /// </summary>
        public void Update(IContact contact)
        {
            if (this._contact != contact)
            {
                if (this._contact != null)
                {
                    this._contact.Changed -= this._handleContactChanged;
                }

                this._contact = contact;

                if (this._contact != null)
                {
                    this._contact.Changed += this._handleContactChanged;
                }
            }

            this._handleContactChanged(contact, EventArgs.Empty);
        }

        public void UpdateRibbonMenu(OutlookRibbonMenuAdapter sender, InTouchPopulateRibbonMenuArgs e)
        {
            try
            {
                // The facility comes from the menu that raised the request. An unknown menu throws
                // before any button is added, and the error is logged.
                List<ModelActionPair> actions = this._model.HelperFunctions.GetAvailableActions(this.Contact, this._facilityByMenu[sender]);

                // Sorting groups actions by service so the icon logic below can show each
                // service's icon once.
                actions.Sort(ModelActionPair.CompareByService);

                this._actionMap.Clear();

                if (actions != null)
                {

                    String lastInternalServiceName = "";

                    foreach (ModelActionPair mapr in actions)
                    {
                        OutlookRibbonButtonAdapter button = e.AddButton();

                        ActionBase ab = ActionFactory.CreateAction(mapr);
                        button.Text = ab.LocalizedDescription;
                        button.Click += this._handleButtonClick;
                        // Only the first button of each service run gets that service's image; the
                        // rest get none. Example: services A, A, B give images on the first and
                        // third buttons. Because the starting name is empty, the first button gets
                        // an image unless its service name is empty.
                        if (mapr.Facility.Service.InternalServiceName != lastInternalServiceName)
                        {
                            lastInternalServiceName = mapr.Facility.Service.InternalServiceName;
                            button.SetImage(InTouchImageMaps.Instance.GetImage(lastInternalServiceName));
                        }
                        else
                        {
                            button.SetImage(null);
                        }

                        this._actionMap.Add(button, ab);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLog<InTouchAddinLogCategories>.WriteEntry("Unhandled axception when preparing a Ribbon menu: " + ex, LogDetailLevel.Verbose, InTouchAddinLogCategories.Misc, 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Unsubscribes from the contact and releases the inspector COM wrapper once.
        /// SuppressFinalize keeps the finalizer from releasing it a second time.
        /// </summary>
        public void Dispose()
        {
            if (!this._disposed)
            {
                if (this._contact != null)
                {
                    this._contact.Changed -= this._handleContactChanged;
                    this._contact = null;
                }

                if (Marshal.IsComObject(this._inspector)) Marshal.ReleaseComObject(this._inspector);

                GC.SuppressFinalize(this);

                this._disposed = true;

            }
        }
        #endregion
    }
}
