/*
 * Immutable event data pairing a height difference with an old and a new view control. All three
 * values are fixed in the constructor and exposed through read-only properties.
 */
using System;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.VirtualGridView
{
    public class GuiVirtualizableStateChangedEventArgs : EventArgs
    {
        private int _heightsDifference;
        private Control _oldView;
        private Control _newView;

        public int HeightsDifference
        {
            get { return _heightsDifference; }
        }

        public Control OldView
        {
            get { return _oldView; }
        }

        public Control NewView
        {
            get { return _newView; }
        }

        /// <summary>
        /// Nothing is validated: null views and a difference of any sign are stored exactly as
        /// passed in.
        /// </summary>
        public GuiVirtualizableStateChangedEventArgs(int height_diff, Control old_view, Control new_view)
        {
            _heightsDifference = height_diff;
            _oldView = old_view;
            _newView = new_view;
        }
    }
}
