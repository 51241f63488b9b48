/*
 * Draws a contact row with a rounded plus/minus button at the left, up to three presence icons
 * packed against the right edge and a one-pixel separator along the bottom, and keeps a list of
 * child entry views that can be shown below the row. The list in _entryViews is the source of
 * truth: DisplayEntryViews, AddEntryView and ClearEntryViews copy it into or out of Controls, and
 * OnControlAdded then stacks every EntryView child vertically. Mouse handlers track whether the
 * pointer is over the button, repaint only its rectangle when that changes, and raise
 * ExpandCollapseButtonClick on a left click. The button is active only while at least one entry
 * view is registered. OnGetTextRectangle places the caption between the button and the leftmost
 * presence icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.BriraTia.UI.Error;

namespace ZentaTor.BriraTia.UI.Controls.Contacts
{
    public partial class ExpandableContactView : ContactViewLabel
        {
        /// <summary>
        /// Separator colour used while collapsed; the expanded state uses _borderColorExpanded
        /// instead.
        /// </summary>
        private Color _borderColor = Color.FromArgb(221, 232, 237);
        private Color _borderColorExpanded = Color.FromArgb(186, 209, 220);
        /// <summary>
        /// Presence images; a null image leaves its slot empty when drawing but the slot still
        /// takes up space in the layout.
        /// </summary>
        private Image _skypePresenceImage;
        private Image _msnPresenceImage;
        private Image _inTouchPresenceImage;
        /// <summary>
        /// Every registered entry view, whether or not it is currently in Controls; its count
        /// decides whether the button is enabled.
        /// </summary>
        private List<System.Windows.Forms.UserControl> _entryViews = new List<System.Windows.Forms.UserControl>();
        /// <summary>
        /// Slot sizes used for both drawing and width calculations, independent of the actual image
        /// sizes.
        /// </summary>
        private Size _skypePresenceImageSize = new Size(16, 16);
        private Size _msnPresenceImageSize = new Size(16, 16);
        private Size _inTouchPresenceImageSize = new Size(16, 16);    

        /// <summary>
        /// True while the entry views are in Controls; it also selects minus rather than plus and
        /// the expanded separator colour.
        /// </summary>
        private bool _displayEntryViews;
        /// <summary>
        /// Vertical position in pixels at which the first entry view is placed.
        /// </summary>
        private int _entryViewOffsetPx = 20;
        /// <summary>
        /// Cached hover state, so mouse moves repaint only when it flips.
        /// </summary>
        private bool _mouseOverExpandCollapse;

        public ExpandableContactView()
            {
            InitializeComponent();
            }

        /// <summary>
        /// Returns the tallest height, or -1 for an empty array; callers here always pass three
        /// sizes.
        /// </summary>
        private int _getMaxHeight(Size[] sizes)
            {
            int result = -1;
            foreach (Size s in sizes)
                {
                if (result == -1 || result < s.Height)
                    result = s.Height;
                }
            return result;
            }

        /// <summary>
        /// Returns the x of the leftmost occupied presence slot, so the caption stops before it.
        /// Slots run right to left as InTouch, Skype, MSN with 3px gaps, so a set MSN image
        /// reserves all three widths plus two gaps even if the others are null. Example: Width 210,
        /// no right padding, only Skype set with 16px slots gives 210 - (3 + 16 + 16) = 175.
        /// </summary>
        private int _getPresenceLeft()
            {
            int result = this.Width - this.Padding.Right;
            if (_msnPresenceImage != null)
                {
                result -= 6 +
                    _skypePresenceImageSize.Width +
                    _inTouchPresenceImageSize.Width +
                    _msnPresenceImageSize.Width;
                }
            else if (_skypePresenceImage != null)
                {
                result -= 3 +
                    _inTouchPresenceImageSize.Width +
                    _skypePresenceImageSize.Width;
                }
            else if (_inTouchPresenceImage != null)
                {
                result -= _inTouchPresenceImageSize.Width;
                }
            return result;
            }


        /// <summary>
        /// Lays out the three slots from the right edge leftwards, each step moving left by the
        /// previous slot's width plus 3px, and vertically centres each slot within the tallest one.
        /// Rectangles are computed for all slots, but only non-null images are drawn, and they are
        /// drawn unscaled.
        /// </summary>
        private void _drawPresence(Graphics g)
            {
            Rectangle[] presenceRects = new Rectangle[3];
            Size[] presenceSizes = new Size[]
            {
            _inTouchPresenceImageSize,
            _skypePresenceImageSize,
            _msnPresenceImageSize
            };
            Image[] presenceImages = new Image[]
            {
            _inTouchPresenceImage,
            _skypePresenceImage,
            _msnPresenceImage
            };

            int top, left;
            left = this.Width - this.Padding.Right - presenceSizes[0].Width;
            int maxHeight = _getMaxHeight(presenceSizes);
            for (int i = 0; i < 3 ; i++)
                {
                top = this.Padding.Top + (maxHeight - presenceSizes[i].Height) / 2; 
                if (i > 0)
                    left -= 3 + presenceSizes[i-1].Width;
                presenceRects[i] = new Rectangle(new Point(left, top), presenceSizes[i]);
                if (presenceImages[i] != null)
                    g.DrawImageUnscaled(presenceImages[i], presenceRects[i]);
                }            
            }

        /// <summary>
        /// Mutes a colour for the disabled button by blending its HSL lightness, taken as grey, one
        /// part to four with the background. Example: LineColor (48,72,96) has lightness 72/255,
        /// giving 72; on white each channel becomes (72 + 1020) / 5 = 218.
        /// </summary>
        private Color _grayOut(Color ASourceColor, Color ABackground)
            {
            int brightness = (int)(ASourceColor.GetBrightness() * 255);
            return Color.FromArgb((brightness + ABackground.R * 4) / 5, 
                (brightness + ABackground.G * 4) / 5, 
                (brightness + ABackground.B * 4) / 5);
            }

        /// <summary>
        /// Paints the button into the rectangle from OnGetExpandCollapseRectangle: a rounded
        /// outline with 3px corner radius, a diagonal gradient fill, a horizontal bar and, while
        /// collapsed, a vertical bar that turns it into a plus. The graphics state is saved and
        /// restored, so clipping and smoothing changes do not leak into later drawing in OnPaint.
        /// </summary>
        private void _drawExpandCollapseButton(Graphics AGraphics)
            {
            bool RotateColors = false;
            Color TopLeft = Color.FromArgb(255, 255, 255);
            Color TopLeftOver = Color.FromArgb(160, 184, 208);
            Color TopLeftOver2 = Color.FromArgb(255, 174, 66);
            Color BorderColor = Color.FromArgb(86, 112, 137);
            Color LineColor = Color.FromArgb(48, 72, 96);

            // Without registered entry views every colour is muted against BackColor, so the
            // button looks disabled.
            if (!this.ExpandCollapseEnabled)
                {
                TopLeft = this._grayOut(TopLeft, this.BackColor);
                TopLeftOver = this._grayOut(TopLeftOver, this.BackColor);
                TopLeftOver2 = this._grayOut(TopLeftOver2, this.BackColor);
                BorderColor = this._grayOut(BorderColor, this.BackColor);
                LineColor = this._grayOut(LineColor, this.BackColor);
                }

            Rectangle ExpandCollapseRect = this.OnGetExpandCollapseRectangle();
            RectangleF ExpandCollapseRectF = ExpandCollapseRect;
            PointF TopLeftPoint = ExpandCollapseRect.Location;
            // Inclusive bottom-right pixel; for the default rectangle (2,3,13,13) this is (14,15).
            PointF BottomRightPoint = new PointF(ExpandCollapseRect.Left + ExpandCollapseRect.Width - 1, ExpandCollapseRect.Top + ExpandCollapseRect.Height - 1);
            // These points sit one pixel outside the button, so the clip path built from them does
            // not cut off the outline drawn on the edge.
            PointF TopLeftPointInner = new PointF(TopLeftPoint.X - 1, TopLeftPoint.Y - 1);
            PointF BottomRightPointInner = new PointF(BottomRightPoint.X + 1, BottomRightPoint.Y + 1);

            System.Drawing.Drawing2D.GraphicsState State = AGraphics.Save();
            try
                {
                AGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                AGraphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                AGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                Rectangle rc = this.DisplayRectangle;

                System.Drawing.Drawing2D.GraphicsPath Path = new System.Drawing.Drawing2D.GraphicsPath();
                System.Drawing.Drawing2D.GraphicsPath Path2 = new System.Drawing.Drawing2D.GraphicsPath();
                System.Drawing.Drawing2D.GraphicsPath Path3 = new System.Drawing.Drawing2D.GraphicsPath();
                System.Drawing.Drawing2D.GraphicsPath Path4 = new System.Drawing.Drawing2D.GraphicsPath();
                System.Drawing.Drawing2D.GraphicsPath Path5 = new System.Drawing.Drawing2D.GraphicsPath();
                System.Drawing.Drawing2D.GraphicsPath Path6 = new System.Drawing.Drawing2D.GraphicsPath();

                // The outline is built in two open halves: the left edge plus the top corners,
                // then the right edge plus the bottom corners. Each half is stroked separately
                // below, and the combined closed Path is used for the fill.
                Path2.AddLine(TopLeftPoint.X, TopLeftPoint.Y + 3, TopLeftPoint.X, BottomRightPoint.Y - 3);
                Path2.AddArc(TopLeftPoint.X, TopLeftPoint.Y, 6, 6, 180, 90);
                Path2.AddArc(BottomRightPoint.X - 6, TopLeftPoint.Y, 6, 6, 270, 90);
                Path3.AddLine(BottomRightPoint.X, ExpandCollapseRect.Top + 3, BottomRightPoint.X, BottomRightPoint.Y - 3);
                Path3.AddArc(BottomRightPoint.X - 6, BottomRightPoint.Y - 6, 6, 6, 0, 90);
                Path3.AddArc(TopLeftPoint.X, BottomRightPoint.Y - 6, 6, 6, 90, 90);
                Path.AddPath(Path2, true);
                Path.AddPath(Path3, true);
                Path.CloseAllFigures();

                Path5.AddLine(TopLeftPointInner.X, TopLeftPointInner.Y + 3, TopLeftPointInner.X, BottomRightPointInner.Y - 3);
                Path5.AddArc(TopLeftPointInner.X, TopLeftPointInner.Y, 6, 6, 180, 90);
                Path5.AddArc(BottomRightPointInner.X - 6, TopLeftPointInner.Y, 6, 6, 270, 90);
                Path6.AddLine(BottomRightPointInner.X, TopLeftPointInner.Y + 3, BottomRightPointInner.X, BottomRightPointInner.Y - 3);
                Path6.AddArc(BottomRightPointInner.X - 6, BottomRightPointInner.Y - 6, 6, 6, 0, 90);
                Path6.AddArc(TopLeftPointInner.X, BottomRightPointInner.Y - 6, 6, 6, 90, 90);
                Path4.AddPath(Path5, true);
                Path4.AddPath(Path6, true);
                Path4.CloseAllFigures();

                // Clip to the slightly larger path so the fill and anti-aliased edges stay inside
                // the rounded shape.
                AGraphics.SetClip(Path4);

                Color FirstColor, SecondColor;
                // The far end of the gradient turns orange while the pointer hovers over the
                // button.
                SecondColor = _mouseOverExpandCollapse ? TopLeftOver2 : TopLeftOver;
                if (RotateColors)
                    {
                    FirstColor = SecondColor;
                    SecondColor = TopLeft;
                    }
                else
                    FirstColor = TopLeft;
                System.Drawing.Brush BackBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                    new System.Drawing.Rectangle((int)TopLeftPoint.X + 1, (int)TopLeftPoint.Y + 1, (int)BottomRightPoint.X, (int)BottomRightPoint.Y),
                    FirstColor, SecondColor, System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal);
                AGraphics.FillRegion(BackBrush, new Region(Path));

                AGraphics.DrawPath(new Pen(BorderColor, 1), Path2);
                AGraphics.DrawPath(new Pen(BorderColor, 1), Path3);
                Brush LineBrush = new SolidBrush(LineColor);
                // Horizontal bar centred in the button and inset 3px from each side. With the
                // default rectangle it runs from x 5.5 to 10.5 at y 9.
                AGraphics.DrawLine(new Pen(LineColor, 1), TopLeftPoint.X + (ExpandCollapseRectF.Width - 6) / 2, TopLeftPoint.Y + (ExpandCollapseRectF.Height - 1) / 2, BottomRightPoint.X - (ExpandCollapseRectF.Width - 6) / 2, TopLeftPoint.Y + (ExpandCollapseRectF.Height - 1) / 2);
                // The vertical bar is drawn only when collapsed, so the glyph reads plus when
                // collapsed and minus when expanded.
                if (!this._displayEntryViews)
                    AGraphics.DrawLine(new Pen(LineColor, 1), TopLeftPoint.X + (ExpandCollapseRectF.Width - 1) / 2, TopLeftPoint.Y + (ExpandCollapseRectF.Height - 6) / 2, TopLeftPoint.X + (ExpandCollapseRectF.Width - 1) / 2, BottomRightPoint.Y - (ExpandCollapseRectF.Height - 6) / 2);
                LineBrush.Dispose();
                BackBrush.Dispose();
                }
            finally { AGraphics.Restore(State); }
            }
        #region Event Handlers
        /// <summary>
        /// Hover counts only inside the button and only while it is enabled. Only the button's
        /// rectangle is invalidated, and only when the state changes, to avoid repainting on every
        /// move.
        /// </summary>
        private void ExpandableContactView_MouseMove(object sender, MouseEventArgs e)
            {
            Rectangle ecr = this.OnGetExpandCollapseRectangle();
            bool newMouseIn = ecr.Contains(e.X, e.Y) && ExpandCollapseEnabled;
            if (newMouseIn != _mouseOverExpandCollapse)
                {
                _mouseOverExpandCollapse = newMouseIn;
                this.Invalidate(ecr);
                }
            }

        /// <summary>
        /// Clears the hover highlight when the pointer leaves the control, because MouseMove no
        /// longer fires once it is outside.
        /// </summary>
        private void ExpandableContactView_MouseLeave(object sender, EventArgs e)
            {
            if (_mouseOverExpandCollapse)
                {
                _mouseOverExpandCollapse = false;
                this.Invalidate(this.OnGetExpandCollapseRectangle());
                }
            }

        /// <summary>
        /// The control does not toggle DisplayEntryViews itself. It only raises
        /// ExpandCollapseButtonClick, so a subscriber must set that property.
        /// </summary>
        private void ExpandableContactView_MouseDown(object sender, MouseEventArgs e)
            {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
                {
                if (OnGetExpandCollapseRectangle().Contains(e.X, e.Y) 
                    && ExpandCollapseEnabled && this.ExpandCollapseButtonClick != null)
                    this.ExpandCollapseButtonClick(this, EventArgs.Empty); 
                }
            }

        /// <summary>
        /// Raised on a left click inside an enabled button.
        /// </summary>
        public event EventHandler ExpandCollapseButtonClick;

        #endregion
        #region Overridables
        /// <summary>
        /// Depends on registered views, not on displayed ones, so the button stays active while
        /// collapsed.
        /// </summary>
        protected bool ExpandCollapseEnabled
            {
            get{ return this._entryViews.Count > 0; }
            }

        /// <summary>
        /// Whenever an EntryView child is added, all EntryView children are restacked in Controls
        /// order from EntryViewOffsetPx, each 20px high and as wide as this control. Example: with
        /// the default offset of 20, two entries land at 20 and 40. The control's own height is not
        /// changed here.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
            {
            base.OnControlAdded(e);
            if (e.Control is EntryView)
                {
                this.SuspendLayout();
                int height = this.EntryViewOffsetPx;
                foreach (System.Windows.Forms.Control ctrl in this.Controls)
                    {
                    EntryView entry = ctrl as EntryView;
                    if (entry != null)
                        {
                        entry.Top = height;
                        entry.Width = this.Width;
                        entry.Height = 20;
                        height += entry.Height;
                        }
                    }
                this.ResumeLayout(true);
                }
            }

        /// <summary>
        /// Order matters: base painting first, then the icons and the button, and the separator
        /// last along the bottom pixel row.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
            {
            base.OnPaint(e);
            _drawPresence(e.Graphics);
            _drawExpandCollapseButton(e.Graphics);
            Pen p = new Pen(this._displayEntryViews ? _borderColorExpanded : _borderColor);
            e.Graphics.DrawLine(p, new Point(0, this.Height - 1), new Point(this.Width - 1, this.Height - 1));
            p.Dispose();
            }

        /// <summary>
        /// The caption starts 2px right of the button and ends at the leftmost presence slot.
        /// Example: default button, Width 210 and only InTouch set (16px) gives left 17 and width
        /// 194 - 17 = 177. The height is the measured text height rounded up.
        /// </summary>
        protected override Rectangle OnGetTextRectangle(Graphics g)
            {
            SizeF SizeNeeded = g.MeasureString(this.Text, this.Font);
            Rectangle recExpandCollapse = OnGetExpandCollapseRectangle();
            int textLeft = recExpandCollapse.Left + recExpandCollapse.Width + 2;
            return new Rectangle(textLeft,
                recExpandCollapse.Top,
                _getPresenceLeft() - textLeft,
                (int)Math.Ceiling(SizeNeeded.Height));
            }

        /// <summary>
        /// Fixed 13x13 button at (2,3); overriding it moves hit-testing, hover tracking, drawing
        /// and caption placement together.
        /// </summary>
        protected virtual Rectangle OnGetExpandCollapseRectangle()
            {
            return new Rectangle(2, 3, 13, 13);
            }

        /// <summary>
        /// The presence icons and the caption width depend on Width, so a resize needs a full
        /// repaint.
        /// </summary>
        protected override void OnResize(EventArgs e)
            {
            base.OnResize(e);
            this.Invalidate();
            }
        #endregion
        #region Public Properties and Methods
        /// <summary>
        /// Changing the offset only repaints; existing entry views move to the new offset the next
        /// time an EntryView is added.
        /// </summary>
        public virtual int EntryViewOffsetPx
            {
            get{ return _entryViewOffsetPx; }
            set{
                if (value != this._entryViewOffsetPx)
                    {
                    this._entryViewOffsetPx = value;
                    this.Invalidate();
                    }
                }
            }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("The colour of the seperator line at the bottom of the control when collapsed")]
        [Browsable(true)]
        [Category("Appearance")]
        public Color BorderColor
            {
            get{ return _borderColor; }
            set
                {
                if (this._borderColor != value)
                    {
                    this._borderColor = value;
                    Invalidate();
                    }
                }
            }
        [Browsable(true)]
        [Category("Appearance")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("The colour of the seperator line at the bottom of the control when expanded")]
        public Color BorderColorExpanded
            {
            get { return this._borderColorExpanded; }
            set 
                {
                if (this._borderColorExpanded != value)
                    {
                    _borderColorExpanded = value;
                    Invalidate();
                    }
                }
            }
        /// <summary>
        /// Toggling adds or removes every registered view in Controls. Adding them triggers
        /// OnControlAdded, which stacks them, and the value also switches the glyph and the
        /// separator colour on the next paint.
        /// </summary>
        public bool DisplayEntryViews
            {
            get { return _displayEntryViews; }
            set
                {
                if (value != _displayEntryViews)
                    {
                    _displayEntryViews = value;
                    if(!_displayEntryViews)
                        {
                        foreach (EntryView ev in this._entryViews)
                            this.Controls.Remove(ev);
                        }
                    else
                        {
                        foreach (EntryView ev in this._entryViews)
                            this.Controls.Add(ev);
                        }
                    }
                }
            }

        /// <summary>
        /// A view already registered throws InTouchUiException; otherwise it is registered and
        /// shown at once only if the control is currently expanded.
        /// </summary>
        public void AddEntryView(System.Windows.Forms.UserControl ev)
            {
            if (this._entryViews.Contains(ev))
                throw new InTouchUiException("EntryView is already in the view!");
            
            this._entryViews.Add(ev);
            if (DisplayEntryViews)
                this.Controls.Add(ev);
            }

        public int EntryViewCount
            {
            get {return this._entryViews.Count;}
            }
        [Bindable(true)]
        public Image SkypePresenceImage
            {
            get{ return _skypePresenceImage; }
            set
                {
                if (this._skypePresenceImage != value)
                    {
                    this._skypePresenceImage = value;
                    this.Invalidate();
                    }
                }
            }
        [Bindable(true)]
        public Image MsnPresenceImage
            {
            get { return this._msnPresenceImage; }
            set
                {
                if (this._msnPresenceImage != value)
                    {
                    this._msnPresenceImage = value;
                    this.Invalidate();
                    }
                }
            }
        [Bindable(true)]
        public Image InTouchPresenceImage
            {
            get { return this._inTouchPresenceImage; }
            set
                {
                if (this._inTouchPresenceImage != value)
                    {
                    this._inTouchPresenceImage = value;
                    Invalidate();
                    }
                }
            }
        public Size SkypePresenceImageSize
            {
            get { return _skypePresenceImageSize; }
            set
                {
                if (this._skypePresenceImageSize != value)
                    {
                    _skypePresenceImageSize = value;
                    this.Invalidate();
                    }
                }
            }
        public Size MsnPresenceImageSize
            {
            get { return _msnPresenceImageSize; }
            set
                {
                if (_msnPresenceImageSize != value)
                    {
                    _msnPresenceImageSize = value;
                    this.Invalidate();
                    }
                }
            }

        public Size InTouchPresenceImageSize
            {
            get { return _inTouchPresenceImageSize; }
            set
                {
                if (_inTouchPresenceImageSize != value)
                    {
                    _inTouchPresenceImageSize = value;
                    this.Invalidate();
                    }
                }
            }



        /// <summary>
        /// Empties the registry, and with it disables the button, but leaves DisplayEntryViews
        /// unchanged, so later added views appear immediately if it is still true.
        /// </summary>
        public void ClearEntryViews()
            {
            // first remove all the EntryViews from the Controls collection
            if (DisplayEntryViews)
                {
                foreach (EntryView ev in this._entryViews)
                    this.Controls.Remove(ev);
                }
            this._entryViews.Clear();
            }

#endregion
        }
    }
