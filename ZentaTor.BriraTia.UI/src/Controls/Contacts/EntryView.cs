using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.Contacts
{
    /// <summary>
    /// One entry row under an expanded contact. While EnableHilightOnHover is set, the row is
    /// tinted while the mouse is over it.
    /// </summary>
    public class EntryView : ContactViewLabel
    {
        private static readonly Color _hilightColor = Color.FromArgb(230, 238, 255);
        private bool _enableHilightOnHover = true;
        private bool _mouseOver;
        private Color _normalBackColor;

        public EntryView()
        {
            Padding = new Padding(20, 0, 3, 0);
            Size = new Size(210, 20);
        }

        public bool EnableHilightOnHover
        {
            get { return _enableHilightOnHover; }
            set
            {
                if (_enableHilightOnHover != value)
                {
                    _enableHilightOnHover = value;
                    if (!value)
                        _restoreBackColor();
                }
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            if (_enableHilightOnHover && !_mouseOver)
            {
                _mouseOver = true;
                _normalBackColor = BackColor;
                BackColor = _hilightColor;
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _restoreBackColor();
            base.OnMouseLeave(e);
        }

        private void _restoreBackColor()
        {
            if (_mouseOver)
            {
                _mouseOver = false;
                BackColor = _normalBackColor;
            }
        }
    }
}
