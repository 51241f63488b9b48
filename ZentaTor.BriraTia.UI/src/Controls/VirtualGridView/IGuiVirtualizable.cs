using System;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.VirtualGridView
{
    /// <summary>
    /// An item of a VirtualGridViewSource: it has a height, and a view only while it is inside the
    /// grid's virtual window (between OnMadeVisible and OnMadeInvisible).
    /// </summary>
    public interface IGuiVirtualizable
    {
        event EventHandler<GuiVirtualizableStateChangedEventArgs> ViewUpdated;

        int ViewHeight { get; }

        Control View { get; }

        void OnMadeVisible();

        void OnMadeInvisible();

        event EventHandler AfterViewMadeVisible;
        event EventHandler BeforeViewMadeInvisible;
    }
}
