/*
 * Specializes ContactBase for a merged contact whose display data may come from its subcontacts.
 * Its name falls back to the first subcontact, and its non-prime sort prefix falls back to the
 * only subcontact. Because ContactBase builds its sort key through IContact.Name and
 * NonPrimeSortKeyPrefix, both fallbacks also shape the sort key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ZentaTor.BriraTia.Utils.Collections;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// Represents an automatically merged overview of all contacts which appear 'the same' (have the same
    /// unique identifier)
    /// </summary>
    public class AmalgamatedContact : ContactBase, IAmalgamatedContact, IContact, IComparable, IEqualityComparer
    {

        #region IContact Members

        IName IContact.Name
        {
            get
            {
                IName name = base.Name;

                // When this contact's own DisplayName is empty, the first subcontact's name is
                // used; with no subcontacts the empty name is returned.
                if (String.IsNullOrEmpty(name.DisplayName) && this.Contacts.Count > 0)
                {
                    name = this.Contacts.InternalList[0].Name;
                }

                return name;
            }
        }

        #endregion

        public override string NonPrimeSortKeyPrefix()
        {
            // With exactly one subcontact, that contact's prefix is used; with none or several,
            // the base "n_" prefix applies.
            if (this.Contacts.Count == 1)
             return this.Contacts.InternalList[0].ProviderFunctions.NonPrimeSortKeyPrefix();
            return base.NonPrimeSortKeyPrefix();
        }

        #region Construction

        public AmalgamatedContact(IContactProvider AContactProvider, string AUniqueIdentifier) : base(AContactProvider, AUniqueIdentifier)
        {
            // Nothing
        }

        /// <summary>
        /// Used internally on object clones
        /// </summary>
        internal AmalgamatedContact()
            : this(null, String.Empty)
        {
            // Nothing
        }

        #endregion

    }
}
