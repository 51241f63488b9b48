using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.Decorators
{
    /// <summary>
    /// Frames the prime-contacts area: a title bar showing Text above whatever control is added,
    /// which fills the rest (the VirtualGridView or an ErrorView).
    /// </summary>
    public class PrimeContactsDecorator : UserControl
    {
        private const int _titleHeight = 20;
        private Color _titleColor = Color.FromArgb(221, 232, 237);

        public PrimeContactsDecorator()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            Padding = new Padding(0, _titleHeight, 0, 0);
            BackColor = Color.White;
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            e.Control.Dock = DockStyle.Fill;
            base.OnControlAdded(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle title = new Rectangle(0, 0, Width, _titleHeight);
            using (Brush b = new SolidBrush(_titleColor))
            {
                e.Graphics.FillRectangle(b, title);
            }
            title.Inflate(-4, 0);
            TextRenderer.DrawText(e.Graphics, Text, Font, title, ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}
