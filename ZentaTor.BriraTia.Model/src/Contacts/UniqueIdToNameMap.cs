/*
 * Maps unique identifiers to Name values kept in a section of an XML data file, supplying the
 * per-value conversion the base map uses. SerializeValue writes the three name parts as attributes
 * on the element it is given, and DeserializeValue reads them back into a Name.
 */
using System;
using System.Xml;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// Stores each Name as Alias, FirstName and Surname attributes on its Item element.
    /// </summary>
    public class UniqueIdToNameMap : UniqueIdToPropertyMap<Contacts.Name>
    {
        /// <summary>
        /// These attribute names are the stored format, so renaming one makes items saved earlier
        /// fail to load.
        /// </summary>
        private const string ItemTagAliasAttributeName = "Alias";
        private const string ItemTagFirstNameAttributeName = "FirstName";
        private const string ItemTagSurnameAttributeName = "Surname";

        protected override void SerializeValue(XmlElement AKeyValueElement, Name AValue)
        {
            // Each attribute is created through the element's owner document, because an
            // XmlAttribute must belong to the same document as the element it is appended to.
            var attr = AKeyValueElement.OwnerDocument.CreateAttribute(ItemTagAliasAttributeName);
            attr.Value = AValue.Alias;
            AKeyValueElement.Attributes.Append(attr);

            attr = AKeyValueElement.OwnerDocument.CreateAttribute(ItemTagFirstNameAttributeName);
            attr.Value = AValue.FirstName;
            AKeyValueElement.Attributes.Append(attr);

            attr = AKeyValueElement.OwnerDocument.CreateAttribute(ItemTagSurnameAttributeName);
            attr.Value = AValue.Surname;
            AKeyValueElement.Attributes.Append(attr);
        }

        /// <summary>
        /// All three attributes must be present or the item is skipped, though empty values are
        /// accepted. Name takes its arguments in the order first name, surname, alias.
        /// </summary>
        protected override Name DeserializeValue(XmlElement AKeyValueElement)
        {
            // Each missing attribute throws its own coded exception, so the code in the message
            // tells which attribute was absent.
            var aliasAttr = AKeyValueElement.Attributes[ItemTagAliasAttributeName];
            if (aliasAttr == null)
            {
                throw new Exception("C8756 - Could not parse element: " + AKeyValueElement.ToString());
            }

            var firstNameAttr = AKeyValueElement.Attributes[ItemTagFirstNameAttributeName];
            if (firstNameAttr == null)
            {
                throw new Exception("C8757 - Could not parse element: " + AKeyValueElement.ToString());
            }

            var surnameAttr = AKeyValueElement.Attributes[ItemTagSurnameAttributeName];
            if (surnameAttr == null)
            {
                throw new Exception("C8758 - Could not parse element: " + AKeyValueElement.ToString());
            }
            // For example, Alias="Bo" FirstName="Robert" Surname="Smith" becomes new
            // Name("Robert", "Smith", "Bo").
            return new Name(firstNameAttr.Value, surnameAttr.Value, aliasAttr.Value);
        }

        /// <summary>
        /// Passes the data file and section tag straight to the base and adds no state of its own.
        /// </summary>
        public UniqueIdToNameMap(XmlDataFile AParentXmlDataFile, string ASectionTag)
            : base(AParentXmlDataFile, ASectionTag)
        {}
    }
}
