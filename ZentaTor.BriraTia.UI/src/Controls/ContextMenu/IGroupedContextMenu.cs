/*
 * Declares a context menu that holds a collection of groups, can show a title text or title
 * control, raises a cancelable Showing event and pops up against an owner control, with optional x
 * and y offsets.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.ContextMenu
{
    public enum PopupLocation
    {
        UpperLeftCorner = 0,
        Middle = 1,
        BottomRightCorner = 2
    }

    public interface IGroupedContextMenu
    {
        GroupCollection Groups{ get;}
        PopupLocation PopupLocation { get; set;}
        string Title { get; set;}
        Control TitleControl { get; set;}
        event CancelEventHandler Showing;

        ImageList ImageList { get; set;}
        int GroupMarginWidth { get; set;}

        void ShowMenu(Control AOwnerControl);
        void ShowMenu(Control AOwnerControl, int AXOffset, int AYOffset);
    }

    /// <summary>
    /// Values combine as bits: CenterHorizontal | CenterVertical gives 3, centering both ways,
    /// while Normal sets no bits.
    /// </summary>
    [Flags]
    public enum eGroupImageAlign
    {
        Normal = 0,
        CenterHorizontal = 1,
        CenterVertical = 2,
    }
}
