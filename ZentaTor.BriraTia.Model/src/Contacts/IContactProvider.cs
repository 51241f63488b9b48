/*
 * Declares the contract every contact source implements: its type, the user's own contact, its
 * contacts, child providers and directories, lookup by search text or unique id, an
 * Initialize/Uninitialize pair, and events for list edits and refreshes.
 */
using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Utils.EventArgs;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// A source of contacts (one service's contacts, or the root merging them all).
    /// </summary>
    public interface IContactProvider
    {
        ContactProviderType Type { get; }
        IContact MyContact { get; }
        IEnumerable<IContact> Contacts { get; }
        IEnumerable<IContactProvider> ChildProviders { get; }
        IEnumerable<IContactDirectory> ContactDirectories { get; }

        IEnumerable<IContact> SearchForContacts(string AContains);
        IContact GetContactByUniqueID(string id);

        void Initialize();
        void Uninitialize();

        event EventHandler<IndexedListEventArgs<IContact>> ContactListOperation;
        event EventHandler ContactListUpdated;
    }
}
