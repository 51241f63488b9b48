/*
 * Builds a text box with its own painted border and a grey hint overlay. A borderless TextBox and
 * a Label both fill the control; the label is kept in front and is shown only while the text is
 * empty and the box is unfocused. Text, font, enabled and focus changes all run through
 * _updateHint, and the inner TextChanged is raised again as this control's TextChanged. The
 * background is painted as a vertical gradient with a one-pixel frame.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.Search
{
    /// <summary>
    /// A framed text box that shows SearchHint in SearchHintColor while it is empty and has no
    /// focus. Text reads and writes the inner TextBox.
    /// </summary>
    public class SearchTextBox : UserControl
    {
        private TextBox _textBox = new TextBox();
        private Label _hintLabel = new Label();
        /// <summary>
        /// Top and bottom both start as the window colour, so the gradient looks flat until one of
        /// them is changed.
        /// </summary>
        private Color _backColorTop = SystemColors.Window;
        private Color _backColorBottom = SystemColors.Window;
        private Color _borderColor = Color.FromArgb(149, 160, 186);
        private bool _displayedInOutlookMainWindow;

        public SearchTextBox()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            // The padding insets the inner text box 4 px from each side and 2 px from the top,
            // inside the painted frame.
            Padding = new Padding(4, 2, 4, 0);
            MinimumSize = new Size(0, 20);
            Size = new Size(120, 20);

            _textBox.BorderStyle = BorderStyle.None;
            _textBox.Dock = DockStyle.Fill;
            // The inner event is raised again on this control, so subscribers to
            // SearchTextBox.TextChanged see every edit made in the inner box.
            _textBox.TextChanged += delegate { _updateHint(); OnTextChanged(EventArgs.Empty); };
            _textBox.GotFocus += delegate { _updateHint(); };
            _textBox.LostFocus += delegate { _updateHint(); };

            _hintLabel.AutoSize = false;
            _hintLabel.Dock = DockStyle.Fill;
            _hintLabel.ForeColor = Color.FromArgb(173, 174, 176);
            // The hint's background is copied once from the text box so the overlay blends in; a
            // later change to the text box's BackColor is not followed.
            _hintLabel.BackColor = _textBox.BackColor;
            // A click on the overlay focuses the text box, and the GotFocus handler then hides the
            // hint, so the user can type at once.
            _hintLabel.Click += delegate { _textBox.Focus(); };

            Controls.Add(_hintLabel);
            Controls.Add(_textBox);
            // Both children fill the control, so bringing the label to the front lets it cover the
            // text box whenever it is visible.
            _hintLabel.BringToFront();
        }

        private void _updateHint()
        {
            // For example, an empty box without focus shows the hint; typing one character or
            // focusing the box hides it.
            _hintLabel.Visible = !_textBox.Focused && string.IsNullOrEmpty(_textBox.Text);
        }

        /// <summary>
        /// The inner text box, for selection, key and context-menu handling.
        /// </summary>
        [Browsable(false)]
        public TextBox TextBox
        {
            get { return _textBox; }
        }

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }

        public string SearchHint
        {
            get { return _hintLabel.Text; }
            set { _hintLabel.Text = value; }
        }

        public Color SearchHintColor
        {
            get { return _hintLabel.ForeColor; }
            set { _hintLabel.ForeColor = value; }
        }

        public Color BackColorTop
        {
            get { return _backColorTop; }
            set { _backColorTop = value; Invalidate(); }
        }

        public Color BackColorBottom
        {
            get { return _backColorBottom; }
            set { _backColorBottom = value; Invalidate(); }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; Invalidate(); }
        }

        public bool DisplayedInOutlookMainWindow
        {
            get { return _displayedInOutlookMainWindow; }
            set { _displayedInOutlookMainWindow = value; }
        }

        /// <summary>
        /// The tip is set on all three controls because the mouse can be over the frame, the text
        /// box or the hint overlay.
        /// </summary>
        public void SetToolTip(ToolTip tool_tip, string text)
        {
            tool_tip.SetToolTip(this, text);
            tool_tip.SetToolTip(_textBox, text);
            tool_tip.SetToolTip(_hintLabel, text);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            _updateHint();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // The hint follows this control's font so it lines up with the typed text.
            _hintLabel.Font = Font;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Rectangle r = ClientRectangle;
            // A zero-sized client area is skipped, since a LinearGradientBrush cannot be built
            // from an empty rectangle.
            if (r.Width <= 0 || r.Height <= 0)
                return;
            using (Brush b = new LinearGradientBrush(r, _backColorTop, _backColorBottom, LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(b, r);
            }
            using (Pen p = new Pen(_borderColor))
            {
                // One pixel is taken off the size because DrawRectangle includes its right and
                // bottom edges.
                e.Graphics.DrawRectangle(p, 0, 0, r.Width - 1, r.Height - 1);
            }
        }
    }
}
