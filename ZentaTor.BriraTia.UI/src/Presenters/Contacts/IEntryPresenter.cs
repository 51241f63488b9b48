using System.Collections.Generic;
using System.Windows.Forms;
using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    /// <summary>
    /// Presents one contact entry in an entry view under an expanded contact.
    /// </summary>
    public interface IEntryPresenter
    {
        IContactEntry Entry { get; }

        UserControl View { get; }

        void CreateView();

        void UpdateView();

        void ReleaseView();

        List<MenuItemInformation> ManagementMenuItems { get; }

        event MouseEventHandler ViewMouseClick;

        event MouseEventHandler ViewMouseDoubleClick;
    }
}
