/*
 * Generic dictionary from string keys to values that saves and loads itself as one section of a
 * shared XML data file. Each entry becomes an Item element with a Key attribute, and the
 * subclass's SerializeValue and DeserializeValue write and read the value on that same element.
 * The constructor registers the map with the parent file. Load and Save are blocking calls into
 * the parent, and Save first invalidates this section. Loading parses into a temporary map and
 * swaps it in under a lock on the map itself.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ZentaTor.BriraTia.Model
{
    public abstract class UniqueIdToPropertyMap<T> : Dictionary<string, T>, ZentaTor.BriraTia.Model.Contacts.IXmlDataFileSection
    {
        private const string ItemTagName = "Item";
        private const string ItemTagKeyAttributeName = "Key";

        /// <summary>
        /// Called after the Key attribute has been added, so the subclass only adds the value's own
        /// data to the element.
        /// </summary>
        protected abstract void SerializeValue(XmlElement AKeyValueElement, T AValue);
        protected abstract T DeserializeValue(XmlElement AKeyValueElement);

        #region Implementation of IXmlDataFileSection
        private readonly ZentaTor.BriraTia.Model.Contacts.XmlDataFile _parentXmlDataFile;
        public virtual XmlElement SaveToXML(XmlDocument OwnerDocument)
        {
            var result = OwnerDocument.CreateElement(SectionTag);

            // Copying under the lock lets serialization, including SerializeValue calls, run
            // without holding it.
            Dictionary<string, T> clone = null;
            lock (this)
            {
                clone = new Dictionary<string, T>(this);
            }
            foreach (var item in clone)
            {
                var node = OwnerDocument.CreateElement(ItemTagName);

                var attr = OwnerDocument.CreateAttribute(ItemTagKeyAttributeName);
                attr.Value = item.Key;
                node.Attributes.Append(attr);

                SerializeValue(node, item.Value);

                result.AppendChild(node);
            } 

            return result;
        }

        public virtual void LoadFromXML(XmlDocument OwnerDocument, XmlElement SectionElement)
        {
            var temp = new Dictionary<string, T>();

            // GetElementsByTagName finds Item elements at any depth below the section element.
            var nodelist = SectionElement.GetElementsByTagName(ItemTagName);

            foreach (XmlNode node in nodelist)
            {
                if (node is XmlElement)
                {
                    var element = node as XmlElement;
                    
                    var key_attr = element.Attributes[ItemTagKeyAttributeName];
                    // Items with a missing or empty Key attribute are skipped without any error.
                    if (key_attr != null && !String.IsNullOrEmpty(key_attr.Value))
                    {
                        // The empty catch also swallows the ArgumentException from temp.Add on a
                        // repeated key, so with two items keyed "a" the first one is kept and the
                        // second is dropped.
                        try
                        {
                            T value = DeserializeValue(element);
                            temp.Add(key_attr.Value, value);
                        }
                        catch { } // just don't 
                    }
                }
            }
            
            // assign in bulk -> 1) so that changes won't reported, & 2) so that mallformed file won't disturb known values
            lock (this)
            {
                // Keys absent from the parsed section are removed, so the map ends up holding
                // exactly the entries that loaded.
                this.Clear();
                foreach (var item in temp)
                {
                    this.Add(item.Key, item.Value);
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

        public ZentaTor.BriraTia.Model.Contacts.XmlDataFile ParentXmlDataFile
        {
            get { return _parentXmlDataFile; }
        }

        /// <summary>
        /// Synchronous load which blocks on I/O
        /// </summary>
        public void Load()
        {
            // Unlike UniqueIdHashSet.Load, this raises no Loaded event after the blocking load.
            ParentXmlDataFile.Load_Blocking();            
        }


        /// <summary>
        /// Synchronous save which blocks on I/O, providing immediate persistence
        /// </summary>
        public void Save()
        {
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
        public UniqueIdToPropertyMap(ZentaTor.BriraTia.Model.Contacts.XmlDataFile parentXmlDataFile, string ASectionTag)
        {
            // A null parent throws before anything is registered; the section tag is not
            // validated.
            if (parentXmlDataFile == null)
                throw new ArgumentNullException();
            _SectionTag = ASectionTag;
            _parentXmlDataFile = parentXmlDataFile;
            // Registration runs after both fields are assigned, so the parent can already read
            // SectionTag.
            ParentXmlDataFile.RegisterSection(this);
        }


        #endregion
    }
}
