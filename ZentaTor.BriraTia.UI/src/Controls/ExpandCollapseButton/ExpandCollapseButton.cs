/*
 * A small Windows Forms toggle button that draws itself as a rounded, gradient-filled box with a
 * plus sign when collapsed and a minus sign when expanded. Colours are kept in two sets: the base
 * fields hold the colours chosen through the properties, and the working fields hold what
 * PaintButton draws. OnEnabledChanged swaps the working fields for greys and white when the
 * control is disabled, and copies the base set back when it is re-enabled. Pressing the mouse sets
 * _inverse so the next paint reverses the gradient, and releasing clears it. Setting Expanded
 * repaints and notifies ExpandedChanged subscribers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace ZentaTor.BriraTia.UI.Controls.ExpandCollapseButton
{
    public class ExpandCollapseButton : UserControl
    {
        /// <summary>
        /// Working colours read by PaintButton; while the control is disabled OnEnabledChanged
        /// overwrites them, so they can differ from the base colours below.
        /// </summary>
        private Color _gradientTop = Color.FromArgb(255, 255, 255);
        private Color _gradientBottom = Color.FromArgb(160, 184, 208);
        /// <summary>
        /// Colours to restore when the control is re-enabled; the property setters keep them in
        /// step.
        /// </summary>
        private Color _baseGradientTop = Color.FromArgb(255, 255, 255);
        private Color _baseGradientBottom = Color.FromArgb(160, 184, 208);
        private Color _border = Color.FromArgb(86, 112, 137);
        private Color _foreColour = Color.FromArgb(48, 72, 96);
        /// <summary>
        /// Holds Color.Empty until the constructor copies the inherited ForeColor into it.
        /// </summary>
        private Color _baseForeColour;
        private bool _expanded;
        /// <summary>
        /// True between mouse down and mouse up; it reverses the gradient direction to give a
        /// pressed look.
        /// </summary>
        private bool _inverse;

        [DefaultValue(true), Browsable(true), Category("Appearance"), EditorBrowsable(EditorBrowsableState.Always), Description("The colour of the gradient at the top of the button")]
        public Color GradientTop
        {
            get { return _gradientTop; }
            // Always updates the working colour, but records a new base colour and repaints only
            // when the value differs from the stored base; when re-enabling assigns the base value
            // back, nothing is queued here.
            set
            {
                this._gradientTop = value;

                if (value != this._baseGradientTop)
                {
                    this._baseGradientTop = value;

                    if (Enabled)
                        Invalidate();
                }
            }
        }

        [DefaultValue(true), Browsable(true), Category("Appearance"), EditorBrowsable(EditorBrowsableState.Always), Description("The colour of the gradient at the bottom of the button")]
        public Color GradientBottom
        {
            get { return _gradientBottom; }
            set
            {
                this._gradientBottom = value;

                if (value != this._baseGradientBottom)
                {
                    this._baseGradientBottom = value;

                    if (Enabled)
                        Invalidate();
                }
            }
        }

        [DefaultValue(true), Browsable(true), Category("Appearance"), EditorBrowsable(EditorBrowsableState.Always), Description("The colour of the button border")]
        public Color Border
        {
            get { return _border; }
            // Does not repaint; a new border colour shows on the next paint.
            set { this._border = value; }
        }

        [DefaultValue(true), Browsable(true), Category("Appearance"), EditorBrowsable(EditorBrowsableState.Always), Description("The Foreground (text) colour for the control")]
        public override Color ForeColor
        {
            get { return _foreColour; }
            set
            {
                this._foreColour = value;

                // Uses Refresh, which repaints at once, rather than the queued Invalidate used by
                // the gradient setters.
                if (value != this._baseForeColour)
                {
                    this._baseForeColour = value;
                    if (Enabled)
                        this.Refresh();
                }
            }
        }
        
        [DefaultValue(true), Browsable(true), Category("Appearance"), EditorBrowsable(EditorBrowsableState.Always), Description("Whether the control is in the \"Expanded\" or \"Collapsed\" mode")]
        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                // Only a real change repaints and raises ExpandedChanged, so assigning the current
                // value does nothing.
                if (value != this._expanded)
                {
                    _expanded = value;
                    this.Invalidate();
                    if (ExpandedChanged != null)
                        ExpandedChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// A public delegate field rather than an event, so outside code can also assign or invoke
        /// it directly.
        /// </summary>
        public EventHandler ExpandedChanged;

        protected override void OnPaint(PaintEventArgs e)
        {
            PaintButton(e.Graphics, _inverse);

            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the pressed look changes here; Expanded is left as it is.
            _inverse = true;
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _inverse = false;
            this.Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            if (Enabled)
            {
                // Going through the setters copies the base colours back into the working fields.
                GradientTop = this._baseGradientTop;
                GradientBottom = this._baseGradientBottom;
                ForeColor = this._baseForeColour;
            }
            else
            {
                // GetBrightness returns 0 to 1, so each gradient end becomes an equal-RGB grey:
                // the default bottom (160,184,208) has brightness (208+160)/510 ≈ 0.72, giving a
                // grey of about 184, and white stays 255.
                int top = (int)(255.0F * _gradientTop.GetBrightness());
                int bot = (int)(255.0F * _gradientBottom.GetBrightness());

                _gradientTop = Color.FromArgb(top, top, top);
                _gradientBottom = Color.FromArgb(bot, bot, bot);
                _foreColour = Color.White;
            }

            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Draws the rounded outline, gradient fill and sign from the working colours and the
        /// current size only.
        /// </summary>
        protected void PaintButton(Graphics graphics, bool inverse)
        {
            GraphicsPath path = new GraphicsPath();
            GraphicsPath tmpPath = new GraphicsPath();
            GraphicsPath tmpPath2 = new GraphicsPath();
            GraphicsPath clipPath = new GraphicsPath();
            GraphicsPath tmpclipPath = new GraphicsPath();
            GraphicsPath tmpclipPath2 = new GraphicsPath();

            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.CompositingMode = CompositingMode.SourceOver;
            graphics.CompositingQuality = CompositingQuality.HighQuality;

            Rectangle r = this.DisplayRectangle;

            // Left edge plus both top corners; tmpPath2 adds the right edge and both bottom
            // corners, and the two open figures are joined into the closed fill path.
            tmpPath.AddLine(0, 7 /* 7 = 6 + 1*/, 0, this.Height - 4 /* 4 = 3 + 1*/);
            tmpPath.AddArc(0, 0, 6, 6, 180.0F, 90.0F);
            tmpPath.AddArc(Width - 7, 0, 6, 6, 280.0F, 90.0F);

            tmpPath2.AddLine(this.Width -1 , 3 /*2 + 1*/, this.Width - 1 , this.Height - 8 /*7 + 1*/);
            tmpPath2.AddArc(Width - 7, this.Height - 7, 6, 6, 000.0F, 90.0F);
            tmpPath2.AddArc(0, Height - 7, 6, 6, 090.0F, 90.0F);

            path.AddPath(tmpPath, true);
            path.AddPath(tmpPath2, true);
            path.CloseAllFigures();

            // The clip outline is the same shape pushed one pixel outward, so the fill and border
            // stay inside the rounded corners.
            tmpclipPath.AddLine(-1, 6, -1, this.Height - 3);
            tmpclipPath.AddArc(-1, -1, 6, 6, 180.0F, 90.0F);
            tmpclipPath.AddArc(Width - 6, -1, 6, 6, 270.0F, 90.0F);

            tmpclipPath2.AddLine(Width, 2, Width, Height - 7);
            tmpclipPath2.AddArc(Width - 6, (Height - 6), 6, 6, 0F, 90.0F);
            tmpclipPath2.AddArc(-1, Height - 6, 6, 6, 090.0F, 90.0F);

            clipPath.AddPath(tmpclipPath, true);
            clipPath.AddPath(tmpclipPath2, true);
            clipPath.CloseAllFigures();

            // The clip stays set on the Graphics for base.OnPaint and any Paint handlers that run
            // after this.
            graphics.SetClip(clipPath);

            // ForwardDiagonal runs from top-left to bottom-right; inverse swaps the two end
            // colours for the pressed state.
            Brush gradient = new LinearGradientBrush(new Rectangle(1, 1, this.Width - 1, this.Height - 1), (inverse ? _gradientBottom : _gradientTop), (inverse ? _gradientTop : _gradientBottom), LinearGradientMode.ForwardDiagonal);

            graphics.FillRegion(gradient, new Region(path));

            // The border is stroked from the two open halves, not from the closed path.
            graphics.DrawPath(new Pen(_border, 1.0f), tmpPath);
            graphics.DrawPath(new Pen(_border, 1.0f), tmpPath2);

            Brush textBrush = new SolidBrush(this._foreColour);

            float yCenter;
            float xCenter;

            // These are the last pixel coordinates, halved below to find the centre; at the
            // default 13 by 11 size they are 12 and 10, so the horizontal bar runs from x 3 to 9
            // at y 5.
            yCenter = this.ClientRectangle.Height - 1;
            xCenter = this.ClientRectangle.Width - 1;
            

            graphics.DrawLine(new Pen(this._foreColour, 1.0f), (xCenter - 6.0f) / 2.0f, yCenter / 2.0f, (xCenter - (xCenter - 6.0f) / 2.0f), yCenter / 2.0f);

            // When collapsed, a vertical bar turns the minus into a plus; at 13 by 11 it runs at x
            // 6 from y 2 to 8.
            if (!_expanded)
                graphics.DrawLine(new Pen(this._foreColour, 1.0f), (xCenter) / 2.0f, ((yCenter - 6.0f) / 2.0f), (xCenter / 2.0f), (yCenter -((yCenter - 6.0f) / 2.0f)));

            textBrush.Dispose();
            gradient.Dispose();
        }
        private System.ComponentModel.IContainer components = null;
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ExpandCollapseButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.MinimumSize = new System.Drawing.Size(13, 11);
            this.Name = "ExpandCollapseButton";
            this.Size = new System.Drawing.Size(13, 11);
            this.ResumeLayout(false);

        }
        #endregion

        public ExpandCollapseButton()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();

            // Replaces the initial dark blue foreground with the inherited ForeColor and seeds the
            // base copy, so re-enabling has a real colour to restore.
            this._foreColour = base.ForeColor;
            this._baseForeColour = base.ForeColor;
            // The base gradients take the working values, which still equal their initializers at
            // this point.
            this._baseGradientBottom = this.GradientBottom;
            this._baseGradientTop = this.GradientTop;
        }
    }
}
