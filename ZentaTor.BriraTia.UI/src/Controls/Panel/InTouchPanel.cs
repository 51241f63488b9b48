/*
 * Builds the fixed-width side panel out of its child controls and lays them out purely by docking.
 * The constructor fills the panel with top-docked, bottom-docked and fill controls, and the order
 * in which they are added decides the final stacking. The panel's only behaviour of its own is
 * painting a border. Callers reach each child through read-only properties that the designer
 * neither shows nor serializes, and they wire up behaviour there.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.BriraTia.UI.Controls.Buttons;
using ZentaTor.BriraTia.UI.Controls.ControlBar;
using ZentaTor.BriraTia.UI.Controls.Decorators;
using ZentaTor.BriraTia.UI.Controls.Search;

namespace ZentaTor.BriraTia.UI.Controls.Panel
{
    /// <summary>
    /// The InTouch side panel, 238 px wide. From top to bottom: the title, the search box, the
    /// missed-calls and add-contacts buttons, the prime-contacts list in its decorator, the active
    /// call area, the dial box with its button and the control bar. A border of BorderWidth px in
    /// BorderColor frames it. Presenters drive every part; the panel only lays them out.
    /// </summary>
    public class InTouchPanel : UserControl
    {
        private Label _titleLabel = new Label();
        private SearchTextBox _searchTextBox = new SearchTextBox();
        private SearchTextBox _dialNumberTextBox = new SearchTextBox();
        private TristateGradientCustomButton _dialButton = new TristateGradientCustomButton();
        private TristateGradientCustomButton _missedCallsButton = new TristateGradientCustomButton();
        private TristateGradientCustomButton _addContactsButton = new TristateGradientCustomButton();
        private VirtualGridView.VirtualGridView _primeContactsGrid = new VirtualGridView.VirtualGridView();
        private PrimeContactsDecorator _primeContactsDecorator = new PrimeContactsDecorator();
        private AutosizingStackView _activeCallArea = new AutosizingStackView();
        private InTouchControlBar _controlBar = new InTouchControlBar();
        /// <summary>
        /// Border state is read only by OnPaint; both setters invalidate so the new value is drawn.
        /// </summary>
        private Color _borderColor = Color.FromArgb(98, 119, 177);
        private int _borderWidth = 2;

        public InTouchPanel()
        {
            // Layout is suspended so the many Dock and Size changes below don't each trigger a
            // layout pass; ResumeLayout(true) at the end runs a single pass.
            SuspendLayout();
            // OnPaint draws the border around the whole client area, so a resize must repaint
            // everything, not just the newly exposed strip.
            SetStyle(ControlStyles.ResizeRedraw, true);
            BackColor = Color.FromArgb(168, 206, 252);
            // The 2 px padding matches the default BorderWidth and keeps docked children off the
            // painted border. With a Size of 238 the children get 234 px of width.
            Padding = new Padding(2);
            MinimumSize = new Size(238, 200);
            Size = new Size(238, 529);

            _titleLabel.Dock = DockStyle.Top;
            _titleLabel.Height = 22;
            _titleLabel.TextAlign = ContentAlignment.MiddleLeft;
            // The bold font is derived from the panel's Font as it is at construction time; a
            // later change to the panel's Font is not copied to the title.
            _titleLabel.Font = new Font(Font, FontStyle.Bold);
            _titleLabel.AutoEllipsis = true;

            _searchTextBox.Dock = DockStyle.Top;
            // The search box and both upper buttons start disabled. Whoever holds them through the
            // properties below has to enable them.
            _searchTextBox.Enabled = false;

            // The add-contacts button docks right at 110 px and the missed-calls button fills the
            // rest, about 124 px of the 234 px inner width. The 3 px top and bottom padding leaves
            // 22 px of height for the buttons.
            System.Windows.Forms.Panel buttons = new System.Windows.Forms.Panel();
            buttons.Dock = DockStyle.Top;
            buttons.Height = 28;
            buttons.Padding = new Padding(0, 3, 0, 3);
            _addContactsButton.Dock = DockStyle.Right;
            _addContactsButton.Width = 110;
            _addContactsButton.Enabled = false;
            _missedCallsButton.Dock = DockStyle.Fill;
            _missedCallsButton.Enabled = false;
            buttons.Controls.Add(_missedCallsButton);
            buttons.Controls.Add(_addContactsButton);

            // Docked Fill, the decorator takes whatever height the top and bottom strips leave, so
            // it is the part that grows or shrinks with the panel's height.
            _primeContactsDecorator.Dock = DockStyle.Fill;
            _primeContactsDecorator.Controls.Add(_primeContactsGrid);

            _activeCallArea.Dock = DockStyle.Bottom;
            _activeCallArea.NewControlsAppearAtTop = true;

            // The dial strip is 26 px tall; its 3 px top and bottom padding leaves 20 px, which is
            // SearchTextBox's minimum height. The dial button takes 60 px on the right and the
            // number box fills the rest.
            System.Windows.Forms.Panel dial = new System.Windows.Forms.Panel();
            dial.Dock = DockStyle.Bottom;
            dial.Height = 26;
            dial.Padding = new Padding(0, 3, 0, 3);
            _dialButton.Dock = DockStyle.Right;
            _dialButton.Width = 60;
            _dialNumberTextBox.Dock = DockStyle.Fill;
            dial.Controls.Add(_dialNumberTextBox);
            dial.Controls.Add(_dialButton);

            _controlBar.Dock = DockStyle.Bottom;

            // Docking runs from the last added control to the first, so the fill comes first.
            Controls.Add(_primeContactsDecorator);
            // Bottom docks stack upward in reverse order of adding: the control bar sits lowest,
            // the dial strip above it, then the active call area.
            Controls.Add(_activeCallArea);
            Controls.Add(dial);
            Controls.Add(_controlBar);
            // Top docks also stack in reverse order of adding, so the title ends up topmost, then
            // the search box, then the button strip.
            Controls.Add(buttons);
            Controls.Add(_searchTextBox);
            Controls.Add(_titleLabel);
            ResumeLayout(true);
        }

        public string Title
        {
            get { return _titleLabel.Text; }
            set { _titleLabel.Text = value; }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            // Changing the border only triggers a repaint. Padding stays at 2 px whatever
            // BorderWidth is set to.
            set { _borderColor = value; Invalidate(); }
        }

        public int BorderWidth
        {
            get { return _borderWidth; }
            set { _borderWidth = value; Invalidate(); }
        }

        /// <summary>
        /// These accessors are hidden from the designer and from serialization, so
        /// designer-generated code never tries to recreate or reassign the child controls; they are
        /// only handed out at run time.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SearchTextBox SearchTextBox
        {
            get { return _searchTextBox; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SearchTextBox DialNumberTextBox
        {
            get { return _dialNumberTextBox; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TristateGradientCustomButton DialButton
        {
            get { return _dialButton; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TristateGradientCustomButton MissedCallsButton
        {
            get { return _missedCallsButton; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TristateGradientCustomButton AddContactsButton
        {
            get { return _addContactsButton; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public VirtualGridView.VirtualGridView PrimeContactsGrid
        {
            get { return _primeContactsGrid; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PrimeContactsDecorator PrimeContactsDecorator
        {
            get { return _primeContactsDecorator; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AutosizingStackView ActiveCallArea
        {
            get { return _activeCallArea; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public InTouchControlBar ControlBar
        {
            get { return _controlBar; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // A width of zero or less skips the border altogether.
            if (_borderWidth > 0)
            {
                using (Pen p = new Pen(_borderColor, _borderWidth))
                {
                    // Inset alignment keeps the whole stroke inside the rectangle. Width - 1 and
                    // Height - 1 are used because DrawRectangle includes its right and bottom
                    // edges, so a 238 px panel is outlined from 0 to 237.
                    p.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                    e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
                }
            }
        }
    }
}
