using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.Contacts
{
    /// <summary>
    /// A contact row with a check box in front of the name.
    /// </summary>
    public class CheckableContactView : ContactViewLabel
    {
        private CheckBox _checkBox = new CheckBox();

        public event EventHandler CheckedChanged;

        public CheckableContactView()
        {
            Size = new Size(210, 20);
            BackColor = Color.White;
            Padding = new Padding(22, 0, 3, 0);
            _checkBox.Location = new Point(4, 3);
            _checkBox.Size = new Size(14, 14);
            _checkBox.CheckedChanged += _handleCheckedChanged;
            Controls.Add(_checkBox);
        }

        private void _handleCheckedChanged(object sender, EventArgs e)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, EventArgs.Empty);
        }

        public bool Checked
        {
            get { return _checkBox.Checked; }
            set { _checkBox.Checked = value; }
        }
    }
}
