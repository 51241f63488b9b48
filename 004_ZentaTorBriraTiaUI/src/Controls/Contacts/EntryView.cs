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
                    Invalidate();
                }
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _mouseOver = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _mouseOver = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_enableHilightOnHover && _mouseOver)
            {
                using (Brush b = new SolidBrush(_hilightColor))
                {
                    e.Graphics.FillRectangle(b, ClientRectangle);
                }
            }
            base.OnPaint(e);
        }
    }
}
