using System.Xml;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// One section (one child element of the root) of an XmlDataFile.
    /// </summary>
    public interface IXmlDataFileSection
    {
        string SectionTag { get; }
        XmlElement SaveToXML(XmlDocument OwnerDocument);
        void LoadFromXML(XmlDocument OwnerDocument, XmlElement SectionElement);
    }
}
