using System;
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Forms
{
    /// <summary>
    /// Toast for one incoming call: the caller's name and number under a caption. A click anywhere
    /// on it counts as a click on the popup.
    /// </summary>
    public class IncomingCallPopup : SlidingNotificationForm
    {
        private Label _captionLabel;
        private Label _nameCaptionLabel;
        private Label _nameLabel;
        private Label _numberCaptionLabel;
        private Label _numberLabel;

        public string ContactName
        {
            get { return _nameLabel.Text; }
            set { _nameLabel.Text = value; }
        }

        public string ContactNumber
        {
            get { return _numberLabel.Text; }
            set { _numberLabel.Text = value; }
        }

        /// <summary>
        /// Adds a label 18 pixels high to the popup. Every label passes its clicks on, because a
        /// click on a child label goes to the label and would not reach the form.
        /// </summary>
        private Label _addLabel(int x, int y, int width, bool bold)
        {
            Label label = new Label();
            // Long names or numbers are cut to the label width with an ellipsis instead of
            // overflowing.
            label.AutoEllipsis = true;
            label.BackColor = Color.Transparent;
            label.Location = new Point(x, y);
            label.Size = new Size(width, 18);
            if (bold)
            {
                // Derived from the form's font, so bold labels keep its family and size.
                label.Font = new Font(Font, FontStyle.Bold);
            }
            label.MouseClick += new MouseEventHandler(_label_MouseClick);
            Controls.Add(label);
            return label;
        }

        private void _label_MouseClick(object sender, MouseEventArgs e)
        {
            OnClicked(sender, e);
        }

        public IncomingCallPopup()
        {
            ILanguage lang = LanguageManager.Instance.CurrentLanguage;
            Text = lang["UI_IncomingCallPopupCaption"];
            _captionLabel = _addLabel(10, 8, 200, true);
            // The caption shows the same localized text as the form's title.
            _captionLabel.Text = Text;
            _nameCaptionLabel = _addLabel(10, 40, 70, false);
            _nameCaptionLabel.Text = lang["UI_IncomingCallPopupContactNameCaption"];
            // The name and number labels stay empty until ContactName and ContactNumber are set.
            _nameLabel = _addLabel(80, 40, 150, true);
            _numberCaptionLabel = _addLabel(10, 66, 70, false);
            _numberCaptionLabel.Text = lang["UI_IncomingCallPopupContactNumberCaption"];
            _numberLabel = _addLabel(80, 66, 150, false);
        }
    }
}
