/*
 * Builds an InTouchHost model with a presenter for the embedded panel, starts the LANCTE API and
 * subscribes to the LancteService events. The Initialize and Uninitialize buttons drive the model
 * and then stay disabled until a service availability change re-enables one of them; the Misc
 * group is enabled only while the service is Available. Device list events maintain two extension
 * lists, one of selectable local extensions and one of call forward targets, and both combo boxes
 * are rebuilt from these lists. The DND and call forward buttons act on the first extension of the
 * LANCTE telephony facility, which choosing an entry in the extension combo box replaces.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.UI.Presenters.Panel;

namespace ZentaTor.BriraTia.UI.Test
{
    public partial class UITestForm : Form
    {
        /// <summary>
        /// Extensions authorized for this user, offered as the local extension to use; filled only
        /// by device list events.
        /// </summary>
        private List<string> _availExtensions = new List<string>();
        /// <summary>
        /// Call forward targets; a device is added when it first appears unless it is the extension
        /// currently shown as in use.
        /// </summary>
        private List<string> _frwTargetExtensions = new List<string>();

        /// <summary>
        /// Created in _createModel; every handler reads facilities and services from it.
        /// </summary>
        private IPhoneStarHost _model;
        private InTouchPanelPresenter _panelPresenter;

        public UITestForm()
        {
            // Must run before _createModel, which configures text boxes on _inTouchPanel.
            InitializeComponent();
            _createModel();

            _initButton.Click += new System.EventHandler(this._handleInitButtonClick);
            _uninitiButton.Click += new System.EventHandler(this._handleUninitButtonClick);
        }

        private void _handleUninitButtonClick(object sender, EventArgs e)
        {
            // Both buttons stay disabled until the availability handler enables one, so a second
            // request cannot start while the first is pending.
            _initButton.Enabled = false;
            _uninitiButton.Enabled = false;
            _model.Uninitialize();
        }

        private void _handleInitButtonClick(object sender, EventArgs e)
        {
            _initButton.Enabled = false;
            _uninitiButton.Enabled = false;
            _model.Initialize();
        }

        private void _enableDnd_Click(object sender, EventArgs e)
        {
            // Looked up from the host by CLR type on each click rather than cached.
            LANCTETelephonyFacility _lancte_fac
                = _model.GetFacilityByClrType(typeof(LANCTETelephonyFacility)) as LANCTETelephonyFacility;

            // Only the first extension is affected; with no extensions the click does nothing.
            if (_lancte_fac.Extensions.Length > 0)
            {
                _lancte_fac.EnableDND(_lancte_fac.Extensions[0]);
            }
        }

        private void _diableDndButton_Click(object sender, EventArgs e)
        {
            LANCTETelephonyFacility _lancte_fac
                = _model.GetFacilityByClrType(typeof(LANCTETelephonyFacility)) as LANCTETelephonyFacility;

            if (_lancte_fac.Extensions.Length > 0)
            {
                _lancte_fac.DisableDND(_lancte_fac.Extensions[0]);
            }
        }

        private void _enableCallForwardButton_Click(object sender, EventArgs e)
        {
            LANCTETelephonyFacility _lancte_fac
                = _model.GetFacilityByClrType(typeof(LANCTETelephonyFacility)) as LANCTETelephonyFacility;

            // Needs both a target in the combo box text and at least one local extension,
            // otherwise nothing is sent.
            if (string.IsNullOrEmpty(_callForwardExtensionComboBox.Text)
            ||  _lancte_fac.Extensions.Length == 0)
            {
                return;
            }

            // The target contact entry is built from the combo box text.
            _lancte_fac.EnableCallForward(_lancte_fac.Extensions[0],
                new Model.Contacts.PhoneNumberContactEntry(null, _callForwardExtensionComboBox.Text));
        }

        private void _disableCallForwardButton_Click(object sender, EventArgs e)
        {
            LANCTETelephonyFacility _lancte_fac
                = _model.GetFacilityByClrType(typeof(LANCTETelephonyFacility)) as LANCTETelephonyFacility;

            if (_lancte_fac.Extensions.Length == 0
            ||  string.IsNullOrEmpty(_callForwardExtensionComboBox.Text))
            {
                return;
            }

            // Passes the same target as enabling, so the combo box must still show it.
            _lancte_fac.DisableCallForward(_lancte_fac.Extensions[0],
                new Model.Contacts.PhoneNumberContactEntry(null, _callForwardExtensionComboBox.Text));
        }

        /// <summary>
        /// Replaces the facility's local extensions with the selected one: every current extension
        /// is removed, then the combo text is added.
        /// </summary>
        private void _extensionToUseComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            LANCTETelephonyFacility _lancte_fac
                = _model.GetFacilityByClrType(typeof(LANCTETelephonyFacility)) as LANCTETelephonyFacility;

            // Empty text, as set when the device in use closes, leaves the current extensions
            // untouched.
            if (string.IsNullOrEmpty(_extensionToUseComboBox.Text))
            {
                return;
            }

            foreach (Model.Contacts.IPhoneNumberContactEntry extension in _lancte_fac.Extensions)
            {
                _lancte_fac.RemoveExtension(extension);
            }				

            _lancte_fac.AddLocalExtension(
                new Model.Contacts.PhoneNumberContactEntry(null, _extensionToUseComboBox.Text));
        }

        /// <summary>
        /// Keeps both lists in step with device open and close events, then rebuilds both combo
        /// boxes from them.
        /// </summary>
        private void _handleBcmDeviceListChanged(object sender, BcmDeviceEventArgs e)
        {
            // A closed device leaves both lists, and any combo box showing it has its text
            // cleared.
            if (e.BcmDevice.IsClosed)
            {
                _availExtensions.Remove(e.BcmDevice.Extension);
                _frwTargetExtensions.Remove(e.BcmDevice.Extension);

                if (_extensionToUseComboBox.Text == e.BcmDevice.Extension)
                {
                    _extensionToUseComboBox.Text = string.Empty;
                }

                if (_callForwardExtensionComboBox.Text == e.BcmDevice.Extension)
                {
                    _callForwardExtensionComboBox.Text = string.Empty;
                }
            }
            else
            {
                // Only devices not yet in the available list count. Example: authorized extension
                // 201 opening while 200 is in use joins both lists, while 200 itself would join
                // only the available list.
                if (!_availExtensions.Contains(e.BcmDevice.Extension))
                {
                    if (e.BcmDevice.AuthorizedForThisUser)
                    {
                        _availExtensions.Add(e.BcmDevice.Extension);
                    }

                    if (_extensionToUseComboBox.Text != e.BcmDevice.Extension)
                    {
                        _frwTargetExtensions.Add(e.BcmDevice.Extension);
                    }
                }
            }

            // Items are rebuilt on every event, so the lists, not the combo boxes, hold the state.
            _extensionToUseComboBox.Items.Clear();
            _extensionToUseComboBox.Items.AddRange(_availExtensions.ToArray());

            _callForwardExtensionComboBox.Items.Clear();
            _callForwardExtensionComboBox.Items.AddRange(_frwTargetExtensions.ToArray());
        }

        /// <summary>
        /// Refills the items from the list whenever the box becomes enabled, undoing the clearing
        /// done by the availability handler.
        /// </summary>
        private void _callForwardExtensionComboBox_EnabledChanged(object sender, EventArgs e) 
        {
            if (_callForwardExtensionComboBox.Enabled)
            {
                _callForwardExtensionComboBox.Items.Clear();
                _callForwardExtensionComboBox.Items.AddRange(_frwTargetExtensions.ToArray());
            }
        }

        private void _extensionToUseComboBox_EnabledChanged(object sender, EventArgs e) 
        {
            if (_extensionToUseComboBox.Enabled)
            {
                _extensionToUseComboBox.Items.Clear();
                _extensionToUseComboBox.Items.AddRange(_availExtensions.ToArray());
            }
        }

        /// <summary>
        /// Statuses other than Unavailable and Available leave both buttons disabled, as the click
        /// handlers left them.
        /// </summary>
        private void _handleLancteAvailabilityChanged(
            Model.Services.IThirdPartyService sender,
            Model.Services.ServiceAvailabilityStatus old_status,
            Model.Services.ServiceAvailabilityStatus new_status)
        {
            // Initialize is enabled only when not running, and Uninitialize only when operational.
            if (new_status == Model.Services.ServiceAvailabilityStatus.Unavailable)
            {
                _initButton.Enabled = true;
                _uninitiButton.Enabled = false;
            }
            else if (new_status == Model.Services.ServiceAvailabilityStatus.Available)
            {
                _initButton.Enabled = false;
                _uninitiButton.Enabled = true;
            }

            // Items are cleared before the group is enabled, so the EnabledChanged handlers refill
            // both boxes from the lists when the group turns on.
            _extensionToUseComboBox.Items.Clear();
            _callForwardExtensionComboBox.Items.Clear();
            _miscGroupBox.Enabled = new_status == Model.Services.ServiceAvailabilityStatus.Available;

            LANCTETelephonyFacility _lancte_fac
                = _model.GetFacilityByClrType(typeof(LANCTETelephonyFacility)) as LANCTETelephonyFacility;

            // The facility's first extension, if there is one, is shown as the extension in use.
            if (_lancte_fac.Extensions.Length > 0)
            {
                _extensionToUseComboBox.Items.Add(_lancte_fac.Extensions[0].RawPhoneNumber);
                _extensionToUseComboBox.Text = _lancte_fac.Extensions[0].RawPhoneNumber;
            }
        }

        private void _hookLANCTEEvents()
        {
            // Requires _model to exist; subscribes to availability and device list changes.
            LancteService _service
                = _model.GetServiceByType(typeof(LancteService)) as LancteService;

            _service.ServiceAvailabilityChanged
                += new Model.Services.ServiceAvailabilityStatusChanged(
                    this._handleLancteAvailabilityChanged);

            _service.BcmDeviceListChanged += new System.EventHandler<BcmDeviceEventArgs>(_handleBcmDeviceListChanged);
        }

        private void _handleInitializationActivity(object sender,
            InitializationActivityEventArgs e)
        {
            if (e.AffectedNode.Application.ServiceType
            == Model.Services.ServiceType.LANCTE)
            {
                if (e.AffectedNode.Application.Service.Status
                == Model.Services.ServiceAvailabilityStatus.Available)
                {
                    _inTouchPanel.AddContactsButton.Enabled = true;
                    _inTouchPanel.MissedCallsButton.Enabled = true;
                }
                else
                {
                    _inTouchPanel.AddContactsButton.Enabled = false;
                    _inTouchPanel.MissedCallsButton.Enabled = false;
                }
            }
        }

        private void _createModel()
        {
            _inTouchPanel.SearchTextBox.DisplayedInOutlookMainWindow = false;
            _inTouchPanel.DialNumberTextBox.DisplayedInOutlookMainWindow = false;

            _model = new InTouchHost();

            // The presenter gets both the model and the panel before the LANCTE API is started.
            _panelPresenter = new InTouchPanelPresenter(_model, _inTouchPanel);

            // If StartupApi throws, the exception goes to the console and the unload handler is
            // not registered, so ShutdownApi will not run; events are still hooked below.
            try
            {
                LancteService.StartupApi();
                // Pairs ShutdownApi with StartupApi, run when the application domain unloads.
                AppDomain.CurrentDomain.DomainUnload += _handleDomainUnload;
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e.ToString());
            }

            _hookLANCTEEvents();
        }

        private void _handleDomainUnload(object sender, EventArgs e)
        {
            LancteService.ShutdownApi();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Uninitializes the model whenever the form closes, before the base class raises
            // FormClosed.
            if (_model != null)
            {
                _model.Uninitialize();
            }

            base.OnFormClosed(e);
        }
    }
}
