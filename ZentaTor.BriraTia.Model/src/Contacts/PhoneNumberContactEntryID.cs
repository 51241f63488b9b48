/*
 * Identifies one phone number of one contact by its raw number, number type, contact unique id and
 * contact provider. Equality and hashing compare those four values, with the hash taken from the
 * string that ToString builds. An id can be written as a <phonenumberid> element and rebuilt by
 * the XML constructor. It can also be built from a parent contact plus a number type and raw
 * number.
 */
using System;
using System.Text;
using System.Xml;

namespace ZentaTor.BriraTia.Model.Contacts
{
    public class PhoneNumberContactEntryID
    {
        private ContactProviderType _contactProviderType;
        private string _contactUniqueId;
        private string _phoneNumberType;
        private string _rawPhoneNumber;

        public ContactProviderType ContactProvider { get { return _contactProviderType; } }
        public string ContactUniqueId { get { return _contactUniqueId; } }
        public string PhoneNumberType { get { return _phoneNumberType; } }
        public string RawPhoneNumber { get { return _rawPhoneNumber; } }

        public override string ToString()
        {
            // The capacity is only an initial size: the three separators and the provider name fit
            // in the 15 spare characters for short names, and the builder grows if the total is
            // longer.
            StringBuilder ret = new StringBuilder(this._contactUniqueId.Length + this._phoneNumberType.Length + this._rawPhoneNumber.Length + 15);
            ret.Append(this._rawPhoneNumber);
            ret.Append("_");
            ret.Append(this._phoneNumberType);
            ret.Append("_");
            ret.Append(this._contactUniqueId);
            ret.Append("_");
            // For number "555", type "home", empty id and provider None, the result is
            // "555_home__None".
            ret.Append(this._contactProviderType.ToString());
            return ret.ToString();
        }

        public override int GetHashCode()
        {
            // Equal ids have equal fields and so build the same string, which keeps this
            // consistent with Equals.
            return this.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            bool ret = false;
            // The exact type check means an instance of a derived class never equals a base-class
            // instance, even with identical fields.
            if (obj != null && obj.GetType() == typeof(PhoneNumberContactEntryID))
            {
                PhoneNumberContactEntryID other = obj as PhoneNumberContactEntryID;
                ret = other.RawPhoneNumber == this.RawPhoneNumber &&
                    other.ContactProvider == this.ContactProvider &&
                    other.ContactUniqueId == this.ContactUniqueId &&
                    other.PhoneNumberType == this.PhoneNumberType;
            }
            return ret;
        }

        public virtual XmlElement SerializeToXML(XmlDocument OwnerDocument)
        {
            XmlElement IdElem = OwnerDocument.CreateElement("phonenumberid");

            // <number type="....">
            XmlElement telephoneNumberElem = OwnerDocument.CreateElement("number");
            telephoneNumberElem.InnerText = this.RawPhoneNumber;
            // An empty type writes no attribute, and the reader then leaves the type empty, so the
            // round trip keeps it.
            if (!string.IsNullOrEmpty(this.PhoneNumberType))
            {
                XmlAttribute typeAttr = OwnerDocument.CreateAttribute("type");
                typeAttr.Value = PhoneNumberType;
                telephoneNumberElem.Attributes.Append(typeAttr);
            }
            IdElem.AppendChild(telephoneNumberElem);

            // <contact provider="provider">
            if (!string.IsNullOrEmpty(this.ContactUniqueId))
            {
                XmlElement contactElem = OwnerDocument.CreateElement("contact");
                contactElem.InnerText = this.ContactUniqueId;
                // None is not written; the reader falls back to it when the attribute is
                // absent.
                if (this.ContactProvider != ContactProviderType.None)
                {
                    XmlAttribute providerAttr = OwnerDocument.CreateAttribute("provider");
                    providerAttr.Value = ContactProvider.ToString();
                    contactElem.Attributes.Append(providerAttr);
                }
                IdElem.AppendChild(contactElem);
            }

            return IdElem;
        }

        public PhoneNumberContactEntryID(System.Xml.XmlElement APhoneNumberIdElement)
        {
            if(APhoneNumberIdElement == null)
                throw new ArgumentNullException();
            if(APhoneNumberIdElement.Name != "phonenumberid")
                throw new ArgumentException();

            // Defaults are set before parsing so that absent elements and attributes leave empty
            // strings and None rather than nulls.
            _rawPhoneNumber = string.Empty;
            _phoneNumberType = string.Empty;
            _contactUniqueId = string.Empty;
            _contactProviderType = ContactProviderType.None;

            XmlNodeList Nl;
            // GetElementsByTagName matches descendants at any depth, not only direct children, so
            // a nested <number> also counts toward the one-element rule.
            Nl = APhoneNumberIdElement.GetElementsByTagName("number");
            if (Nl.Count != 1)
                throw new XmlException("<phonenumberid> does not have one <number> child");
            this._rawPhoneNumber = Nl[0].InnerText;
            XmlAttribute Attr = Nl[0].Attributes["type"];
            if (Attr != null)
                this._phoneNumberType = Attr.Value;

            Nl = APhoneNumberIdElement.GetElementsByTagName("contact");
            // The <contact> element is optional. If it is missing or repeated, the id stays empty
            // and the provider stays None.
            if (Nl.Count == 1)
            {
                this._contactUniqueId = Nl[0].InnerText;
                Attr = Nl[0].Attributes["provider"];
                // An empty provider attribute leaves None. Enum.Parse is case-sensitive, and
                // an unknown name is rethrown as XmlException so callers only need to handle XML
                // errors.
                if(Attr != null && !string.IsNullOrEmpty(Attr.Value))
                {
                    try
                    {
                        this._contactProviderType = (ContactProviderType)Enum.Parse(typeof(ContactProviderType), Attr.Value);
                    }
                    catch(ArgumentException e)
                    {
                        throw new XmlException("<contact provider=? >: unknown provider type \"" + Attr.Value + "\"", e);
                    }
                }
            }
        }

        /// <summary>
        /// The parent contact supplies the id and provider, and the other two values are given
        /// directly.
        /// </summary>
        public PhoneNumberContactEntryID(IContact AParentContact, string APhoneNumberType, string ARawPhoneNumber)
        {
            this._contactProviderType = ContactProviderType.None;
            // Without a parent contact the id is empty and the provider stays None.
            if (AParentContact == null)
                this._contactUniqueId = string.Empty;
            else
            {
                this._contactProviderType = AParentContact.ContactProviderClass;
                this._contactUniqueId = AParentContact.UniqueIdentifier;
            }
            // Null and empty are both stored as empty, so ids built from either compare equal and
            // serialize the same way.
            this._phoneNumberType = string.IsNullOrEmpty(APhoneNumberType) ? string.Empty : APhoneNumberType;
            this._rawPhoneNumber = string.IsNullOrEmpty(ARawPhoneNumber) ? string.Empty : ARawPhoneNumber;
        }
    }
}
