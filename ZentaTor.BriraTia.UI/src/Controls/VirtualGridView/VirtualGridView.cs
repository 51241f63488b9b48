/*
 * A vertically scrolling list control that shows the views of a VirtualGridViewSource on a
 * double-buffered canvas, next to a VScrollBar. The constructor wires the scroll bar, canvas and
 * timer together, then hands off to the refresh logic in the Binds partial. The scroll bar's value
 * is a pixel offset into the source's total height. Replacing Source notifies the old items, moves
 * event subscriptions to the new source and restarts at the top.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ZentaTor.BriraTia.UI.Controls.Decorators;

namespace ZentaTor.BriraTia.UI.Controls.VirtualGridView
{
    public partial class VirtualGridView : UserControl, IDecoratedControl
    {
        private Timer _updateTimer;
        private System.ComponentModel.IContainer components;
        private VScrollBar _scrollBar;
        private DoubleBufferedControl _canvas = new DoubleBufferedControl();
        /// <summary>
        /// Created at construction and never null afterwards, because the Source setter rejects
        /// null.
        /// </summary>
        private VirtualGridViewSource _source = new VirtualGridViewSource();

        /* public VirtualGridView() contains component initialisation code. */
        /* What all this mess is about:                                     */
        /* 1) UI binds (in VirtualGridView.Binds.cs)                        */
        /* 2) _updateTimer pulses implicit GUI update                       */
        public VirtualGridView()
        {
            InitializeComponent();
            _scrollBar.Value = 0;
            _scrollBar.Minimum = 0;
            _scrollBar.Maximum = 0;
            _scrollBar.LargeChange = this.ClientRectangle.Height;
            _scrollBar.SmallChange = 0;
            _scrollBar.Scroll += _handleScroll;
            _canvas.ControlAdded += _onControlAdded;
            _canvas.Resize += _canvasResized;
            _canvas.Location = new Point(0, 0);
            // The canvas width is taken from the scroll bar's designer position, 226 pixels, until
            // OnResize recalculates it.
            _canvas.Size = new Size(_scrollBar.Left, this.Height);
            this.Controls.Add(_canvas);
            this.DoubleBuffered = true;
            _updateTimer = new Timer();
            // The 100 ms interval is the debounce delay for deferred refreshes.
            _updateTimer.Interval = 100;
            _updateTimer.Tick += _handleUpdateTimerTick;
            _handleSourceChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._scrollBar = new System.Windows.Forms.VScrollBar();
            this.SuspendLayout();
            // 
            // _scrollBar
            // 
            this._scrollBar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._scrollBar.Location = new System.Drawing.Point(226, 0);
            this._scrollBar.Name = "_scrollBar";
            this._scrollBar.Size = new System.Drawing.Size(17, 280);
            this._scrollBar.TabIndex = 0;
            // 
            // VirtualGridView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._scrollBar);
            this.Name = "VirtualGridView";
            this.Size = new System.Drawing.Size(243, 280);
            this.ResumeLayout(false);
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(
    System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public int VerticalScrollBarPosition
        {
            get { return _scrollBar.Value; }
            set
            {
                // The setter takes an item index, not pixels: it sums the heights of the items
                // before that index. Example: with heights 20, 30 and 40, setting 2 gives 50.
                // Reading the property back returns 50, not 2. The sum stops early at a null item,
                // and the result is capped at Maximum.
                int cursor = 0;
                int max = value < _source.Count ? value : _source.Count;
                for (int i = 0; i < max; i++)
                {
                    IGuiVirtualizable v = _source[i];
                    if (v == null)
                        break;
                    else
                    {
                        cursor += v.ViewHeight;
                    }
                }
                if (cursor > _scrollBar.Maximum)
                    cursor = _scrollBar.Maximum;
                _scrollBar.Value = cursor;
                // Going through the scroll handler applies the same rule: refresh at once or wait
                // for the timer.
                _handleScroll(_scrollBar, new ScrollEventArgs(
                     ScrollEventType.ThumbPosition, cursor));
            }
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public VirtualGridViewSource Source
        {
            get { return _source; }
            set
            {
                // Assigning the current instance does nothing. Any other null assignment throws.
                if (_source != value)
                {
                    if (value == null)
                    {
                        throw new NullReferenceException();
                    }
                    _unsubscribeFromSource();
                    // Every item of the old source is told it is now invisible before the field
                    // switches, even items that were never shown.
                    if (Source != null)
                        foreach (IGuiVirtualizable i in Source)
                        {
                            i.OnMadeInvisible();
                        }
                    _source = value;
                    _subscribeToSource();
                    // Resets the scroll position and schedules the first refresh of the new
                    // source's views.
                    _handleSourceChanged();
                }
            }
        }
    }
}
