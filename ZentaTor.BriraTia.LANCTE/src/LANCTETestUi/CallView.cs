/*
 * Shows one telephony call as a small panel: a label with the call's text, a state label, and a
 * context menu whose items are rebuilt from the call's current capabilities on every state change.
 * The constructor fills a capability-to-handler table, subscribes to the call's StateChanged and
 * Updated events and builds the first menu, in that order. Each menu item carries the capability,
 * the call and its handler, so every handler recovers the call from the clicked item. When the
 * call reaches ClosedState the view unsubscribes from it.
 */
namespace ZentaTor.BriraTia.LANCTE.LANCTETestUi
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Model.Contacts;
    using Model.Facilities.Telephony;
    using Telephony;
    using Telephony.Events;
    public class CallView : UserControl
    {
        /// <summary>
        /// Maps each capability to the click handler its menu item gets; _updateContextMenu looks
        /// up every capability the call reports here, so each one must have an entry before the
        /// menu is built.
        /// </summary>
        Dictionary<TelephonyCapability, EventHandler> _capabilityHandlers = new Dictionary<TelephonyCapability, EventHandler>();

        /// <summary>
        /// Menu-item handlers receive the CallContextMenuItem created in _updateContextMenu as
        /// sender and act on the call it carries.
        /// </summary>
        void _handleAnswer(object sender, EventArgs e)
        {
            CallContextMenuItem item = sender as CallContextMenuItem;
            item.Call.Answer();
        }

        void _handleHangup(object sender, EventArgs e)
        {
            CallContextMenuItem item = sender as CallContextMenuItem;
            item.Call.Hangup();
        }

        void _handleHold(object sender, EventArgs e)
        {
            CallContextMenuItem item = sender as CallContextMenuItem;
            item.Call.Hold();
        }

        void _handleUnhold(object sender, EventArgs e)
        {
            CallContextMenuItem item = sender as CallContextMenuItem;
            item.Call.Unhold();
        }

        void _handleDivert(object sender, EventArgs e)
        {
            string entered_text = string.Empty;
            // Nothing is done when the dialog is closed without OK or when the entered text is
            // empty.
            if ((InputBox.Show(out entered_text) == DialogResult.OK) && (!string.IsNullOrEmpty(entered_text)))
            {
                PhoneNumberContactEntry phoneNumber = new PhoneNumberContactEntry(null, entered_text);
                CallContextMenuItem item = sender as CallContextMenuItem;
                item.Call.Divert(phoneNumber);
            }
        }

        void _handleBlindTransfer(object sender, EventArgs e)
        {
            string entered_text = string.Empty;
            if ((InputBox.Show(out entered_text) == DialogResult.OK) && (!string.IsNullOrEmpty(entered_text)))
            {
                PhoneNumberContactEntry phoneNumber = new PhoneNumberContactEntry(null, entered_text);
                CallContextMenuItem item = sender as CallContextMenuItem;
                item.Call.BlindTransfer(phoneNumber);
            }
        }

        void _handleConsultativeTransfer(object sender, EventArgs e)
        {
        }

        void _handlePark(object sender, EventArgs e)
        {
        }

        void _handleSendDtmf(object sender, EventArgs e)
        {
        }

        void _handleUnpark(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the menu from scratch, so items for capabilities the call no longer reports
        /// disappear and new ones appear.
        /// </summary>
        void _updateContextMenu()
        {
            _callContextMenu.Items.Clear();
            TelephonyCapability[] available_capabilities = _call.CurrentCapabilities;
            foreach (TelephonyCapability capability in available_capabilities)
            {
                CallContextMenuItem item = new CallContextMenuItem(capability, _call, _capabilityHandlers[capability]);
                _callContextMenu.Items.Add(item);
            }
            // Passing true also invalidates the menu's child controls so the new item list is
            // repainted.
            _callContextMenu.Invalidate(true);
        }
        LANCTECall _call;
        public LANCTECall Call
        {
            get => _call;
        }

        /// <summary>
        /// The state label keeps its designer text "incoming..." until the first StateChanged event
        /// arrives.
        /// </summary>
        public CallView(LANCTECall call)
        {
            InitializeComponent();
            _call = call;
            _call.StateChanged += new EventHandler<CallStateChangedEventArgs>(_call_StateChanged);
            _call.Updated += new EventHandler(_call_Updated);
            this._callInfoLabel.Text = _call.ToString();

            _capabilityHandlers.Add(TelephonyCapability.Answer, new EventHandler(_handleAnswer));
            _capabilityHandlers.Add(TelephonyCapability.BlindTransfer, new EventHandler(_handleBlindTransfer));
            _capabilityHandlers.Add(TelephonyCapability.ConsultativeTransfer, new EventHandler(_handleConsultativeTransfer));
            _capabilityHandlers.Add(TelephonyCapability.Divert, new EventHandler(_handleDivert));
            _capabilityHandlers.Add(TelephonyCapability.Hangup, new EventHandler(_handleHangup));
            _capabilityHandlers.Add(TelephonyCapability.Hold, new EventHandler(_handleHold));
            _capabilityHandlers.Add(TelephonyCapability.Park, new EventHandler(_handlePark));
            _capabilityHandlers.Add(TelephonyCapability.Unhold, new EventHandler(_handleUnhold));
            _capabilityHandlers.Add(TelephonyCapability.Unpark, new EventHandler(_handleUnpark));
            _capabilityHandlers.Add(TelephonyCapability.SendDtmf, new EventHandler(_handleSendDtmf));
            // The plain Transfer capability reuses the blind-transfer handler, so both menu
            // entries prompt for a number and call BlindTransfer.
            _capabilityHandlers.Add(TelephonyCapability.Transfer, new EventHandler(_handleBlindTransfer));
            // Must run after the table is filled, because it looks up a handler for each current
            // capability.
            _updateContextMenu();
        }

        void _call_Updated(object sender, EventArgs e)
        {
            _callInfoLabel.Text = _call.ToString();
        }

        void _call_StateChanged(object sender, CallStateChangedEventArgs e)
        {
            // A closed call stops feeding this view: both handlers are detached, and the labels
            // and menu are left as they were; LANCTETestUIForm removes the view from its stack
            // when it sees the closed call.
            if (e.NewState == LANCTECallState.ClosedState)
            {
                _call.StateChanged -= new EventHandler<CallStateChangedEventArgs>(_call_StateChanged);
                _call.Updated -= new EventHandler(_call_Updated);
                return;
            }
            // The label is set from the call's current State rather than from e.NewState.
            _callSateLabel.Text = _call.State.ToString();
            _updateContextMenu();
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this._callInfoLabel = new System.Windows.Forms.Label();
            this._callContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._callSateLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ContextMenuStrip = this._callContextMenu;
            this.label1.Location = new System.Drawing.Point(3, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Sate:";
            // 
            // _callInfoLabel
            // 
            this._callInfoLabel.AutoSize = true;
            this._callInfoLabel.ContextMenuStrip = this._callContextMenu;
            this._callInfoLabel.Location = new System.Drawing.Point(3, 4);
            this._callInfoLabel.Name = "_callInfoLabel";
            this._callInfoLabel.Size = new System.Drawing.Size(58, 13);
            this._callInfoLabel.TabIndex = 0;
            this._callInfoLabel.Text = "incoming...";
            // 
            // _callContextMenu
            // 
            this._callContextMenu.Name = "_callContextMenu";
            this._callContextMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // _callSateLabel
            // 
            this._callSateLabel.AutoSize = true;
            this._callSateLabel.ContextMenuStrip = this._callContextMenu;
            this._callSateLabel.Location = new System.Drawing.Point(41, 21);
            this._callSateLabel.Name = "_callSateLabel";
            this._callSateLabel.Size = new System.Drawing.Size(58, 13);
            this._callSateLabel.TabIndex = 0;
            this._callSateLabel.Text = "incoming...";
            // 
            // CallView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this._callContextMenu;
            this.Controls.Add(this._callInfoLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._callSateLabel);
            this.Name = "CallView";
            this.Size = new System.Drawing.Size(201, 41);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        private Label label1;
        private Label _callInfoLabel;
        /// <summary>
        /// The same menu is attached to the control and to all three labels, so right-clicking
        /// anywhere in the view shows the call's actions.
        /// </summary>
        private ContextMenuStrip _callContextMenu;
        private Label _callSateLabel;

        #endregion
    }
}
