using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.UI.Controls.VirtualGridView.LazyGuiVirtualizable
{
    /// <summary>
    /// A grid item that presents one contact.
    /// </summary>
    public interface IGuiVirtualizableContactPresenter : IGuiVirtualizable
    {
        IContact Contact { get; }
    }
}
