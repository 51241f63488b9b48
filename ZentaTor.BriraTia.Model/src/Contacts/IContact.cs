using System;
using System.Collections.Generic;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// A contact of a provider: either one provider's own contact or a merged one holding its
    /// sub-contacts in Contacts.
    /// </summary>
    public interface IContact
    {
        IName Name { get; }
        string UniqueIdentifier { get; }
        IContactProvider ContactProvider { get; }
        ContactProviderType ContactProviderClass { get; }
        IEnumerable<IUnassociatedContact> Contacts { get; }
        int ContactCount { get; }

        /// <summary>
        /// -1 unless the contact is a prime one; primes sort by this index.
        /// </summary>
        int PrimeSortIndex { get; set; }

        IContactManagement ProviderFunctions { get; }
        bool IsEditable { get; }

        bool ContainsSubstring(string ASearchString);

        event EventHandler Changed;
    }
}
