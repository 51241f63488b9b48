using System;
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.BriraTia.UI.Controls;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Dialogs
{
    /// <summary>
    /// Asks for the number calls are forwarded to. An empty number is allowed: the caller takes it
    /// as "forward nowhere".
    /// </summary>
    public class CallForwardForm : Form
    {
        private Label _descriptionLabel = new Label();
        private PhoneNumberTextBox _destination = new PhoneNumberTextBox();
        private Button _okButton = new Button();
        private Button _cancelButton = new Button();
        private ToolTip _toolTip = new ToolTip();

        public string FowardDestination
        {
            // Trimming turns whitespace-only input into the empty "forward nowhere" value.
            get { return _destination.Text.Trim(); }
        }

        public CallForwardForm()
        {
            ILanguage lang = LanguageManager.Instance.CurrentLanguage;
            SuspendLayout();
            _descriptionLabel.SetBounds(12, 12, 260, 18);
            _destination.SetBounds(12, 34, 260, 20);
            // Star and hash are allowed, as in any dialled number.
            _destination.AllowNonNumerics = true;
            _okButton.SetBounds(106, 66, 80, 23);
            // The button's DialogResult closes the form with that result, so no click handler is
            // needed. Enter and Esc do the same through AcceptButton and CancelButton.
            _okButton.DialogResult = DialogResult.OK;
            _cancelButton.SetBounds(192, 66, 80, 23);
            _cancelButton.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { _descriptionLabel, _destination, _okButton, _cancelButton });
            AcceptButton = _okButton;
            CancelButton = _cancelButton;
            ClientSize = new Size(284, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);

            // The captions are set after layout. Every bound is fixed, so a long translation is
            // clipped rather than moved.
            Text = lang["UI_CallForward_FormText"];
            _descriptionLabel.Text = lang["UI_CallForward_ForwardDescriptionLabel"];
            _toolTip.SetToolTip(_destination, lang["UI_CallForward_ForwardDestinationEdit"]);
            _okButton.Text = lang["UI_OKButtonCaption"];
            _cancelButton.Text = lang["UI_CancelButtonCaption"];
        }
    }
}
