/*
 * Dialog for typing a text message to one contact entry, plus the event arguments it raises. Send
 * raises SendSMSMessage with the contact, the entry and the typed text, then closes with OK; the
 * dialog sends nothing itself, so a subscriber has to do the sending. Cancel closes with Cancel
 * and raises nothing.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Dialogs
{
    /// <summary>
    /// Read-only carrier for the contact, its entry and the message text, all fixed at
    /// construction.
    /// </summary>
    public class SMSEventArgs : EventArgs
    {
        private IContact _contact;
        private ISMSContactEntry _contactEntry;
        private string _message;

        public IContact Contact
        {
            get
            {
                return _contact;
            }
        }

        public ISMSContactEntry ContactEntry
        {
            get
            {
                return _contactEntry;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }

        public SMSEventArgs( IContact contact, ISMSContactEntry contactEntry, string message )
        {
            _contact = contact;
            _contactEntry = contactEntry;
            _message = message;
        }
    }

    public partial class SMSDialog : Form
    {
        public event EventHandler<SMSEventArgs> SendSMSMessage;

        /// <summary>
        /// The text box limits this to 160 characters.
        /// </summary>
        public string Message
        {
            get
            {
                return this.txtMessage.Text;
            }
        }

        private void btnCancel_Click( object sender, EventArgs e )
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnSend_Click( object sender, EventArgs e )
        {
            if ( this.SendSMSMessage != null )
            {
                // Handlers run synchronously while the dialog is still open; with no subscriber
                // the text is dropped but the result is still OK.
                this.SendSMSMessage( this, new SMSEventArgs(
                    _contact,
                    _contactEntry,
                    this.txtMessage.Text ) );
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        public SMSDialog( IContact contact, ISMSContactEntry contactEntry )
        {
            this.InitializeComponent();
            _contact = contact;
            _contactEntry = contactEntry;
        }

        private void SMSDialog_Load(object sender, EventArgs e)
        {
            this._initialiseUIStrings();
            // The entry must also implement IPhoneNumberContactEntry or this cast throws; the
            // label shows the display name followed by the number in brackets.
            this.lblContactName.Text = _contact.Name.DisplayName + " (" +
                ( (IPhoneNumberContactEntry)_contactEntry ).DialablePhoneNumber + ")";
        }

        private void _initialiseUIStrings()
        {
            lblContactNameCaption.Text = _lang[ "UI_ContactNameCaption" ];
            lblMessageCaption.Text = _lang[ "UI_SMSMessageCaption" ];
            btnCancel.Text = _lang[ "UI_CancelButtonCaption" ];
            btnSend.Text = _lang[ "UI_SMSDialogSendSMSCaption" ];
            _toolTip.SetToolTip( this.txtMessage, _lang[ "UI_SMSDialog_MessageHint" ] );
        }

        private IContact _contact;
        private ISMSContactEntry _contactEntry;
        /// <summary>
        /// Captured when the dialog is constructed, so captions use the language current at that
        /// moment.
        /// </summary>
        private ILanguage _lang = LanguageManager.Instance.CurrentLanguage;
        private ToolTip _toolTip = new ToolTip();
    }
}
