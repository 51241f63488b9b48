/*
 * Keeps only the source items near the scroll position as live child controls of the canvas.
 * Scroll, wheel, resize and source events either refresh at once through _handleUpdateTimerTick or
 * restart the 100 ms timer, so a burst of events ends in one refresh. Each refresh walks source
 * nodes from just above the view and places their views relative to the scroll value. It then
 * drops canvas controls that are no longer in range. Source events also move the scroll value, so
 * rows inserted or removed above the viewport do not shift what the user sees.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ZentaTor.BriraTia.UI.Controls.VirtualGridView
{
    partial class VirtualGridView
    {
        /// <summary>
        /// The window reaches one canvas height above the scroll value and two below it. Example:
        /// with a scroll value of 500 and a canvas height of 200, the window spans 300 to 900. A
        /// view at 250 with height 100 crosses the top edge and counts as inside. A view at 900
        /// does not.
        /// </summary>
        private bool _isWithinVirtualWindow(int view_location, int view_height)
        {
            int window_top = _scrollBar.Value - _canvas.Height;
            int window_height = _canvas.Height * 3;
            bool view_is_completely_within_window = (
                view_location >= window_top && view_location < (window_top + window_height));
            bool view_intersects_window_from_top = (
                view_location < window_top && (view_location + view_height) > window_top);
            return (view_is_completely_within_window ||
                view_intersects_window_from_top);
        }

        private void _handleUpdateTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes the timer act as a one-shot, whether this runs from a tick or
            // is called directly.
            _updateTimer.Stop();
            _canvas.SuspendLayout();
            _scrollBar.Maximum = _source.TotalHeight;
            int virtual_window_top = _scrollBar.Value;
            List<Control> to_be_visible = new List<Control>();
            List<Control> to_be_removed = new List<Control>();
            VirtualGridViewSourceNode node_to_make_visible;
            // The loop starts at the node for the window top and follows Next until the first node
            // outside the window. This relies on the nodes being ordered by Location.
            for (node_to_make_visible = _source.GetNodeByLocation(
                    virtual_window_top - _canvas.Height);
                node_to_make_visible != null &&
                _isWithinVirtualWindow(node_to_make_visible.Location,
                    node_to_make_visible.Virtualizable.ViewHeight);
                node_to_make_visible = node_to_make_visible.Next
                )
            {
                node_to_make_visible.Virtualizable.OnMadeVisible();
                // Top is the node's absolute position minus the scroll value, so rows above the
                // visible area get negative coordinates.
                node_to_make_visible.Virtualizable.View.Top =
                    node_to_make_visible.Location - _scrollBar.Value;
                node_to_make_visible.Virtualizable.View.Height =
                    node_to_make_visible.Virtualizable.ViewHeight;
                to_be_visible.Add(node_to_make_visible.Virtualizable.View);
            }
            // Removals are collected first and applied in a second loop, because the canvas
            // Controls collection cannot change while it is being enumerated.
            foreach (Control c in _canvas.Controls)
            {
                if (!to_be_visible.Contains(c))
                {
                    to_be_removed.Add(c);
                    IGuiVirtualizable v = _source.GetVirtualizableByControl(c);
                    // Can be null for a canvas control that the source does not know about. Such a
                    // control is removed without any notification.
                    if (v != null)
                    {
                        v.OnMadeInvisible();
                    }
                }
            }
            foreach (Control c in to_be_removed)
            {
                _removeControl(c);
            }
            foreach (Control c in to_be_visible)
            {
                if (!_canvas.Controls.Contains(c))
                    _addControl(c);
            }
            _canvas.ResumeLayout(true);
        }

        private void _handleMouseWheel(object sender, MouseEventArgs e)
        {
            // Subtracting Delta moves the view down when the wheel rolls toward the user. The
            // value is then clamped to the last full page, then to 0, then to Maximum. Example:
            // with Maximum 1000, a client height of 200, a value of 750 and a Delta of -120, the
            // result 870 is clamped to 800.
            int new_value = _scrollBar.Value - e.Delta;
            if (new_value > (_scrollBar.Maximum - _canvas.ClientRectangle.Height))
                new_value = (_scrollBar.Maximum - _canvas.ClientRectangle.Height);
            if (new_value < 0) new_value = 0;
            if (new_value > _scrollBar.Maximum) new_value = _scrollBar.Maximum;
            _scrollBar.Value = new_value;
            _handleUpdateTimerTick(_updateTimer, EventArgs.Empty);
        }

        private void _handleScroll(object sender, ScrollEventArgs e)
        {
            int diff = e.NewValue - e.OldValue;
            // Moves of at most one SmallChange refresh at once. Larger jumps only restart the
            // timer, so a fast drag triggers one refresh after it settles. While SmallChange is
            // still 0, only zero-distance moves refresh at once.
            if (Math.Abs(diff) <= _scrollBar.SmallChange)
            {
                _handleUpdateTimerTick(_updateTimer, EventArgs.Empty);
                return;
            }
            _updateTimer.Stop();
            _updateTimer.Start();
        }

        private void _onControlAdded(object sender, ControlEventArgs e)
        {
            _canvas.SuspendLayout();
            e.Control.Size = new Size(_canvas.ClientRectangle.Width, e.Control.Height);
            e.Control.Location = new Point(0, e.Control.Top);
            // SmallChange follows the shortest view added so far, with 0 meaning not set yet.
            if (_scrollBar.SmallChange == 0 || _scrollBar.SmallChange > e.Control.Height)
            {
                _scrollBar.SmallChange = e.Control.Height;
            }
            _canvas.ResumeLayout(true);
        }

        private void _canvasResized(object sender, EventArgs e)
        {
            // The canvas is resized in the constructor before the timer exists, so this check
            // keeps the first Resize from throwing.
            if (_updateTimer != null)
            {
                _updateTimer.Stop();
                _updateTimer.Start();
            }
        }

        private void _addControl(Control control)
        {
            if (!_canvas.Controls.Contains(control))
            {
                // Hooking each child's MouseWheel lets the wheel scroll the grid even while the
                // pointer is over a row view. Every removal path unhooks it again.
                control.MouseWheel += _handleMouseWheel;
                _canvas.Controls.Add(control);
            }
        }

        private void _removeControl(Control control)
        {
            control.MouseWheel -= _handleMouseWheel;
            _canvas.Controls.Remove(control);
        }

        private void _clearControls()
        {
            foreach (Control c in _canvas.Controls)
            {
                c.MouseWheel -= _handleMouseWheel;
            }
            _canvas.Controls.Clear();
        }

        private void _handleSourceCleared(object sender, EventArgs e)
        {
            _clearControls();
            // A maximum equal to the canvas height leaves nothing to scroll.
            _scrollBar.Maximum = _canvas.ClientRectangle.Height;
        }

        private void _handleSourceChanged()
        {
            this.SuspendLayout();
            _canvas.SuspendLayout();
            _clearControls();
            // A new source always starts at the top. Its views are added later, on the timer tick.
            _scrollBar.Value = 0;
            _scrollBar.Maximum = _source.TotalHeight;
            _updateTimer.Stop();
            _updateTimer.Start();
            _canvas.ResumeLayout(true);
            this.ResumeLayout(true);
        }

        private void _handleItemUpdated(object sender, EventArgs e)
        {
            _updateTimer.Stop();
            _handleUpdateTimerTick(_updateTimer, EventArgs.Empty);
        }

        private void _handleItemRemoved(object sender, ListModifiedEventArgs e)
        {
            _updateTimer.Stop();
            _updateTimer.Start();
            // If the removed item began above the current position, the value moves up by its
            // height, so the visible rows stay where they were. Example: a value of 300 after
            // removing a 40-pixel item at 100 becomes 260. The step is skipped if it would go
            // below 0.
            if (_scrollBar.Value > e.AffectedNode.Location &&
                (_scrollBar.Value - e.AffectedNode.Virtualizable.ViewHeight) >= 0)
            {
                _scrollBar.Value -= e.AffectedNode.Virtualizable.ViewHeight;
            }
        }

        private void _handleItemAdded(object sender, ListModifiedEventArgs e)
        {
            _updateTimer.Stop();
            _updateTimer.Start();
            // The same adjustment in reverse for insertions, capped at the current Maximum.
            // Maximum itself is only raised on the next refresh.
            if (_scrollBar.Value > e.AffectedNode.Location &&
                (_scrollBar.Value + e.AffectedNode.Virtualizable.ViewHeight) <= _scrollBar.Maximum)
            {
                _scrollBar.Value += e.AffectedNode.Virtualizable.ViewHeight;
            }
        }

        private void _unsubscribeFromSource()
        {
            _source.ItemAdded -= _handleItemAdded;
            _source.ItemRemoved -= _handleItemRemoved;
            _source.ItemUpdated -= _handleItemUpdated;
            _source.Cleared -= _handleSourceCleared;
        }

        private void _subscribeToSource()
        {
            _source.ItemAdded += _handleItemAdded;
            _source.ItemRemoved += _handleItemRemoved;
            _source.ItemUpdated += _handleItemUpdated;
            _source.Cleared += _handleSourceCleared;
        }

        protected override void OnResize(EventArgs e)
        {
            int h = this.ClientRectangle.Height;
            int w = this.ClientRectangle.Width;
            if (h > 0 && w > 0)
            {
                this.SuspendLayout();
                // LargeChange equals one page, so clicking the scroll track pages by the visible
                // height.
                _scrollBar.LargeChange = this.ClientRectangle.Height;
                _scrollBar.Location = new Point(this.ClientRectangle.Right - _scrollBar.Width, 0);
                _scrollBar.Size = new Size(_scrollBar.Width, this.ClientRectangle.Height);
                _canvas.Location = new Point(0, 0);
                // The canvas fills everything left of the scroll bar, which is pinned to the right
                // edge at full height.
                _canvas.Size = new Size(_scrollBar.Left, this.Height);
                this.ResumeLayout(true);
            }
        }

        /* from IDecoratedControl */
        public int VerticalScrollBarWidth { get { return _scrollBar.Width; } }
    }
}
