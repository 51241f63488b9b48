/*
 * Acts as a virtual grid item that borrows two pooled views while visible, one per state, and
 * returns them when hidden. A static pool, filled once with 40 views of each state, is shared by
 * all instances, so 40 instances can hold views at one time. ChangeState flips between states 0
 * and 1 and raises ViewUpdated with the height difference and the old and new views. A ChangeState
 * event from either borrowed view triggers the same flip.
 */
using System.Collections.Generic;

using ZentaTor.BriraTia.UI.Controls.VirtualGridView;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Test
{
    public class VirtualizableObjectMock : IGuiVirtualizable
    {
        /// <summary>
        /// Free views keyed by state; views are taken from the front and returned to the end.
        /// </summary>
        private static Dictionary<int, List<MockView1>> _viewHeap;
        /// <summary>
        /// Height per state, copied from MockView1.ViewHeight, used for the height difference.
        /// </summary>
        private static Dictionary<int, int> _heights;

        /// <summary>
        /// Borrowed views indexed by state; both are null while the item is invisible, which is
        /// what OnMadeVisible and OnMadeInvisible test.
        /// </summary>
        private MockView1[] _view = new MockView1[2];          
        private int _itemIndex;
        /// <summary>
        /// Current state, 0 or 1, which selects both the view and the height.
        /// </summary>
        private int _state;

        static VirtualizableObjectMock()
        {
            _viewHeap = new Dictionary<int, List<MockView1>>();
            _heights = new Dictionary<int, int>();

            List<MockView1> l1 = new List<MockView1>();

            List<MockView1> l2 = new List<MockView1>();

            for (int i = 0; i < 40; ++i)
            {
                l1.Add(new MockView1(0));
                l2.Add(new MockView1(1));
            }

            _viewHeap.Add(0, l1);
            _viewHeap.Add(1, l2);
            _heights.Add(0, MockView1.ViewHeight[0]);
            _heights.Add(1, MockView1.ViewHeight[1]);
        }

        private void _changeState()
        {
            if (_state == 0)
            {
                _state = 1;

                return;
            }

            _state = 0;
        }

        private void _handleChangeStateClick(object sender, System.EventArgs e)
        {
            ChangeState();
        }

        public void ChangeState()
        {
            // Captured before the flip so the event can report both. Example: if state 0 were 20
            // high and state 1 were 60, flipping 0 to 1 reports +40.
            int old_state = _state;

            // Null while the item is invisible, so the event then reports null views.
            Control old_view = View;

            _changeState();

            if (ViewUpdated != null)
            {
                ViewUpdated(this, new GuiVirtualizableStateChangedEventArgs(_heights[_state] - _heights[old_state], old_view, View));
            }
        }

        #region IGuiVirtualizable Members

        public event System.EventHandler<GuiVirtualizableStateChangedEventArgs> ViewUpdated;

        public int ViewHeight
        {
            get { return MockView1.ViewHeight[_state]; }
        }

        public Control View
        {
            get { return _view[_state]; }
        }

        public void OnMadeVisible()
        {
            // Acts only when no views are held, so a repeated call keeps the same views and raises
            // no event.
            if (_view[0] == null)
            {
                _view[0] = _viewHeap[0][0];
                _view[1] = _viewHeap[1][0];
                _viewHeap[0].Remove(_view[0]);
                _viewHeap[1].Remove(_view[1]);
                // Both views show the item index as their text.
                _view[0].Text = _itemIndex.ToString();
                _view[1].Text = _itemIndex.ToString();
                _view[0].ChangeState += new System.EventHandler(_handleChangeStateClick);
                _view[1].ChangeState += new System.EventHandler(_handleChangeStateClick);

                if (AfterViewMadeVisible != null)
                {
                    AfterViewMadeVisible(this, System.EventArgs.Empty);
                }
            }
        }

        public int Index
        {
            get { return _itemIndex; }
        }

        public void OnMadeInvisible()
        {
            if (_view[0] != null)
            {
                // Raised while the views are still attached, so handlers can still read View.
                if (BeforeViewMadeInvisible != null)
                {
                    BeforeViewMadeInvisible(this, System.EventArgs.Empty);
                }

                _viewHeap[0].Add(_view[0]);
                _viewHeap[1].Add(_view[1]);

                // A new delegate for the same method and target removes the earlier subscription,
                // because delegates compare equal by target and method.
                _view[0].ChangeState -= new System.EventHandler(_handleChangeStateClick);
                _view[1].ChangeState -= new System.EventHandler(_handleChangeStateClick);

                _view[0] = null;
                _view[1] = null;
            }
        }

        public event System.EventHandler AfterViewMadeVisible;
        public event System.EventHandler BeforeViewMadeInvisible;

        #endregion

        /// <summary>
        /// Stores only the index; views are assigned in OnMadeVisible.
        /// </summary>
        public VirtualizableObjectMock(int item_index)
        {
            _itemIndex = item_index;
        }
    }
}
