/*
 * A set of strings that persists itself as one section of a shared XML data file, writing each
 * member as an ID element and reading them back. The constructor registers the set with the parent
 * file, which then calls SaveToXML and LoadFromXML. Load and Save are blocking calls into the
 * parent, and Save first invalidates this section there. Both XML methods lock on the set instance
 * itself, so other code holding that same lock sees either the old contents or the new ones.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace ZentaTor.BriraTia.Model.Contacts
{
    internal class UniqueIdHashSet : HashSet<string>, IXmlDataFileSection
    {
        private const string ItemTagName = "ID";

        #region Implementation of IXmlDataFileSection
        private readonly XmlDataFile _parentXmlDataFile;
        public virtual XmlElement SaveToXML(XmlDocument OwnerDocument)
        {
            var result = OwnerDocument.CreateElement(SectionTag);

            // The copy is taken under the lock so the XML elements can be built without holding
            // it.
            HashSet<string> hash_set_snapshot = null;
            lock (this)
            {
                hash_set_snapshot = new HashSet<string>(this);
            }
            foreach (var item in hash_set_snapshot)
            {
                var node = OwnerDocument.CreateElement(ItemTagName);
                node.InnerText = item;
                result.AppendChild(node);
            } 

            return result;
        }

        public virtual void LoadFromXML(XmlDocument OwnerDocument, XmlElement SectionElement)
        {
            var temp = new HashSet<string>();

            // GetElementsByTagName matches ID elements at any depth below the section, not only
            // direct children.
            var nodelist = SectionElement.GetElementsByTagName(ItemTagName);

            foreach (XmlNode node in nodelist)
            {
                if (node is XmlElement)
                {
                    var element = node as XmlElement;

                    // Empty ID elements are skipped, and repeated IDs collapse into a single
                    // member.
                    if (!String.IsNullOrEmpty(element.InnerText))
                    {
                        temp.Add(element.InnerText);
                    }
                }
            }
            
            // assign in bulk -> 1) so that changes won't reported, & 2) so that mallformed file won't disturb known values
            lock (this)
            {
                // Members not present in the parsed section are dropped, so afterwards the set
                // matches the file exactly.
                Clear();
                foreach (var item in temp)
                {
                    Add(item);
                }
            }
        }

        private readonly string _SectionTag;
        public string SectionTag
        {
            get
            {
                return _SectionTag;
            }
        }

        public XmlDataFile ParentXmlDataFile
        {
            get { return _parentXmlDataFile; }
        }

        /// <summary>
        /// Synchronous load which blocks on I/O; raises <see cref="Loaded"/> afterwards
        /// </summary>
        public void Load()
        {
            // Loaded is raised only after the blocking load returns; if that load throws, no event
            // fires.
            ParentXmlDataFile.Load_Blocking();
            OnLoaded();
        }

        private void OnLoaded()
        {
            if (this.Loaded != null)
            {
                this.Loaded(this, System.EventArgs.Empty);
            }
        }

        public event System.EventHandler Loaded;


        /// <summary>
        /// Synchronous save which blocks on I/O, providing immediate persistence
        /// </summary>
        public void Save()
        {
            // Invalidating this section in the parent happens before the blocking save.
            Invalidate();
            ParentXmlDataFile.Save_Blocking(false);
        }

        #region Cache management
        /// <summary>
        /// Clear the in-memory cache,
        /// forcing this collection's state to be (re)constructed from the persisitent xml document
        /// </summary>
        public void Invalidate()
        {

            ParentXmlDataFile.Invalidate(SectionTag);

        }
        #endregion


        #endregion


        #region Implementation of code to access xml file
        public UniqueIdHashSet(XmlDataFile parentXmlDataFile, string ASectionTag)
        {
            // A null parent throws before anything is registered; the section tag itself is not
            // checked.
            if (parentXmlDataFile == null)
                throw new ArgumentNullException();
            _SectionTag = ASectionTag;
            _parentXmlDataFile = parentXmlDataFile;
            // Registration comes last, so SectionTag is already set when the parent receives the
            // section.
            ParentXmlDataFile.RegisterSection(this);
        }


        #endregion
    }
}
