/*
 * Keeps a monitored list of rows, each tying one contact identifier to an association GUID, so
 * that contacts sharing a GUID count as associated. Lookups scan the list linearly.
 * CreateAssociation reuses a GUID the two contacts already share or adds a fresh pair of rows. The
 * delete methods remove rows directly from InternalList and raise OnChanged for each removal. The
 * table registers itself as a section of its parent XmlDataFile on construction; SaveToXML and
 * LoadFromXML convert it to and from XML, and Save marks the section invalid before asking the
 * file to write.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using ZentaTor.BriraTia.Utils.Collections;

using ZentaTor.BriraTia.Model.Contacts;

using System.Xml;
namespace ZentaTor.BriraTia.Model
{
    /// <summary>
    /// Represents a table that denotes a list of associate contacts between the service provider's contacts.
    /// This is not a true contact provider.
    /// </summary>
    public class AssociationTable : MonitorableList<AssociationTableRow>, IXmlDataFileSection
    {
        #region Utilities

        /// <summary>
        /// Matches on the contact's UniqueIdentifier only, so two contact objects with the same
        /// identifier are treated as the same contact.
        /// </summary>
        public bool AssociationExists(string AAssociationGUID, IContact AContact)
        {
            return AssociationExists(AAssociationGUID, AContact.UniqueIdentifier);
        }
        public bool AssociationExists(string AAssociationGUID, string AContactUniqueIdentifier)
        {
            foreach (AssociationTableRow row in this)
            {
                // Both the GUID and the contact identifier must match; a row with the right GUID
                // for another contact does not count.
                if (row.AssociationGUID == AAssociationGUID && row.ContactUniqueIdentifier == AContactUniqueIdentifier)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// True as soon as any row carries the GUID, whichever contact that row belongs to.
        /// </summary>
        public bool AssociationExists(string AAssociationGUID)
        {
            bool found = false;

            foreach (AssociationTableRow row in this)
            {
                if (row.AssociationGUID == AAssociationGUID)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }
        /// <summary>
        /// Returns a new list, empty when no row has the GUID; removing from it does not change the
        /// table.
        /// </summary>
        public List<AssociationTableRow> FindAssociations(string AAssociationGUID)
        {
            List<AssociationTableRow> result = new List<AssociationTableRow>();

            foreach (AssociationTableRow row in this)
            {
                if (row.AssociationGUID == AAssociationGUID)
                    result.Add(row);
            }

            return result;
        }
        /// <summary>
        /// Collects every row of the contact, one per association it takes part in.
        /// </summary>
        public List<AssociationTableRow> FindAssociations(IContact ContactA)
        {
            List<AssociationTableRow> result = new List<AssociationTableRow>();

            foreach (AssociationTableRow row in this)
            {
                if (row.ContactUniqueIdentifier == ContactA.UniqueIdentifier)
                    result.Add(row);
            }

            return result;
        }
        /// <summary>
        /// Compares every pair of rows, so the cost is the product of the two list sizes. The first
        /// match in AssocList1 order wins: for lists with GUIDs [g1, g2] and [g2, g1] the result is
        /// g1. String.Empty means no GUID is shared.
        /// </summary>
        public string FindCommonAssociationGUID(List<AssociationTableRow> AssocList1, List<AssociationTableRow> AssocList2)
        {
            foreach (AssociationTableRow assoc1 in AssocList1)
            {
                foreach (AssociationTableRow assoc2 in AssocList2)
                {
                    if (assoc1.AssociationGUID == assoc2.AssociationGUID)
                        return assoc1.AssociationGUID;
                }
            }

            return String.Empty;
        }

        public string CreateAssociation(IContact ContactA, IContact ContactB, bool AbsorbContactA, bool AbsorbContactB)
        {
            List<AssociationTableRow> contactARows = FindAssociations(ContactA);
            List<AssociationTableRow> contactBRows = FindAssociations(ContactB);

            // If the two contacts already share an association, no rows are added and that GUID is
            // returned, whatever absorb flags were passed.
            string commonAssociationGUID = FindCommonAssociationGUID(contactARows, contactBRows);
            if (String.IsNullOrEmpty(commonAssociationGUID))
            {
                // The first row gets a newly generated GUID and the second row copies it, so both
                // contacts end up under one association.
                AssociationTableRow row = new AssociationTableRow(ContactA.UniqueIdentifier, AbsorbContactA);
                this.Add(row);
                row = new AssociationTableRow(row.AssociationGUID, ContactB.UniqueIdentifier, AbsorbContactB);
                this.Add(row);
                commonAssociationGUID = row.AssociationGUID;
            }

            return commonAssociationGUID;
        }
        public string CreateAssociation(string AAssociationGUID, IContact AContact, bool AAbsorbContact)
        {
            // Adding the same contact to the same GUID twice adds nothing; the GUID is returned
            // either way.
            if (!AssociationExists(AAssociationGUID, AContact))
            {
                AssociationTableRow row = new AssociationTableRow(AAssociationGUID, AContact.UniqueIdentifier, AAbsorbContact);
                this.Add(row);
            }
            return AAssociationGUID;
        }
        public void DeleteAssociation(string AAssociationGUID, IContact AContactToRemove)
        {
            // Walks from the end so that RemoveAt never shifts rows not yet visited. Rows are
            // removed through InternalList, and OnChanged is raised by hand for each removed row.
            for (int i = Count-1; i >= 0; i--)
            {
                AssociationTableRow row = InternalList[i];
                if (row.AssociationGUID == AAssociationGUID && row.ContactUniqueIdentifier == AContactToRemove.UniqueIdentifier)
                {
                    InternalList.RemoveAt(i);
                    OnChanged(row, ZentaTor.BriraTia.Utils.EventArgs.ListOperation.Removed);
                }
            }
        }
        /// <summary>
        /// Removes every row of the association, for all of its contacts, in the same way as
        /// DeleteAssociation.
        /// </summary>
        public void DeleteAssociations(string AAssociationGUID)
        {
            for (int i = Count-1; i >= 0; i--)
            {
                AssociationTableRow row = InternalList[i];
                if (row.AssociationGUID == AAssociationGUID)
                {
                    InternalList.RemoveAt(i);
                    OnChanged(row, ZentaTor.BriraTia.Utils.EventArgs.ListOperation.Removed);
                }
            }
        }

        #endregion

        #region XML Serialization

        // The following functions are implementations of the IXmlDataFileSection interface and provide
        // facilities for the XmlDataFile class to use this class to save and load the association
        // table to and from XML.

        const string ItemTagName = "row";
        /// <summary>
        /// Attribute names and the two action values written for AbsorbContact; LoadFromXML reads
        /// the same names, so files saved with one set cannot be read with another.
        /// </summary>
        const string ItemTagGUIDAttributeName = "guid";
        const string ItemTagContactIDAttributeName = "contactId";
        const string ItemTagAbsorbAttributeName = "action";
        const string ItemTagAbsorbAttributeValueTrue = "absorb";
        const string ItemTagAbsorbAttributeValueFalse = "leave";
        
        /// <summary>
        /// Set once in the constructor and never null, so Load, Save and Invalidate call it without
        /// checks.
        /// </summary>
        private readonly XmlDataFile _parentXmlDataFile;

        #region IXmlDataFileSection Members

        public string SectionTag { get { return "AssociationTable"; } }
        public XmlDataFile ParentXmlDataFile { get { return _parentXmlDataFile; } }

        XmlElement IXmlDataFileSection.SaveToXML(XmlDocument OwnerDocument)
        {
            XmlElement sectionElement = OwnerDocument.CreateElement(SectionTag);

            List<AssociationTableRow> rowsCopy = null;

            // Only the copy is taken under the lock; the XML is then built from the copy, so the
            // lock is not held while elements are created.
            lock (this)
            {
                rowsCopy = new List<AssociationTableRow>(InternalList);
            }
            foreach (AssociationTableRow row in rowsCopy)
            {
                XmlElement rowElement = OwnerDocument.CreateElement(ItemTagName);

                XmlAttribute attribGUID = OwnerDocument.CreateAttribute(ItemTagGUIDAttributeName);
                attribGUID.Value = row.AssociationGUID;
                rowElement.Attributes.Append(attribGUID);

                XmlAttribute attribContactUID = OwnerDocument.CreateAttribute(ItemTagContactIDAttributeName);
                attribContactUID.Value = row.ContactUniqueIdentifier;
                rowElement.Attributes.Append(attribContactUID);

                XmlAttribute attribAbsorb = OwnerDocument.CreateAttribute(ItemTagAbsorbAttributeName);
                // true is written as "absorb", false as "leave".
                attribAbsorb.Value = row.AbsorbContact ? ItemTagAbsorbAttributeValueTrue : ItemTagAbsorbAttributeValueFalse;
                rowElement.Attributes.Append(attribAbsorb);

                sectionElement.AppendChild(rowElement);
            }

            return sectionElement;
        }

        void IXmlDataFileSection.LoadFromXML(XmlDocument OwnerDocument, XmlElement SectionElement)
        {
            List<AssociationTableRow> rowsCopy = new List<AssociationTableRow>();

            // GetElementsByTagName finds matching elements at any depth below the section, not
            // only direct children.
            XmlNodeList rowNodes = SectionElement.GetElementsByTagName(ItemTagName);
            foreach (XmlNode rowNode in rowNodes)
            {
                if (rowNode is XmlElement)
                {
                    XmlElement rowElement = rowNode as XmlElement;

                    XmlAttribute attribGUID = rowElement.Attributes[ItemTagGUIDAttributeName];
                    // A row missing any of its three attributes, or with any of them empty, is
                    // skipped without error.
                    if (attribGUID != null && !String.IsNullOrEmpty(attribGUID.Value))
                    {
                        XmlAttribute attribContactUID = rowElement.Attributes[ItemTagContactIDAttributeName];
                        if (attribContactUID != null && !String.IsNullOrEmpty(attribContactUID.Value))
                        {

                            XmlAttribute attribAbsorb = rowElement.Attributes[ItemTagAbsorbAttributeName];
                            if (attribAbsorb != null && !String.IsNullOrEmpty(attribAbsorb.Value))
                            {
                                // Any value other than "absorb", including "leave" or an unknown
                                // word, reads as false.
                                bool absorb = attribAbsorb.Value == ItemTagAbsorbAttributeValueTrue;

                                rowsCopy.Add(new AssociationTableRow(attribGUID.Value, attribContactUID.Value, absorb));
                            }
                        }
                    }
                }
            }

            // All rows are parsed before the lock is taken, then the table is cleared and refilled
            // inside it; the previous rows are discarded even when the section yields no valid
            // rows.
            lock (this)
            {
                this.Clear();

                foreach (AssociationTableRow row in rowsCopy)
                {
                    this.Add(row);
                }
            }
        }

        #endregion

        public void Load()
        {
            ParentXmlDataFile.Load_Blocking();
        }
        public void Save()
        {
            // Marks this section invalid with the parent file before the blocking save.
            Invalidate();

            ParentXmlDataFile.Save_Blocking(false);
        }
        public void Invalidate()
        {
            ParentXmlDataFile.Invalidate(SectionTag);
        }


        /// <summary>
        /// Throws ArgumentNullException for a null file; otherwise stores it and registers the new
        /// table as a section of that file.
        /// </summary>
        public AssociationTable(XmlDataFile parentXmlDataFile)
        {
            if (parentXmlDataFile == null)
                throw new ArgumentNullException();

            _parentXmlDataFile = parentXmlDataFile;

            ParentXmlDataFile.RegisterSection(this);
        }

        #endregion


    }
    
}
