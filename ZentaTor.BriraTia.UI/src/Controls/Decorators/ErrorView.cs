using System.Drawing;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.Decorators
{
    /// <summary>
    /// Shows one message, centred and wrapped, in place of the contact list.
    /// </summary>
    public class ErrorView : UserControl
    {
        private Label _label = new Label();

        public ErrorView()
        {
            BackColor = Color.White;
            _label.Dock = DockStyle.Fill;
            _label.TextAlign = ContentAlignment.MiddleCenter;
            _label.Padding = new Padding(8);
            Controls.Add(_label);
        }

        public override string Text
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }
    }
}
