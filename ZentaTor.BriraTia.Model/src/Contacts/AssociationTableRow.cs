using System;

using ZentaTor.BriraTia.Utils.Collections;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// Represents a single association between two contacts. Has to have two rows with the same GUID to
    /// denote an association.
    /// </summary>
    public class AssociationTableRow
    {
        /// <summary>
        /// GUID associating this row with others
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string AssociationGUID;

        /// <summary>
        /// Unique Identifier for the associated contact
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ContactUniqueIdentifier;

        /// <summary>
        /// When full contact information for both contacts, do we "adsorb" (keep only contact info
        /// from this one?).
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool AbsorbContact;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociationTableRow"/> class.
        /// </summary>
        /// <param name="AGUID">The GUID.</param>
        /// <param name="AContactUID">The unique identifier of the contact.</param>
        /// <param name="AAbsorbContact">if set to <c>true</c> the outgoing caller's contact will
        /// be clobbered.</param>
        public AssociationTableRow(string AGUID, string AContactUID, bool AAbsorbContact)
        {
            // Used when loading and when joining an existing association; no check is made on the
            // values.
            AssociationGUID = AGUID;
            ContactUniqueIdentifier = AContactUID;
            AbsorbContact = AAbsorbContact;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociationTableRow"/> class.
        /// A new GUID will be created
        /// </summary>
        /// <param name="AContactUID">The unique identifier of the contact.</param>
        public AssociationTableRow(string AContactUID, bool AAbsorbContact)
        {
            // Starts a new association; the second row of a pair must be built with this row's
            // GUID.
            AssociationGUID = Guid.NewGuid().ToString();
            ContactUniqueIdentifier = AContactUID;
            AbsorbContact = AAbsorbContact;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociationTableRow"/> class.
        /// Used for serialization support.
        /// </summary>
        public AssociationTableRow()
        {
            // Nothing.
        }

    }
}
