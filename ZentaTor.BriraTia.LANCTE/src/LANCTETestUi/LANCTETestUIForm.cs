/*
 * Hosts the test window: it creates the service, the telephony facility and the contact provider,
 * wires their events, and then initializes them. Device-list events fill the line combo box, and
 * choosing a listed line swaps the facility's first local extension for it. Call-list events add a
 * CallView to the stack view for each live call and remove the matching view when a call closes.
 * The telephony controls stay disabled until the service reports itself available, and closing the
 * form stops the shared timer and uninitializes the service.
 */
namespace ZentaTor.BriraTia.LANCTE.LANCTETestUi
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Model.Contacts;
    using Model.Facilities.Telephony;
    using Model.Services;
    using Service;
    using Telephony;
    using Telephony.Events;
    using Contacts;
    using Utils.Timers;
    public class LANCTETestUIForm : Form
    {
        LancteService _service;
        LANCTETelephonyFacility _facility;
        LANCTEContactProvider _contactProvider;

        /// <summary>
        /// Runs on every text change, including each keystroke, so a partial entry such as "40"
        /// while typing "4051" does nothing unless some device has exactly that extension.
        /// </summary>
        void _handleLineToUseChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_lineToUseComboBox.Text))
            {
                IPhoneNumberContactEntry phone_number = new PhoneNumberContactEntry(null, _lineToUseComboBox.Text);
                BcmDevice[] all_devices = _service.BcmDevices;
                foreach (BcmDevice device in all_devices)
                {
                    // Both sides are trimmed before comparing, so surrounding spaces in the combo
                    // text or in a device extension do not prevent a match.
                    if (device.Extension.Trim() == phone_number.RawPhoneNumber.Trim())
                    {
                        // Only the first extension is removed before the new one is added; the
                        // break stops after the first matching device.
                        if (_facility.Extensions.Length > 0)
                        {
                            _facility.RemoveExtension(_facility.Extensions[0]);
                        }
                        _facility.AddLocalExtension(phone_number);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Closed devices are dropped from the combo box if present; any other device reported is
        /// appended to it.
        /// </summary>
        void _handleBcmDeviceListChanged(object sender, BcmDeviceEventArgs e)
        {
            if (e.BcmDevice.IsClosed)
            {
                if (_lineToUseComboBox.Items.Contains(e.BcmDevice))
                {
                    _lineToUseComboBox.Items.Remove(e.BcmDevice);
                }
            }
            else
            {
                _lineToUseComboBox.Items.Add(e.BcmDevice);
            }
        }

        /// <summary>
        /// Any call not yet closed gets a new view; a closed call instead removes the view whose
        /// call has the same BcmCallId.
        /// </summary>
        void _facility_CallListChanged(object sender, LANCTECallEventArgs e)
        {
            if (e.Call.State != LANCTECallState.ClosedState)
            {
                _acaStackView.Controls.Add(new CallView(e.Call));
                return;
            }
            CallView target_view = null;
            // The loop does not stop at a match, so if several views share the id, the last one is
            // the one removed.
            foreach(Control view in _acaStackView.Controls)
            {
                CallView candidate_view = view as CallView;
                if ((candidate_view!= null) && (candidate_view.Call.BcmCallId == e.Call.BcmCallId))
                {
                    target_view = candidate_view;
                }
            }
            if (target_view != null)
            {
                _acaStackView.Controls.Remove(target_view);
            }
        }

        /// <summary>
        /// Calls are placed from the first local extension; with no extension registered the click
        /// does nothing.
        /// </summary>
        void _makeCallButton_Click(object sender, EventArgs e)
        {
            if (_facility.Extensions.Length > 0)
            {
                _facility.MakeCall(_facility.Extensions[0], new PhoneNumberContactEntry(null, _numberToDialTextBox.Text));
            }
        }

        /// <summary>
        /// Setting the combo text raises TextChanged, so _handleLineToUseChanged runs and, if a
        /// device has that extension, removes and re-adds the same extension.
        /// </summary>
        void _service_ServiceAvailabilityChanged(IThirdPartyService sender, ServiceAvailabilityStatus old_status, ServiceAvailabilityStatus new_status)
        {
            _telephonyGroupBox.Enabled = new_status == ServiceAvailabilityStatus.Available;
            if (_telephonyGroupBox.Enabled && (_facility.Extensions.Length > 0))
            {
                _lineToUseComboBox.Text = _facility.Extensions[0].RawPhoneNumber;
            }
        }

        /// <summary>
        /// Stops the shared timer started in the constructor before uninitializing the service.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            MultiTimer.Instance.Stop();
            if (_service != null)
            {
                _service.UnInitialize();
            }
            base.OnClosed(e);
        }

        public LANCTETestUIForm()
        {
            // The shared timer is started before any service object is created.
            MultiTimer.Instance.Start();
            InitializeComponent();
            
            _telephonyGroupBox.Enabled = false;
            _lineToUseComboBox.TextChanged += new EventHandler(_handleLineToUseChanged);

            // The service receives the dispatcher of the thread building the form.
            _service = new LancteService(System.Windows.Threading.Dispatcher.CurrentDispatcher);
            // All subscriptions are made before Initialize below, so events raised while
            // initializing reach these handlers.
            _service.ServiceAvailabilityChanged += new ServiceAvailabilityStatusChanged(_service_ServiceAvailabilityChanged);
            _service.BcmDeviceListChanged += _handleBcmDeviceListChanged;

            _contactProvider = new LANCTEContactProvider(_service);
            _facility = new LANCTETelephonyFacility(_service);
            // As the host joins them: the user's own lines are monitored for the contact provider.
            _contactProvider.MyContactFacility = _facility;
            _facility.CallListChanged += new EventHandler<LANCTECallEventArgs>(_facility_CallListChanged);

            // A default local extension is registered before the service starts; it is the one
            // "Make call to" uses until a line is chosen.
            _facility.AddLocalExtension(new PhoneNumberContactEntry(null, "4050"));

            // The service is initialized before the contact provider that was built on it.
            _service.Initialize();
            _contactProvider.Initialize();
        }

        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code


        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._callPopupMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._makeCallButton = new System.Windows.Forms.Button();
            this._numberToDialTextBox = new System.Windows.Forms.TextBox();
            this._telephonyGroupBox = new System.Windows.Forms.GroupBox();
            this._acaStackView = new ZentaTor.BriraTia.LANCTE.LANCTETestUi.StackView();
            this._lineToUseComboBox = new System.Windows.Forms.ComboBox();
            this._lineToUseButton = new System.Windows.Forms.Button();
            this._telephonyGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _callPopupMenu
            // 
            this._callPopupMenu.Name = "_callPopupMenu";
            this._callPopupMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // _makeCallButton
            // 
            this._makeCallButton.Location = new System.Drawing.Point(161, 239);
            this._makeCallButton.Name = "_makeCallButton";
            this._makeCallButton.Size = new System.Drawing.Size(75, 23);
            this._makeCallButton.TabIndex = 2;
            this._makeCallButton.Text = "Make call to";
            this._makeCallButton.UseVisualStyleBackColor = true;
            this._makeCallButton.Click += new System.EventHandler(this._makeCallButton_Click);
            // 
            // _numberToDialTextBox
            // 
            this._numberToDialTextBox.Location = new System.Drawing.Point(242, 241);
            this._numberToDialTextBox.Name = "_numberToDialTextBox";
            this._numberToDialTextBox.Size = new System.Drawing.Size(66, 20);
            this._numberToDialTextBox.TabIndex = 3;
            this._numberToDialTextBox.Text = "5095";
            // 
            // _telephonyGroupBox
            // 
            this._telephonyGroupBox.Controls.Add(this._lineToUseButton);
            this._telephonyGroupBox.Controls.Add(this._lineToUseComboBox);
            this._telephonyGroupBox.Controls.Add(this._acaStackView);
            this._telephonyGroupBox.Controls.Add(this._makeCallButton);
            this._telephonyGroupBox.Controls.Add(this._numberToDialTextBox);
            this._telephonyGroupBox.Location = new System.Drawing.Point(12, 9);
            this._telephonyGroupBox.Name = "_telephonyGroupBox";
            this._telephonyGroupBox.Size = new System.Drawing.Size(324, 274);
            this._telephonyGroupBox.TabIndex = 5;
            this._telephonyGroupBox.TabStop = false;
            this._telephonyGroupBox.Text = "Telephony";
            // 
            // _acaStackView
            // 
            this._acaStackView.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this._acaStackView.Location = new System.Drawing.Point(21, 19);
            this._acaStackView.Name = "_acaStackView";
            this._acaStackView.Size = new System.Drawing.Size(287, 214);
            this._acaStackView.TabIndex = 4;
            // 
            // _lineToUseComboBox
            // 
            this._lineToUseComboBox.FormattingEnabled = true;
            this._lineToUseComboBox.Location = new System.Drawing.Point(94, 241);
            this._lineToUseComboBox.Name = "_lineToUseComboBox";
            this._lineToUseComboBox.Size = new System.Drawing.Size(61, 21);
            this._lineToUseComboBox.TabIndex = 5;
            // 
            // _lineToUseButton
            // 
            this._lineToUseButton.Location = new System.Drawing.Point(21, 239);
            this._lineToUseButton.Name = "_lineToUseButton";
            this._lineToUseButton.Size = new System.Drawing.Size(67, 24);
            this._lineToUseButton.TabIndex = 6;
            this._lineToUseButton.Text = "Set line";
            this._lineToUseButton.UseVisualStyleBackColor = true;
            // 
            // LANCTETestUIForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(347, 291);
            this.Controls.Add(this._telephonyGroupBox);
            this.Name = "LANCTETestUIForm";
            this.Text = "LANCTETestUIForm";
            this._telephonyGroupBox.ResumeLayout(false);
            this._telephonyGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }


 

        private ContextMenuStrip _callPopupMenu;
        private Button _makeCallButton;
        private TextBox _numberToDialTextBox;
        private StackView _acaStackView;
        private GroupBox _telephonyGroupBox;
        private Button _lineToUseButton;
        private ComboBox _lineToUseComboBox;


        #endregion
    }
}
