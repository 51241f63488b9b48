/*
 * Draws one line of text in a padded, vertically centred band, cut off with an ellipsis, and
 * raises BeginDrag when a press is followed by a left-button drag past the system drag distance.
 * Mouse-down records a drag box around the press point. Mouse-move checks the pointer against that
 * box, and mouse-up clears it. A tool tip bound to the control holds its hint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.ComponentModel;

namespace ZentaTor.BriraTia.UI.Controls.Contacts
{
    public class ContactViewLabel : UserControl
    {
        private string _text = "";

        /// <summary>
        /// A square of the system drag size centred on the last button press. Empty means no press
        /// is pending, which blocks BeginDrag.
        /// </summary>
        private System.Drawing.Rectangle _dragBoxFromMouseDown = Rectangle.Empty;

        // A tool tip that can be assigned to the view.
        private ToolTip _toolTip = new ToolTip();

        public ContactViewLabel()
        {
            InitializeComponent();
            DoubleBuffered = true;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ContactViewLabel
            // 
            this.Name = "ContactViewLabel";
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ContactViewLabel_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ContactViewLabel_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ContactViewLabel_MouseUp);
            this.ResumeLayout(false);

        }

        private void ContactViewLabel_MouseDown(object sender, MouseEventArgs e)
        {
            // With a 4x4 drag size and a press at (10,10), the box starts at (8,8) and covers x
            // and y 8 to 11, so moving to (12,10) counts as a drag.
            Size dragSize = SystemInformation.DragSize;
            _dragBoxFromMouseDown = 
                new Rectangle( new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
        }

        private void ContactViewLabel_MouseUp(object sender, MouseEventArgs e)
        {
            _dragBoxFromMouseDown = Rectangle.Empty;
        }

        private void ContactViewLabel_MouseMove(object sender, MouseEventArgs e)
        {

            // This needs the left button held, a recorded press and a pointer outside the box. The
            // box is cleared only on mouse-up, so each further move outside it while the button
            // stays down raises BeginDrag again.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left &&
                 _dragBoxFromMouseDown != Rectangle.Empty &&
                 !_dragBoxFromMouseDown.Contains(e.X, e.Y))
            { 
                if (BeginDrag != null)
                    BeginDrag(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {

            // Switching Active off and back on dismisses a hint still showing when the pointer
            // leaves, and leaves the tool tip enabled for the next hover.
            if (_toolTip.Active)
            {
                _toolTip.Active = false;
                _toolTip.Active = true;
            }

            base.OnMouseLeave(e);
        }

        protected virtual Rectangle OnGetTextRectangle(Graphics g)
        {

            SizeF stringSize = g.MeasureString(Text, Font);

            // The top is centred on the measured text height. A 20-pixel-high control with
            // 13-pixel text gives (20 - 13) / 2 = 3.5, truncated to 3.
            Point topmostLeft = new Point(Padding.Left, (int)((Height - stringSize.Height) / 2f));
                
            Size finalSize = new Size(Width - Padding.Left - Padding.Right, 
                (int)stringSize.Height);

            return new Rectangle(topmostLeft, finalSize);
        }

        /// <summary>
        /// Defaults to ForeColor, so disabled text looks the same unless a subclass overrides this.
        /// </summary>
        protected virtual Color DisabledForeColor
        {
            get { return ForeColor; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Null or empty text skips drawing.
            if (!string.IsNullOrEmpty(Text))
            {

                Rectangle textBounds = OnGetTextRectangle(e.Graphics);


                TextRenderer.DrawText(e.Graphics, Text, Font, textBounds,
                     Enabled ? ForeColor : DisabledForeColor, BackColor, TextFormatFlags.EndEllipsis);

            }
        }

        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always), System.ComponentModel.Browsable(true), System.ComponentModel.Bindable(true)]
        public override string Text
        {
            get
            {
                return _text;
            }
            set
            {

                // Repaints only on a real change. The value is kept in this class's own field, not
                // in the base Text.
                if (_text != value)
                {
                    _text = value;

                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The View's hint
        /// </summary>
        public string Hint
        {
            get { return _toolTip.GetToolTip(this); }
            set { _toolTip.SetToolTip(this, value); }
        }

        /// <summary>
        /// Hides the hint currently on display for this view
        /// </summary>
        public void HideHint()
        {
            _toolTip.Hide(this);
        }

        /// <summary>
        /// Raised when the mouse has been clicked on the view and moved beyond the dragsize without
        /// releasing the mouse button
        /// </summary>
        [System.ComponentModel.Description("Raised when the mouse has been clicked on the view and moved beyond the dragsize without releasing the button")]
        [System.ComponentModel.Category("Drag Drop"), System.ComponentModel.Browsable(true)]
        public event EventHandler BeginDrag;

    }
}
