/*
 * Map from unique-ID strings to integers that writes each value as a Value attribute on its item
 * element, relying on the base map for the XML section handling.
 */
using System;
using System.Xml;

namespace ZentaTor.BriraTia.Model.Contacts
{
    public class UniqueIdToIntMap : UniqueIdToPropertyMap<int>
    {
        private const string ItemTagValueAttributeName = "Value";

        protected override void SerializeValue(XmlElement AKeyValueElement, int AValue)
        {
            var valueAttr = AKeyValueElement.OwnerDocument.CreateAttribute(ItemTagValueAttributeName);
            valueAttr.Value = AValue.ToString();
            AKeyValueElement.Attributes.Append(valueAttr);
        }

        /// <summary>
        /// A missing or empty attribute throws, and int.Parse throws on text such as "abc"; the
        /// base loader catches both and leaves that item out.
        /// </summary>
        protected override int DeserializeValue(XmlElement AKeyValueElement)
        {
            var valueAttr = AKeyValueElement.Attributes[ItemTagValueAttributeName];
            if (valueAttr == null || String.IsNullOrEmpty(valueAttr.Value))
            {
                throw new Exception("Could not parse element: " + AKeyValueElement.ToString());
            }
            return int.Parse(valueAttr.Value);
        }

        public UniqueIdToIntMap(XmlDataFile AParentXmlDataFile, string ASectionTag)
            : base(AParentXmlDataFile, ASectionTag)
        {}
    }
}
