using System;
using System.Linq;
using System.Xml; // for XmlDocument

namespace ZentaTor.BriraTia.Model.Contacts
{
	/// <summary>
	/// Abstract class to derive from for any ContactsSection
	/// Contact section is a particular segment of the xml data file
	/// </summary>
	public abstract class XmlDataFileSection : IXmlDataFileSection
	{
		/// <summary>
		/// Parent XmlDatFile within which the section resides
		/// </summary>
		private readonly XmlDataFile _parentXmlDataFile;

		/// <summary>
		/// Tag of the XML element holding this section
		/// </summary>
		public abstract string SectionTag { get; }

		/// <summary>
		/// Invalidate the section so that its contents will be next written at an appropriate
		/// point.  This action should be called by all instances of the derived section object
		/// when changes are made and should be written out.
		/// </summary>
		public void Invalidate()
		{
			// Marks this section's tag for the next idle save of the parent file.
			ParentXmlDataFile.Invalidate(SectionTag);
		}

		/// <summary>
		/// Derived object should load from specified XML element and children
		/// </summary>
		/// <param name="SectionElement"></param>
		public abstract void LoadFromXML(XmlDocument OwnerDocument, XmlElement SectionElement);

		/// <summary>
		/// Derived objects should ensure that any persistency data is loaded into memory before this call exits.
		/// </summary>
		/// <param name="OwnerDocument"></param>
		public virtual XmlElement SaveToXML(XmlDocument OwnerDocument)
		{
			// The base version returns an empty element named by SectionTag; Save_Blocking appends
			// the result after removing the old elements with that tag.
			return OwnerDocument.CreateElement(SectionTag);
		}

		/// <summary>
		/// Reference to the parent XmlDatFile within which the section resides
		/// </summary>
		public XmlDataFile ParentXmlDataFile
		{
			get { return _parentXmlDataFile; }
		}

		/// <summary>
		/// Constructor - to insert new section and specify to which file it will be registered.
		/// Registers the section with the backing <c>XmlDataFile</c>.
		/// </summary>
		/// <param name="parentXmlDataFile"></param>
		protected XmlDataFileSection(XmlDataFile parentXmlDataFile)
		{
			// Registration happens during construction, so SectionTag, which is abstract, is read
			// before the derived constructor body has run.
			if (parentXmlDataFile == null) throw new ArgumentNullException();

			_parentXmlDataFile = parentXmlDataFile;
			ParentXmlDataFile.RegisterSection(this);
		}
	}
}
