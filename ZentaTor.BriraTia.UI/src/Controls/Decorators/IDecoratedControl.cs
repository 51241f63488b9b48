/*
 * Exposes a control's vertical scroll bar width and background color, read-only.
 */
using System.Drawing;

namespace ZentaTor.BriraTia.UI.Controls.Decorators
{
    public interface IDecoratedControl
    {
        int VerticalScrollBarWidth{ get;}
        Color BackColor{ get;}
    }
}
