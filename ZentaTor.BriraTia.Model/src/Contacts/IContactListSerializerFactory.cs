using System;
using System.Xml.Serialization;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// Builds the serializer of a provider's contacts cache from the contact and entry types
    /// registered with it.
    /// </summary>
    public interface IContactListSerializerFactory
    {
        XmlSerializer CreateContactListSerializer();
        void RegisterTypeForSerialization(Type type);
    }
}
