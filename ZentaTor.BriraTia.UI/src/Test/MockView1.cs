/*
 * A test user control showing a label and a button; clicking the button raises ChangeState, and
 * the constructor sets the height from ViewHeight by state index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Test
{
    public partial class MockView1 : UserControl
    {

        #region Event Handlers

        private void _changeStateButton_Click(object sender, EventArgs e)
        {
            if (ChangeState != null)
            {
                ChangeState(this, EventArgs.Empty);
            }
        }
        #endregion

        public static int[] ViewHeight
        {
            get
            {
                return new int[] { 53, 73 };
            }
        }

        public event EventHandler ChangeState;

        /// <summary>
        /// Reads and writes the label's text instead of the control's own.
        /// </summary>
        public override string Text
        {
            get
            {
                return _textLabel.Text;
            }
            set
            {
                _textLabel.Text = value;
            }
        }

        public MockView1(int state)
        {
            InitializeComponent();
            // Keeps the designer width; state 1 gives height 73, and any index other than 0 or 1
            // throws IndexOutOfRangeException.
            this.Size = new Size(this.Width, MockView1.ViewHeight[state]);
        }
    }
}
