/*
 * Lays out one call row, with a top line holding the caller and the duration, an optional error
 * line, and a wrapping panel of buttons. The constructor builds all controls once. After that, the
 * properties only change label text, button visibility and the hold caption. Every button's Click
 * is routed through ButtonClick, tagged with that button's CallViewButtonsEnum value. The state
 * mark is not a control: setting Icon invalidates the view, and OnPaint draws a coloured dot in
 * the left padding.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Controls.Calls
{
    /// <summary>
    /// One call in the active call area: a state mark, the caller and the duration on the first
    /// line, an error line, and a row of buttons of which only the available ones are shown. Each
    /// button raises ButtonClick with its CallViewButtonsEnum value.
    /// </summary>
    public class CallView : UserControl
    {
        /// <summary>
        /// Labels and the button panel exist from field initialisation, but the buttons are only
        /// assigned in the constructor, so the Available and Held setters must not run before it
        /// finishes.
        /// </summary>
        private Label _contactLabel = new Label();
        private Label _durationLabel = new Label();
        private Label _errorLabel = new Label();
        private FlowLayoutPanel _buttonPanel = new FlowLayoutPanel();
        private Button _answerButton;
        private Button _hangupButton;
        private Button _holdButton;
        private Button _callBackButton;
        private Button _skypeButton;
        private Button _msnButton;
        private Button _emailButton;
        private ToolTip _toolTip = new ToolTip();

        private TimeSpan _duration;
        private CallStateIcons _icon = CallStateIcons.Idle;
        private bool _held;
        // Kept apart from the buttons' Visible, which reads false while the view is not shown.
        private bool _answerAvailable, _hangupAvailable, _callBackAvailable, _holdAvailable, _skypeAvailable, _msnAvailable, _emailAvailable;

        public event EventHandler<CallViewClickEventArgs> ButtonClick;

        public CallView()
        {
            // The language is read once here, so button captions and hints keep the language
            // current at construction; only the Held setter reads it again later.
            ILanguage lang = LanguageManager.Instance.CurrentLanguage;
            BackColor = Color.White;
            Size = new Size(210, 64);
            // The 18 px left padding keeps docked children clear of the state dot, which OnPaint
            // draws at x 4 to 14.
            Padding = new Padding(18, 2, 2, 2);

            _durationLabel.Dock = DockStyle.Right;
            _durationLabel.Width = 60;
            _durationLabel.TextAlign = ContentAlignment.MiddleRight;
            _toolTip.SetToolTip(_durationLabel, lang["UI_CallViewDurationHint"]);

            _contactLabel.Dock = DockStyle.Fill;
            _contactLabel.TextAlign = ContentAlignment.MiddleLeft;
            _contactLabel.AutoEllipsis = true;
            _toolTip.SetToolTip(_contactLabel, lang["UI_CallViewContactNameHint"]);

            System.Windows.Forms.Panel top = new System.Windows.Forms.Panel();
            top.Dock = DockStyle.Top;
            top.Height = 18;
            top.Controls.Add(_contactLabel);
            // Docking works from the last added control backwards, so the duration label takes its
            // 60 px on the right first and the contact label fills what is left.
            top.Controls.Add(_durationLabel);

            _errorLabel.Dock = DockStyle.Top;
            _errorLabel.Height = 16;
            _errorLabel.ForeColor = Color.Firebrick;
            _errorLabel.AutoEllipsis = true;
            _errorLabel.Visible = false;

            _buttonPanel.Dock = DockStyle.Fill;
            _buttonPanel.WrapContents = true;
            // The order of these calls is the order in which the visible buttons flow and wrap in
            // the panel.
            _answerButton = _addButton(lang["UI_AnswerCaption"], lang["UI_CallViewAnswerHint"], CallViewButtonsEnum.cvbAnswer);
            _hangupButton = _addButton(lang["UI_HangupCaption"], lang["UI_CallViewHangupHint"], CallViewButtonsEnum.cvbHangup);
            _holdButton = _addButton(lang["UI_HoldCaption"], lang["UI_CallViewHoldHint"], CallViewButtonsEnum.cvbHold);
            _callBackButton = _addButton(lang["UI_CallBackCaption"], lang["UI_CallViewCallBackHint"], CallViewButtonsEnum.cvbCallBack);
            _skypeButton = _addButton(lang["UI_CallViewSkypeButton"], lang["UI_CallViewSkypeHint"], CallViewButtonsEnum.cvbSkype);
            _msnButton = _addButton(lang["UI_CallViewMSNButton"], lang["UI_CallViewMSNHint"], CallViewButtonsEnum.cvbMSN);
            _emailButton = _addButton(lang["UI_EmailCaption"], lang["UI_CallViewEmailHint"], CallViewButtonsEnum.cvbEmail);

            // Because top is added last, it docks first at the very top, the error label docks
            // beneath it, and the button panel fills the remaining space; adding them in another
            // order changes the stacking.
            Controls.Add(_buttonPanel);
            Controls.Add(_errorLabel);
            Controls.Add(top);
        }

        private Button _addButton(string text, string hint, CallViewButtonsEnum which)
        {
            Button b = new Button();
            b.Text = text;
            b.AutoSize = true;
            b.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            b.FlatStyle = FlatStyle.System;
            b.Margin = new Padding(1);
            // Every button starts hidden and appears only once its matching Available property is
            // set to true.
            b.Visible = false;
            // The delegate captures which, so each button reports its own value; nothing is raised
            // while ButtonClick has no handlers.
            b.Click += delegate
            {
                if (ButtonClick != null)
                    ButtonClick(this, new CallViewClickEventArgs(which));
            };
            _toolTip.SetToolTip(b, hint);
            _buttonPanel.Controls.Add(b);
            return b;
        }

        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                // Hours come from TotalHours, so they run past 24 rather than wrapping; for
                // example, 1 day 2:03:04 shows as "26:03:04" and 45 seconds shows as "0:00:45".
                _durationLabel.Text = string.Format("{0}:{1:00}:{2:00}",
                    (int)value.TotalHours, value.Minutes, value.Seconds);
            }
        }

        public string ErrorInfo
        {
            get { return _errorLabel.Text; }
            set
            {
                _errorLabel.Text = value;
                // A null or empty value hides the error line, so the docked button panel moves up
                // into its space.
                _errorLabel.Visible = !string.IsNullOrEmpty(value);
            }
        }

        public string ContactInfo
        {
            get { return _contactLabel.Text; }
            set { _contactLabel.Text = value; }
        }

        public CallStateIcons Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                // Invalidate makes OnPaint redraw the dot in the new state's colour.
                Invalidate();
            }
        }

        public bool AnswerAvailable
        {
            get { return _answerAvailable; }
            // Each Available setter updates both the field that the getter reads and the button's
            // visibility.
            set { _answerAvailable = value; _answerButton.Visible = value; }
        }

        public bool HangupAvailable
        {
            get { return _hangupAvailable; }
            set { _hangupAvailable = value; _hangupButton.Visible = value; }
        }

        public bool CallBackAvailable
        {
            get { return _callBackAvailable; }
            set { _callBackAvailable = value; _callBackButton.Visible = value; }
        }

        public bool HoldAvailable
        {
            get { return _holdAvailable; }
            set { _holdAvailable = value; _holdButton.Visible = value; }
        }

        public bool SkypeAvailable
        {
            get { return _skypeAvailable; }
            set { _skypeAvailable = value; _skypeButton.Visible = value; }
        }

        public bool MSNAvailable
        {
            get { return _msnAvailable; }
            set { _msnAvailable = value; _msnButton.Visible = value; }
        }

        public bool EmailAvailable
        {
            get { return _emailAvailable; }
            set { _emailAvailable = value; _emailButton.Visible = value; }
        }

        /// <summary>
        /// A held call's hold button reads "unhold".
        /// </summary>
        public bool Held
        {
            get { return _held; }
            set
            {
                // Held changes only the hold button's caption and hint; HoldAvailable and Icon
                // stay as they were and are set separately.
                _held = value;
                ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                _holdButton.Text = value ? lang["UI_UnholdCaption"] : lang["UI_HoldCaption"];
                _toolTip.SetToolTip(_holdButton, value ? lang["UI_CallViewUnholdHint"] : lang["UI_CallViewHoldHint"]);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Color c;
            switch (_icon)
            {
                case CallStateIcons.InCall: c = Color.ForestGreen; break;
                case CallStateIcons.Hold: c = Color.Orange; break;
                case CallStateIcons.Ringing: c = Color.RoyalBlue; break;
                // Idle, and any value not listed, is drawn gray.
                default: c = Color.Gray; break;
            }
            using (Brush b = new SolidBrush(c))
            {
                // A 10 px dot at (4, 5), vertically centred beside the 18 px high top line.
                e.Graphics.FillEllipse(b, 4, 5, 10, 10);
            }
            using (Pen p = new Pen(Color.FromArgb(221, 232, 237)))
            {
                // Draws a one-pixel separator along the bottom row, dividing stacked call views.
                e.Graphics.DrawLine(p, 0, Height - 1, Width, Height - 1);
            }
        }
    }
}
