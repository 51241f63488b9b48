using System.Collections.Generic;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// One provider's own contact, with its entries.
    /// </summary>
    public interface IUnassociatedContact : IContact
    {
        IEnumerable<IContactEntry> Entries { get; }
    }
}
